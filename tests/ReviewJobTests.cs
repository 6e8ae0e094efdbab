/*
 * Drives the findings pane, the spelling preview, audit comments, cross-check, legal-basis and
 * draft-comparison dialogs on documents of WordStub.Application. Private fields and handlers are
 * reached by reflection through Field and Call, doing what a click or selection change would; the
 * dialog tests show the real form, check its layout with LayoutAssert and press buttons found by
 * their text. WithModal answers dialogs opened with ShowDialog. The "AppData" collection keeps
 * these tests, which save settings and the legal-basis library, from running in parallel with
 * others in that collection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using WordPRIRENIA0AddIn;
using Xunit;

namespace WordPRIRENIA0AddIn.Tests
{
    // The review jobs (review pane, spelling preview, comments, cross-check, legal bases, draft
    // comparison) through the calls the ribbon and the pane make, on documents of the Word stand-in.
    [Collection("AppData")]
    public class ReviewJobTests
    {
        /// <summary>
        /// Text separated by '\r' becomes separate paragraphs, and the document keeps a final
        /// paragraph mark, which the assertions include.
        /// </summary>
        static dynamic NewDoc(dynamic app, string text)
        {
            dynamic doc = app.Documents.Add();
            doc.Content.Text = text;
            return doc;
        }

        /// <summary>
        /// Reads a private instance field by name; GetField returns null for a renamed field, so
        /// the call then fails with NullReferenceException.
        /// </summary>
        static T Field<T>(object o, string name)
        {
            return (T)o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
        }

        /// <summary>
        /// Invokes a private instance method; an exception it throws arrives wrapped in
        /// TargetInvocationException.
        /// </summary>
        static void Call(object o, string name, params object[] args)
        {
            o.GetType().GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(o, args);
        }

        /// <summary>
        /// Depth-first: each control comes before its descendants.
        /// </summary>
        static IEnumerable<Control> All(Control c)
        {
            return c.Controls.Cast<Control>().SelectMany(k => new[] { k }.Concat(All(k)));
        }

        static void Click(Control window, string text)
        {
            // Single requires exactly one button with that text anywhere in the window.
            All(window).OfType<Button>().Single(b => b.Text == text).PerformClick();
        }

        // Runs open; once a modal window is up, answer gets it; a fault in answer is raised here.
        static void WithModal(Action open, Action<Form> answer)
        {
            // The timer stops at the first modal form, so answer runs once. If answer throws, the
            // modal is closed so that open() returns, and the fault is raised again afterwards
            // with its original stack trace.
            Exception fault = null;
            var timer = new Timer { Interval = 100 };
            timer.Tick += delegate
            {
                Form modal = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Modal);
                if (modal == null) return;
                timer.Stop();
                try { answer(modal); } catch (Exception e) { fault = e; modal.Close(); }
            };
            timer.Start();
            open();
            timer.Stop();
            if (fault != null) System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(fault).Throw();
        }

        [Fact]
        public void ReviewPane_MisspeltWord_ListedSelectedFixedAndReported_PickersSaveSettings()
        {
            dynamic app = new WordStub.Application();
            // "sử lý" is the misspelling; the pane should propose "xử lý".
            dynamic doc = NewDoc(app, "Phòng chuyên môn sử lý hồ sơ đúng hạn.");
            var cfg = new AddInConfig();
            cfg.Profiles.Add(new AgencyProfile { ProfileName = "Sở A" });
            cfg.Profiles.Add(new AgencyProfile { ProfileName = "Phòng B" });
            var pane = new ReviewControl();
            pane.InitializeContext(app, cfg);
            pane.CreateControl();

            ListView lv = Field<ListView>(pane, "_lvFindings");
            ListViewItem item = lv.Items.Cast<ListViewItem>().First(i => ((TextFinding)i.Tag).RuleCode == "SPELL_DICT");
            // Sub-item 3 is the suggestion column.
            Assert.Equal("xử lý", item.SubItems[3].Text);
            string html = Path.GetTempFileName();
            // The exported HTML is decoded before searching, because quotes and the arrow may be
            // written as entities.
            WordFormatterEngine.ExportAuditReportHtml(Field<AuditReport>(pane, "_report"), (string)doc.Name, html);
            Assert.Contains("Lỗi chính tả: \"sử lý\" → \"xử lý\"", System.Net.WebUtility.HtmlDecode(File.ReadAllText(html)));

            item.Selected = true;
            // Calling the selection handler directly selects the finding's words in the document.
            Call(pane, "OnFindingSelected", null, EventArgs.Empty);
            Assert.Equal("sử lý", (string)app.Selection.Text);
            // Applying the finding replaces the words and removes its row from the list.
            Call(pane, "FixSelectedFinding");
            Assert.Equal("Phòng chuyên môn xử lý hồ sơ đúng hạn.\r", (string)doc.Content.Text);
            Assert.DoesNotContain(lv.Items.Cast<ListViewItem>(), i => ((TextFinding)i.Tag).RuleCode == "SPELL_DICT");

            // Changing the pickers saves the settings at once, so AddInConfig.Load reads the new
            // profile and standard back.
            Field<ComboBox>(pane, "_cmbProfiles").SelectedIndex = 1;
            Field<ComboBox>(pane, "_cmbStandard").SelectedItem = DocumentStandards.GetSpec(DocumentStandardType.HD05_Dang).DisplayName;
            AddInConfig saved = AddInConfig.Load();
            Assert.Equal("Phòng B", saved.ActiveProfileName);
            Assert.Equal(DocumentStandardType.HD05_Dang, saved.ActiveStandard);
            // Sub-item 4 of the findings reflects the newly chosen HD 05 standard.
            Assert.Contains(lv.Items.Cast<ListViewItem>(), i => i.SubItems[4].Text.Contains("HD 05"));
        }

        [Fact]
        public void DiffPreview_AppliesOnlyTheParagraphsLeftChecked()
        {
            dynamic app = new WordStub.Application();
            dynamic doc = NewDoc(app, "Đơn vị sử lý hồ sơ.\rCần bổ xung giấy tờ.");
            // One preview item per paragraph that has a correction.
            List<DiffPreviewItem> items = WordFormatterEngine.BuildSpellingDiffPreview(app, new AddInConfig());
            Assert.Equal(new[] { "Đơn vị xử lý hồ sơ.", "Cần bổ sung giấy tờ." }, items.Select(i => i.ProposedText));

            using (var form = new DiffPreviewForm(items))
            {
                form.CreateControl();
                // The form is only created, not shown; unchecking its first row carries through to
                // the shared items, since ApplyDiffPreviewItems reads only the items.
                Field<ListView>(form, "_listView").Items[0].Checked = false;
            }
            Assert.Equal(1, WordFormatterEngine.ApplyDiffPreviewItems(app, items));
            Assert.Equal("Đơn vị sử lý hồ sơ.\rCần bổ sung giấy tờ.\r", (string)doc.Content.Text);
        }

        [Fact]
        public void DiffPreview_Dialog_InsideItsWindow_AppliesFromItsButton()
        {
            dynamic app = new WordStub.Application();
            dynamic doc = NewDoc(app, "Đơn vị sử lý hồ sơ.\rCần bổ xung giấy tờ.");
            List<DiffPreviewItem> items = WordFormatterEngine.BuildSpellingDiffPreview(app, new AddInConfig());
            using (var preview = new DiffPreviewForm(items))
            {
                DialogResult result = DialogResult.None;
                // ShowDialog blocks until the button closes the dialog, so the layout and splitter
                // checks run from the timer while it is open.
                WithModal(() => result = preview.ShowDialog(), f =>
                {
                    LayoutAssert.InsideAndUncovered(f);
                    Assert.Equal(420, All(f).OfType<SplitContainer>().Single().SplitterDistance);
                    Click(f, "Áp dụng các mục đã chọn");
                });
                Assert.Equal(DialogResult.OK, result);
            }
            // Both items stay checked, so both paragraphs change.
            Assert.Equal(2, WordFormatterEngine.ApplyDiffPreviewItems(app, items));
            Assert.Equal("Đơn vị xử lý hồ sơ.\rCần bổ sung giấy tờ.\r", (string)doc.Content.Text);
        }

        [Fact]
        public void ClearComments_RemovesTheAuditCommentsAndHighlights()
        {
            // Placing the comments on their words is EngineJobTests' job; here they are cleared.
            dynamic app = new WordStub.Application();
            dynamic doc = NewDoc(app, "Đơn vị sử lý hồ sơ đúng hạn.");
            AuditReport report = WordFormatterEngine.AuditDocument(app, new AddInConfig());
            // Only findings tied to a paragraph (ParagraphIndex > 0) get a comment, and the
            // returned count equals them.
            Assert.Equal(report.Findings.Count(f => f.ParagraphIndex > 0), WordFormatterEngine.AddAuditCommentsToWord(app, report.Findings));
            Assert.NotEqual(0, (int)doc.Comments.Count);

            Assert.NotEqual(0, WordFormatterEngine.HighlightFindingsInWord(app, report.Findings));
            // Range 7 to 12 covers the five characters of "sử lý" after the seven of "Đơn vị ";
            // colour index 7 is yellow.
            Assert.Equal(7, (int)doc.Range(7, 12).HighlightColorIndex);
            WordFormatterEngine.ClearAllComments(app);
            WordFormatterEngine.ClearHighlightsInWord(app);
            Assert.Equal(0, (int)doc.Comments.Count);
            Assert.Equal(0, (int)doc.Range(7, 12).HighlightColorIndex);
        }

        [Fact]
        public void CrossCheck_MoneyWordsAndTableTotalThatDisagree_AreReportedSelectedAndFixed()
        {
            dynamic app = new WordStub.Application();
            dynamic doc = NewDoc(app, "Kinh phí thực hiện là 2.500.000 đồng (Bằng chữ: hai triệu ba trăm nghìn đồng).\r");
            // A 4 x 2 table at the end of the document; cell i goes to row i / 2 + 1 and column i
            // % 2 + 1, so the last value lands in row 4, column 2.
            dynamic table = doc.Tables.Add(doc.Range(doc.Content.End - 1, doc.Content.End - 1), 4, 2);
            string[] cells = { "Nội dung", "Kinh phí", "Hạng mục A", "1.000.000", "Hạng mục B", "1.500.000", "Tổng cộng", "2.600.000" };
            for (int i = 0; i < cells.Length; i++) table.Cell(i / 2 + 1, i % 2 + 1).Range.Text = cells[i];
            using (var form = new CrossCheckForm(app))
            {
                ListView lv = Field<ListView>(form, "_lvIssues");
                Assert.NotEqual(IntPtr.Zero, lv.Handle);
                // The items add up to 2 500 000, so two issues appear: the words in the paragraph
                // and the table total, each proposing the figure's value. Reading Handle creates
                // the list's window before its items are read.
                Assert.Equal(new[] { "hai triệu năm trăm nghìn đồng", "2.500.000" }, lv.Items.Cast<ListViewItem>().Select(i => i.SubItems[3].Text));
                lv.Items[0].Selected = true;
                Call(form, "OnSelectIssue", null, EventArgs.Empty);
                Assert.Equal("hai triệu ba trăm nghìn đồng", (string)app.Selection.Text);
                // After the first issue is applied the list is rebuilt, so the table issue is now
                // the first row and is selected again.
                Call(form, "FixSelected");
                lv.Items[0].Selected = true;
                Assert.Equal("Bảng 1 (Dòng 4, Cột 2)", lv.Items[0].SubItems[1].Text);
                Call(form, "FixSelected");
                Assert.Empty(lv.Items);
            }
            Assert.Equal("Kinh phí thực hiện là 2.500.000 đồng (Bằng chữ: hai triệu năm trăm nghìn đồng).\r", (string)doc.Paragraphs[1].Range.Text);
            // Cell text ends with a paragraph mark and the end-of-cell mark.
            Assert.Equal("2.500.000\r\a", (string)table.Cell(4, 2).Range.Text);
        }

        [Fact]
        public void LegalBasis_OutdatedCitationReplaced_EditedGroupSavedAndInserted()
        {
            // Deleting the saved library keeps an earlier test's edit of group 4 from carrying
            // over.
            File.Delete(LegalBasisService.GetLibraryPath());
            dynamic app = new WordStub.Application();
            dynamic doc = NewDoc(app, "Căn cứ Nghị định số 47/2014/NĐ-CP ngày 15 tháng 5 năm 2014 của Chính phủ;\rĐiều 1.");
            using (var form = new LegalBasisForm(app, new AddInConfig()))
            {
                ListView lv = Field<ListView>(form, "_lvOutdated");
                Assert.NotEqual(IntPtr.Zero, lv.Handle);
                ListViewItem row = Assert.Single(lv.Items.Cast<ListViewItem>());
                Assert.Equal("Nghị định số 47/2014/NĐ-CP", row.SubItems[1].Text);
                row.Selected = true;
                Call(form, "OnReplaceOutdatedClick", null, EventArgs.Empty);
                Assert.Empty(lv.Items);
                // Only the decree number is replaced; the date text after it stays.
                Assert.StartsWith("Căn cứ Nghị định số 88/2024/NĐ-CP ngày 15 tháng 5 năm 2014", (string)doc.Content.Text);

                // The edited group is kept in legal_basis_library.json and inserted at the cursor.
                Field<ListBox>(form, "_lstGroups").SelectedIndex = 4;
                Field<TextBox>(form, "_txtGroupLines").Text = "Căn cứ Luật Tổ chức chính quyền địa phương;\r\nCăn cứ Nghị định số 30/2020/NĐ-CP;";
                doc.Range(doc.Paragraphs[2].Range.Start, doc.Paragraphs[2].Range.Start).Select();
                // Inserting saves the edited group and puts its two lines at the cursor, at the
                // start of the second paragraph.
                Call(form, "OnInsertBlockClick", null, EventArgs.Empty);
            }
            Assert.Equal(2, LegalBasisService.LoadLibrary().Groups[4].Lines.Count);
            Assert.Equal("Căn cứ Luật Tổ chức chính quyền địa phương;", (string)doc.Paragraphs[2].Range.Text.TrimEnd('\r'));
            Assert.Equal("Căn cứ Nghị định số 30/2020/NĐ-CP;", (string)doc.Paragraphs[3].Range.Text.TrimEnd('\r'));
            Assert.Equal("Điều 1.\r", (string)doc.Paragraphs[4].Range.Text);
            // The inserted basis lines are italic.
            Assert.Equal(-1, (int)doc.Paragraphs[2].Range.Font.Italic);
        }

        [Fact]
        public void CrossCheck_Dialog_InsideItsWindow_FixesFromItsButtonAndCloses()
        {
            dynamic app = new WordStub.Application();
            dynamic doc = NewDoc(app, "Kinh phí là 2.500.000 đồng (Bằng chữ: hai triệu ba trăm nghìn đồng).");
            var form = new CrossCheckForm(app);
            // Shown displays the form without blocking and checks its layout.
            LayoutAssert.Shown(form);
            Field<ListView>(form, "_lvIssues").Items[0].Selected = true;
            Click(form, "Tự động sửa mục chọn");
            Assert.Equal("Kinh phí là 2.500.000 đồng (Bằng chữ: hai triệu năm trăm nghìn đồng).\r", (string)doc.Content.Text);
            Click(form, "Đóng");
            // Closing a form shown this way disposes it.
            Assert.True(form.IsDisposed);
        }

        [Fact]
        public void LegalBasis_Dialog_InsideItsWindow_InsertsTheChosenGroup()
        {
            File.Delete(LegalBasisService.GetLibraryPath());
            dynamic app = new WordStub.Application();
            dynamic doc = NewDoc(app, "Điều 1.");
            doc.Range(0, 0).Select();
            using (var form = new LegalBasisForm(app, new AddInConfig()))
            {
                LayoutAssert.Shown(form);
                Assert.Equal(320, All(form).OfType<SplitContainer>().Single().SplitterDistance);
                TabControl tabs = form.Controls.OfType<TabControl>().Single();
                // The second tab is checked too, after DoEvents lets it lay out.
                tabs.SelectedIndex = 1;
                Application.DoEvents();
                LayoutAssert.InsideAndUncovered(form);
                tabs.SelectedIndex = 0;
                Field<ListBox>(form, "_lstGroups").SelectedIndex = 4;
                Click(form, "Chèn vào vị trí con trỏ Word");
            }
            // The inserted line is group 4 as the library holds it after the file was deleted.
            Assert.Equal("Căn cứ Nghị định số 30/2020/NĐ-CP ngày 05 tháng 3 năm 2020 của Chính phủ về công tác văn thư;\r", (string)doc.Paragraphs[1].Range.Text);
            Assert.Equal("Điều 1.\r", (string)doc.Paragraphs[2].Range.Text);
        }

        static string SaveDraft(dynamic app, string text)
        {
            dynamic doc = NewDoc(app, text);
            string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".docx");
            doc.SaveAs2(FileName: path, FileFormat: 16);
            // SaveChanges 0 closes without saving again; the file is already written, and closing
            // lets it be opened for comparison.
            doc.Close(SaveChanges: 0);
            return path;
        }

        [Fact]
        public void DraftCompare_TwoDraftFiles_GiveRows_AndTheExportedTableHoldsThem()
        {
            dynamic app = new WordStub.Application();
            string oldPath = SaveDraft(app, "Điều 1. Phạm vi\rNội dung cũ của điều 1.\rĐoạn bị bỏ.\rĐiều 2. Hiệu lực");
            string newPath = SaveDraft(app, "Điều 1. Phạm vi\rNội dung mới của điều 1.\rĐiều 2. Hiệu lực\rĐoạn thêm mới.");
            using (var form = new DraftCompareForm(app))
            {
                Field<TextBox>(form, "_txtOldPath").Text = oldPath;
                ListView lv = Field<ListView>(form, "_lvDiffs");
                // Each row becomes its sub-item texts joined by "|".
                Func<string[]> shown = () => lv.Items.Cast<ListViewItem>().Select(i => string.Join("|", i.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(x => x.Text))).ToArray();

                // The new draft as the active document, then as a file: the same rows.
                app.Documents.Open(newPath);
                // The first comparison takes the new draft from the active document; the second
                // reads it from its file after the checkbox is cleared.
                Call(form, "OnCompareClick", null, EventArgs.Empty);
                string[] fromActive = shown();
                app.ActiveDocument.Close();
                Field<CheckBox>(form, "_chkNewUseActive").Checked = false;
                Field<TextBox>(form, "_txtNewPath").Text = newPath;
                Call(form, "OnCompareClick", null, EventArgs.Empty);
                Assert.Equal(new[]
                {
                    "1|Điều 1. Phạm vi|Sửa đổi|Nội dung cũ của điều 1.|Nội dung mới của điều 1.",
                    "2|Điều 1. Phạm vi|Lược bỏ|Đoạn bị bỏ.|(Đã lược bỏ)",
                    "3|Điều 2. Hiệu lực|Bổ sung|(Không có)|Đoạn thêm mới.",
                }, shown());
                // Each row names the article heading it falls under; the added paragraph follows
                // "Điều 2", so it is listed there.
                Assert.Equal(fromActive, shown());

                // Export opens a new active document whose first table has a heading row and one
                // row per difference.
                Call(form, "OnExportWordClick", null, EventArgs.Empty);
            }
            dynamic table = app.ActiveDocument.Tables[1];
            Assert.Equal(4, (int)table.Rows.Count);
            Func<int, int, string> cell = (r, c) => ((string)table.Cell(r, c).Range.Text).TrimEnd('\r', '\a');
            Assert.Equal("Nội dung Dự thảo trước", cell(1, 3));
            Assert.Equal(new[] { "Nội dung cũ của điều 1.", "Nội dung mới của điều 1.", "[Sửa đổi] Chỉnh sửa nội dung" }, new[] { cell(2, 3), cell(2, 4), cell(2, 5) });
            Assert.Equal("Đoạn bị bỏ.", cell(3, 3));
            Assert.Equal("Đoạn thêm mới.", cell(4, 4));
            // The second paragraph of the exported document names the old draft's file.
            Assert.Contains(Path.GetFileName(oldPath), (string)app.ActiveDocument.Paragraphs[2].Range.Text);
        }

        [Fact]
        public void DraftCompare_Dialog_InsideItsWindow_ComparesTheTwoDrafts()
        {
            dynamic app = new WordStub.Application();
            string oldPath = SaveDraft(app, "Điều 1. Phạm vi\rNội dung cũ.");
            string newPath = SaveDraft(app, "Điều 1. Phạm vi\rNội dung mới.");
            using (var form = new DraftCompareForm(app))
            {
                LayoutAssert.Shown(form);
                // As each browse button does with the file it picks.
                Field<TextBox>(form, "_txtOldPath").Text = oldPath;
                // Clearing the checkbox makes the comparison read the new draft from the path box.
                Field<CheckBox>(form, "_chkNewUseActive").Checked = false;
                Field<TextBox>(form, "_txtNewPath").Text = newPath;
                Click(form, "Đối chiếu 2 Dự thảo");
                ListViewItem row = Assert.Single(Field<ListView>(form, "_lvDiffs").Items.Cast<ListViewItem>());
                Assert.Equal("Nội dung mới.", row.SubItems[4].Text);
            }
        }
    }
}
