/*
 * Inserts the Vietnamese amount in words after a money figure the user has highlighted in the
 * active Word document. The selection is checked, then trimmed only at its end. The numeric part
 * goes to VietnameseNumberToWords.TryFormatSelectionMoneyInParens to get the words. These are
 * written into the document inside ExecuteWithUndo, in the selection's font and size, set italic,
 * with a separating space when needed. Position and font are read before the delegate runs,
 * because the insertion moves the selection.
 */
using System;

namespace WordPRIRENIA0AddIn
{
    public static partial class WordFormatterEngine
    {
        public static bool InsertMoneyInWordsForSelection(object wordAppObj, out string insertedWords, out string errorMsg)
        {
            insertedWords = "";
            errorMsg = "";

            dynamic wordApp = wordAppObj;
            dynamic doc = GetActiveDocument(wordApp);
            if (doc == null)
            {
                errorMsg = "Không tìm thấy tài liệu Word đang mở.";
                return false;
            }

            dynamic sel = wordApp.Selection;
            if (sel == null)
            {
                errorMsg = "Vui lòng bôi đen số tiền bằng số trước khi thực hiện.";
                return false;
            }

            // Start and End are captured now, because later offsets are measured from them; an
            // empty range or whitespace-only text is rejected before any parsing.
            int originalStart = (int)sel.Start;
            int originalEnd = (int)sel.End;
            string rawSelected = "";
            try { rawSelected = (string)sel.Text ?? ""; } catch { rawSelected = ""; }

            if (originalStart >= originalEnd || string.IsNullOrWhiteSpace(rawSelected))
            {
                errorMsg = "Vui lòng bôi đen số tiền bằng số (ví dụ: 2.345.000 đồng) rồi bấm Đọc số thành tiền.";
                return false;
            }

            // 1.8.1.3: Excel/Word đôi khi đưa thêm khoảng trắng, tab hoặc ký tự điều khiển cuối đoạn
            // vào vùng bôi đen. Ví dụ "2.345.000 đồng " hoặc "2.345.000\r" không còn khớp đúng.
            // Vì vậy thuật toán chỉ thu hẹp phần bôi đen ở cuối mà KHÔNG mở rộng ra ngoài vùng người dùng đã bôi đen.
            string selectedText = rawSelected.TrimEnd(' ', '\t', '\r', '\n', '\a', '\f', '\v');
            // Trailing punctuation is removed so "2.345.000 đồng." still parses; if the text was
            // nothing but punctuation, the untrimmed text is used instead.
            string numericCoreText = selectedText.TrimEnd('.', ',', ';', ':', ')');
            if (string.IsNullOrWhiteSpace(numericCoreText))
                numericCoreText = selectedText;

            string words;
            if (!VietnameseNumberToWords.TryFormatSelectionMoneyInParens(numericCoreText, out words))
            {
                errorMsg = "Đoạn bôi đen không phải số tiền hợp lệ. Ví dụ hợp lệ: 2.345.000 đồng hoặc 2.345.000";
                return false;
            }

            // Đọc font và cỡ chữ của vùng bôi đen để áp cho phần chữ được chèn vào.
            string fontName = "Times New Roman";
            // These defaults stay if reading the font throws, or if Word returns an empty name or
            // a size outside (0, 200), as it can for mixed formatting.
            float fontSize = 14;
            try
            {
                string readFont = (string)sel.Font.Name;
                if (!string.IsNullOrWhiteSpace(readFont)) fontName = readFont;
                float readSize = (float)sel.Font.Size;
                if (readSize > 0 && readSize < 200) fontSize = readSize;
            }
            catch { }

            // The words go right after the numeric core. For example, a selection starting at 100
            // holding "2.345.000 đồng\r" has a 14-character core, so insertPos is 114. Clamping
            // keeps it inside the original selection.
            int insertPos = originalStart + numericCoreText.Length;
            if (insertPos > originalEnd) insertPos = originalEnd;

            string resultWords = words;

            ExecuteWithUndo(wordAppObj, "Đọc số thành tiền", delegate
            {
                // A space is added unless the character just before insertPos is a space or tab;
                // if that read fails, the space is still added.
                bool addBoundarySpaceBeforeInsertion = true;
                string charBeforeInsertion;
                try
                {
                    if (insertPos > 0)
                    {
                        charBeforeInsertion = (string)doc.Range(insertPos - 1, insertPos).Text ?? "";
                        if (charBeforeInsertion == " " || charBeforeInsertion == "\t")
                            addBoundarySpaceBeforeInsertion = false;
                    }
                }
                catch { }

                int targetPos = insertPos;
                dynamic insertRange;

                if (addBoundarySpaceBeforeInsertion)
                {
                    insertRange = doc.Range(targetPos, targetPos);
                    insertRange.Text = " ";
                    insertRange.Font.Name = fontName;
                    insertRange.Font.Size = fontSize;
                    insertRange.Font.Color = 0;
                    insertRange.Font.Bold = 0;
                    insertRange.Font.Italic = 0;
                    // The words start after the newly inserted space.
                    targetPos = targetPos + 1;
                }

                dynamic resultRange = doc.Range(targetPos, targetPos);
                resultRange.Text = resultWords;
                resultRange.Font.Name = fontName;
                resultRange.Font.Size = fontSize;
                resultRange.Font.Color = 0;
                resultRange.Font.Bold = 0;
                // Word uses -1 for true, so the words come out italic, black and not bold.
                resultRange.Font.Italic = -1;

                // Selecting a collapsed range puts the caret just after the inserted words.
                dynamic trailingSpace = doc.Range(targetPos + resultWords.Length, targetPos + resultWords.Length);
                trailingSpace.Select();
            });

            insertedWords = resultWords;
            return true;
        }
    }
}
