using System;
using System.Linq;
using System.Web.Script.Serialization;

namespace WordPRIRENIA0AddIn
{
    public static partial class WordFormatterEngine
    {
        /// <summary>
        /// Sửa chỗ đối với TỪNG VỊ TRÍ LỖI CHÍNH TẢ ĐƯỢC ĐƯA RA GIAO DIỆN.
        /// Trả về true nếu đã chắc chắn áp dụng thay thế văn bản vào tài liệu thực tế.
        /// </summary>
        public static bool FixSingleFinding(object wordAppObj, TextFinding finding, AddInConfig config)
        {
            dynamic wordApp = wordAppObj;
            dynamic doc = GetActiveDocument(wordAppObj);
            if (doc == null) return false;

            if (finding == null)
            {
                return false;
            }

            // RULE CẤU TRÚC TOÀN TRANG (LEGACY_FONT, PAGE_SETUP, BODY_TYPOGRAPHY, PAGE_NUMBERING, HEADER_BLOCK)
            // được phép thực thi ngay cả khi ParagraphIndex <= 0 để sửa lỗi toàn tài liệu.
            if (finding.RuleCode == "LEGACY_FONT")
            {
                int cvt = ConvertLegacyFonts(wordAppObj);
                return cvt > 0;
            }

            // These branches report true without checking whether anything in the document
            // changed.
            if (finding.Category == IssueCategory.PageSetup)
            {
                FormatPageAndMargins(wordAppObj, config);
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

            // This check comes after the whole-document rules, because those findings may carry a
            // ParagraphIndex of 0. Word paragraphs are numbered from 1.
            if (finding.ParagraphIndex <= 0 || finding.ParagraphIndex > (int)doc.Paragraphs.Count) return false;

            bool success = false;
            ExecuteWithUndo(wordAppObj, "Sửa lỗi chính tả NĐ 30", () =>
            {
                dynamic paragraph = doc.Paragraphs[finding.ParagraphIndex];
                dynamic range = paragraph.Range;
                string text = (string)range.Text ?? "";
                // Bỏ qua ký tự dấu xuống dòng / dấu kết thúc đoạn ảo ở TẬN CÙNG chuỗi Text của Word COM
                string safeText = text.TrimEnd('\r', '\n', (char)7);

                // Nếu là quy tắc sửa chữa toàn đoạn (Ví dụ UNICODE_NFC)
                if (finding.RuleCode == "UNICODE_NFC")
                {
                    // UNICODE_NFC replaces the whole visible paragraph from offset 0 and skips the
                    // offset check.
                    ReplaceRangeTextSafely(doc, paragraph, 0, safeText.Length, finding.SuggestedText);
                    success = true;
                    return;
                }

                // Chỉ thay thế text tại ĐÚNG vị trí lỗi khi nội dung tại đó vẫn khớp với văn bản gốc
                if (finding.StartOffset >= 0 && finding.StartOffset + finding.Length <= safeText.Length)
                {
                    string currentOriginal = safeText.Substring(finding.StartOffset, finding.Length);
                    // Replace only when the text at that spot still matches the original exactly,
                    // by ordinal comparison. If the user edited it after the scan, nothing changes
                    // and the method returns false.
                    if (string.Equals(currentOriginal, finding.OriginalText, StringComparison.Ordinal))
                    {
                        success = ReplaceRangeTextSafely(doc, paragraph, finding.StartOffset, finding.Length, finding.SuggestedText);
                    }
                }
            });

            return success;
        }

    }
}
