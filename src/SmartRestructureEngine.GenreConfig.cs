/*
 * Builds a per-document copy of the user's layout settings adjusted to a detected genre, and reads
 * the leading non-blank paragraph texts of a Word document through late binding.
 * BuildEffectiveConfigForGenre only reads userConfig and returns a new object. A lesson-plan genre
 * takes its margins and body size from that standard's spec and returns early. Every other case
 * has its margins and font sizes forced into fixed ranges.
 */
using System;
using System.Collections.Generic;

namespace WordPRIRENIA0AddIn
{
    public static partial class SmartRestructureEngine
    {
        private static AddInConfig BuildEffectiveConfigForGenre(AddInConfig userConfig, DetectedGenreInfo genre)
        {
            // Applies floors as it copies: an indent of 0.5 cm or less becomes 1.27, space after
            // below 6 pt becomes 6, and line spacing below 1.05 becomes 1.2 (so 1.0 turns into
            // 1.2).
            AddInConfig clone = new AddInConfig
            {
                ActiveStandard = userConfig.ActiveStandard,
                MarginTopMm = userConfig.MarginTopMm,
                MarginBottomMm = userConfig.MarginBottomMm,
                MarginLeftMm = userConfig.MarginLeftMm,
                MarginRightMm = userConfig.MarginRightMm,
                BodyFontSizePt = userConfig.BodyFontSizePt,
                PageNumberFontSizePt = userConfig.PageNumberFontSizePt,
                FirstLineIndentCm = userConfig.FirstLineIndentCm > 0.5f ? userConfig.FirstLineIndentCm : 1.27f,
                SpaceBeforePt = userConfig.SpaceBeforePt,
                SpaceAfterPt = userConfig.SpaceAfterPt >= 6f ? userConfig.SpaceAfterPt : 6f,
                LineSpacingMultiple = userConfig.LineSpacingMultiple >= 1.05f ? userConfig.LineSpacingMultiple : 1.2f,
                PreferredToneStyle = userConfig.PreferredToneStyle
            };

            // Nếu là Giáo án: bắt buộc bung đúng tiêu chuẩn 5512
            if (genre != null && genre.Standard == DocumentStandardType.CV5512_GiaoAn)
            {
                // Returning here skips the range checks below, so the spec's margins and body size
                // are kept even when they fall outside those ranges.
                StandardSpec s = DocumentStandards.GetSpec(DocumentStandardType.CV5512_GiaoAn);
                clone.ActiveStandard = DocumentStandardType.CV5512_GiaoAn;
                clone.MarginTopMm = s.DefaultMarginTopMm;
                clone.MarginBottomMm = s.DefaultMarginBottomMm;
                clone.MarginLeftMm = s.DefaultMarginLeftMm;
                clone.MarginRightMm = s.DefaultMarginRightMm;
                clone.BodyFontSizePt = s.DefaultBodyFontSizePt;
                return clone;
            }

            // Nếu là văn bản Đảng / Đoàn → dùng đúng tiêu chuẩn tương ứng
            if (genre != null && (genre.Standard == DocumentStandardType.HD05_Dang || genre.Standard == DocumentStandardType.HD29_Doan))
            {
                // Party and Union genres only switch the standard; their margins and sizes still
                // go through the range checks below.
                clone.ActiveStandard = genre.Standard;
            }
            else if (clone.ActiveStandard == DocumentStandardType.CV5512_GiaoAn)
            {
                // Tránh bị ép 17/15 trên văn bản hành chính do cache config từ phiên trước.
                clone.ActiveStandard = DocumentStandardType.PRIRENIA0_HanhChinh;
            }

            // Cố định khung đúng tiêu chuẩn văn bản hành chính – ngăn chỉnh sai từ phía user
            if (clone.MarginTopMm < 20f || clone.MarginTopMm > 25f) clone.MarginTopMm = 20f;
            // An out-of-range value is reset to the range's lower end, except body size, which
            // resets to 14; for example, a left margin of 40 mm becomes 30 and a 12 pt body
            // becomes 14.
            if (clone.MarginBottomMm < 20f || clone.MarginBottomMm > 25f) clone.MarginBottomMm = 20f;
            if (clone.MarginLeftMm < 30f || clone.MarginLeftMm > 35f) clone.MarginLeftMm = 30f;   // đúng chuẩn 3cm trái
            if (clone.MarginRightMm < 15f || clone.MarginRightMm > 20f) clone.MarginRightMm = 15f;
            if (clone.BodyFontSizePt < 13f || clone.BodyFontSizePt > 14f) clone.BodyFontSizePt = 14f;
            if (clone.PageNumberFontSizePt < 13f || clone.PageNumberFontSizePt > 14f) clone.PageNumberFontSizePt = 13f;

            return clone;
        }

        private static List<string> CollectTopDocumentLines(dynamic doc, int maxCount)
        {
            List<string> result = new List<string>();
            try
            {
                int max = (int)doc.Paragraphs.Count;
                // Word paragraphs are indexed from 1, and blank ones are skipped without counting
                // toward maxCount.
                for (int i = 1; i <= max && result.Count < maxCount; i++)
                {
                    // A null text is treated as empty; paragraph marks, '\a' cell markers, spaces
                    // and tabs are trimmed from both ends.
                    string raw = ((string)doc.Paragraphs[i].Range.Text ?? "").Trim('\r', '\n', '\a', ' ', '\t');
                    if (string.IsNullOrEmpty(raw)) continue;
                    result.Add(raw);
                }
            }
            catch { }
            // If any call fails, the lines collected before the failure are still returned.
            return result;
        }
    }
}
