/*
 * Builds a borderless two-by-two Word table at a character position to hold a header block. The
 * left column holds agency names and the number line, and the right column holds the spec's
 * heading lines and a dated place line. Text comes from the profile, the spec and the current
 * clock, and each cell is formatted right after its text is set. A paragraph is then added after
 * the table, and a collapsed range is returned.
 */
using System;
using System.Globalization;

namespace WordPRIRENIA0AddIn
{
    public static partial class WordFormatterEngine
    {
        internal static object InsertHeaderTableAt(dynamic doc, int charPos, AgencyProfile profile, string numberLine, StandardSpec spec = null)
        {
            // A null spec falls back to the PRIRENIA0_HanhChinh standard, so callers may omit it.
            if (spec == null) spec = DocumentStandards.GetSpec(DocumentStandardType.PRIRENIA0_HanhChinh);
            var rngAnchor = doc.Range(charPos, charPos);
            rngAnchor.Collapse(wdCollapseStart);
            var tbl = doc.Tables.Add(rngAnchor, 2, 2);
            // Width type 2 means percent, so the table spans 100% and the columns split 42/58;
            // autofit is off so that split does not follow the content.
            tbl.Borders.Enable = 0; tbl.AllowAutoFit = false; tbl.PreferredWidthType = 2;
            tbl.PreferredWidth = 100.0f;
            tbl.Columns[1].PreferredWidthType = 2; tbl.Columns[1].PreferredWidth = 42.0f;
            tbl.Columns[2].PreferredWidthType = 2; tbl.Columns[2].PreferredWidth = 58.0f;

            var ci = CultureInfo.GetCultureInfo("vi-VN");
            var cellLeft = tbl.Cell(1, 1).Range;
            // Missing names fall back to placeholder text, and upper-casing uses the Vietnamese
            // culture's casing rules.
            string topLeft = (profile.ParentAgency ?? "CƠ QUAN CHỦ QUẢN").ToUpper(ci);
            string bottomLeft = (profile.IssuingAgency ?? "TÊN CƠ QUAN BAN HÀNH").ToUpper(ci);
            // The carriage return splits the cell into two paragraphs, so the steps below can make
            // only the second one bold.
            cellLeft.Text = topLeft + "\r" + bottomLeft;
            cellLeft.ParagraphFormat.Alignment = 1;
            cellLeft.ParagraphFormat.SpaceBefore = 0f;
            cellLeft.ParagraphFormat.SpaceAfter = 2f;
            cellLeft.ParagraphFormat.FirstLineIndent = 0f;
            cellLeft.Font.Name = "Times New Roman";
            cellLeft.Font.Size = 12.5f;
            cellLeft.Font.Color = 0;
            cellLeft.Font.Bold = 0;
            cellLeft.Paragraphs[1].Range.Font.Bold = 0;
            cellLeft.Paragraphs[2].Range.Font.Bold = -1;
            // Short underline under bottom left
            ApplyShortCellUnderline(cellLeft, true, 56.0f);

            var cellRight = tbl.Cell(1, 2).Range;
            // Without a second line the cell holds a single paragraph, which is why the size step
            // below checks the paragraph count.
            cellRight.Text = string.IsNullOrEmpty(spec.TopRightLine2) ? spec.TopRightLine1 : spec.TopRightLine1 + "\r" + spec.TopRightLine2;
            cellRight.ParagraphFormat.Alignment = 1;
            cellRight.ParagraphFormat.SpaceBefore = 0f;
            cellRight.ParagraphFormat.SpaceAfter = 2f;
            cellRight.ParagraphFormat.FirstLineIndent = 0f;
            cellRight.Font.Name = "Times New Roman";
            cellRight.Font.Color = 0;
            cellRight.Font.Bold = -1;
            cellRight.Paragraphs[1].Range.Font.Size = 12.5f;
            if (!string.IsNullOrEmpty(spec.TopRightLine2) && (int)cellRight.Paragraphs.Count >= 2)
            {
                cellRight.Paragraphs[2].Range.Font.Size = 13.5f;
            }
            ApplyShortCellUnderline(cellRight, spec.HasTopRightUnderline, 49.0f);

            var rngNum = tbl.Cell(2, 1).Range;
            rngNum.Text = numberLine;
            rngNum.ParagraphFormat.Alignment = 1;
            rngNum.ParagraphFormat.SpaceBefore = 6f;
            rngNum.ParagraphFormat.SpaceAfter = 6f;
            rngNum.ParagraphFormat.FirstLineIndent = 0f;
            rngNum.Font.Name = "Times New Roman"; rngNum.Font.Size = 13.0f; rngNum.Font.Color = 0;
            var dt = DateTime.Now;
            // Padding follows exactly these tests: day 5 gives "05" and day 12 gives "12", while
            // month 2 gives "02" and month 3 gives "3".
            string day = dt.Day > 9 ? dt.Day.ToString(CultureInfo.InvariantCulture) : "0" + dt.Day;
            string mon = (dt.Month == 1 || dt.Month == 2) ? "0" + dt.Month : dt.Month.ToString(CultureInfo.InvariantCulture);

            // A blank or whitespace-only place name falls back to "Tân Hòa", so the date line
            // always starts with a place.
            string placeName = string.IsNullOrWhiteSpace(profile.PlaceName) ? "Tân Hòa" : profile.PlaceName.Trim();
            var rngDate = tbl.Cell(2, 2).Range;
            rngDate.Text = string.Format("{0}, ngày {1} tháng {2} năm {3}", placeName, day, mon, dt.Year);
            rngDate.ParagraphFormat.Alignment = 2;
            rngDate.ParagraphFormat.SpaceBefore = 6f; rngDate.ParagraphFormat.SpaceAfter = 6f;
            rngDate.ParagraphFormat.FirstLineIndent = 0f;
            rngDate.Font.Name = "Times New Roman"; rngDate.Font.Size = 13.5f; rngDate.Font.Italic = -1; rngDate.Font.Color = 0;
            // A collapsed range at the table's end receives a new paragraph mark after the table.
            var rngAfter = doc.Range(tbl.Range.End, tbl.Range.End);
            rngAfter.Collapse(wdCollapseEnd);
            rngAfter.InsertParagraphAfter();
            // The returned range sits just before the document's final character, not directly
            // after the table.
            return doc.Range(doc.Content.End - 1, doc.Content.End - 1);
        }
    }
}
