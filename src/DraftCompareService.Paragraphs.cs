/*
 * Collects the trimmed text of each non-empty paragraph of a Word document, read through dynamic
 * access, into a list in document order, skipping paragraphs that fail to read.
 */
using System;
using System.Collections.Generic;
using System.Web.Script.Serialization;

namespace WordPRIRENIA0AddIn
{
    public static partial class DraftCompareService
    {

        // ─────────────────────────────────────────────────────────────────────
        //  Extract paragraph text from an open Word document
        // ─────────────────────────────────────────────────────────────────────
        private static List<string> ExtractParagraphsFromDoc(dynamic doc)
        {
            var result = new List<string>();
            if (doc == null) return result;
            // The count is read once, and the loop runs from 1 to that count inclusive because
            // Word paragraph collections start at 1.
            int cnt = (int)doc.Paragraphs.Count;
            for (int i = 1; i <= cnt; i++)
            {
                // An exception on one paragraph is swallowed, so the remaining paragraphs are
                // still read.
                try
                {
                    string t = (string)doc.Paragraphs[i].Range.Text ?? "";
                    // Remove cell/paragraph marks and control characters
                    string clean = t.TrimEnd('\r', '\n', '\a', '\f').Trim();
                    // A paragraph holding only "\r" trims to "" and is dropped, so positions in
                    // the result need not match Word paragraph indices.
                    if (clean.Length > 0) result.Add(clean);
                }
                catch { }
            }
            return result;
        }
    }
}
