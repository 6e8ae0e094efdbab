/*
 * Runs the formatting engine's ribbon jobs on .docx files built with the Open XML SDK and opened
 * through WordStub.Application. Each test then saves a copy and reads its paragraphs back with the
 * SDK to check the stored XML. Font sizes are in half-points and spacing in twips, so the asserted
 * strings are the engine's settings converted to those units.
 */
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml.Packaging;
using W = DocumentFormat.OpenXml.Wordprocessing;
using Xunit;

namespace WordPRIRENIA0AddIn.Tests
{
    // Engine jobs of the ribbon, run as Connect calls them on a .docx through the Word stand-in.
    public class EngineJobTests
    {
        static W.Paragraph Para(params W.Run[] runs) { return new W.Paragraph(runs); }

        /// <summary>
        /// Size is in half-points, 24 being 12 pt. Space=Preserve keeps trailing spaces, such as
        /// the one after "Kính gửi: ", in the saved XML.
        /// </summary>
        static W.Run Run(string text, string font = "Arial", int halfPoints = 24)
        {
            return new W.Run(new W.RunProperties(new W.RunFonts { Ascii = font, HighAnsi = font }, new W.FontSize { Val = halfPoints.ToString() }),
                new W.Text(text) { Space = DocumentFormat.OpenXml.SpaceProcessingModeValues.Preserve });
        }

        /// <summary>
        /// Writes and disposes the package so the file is complete, then opens it through a fresh
        /// application handed back by out.
        /// </summary>
        static dynamic Open(out dynamic app, params W.Paragraph[] paras)
        {
            string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".docx");
            using (var pkg = WordprocessingDocument.Create(path, DocumentFormat.OpenXml.WordprocessingDocumentType.Document))
                pkg.AddMainDocumentPart().Document = new W.Document(new W.Body(paras));
            app = new WordStub.Application();
            return app.Documents.Open(path);
        }

        /// <summary>
        /// Saves beside the source under a .out.docx name. The paragraphs are cloned so they stay
        /// usable after the package is closed.
        /// </summary>
        static W.Paragraph[] SavedParagraphs(dynamic doc)
        {
            string saved = (string)doc.FullName + ".out.docx";
            doc.SaveAs2(FileName: saved, FileFormat: 16);
            using (var pkg = WordprocessingDocument.Open(saved, false))
                return pkg.MainDocumentPart.Document.Body.Elements<W.Paragraph>().Select(p => (W.Paragraph)p.CloneNode(true)).ToArray();
        }

        [Fact]
        public void FormatFontsAndParagraphs_SetsBodyFontIndentSpacingAndRecipientBlock()
        {
            dynamic app;
            dynamic doc = Open(out app, Para(Run("Thực hiện Kế hoạch số 12/KH-UBND, Sở báo cáo như sau.")),
                Para(Run("Nơi nhận:")), Para(Run("- Như trên;")), Para(Run("- Lưu: VT.")));
            // Worked units: 14 pt is 28 half-points, and 1.27 cm is half an inch or 720 twips. 6
            // pt is 120 twips, and a 1.2 multiple is 288 in 240ths of a line.
            var cfg = new AddInConfig { BodyFontSizePt = 14f, FirstLineIndentCm = 1.27f, SpaceBeforePt = 6f, SpaceAfterPt = 6f, LineSpacingMultiple = 1.2f };

            WordFormatterEngine.FormatFontsAndParagraphs(app, cfg);

            W.Paragraph[] p = SavedParagraphs(doc);
            var body = p[0].Elements<W.Run>().First().RunProperties;
            Assert.Equal("Times New Roman", body.RunFonts.Ascii.Value);
            Assert.Equal("28", body.FontSize.Val.Value);
            Assert.Equal("000000", body.Color.Val.Value);
            Assert.Equal("720", p[0].ParagraphProperties.Indentation.FirstLine.Value);
            var sp = p[0].ParagraphProperties.SpacingBetweenLines;
            Assert.Equal(new[] { "120", "120", "288" }, new[] { sp.Before.Value, sp.After.Value, sp.Line.Value });

            var head = p[1].Elements<W.Run>().First().RunProperties;
            Assert.Equal("24", head.FontSize.Val.Value);
            Assert.NotNull(head.Bold);
            Assert.NotNull(head.Italic);
            Assert.Equal("22", p[2].Elements<W.Run>().First().RunProperties.FontSize.Val.Value);
            Assert.Equal("0", p[3].ParagraphProperties.Indentation.FirstLine.Value);
        }

