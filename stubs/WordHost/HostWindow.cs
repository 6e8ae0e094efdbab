// Stand-in for Word's window: the add-in's ribbon (tabs, groups, menus, buttons with their
// images) above the document's text, and the add-in's task panes docked on the right.
using System;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml.Linq;

namespace WordHost
{
    public class HostWindow : Form
    {
        private readonly AddInHost _host;
        private readonly dynamic _word;
        private readonly TabControl _ribbon = new TabControl { Dock = DockStyle.Top, Height = 175 };
        /// <summary>
        /// The document shows as read-only plain text taken from ActiveDocument.Content.Text, with
        /// each paragraph mark turned into a line break; unlike Word, it shows no formatting and
        /// can't be edited.
        /// </summary>
        private readonly TextBox _text = new TextBox { Dock = DockStyle.Fill, Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Both, Font = new Font("Times New Roman", 12f) };
        private readonly Panel _paneArea = new Panel { Dock = DockStyle.Right, Width = 0 };

        public HostWindow(object wordApplication)
        {
            _word = wordApplication;
            Text = "Word (stand-in)";
            Size = new Size(1200, 800);
            Controls.Add(_text);
            Controls.Add(_paneArea);
            Controls.Add(_ribbon);
            _host = new AddInHost(wordApplication, ShowPane);
            Load += delegate { _host.Connect(); BuildRibbon(); RefreshDocument(); };
            FormClosed += delegate { _host.Disconnect(); };
        }

        /// <summary>
        /// The ribbon is built once, after Connect, and nothing listens to the RibbonUI passed to
        /// onLoad, so Invalidate or InvalidateControl from the add-in doesn't make getImage run
        /// again, as it would in Word.
        /// </summary>
        private void BuildRibbon()
        {
            XNamespace ns = _host.Ribbon.Root.Name.Namespace;
            foreach (XElement tab in _host.Ribbon.Descendants(ns + "tab"))
            {
                var page = new TabPage((string)tab.Attribute("label"));
                var groups = new FlowLayoutPanel { Dock = DockStyle.Fill, WrapContents = false, AutoScroll = true };
                foreach (XElement group in tab.Elements(ns + "group"))
                {
                    var box = new GroupBox { Text = Plain(group) };
                    // Controls stand in columns, as on Word's ribbon.
                    int x = 4, y = 18, columnWidth = 0;
                    foreach (XElement item in group.Elements())
                    {
                        Control c = MakeControl(item, ns);
                        Size size = c.GetPreferredSize(Size.Empty);
                        if (y > 18 && y + size.Height > 140) { x += columnWidth + 2; y = 18; columnWidth = 0; }
                        c.Location = new Point(x, y);
                        c.Size = size;
                        box.Controls.Add(c);
                        y += size.Height + 2;
                        columnWidth = Math.Max(columnWidth, size.Width);
                    }
                    box.Size = new Size(Math.Max(x + columnWidth + 4, TextRenderer.MeasureText(box.Text, box.Font).Width + 12), 145);
                    groups.Controls.Add(box);
                }
                page.Controls.Add(groups);
                _ribbon.TabPages.Add(page);
            }
        }

        private Control MakeControl(XElement item, XNamespace ns)
        {
            bool large = (string)item.Attribute("size") == "large";
            var button = new Button
            {
                Text = Plain(item),
                Margin = new Padding(1),
                Image = GetImage(item, large ? 32 : 16),
                TextImageRelation = large ? TextImageRelation.ImageAboveText : TextImageRelation.ImageBeforeText,
                AutoSize = true,
                Name = (string)item.Attribute("id"),
                Tag = (string)item.Attribute("id")
            };
            if (item.Name == ns + "menu")
            {
                var menu = button.ContextMenuStrip = new ContextMenuStrip();
                AddMenuEntries(menu.Items, item, ns);
                button.Click += delegate { menu.Show(button, new Point(0, button.Height)); };
            }
            else
            {
                button.Click += delegate { RunAction(item); };
            }
            return button;
        }

        // A menu inside a menu becomes a sub-menu, as Word shows it.
        private void AddMenuEntries(ToolStripItemCollection items, XElement menu, XNamespace ns)
        {
            foreach (XElement sub in menu.Elements())
            {
                if (sub.Name == ns + "menuSeparator") { items.Add(new ToolStripSeparator()); continue; }
                var entry = new ToolStripMenuItem(Plain(sub), GetImage(sub, 16)) { Name = (string)sub.Attribute("id") };
                XElement target = sub;
                entry.Click += delegate { RunAction(target); };
                if (sub.Name == ns + "menu") AddMenuEntries(entry.DropDownItems, sub, ns);
                items.Add(entry);
            }
        }

        // Ribbon labels have no mnemonics, so an ampersand stays as it is.
        private static string Plain(XElement e)
        {
            // Only the static label attribute is read; getLabel, getEnabled and getVisible are
            // never called here, so controls that rely on them get empty text and stay enabled and
            // visible, unlike Word.
            return ((string)e.Attribute("label") ?? "").Replace("&", "&&");
        }

        private Image GetImage(XElement item, int size)
        {
            string callback = (string)item.Attribute("getImage");
            if (callback == null) return null;
            object picture = _host.Invoke(callback, new RibbonControl((string)item.Attribute("id")));
            Image image = picture as Image;
            if (image == null)
            {
                // Mono has no COM pictures, so the add-in's IPictureDisp conversion yields nothing;
                // the bitmap it would have converted is taken from its icon factory instead.
                Type factory = _host.AddIn.GetType().Assembly.GetType("WordPRIRENIA0AddIn.RibbonIconFactory");
                MethodInfo get = factory == null ? null : factory.GetMethod("GetIconBitmap", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static);
                if (get != null) image = get.Invoke(null, new object[] { (string)item.Attribute("id") }) as Image;
            }
            return image == null ? null : new Bitmap(image, new Size(size, size));
        }

        private void RunAction(XElement item)
        {
            string callback = (string)item.Attribute("onAction");
            if (callback == null) return;
            _host.Invoke(callback, new RibbonControl((string)item.Attribute("id")));
            RefreshDocument();
        }

        private void RefreshDocument()
        {
            try
            {
                _text.Text = (int)_word.Documents.Count > 0 ? ((string)_word.ActiveDocument.Content.Text).Replace("\r", "\r\n") : "";
            }
            catch (Exception ex) { _text.Text = ex.Message; }
        }

        private void ShowPane(TaskPane pane)
        {
            if (pane.ContentControl.Parent != _paneArea)
            {
                pane.ContentControl.Dock = DockStyle.Fill;
                _paneArea.Controls.Add(pane.ContentControl);
            }
            _paneArea.Width = _paneArea.Controls.Cast<Control>().Any(c => c.Visible) ? pane.Width : 0;
        }
    }
}
