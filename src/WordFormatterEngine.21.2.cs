using System;
using System.IO.Compression;

namespace WordPRIRENIA0AddIn
{
    // ═══════════════════════════════════════════════════════════
    //  WordFormatterEngine — LAYER 1: Pre-formatting (v4.1 Plan 2.0)
    //  Thực hiện tiền xử lý một lần trước khi chạy hàng loạt (SmartPipeline)
    // ═══════════════════════════════════════════════════════════
    public static partial class WordFormatterEngine
    {
        /// <summary>
        /// GĐ1 P2.0: Vectorized RemoveExtraSpaces
        /// Sử dụng Find & Replace bằng wildcard để dọn khoảng trắng thừa nhanh như chớp.
        /// </summary>
        public static int RemoveExtraSpaces(object wordAppObj)
        {
            // With no active document, nothing is recorded for undo and 0 is returned.
            var doc = WordFormatterEngine.GetActiveDocument(wordAppObj);
            if (doc == null) return 0;

            int changes = 0;
            // All three passes run inside one undo entry, so a single undo reverts them together.
            ExecuteWithUndo(wordAppObj, "Xóa khoảng cách thừa", () =>
            {
                // Find mode WdReplace.wdReplaceAll = 2
                // WdFindWrap.wdFindStop = 0

                // 1. Thay " +" bằng " " (nhiều space thành 1)
                var find1 = doc.Content.Find;
                if (find1.ClearFormatting != null) find1.ClearFormatting();
                find1.MatchCase = true;
                find1.Forward = true;
                find1.Wrap = 0;
                bool r1 = (bool)find1.Execute(FindText: @" {2,}", ReplaceWith: " ", Replace: 2, MatchWildcards: true);
                // Execute reports only whether a pass matched anything, so changes counts matching
                // passes from 0 to 3, not replacements.
                if (r1) changes++;

                // 2. Xóa space trước dấu câu: " ," -> ","
                var find2 = doc.Content.Find;
                if (find2.ClearFormatting != null) find2.ClearFormatting();
                // \1 writes back the captured punctuation run without the space before it.
                bool r2 = (bool)find2.Execute(FindText: @" ([,.!?:;\)\]]{1,})", ReplaceWith: @"\1", Replace: 2, MatchWildcards: true);
                if (r2) changes++;

                // 3. Xóa space sau dấu mở ngoặc: "( " -> "("
                var find3 = doc.Content.Find;
                if (find3.ClearFormatting != null) find3.ClearFormatting();
                bool r3 = (bool)find3.Execute(FindText: @"([\(\[]{1,}) ", ReplaceWith: @"\1", Replace: 2, MatchWildcards: true);
                if (r3) changes++;
            });

            return changes;
        }

        private static bool ReplaceRangeTextSafely(dynamic doc, dynamic para, int offset, int length, string replacement)
        {
            try
            {
                dynamic pRange = para.Range;
                string originalText = (string)pRange.Text ?? "";
                int paraStart = (int)pRange.Start;
                int paraEnd = (int)pRange.End;
                // Keep it safe from Word's final paragraph mark
                if (paraEnd - paraStart == originalText.Length)
                {
                    // offset and length are relative to the paragraph start, so the range is
                    // shifted by paraStart. This direct write runs only when the range length
                    // matches the text length.
                    dynamic r = doc.Range(paraStart + offset, paraStart + offset + length);
                    r.Text = replacement;
                    return true;
                }

                // Fallback for the final paragraph
                string editableText = originalText.TrimEnd('\r', '\n', '\x07'); // exclude trailing mark
                // Offsets that fall inside the trimmed trailing marks or beyond them skip the edit
                // and return false.
                if (offset >= 0 && offset + length <= editableText.Length)
                {
                    string target = editableText.Substring(offset, length);
                    // End minus one leaves the paragraph mark outside the search range, so the
                    // replacement cannot remove it.
                    dynamic oldRange = doc.Range(paraStart, paraEnd - 1);
                    dynamic find = oldRange.Find;
                    find.ClearFormatting();
                    find.Replacement.ClearFormatting();
                    find.Text = target;
                    find.Replacement.Text = replacement;
                    find.MatchCase = true;
                    find.Forward = true;
                    find.Wrap = 0;
                    // Replace 1 replaces one match only: the first occurrence of target in the
                    // paragraph.
                    return (bool)find.Execute(Replace: 1);
                }
            }
            catch { }
            // Any COM failure above also ends here, so callers get false rather than an exception.
            return false;
        }
    }
}
