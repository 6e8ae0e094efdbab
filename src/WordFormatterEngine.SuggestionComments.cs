/*
 * Applies spelling and case corrections to Word paragraphs and attaches AI suggestions as document
 * comments, both through late-bound calls on the document object. The paragraph pass walks
 * paragraphs in order and carries the previous paragraph's trimmed text as context into both the
 * checker and the applier. The comment pass locates each suggestion's original snippet and adds
 * one comment per match; each pass increments the caller's counter.
 */
using System;
using System.Collections.Generic;

namespace WordPRIRENIA0AddIn
{
    public static partial class WordFormatterEngine
    {
        /// <summary>
        /// Runs the spelling and case checker over every non-empty paragraph whose font is Unicode,
        /// applying the findings and counting the paragraphs that were changed.
        /// </summary>
        private static void FixSpellingInParagraphs(dynamic doc, AddInConfig config, ref int fixedParagraphs)
        {
            // Word paragraph collections are 1-based, so the loop runs from 1 through Count
            // inclusive.
            int count = (int)doc.Paragraphs.Count;
            string previousText = "";
            for (int i = 1; i <= count; i++)
            {
                dynamic paragraph = doc.Paragraphs[i];
                dynamic range = paragraph.Range;
                string text = (string)range.Text ?? "";
                // Strips paragraph marks, cell markers ('\a'), spaces and tabs; a paragraph with
                // nothing left is skipped and previousText is not updated.
                string trimmed = text.Trim('\r', '\n', '\a', ' ', '\t');
                if (string.IsNullOrEmpty(trimmed)) continue;

                string fontName = "";
                try
                {
                    // If reading the font throws, fontName stays empty instead of the pass
                    // aborting.
                    fontName = (string)range.Font.Name ?? "";
                }
                catch
                {
                }

                // Paragraphs in a legacy-encoded font are not checked, but their text still
                // becomes context for the next paragraph.
                if (VietnameseEncodingConverter.DetectEncodingFromFont(fontName) != LegacyEncodingType.None)
                {
                    previousText = trimmed;
                    continue;
                }

                List<TextFinding> findings = VietnameseSpellAndCaseChecker.AnalyzeParagraph(text, i, previousText, config.PreferredToneStyle, true);
                if (findings.Count > 0)
                {
                    bool changed = ApplyFindingsToParagraphRange(doc, paragraph, findings, previousText, config.PreferredToneStyle);
                    if (changed)
                    {
                        fixedParagraphs++;
                    }
                }

                // Re-reads the text after edits so the next paragraph is analysed against the
                // corrected wording.
                string updatedText = (string)paragraph.Range.Text ?? "";
                previousText = updatedText.Trim('\r', '\n', '\a', ' ', '\t');
            }
        }

        /// <summary>Adds a comment for each AI suggestion whose original text can be found in the document.</summary>
        private static void AddSuggestionComments(dynamic doc, IList<AiSuggestion> suggestions, ref int added)
        {
            foreach (AiSuggestion suggestion in suggestions)
            {
                if (suggestion == null || string.IsNullOrWhiteSpace(suggestion.Original)) continue;
                // An exception for one suggestion is swallowed so the remaining suggestions are
                // still processed.
                try
                {
                    dynamic range = FindSnippetRangeInDoc(doc, suggestion.Original);
                    if (range != null)
                    {
                        // Example: with an empty Category, Reason "x" and Suggested "y", the text
                        // is "[Trợ lý AI • Đề xuất] x", then a new line with the suggested fix
                        // "y".
                        string text = string.Format("[Trợ lý AI • {0}] {1}{2}",
                            string.IsNullOrEmpty(suggestion.Category) ? "Đề xuất" : suggestion.Category,
                            suggestion.Reason ?? "",
                            string.IsNullOrEmpty(suggestion.Suggested) ? "" : "\n→ Đề xuất sửa: " + suggestion.Suggested);
                        doc.Comments.Add(range, text);
                        added++;
                    }
                }
                catch
                {
                }
            }
        }
    }
}
