/*
 * Runs WordFormatterEngine jobs on a real .docx opened through WordStub.Application, then saves
 * the result and reads it back with the Open XML SDK. Each test builds a small document, opens it
 * with app.Documents.Open and passes the application object to the engine. It then calls SaveAs2
 * to a new path and asserts on the saved XML: paragraph text and run formatting, page size and
 * margins, and the header holding the page number.
 */
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml.Packaging;
using W = DocumentFormat.OpenXml.Wordprocessing;
using Xunit;

namespace WordPRIRENIA0AddIn.Tests
{
    // Jobs of the add-in run on a .docx through the Word stand-in (stubs/Word); the saved .docx shows the change.
    public class WordStandInJobTests
    {
        /// <summary>
        /// Writes the paragraphs into a new file in the temp folder. The package is disposed before
        /// the path is returned, so the file is complete and closed when it is opened again.
        /// </summary>
        static string MakeDocx(params W.Paragraph[] paras)
        {
            string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".docx");
            using (var pkg = WordprocessingDocument.Create(path, DocumentFormat.OpenXml.WordprocessingDocumentType.Document))
                pkg.AddMainDocumentPart().Document = new W.Document(new W.Body(paras));
            return path;
        }

        static W.Run Run(string text, bool bold = false)
        {
            // Preserve keeps leading and trailing spaces in the XML text; the space-cleaning test
            // depends on them.
            var r = new W.Run(new W.Text(text) { Space = DocumentFormat.OpenXml.SpaceProcessingModeValues.Preserve });
            // Run properties must come first inside a run, hence PrependChild rather than
            // AppendChild.
            if (bold) r.PrependChild(new W.RunProperties(new W.Bold()));
            return r;
        }

        [Fact]
        public void RemoveExtraSpaces_CleansSpacesAroundPunctuation_KeepsBold()
        {
            // Spaces sit inside and across three runs, and the middle run is bold.
            string src = MakeDocx(new W.Paragraph(Run("Căn cứ   "), Run("Luật", true), Run("  Tổ chức ( sửa đổi ) , năm 2025 .")));
            dynamic app = new WordStub.Application();
            dynamic doc = app.Documents.Open(src);

            // Six places: two space runs, spaces before ")", "," and ".", and one after "(".
            Assert.Equal(6, WordFormatterEngine.RemoveExtraSpaces(app));
            string saved = src + ".out.docx";
            // The result goes to a second file; 16 is the format value passed to SaveAs2.
            doc.SaveAs2(FileName: saved, FileFormat: 16);

            using (var pkg = WordprocessingDocument.Open(saved, false))
            {
                var para = pkg.MainDocumentPart.Document.Body.Elements<W.Paragraph>().First();
                Assert.Equal("Căn cứ Luật Tổ chức (sửa đổi), năm 2025.", para.InnerText);
                // Only "Luật" stays bold, so removing spaces at run borders does not move text
                // between runs.
                var bold = para.Elements<W.Run>().Where(r => r.RunProperties?.Bold != null);
                Assert.Equal("Luật", string.Concat(bold.Select(r => r.InnerText)));
            }
        }

        [Fact]
        public void PageSetupAndNumbering_GiveA4MarginsAndCentredPageField()
        {
            string src = MakeDocx(new W.Paragraph(Run("Nội dung văn bản")));
            dynamic app = new WordStub.Application();
            dynamic doc = app.Documents.Open(src);
            // Margins are given in millimetres and the page number size in points.
            var cfg = new AddInConfig { MarginTopMm = 20f, MarginBottomMm = 20f, MarginLeftMm = 30f, MarginRightMm = 15f, PageNumberFontSizePt = 13f };

            WordFormatterEngine.FormatPageAndMargins(app, cfg);
            WordFormatterEngine.ApplyStandardPageNumbering(app, cfg);
            // The paper size is read from the live object before saving, and the page size is
            // checked again in the saved file.
            Assert.Equal(7, (int)doc.PageSetup.PaperSize);
            string saved = src + ".out.docx";
            doc.SaveAs2(FileName: saved, FileFormat: 16);

            using (var pkg = WordprocessingDocument.Open(saved, false))
            {
                var main = pkg.MainDocumentPart;
                var sect = main.Document.Body.GetFirstChild<W.SectionProperties>();
                var size = sect.GetFirstChild<W.PageSize>();
                var mar = sect.GetFirstChild<W.PageMargin>();
                // At 1440 twips per inch, 11906 × 16838 twips is 210 × 297 mm.
                Assert.Equal(new uint[] { 11906, 16838 }, new[] { size.Width.Value, size.Height.Value });
                // 20 mm = 56.69 pt = 1134 twips; 30 mm = 1701; 15 mm = 850.
                Assert.Equal(new long[] { 1134, 1134, 1701, 850 }, new long[] { mar.Top.Value, mar.Bottom.Value, mar.Left.Value, mar.Right.Value });
                // TitlePage gives the first page a header of its own in the saved section.
                Assert.NotNull(sect.GetFirstChild<W.TitlePage>());
                // Only one header part is saved, and it holds a single PAGE field.
                var header = main.HeaderParts.Single().Header;
                var field = header.Descendants<W.SimpleField>().Single();
                Assert.Equal("PAGE", field.Instruction.Value.Trim());
                var p = header.Elements<W.Paragraph>().First();
                Assert.Equal("center", p.ParagraphProperties.Justification.Val.InnerText);
                // Font size is stored in half-points, so 13 pt is written as 26.
                Assert.Equal("26", field.Descendants<W.FontSize>().First().Val.Value);
            }
        }
    }
}
