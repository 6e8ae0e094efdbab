/*
 * Inserts one formatted paragraph into a Word document through late-bound COM calls, then sets its
 * font and layout.
 */
using System.Drawing;
using System.Windows.Forms;

namespace WordPRIRENIA0AddIn
{
    public static partial class WordFormatterEngine
    {
        private static void AppendStyledParagraph(
            object doc,
            object insertAtRange,
            string text,
            float sizePt,
            bool bold,
            bool italic,
            int align,
            float indentPt,
            float spaceBefore,
            float spaceAfter)
        {
            dynamic dRange = insertAtRange;
            // Collapsing with 0 (to the end) empties the range, so the new text is inserted, not
            // written over existing content.
            dRange.Collapse(0);
            // The trailing carriage return ends the paragraph, so the paragraph format below
            // applies to it.
            dRange.Text = text + "\r";
            dRange.Font.Name = "Times New Roman";
            dRange.Font.Size = sizePt;
            dRange.Font.Color = 0; // Black
            // Word takes -1 as true and 0 as false.
            dRange.Font.Bold = bold ? -1 : 0;
            dRange.Font.Italic = italic ? -1 : 0;
            dRange.ParagraphFormat.Alignment = align;
            dRange.ParagraphFormat.FirstLineIndent = indentPt;
            dRange.ParagraphFormat.SpaceBefore = spaceBefore;
            dRange.ParagraphFormat.SpaceAfter = spaceAfter;
        }
    }
}
