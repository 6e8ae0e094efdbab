/*
 * Inserts one paragraph after a given Word range through late-bound COM calls, setting its font
 * and paragraph layout.
 */
namespace WordPRIRENIA0AddIn
{
    public static partial class WordFormatterEngine
    {
        private static void AppendStyledParagraph(
            dynamic doc,
            dynamic insertAtRange,
            string text,
            float sizePt,
            bool bold,
            bool italic,
            int align,
            float indentPt,
            float spaceBefore,
            float spaceAfter)
        {
            dynamic r = insertAtRange;
            r.Collapse(wdCollapseEnd);
            // The trailing carriage return ends the text as its own paragraph, so the paragraph
            // settings below apply to it.
            r.Text = text + "\r";
            r.Font.Name = "Times New Roman";
            r.Font.Size = sizePt;
            r.Font.Color = 0;
            // Word's COM interface uses -1 for true and 0 for false.
            r.Font.Bold = bold ? -1 : 0;
            r.Font.Italic = italic ? -1 : 0;
            r.ParagraphFormat.Alignment = align;
            r.ParagraphFormat.FirstLineIndent = indentPt; r.ParagraphFormat.SpaceBefore = spaceBefore; r.ParagraphFormat.SpaceAfter = spaceAfter;
        }
    }
}
