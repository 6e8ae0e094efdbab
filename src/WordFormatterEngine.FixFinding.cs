/*
 * Applies the correction for one finding to the active Word document and reports whether it
 * changed anything. Document-wide findings are handled first and never look at a paragraph index:
 * the legacy-font rule code, and the page/margin, font/paragraph, page-numbering and header
 * categories, each call a whole-document formatting routine. Every other finding needs a valid
 * paragraph index. It is fixed inside one undo block: the NFC rule rewrites the whole paragraph,
 * and other rules replace only the span at the finding's offset.
 */
using System;
using System.Linq;

namespace WordPRIRENIA0AddIn
{
    public static partial class WordFormatterEngine
    {
        public static bool FixSingleFinding(object wordAppObj, TextFinding finding, AddInConfig config)
        {
            dynamic wordApp = wordAppObj;
            dynamic doc = GetActiveDocument(wordApp);
            if (doc == null || finding == null) return false;

            // Các loại lỗi cấp Tài liệu (Không phụ thuộc vào Paragraph Index)
            if (finding.RuleCode == "LEGACY_FONT")
            {
                int convertedCount = ConvertLegacyFonts(wordAppObj);
                // Reports success only when at least one font run was actually converted.
                return convertedCount > 0;
            }

            if (finding.Category == IssueCategory.PageAndMargin)
            {
                FormatPageAndMargins(wordAppObj, config);
                // Returns true without checking what the formatting routine achieved.
                return true;
            }

            if (finding.Category == IssueCategory.FontAndParagraph)
            {
                FormatFontsAndParagraphs(wordAppObj, config);
                return true;
            }

            if (finding.Category == IssueCategory.PageNumbering)
            {
                ApplyStandardPageNumbering(wordAppObj, config);
                return true;
            }

            if (finding.Category == IssueCategory.HeaderAndStructure)
            {
                InsertStandardHeaderBlock(wordAppObj, config);
                return true;
            }

            // Đối với các lỗi chính tả truyền thống yêu cầu ParagraphIndex hợp lệ
            if (finding.ParagraphIndex <= 0 || finding.ParagraphIndex > (int)doc.Paragraphs.Count)
            {
                // Word's Paragraphs collection is 1-based, so an index of 0 or one above Count is
                // rejected.
                return false;
            }

            bool success = false;

            // success is set inside the lambda, so it stays false if the action never assigns it.
            ExecuteWithUndo(wordAppObj, "Sửa lỗi chính tả NĐ 30", () =>
            {
                dynamic para = doc.Paragraphs[finding.ParagraphIndex];
                dynamic paraRange = para.Range;
                string currentFullParaText = (string)paraRange.Text ?? "";
                // Trims the paragraph mark and cell-end marker so offsets match the visible text;
                // "Abc\r" gives length 3.
                string currentSearchText = currentFullParaText.TrimEnd('\r', '\n', '\a');

                if (finding.RuleCode == "UNICODE_NFC")
                {
                    // Returns true whatever ReplaceRangeTextSafely reports.
                    ReplaceRangeTextSafely(doc, para, 0, currentSearchText.Length, finding.SuggestedText);
                    success = true;
                }
                else
                {
                    // For a 10-character paragraph, offset 7 with length 4 ends at 11, so it is
                    // skipped and false is returned.
                    if (finding.StartOffset >= 0 && (finding.StartOffset + finding.Length) <= currentSearchText.Length)
                    {
                        string actualTextAtOffset = currentSearchText.Substring(finding.StartOffset, finding.Length);
                        // An ordinal match means a finding whose text has been edited since the
                        // scan is not applied.
                        if (string.Equals(actualTextAtOffset, finding.OriginalText, StringComparison.Ordinal))
                        {
                            success = ReplaceRangeTextSafely(doc, para, finding.StartOffset, finding.Length, finding.SuggestedText);
                        }
                    }
                }
            });

            return success;
        }
    }
}
