/*
 * Decides whether a Word document needs an automatic header by searching the whole text for the
 * national heading and checking the first non-empty line for section titles that stand alone.
 */
using System;
using System.Windows.Forms;
using System.Globalization;

namespace WordPRIRENIA0AddIn
{
    public static partial class SmartRestructureEngine
    {
        // ── HELPER: CÓ CẦN TỰ ĐỘNG CHÈN TIÊU ĐỀ KHÔNG? ────────────────────
        private static bool ShouldAutoInsertMissingHeader(dynamic doc, string firstNonEmptyLine)
        {
            try
            {
                string beginText = (string)doc.Content.Text ?? "";
                // Both spellings, HÒA and HOÀ, are matched case-insensitively anywhere in the
                // text, so an existing heading blocks insertion.
                if (beginText.IndexOf("CỘNG HÒA XÃ HỘI", StringComparison.OrdinalIgnoreCase) >= 0 || beginText.IndexOf("CỘNG HOÀ XÃ HỘI", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    return false; 
                }

                // Uppercasing with vi-VN lets a lowercase first line match the prefixes below.
                string upperFirst = firstNonEmptyLine.ToUpper(CultureInfo.GetCultureInfo("vi-VN"));
                if (upperFirst.StartsWith("PHỤ LỤC") || upperFirst.StartsWith("MỤC LỤC") || upperFirst.StartsWith("DANH MỤC") || upperFirst.StartsWith("BẢNG TỔNG HỢP"))
                {
                    return false;
                }

                return true;
            }
            catch
            {
                // Any failure, such as a COM error or a null line, means no insertion.
                return false; 
            }
        }
    }
}
