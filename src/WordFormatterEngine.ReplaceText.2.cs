/*
 * Replaces a text snippet in the active Word document as one undoable step, first via a range
 * located by FindSnippetRangeInDoc, otherwise via Word's own Find and Replace.
 */
using System.Windows.Forms;

namespace WordPRIRENIA0AddIn
{
    public static partial class WordFormatterEngine
    {
        /// <summary>
        /// Returns true only when a replacement was made; it returns false for no document, an
        /// empty original, or no match.
        /// </summary>
        public static bool ReplaceTextInDocument(dynamic wordAppObj, string originalSnippet, string suggestedSnippet)
        {
            dynamic doc = GetActiveDocument(wordAppObj);
            if (doc == null || string.IsNullOrEmpty(originalSnippet)) return false;

            bool replaced = false;
            ExecuteWithUndo(wordAppObj, "Áp dụng gợi ý AI NĐ 30", () => {
                dynamic matchRange = FindSnippetRangeInDoc(doc, originalSnippet);
                if (matchRange != null)
                {
                    // A null suggestion becomes empty text, so the match is deleted.
                    matchRange.Text = suggestedSnippet ?? "";
                    replaced = true;
                    return;
                }

                // This fallback runs only if both strings are at most 240 characters, which keeps
                // them within Word's Find text limit.
                if (originalSnippet.Length <= 240 && (suggestedSnippet ?? "").Length <= 240)
                {
                    dynamic find = doc.Content.Find;
                    find.ClearFormatting();
                    find.Replacement.ClearFormatting();

                    find.Text = originalSnippet;
                    find.Replacement.Text = suggestedSnippet ?? "";
                    find.MatchCase = true;
                    find.Forward = true;
                    // Wrap 1 continues the search past the end, and Replace 1 replaces only the
                    // first match.
                    find.Wrap = 1;
                    replaced = (bool)find.Execute(Replace: 1);
                }
            });
            return replaced;
        }
    }
}
