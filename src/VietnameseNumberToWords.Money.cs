using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace WordPRIRENIA0AddIn
{
    public static partial class VietnameseNumberToWords
    {
        private static readonly Regex MoneyAmountRegex = new Regex(
            "(?<num>\\d[\\d., ]*)\\s*(?<unit>đồng|vnđ|vnd|đ|₫)?", RegexOptions.Compiled | RegexOptions.IgnoreCase);

        /// <summary>
        /// The decimal separator of a number written with '.', ',' or ' ' between digits, or null
        /// when every separator groups thousands. Only a mark with a digit on each side counts.
        /// The last one is decimal when it differs from an earlier one ("1.234,5") or is not
        /// followed by exactly three digits ("12,5"); "2.345.000" and "2 345 000" have none.
        /// </summary>
        private static char? FindDecimalSeparator(string raw)
        {
            char? sep = null;
            bool mixed = false;
            int run = 0;
            for (int i = 1; i + 1 < raw.Length; i++)
            {
                if (Array.IndexOf(Separators, raw[i]) < 0 || !char.IsDigit(raw[i - 1]) || !char.IsDigit(raw[i + 1])) continue;
                if (sep.HasValue && sep.Value != raw[i]) mixed = true;
                sep = raw[i];
                for (run = 0; i + 1 + run < raw.Length && char.IsDigit(raw[i + 1 + run]); run++) { }
            }
            return sep.HasValue && (mixed || run != 3) ? sep : null;
        }

        private static readonly char[] Separators = { '.', ',', ' ' };

        /// <summary>
        /// Reads an amount such as "2.345.000 đồng", "2,345,000" or "1.500,5 đồng"; unit is "đồng"
        /// when a currency word or sign follows, else "".
        /// </summary>
        public static bool TryParseMoneyAmount(string text, out decimal amount, out string unit)
        {
            amount = 0;
            unit = "";
            Match m = MoneyAmountRegex.Match(text ?? "");
            if (!m.Success) return false;
            if (m.Groups["unit"].Success) unit = "đồng";

            string raw = m.Groups["num"].Value.Trim(' ', '.', ',');
            char? decimalSep = FindDecimalSeparator(raw);
            string intPart = raw, decPart = "";
            if (decimalSep.HasValue)
            {
                int pos = raw.LastIndexOf(decimalSep.Value);
                intPart = raw.Substring(0, pos);
                decPart = raw.Substring(pos + 1);
            }
            string digits = Regex.Replace(intPart, "\\D", "");
            if (digits.Length == 0) return false;
            return decimal.TryParse(digits + (decPart.Length > 0 ? "." + decPart : ""), NumberStyles.AllowDecimalPoint,
                CultureInfo.InvariantCulture, out amount);
        }

        /// <summary>
        /// Amount in words without brackets: 2345000 gives "hai triệu ba trăm bốn mươi lăm nghìn
        /// đồng"; decimals are read after "phẩy" (1500.5 gives "một nghìn năm trăm phẩy năm đồng").
        /// </summary>
        public static string ConvertMoneyToWords(decimal amount, string unit)
        {
            string words = ConvertToWords((long)decimal.Truncate(amount)).Trim('(', ')');
            words = words.Substring(0, words.Length - " đồng".Length);
            string fraction = (amount - decimal.Truncate(amount)).ToString(CultureInfo.InvariantCulture).TrimStart('-');
            string digits = fraction.Contains(".") ? fraction.Substring(fraction.IndexOf('.') + 1).TrimEnd('0') : "";
            if (digits.Length > 0)
            {
                string zeros = "";
                while (digits.StartsWith("0")) { zeros += " không"; digits = digits.Substring(1); }
                string rest = ConvertToWords(long.Parse(digits, CultureInfo.InvariantCulture)).Trim('(', ')');
                words += " phẩy" + zeros + " " + rest.Substring(0, rest.Length - " đồng".Length);
            }
            return string.IsNullOrEmpty(unit) ? words : words + " " + unit;
        }
    }
}
