using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace WordPRIRENIA0AddIn
{
    /// <summary>
    /// Lõi Phân tích & Hồi sinh Văn bản Cấu trúc (Smart Restructure Engine) 
    /// Cung cấp khả năng tách rời dòng văn bản phẳng thành các đối tượng lạc chi cày hàng chữ, 
    /// tái riêng biệt cấu tạo Nơi nhận và Chữ ký linh hoạt.
    /// </summary>
    public static partial class SmartRestructureEngine
    {
        private static List<string> NormalizeRecipientLinesPunctuation(List<string> rawLines)
        {
            var result = new List<string>();
            if (rawLines == null || rawLines.Count == 0) return result;

            for (int i = 0; i < rawLines.Count; i++)
            {
                string line = (rawLines[i] ?? "").Trim();
                if (string.IsNullOrEmpty(line)) continue;

                // Nếu là dòng tiêu đề gạch đầu dòng của Nơi nhận
                if (i == 0 && line.StartsWith("Nơi nhận", StringComparison.OrdinalIgnoreCase))
                {
                    result.Add("Nơi nhận:"); // Quy chuẩn Nghị định 30/2020/NĐ-CP
                    continue;
                }

                // Loại bỏ hoá toàn ký tự bullets lộn xộn đầu câu ( ***NO , -NO )
                line = NonStandardBulletPrefixRegex.Replace(line, "- ");

                // Đảm bảo gạch đầu dòng hợp lệ trợ cấp "- "
                if (!line.StartsWith("-"))
                {
                    // Lines without a leading dash get the "- " prefix after any stray leading
                    // dashes or spaces are stripped.
                    line = "- " + line.TrimStart('-', ' ');
                }

                // The last input line ends with "." and every earlier one with ";". When input
                // ends in blank lines, no kept line is marked final and all end with ";".
                bool isFinalLine = (i == rawLines.Count - 1);

                // Xử lý hậu tố dâu chấm
                line = line.TrimEnd(' ', '\t', ';', ',', '.');
                if (isFinalLine)
                    line += ".";
                else
                    line += ";";

                result.Add(line);
            }

            return result;
        }

        /// <summary>
        /// Phân tách sâu về vùng Cuối văn bản mạnh mẽ, tách rời các dãy chữ dãn cách tab/space 
        /// nằm ngang hàng và bổ trợ khôi phục cấu tạo dòng độc lập tokenizer cho Nơi Nhận/Chữ ký.
        /// </summary>
        public static ExtractedFooterInfo AnalyzeMessyFooterLines(IList<KeyValuePair<int, string>> tailLines)
        {
            var info = new ExtractedFooterInfo();
            if (tailLines == null || tailLines.Count == 0) return info;

            int startScanIndex = -1;
            
            // Bắt đầu dò quét khối ranh giới: cặp chữ 'Nơi nhận' hoặc 'Ký tên Chức vụ' ở phần chân
            for (int i = 0; i < tailLines.Count; i++)
            {
                var p = tailLines[i];
                string trimmed = (p.Value ?? "").Trim();
                if (trimmed.IndexOf("Nơi nhận:", StringComparison.OrdinalIgnoreCase) >= 0 ||
                    Regex.IsMatch(trimmed, @"^Nơi nhận\s*:", RegexOptions.IgnoreCase))
                {
                    startScanIndex = i;
                    break;
                }
            }

            // Nếu không thấy "Nơi nhận:" phân chung, dò tìm cứng Chữ ký quyền riêng biệt
            if (startScanIndex < 0)
            {
                // Fallback when no recipient heading exists: only the last six lines (or all, if
                // fewer) are scanned for a short signer-role line of at most 45 characters, so a
                // role word inside body text earlier in the tail is never taken as the footer
                // start.
                for (int i = Math.Max(0, tailLines.Count - 6); i < tailLines.Count; i++)
                {
                    var p = tailLines[i];
                    string trimmed = (p.Value ?? "").Trim();
                    if (!string.IsNullOrEmpty(trimmed) && trimmed.Length <= 45 && 
                        SignerRoleRegex.IsMatch(trimmed) && IsLikelyAgencyLine(trimmed))
                    {
                        startScanIndex = i;
                        break;
                    }
                }
            }

            if (startScanIndex < 0) return info;

            for (int i = startScanIndex; i < tailLines.Count; i++)
            {
                var pair = tailLines[i];
                string trimmed = (pair.Value ?? "").Trim();
                if (string.IsNullOrEmpty(trimmed)) 
                {
                    // Blank lines inside the block are still recorded as consumed so the caller
                    // can remove them along with the footer.
                    info.ConsumedParagraphIndices.Add(tailLines[i].Key); // Thu hồi dòng Enter trống trôi dạt 
                    continue;
                }

                info.ConsumedParagraphIndices.Add(tailLines[i].Key);

                // Bóc tách các cột đan cài dãn khoảng qua Tab/Space rẽ hàng 
                var parts = TabOrMultiSpaceSplit.Split(trimmed);
                
                // Di trú sang rẽ cột cấu trúc 2 tầng (Tầng Nơi nhận - Tầng Chức vụ)
                if (parts.Length >= 2)
                {
                    string leftSide = parts[0].Trim();
                    string rightSide = parts[parts.Length - 1].Trim();

                    if (!string.IsNullOrEmpty(leftSide)) info.RecipientLines.Add(leftSide);
                    if (!string.IsNullOrEmpty(rightSide)) info.SignerLines.Add(rightSide);
                }
                else
                {
                    // Định tuyến tự động vào rổ chứa dòng độc lập
                    if (trimmed.StartsWith("Nơi nhận", StringComparison.OrdinalIgnoreCase) || 
                        trimmed.StartsWith("-") || trimmed.StartsWith("•") || trimmed.StartsWith("*"))
                    {
                        info.RecipientLines.Add(trimmed);
                    }
                    else if (SignerRoleRegex.IsMatch(trimmed) || info.SignerLines.Count > 0)
                    {
                        info.SignerLines.Add(trimmed);
                    }
                    else
                    {
                        info.RecipientLines.Add(trimmed);
                    }
                }
            }

            return info;
        }
    }
}
