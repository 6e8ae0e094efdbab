/*
 * Builds a Vietnamese personal petition in a Word document. It adds the centered national header
 * and motto, the document title, an optional summary and the body paragraphs, then a borderless
 * two-column table whose right cell holds the dated signature block.
 */
using System;
using System.Drawing;

namespace WordPRIRENIA0AddIn
{
    public static partial class TemplateLibraryService
    {
        private static void BuildPersonalPetitionDocument(dynamic doc, StandardTemplateEntry entry, AddInConfig cfg, AgencyProfile profile, System.Globalization.CultureInfo vi)
        {
            AppendPara(doc, "CỘNG HÒA XÃ HỘI CHỦ NGHĨA VIỆT NAM", 13f, true, false, 1, 0f, 0f, 2f);
            AppendPara(doc, "Độc lập - Tự do - Hạnh phúc", 13.5f, true, false, 1, 0f, 0f, 10f);
            try
            {
                // In Word, -3 selects the bottom border, so this draws a single line under the
                // second paragraph. Any failure is ignored and the document is still built.
                doc.Paragraphs[2].Borders[-3].LineStyle = 1;
            }
            catch { }
            AppendPara(doc, entry.DocTypeUpper, 14f, true, false, 1, 0f, 8f, 4f);
            if (!string.IsNullOrEmpty(entry.SummaryPlaceholder))
                AppendPara(doc, entry.SummaryPlaceholder, 13.5f, true, false, 1, 0f, 0f, 8f);
            if (entry.BodyParagraphs != null)
                foreach (var b in entry.BodyParagraphs)
                {
                    // A paragraph that starts with "Kính gửi:" gets alignment 1, no 1.27 cm indent
                    // value and 4 points before. Other paragraphs get alignment 3 with the indent.
                    bool serial = b.StartsWith("Kính gửi:");
                    AppendPara(doc, b, 14f, false, false, serial ? 1 : 3, serial ? 0f : WordFormatterEngine.CmToPoints(1.27f), serial ? 4f : 0f, 6f);
                }
            var d = DateTime.Now;
            var place = string.IsNullOrWhiteSpace(profile.PlaceName) ? "Hà Nội" : profile.PlaceName.Trim();
            // The day and month are padded to two digits, so day 5 becomes "05".
            string date = string.Format("{0}, ngày {1:00} tháng {2:00} năm {3}", place, d.Day, d.Month, d.Year);
            // Collapsing at End-1 puts the table before the document's final paragraph mark.
            var pos = doc.Range(doc.Content.End - 1, doc.Content.End - 1);
            pos.Collapse(0);
            var tb = doc.Tables.Add(pos, 1, 2);
            tb.Borders.Enable = 0;
            tb.AllowAutoFit = false;
            // Type 2 makes the widths percentages: the left column takes 45% and the right 55%.
            tb.PreferredWidthType = 2;
            tb.PreferredWidth = 100f;
            tb.Columns[1].PreferredWidth = 45f;
            tb.Columns[2].PreferredWidth = 55f;
            var c1 = tb.Cell(1, 2);
            // Each "\r" starts a new paragraph. The formatting below relies on this order: date,
            // title, instruction.
            c1.Range.Text = date + "\rNGƯỜI LÀM ĐƠN\r(Ký, ghi rõ họ tên)\r\r\r....................................";
            c1.Range.Font.Name = "Times New Roman";
            c1.Range.Font.Size = 13.5f;
            c1.Range.Font.Color = 0;
            c1.Range.ParagraphFormat.Alignment = 1;
            c1.Range.ParagraphFormat.FirstLineIndent = 0f;
            c1.Range.Paragraphs[1].Range.Font.Italic = -1;
            c1.Range.Paragraphs[2].Range.Font.Bold = -1;
            c1.Range.Paragraphs[3].Range.Font.Italic = -1;
            c1.Range.Paragraphs[3].Range.Font.Size = 12f;
        }
    }
}
