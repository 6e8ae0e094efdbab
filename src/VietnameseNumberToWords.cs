using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;

namespace WordPRIRENIA0AddIn
{
    /// <summary>
    /// Chuyển số thành chữ tiếng Việt (dùng cho hợp đồng / hóa đơn).
    /// Ví dụ: 2.345.000 → "(hai triệu ba trăm bốn mươi lăm nghìn đồng)"
    /// </summary>
    public static partial class VietnameseNumberToWords
    {
        /// <summary>
        /// Index equals the digit value, and index 0 is empty so that a zero digit adds no word.
        /// </summary>
        private static readonly string[] DigitNames = { "", "một", "hai", "ba", "bốn", "năm", "sáu", "bảy", "tám", "chín" };

        // Các số nhóm và hàng nghìn
        private static readonly string[] GroupNames = {
            "", "nghìn", "triệu", "tỷ", "nghìn", "triệu", "tỷ", "nghìn", "triệu"
        };

        /// <summary>
        /// Chuyển đổi số thành chữ tiếng Việt (kèm dấu ngoặc tròn).
        /// </summary>
        public static string ConvertToWords(long number)
        {
            // Zero is handled here because the loop below would produce no words for it.
            if (number == 0) return "(Không đồng)";
            // The positive result is stripped of its parentheses before being wrapped again with
            // "Âm".
            if (number < 0) return "(Âm " + ConvertToWords(-number).Trim(new[] { '(', ')' }) + ")";

            List<string> words = new List<string>();
            int groupIndex = 0;

            while (number > 0)
            {
                // Three digits are taken at a time from the low end. For 2.345.000 the groups are
                // 000, 345 and 2, which read as "hai triệu ba trăm bốn mươi lăm nghìn".
                long group = number % 1000;
                // An all-zero group is skipped together with its label, so 1.000.000 reads "một
                // triệu" with no "nghìn". A "tỷ" label is kept when higher groups follow.
                if (group == 0 && GroupNames[groupIndex] == "tỷ" && (number / 1000) > 0)
                {
                    words.Insert(0, GroupNames[groupIndex]);
                }
                if (group > 0)
                {
                    string groupWords = ConvertGroup((int)group, (number / 1000) > 0);
                    // long.MaxValue has seven three-digit groups, so groupIndex never goes past 6
                    // and stays inside the nine labels.
                    string groupLabel = GroupNames[groupIndex];
                    List<string> parts = new List<string>();
                    if (!string.IsNullOrEmpty(groupWords)) parts.Add(groupWords);
                    if (!string.IsNullOrEmpty(groupLabel)) parts.Add(groupLabel);
                    // Groups arrive lowest first, so each one is put at the front to keep the
                    // highest group first.
                    words.Insert(0, string.Join(" ", parts).Trim());
                }
                number /= 1000;
                groupIndex++;
            }

            return "(" + string.Join(" ", words).Trim() + " đồng)";
        }

        /// <summary>
        /// Chuyển đổi một nhóm 3 chữ số
        /// </summary>
        private static string ConvertGroup(int group, bool showZeroHundreds)
        {
            string result = "";
            int hundreds = group / 100;
            int remainder = group % 100;

            if (hundreds > 0)
            {
                result += DigitNames[hundreds] + " trăm";
            }
            else if (showZeroHundreds && remainder > 0)
            {
                // A group after a higher one keeps its zero hundreds: 15.075.000 reads "mười lăm
                // triệu không trăm bảy mươi lăm nghìn".
                result = "không trăm";
            }

            if (remainder > 0)
            {
                if (remainder < 10)
                {
                    // "lẻ" is added only after a hundreds word. 105 reads "một trăm lẻ năm"; a group
                    // of 005 reads "không trăm lẻ năm" where showZeroHundreds asks for it, else "năm".
                    if (result != "") result += " lẻ";
                    // When there are no hundreds, this leaves a leading space that the Trim at the
                    // end removes.
                    result += " " + DigitNames[remainder];
                }
                else if (remainder == 10)
                {
                    result += (result != "" ? " " : "") + "mười";
                }
                else if (remainder == 15)
                {
                    // 15 reads "mười lăm", not "mười năm".
                    result += (result != "" ? " " : "") + "mười lăm";
                }
                else if (remainder < 20)
                {
                    // Covers 11–19 except 15. For example, 17 reads "mười bảy".
                    result += (result != "" ? " " : "") + "mười " + DigitNames[remainder - 10];
                }
                else
                {
                    int tens = remainder / 10;
                    int units = remainder % 10;

                    if (tens == 1)
                    {
                        result += (result != "" ? " " : "") + "mười";
                    }
                    else
                    {
                        result += (result != "" ? " " : "") + DigitNames[tens] + " mươi";
                    }

                    if (units > 0)
                    {
                        // "mốt" is used only from twenty-one up, so 21 reads "hai mươi mốt" while
                        // 11 goes through the branch above.
                        if (units == 1 && tens > 1)
                        {
                            result += " mốt";
                        }
                        else if (units == 5)
                        {
                            // A trailing 5 after a tens word reads "lăm", so 45 reads "bốn mươi
                            // lăm".
                            result += " lăm";
                        }
                        else
                        {
                            result += " " + DigitNames[units];
                        }
                    }
                }
            }

            return result.Trim();
        }

        /// <summary>
        /// Accepts digits in groups of three split by '.' or ',', or one plain digit run. An
        /// optional currency word or sign and one trailing punctuation mark may follow. 123456.78
        /// fails because ".78" is not a group of three.
        /// </summary>
        private static readonly Regex NonVietnameseNumberRegex = new Regex(
            "^\\s*(?:\\d{1,3}(?:[.,]\\d{3})+|\\d+)\\s*(?:đồng|vnd|vnđ|₫)?\\s*(?:\\.|,|;|:)?\\s*$",
            RegexOptions.Compiled | RegexOptions.IgnoreCase);

