/*
 * Selects the text a finding points to in the active Word document and scrolls it into view. The
 * paragraph index is 1-based, and the offset and length are counted from that paragraph's start.
 * When they cannot be mapped, the whole paragraph is selected instead. Any exception is ignored.
 */
using System;

namespace WordPRIRENIA0AddIn
{
    public static partial class WordFormatterEngine
    {
        public static void SelectFindingInWord(object wordAppObj, TextFinding finding)
        {
            dynamic wordApp = wordAppObj;
            dynamic doc = GetActiveDocument(wordApp);
            if (doc == null || finding == null) return;

            try
            {
                // Word's Paragraphs collection is 1-based, so index 0 or anything above Count
                // selects nothing.
                if (finding.ParagraphIndex > 0 && finding.ParagraphIndex <= (int)doc.Paragraphs.Count)
                {
                    dynamic para = doc.Paragraphs[finding.ParagraphIndex];
                    dynamic paraRange = para.Range;
                    int paraStart = (int)paraRange.Start;
                    int paraEnd = (int)paraRange.End;
                    string paraText = ((string)paraRange.Text) ?? "";
                    // Trimming the paragraph mark and cell markers keeps a finding from reaching
                    // into them.
                    string trimmedParaText = paraText.TrimEnd('\r', '\n', '\a');

                    // Offsets are used only when the range span equals the text length, for
                    // example start 100, end 112 and 12 characters. Otherwise, text positions
                    // would not match document positions.
                    if (finding.Length > 0 &&
                        paraEnd - paraStart == paraText.Length &&
                        finding.StartOffset >= 0 &&
                        finding.StartOffset + finding.Length <= trimmedParaText.Length)
                    {
                        dynamic r = doc.Range(paraStart + finding.StartOffset, paraStart + finding.StartOffset + finding.Length);
                        r.Select();
                        wordApp.ActiveWindow.ScrollIntoView(r, true);
                    }
                    else
                    {
                        paraRange.Select();
                        wordApp.ActiveWindow.ScrollIntoView(paraRange, true);
                    }
                }
            }
            catch { }
        }
    }
}
