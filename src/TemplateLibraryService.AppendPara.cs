/*
 * Appends one paragraph to the end of a Word document through late-bound calls, using Times New
 * Roman with the caller's size, emphasis, alignment, indent and spacing.
 */
using System;

namespace WordPRIRENIA0AddIn
{
    public static partial class TemplateLibraryService
    {
        private static void AppendPara(dynamic doc, string text, float sizePt,
            bool bold, bool italic, int align, float indentPt, float sb, float sa)
        {
            // The empty range sits just before the final paragraph mark, so the text lands after
            // existing content.
            var p = doc.Range(doc.Content.End - 1, doc.Content.End - 1);
            p.Collapse(0); p.Text = text + "\r";
            p.Font.Name="Times New Roman"; p.Font.Size=sizePt; p.Font.Color=0;
            // Word takes -1 for true here.
            p.Font.Bold=bold?-1:0; p.Font.Italic=italic?-1:0;
            p.ParagraphFormat.Alignment=align;
            p.ParagraphFormat.FirstLineIndent=indentPt;
            p.ParagraphFormat.SpaceBefore=sb; p.ParagraphFormat.SpaceAfter=sa;
        }
    }
}
