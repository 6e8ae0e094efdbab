/*
 * Holds per-operation state for two passes over a Word document reached through late-bound COM:
 * applying selected previewed paragraph rewrites, and highlighting findings in yellow. Each state
 * object carries the document, a counter that its method increments, and the item list, so those
 * fields must be set before the method runs. Paragraphs are addressed by 1-based index, and any
 * index outside the current paragraph count is skipped. Trailing '\r', '\n' and '\a' (paragraph
 * and cell marks) are trimmed before text is compared or measured.
 */
using System;
using System.Collections.Generic;

namespace WordPRIRENIA0AddIn
{
    public static partial class WordFormatterEngine
    {
        private sealed class ApplyPreviewState
        {
            public dynamic doc;
            public int applied;
            public List<DiffPreviewItem> items;

            public void ApplySelectedItems()
            {
                // The count is read once, so every item index is checked against the paragraph
                // count at the start of the pass.
                int paragraphCount = (int)doc.Paragraphs.Count;
                foreach (DiffPreviewItem item in items)
                {
                    if (item.Selected && item.ParagraphIndex > 0 && item.ParagraphIndex <= paragraphCount)
                    {
                        dynamic paragraph = doc.Paragraphs[item.ParagraphIndex];
                        string currentText = (string)paragraph.Range.Text ?? "";
                        string paragraphBodyText = currentText.TrimEnd('\r', '\n', '\a');

                        // A paragraph is rewritten only if its body still matches, ordinally, the
                        // text the preview was built from, so a paragraph edited since then is
                        // left alone.
                        if (string.Equals(paragraphBodyText, item.OriginalText, StringComparison.Ordinal))
                        {
                            // Replacing from offset 0 for the body length keeps the paragraph
                            // mark: for "Abc\r" only characters 0 to 3 are replaced. The counter
                            // rises only when the helper reports success.
                            if (ReplaceRangeTextSafely(doc, paragraph, 0, paragraphBodyText.Length, item.ProposedText))
                            {
                                applied += 1;
                            }
                        }
                    }
                }
            }
        }

        private sealed class HighlightFindingsState
        {
            public dynamic doc;
            public int highlighted;
            public List<TextFinding> findings;

            public void HighlightFindings()
            {
                int paragraphCount = (int)doc.Paragraphs.Count;
                foreach (TextFinding finding in findings)
                {
                    if (finding.ParagraphIndex > 0 && finding.ParagraphIndex <= paragraphCount)
                    {
                        // A COM error on one finding is swallowed so the remaining findings are
                        // still processed.
                        try
                        {
                            dynamic paragraph = doc.Paragraphs[finding.ParagraphIndex];
                            dynamic paragraphRange = paragraph.Range;
                            int paragraphStart = (int)paragraphRange.Start;
                            int paragraphEnd = (int)paragraphRange.End;
                            string paragraphText = (string)paragraphRange.Text ?? "";
                            string paragraphBodyText = paragraphText.TrimEnd('\r', '\n', '\a');

                            // Finding offsets are relative to the body text. Requiring the range
                            // span to equal the text length makes the offsets map directly onto
                            // document positions: start 100, offset 5, length 3 gives the range
                            // 100+5 to 108.
                            if (
                                finding.Length > 0
                                && paragraphEnd - paragraphStart == paragraphText.Length
                                && finding.StartOffset >= 0
                                && finding.StartOffset + finding.Length <= paragraphBodyText.Length)
                            {
                                dynamic textRange = doc.Range(
                                    paragraphStart + finding.StartOffset,
                                    paragraphStart + finding.StartOffset + finding.Length);
                                textRange.HighlightColorIndex = wdYellow;
                                highlighted += 1;
                            }
                            else if (
                                finding.RuleCode == "FONT_NAME"
                                || finding.RuleCode == "FONT_SIZE"
                                || finding.RuleCode == "LEGACY_FONT")
                            {
                                // Font findings with no usable character span fall back to
                                // highlighting the whole paragraph.
                                paragraphRange.HighlightColorIndex = wdYellow;
                                highlighted += 1;
                            }
                        }
                        catch
                        {
                        }
                    }
                }
            }
        }

        private sealed partial class ParagraphFixState
        {
            /// <summary>
            /// Late-bound Word document, used the same way as in the two states above.
            /// </summary>
            public dynamic doc;
            public int fixedParagraphs;
            public AddInConfig config;
        }
    }
}
