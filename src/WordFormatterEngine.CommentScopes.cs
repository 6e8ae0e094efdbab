/*
 * Holds per-call state objects for Word document work: one marks the text of each suggestion in
 * yellow, one attaches comments for text findings, and one carries the document, a count and the
 * config for paragraph formatting. Fields must be set before a method runs, and the counters are
 * never reset here, so they add up across calls. Errors from single Word calls are caught and
 * ignored, so the loop moves on to the next item.
 */
using System;
using System.Collections.Generic;

namespace WordPRIRENIA0AddIn
{
    public static partial class WordFormatterEngine
    {
        private sealed partial class SuggestionHighlightScope
        {
            public dynamic doc;

            /// <summary>
            /// Counts snippets that were found and highlighted.
            /// </summary>
            public int highlighted;

            public List<AiSuggestion> suggestions;

            public void HighlightSuggestions()
            {
                foreach (AiSuggestion suggestion in suggestions)
                {
                    // Blank or missing text has nothing to search for, so it is skipped.
                    if (suggestion == null || string.IsNullOrWhiteSpace(suggestion.Original))
                    {
                        continue;
                    }
                    try
                    {
                        dynamic found = FindSnippetRangeInDoc(doc, suggestion.Original);
                        // A null result means the snippet was not found, and it is not counted.
                        if (found != null)
                        {
                            found.HighlightColorIndex = wdYellow;
                            highlighted++;
                        }
                    }
                    catch
                    {
                    }
                }
            }
        }

        private sealed class FindingCommentScope
        {
            public dynamic doc;

            /// <summary>
            /// Count of comments added; the 60-comment cap is checked against it, so a preset value
            /// lowers how many more can be added.
            /// </summary>
            public int added;

            public List<TextFinding> findings;

            public FindingCommentScope()
            {
            }

            public void AddFindingComments()
            {
                int paragraphCount = (int)doc.Paragraphs.Count;
                int maxComments = 60;
                foreach (TextFinding finding in findings)
                {
                    if (added >= maxComments)
                    {
                        break;
                    }
                    // Word paragraphs are numbered from 1, so the index must be between 1 and the
                    // paragraph count.
                    if (finding.ParagraphIndex <= 0 || finding.ParagraphIndex > paragraphCount)
                    {
                        continue;
                    }
                    try
                    {
                        dynamic paragraph = doc.Paragraphs[finding.ParagraphIndex];
                        dynamic paragraphRange = paragraph.Range;
                        int paragraphStart = (int)paragraphRange.Start;
                        int paragraphEnd = (int)paragraphRange.End;
                        string text = (string)paragraphRange.Text ?? "";
                        string textWithoutMark = text.TrimEnd('\r', '\n', '\u0007');
                        dynamic range = paragraphRange;
                        // The comment is narrowed to the finding's span only when the range length
                        // matches the text length, so offsets line up, and the span fits before
                        // the trailing marks. Otherwise the whole paragraph gets the comment.
                        // Example: Start 100, End 112, text "Hello world\r"; offset 6, length 5
                        // ends at 11, within 11, giving range 106–111.
                        if (finding.Length > 0 && paragraphEnd - paragraphStart == text.Length && finding.StartOffset >= 0 && finding.StartOffset + finding.Length <= textWithoutMark.Length)
                        {
                            range = doc.Range(paragraphStart + finding.StartOffset, paragraphStart + finding.StartOffset + finding.Length);
                        }
                        string commentText = "[NĐ 30] " + finding.Description + (string.IsNullOrEmpty(finding.SuggestedText) ? "" : " → Đề xuất: " + finding.SuggestedText);
                        doc.Comments.Add(range, commentText);
                        added++;
                    }
                    catch
                    {
                    }
                }
            }
        }

        private sealed partial class ParagraphFormatScope
        {
            public object doc;

            public int formattedCount;

            public AddInConfig config;
        }
    }
}