        /// <summary>
        /// Kiểm tra đoạn bôi đen có phải số tiền thật sự hay không.
        /// Ví dụ hợp lệ: 2.345.000 đồng, 2.345.000
        /// Không hợp lệ: Total, Invoice No, 123456.78
        /// </summary>
        public static bool IsValidVietnameseMoneySelection(string selectedText, out long number)
        {
            number = 0;
            if (selectedText == null) return false;

            // Control characters 7, 11 and 12 become spaces so that Trim can drop them at the
            // ends.
            string text = selectedText.Replace("\r", "").Replace((char)7, ' ').Replace((char)12, ' ').Replace((char)11, ' ').Trim();
            if (text == "") return false;

            // Bỏ dấu ) hoặc dấu chấm cuối đoạn nếu Word lỡ bôi thêm ký tự thừa.
            text = text.TrimEnd(')', '.', ',', ';', ':');
            // Trimming can leave nothing, for example when the selection is only ".".
            if (text == "") return false;

            if (!NonVietnameseNumberRegex.IsMatch(text)) return false;

            // Only dots are joined into the match, so with "2,345,000" the match is "2".
            Match m = Regex.Match(text, "\\d+(?:\\.\\d+)*");
            if (!m.Success) return false;

            string numberText = m.Value;
            if (numberText.Contains(".") && numberText.Split('.')[1].Length <= 2)
            {
                // Số thập phân như 123456.78 trong hợp đồng thường là Amount/VAT, không phải tiền VND.
                return false;
            }

            // A result of zero is rejected, so "0" or "000" does not count as an amount.
            return TryParseMoneyNumber(text, out number) && number > 0;
        }

        public static bool TryFormatSelectionMoneyInParens(string selectedText, out string words)
        {
            words = "";
            long number;
            if (!IsValidVietnameseMoneySelection(selectedText, out number)) return false;
            words = ConvertToWords(number);
            return true;
        }

        /// <summary>
        /// Ghép kết quả đọc số vào ngay cạnh số tiền đã bôi đen.
        /// Ví dụ: 2.345.000 đồng (hai triệu ba trăm bốn mươi lăm nghìn đồng).
        /// </summary>
        public static string FormatSelectionMoneyInParens(string selectedText)
        {
            string words = "";
            if (!TryFormatSelectionMoneyInParens(selectedText, out words)) return "";
            // Returns "" when the text is not an amount. Otherwise the words follow the selection,
            // minus its trailing whitespace, after one space.
            return (selectedText ?? "").TrimEnd(' ', '\t', '\r', '\n') + " " + words;
        }

        /// <summary>
        /// Lấy phần số nguyên từ đoạn số tiền đã định dạng (bỏ ký hiệu tiền tệ và dấu phân cách).
        /// Trả về false nếu có phần thập phân khác 0.
        /// </summary>
        private static bool TryParseMoneyNumber(string text, out long number)
        {
            number = 0;
            if (String.IsNullOrWhiteSpace(text)) return false;

            string raw = text.Trim();
            raw = raw.Replace("#", " ").Replace("_", " ").Replace("\"", " ").Replace("'", " ").Replace("`", " ");
            raw = raw.Replace("\u00A0", " ").Replace("\t", " ").Trim();

            // Bỏ ký hiệu tiền tệ phổ biến nếu người dùng chọn cả phần chữ.
            raw = raw.Replace("₫", " ").Replace("đ", " ").Replace("Đ", " ")
                     .Replace("VND", " ").Replace("vnd", " ").Replace("VNĐ", " ").Replace("vnđ", " ")
                     .Replace("đồng", " ").Replace("dong", " ");
            // Commas become spaces, so only dots are left for the separator check. "2,345,000"
            // turns into "2 345 000".
            raw = raw.Replace(":", " ").Replace(";", " ").Replace(",", " ");
            while (raw.Contains("  ")) raw = raw.Replace("  ", " ");
            // Dots at either end are removed so that a sentence-final period is not taken as a
            // decimal point.
            raw = raw.Trim(' ', '.', ',', ';', ':');
            if (String.IsNullOrWhiteSpace(raw)) return false;

            char? decimalSep = FindDecimalSeparator(raw);
            string intPart = raw;
            string decPart = "";
            if (decimalSep.HasValue)
            {
                int pos = raw.LastIndexOf(decimalSep.Value);
                intPart = raw.Substring(0, pos);
                decPart = raw.Substring(pos + 1);
            }

            // Nếu phần thập phân chỉ là 00 hoặc ,00 hoặc .00, số tiền thực tế là số nguyên.
            if (!String.IsNullOrEmpty(decPart))
            {
                // Decimals made only of zeros, such as "00", keep the amount whole. Any other
                // digit rejects it.
                bool allZero = true;
                for (int i = 0; i < decPart.Length; i++)
                {
                    if (decPart[i] != '0') { allZero = false; break; }
                }

                if (!allZero)
                {
                    // Chỉ hỗ trợ số tiền nguyên (VD: "1.234.567,89" bị từ chối).
                    return false;
                }
            }

            // Chỉ lấy chữ số.
            string digits = "";
            // Group separators and spaces drop out here, so "2.345.000" becomes "2345000".
            for (int i = 0; i < intPart.Length; i++)
            {
                if (Char.IsDigit(intPart[i])) digits += intPart[i];
            }
            if (digits.Length == 0) return false;

            // NumberStyles.None allows no sign or whitespace. Values above long.MaxValue make
            // TryParse fail.
            return Int64.TryParse(digits, NumberStyles.None, CultureInfo.InvariantCulture, out number) && number > 0;
        }
    }
}
