/*
 * Moves a document's subject line into a header table, looking only at the text that follows the
 * table. It scans paragraphs after the table's end and skips blank ones. It deletes a standalone
 * "CÔNG VĂN" line and stops at the first other line or at another table. A line starting "V/v " or
 * "Về việc " is rewritten with the "V/v " prefix, appended under the text of cell (2,1),
 * formatted, and removed from the body. Any exception ends the work silently.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace WordPRIRENIA0AddIn
{
    public static partial class SmartRestructureEngine
    {
        private static void NormalizeCongVanSummaryUnderNumber(dynamic doc, dynamic headerTable)
        {
            try
            {
                // The summary goes into Cell(2, 1), so a table with fewer than two rows is left
                // alone.
                if (Convert.ToInt32(headerTable.Rows.Count) < 2)
                    return;

                int startCell = Convert.ToInt32(headerTable.Range.End);

                // Count is re-read on each pass because deletions shrink the paragraph collection.
                for (int i = 1; i <= Convert.ToInt32(doc.Paragraphs.Count); i++)
                {
                    dynamic para = doc.Paragraphs[i];
                    int paraStart = Convert.ToInt32(para.Range.Start);

                    if (paraStart < startCell)
                        continue;

                    bool inside = false;
                    // If Information throws, the paragraph is treated as outside any table.
                    try
                    {
                        inside = (bool)para.Range.Information[wdWithInTable];
                    }
                    catch { }
                    if (inside)
                        break;

                    string paraText = (Convert.ToString(para.Range.Text) ?? "").Trim('\r', '\n', '\x07', ' ', '\t');
                    if (string.IsNullOrEmpty(paraText))
                        continue;

                    if (string.Equals(paraText, "CÔNG VĂN", StringComparison.OrdinalIgnoreCase))
                    {
                        para.Range.Delete();
                        // After a delete, the next paragraph moves into index i, so stepping back
                        // re-examines it.
                        i--;
                        continue;
                    }

                    if (!paraText.StartsWith("V/v ", StringComparison.OrdinalIgnoreCase) &&
                        !paraText.StartsWith("Về việc ", StringComparison.OrdinalIgnoreCase))
                        break;

                    // "Về việc  cấp phép" becomes "V/v cấp phép". "v/v abc" becomes "V/v abc",
                    // since Substring(4) drops the four-character prefix.
                    string summaryText = paraText.StartsWith("Về việc ", StringComparison.OrdinalIgnoreCase)
                        ? "V/v " + paraText.Substring("Về việc ".Length).TrimStart()
                        : "V/v " + paraText.Substring(4).TrimStart();

                    dynamic cell = headerTable.Cell(2, 1);
                    string cellText = (Convert.ToString(cell.Range.Text) ?? "").Trim('\r', '\n', '\x07', ' ', '\t');
                    // A cell that already holds "V/v " is left unchanged, so a second run does not
                    // add a duplicate.
                    if (cellText.IndexOf("V/v ", StringComparison.OrdinalIgnoreCase) >= 0)
                        break;

                    // The "\r" starts a new paragraph in the cell, so the old text becomes
                    // paragraph 1 and the summary paragraph 2.
                    cell.Range.Text = cellText + "\r" + summaryText;
                    cell.Range.Font.Name = "Times New Roman";
                    cell.Range.Font.Color = 0;
                    cell.Range.ParagraphFormat.Alignment = 1;
                    cell.Range.ParagraphFormat.FirstLineIndent = 0;

                    if (Convert.ToInt32(cell.Range.Paragraphs.Count) >= 2)
                    {
                        cell.Range.Paragraphs[1].Range.Font.Size = 13;
                        cell.Range.Paragraphs[1].Range.Font.Bold = 0;
                        cell.Range.Paragraphs[1].SpaceBefore = 6;
                        cell.Range.Paragraphs[1].SpaceAfter = 2;
                        cell.Range.Paragraphs[2].Range.Font.Size = 12;
                        cell.Range.Paragraphs[2].Range.Font.Bold = 0;
                        cell.Range.Paragraphs[2].Range.Font.Italic = 0;
                        cell.Range.Paragraphs[2].SpaceBefore = 0;
                        cell.Range.Paragraphs[2].SpaceAfter = 4;
                    }

                    // The body line is deleted only after it has been copied, and at most one line
                    // is moved.
                    para.Range.Delete();
                    break;
                }
            }
            catch { }
        }
    }
}
