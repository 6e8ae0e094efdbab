using System;

namespace WordPRIRENIA0AddIn {
    public static partial class WordFormatterEngine {
        public static string GetSelectedOrBodyText(dynamic wordAppObj, out bool isSelection, bool useSelection = true) {
            dynamic doc = GetActiveDocument(wordAppObj);
            isSelection = false;
            // No document returns "" with isSelection false.
            if (doc == null) return "";
            try {
                // Trims CR, LF, bell and space characters so a bare caret or paragraph mark
                // doesn't count; under 8 remaining characters, or an exception, falls back to the
                // body. With useSelection false the body is always taken.
                string selText = ((string)wordAppObj.Selection.Text ?? "").Trim(new char[] { '\r', '\n', '\a', ' ' });
                if (useSelection && selText.Length >= 8) {
                    isSelection = true;
                    return selText;
                }
            } catch { }
            string bodyText = ((string)doc.Content.Text ?? "").Trim();
            // Body text is capped at 45000 characters.
            if (bodyText.Length > 45000) {
                bodyText = bodyText.Substring(0, 45000);
            }
            return bodyText;
        }

        public static bool SelectSnippetInWord(dynamic wordAppObj, string snippet) {
            dynamic doc = GetActiveDocument(wordAppObj);
            if (doc == null || String.IsNullOrEmpty(snippet)) return false;
            try {
                dynamic range = FindSnippetRangeInDoc(doc, snippet);
                if (range != null) {
                    range.Select();
                    wordAppObj.ActiveWindow.ScrollIntoView(range, true);
                    return true;
                }
            } catch { }
            return false;
        }
    }
}
