/*
 * Marks AI suggestions in a Word document through late-bound calls: one method attaches a comment
 * at each suggestion's original text, the other highlights that text. Both find text with
 * FindSnippetRangeInDoc, skip null items, blank originals and unmatched snippets, and ignore
 * per-item exceptions. Each returns how many items it applied, so a count below the list length
 * means some were skipped or failed.
 */
using System.Collections.Generic;
using System.Windows.Forms;

namespace WordPRIRENIA0AddIn
{
    public static partial class WordFormatterEngine
    {
        /// <summary>
        /// Annotate Word comments based on AiSuggestion list.
        /// </summary>
        public static int AnnotateWithSuggestions(dynamic doc, IList<AiSuggestion> suggestions)
        {
            // A null document or list returns 0 without touching Word.
            if (doc == null || suggestions == null) return 0;
            int added = 0;

            foreach (AiSuggestion s in suggestions)
            {
                if (s == null || string.IsNullOrWhiteSpace(s.Original)) continue;
                try
                {
                    dynamic range = FindSnippetRangeInDoc(doc, s.Original);
                    if (range == null) continue;

                    // The text is the category in brackets (a fixed fallback label when empty),
                    // then the reason, then the suggested text on a new line only if one exists.
                    string commentText = string.Format("[Trợ lý AI • {0}] {1}{2}",
                        string.IsNullOrEmpty(s.Category) ? "Đề xuất" : s.Category,
                        s.Reason ?? "",
                        string.IsNullOrEmpty(s.Suggested) ? "" : "\n→ Đề xuất sửa: " + s.Suggested);

                    // A throw here skips the increment, so added counts only comments actually
                    // created.
                    doc.Comments.Add(range, commentText);
                    added++;
                }
                catch
                {
                }
            }

            return added;
        }

        /// <summary>Highlight all suggestion original snippets in the document (given color).</summary>
        public static int HighlightSuggestions(dynamic doc, IList<AiSuggestion> suggestions, int color)
        {
            if (doc == null || suggestions == null) return 0;
            int highlighted = 0;
            foreach (AiSuggestion s in suggestions)
            {
                if (s == null || string.IsNullOrWhiteSpace(s.Original)) continue;
                try
                {
                    dynamic range = FindSnippetRangeInDoc(doc, s.Original);
                    if (range == null) continue;
                    // The color is passed straight to Word's highlight index without a range
                    // check.
                    range.HighlightColorIndex = color;
                    highlighted++;
                }
                catch { }
            }
            return highlighted;
        }
    }
}
