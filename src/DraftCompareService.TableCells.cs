using System;

namespace WordPRIRENIA0AddIn
{
    public static partial class DraftCompareService
    {
        private static void SetCellText(dynamic cell, string text, int align)
        {
            cell.VerticalAlignment = 1; 
            // Null text clears the cell instead of failing.
            cell.Range.Text = text ?? "";
            cell.Range.ParagraphFormat.Alignment = align;
        }

        /// <summary>
        /// Anchored at the start, case-insensitive; Roman items like "II. X" need a dot,
        /// whitespace, then text. A lone "C." or "D." letters a section like "A." and "B.".
        /// </summary>
        private static readonly System.Text.RegularExpressions.Regex HeadingCtxRegex =
            new System.Text.RegularExpressions.Regex(
                @"^(?:PHẦN\s+[IVXLCDM\d]+|CHƯƠNG\s+[IVXLCDM\d]+|MỤC\s+[IVXLCDM\d]+|Điều\s+\d+|(?![CDLM]\.)[IVXLCDM]+\.\s+\S)",
                System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.Compiled);
    }
}
