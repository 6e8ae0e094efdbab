/*
 * Finds where a text snippet sits in a Word document and runs the whole formatting pass in a fixed
 * order. The snippet search uses late-bound Word objects and returns null, not an exception, when
 * nothing matches or a Word call fails.
 */
using System;
using System.Windows.Forms;

namespace WordPRIRENIA0AddIn
{
    public static partial class WordFormatterEngine
    {
        private static object FindSnippetRangeInDoc(dynamic doc, string snippet)
        {
            if (doc == null || string.IsNullOrEmpty(snippet)) return null;
            // Only carriage returns and line feeds are trimmed, so spaces stay part of the search
            // text.
            string t = snippet.Trim(new char[] { '\r', '\n' });
            if (string.IsNullOrEmpty(t)) return null;
            // Search each paragraph first (field runs can break Find), then fall back to a document-wide Find.
            int pe = (int)doc.Paragraphs.Count;
            for (int pi = 1; pi <= pe; pi++)
            {
                try
                {
                    dynamic pr = doc.Paragraphs[pi].Range;
                    string nt = (string)pr.Text ?? "";
                    int s0 = (int)pr.Start, e0 = (int)pr.End;
                    // A paragraph whose span differs from its text length is skipped, because an
                    // index into its text would not match document positions.
                    if (e0 - s0 != nt.Length) continue;
                    int ix = nt.IndexOf(t, StringComparison.Ordinal);
                    if (ix < 0) ix = nt.IndexOf(t, StringComparison.OrdinalIgnoreCase);
                    if (ix >= 0)
                    {
                        // Offsets are relative to the paragraph start: for example, s0 100, ix 5
                        // and length 4 give Range(105, 109).
                        return doc.Range(s0 + ix, s0 + ix + t.Length);
                    }
                }
                catch { }
            }
            if (t.Length <= 240)
            {
                try
                {
                    dynamic r3 = doc.Content;
                    dynamic f = r3.Find;
                    f.ClearFormatting();
                    f.Text = t;
                    f.MatchCase = false;
                    f.Forward = true;
                    f.Wrap = 1;
                    // A successful Execute moves r3 onto the match, so r3 itself is returned.
                    if ((bool)f.Execute()) return r3;
                }
                catch { }
            }
            return null;
        }

        public static void FormatAll(object wordAppObj, AddInConfig config)
        {
            // The steps run in sequence, and spelling and case fixes come last.
            ConvertLegacyFonts(wordAppObj);
            FormatPageAndMargins(wordAppObj, config);
            FormatFontsAndParagraphs(wordAppObj, config);
            ApplyStandardPageNumbering(wordAppObj, config);
            FixAllSpellingAndCase(wordAppObj, config);
        }
    }
}
