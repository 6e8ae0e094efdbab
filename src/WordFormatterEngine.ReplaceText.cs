namespace WordPRIRENIA0AddIn
{
    public static partial class WordFormatterEngine
    {
        // ===================================================================================
        // PHẦN 3: CÔNG CỤ THAY THẾ VĂN BẢN THÔNG MINH
        // ===================================================================================
        public static bool ReplaceTextInDocument(object wordAppObj, string originalSnippet, string suggestedSnippet)
        {
            dynamic wordApp = wordAppObj;
            dynamic doc = GetActiveDocument(wordApp);
            if (doc == null || string.IsNullOrEmpty(originalSnippet)) return false;

            bool replaced = false;

            // All edits below form one undo step, and replaced is set from inside it.
            ExecuteWithUndo(wordAppObj, "Áp dụng gợi ý AI NĐ 30", () =>
            {
                // Tìm vùng văn bản chứa đoạn gốc trong tài liệu
                dynamic foundRange = FindSnippetRangeInDoc(doc, originalSnippet);

                if (foundRange != null)
                {
                    // Ghi đè nội dung mới lên vùng tìm được
                    foundRange.Text = suggestedSnippet ?? "";
                    replaced = true;
                }
                else
                {
                    // BẢN THAY THẾ DỰ PHÒNG: Tìm & Thay thế (Chỉ khi chuỗi dài tối đa 240 ký tự)
                    if (originalSnippet.Length <= 240 && (suggestedSnippet ?? "").Length <= 240)
                    {
                        dynamic findObj = doc.Content.Find;
                        // Formatting criteria left by earlier searches would otherwise restrict
                        // the match.
                        findObj.ClearFormatting();
                        findObj.Replacement.ClearFormatting();
                        findObj.Text = originalSnippet;
                        findObj.Replacement.Text = suggestedSnippet ?? "";
                        findObj.MatchCase = true;
                        findObj.Forward = true;
                        findObj.Wrap = 1;
                        // Replace: 1 replaces only the first match, and the result is true only
                        // when a match was found.
                        replaced = (bool)findObj.Execute(Replace: 1);
                    }
                }
            });

            return replaced;
        }
    }
}
