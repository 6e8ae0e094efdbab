/*
 * Builds a borderless two-by-two header table at a given character position in a Word document,
 * using late-bound COM calls. The top row holds the uppercased agency names on the left and the
 * spec's one or two top-right lines on the right. The bottom row holds the caller's number line
 * and a place-and-date line built from the current date. Afterwards it adds a paragraph after the
 * table and returns a collapsed range near the end of the document.
 */
using System;
using System.Globalization;

namespace WordPRIRENIA0AddIn
{
    public static partial class WordFormatterEngine
    {
        private static object InsertHeaderTableAt(dynamic doc, int charPos, AgencyProfile profile, string numberLine, StandardSpec spec = null)
        {
            // A null spec falls back to the PRIRENIA0_HanhChinh standard, so the right-hand lines
            // always come from a spec.
            if (spec == null) spec = DocumentStandards.GetSpec(DocumentStandardType.PRIRENIA0_HanhChinh);

            dynamic range = doc.Range(charPos, charPos);
            // Collapsing to the start places the table at charPos even if Range returned a span.
            range.Collapse(1);
            dynamic table = doc.Tables.Add(range, 2, 2);
            table.Borders.Enable = 0;
            table.AllowAutoFit = false;
            // Width type 2 is a percentage, so the table fills the full width and the columns
            // split it 42 to 58.
            table.PreferredWidthType = 2;
            table.PreferredWidth = 100f;
            table.Columns[1].PreferredWidthType = 2;
            table.Columns[1].PreferredWidth = 42f;
            table.Columns[2].PreferredWidthType = 2;
            table.Columns[2].PreferredWidth = 58f;

            var vi = CultureInfo.GetCultureInfo("vi-VN");
            dynamic leftCell = table.Cell(1, 1).Range;
            // A missing agency name gets placeholder text before it is uppercased with Vietnamese
            // casing rules.
            string parentAgency = (profile.ParentAgency ?? "CƠ QUAN CHỦ QUẢN MẪU").ToUpper(vi);
            string issuingAgency = (profile.IssuingAgency ?? "ĐƠN VỊ BAN HÀNH MẪU").ToUpper(vi);
            
            // The carriage return splits the cell into two paragraphs, which the bold settings
            // below select by index.
            leftCell.Text = parentAgency + "\r" + issuingAgency;
            leftCell.ParagraphFormat.Alignment = 1;
            leftCell.ParagraphFormat.SpaceBefore = 0f;
            leftCell.ParagraphFormat.SpaceAfter = 2f;
            leftCell.ParagraphFormat.FirstLineIndent = 0f;
            leftCell.Font.Name = "Times New Roman";
            leftCell.Font.Size = 12.5f;
            leftCell.Font.Color = 0;
            leftCell.Font.Bold = 0;

            leftCell.Paragraphs[1].Range.Font.Bold = 0;
            // Only the issuing agency is bold (-1 means true), and border index -3 draws a single
            // bottom line under it.
            leftCell.Paragraphs[2].Range.Font.Bold = -1;
            try { leftCell.Paragraphs[2].Borders[-3].LineStyle = 1; } catch {}

            dynamic rightCell = table.Cell(1, 2).Range;
            rightCell.Text = string.IsNullOrEmpty(spec.TopRightLine2) ? spec.TopRightLine1 : (spec.TopRightLine1 + "\r" + spec.TopRightLine2);
            rightCell.ParagraphFormat.Alignment = 1;
            rightCell.ParagraphFormat.SpaceBefore = 0f;
            rightCell.ParagraphFormat.SpaceAfter = 2f;
            rightCell.ParagraphFormat.FirstLineIndent = 0f;
            rightCell.Font.Name = "Times New Roman";
            rightCell.Font.Color = 0;
            rightCell.Font.Bold = -1;
            rightCell.Paragraphs[1].Range.Font.Size = 12.5f;

            // The paragraph count check covers a second line whose text did not produce a second
            // paragraph. With no second line, the underline falls to paragraph 1 instead.
            if (!string.IsNullOrEmpty(spec.TopRightLine2) && rightCell.Paragraphs.Count >= 2)
            {
                rightCell.Paragraphs[2].Range.Font.Size = 13.5f;
                if (spec.HasTopRightUnderline)
                {
                    try { rightCell.Paragraphs[2].Borders[-3].LineStyle = 1; } catch {}
                }
            }
            else if (spec.HasTopRightUnderline)
            {
                try { rightCell.Paragraphs[1].Borders[-3].LineStyle = 1; } catch {}
            }

            dynamic numberCell = table.Cell(2, 1).Range;
            numberCell.Text = numberLine;
            numberCell.ParagraphFormat.Alignment = 1;
            numberCell.ParagraphFormat.SpaceBefore = 6f;
            numberCell.ParagraphFormat.SpaceAfter = 6f;
            numberCell.ParagraphFormat.FirstLineIndent = 0f;
            numberCell.Font.Name = "Times New Roman";
            numberCell.Font.Size = 13f;
            numberCell.Font.Color = 0;

            DateTime now = DateTime.Now;
            // Days 1 to 9 get a leading zero, so the 5th becomes "05" while the 15th stays "15".
            string day = now.Day > 9 ? now.Day.ToString(CultureInfo.InvariantCulture) : "0" + now.Day;
            // Only January and February are zero-padded: month 2 gives "02", month 3 gives "3",
            // and month 11 gives "11".
            string month = (now.Month != 1 && now.Month != 2) ? now.Month.ToString(CultureInfo.InvariantCulture) : "0" + now.Month;
            // A blank or whitespace-only place name becomes a placeholder, and any other name is
            // trimmed.
            string placeName = string.IsNullOrWhiteSpace(profile.PlaceName) ? "Địa danh" : profile.PlaceName.Trim();

            dynamic placeCell = table.Cell(2, 2).Range;
            placeCell.Text = string.Format("{0}, ngày {1} tháng {2} năm {3}", placeName, day, month, now.Year);
            // Alignment 2 is right-aligned, and the date line is set in italics.
            placeCell.ParagraphFormat.Alignment = 2;
            placeCell.ParagraphFormat.SpaceBefore = 6f;
            placeCell.ParagraphFormat.SpaceAfter = 6f;
            placeCell.ParagraphFormat.FirstLineIndent = 0f;
            placeCell.Font.Name = "Times New Roman";
            placeCell.Font.Size = 13.5f;
            placeCell.Font.Italic = -1;
            placeCell.Font.Color = 0;

            // Creating a new blank paragraph line below
            dynamic afterRange = doc.Range(table.Range.End, table.Range.End);
            afterRange.Collapse(0);
            // Collapse(0) moves the range to the end of the table, where a new empty paragraph is
            // inserted after the table.
            afterRange.InsertParagraphAfter();
            // The returned range sits just before the document's final paragraph mark. It only
            // follows the table directly when the table was inserted at the end of the document.
            return doc.Range(doc.Content.End - 1, doc.Content.End - 1);
        }
    }
}
