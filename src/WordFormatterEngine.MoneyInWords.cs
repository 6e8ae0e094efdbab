/*
 * Inserts the Vietnamese reading of a selected money amount directly after that amount in the
 * active Word document. The method reads the selection through late-bound calls and strips
 * trailing line breaks, control characters and punctuation. It passes the rest to
 * VietnameseNumberToWords.TryFormatSelectionMoneyInParens, which validates the amount and returns
 * the parenthesized words. The text is written inside ExecuteWithUndo in the selection's font, and
 * the caret ends up after it. On rejection it returns false with a message in errorMsg and writes
 * nothing.
 */
using System;
using System.Linq;

namespace WordPRIRENIA0AddIn
{
    public static partial class WordFormatterEngine
    {
        // ==========================================
        // HÀM NÂNG CAO: KIỂM TRA SỐ TIỀN VÀ ĐỌC THÀNH CHỮ
        // ==========================================
        /// <summary>
        /// Đọc và chuyển đổi số tiền bôi đen thành chữ theo đúng mẫu hợp đồng / hóa đơn.
        /// Ví dụ: 250.000.000 ₫ → 250.000.000 ₫ (hai trăm năm mươi triệu đồng)
        /// </summary>
        public static bool InsertMoneyInWordsForSelection(object wordAppObj, out string insertedWords, out string errorMsg)
        {
            insertedWords = "";
            errorMsg = "";

            dynamic app = wordAppObj;
            dynamic doc = GetActiveDocument(app);
            if (doc == null) { errorMsg = "Không tìm thấy tài liệu Word đang mở."; return false; }

            dynamic sel = app.Selection;
            if (sel == null) { errorMsg = "Vui lòng bôi đen số tiền bằng số trước khi thực hiện."; return false; }

            int selStart = (int)sel.Start;
            int selEnd = (int)sel.End;
            string selectedText = "";
            // If reading Text throws, the empty string fails the check below and the user gets the
            // prompt to select an amount.
            try { selectedText = (string)sel.Text ?? ""; } catch { }

            if (selStart >= selEnd || String.IsNullOrWhiteSpace(selectedText))
            {
                errorMsg = "Vui lòng bôi đen số tiền bằng số (ví dụ: 2.345.000 đồng) rồi bấm Đọc số thành tiền.";
                return false;
            }

            // Làm sạch đoạn chọn: đỡ mất kết quả do Word có thêm dấu xuống dòng hoặc dấu đóng ngoặc ăn vào vùng bôi đen.
            string cleanSelectedText = selectedText.TrimEnd(new char[] { ' ', '\t', '\r', '\n', (char)7, (char)12, (char)11 });
            // For a selection such as "2.345.000 đồng)." only "2.345.000 đồng" is validated; if
            // nothing but punctuation remains, the cleaned text is used instead.
            string moneyText = cleanSelectedText.TrimEnd(new char[] { '.', ',', ';', ':', ')' });
            if (String.IsNullOrWhiteSpace(moneyText)) moneyText = cleanSelectedText;

            string words;
            if (!VietnameseNumberToWords.TryFormatSelectionMoneyInParens(moneyText, out words))
            {
                errorMsg = "Đoạn bôi đen không phải số tiền hợp lệ. Ví dụ hợp lệ: 2.345.000 đồng hoặc 2.345.000";
                return false;
            }

            string fontName = "Times New Roman";
            float fontSize = 14;
            try
            {
                string selFont = (string)sel.Font.Name;
                if (!String.IsNullOrWhiteSpace(selFont)) fontName = selFont;

                float selSize = (float)sel.Font.Size;
                // A size outside 0–200 is not copied and the default of 14 stays; a failed font
                // read keeps both defaults.
                if (selSize > 0 && selSize < 200) fontSize = selSize;
            }
            catch { }

            // Example: a selection "2.345.000 đồng)" starting at 100 gives a 14-character
            // moneyText, so insertPos is 114 and the words land before the ")". The result is
            // clamped so it never passes selEnd.
            int insertPos = selStart + moneyText.Length;
            if (insertPos > selEnd) insertPos = selEnd;

            string resultWords = words;
            ExecuteWithUndo(wordAppObj, "Đọc số thành tiền", delegate
            {
                bool addSpaceBeforeWords = true;
                try
                {
                    if (insertPos > 0)
                    {
                        string prevChar = (string)doc.Range(insertPos - 1, insertPos).Text ?? "";
                        // A space or tab already before the insertion point means no extra space
                        // is added, which avoids a double space.
                        if (prevChar == " " || prevChar == "\t") addSpaceBeforeWords = false;
                    }
                }
                catch { }

                int writePos = insertPos;
                dynamic r;
                if (addSpaceBeforeWords)
                {
                    r = doc.Range(writePos, writePos);
                    r.Text = " ";
                    r.Font.Name = fontName;
                    r.Font.Size = fontSize;
                    r.Font.Color = 0;
                    r.Font.Bold = 0;
                    r.Font.Italic = 0;
                    writePos += 1;
                }

                r = doc.Range(writePos, writePos);
                r.Text = resultWords;
                r.Font.Name = fontName;
                r.Font.Size = fontSize;
                r.Font.Color = 0;
                r.Font.Bold = 0;
                // In Word's object model -1 means true, so the words are italic while the 0 values
                // turn bold off and set the colour to black.
                r.Font.Italic = -1;

                int finalPos = writePos + resultWords.Length;
                // The collapsed range at the end of the inserted words is selected, which puts the
                // caret after them.
                dynamic after = doc.Range(finalPos, finalPos);
                after.Select();
            });

            // Thêm trả kết quả để code phía C# có thể biết kết quả
            insertedWords = resultWords;
            return true;
        }
    }
}
