/*
 * Formats a signature table through late-bound Word COM calls: no borders, full page width split
 * between two columns, and separate styling for the two cells of row 1. The left cell gets a bold
 * italic 12 pt first paragraph above 11 pt plain lines; the right cell gets bold centered text at
 * the configured body size.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace WordPRIRENIA0AddIn
{
    public static partial class SmartRestructureEngine
    {
        /// <summary>
        /// Expects at least two columns, since Columns[2] and Cell(1, 2) are read without checks;
        /// rows after the first are left unstyled.
        /// </summary>
        private static void StyleSignatureTable(dynamic sigTable, AddInConfig config)
        {
            // Zero switches off every border of the table.
            sigTable.Borders.Enable = 0;
            sigTable.AllowAutoFit = false;
            sigTable.PreferredWidthType = 2; // Percentage
            sigTable.PreferredWidth = 100.0f;
            
            // Column 1
            sigTable.Columns[1].PreferredWidthType = 2;
            // Together with the 52 below this fills the whole 100 percent table width.
            sigTable.Columns[1].PreferredWidth = 48.0f;
            
            // Column 2
            sigTable.Columns[2].PreferredWidthType = 2;
            sigTable.Columns[2].PreferredWidth = 52.0f;

            // First cell: signatory block
            var textBlockLeft = sigTable.Cell(1, 1).Range;
            textBlockLeft.Font.Name = "Times New Roman";
            textBlockLeft.Font.Color = 0;
            textBlockLeft.ParagraphFormat.Alignment = 0; // Left
            textBlockLeft.ParagraphFormat.FirstLineIndent = 0f;
            textBlockLeft.ParagraphFormat.SpaceBefore = 0f;
            textBlockLeft.ParagraphFormat.SpaceAfter = 1f;

            // Heading line of the signatory block
            if ((int)textBlockLeft.Paragraphs.Count >= 1)
            {
                textBlockLeft.Paragraphs[1].Range.Font.Size = 12f;
                // Word's COM booleans use -1 for true and 0 for false.
                textBlockLeft.Paragraphs[1].Range.Font.Bold = -1;
                textBlockLeft.Paragraphs[1].Range.Font.Italic = -1;
            }

            // Remaining lines in plain body text
            for (int p = 2; p <= (int)textBlockLeft.Paragraphs.Count; p++)
            {
                // Counting starts at 2, so a cell with only one paragraph skips this loop.
                textBlockLeft.Paragraphs[p].Range.Font.Size = 11f;
                textBlockLeft.Paragraphs[p].Range.Font.Bold = 0;
                textBlockLeft.Paragraphs[p].Range.Font.Italic = 0;
            }

            // Second cell
            var rightText = sigTable.Cell(1, 2).Range;
            rightText.Font.Name = "Times New Roman";
            // Unlike the left cell's fixed sizes, this size comes from the config.
            rightText.Font.Size = config.BodyFontSizePt;
            rightText.Font.Color = 0;
            rightText.Font.Bold = -1;
            rightText.ParagraphFormat.Alignment = 1; // Center
            rightText.ParagraphFormat.FirstLineIndent = 0f;
            rightText.ParagraphFormat.SpaceBefore = 0f;
            rightText.ParagraphFormat.SpaceAfter = 2f;
        }
    }
}
