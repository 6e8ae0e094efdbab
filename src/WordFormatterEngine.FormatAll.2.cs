/*
 * Finds a snippet of text in a Word document and returns its range, and runs the full formatting
 * sequence on a Word application object. FindSnippetRangeInDoc first scans paragraphs for a
 * case-sensitive match, then a case-insensitive one, and falls back to Word's Find for snippets of
 * 240 characters or fewer. FormatAll calls five formatting steps in a fixed order.
 */
using System;
using System.Web.Script.Serialization;

namespace WordPRIRENIA0AddIn
{
    public static partial class WordFormatterEngine
    {
        private static object FindSnippetRangeInDoc(dynamic doc, string snippet)
        {
            if (doc == null || string.IsNullOrEmpty(snippet)) return null;
            // Only leading and trailing carriage returns and line feeds are stripped, so spaces
            // around the snippet still have to match.
            string cleanSnippet = snippet.Trim(new char[] { '\r', '\n' });
            if (string.IsNullOrEmpty(cleanSnippet)) return null;

            // Paragraph-based search: look for the snippet in each Paragraph.Range.Text directly,
            // skipping paragraphs whose range length does not match their text length.
            int pCount = (int)((dynamic)doc).Paragraphs.Count;
            for (int i = 1; i <= pCount; i++)
            {
                // Any error while reading a paragraph is swallowed, and the scan moves on to the
                // next paragraph.
                try
                {
                    dynamic para = ((dynamic)doc).Paragraphs[i];
                    dynamic paraRange = para.Range;
                    string paraText = (string)paraRange.Text ?? "";
                    int paraStart = (int)paraRange.Start;
                    int paraEnd = (int)paraRange.End;

                    // An offset into Text maps to a document position only when the range length
                    // equals the text length, so other paragraphs are skipped and left to the Find
                    // fallback.
                    if (paraEnd - paraStart != paraText.Length) continue;

                    // Try a case-sensitive match first, then a case-insensitive one
                    int idx = paraText.IndexOf(cleanSnippet, StringComparison.Ordinal);
                    if (idx < 0)
                    {
                        idx = paraText.IndexOf(cleanSnippet, StringComparison.OrdinalIgnoreCase);
                    }
                    if (idx >= 0)
                    {
                        // For example, paraStart 100, idx 5 and a 4-character snippet give
                        // Range(105, 109).
                        dynamic matchRange = ((dynamic)doc).Range(paraStart + idx, paraStart + idx + cleanSnippet.Length);
                        return matchRange;
                    }
                }
                catch { }
            }

            // Fallback: wdRange.Find on short snippets only (<= 240 chars)
            if (cleanSnippet.Length <= 240)
            {
                try
                {
                    dynamic doc2 = doc;
                    dynamic findRange = doc2.Content;
                    dynamic find = findRange.Find;
                    find.ClearFormatting();
                    find.Text = cleanSnippet;
                    find.MatchCase = false;
                    find.Forward = true;
                    find.Wrap = 1;
                    // A successful Execute narrows findRange to the matched text, so the whole
                    // content is not returned.
                    if ((bool)find.Execute())
                    {
                        return findRange;
                    }
                }
                catch { }
            }
            // Null is returned when neither search matched, or when the snippet is longer than 240
            // characters and no paragraph held it.
            return null;
        }
        public static void FormatAll(dynamic wordAppObj, AddInConfig config)
        {
            // No exception is caught here, so a failure in any step stops the steps after it.
            ConvertLegacyFonts(wordAppObj);
            FormatPageAndMargins(wordAppObj, config);
            FormatFontsAndParagraphs(wordAppObj, config);
            ApplyStandardPageNumbering(wordAppObj, config);
            FixAllSpellingAndCase(wordAppObj, config);
        }
    }
}
