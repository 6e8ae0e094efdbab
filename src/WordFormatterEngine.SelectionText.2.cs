/*
 * Reads text from the active Word document through late-bound dynamic calls and highlights a
 * snippet in it. Text retrieval prefers a selection of at least 8 characters and otherwise returns
 * the body, capped at 45000 characters, with isSelection reporting which source was used.
 */
using System;

namespace WordPRIRENIA0AddIn
{
    public static partial class WordFormatterEngine
    {
        #region Word Automation (Late-Bound)

        public static string GetSelectedOrBodyText(object wordAppObj, out bool isSelection)
        {
            dynamic wordApp = wordAppObj;
            isSelection = false;
            dynamic activeDoc = GetActiveDocument(wordApp);
            if (activeDoc == null) return "";

            string selectedText;
            try
            {
                // A null Text becomes empty, and line breaks, bell characters and spaces are
                // trimmed from both ends.
                selectedText = ((string)wordApp.Selection.Text ?? "").Trim('\r', '\n', '\a', ' ');
                // A bare cursor or a selection shorter than 8 characters falls through to the body
                // text.
                if (selectedText.Length >= 8)
                {
                    isSelection = true;
                    return selectedText;
                }
            }
            catch { }

            // Also reached when reading the selection threw.
            string safeText = ((string)activeDoc.Content.Text ?? "").Trim();
            if (safeText.Length > 45000) safeText = safeText.Substring(0, 45000);
            return safeText;
        }

        public static bool SelectSnippetInWord(object wordAppObj, string snippet)
        {
            dynamic wordApp = wordAppObj;
            dynamic activeDoc = GetActiveDocument(wordApp);
            if (activeDoc == null || string.IsNullOrEmpty(snippet)) return false;

            // Any exception from the lookup, Select or scrolling is swallowed and yields false.
            try
            {
                dynamic exactRange = FindSnippetRangeInDoc(activeDoc, snippet);
                if (exactRange != null)
                {
                    exactRange.Select();
                    // Passing true scrolls so that the start of the range is shown.
                    wordApp.ActiveWindow.ScrollIntoView(exactRange, true);
                    return true;
                }
            }
            catch { }
            return false;
        }

        #endregion
    }
}
