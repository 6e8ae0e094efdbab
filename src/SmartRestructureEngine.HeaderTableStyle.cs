/*
 * Formats a two-column Word header table through late-bound COM calls. It removes borders, splits
 * the width 42/58 percent, and makes every cell's text Times New Roman, centered and black. In row
 * 1, the left cell's second paragraph is bold and underlined, and the right cell is underlined
 * only when spec.HasTopRightUnderline is set. Row 2, if present, gets its own font sizes, with its
 * right cell in italic. Paragraph counts are checked before indexing, so cells with fewer
 * paragraphs skip those steps.
 */
using System;

namespace WordPRIRENIA0AddIn
{
    public static partial class SmartRestructureEngine
    {
        private static void StyleExistingHeaderTable(dynamic table, StandardSpec spec)
        {
            // PreferredWidthType 2 is Word's percent unit, so columns of 42 and 58 fill the 100
            // percent table width; AutoFit is turned off so Word keeps these widths.
            table.Borders.Enable = 0; table.AllowAutoFit = false; table.PreferredWidthType = 2; table.PreferredWidth = 100f; table.Columns[1].PreferredWidthType = 2; table.Columns[1].PreferredWidth = 42f; table.Columns[2].PreferredWidthType = 2; table.Columns[2].PreferredWidth = 58f;

            dynamic p1 = table.Cell(1, 1).Range; p1.Font.Name = "Times New Roman"; p1.Font.Size = 12.5f; p1.Font.Color = 0; p1.ParagraphFormat.Alignment = 1; p1.ParagraphFormat.FirstLineIndent = 0f; p1.ParagraphFormat.LeftIndent = 0f; p1.ParagraphFormat.RightIndent = 0f;
            if ((int)p1.Paragraphs.Count >= 2)
            {
                p1.Paragraphs[1].Range.Font.Bold = 0;
                p1.Paragraphs[2].Range.Font.Bold = -1;
                // Paragraph text from Word carries '\r' and cell-end '\a' markers, so these are
                // trimmed before the length test; for example, 20 visible characters plus markers
                // gives 20, which qualifies for the 34pt side indents.
                string agency = ((string)p1.Paragraphs[2].Range.Text ?? "").Trim(new char[] { '\r', '\n', '\a', ' ' });
                if (agency.Length > 0 && agency.Length <= 26)
                {
                    p1.Paragraphs[2].LeftIndent = 34f; p1.Paragraphs[2].RightIndent = 34f;
                }

                try
                {
                    // Border index -3 is Word's bottom border, giving a single-line underline; any
                    // COM error here is swallowed so the rest of the styling still runs.
                    p1.Paragraphs[2].Borders[-3].LineStyle = 1;
                }
                catch { }
            }

            dynamic p2 = table.Cell(1, 2).Range; p2.Font.Name = "Times New Roman"; p2.Font.Color = 0; p2.Font.Bold = -1; p2.ParagraphFormat.Alignment = 1; p2.ParagraphFormat.FirstLineIndent = 0f; p2.ParagraphFormat.LeftIndent = 0f; p2.ParagraphFormat.RightIndent = 0f;
            if ((int)p2.Paragraphs.Count >= 1)
            {
                p2.Paragraphs[1].Range.Font.Size = 12.5f;
            }

            if ((int)p2.Paragraphs.Count >= 2)
            {
                p2.Paragraphs[2].Range.Font.Size = 13.5f;
                p2.Paragraphs[2].LeftIndent = 40f; p2.Paragraphs[2].RightIndent = 40f;

                if (spec.HasTopRightUnderline)
                {
                    try
                    {
                        p2.Paragraphs[2].Borders[-3].LineStyle = 1;
                    }
                    catch { }
                }
            }
            else if (spec.HasTopRightUnderline)
            {
                // A single-paragraph right cell gets the underline under its only paragraph
                // instead.
                if ((int)p2.Paragraphs.Count == 1)
                {
                    try
                    {
                        p2.Paragraphs[1].Borders[-3].LineStyle = 1;
                    }
                    catch { }
                }
            }

            if ((int)table.Rows.Count >= 2)
            {
                dynamic c2 = table.Cell(2, 1).Range;
                c2.Font.Name = "Times New Roman"; c2.Font.Color = 0;
                c2.ParagraphFormat.Alignment = 1; c2.ParagraphFormat.FirstLineIndent = 0f;

                if ((int)c2.Paragraphs.Count >= 2)
                {
                    c2.Paragraphs[1].Range.Font.Size = 13f;
                    // The first paragraph stays at 13pt, and every later paragraph becomes 12pt
                    // and not bold.
                    for (int i = 2; i <= (int)c2.Paragraphs.Count; i++)
                    {
                        c2.Paragraphs[i].Range.Font.Size = 12f;
                        c2.Paragraphs[i].Range.Font.Bold = 0;
                    }
                }
                else
                {
                    c2.Font.Size = 13f;
                }

                dynamic c3 = table.Cell(2, 2).Range;
                c3.Font.Name = "Times New Roman"; c3.Font.Size = 13.5f; c3.Font.Italic = -1; c3.Font.Color = 0;
                c3.ParagraphFormat.Alignment = 1; c3.ParagraphFormat.FirstLineIndent = 0f;
            }
        }
    }
}
