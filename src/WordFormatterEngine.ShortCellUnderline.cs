/*
 * Draws a short horizontal rule under a table cell's content, or clears it. Every paragraph's
 * bottom border is removed first, and indents are reset on paragraphs holding text. When a line is
 * wanted, an empty final paragraph is ensured and shrunk to 2pt, and its indented bottom border
 * forms the rule.
 */
using System;

namespace WordPRIRENIA0AddIn
{
    public static partial class WordFormatterEngine
    {
        /// <summary>Adds or removes an automatic bottom underline on a table cell range.</summary>
        public static void ApplyShortCellUnderline(dynamic cellRange, bool addLine, float indentPt)
        {
            // A null range is ignored, and Word errors inside the outer try end the call without
            // raising.
            if (cellRange == null) return;
            try
            {
                int parStart = (int)cellRange.Paragraphs.Count;
                for (int pi = 1; pi <= parStart; pi++)
                {
                    dynamic para = cellRange.Paragraphs[pi];
                    try { para.Borders[-3].LineStyle = 0; } catch { }  // remove underline
                    // \x07 is Word's end-of-cell mark, and trimming it lets empty paragraphs, such
                    // as an earlier rule carrier, keep their indents.
                    string t = ((string)para.Range.Text ?? "").Trim(new[] { '\r', '\n', '\x07', ' ', '\t' });
                    if (t.Length > 0)
                    {
                        para.LeftIndent  = 0f;
                        para.RightIndent = 0f;
                        para.FirstLineIndent = 0f;
                    }
                }
                if (!addLine) return;

                // Find last paragraph
                int lastIdx = (int)cellRange.Paragraphs.Count;
                dynamic lastPara = cellRange.Paragraphs[lastIdx];
                string lastTrailing = ((string)lastPara.Range.Text ?? "").Trim(new[] { '\r', '\n', '\x07', ' ', '\t' });
                // A lone paragraph always gets a new one appended, even when empty; for example,
                // one text paragraph gives lastIdx 1, so the line never sits under the cell's only
                // paragraph.
                if (lastIdx < 2 || lastTrailing.Length > 0)
                {
                    // Last paragraph holds text: append an empty paragraph to carry the underline
                    lastPara.SpaceAfter = 0f;
                    // End - 1 inserts before the end-of-cell mark, so the new paragraph stays
                    // inside the cell.
                    int tStart = (int)cellRange.End - 1;
                    cellRange.Document.Range(tStart, tStart).Text = "\r";
                    // re-fetch
                    lastIdx  = (int)cellRange.Paragraphs.Count;
                    lastPara = cellRange.Paragraphs[lastIdx];
                }
                else if (lastIdx >= 2)
                {
                    // Trailing empty paragraph: zero the spacing of the paragraph before it
                    cellRange.Paragraphs[lastIdx - 1].SpaceAfter = 0f;
                }

                // Format: TNR 2pt, exact 2pt line spacing
                lastPara.Range.Font.Name = "Times New Roman";
                lastPara.Range.Font.Size = 2f;
                lastPara.Range.Font.Bold = 0;
                lastPara.SpaceBefore    = 1f;
                lastPara.SpaceAfter     = 0f;
                lastPara.LineSpacingRule = 4; // wdLineSpaceExactly
                lastPara.LineSpacing    = 2f;
                lastPara.Alignment      = wdAlignParagraphCenter;
                lastPara.FirstLineIndent = 0f;
                // Equal indents shorten the border symmetrically around the centre.
                lastPara.LeftIndent      = indentPt;
                lastPara.RightIndent     = indentPt;
                lastPara.Borders[-3].LineStyle = 1;
                lastPara.Borders[-3].LineWidth = 4; // wdLineWidth050pt
                lastPara.Borders[-3].Color     = 0; // wdColorBlack
            }
            catch { }
        }
    }
}
