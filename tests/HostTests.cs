/*
 * Loads Connect through AddInHost and HostWindow and checks that every ribbon callback name maps
 * to a public Connect method and that commands behind the licence check show the licence prompt
 * and leave the document unchanged. AnswerNo closes whichever modal prompt a command opens and
 * returns its title. The "AppData" collection keeps these tests from running in parallel with the
 * other tests in that collection.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using WordHost;
using Xunit;

namespace WordPRIRENIA0AddIn.Tests
{
    // Connect loaded from its ProgId into the Word stand-in, as the host program does.
    [Collection("AppData")]
    public class HostTests
    {
        // The update check that start-up runs asks this machine, where nothing answers.
        public HostTests() { Environment.SetEnvironmentVariable("WORDPRIRENIA0_UPDATE_MANIFEST_URL", "http://127.0.0.1:9/version.json"); }

        [Fact]
        public void Connect_FromProgId_GivesRibbonWhoseCallbacksResolve()
        {
            var host = new AddInHost(new WordStub.Application(), null);
            host.Connect();

            Assert.IsType<Connect>(host.AddIn);
            var names = host.CallbackNames().ToList();
            Assert.Contains("OnRibbonAction", names);
            // GetMethod with no binding flags finds only public methods, so each callback named in
            // the ribbon XML must be public on Connect.
            Assert.All(names, n => Assert.NotNull(typeof(Connect).GetMethod(n)));
            Assert.True(host.Ribbon.Descendants().Count(e => e.Name.LocalName == "button") > 40);
            host.Disconnect();
        }

        [Fact]
        public void GatedCommand_ShowsLicencePromptAndDoesNotRun()
        {
            dynamic word = new WordStub.Application();
            dynamic doc = word.Documents.Add();
            // The doubled and tripled spaces are what the space-removal command would change, so
            // an unchanged text shows it did not run.
            doc.Content.Text = "Căn cứ  Luật   Tổ chức.";
            var host = new AddInHost(word, null);
            host.Connect();

            Assert.Equal("Quản lý Bản quyền", AnswerNo(() => host.Invoke("OnRibbonAction", new RibbonControl("btnRemoveExtraSpaces"))));
            Assert.Equal("Căn cứ  Luật   Tổ chức.\r", (string)doc.Content.Text);
            host.Disconnect();
        }

        [Fact]
        public void HostWindow_QuickTemplateSubMenuEntryReachesConnect()
        {
            var window = new HostWindow(new WordStub.Application());
            window.Show();
            var templates = (Button)window.Controls.Find("mnuTemplates", true).Single();
            var quick = (ToolStripMenuItem)templates.ContextMenuStrip.Items["mnuMyQuickTemplates"];
            ToolStripItem entry = quick.DropDownItems["btnTpl_CVTTPTQD"];

            // The quick-template submenu holds 13 entries.
            Assert.Equal(13, quick.DropDownItems.Count);
            Assert.Equal("Quản lý Bản quyền", AnswerNo(entry.PerformClick));
            window.Close();
        }

        // Runs a command, answering "No" to the modal prompt it shows, as a user would; gives its title.
        static string AnswerNo(Action run)
        {
            // The Windows Forms timer ticks on the UI thread inside the prompt's modal loop while
            // run() is blocked; setting DialogResult closes the prompt. If no modal form appears,
            // the result is null.
            string prompt = null;
            var timer = new Timer { Interval = 100 };
            timer.Tick += delegate
            {
                foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
                {
                    if (!f.Modal) continue;
                    prompt = f.Text;
                    f.DialogResult = DialogResult.No;
                }
            };
            timer.Start();
            run();
            timer.Stop();
            return prompt;
        }
    }
}
