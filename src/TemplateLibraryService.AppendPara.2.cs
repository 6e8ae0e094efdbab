/*
 * Appends one paragraph to the end of a Word document through late-bound COM calls, then formats
 * the inserted text with Times New Roman in black and the given size, bold, italic, alignment,
 * first-line indent and spacing.
 */
using System;

namespace WordPRIRENIA0AddIn {
    public static partial class TemplateLibraryService {
        static void AppendPara(object doc, string text, float sizePt, bool bold, bool italic, int align, float indentPt, float sb, float sa) {
            dynamic d = doc;
            // The range sits just before the document's final paragraph mark, so the new text goes
            // ahead of that mark.
            dynamic rng = d.Range(d.Content.End - 1, d.Content.End - 1);
            rng.Collapse(0);
            rng.Text = text + "\r";
            rng.Font.Name = "Times New Roman";
            rng.Font.Size = sizePt;
            rng.Font.Color = 0; // black
            // Word's object model reads -1 as true and 0 as false.
            rng.Font.Bold = bold ? -1 : 0;
            rng.Font.Italic = italic ? -1 : 0;
            rng.ParagraphFormat.Alignment = align;
            rng.ParagraphFormat.FirstLineIndent = indentPt;
            rng.ParagraphFormat.SpaceBefore = sb;
            rng.ParagraphFormat.SpaceAfter = sa;
        }
    }
}
