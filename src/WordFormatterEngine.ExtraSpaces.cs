using System;
using System.IO.Compression;

namespace WordPRIRENIA0AddIn
{
    // ═══════════════════════════════════════════════════════════
    //  WordFormatterEngine — LAYER 1: Pre-formatting
    //  Thực hiện tiền xử lý một lần trước khi chạy hàng loạt (SmartPipeline)
    // ═══════════════════════════════════════════════════════════
    public static partial class WordFormatterEngine
    {
        /// <summary>
        /// Vectorized RemoveExtraSpaces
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
                // Find mode WdReplace.wdReplaceOne = 1, WdCollapseDirection.wdCollapseEnd = 0
                // WdFindWrap.wdFindStop = 0

                // 1. Thay " +" bằng " " (nhiều space thành 1)
                var range1 = doc.Content;
                var find1 = range1.Find;
                if (find1.ClearFormatting != null) find1.ClearFormatting();
                find1.MatchCase = true;
                find1.Forward = true;
                find1.Wrap = 0;
                // Execute reports only whether it matched, so each pass replaces one place at a
                // time and goes on after it; changes counts the places replaced.
                while ((bool)find1.Execute(FindText: @" {2,}", ReplaceWith: " ", Replace: 1, MatchWildcards: true)) { changes++; range1.Collapse(0); }

                // 2. Xóa space trước dấu câu: " ," -> ","
                var range2 = doc.Content;
                var find2 = range2.Find;
                if (find2.ClearFormatting != null) find2.ClearFormatting();
                // \1 writes back the captured punctuation run without the space before it.
                while ((bool)find2.Execute(FindText: @" ([,.!?:;\)\]]{1,})", ReplaceWith: @"\1", Replace: 1, MatchWildcards: true)) { changes++; range2.Collapse(0); }

                // 3. Xóa space sau dấu mở ngoặc: "( " -> "("
                var range3 = doc.Content;
                var find3 = range3.Find;
                if (find3.ClearFormatting != null) find3.ClearFormatting();
                while ((bool)find3.Execute(FindText: @"([\(\[]{1,}) ", ReplaceWith: @"\1", Replace: 1, MatchWildcards: true)) { changes++; range3.Collapse(0); }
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
                    dynamic oldRange = doc.Range(paraStart + offset, paraEnd - 1);
                    dynamic find = oldRange.Find;
                    find.ClearFormatting();
                    find.Replacement.ClearFormatting();
                    find.Text = target;
                    find.Replacement.Text = replacement;
                    find.MatchCase = true;
                    find.Forward = true;
                    find.Wrap = 0;
                    // Replace 1 replaces one match only: the first occurrence of target from the
                    // offset onward, which is the text at the offset.
                    return (bool)find.Execute(Replace: 1);
                }
            }
            catch { }
            // Any COM failure above also ends here, so callers get false rather than an exception.
            return false;
        }
    }
}
