/*
 * Applies selected diff previews and highlights findings in a Word document through late-bound COM
 * calls. Each state object holds the document, an input list and a counter that goes up once per
 * successful change. Paragraph indexes are 1-based and checked against a paragraph count read once
 * at the start. Trailing carriage returns, line feeds and bell characters are trimmed before text
 * is compared or measured.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace WordPRIRENIA0AddIn
{
    public static partial class WordFormatterEngine
    {
        
        private sealed class DiffApplyState
        {
            public dynamic doc;
            public int applied;
            public List<DiffPreviewItem> items;

            public void ApplySelectedItems()
            {
                int paragraphCount = (int)this.doc.Paragraphs.Count;
                foreach (DiffPreviewItem item in this.items)
                {
                    // Unselected items and indexes outside 1..paragraphCount are skipped.
                    if (item.Selected && item.ParagraphIndex > 0 && item.ParagraphIndex <= paragraphCount)
                    {
                        dynamic paragraph = this.doc.Paragraphs[item.ParagraphIndex];
                        string rawText = (string)paragraph.Range.Text ?? "";
                        string text = rawText.TrimEnd(new char[] { '\r', '\n', '\a' });
                        // Ordinal equality means an item applies only if the paragraph still reads
                        // exactly as previewed; otherwise it is skipped silently. Replacing
                        // 0..text.Length leaves the trimmed trailing marks in place, and applied
                        // counts only when the replacement returns true.
                        if (string.Equals(text, item.OriginalText, StringComparison.Ordinal) && WordFormatterEngine.ReplaceRangeTextSafely(this.doc, paragraph, 0, text.Length, item.ProposedText))
                        {
                            this.applied++;
                        }
                    }
                }
            }
        }

        
        private sealed class HighlightState
        {
            public dynamic doc;
            public int highlighted;
            public List<TextFinding> findings;

            public void HighlightFindings()
            {
                int paragraphCount = (int)this.doc.Paragraphs.Count;
                foreach (TextFinding finding in this.findings)
                {
                    if (finding.ParagraphIndex > 0 && finding.ParagraphIndex <= paragraphCount)
                    {
                        // Any failure on one finding is swallowed, so the remaining findings are
                        // still processed.
                        try
                        {
                            dynamic paragraph = this.doc.Paragraphs[finding.ParagraphIndex];
                            dynamic range = paragraph.Range;
                            int start = (int)range.Start;
                            int end = (int)range.End;
                            string text = (string)range.Text ?? "";
                            string value = text.TrimEnd(new char[] { '\r', '\n', '\a' });
                            // Offsets map straight onto document positions only when the range
                            // span equals the raw text length. Example: Start 100, text "Hello\r"
                            // (length 6), End 106, offset 1, length 3 highlights Range(101,104).
                            if (finding.Length > 0 && end - start == text.Length && finding.StartOffset >= 0 && finding.StartOffset + finding.Length <= value.Length)
                            {
                                dynamic target = this.doc.Range(start + finding.StartOffset, start + finding.StartOffset + finding.Length);
                                target.HighlightColorIndex = wdYellow;
                                this.highlighted++;
                            }
                            else if (finding.RuleCode == "FONT_NAME" || finding.RuleCode == "FONT_SIZE" || finding.RuleCode == "LEGACY_FONT")
                            {
                                // Font rules whose span can't be mapped highlight the whole
                                // paragraph instead.
                                range.HighlightColorIndex = wdYellow;
                                this.highlighted++;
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
            public object doc;
            public int fixedParagraphs;
            public AddInConfig config;
        }
    }
}
