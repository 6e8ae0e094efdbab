/*
 * Finds the most common body paragraph style in a list of captured styles, and copies a captured
 * style onto a Word paragraph and its range through late-bound COM calls.
 * SelectMostRepresentativeBodyStyle groups styles by font, size and alignment, then returns one
 * sample from the largest group. ApplyStyleToParagraph writes that style's font, alignment,
 * indents and spacing.
 */
using System;
using System.Collections.Generic;
using Forms = System.Windows.Forms;

namespace WordPRIRENIA0AddIn
{
    /// <summary>
    /// Dziedziczy formatowanie z wygenerowanego pisma referencyjnego (AI) na manualnie wklejony tekst.
    /// Para dokumentów: dotychczasowy (referencyjny) + nowy — bez jawnego wyboru „który jest wadliwy”.
    /// </summary>
    public static partial class FormatCloneService
    {
        // ======================================================================
        // POMOCNICZE: wybór najbardziej reprezentatywnego stylu (mode zamiast max)
        // ======================================================================
        private static ClonedParagraphStyle SelectMostRepresentativeBodyStyle(List<ClonedParagraphStyle> list)
        {
            // Liczmy wystąpienia (font+rozmiar+wyrównanie) — dominujący wygrywa nad inflacją max
            Dictionary<string, int> counts = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
            Dictionary<string, ClonedParagraphStyle> sample = new Dictionary<string, ClonedParagraphStyle>(StringComparer.OrdinalIgnoreCase);

            foreach (ClonedParagraphStyle c in list)
            {
                // Size uses the "0.#" format, so 11.0 gives "11" and 10.5 gives "10.5", and styles
                // differing only past one decimal share a key.
                string key = string.Format("{0}|{1:0.#}|{2}", c.FontName, c.FontSizePt, c.Alignment);
                // Only the first style seen for a key is kept as its sample; later ones only raise
                // the count.
                if (!counts.ContainsKey(key)) { counts[key] = 0; sample[key] = c; }
                counts[key]++;
            }

            string bestKey = null;
            int bestCount = -1;
            foreach (KeyValuePair<string, int> kv in counts)
            {
                // The comparison is strict, so on a tie the key enumerated first wins.
                if (kv.Value > bestCount) { bestCount = kv.Value; bestKey = kv.Key; }
            }
            if (bestKey == null) return list[0];
            return sample[bestKey];
        }

        private static void ApplyStyleToParagraph(dynamic para, dynamic rng, ClonedParagraphStyle st, bool applyBoldItalic, bool overrideSpecialAlignment)
        {
            if (st == null) return;
            if (!string.IsNullOrWhiteSpace(st.FontName))
                rng.Font.Name = st.FontName;
            // Sizes outside 6–72 pt, such as an unset 0, leave the range's current size unchanged.
            if (st.FontSizePt >= 6f && st.FontSizePt <= 72f)
                rng.Font.Size = st.FontSizePt;
            rng.Font.Color = st.FontColor;
            if (applyBoldItalic)
            {
                // Word's COM booleans use -1 for true.
                rng.Font.Bold = st.Bold ? -1 : 0;
                rng.Font.Italic = st.Italic ? -1 : 0;
            }
            int curAlign = SafeInt(para.Alignment, 0);
            // Alignment 0 is left and 3 is justified; centred or right-aligned paragraphs keep
            // their alignment and indents unless the override flag is set.
            if (overrideSpecialAlignment || curAlign == 0 || curAlign == 3)
            {
                para.Alignment = st.Alignment;
                para.FirstLineIndent = st.FirstLineIndentPt;
                para.LeftIndent = st.LeftIndentPt;
                para.RightIndent = st.RightIndentPt;
            }
            para.SpaceBefore = st.SpaceBeforePt;
            para.SpaceAfter = st.SpaceAfterPt;
            try
            {
                // The rule is set before LineSpacing, and the point value is written only for
                // rules that need it; any COM failure here is swallowed.
                para.LineSpacingRule = st.LineSpacingRule;
                // 5 = wielokrotne, 3 = co najmniej, 4 = dokładnie
                if (st.LineSpacingRule == 5 ||
                    st.LineSpacingRule == 3 ||
                    st.LineSpacingRule == 4)
                {
                    para.LineSpacing = st.LineSpacingPt;
                }
            }
            catch { }
        }
    }
}
