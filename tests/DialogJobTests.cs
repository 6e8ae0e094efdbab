/*
 * Runs the add-in's dialog jobs on documents made through WordStub.Application. Each job is run
 * twice: once through the service calls a dialog makes, and once through the forms themselves by
 * pressing their buttons. Helpers at the top reach private form fields by reflection and find
 * buttons by caption. Another helper presses a button while a WinForms timer closes every modal
 * box it raises and collects the boxes' captions. Each test builds its own application object and
 * temporary folders. The saved format profile and the personal-template list are kept by the
 * services between calls, outside any one application object.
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
    // The dialogs' jobs (copy format, release package, template libraries, batch folder) through the
    // services each dialog calls, and through each dialog's own buttons, on documents of the Word stand-in.
    public class DialogJobTests
    {
        /// <summary>
        /// Reads a private instance field of the form by name through reflection. If the form no
        /// longer declares that name, GetField returns null and the test stops with a
        /// NullReferenceException here instead of an assertion message.
        /// </summary>
        static T Field<T>(Form form, string name)
        {
            return (T)form.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
        }

        /// <summary>
        /// Searches the control tree depth-first for the first control whose Text equals the
        /// caption exactly. A matching control that is not a Button gives null, and its children
        /// are not searched. A caption found nowhere returns null, so the caller's PerformClick
        /// throws.
        /// </summary>
        static Button Button(Control parent, string text)
        {
            foreach (Control c in parent.Controls)
            {
                Button b = c.Text == text ? c as Button : Button(c, text);
                if (b != null) return b;
            }
            return null;
        }

        // Clicks, answering every modal box with the given result; returns the boxes' captions.
        static List<string> Click(Button button, DialogResult answer)
        {
            var captions = new List<string>();
            // This is the WinForms timer, which ticks on the UI thread. It fires only while a
            // message loop runs, here the loop of a modal box opened inside PerformClick. If the
            // click opens no box, PerformClick returns before any tick and the list stays empty.
            var timer = new Timer { Interval = 100 };
            timer.Tick += delegate
            {
                // ToList takes a snapshot first, because setting DialogResult closes the form and
                // would change OpenForms during the loop.
                foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToList())
                {
                    captions.Add(f.Text);
                    f.DialogResult = answer;
                }
            };
            timer.Start();
            button.PerformClick();
            timer.Stop();
            // Distinct keeps first-seen order, so several boxes with the same caption in a row
            // count once. The form tests compare against one-element arrays.
            return captions.Distinct().ToList();
        }

        /// <summary>
        /// Each \r in the text starts a new paragraph, so Paragraphs[n] in the tests counts these
        /// pieces from 1. The tests rely on the most recently added document being the active one.
        /// </summary>
        static dynamic NewDoc(dynamic app, string text)
        {
            dynamic doc = app.Documents.Add();
            doc.Content.Text = text;
            return doc;
        }

        static string Text(dynamic doc) { return (string)doc.Content.Text; }

        static string TempDir()
        {
            // A randomly named folder under the temp path, so no test sees another test's files.
            string d = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(d);
            return d;
        }

        /// <summary>
        /// Shared body paragraph. Later asserts compare output against it to show the text survives
        /// formatting, and the batch test pads spaces into it to see them normalised back.
        /// </summary>
        const string Body = "Nội dung chính của văn bản được trình bày dài hơn ba mươi lăm ký tự.";

        [Fact]
        public void CopyFormat_ProfileFromAnotherOpenDocument_ChangesMarginsAndFonts()
        {
            dynamic app = new WordStub.Application();
            dynamic sample = NewDoc(app, "QUYẾT ĐỊNH\rVề việc thử nghiệm\r" + Body);
            sample.Content.Font.Name = "Arial";
            sample.Content.Font.Size = 12;
            sample.PageSetup.LeftMargin = 70f;
            sample.PageSetup.TopMargin = 60f;
            // Created last, so this is the active document the profile goes to. It has two
            // paragraphs so that Paragraphs[2] checks body text rather than the first line.
            dynamic target = NewDoc(app, Body + "\r" + Body);

            // The dialog's path: pick the other open document, save the profile, reload it, apply.
            List<string> names = FormatCloneService.ListOtherOpenDocumentNames(app);
            // The active target is left out of the list, so only the sample's name remains.
            Assert.Equal(new[] { (string)sample.Name }, names);
            // Saving and then loading back means the profile applied is the one that survived the
            // stored round trip, not the object extracted in memory.
            FormatCloneService.SaveProfile(FormatCloneService.ExtractProfileFromOpenDocumentByName(app, names[0]));
            DocumentFormatProfile profile = FormatCloneService.LoadSavedProfile();
            FormatCloneResult result = FormatCloneService.ApplyProfileToActiveDocument(app, profile, new FormatCloneOptions());

            Assert.Equal(70f, (float)target.PageSetup.LeftMargin, 2);
            Assert.Equal(60f, (float)target.PageSetup.TopMargin, 2);
            Assert.Equal("Arial", (string)target.Paragraphs[2].Range.Font.Name);
            Assert.Equal(12f, Convert.ToSingle(target.Paragraphs[2].Range.Font.Size));
            Assert.Equal(1, result.SectionsUpdated);
            Assert.Contains(sample.Name, result.BuildSummaryMessage(profile.SourceName));
        }

        [Fact]
        public void CopyFormat_TablesAndPageNumbers_FollowTheSample_LayoutTablesKept()
        {
            dynamic app = new WordStub.Application();
            dynamic sample = NewDoc(app, Body + "\r");
            // A range at End - 1 is the empty spot before the final paragraph mark, so the 3x2
            // table lands after the body text.
            dynamic st = sample.Tables.Add(sample.Range(sample.Content.End - 1, sample.Content.End - 1), 3, 2);
            st.Range.Font.Name = "Arial";
            st.Range.Font.Size = 11;
            st.Borders.Enable = 1;
            // The first row is not marked as a repeating heading, which the profile records as
            // TableRepeatHeaderRow false.
            st.Rows[1].HeadingFormat = 0;
            dynamic footer = sample.Sections[1].Footers[1];
            // 33 is Word's wdFieldPage, so this adds a PAGE field to the primary footer. Alignment
            // 2 is wdAlignParagraphRight, which the profile records as PageNumberAlignment 2 with
            // the number not in the header.
            sample.Fields.Add(footer.Range, 33);
            footer.Range.ParagraphFormat.Alignment = 2;
            DocumentFormatProfile profile = FormatCloneService.ExtractProfileFromActiveDocument(app);
            Assert.True(profile.HasTableSample);
            Assert.Equal("Arial", profile.TableFontName);
            Assert.False(profile.TableRepeatHeaderRow);
            Assert.True(profile.HasPageNumbers);
            Assert.False(profile.PageNumberInHeader);
            Assert.Equal(2, profile.PageNumberAlignment);

            // The target holds a borderless 2x2 header table and a bordered content table.
            dynamic target = NewDoc(app, Body + "\r");
            dynamic header = target.Tables.Add(target.Range(0, 0), 2, 2);
            header.Borders.Enable = 0;
            header.Range.Font.Name = "Times New Roman";
            // The range at End - 1 puts this bordered 3x3 table at the end, so it becomes
            // Tables[2] after the header table.
            dynamic data = target.Tables.Add(target.Range(target.Content.End - 1, target.Content.End - 1), 3, 3);
            data.Borders.Enable = 1;
            FormatCloneResult result = FormatCloneService.ApplyProfileToActiveDocument(app, profile, new FormatCloneOptions());

            // Only the bordered table counts as updated and takes the sample font, while the
            // borderless one keeps Times New Roman. The page number goes into the footer alone, as
            // in the sample.
            Assert.Equal(1, result.TablesUpdated);
            Assert.Equal("Arial", (string)target.Tables[2].Range.Font.Name);
            Assert.Equal("Times New Roman", (string)target.Tables[1].Range.Font.Name);
            Assert.Equal(1, (int)target.Sections[1].Footers[1].Range.Fields.Count);
            Assert.Equal(0, (int)target.Sections[1].Headers[1].Range.Fields.Count);

            // A sample without a PAGE field records no numbering; the preview says so.
            NewDoc(app, Body);
            DocumentFormatProfile plain = FormatCloneService.ExtractProfileFromActiveDocument(app);
            Assert.False(plain.HasPageNumbers);
            Assert.False(plain.HasTableSample);
            Assert.Contains("Không đánh số trang", plain.BuildPreviewSummary());
        }

        [Fact]
        public void ReleasePackage_CleansAndWritesDocxAndPdfUnderTheSuggestedName()
        {
            dynamic app = new WordStub.Application();
            dynamic doc = NewDoc(app, "Số: 178/CTr-UBND\rCần Thơ, ngày 21 tháng 4 năm 2026\rCHƯƠNG TRÌNH\rCông tác hỗ trợ sinh viên\r" + Body);
            doc.Comments.Add(doc.Paragraphs[5].Range, "Sửa lại");
            doc.BuiltInDocumentProperties["Author"].Value = "Nguyễn Văn B";
            string folder = TempDir();

            // Taken before cleaning. The number line has its slash turned into an underscore and
            // its code uppercased, and the date uses two-digit day and month. The type title loses
            // its diacritics and stays in capitals, and the summary is lowercase ASCII, all joined
            // with underscores.
            string name = ReleasePackageService.SuggestArchiveBaseNameFromActiveDoc(app);
            // The counts checked below show that the one comment and the one author property set
            // above were each removed once.
            SanitizeReport rep = ReleasePackageService.SanitizeActiveDocument(app, true, true, true, true, false);
            string docx, pdf;
            ReleasePackageService.ExportReleaseFiles(app, folder, name, true, true, out docx, out pdf);

            Assert.Equal("178_CTR-UBND_21-04-2026_CHUONG_TRINH_cong_tac_ho_tro_sinh_vien", name);
            Assert.Equal(1, rep.CommentsRemoved);
            Assert.Equal(1, rep.PropertiesCleared);
            // Exactly two files are written, both named from the suggested base name.
            Assert.Equal(new[] { name + ".docx", name + ".pdf" }, Directory.GetFiles(folder).Select(Path.GetFileName).OrderBy(f => f).ToArray());
            // Reopening the written .docx shows the cleaning reached the saved file, not only the
            // open document.
            dynamic back = app.Documents.Open(Path.Combine(folder, name + ".docx"));
            Assert.Equal(0, (int)back.Comments.Count);
        }

        [Fact]
        public void StandardTemplate_CreatesItsDocument()
        {
            dynamic app = new WordStub.Application();
            var cfg = new AddInConfig();
            // The short code is lowercase and the agency name is mixed case, so the asserts show
            // both uppercased in the text. The signer name appears as given.
            cfg.Profiles.Add(new AgencyProfile { ProfileName = "UB", IssuingAgency = "Ủy ban nhân dân xã A", AgencyShortCode = "ubnd", SignerName = "Trần Văn C" });
            StandardTemplateEntry entry = TemplateLibraryService.GetStandardGroups().SelectMany(g => g.Templates).Single(t => t.Id == "HC_QUYETDINH");

            TemplateLibraryService.CreateDocumentFromStandardTemplate(app, entry, cfg, true);

            // The true argument made exactly one new document, and it is the active one.
            Assert.Equal(1, (int)app.Documents.Count);
            string text = Text(app.ActiveDocument);
            foreach (string part in new[] { "ỦY BAN NHÂN DÂN XÃ A", "Số: .../QĐ-UBND", "QUYẾT ĐỊNH", "Điều 2. Quyết định này", "Nơi nhận:", "Trần Văn C" })
                Assert.Contains(part, text);
        }

        [Fact]
        public void StandardTemplate_NumberLineAndLayoutFollowTheEntry()
        {
            dynamic app = new WordStub.Application();
            var cfg = new AddInConfig();
            // The profile has only a short code, so each number line below shows where that code
            // goes in a given standard: after a dash and slash for the party form, before "-..."
            // for the công văn.
            cfg.Profiles.Add(new AgencyProfile { ProfileName = "Đảng ủy", AgencyShortCode = "ĐU" });
            var all = TemplateLibraryService.GetStandardGroups().SelectMany(g => g.Templates).ToList();

            // Party standard: dash number and its own top-right line.
            TemplateLibraryService.CreateDocumentFromStandardTemplate(app, all.Single(t => t.Id == "DANG_QUYETDINH"), cfg, true);
            string party = Text(app.ActiveDocument);
            Assert.Contains("Số ...-QĐ/ĐU", party);
            Assert.Contains("ĐẢNG CỘNG SẢN VIỆT NAM", party);

            // Công văn: no type title; its summary and the "Số: .../code-..." line.
            TemplateLibraryService.CreateDocumentFromStandardTemplate(app, all.Single(t => t.Id == "HC_CONGVAN"), cfg, true);
            string cv = Text(app.ActiveDocument);
            Assert.Contains("Số: .../ĐU-...", cv);
            Assert.Contains("V/v phối hợp", cv);

            // Personal petition: motto block and the petitioner's signature, no number line.
            TemplateLibraryService.CreateDocumentFromStandardTemplate(app, all.Single(t => t.Id == "CN_DON_NGHIPHEP"), cfg, true);
            string petition = Text(app.ActiveDocument);
            Assert.Contains("ĐƠN XIN NGHỈ PHÉP", petition);
            Assert.Contains("NGƯỜI LÀM ĐƠN", petition);
            Assert.DoesNotContain("Số:", petition);

            // Without a new document the entry goes into the open one.
            TemplateLibraryService.CreateDocumentFromStandardTemplate(app, all.Single(t => t.Id == "HC_BAOCAO"), cfg, false);
            // Three documents come from the earlier calls with true; the false call added none.
            Assert.Equal(3, (int)app.Documents.Count);
            Assert.Contains("BÁO CÁO", Text(app.ActiveDocument));
        }

        [Fact]
        public void StandardTemplate_LessonPlanHasItsPartsAndNoNumberOrSigner()
        {
            dynamic app = new WordStub.Application();
            var cfg = new AddInConfig();
            // The profile sets a signer title and short code, so their absence below shows the
            // lesson plan ignores them.
            cfg.Profiles.Add(new AgencyProfile { ProfileName = "Trường", IssuingAgency = "Trường THCS A", AgencyShortCode = "THCS", SignerTitle = "Hiệu trưởng" });
            StandardTemplateEntry entry = TemplateLibraryService.GetStandardGroups().SelectMany(g => g.Templates).Single(t => t.Id == "GD_GIAOAN_5512");

            TemplateLibraryService.CreateDocumentFromStandardTemplate(app, entry, cfg, true);

            dynamic doc = app.ActiveDocument;
            string text = Text(doc);
            foreach (string part in new[] { "TRƯỜNG THCS A", "KẾ HOẠCH BÀI DẠY", "I. MỤC TIÊU", "II. THIẾT BỊ DẠY HỌC VÀ HỌC LIỆU", "III. TIẾN TRÌNH DẠY HỌC",
                "Hoạt động 1: Mở đầu", "Hoạt động 2:", "Hoạt động 3:", "Hoạt động 4:" })
                Assert.Contains(part, text);
            // Contains is a substring test, so none of these words may appear anywhere. This also
            // checks that the signer title is not written in capitals.
            foreach (string part in new[] { "Số", "Nơi nhận", "HIỆU TRƯỞNG" })
                Assert.DoesNotContain(part, text);
            Assert.Equal(1, (int)doc.Tables.Count);
        }

        [Fact]
        public void AttachedTemplates_EachOpensWithThePartsOfItsKind()
        {
            dynamic app = new WordStub.Application();
            foreach (AttachedTemplateInfo info in DocumentTemplates.GetAttachedTemplates().Where(t => !t.IsSpreadsheet))
            {
                DocumentTemplates.OpenAttachedTemplate(app, info.Id);
                string text = Text(app.ActiveDocument);
                // The Id prefix picks the expected title. BB is tested before B because Ids that
                // start with BB also start with B. An Id matching none of the prefixes expects the
                // last title.
                string kind = info.Id.StartsWith("CV") ? "V/v ..." : info.Id.StartsWith("ToTrinh") ? "TỜ TRÌNH" : info.Id.StartsWith("BB") ? "BIÊN BẢN"
                    : info.Id.StartsWith("B") ? "BÁO CÁO" : "PHIẾU Ý KIẾN CHỈ ĐẠO";
                foreach (string part in new[] { "TRUNG TÂM PHÁT TRIỂN QUỸ ĐẤT", "CỘNG HÒA XÃ HỘI CHỦ NGHĨA VIỆT NAM", "Độc lập - Tự do - Hạnh phúc",
                    "ngày ... tháng ... năm", kind, "Nơi nhận:", "Họ và tên" })
                    Assert.True(text.Contains(part), info.Id + ": " + part);
                // The header table and the signer table.
                Assert.Equal(2, (int)app.ActiveDocument.Tables.Count);
                // Every Id except these two must carry a number line, and these two must not.
                Assert.Equal(info.Id != "BBTTPTQDKhongSo" && info.Id != "PhieuYKienChiDao", text.Contains("Số: .../"));
                Assert.DoesNotContain(info.DisplayName, text);
            }
            // Each template opened its own document and none was closed, so the count is the
            // number of non-spreadsheet templates, which the test fixes at twelve.
            Assert.Equal(12, (int)app.Documents.Count);
        }

        [Fact]
        public void AttachedTemplates_AllShipped_PersonalTemplatesAddOpenRemove()
        {
            // Spreadsheet templates are included here: every shipped template must extract to a
            // non-empty file.
            foreach (AttachedTemplateInfo info in DocumentTemplates.GetAttachedTemplates())
            {
                string path = DocumentTemplates.ExtractTemplateFile(info);
                Assert.True(new FileInfo(path).Length > 0, info.Id);
            }
            // An unknown Id gives null rather than throwing.
            Assert.Null(DocumentTemplates.FindAttachedTemplate("KHONG_CO"));

            dynamic app = new WordStub.Application();
            string src = Path.Combine(TempDir(), "Mau rieng.docx");
            dynamic mine = NewDoc(app, "Mẫu riêng của tôi");
            // FileFormat 16 is Word's wdFormatDocumentDefault (.docx) and SaveChanges 0 is
            // wdDoNotSaveChanges.
            mine.SaveAs2(FileName: src, FileFormat: 16);
            mine.Close(SaveChanges: 0);

            // With a null second argument, the display name comes from the file name without its
            // extension.
            MyTemplateItem added = TemplateLibraryService.AddCustomMyTemplate(src, null);
            Assert.Equal("Mau rieng", added.DisplayName);
            Assert.Contains(TemplateLibraryService.GetAllMyTemplates(), t => t.Id == added.Id && !t.IsBuiltIn);
            TemplateLibraryService.OpenMyTemplate(app, added);
            Assert.Contains("Mẫu riêng của tôi", Text(app.ActiveDocument));

            // The first removal deletes the stored copy and returns true; the second finds nothing
            // and returns false.
            Assert.True(TemplateLibraryService.RemoveCustomMyTemplate(added.Id));
            Assert.False(File.Exists(added.CustomFilePath));
            Assert.DoesNotContain(TemplateLibraryService.GetAllMyTemplates(), t => t.Id == added.Id);
            Assert.False(TemplateLibraryService.RemoveCustomMyTemplate(added.Id));

            // A list that can't be read is not overwritten by the next import.
            string list = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "WordPRIRENIA0AddIn", "my_templates.json");
            File.WriteAllText(list, "[{\"Id\":");
            try
            {
                Assert.ThrowsAny<Exception>(() => TemplateLibraryService.AddCustomMyTemplate(src, null));
                Assert.Equal("[{\"Id\":", File.ReadAllText(list));
            }
            finally { File.Delete(list); }
        }

        [Fact]
        public void BatchFolder_TwoDocxFilesComeOutFormattedAndExported()
        {
            dynamic app = new WordStub.Application();
            string input = TempDir();
            string output = Path.Combine(input, "KetQua_ChuanHoa");
            foreach (string n in new[] { "a.docx", "b.docx" })
            {
                // The extra spaces before one word let the paragraph 5 check show spacing
                // normalised. Arial and the 40 pt left margin are there to be replaced.
                dynamic d = NewDoc(app, "Số: 12/TB-UBND\rHà Nội, ngày 5 tháng 4 năm 2026\rTHÔNG BÁO\rVề việc nghỉ lễ\r" + Body.Replace(" bản", "   bản"));
                d.Content.Font.Name = "Arial";
                d.PageSetup.LeftMargin = 40f;
                d.SaveAs2(FileName: Path.Combine(input, n), FileFormat: 16);
                d.Close(SaveChanges: 0);
            }
            // A non-Word file that discovery must skip, so exactly two files are found.
            File.WriteAllText(Path.Combine(input, "ghi chu.txt"), "không phải văn bản Word");
            var cfg = new AddInConfig();
            var options = new BatchFolderOptions { InputFolder = input, OutputFolder = output, RenameStandardPRIRENIA0 = true };

            // The dialog's loop: discover, then one call per file with one pool of output names.
            List<string> files = BatchFolderProcessor.DiscoverWordFiles(input, false, output);
            Assert.Equal(2, files.Count);
            // One case-insensitive set is shared by all calls. Both inputs yield the same base
            // name, so the second file gets the _2 suffix.
            var used = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (string f in files)
            {
                string summary, error;
                Assert.True(BatchFolderProcessor.ProcessSingleFile(app, f, options, cfg, used, out summary, out error), error);
            }

            // Worked example: day 5 and month 4 become 05-04. The leading words of the summary
            // line are dropped, and the rest is lowercased without diacritics.
            string name = "12_TB-UBND_05-04-2026_THONG_BAO_nghi_le";
            // Ordinal order puts '.' before '_', so both files of the plain name come before the
            // _2 pair.
            Assert.Equal(new[] { name + ".docx", name + ".pdf", name + "_2.docx", name + "_2.pdf" },
                Directory.GetFiles(output).Select(Path.GetFileName).OrderBy(f => f, StringComparer.Ordinal).ToArray());
            // The processor closed every document it opened, and the test had closed its own.
            Assert.Equal(0, (int)app.Documents.Count);
            dynamic outDoc = app.Documents.Open(Path.Combine(output, name + "_2.docx"));
            // The 40 pt margin was replaced; the test fixes the expected value at 85 pt.
            Assert.Equal(85f, (float)outDoc.PageSetup.LeftMargin, 0);
            Assert.Equal("Times New Roman", (string)outDoc.Paragraphs[5].Range.Font.Name);
            // The padded spaces are gone: the paragraph text is Body again, plus its paragraph
            // mark.
            Assert.Equal(Body + "\r", (string)outDoc.Paragraphs[5].Range.Text);
            // Earlier output is not picked up as input again.
            Assert.Equal(2, BatchFolderProcessor.DiscoverWordFiles(input, true, output).Count);
        }

        [Fact]
        public void CopyFormatForm_NoOtherDocument_ReadsTheSampleFileAndApplies()
        {
            dynamic app = new WordStub.Application();
            string file = Path.Combine(TempDir(), "mau.docx");
            dynamic sample = NewDoc(app, Body);
            sample.PageSetup.LeftMargin = 65f;
            sample.SaveAs2(FileName: file, FileFormat: 16);
            // Closing the sample leaves the target as the only open document, so the form starts
            // on the file choice rather than the open-document one.
            sample.Close(SaveChanges: 0);
            dynamic target = NewDoc(app, Body);

            using (var form = new CopyFormatForm(app))
            {
                LayoutAssert.Shown(form);
                Assert.False(Field<RadioButton>(form, "_radOpenDoc").Checked);
                Assert.True(Field<RadioButton>(form, "_radFile").Checked);
                Field<TextBox>(form, "_txtFile").Text = file;
                // Reading the sample raises no modal box, and the preview then names the file.
                Assert.Empty(Click(Button(form, "Đọc định dạng mẫu"), DialogResult.OK));
                Assert.Contains("mau.docx", Field<TextBox>(form, "_txtPreview").Text);
                // Applying raises one box, answered OK, before the form is disposed.
                Assert.Equal(new[] { "Copy định dạng" }, Click(Button(form, "Áp dụng vào văn bản hiện tại"), DialogResult.OK));
            }
            Assert.Equal(65f, (float)target.PageSetup.LeftMargin, 2);
        }

        [Fact]
        public void ReleasePackageForm_EmptyFolderCleansNothing_ThenPackages()
        {
            dynamic app = new WordStub.Application();
            dynamic doc = NewDoc(app, "Số: 178/CTr-UBND\rCHƯƠNG TRÌNH\r" + Body);
            doc.Comments.Add(doc.Paragraphs[3].Range, "Sửa lại");
            string folder = TempDir();

            using (var form = new ReleasePackageForm(app))
            {
                LayoutAssert.Shown(form);
                Button run = Button(form, "Dọn sạch & Xuất bản");
                // With an empty folder, the run raises a box and stops before cleaning, as the
                // unchanged comment count shows.
                Field<TextBox>(form, "_txtFolder").Text = "";
                Assert.Equal(new[] { "Đóng gói phát hành" }, Click(run, DialogResult.OK));
                Assert.Equal(1, (int)doc.Comments.Count);
                Field<TextBox>(form, "_txtFolder").Text = folder;
                // Success raises a box with the same caption.
                Assert.Equal(new[] { "Đóng gói phát hành" }, Click(run, DialogResult.OK));
            }
            Assert.Equal(0, (int)doc.Comments.Count);
            Assert.Equal(new[] { ".docx", ".pdf" }, Directory.GetFiles(folder).Select(Path.GetExtension).OrderBy(e => e).ToArray());
        }

        [Fact]
        public void TemplateLibraryForm_GroupListKeepsItsWidth_CreateButtonMakesTheDocument()
        {
            dynamic app = new WordStub.Application();
            using (var form = new TemplateLibraryForm(app, new AddInConfig(), 0))
            {
                LayoutAssert.Shown(form);
                // The width is read after the form has been shown and laid out.
                Assert.Equal(285, Field<ListBox>(form, "_lstGroups").Width);
                // Plain PerformClick: this button must raise no modal box, since nothing here
                // would close one and the test would hang.
                Button(form, "Tạo văn bản từ mẫu này (1-Click)").PerformClick();
            }
            Assert.Equal(1, (int)app.Documents.Count);
        }

        [Fact]
        public void BatchFolderForm_StartButtonProcessesTheFolder()
        {
            dynamic app = new WordStub.Application();
            string input = TempDir();
            string output = Path.Combine(input, "KetQua_ChuanHoa");
            dynamic d = NewDoc(app, "THÔNG BÁO\r" + Body);
            d.SaveAs2(FileName: Path.Combine(input, "a.docx"), FileFormat: 16);
            d.Close(SaveChanges: 0);

            using (var form = new BatchFolderForm(app, new AddInConfig()))
            {
                LayoutAssert.Shown(form);
                // As the source picker does: the folder, then the output folder suggested beside it.
                Field<TextBox>(form, "_txtInputFolder").Text = input;
                Field<TextBox>(form, "_txtOutputFolder").Text = output;
                // The completion box is answered No. Unlike the batch test with
                // RenameStandardPRIRENIA0 set, the outputs keep the source file's name.
                Assert.Equal(new[] { "Xử lý hàng loạt hoàn tất" }, Click(Button(form, "Bắt đầu xử lý hàng loạt"), DialogResult.No));
            }
            Assert.Equal(new[] { "a.docx", "a.pdf" }, Directory.GetFiles(output).Select(Path.GetFileName).OrderBy(f => f).ToArray());
        }
    }
}
