/*
 * Inserts a borderless two-column block at the cursor in a Word document: the issuing agency on
 * the left and, on the right, the copy type, a reference number, place and date, signer title and
 * name. Blank profile fields fall back to fixed defaults, and the left cell's underline comes from
 * WordFormatterEngine.
 */
using System;
using System.Windows.Forms;

namespace WordPRIRENIA0AddIn
{
    public static partial class TemplateLibraryService
    {
        private static void InsertCopyAuthorityBlock(dynamic wordApp, dynamic doc, string copyTypeLabel, AgencyProfile profile)
        {
            var vi = System.Globalization.CultureInfo.GetCultureInfo("vi-VN");
            DateTime now = DateTime.Now;
            string place = string.IsNullOrWhiteSpace(profile.PlaceName) ? "Hà Nội" : profile.PlaceName.Trim();
            string dateLine = string.Format("{0}, ngày {1:00} tháng {2:00} năm {3}", place, now.Day, now.Month, now.Year);
            // Only null falls back here, so an empty or blank agency stays blank, unlike the other
            // fields, which are checked with IsNullOrWhiteSpace.
            string agency = (profile.IssuingAgency ?? "CƠ QUAN SAO BẢN").ToUpper(vi);
            string shortCode = string.IsNullOrWhiteSpace(profile.AgencyShortCode) ? "CQ" : profile.AgencyShortCode.Trim().ToUpperInvariant();
            // Any label other than the two listed maps to "TS"; for example, "SAO Y" with short
            // code "CQ" gives the number line "Số: .../SY-CQ".
            string typeShort = copyTypeLabel == "SAO Y" ? "SY" : (copyTypeLabel == "SAO LỤC" ? "SL" : "TS");
            string title = string.IsNullOrWhiteSpace(profile.SignerTitle) ? "CHÁNH VĂN PHÒNG" : profile.SignerTitle.ToUpper(vi);
            string name = string.IsNullOrWhiteSpace(profile.SignerName) ? "Nguyễn Văn A" : profile.SignerName;

            dynamic r = wordApp.Selection.Range;
            // Collapsing to the start makes the table go in at the cursor instead of replacing the
            // selected text.
            r.Collapse(1);
            dynamic t = doc.Tables.Add(r, 1, 2);
            t.Borders.Enable = 0;
            t.AllowAutoFit = false;
            t.PreferredWidthType = wdPreferredWidthPercent;
            t.PreferredWidth = 100f;
            // Type 2 is a percentage, so the columns split the table width 42/58.
            t.Columns[1].PreferredWidthType = 2;
            t.Columns[1].PreferredWidth = 42f;
            t.Columns[2].PreferredWidthType = 2;
            t.Columns[2].PreferredWidth = 58f;
            dynamic left = t.Cell(1, 1).Range;
            left.Text = agency;
            left.Font.Name = "Times New Roman";
            left.Font.Size = 12.5f;
            // Word takes -1 as true for these font flags.
            left.Font.Bold = -1;
            left.Font.Color = 0;
            left.ParagraphFormat.Alignment = 1;
            left.ParagraphFormat.FirstLineIndent = 0f;
            WordFormatterEngine.ApplyShortCellUnderline(left, true, 56f);
            dynamic right = t.Cell(1, 2).Range;
            // Each "\r" starts a paragraph: label, number, date, title, three empty signing lines,
            // then the name as paragraph 8.
            right.Text = copyTypeLabel + "\rSố: .../" + typeShort + "-" + shortCode + "\r" + dateLine + "\r" + title + "\r\r\r\r" + name;
            right.Font.Name = "Times New Roman";
            right.Font.Color = 0;
            right.ParagraphFormat.Alignment = 1;
            right.ParagraphFormat.FirstLineIndent = 0f;
            right.ParagraphFormat.SpaceBefore = 0f;
            right.ParagraphFormat.SpaceAfter = 2f;
            // These paragraph indexes depend on the text order written to the right cell.
            right.Paragraphs[1].Range.Font.Size = 13.5f;
            right.Paragraphs[1].Range.Font.Bold = -1;
            right.Paragraphs[2].Range.Font.Size = 13f;
            right.Paragraphs[3].Range.Font.Size = 13f;
            right.Paragraphs[3].Range.Font.Italic = -1;
            right.Paragraphs[4].Range.Font.Size = 13.5f;
            right.Paragraphs[4].Range.Font.Bold = -1;
            right.Paragraphs[right.Paragraphs.Count].Range.Font.Size = 13.5f;
            right.Paragraphs[right.Paragraphs.Count].Range.Font.Bold = -1;
        }
    }
}
