/*
 * Runs two Word document actions through ExecuteWithUndo, and each returns early when
 * GetActiveDocument yields null. One removes highlighting from the whole document content. The
 * other walks every paragraph, applies spelling correction and then capitalization to its text,
 * and rewrites only the paragraphs whose text changed, returning how many it rewrote.
 */
using System;

namespace WordPRIRENIA0AddIn
{
    public static partial class WordFormatterEngine
    {
        public static void ClearHighlightsInWord(dynamic wordAppObj)
        {
            dynamic doc = GetActiveDocument(wordAppObj);
            if (doc == null) return;

            ExecuteWithUndo(wordAppObj, "Xóa tô màu kiểm tra lỗi", () =>
            {
                // Clears the highlight on the entire document
                doc.Content.HighlightColorIndex = wdNoHighlight;
            });
        }

        public static int FixAllSpellingAndCase(dynamic wordAppObj, AddInConfig config)
        {
            dynamic doc = GetActiveDocument(wordAppObj);
            if (doc == null) return 0;

            int fixedParagraphs = 0;
            ExecuteWithUndo(wordAppObj, "Sửa chính tả & viết hoa NĐ 30", () =>
            {
                dynamic paragraphs = doc.Paragraphs;
                // Count is read once before the loop, and Word paragraph collections are 1-based,
                // so i runs from 1 to count.
                int count = Convert.ToInt32(paragraphs.Count);

                for (int i = 1; i <= count; i++)
                {
                    dynamic para = paragraphs[i];
                    dynamic range = para.Range;
                    // The paragraph mark '\r' and the cell mark '\a' are trimmed from both ends,
                    // so they are neither corrected nor compared.
                    string originalText = range.Text.Trim('\r', '\a');

                    if (string.IsNullOrWhiteSpace(originalText)) continue;

                    string correctedText = SpellingCorrectionHelper.CorrectSpelling(originalText, config);
                    string finalCaseText = CapitalizationHelper.ApplyProperCapitalization(correctedText);

                    // The comparison is case-sensitive, so a change in casing alone still counts;
                    // fixedParagraphs is captured by the lambda and returned afterward.
                    if (originalText != finalCaseText)
                    {
                        SafeParagraphEditor.UpdateParagraphText(para, originalText, finalCaseText);
                        fixedParagraphs++;
                    }
                }
            });
            return fixedParagraphs;
        }
    }
}