        [Fact]
        public void ConvertLegacyFonts_TurnsTcvn3AndVniTextIntoUnicodeTimesNewRoman()
        {
            dynamic app;
            dynamic doc = Open(out app, Para(Run("Céng hoµ x· héi chñ nghÜa ViÖt Nam", ".VnTime")),
                Para(Run("Kính gửi: "), Run("Sôû Noäi vuï", "VNI-Times")),
                Para(Run("Kính gửi: ", "Times New Roman"), Run("Së Tµi chÝnh, Së KÕ ho¹ch vµ §Çu t\u00AD.", ".VnTime")));

            // Both legacy-font paragraphs must count, so the result is at least 2.
            Assert.True(WordFormatterEngine.ConvertLegacyFonts(app) >= 2);

            W.Paragraph[] p = SavedParagraphs(doc);
            Assert.Equal("Cộng hoà xã hội chủ nghĩa Việt Nam", p[0].InnerText);
            Assert.Equal("Kính gửi: Sở Nội vụ", p[1].InnerText);
            Assert.Equal("Kính gửi: Sở Tài chính, Sở Kế hoạch và Đầu tư.", p[2].InnerText);
            // The Run helper's default Arial run was not legacy and stays Arial; every converted
            // run ends up in Times New Roman.
            var fonts = p.SelectMany(x => x.Descendants<W.RunFonts>()).Select(f => f.Ascii.Value).Distinct().OrderBy(n => n);
            Assert.Equal(new[] { "Arial", "Times New Roman" }, fonts);
        }

        [Fact]
        public void InsertMoneyInWords_ReadsTheSelectedAmountAfterIt()
        {
            dynamic app;
            dynamic doc = Open(out app, Para(Run("Tổng số tiền 2.345.000 đồng.", "Times New Roman", 28)));
            // Offset 13 is the length of "Tổng số tiền ", so the selection covers the amount and
            // its unit.
            doc.Range(13, 13 + "2.345.000 đồng".Length).Select();

            string words, err;
            Assert.True(WordFormatterEngine.InsertMoneyInWordsForSelection(app, out words, out err), err);

            W.Paragraph p = SavedParagraphs(doc)[0];
            Assert.Equal("Tổng số tiền 2.345.000 đồng (hai triệu ba trăm bốn mươi lăm nghìn đồng).", p.InnerText);
            // The returned words must equal the italic runs' text. A run counts as italic when its
            // Val is true, or, lacking Val, when the Italic element is present.
            Assert.Equal(words, string.Concat(p.Elements<W.Run>().Where(r => r.RunProperties?.Italic?.Val?.Value ?? r.RunProperties?.Italic != null).Select(r => r.InnerText)));
        }

        [Fact]
        public void AddAuditCommentsToWord_PutsTheSpellingCommentOnTheWrongWords()
        {
            dynamic app;
            dynamic doc = Open(out app, Para(Run("Đề nghị các đơn vị khẩn trương sử lý hồ sơ.", "Times New Roman", 28)));
            var cfg = new AddInConfig();

            AuditReport report = WordFormatterEngine.AuditDocument(app, cfg);
            Assert.True(WordFormatterEngine.AddAuditCommentsToWord(app, report.Findings) >= 1);

            // Whole-paragraph findings (spacing) mark the paragraph; the spelling one marks its words.
            dynamic comment = ((System.Collections.IEnumerable)doc.Comments).Cast<dynamic>().Single(c => ((string)c.Range.Text).Contains("SPELL_DICT"));
            // Scope is the commented text, so this comment sits on the two wrong words only.
            Assert.Equal("sử lý", (string)comment.Scope.Text);
            Assert.Contains("xử lý", (string)comment.Range.Text);
        }
    
        [Fact]
        public void FixAllSpellingAndCase_CorrectsEachParagraph()
        {
            dynamic app;
            dynamic doc = Open(out app, Para(Run("Kính gửi: Sở Nội vụ", "Times New Roman", 28)),
                Para(Run("các đơn vị khẩn trương sử lý  hồ sơ .", "Times New Roman", 28)));

            // Only the second paragraph changes, so the count is 1. It gets the word correction, a
            // capital first letter, the double space collapsed and the space before the period
            // removed.
            Assert.Equal(1, WordFormatterEngine.FixAllSpellingAndCase(app, new AddInConfig()));
            Assert.Equal("Các đơn vị khẩn trương xử lý hồ sơ.", SavedParagraphs(doc)[1].InnerText);
        }

        [Fact]
        public void InsertFullTemplate_WritesHeaderTitleAndRecipientBlock()
        {
            dynamic app;
            // Starts from a single empty paragraph, so all the checked text comes from the
            // template.
            dynamic doc = Open(out app, Para());
            var cfg = new AddInConfig();
            cfg.Profiles.Add(new AgencyProfile { ProfileName = "A", IssuingAgency = "SỞ NỘI VỤ", AgencyShortCode = "SNV" });

            WordFormatterEngine.InsertFullTemplate(app, TemplateKind.QuyetDinh, cfg);

            string text = (string)doc.Content.Text;
            Assert.Contains("SỞ NỘI VỤ", text);
            Assert.Contains("QUYẾT ĐỊNH", text);
            Assert.Contains("Nơi nhận:", text);
        }
    }
}
