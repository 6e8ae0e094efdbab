/*
 * Inserts a copy-authentication block into a Word document at the end of the current selection,
 * using late-bound Word automation. Each profile field gets a default when it is missing. The
 * block is a borderless two-column table: the left cell holds the agency name, and the right cell
 * holds the copy label, number line, place and date, signer title and signer name. Any label other
 * than "SAO Y" or "SAO LỤC" gets the "TS" code.
 */
using System;
using System.Security.Cryptography;
using System.Windows.Forms;
using System.Web.Script.Serialization;
using System.Globalization; 

namespace WordPRIRENIA0AddIn
{
    public static partial class TemplateLibraryService
    {
        private static void InsertCopyAuthorityBlock(dynamic wordApp, dynamic doc, string copyTypeLabel, AgencyProfile profile)
        {
            // Văn hóa Tiếng Việt dùng để viết hoa tên cơ quan và chức danh
            var culture = System.Globalization.CultureInfo.GetCultureInfo("vi-VN");
            DateTime now = DateTime.Now;
            // The place defaults when it is blank or whitespace. It feeds the date line, for
            // example day 5 of month 3 gives "ngày 05 tháng 03".
            string placeName = string.IsNullOrWhiteSpace(profile.PlaceName) ? "Hà Nội" : profile.PlaceName.Trim();

            string locDateText = string.Format("{0}, ngày {1:00} tháng {2:00} năm {3}", placeName, now.Day, now.Month, now.Year);
            // Only a null agency falls back to the default, so an empty or whitespace name is kept
            // as it is.
            string agencyUpper = (profile.IssuingAgency ?? "CƠ QUAN SAO BẢN").ToUpper(culture);
            string codeUpper = string.IsNullOrWhiteSpace(profile.AgencyShortCode) ? "CQ" : profile.AgencyShortCode.Trim().ToUpperInvariant();

            // Chuẩn hóa mã viết tắt ở dòng số: "Số: .../SY-CC", "SL-CC", "TS-CC"
            string docCopyType = copyTypeLabel == "SAO Y" ? "SY" : (copyTypeLabel == "SAO LỤC" ? "SL" : "TS");

            string signerTitle = string.IsNullOrWhiteSpace(profile.SignerTitle) ? "CHÁNH VĂN PHÒNG" : profile.SignerTitle.ToUpper(culture);
            string signerName = string.IsNullOrWhiteSpace(profile.SignerName) ? "Nguyễn Văn A" : profile.SignerName;

            // Chèn bảng hai cột tại vị trí con trỏ
            dynamic r = wordApp.Selection.Range;
            // Collapsing to the end makes the table go in after the selection instead of replacing
            // it.
            r.Collapse(wdCollapseEnd);
            dynamic t = doc.Tables.Add(r, 1, 2);
            t.Borders.Enable = 0; t.AllowAutoFit = false; t.PreferredWidthType = 2; // Full width
            t.PreferredWidth = 100f;
            // Widths of type 2 with the table at 100 split the row into 42 and 58 parts.
            t.Columns[1].PreferredWidthType = 2; t.Columns[1].PreferredWidth = 42f; 
            t.Columns[2].PreferredWidthType = 2; t.Columns[2].PreferredWidth = 58f;

            t.Cell(1, 1).Range.Text = agencyUpper;
            t.Cell(1, 1).Range.Font.Name = "Times New Roman";
            t.Cell(1, 1).Range.Font.Size = 12.5f;
            t.Cell(1, 1).Range.Font.Bold = -1; // TRUE
            t.Cell(1, 1).Range.Font.Color = 0; // Black
            t.Cell(1, 1).Range.ParagraphFormat.Alignment = 1; // Center
            t.Cell(1, 1).Range.ParagraphFormat.FirstLineIndent = 0f;
            
            // Any error while drawing the rule under the agency name is ignored, so the rest of
            // the block is still built.
            try { t.Cell(1, 1).Range.Paragraphs[1].Borders[-3].LineStyle = 1; } catch {} // wdBorderBottom
            // Each "\r" starts a new paragraph. Paragraphs 1 to 4 are the label, number, date and
            // title, then three empty paragraphs leave signing space, and the name comes last.
            t.Cell(1, 2).Range.Text = copyTypeLabel + "\rSố: .../" + docCopyType + "-" + codeUpper + "\r" + locDateText + "\r" + signerTitle + "\r\r\r\r" + signerName;

            t.Cell(1, 2).Range.Font.Name = "Times New Roman";
            t.Cell(1, 2).Range.Font.Color = 0; // Black
            t.Cell(1, 2).Range.ParagraphFormat.Alignment = 1; // Center
            t.Cell(1, 2).Range.ParagraphFormat.FirstLineIndent = 0f;
            t.Cell(1, 2).Range.ParagraphFormat.SpaceBefore = 0f;
            t.Cell(1, 2).Range.ParagraphFormat.SpaceAfter = 2f;
            t.Cell(1, 2).Range.Paragraphs[1].Range.Font.Size = 13.5f;
            t.Cell(1, 2).Range.Paragraphs[1].Range.Font.Bold = -1;
            t.Cell(1, 2).Range.Paragraphs[2].Range.Font.Size = 13f;
            t.Cell(1, 2).Range.Paragraphs[3].Range.Font.Size = 13f;
            t.Cell(1, 2).Range.Paragraphs[3].Range.Font.Italic = -1;
            t.Cell(1, 2).Range.Paragraphs[4].Range.Font.Size = 13.5f; // Signing title
            t.Cell(1, 2).Range.Paragraphs[4].Range.Font.Bold = -1;
            // The name is found through Count because it sits after the blank paragraphs, not at a
            // fixed index.
            t.Cell(1, 2).Range.Paragraphs[t.Cell(1, 2).Range.Paragraphs.Count].Range.Font.Size = 13.5f; // Signer name
            t.Cell(1, 2).Range.Paragraphs[t.Cell(1, 2).Range.Paragraphs.Count].Range.Font.Bold = -1;
        }
    }
}
