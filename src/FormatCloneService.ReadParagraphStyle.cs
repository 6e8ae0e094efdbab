/*
 * Builds a paragraph style snapshot by reading font settings from a Word range and layout settings
 * from a paragraph, passing each raw value through SafeFloat or SafeInt with the current style
 * value as the default.
 */
using Microsoft.Office.Interop.Word;

namespace WordPRIRENIA0AddIn
{
    public static partial class FormatCloneService
    {
        private static ClonedParagraphStyle ReadParagraphStyle(dynamic para, dynamic rng, ClonedParagraphStyle fallback)
        {
            // Starting from fallback.Clone(), or from a new style when fallback is null, means any
            // property not overwritten below keeps that starting value.
            ClonedParagraphStyle style = fallback != null ? fallback.Clone() : new ClonedParagraphStyle();

            // If a read throws partway, fields already assigned keep their new values and the
            // remaining fields keep the starting values.
            try
            {
                string font = (string)rng.Font.Name;
                if (!string.IsNullOrWhiteSpace(font)) style.FontName = font;

                style.FontSizePt = SafeFloat(rng.Font.Size, style.FontSizePt, 6f, 72f);
                style.FontColor = SafeInt(rng.Font.Color, style.FontColor);
                // Word reports True as -1, so a mixed selection, or a value SafeInt cannot read
                // (default 0), counts as not bold.
                style.Bold = SafeInt(rng.Font.Bold, 0) == -1;
                style.Italic = SafeInt(rng.Font.Italic, 0) == -1;

                style.Alignment = SafeInt(para.Alignment, style.Alignment);
                style.FirstLineIndentPt = SafeFloat(para.FirstLineIndent, style.FirstLineIndentPt, -100f, 300f);
                style.LeftIndentPt = SafeFloat(para.LeftIndent, style.LeftIndentPt, -100f, 300f);
                style.RightIndentPt = SafeFloat(para.RightIndent, style.RightIndentPt, -100f, 300f);
                style.SpaceBeforePt = SafeFloat(para.SpaceBefore, style.SpaceBeforePt, 0f, 120f);
                style.SpaceAfterPt = SafeFloat(para.SpaceAfter, style.SpaceAfterPt, 0f, 120f);
                style.LineSpacingRule = SafeInt(para.LineSpacingRule, style.LineSpacingRule);
                style.LineSpacingPt = SafeFloat(para.LineSpacing, style.LineSpacingPt, 6f, 120f);
            }
            catch
            {
                // Ignore cloned paragraph attributes that cannot be read.
            }

            return style;
        }
    }
}
