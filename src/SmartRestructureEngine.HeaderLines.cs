/*
 * Pulls header fields (the two top-right motto lines, the number line, the date line and up to two
 * agency names) out of a document's opening paragraphs, and records which paragraph indices
 * supplied them. Each paragraph is split into fragments on tabs or runs of spaces, so left and
 * right columns that share one line are tested separately. Scanning stops at the first
 * document-type title, subject line or addressee line. Fields that are not found are filled from
 * the StandardSpec and AgencyProfile, and a number line is built from the spec, the profile and
 * the genre.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Windows.Forms;

namespace WordPRIRENIA0AddIn
{
    public static partial class SmartRestructureEngine
    {
        /// <summary>
        /// Passes a null genre, so the built number line uses no genre abbreviation and falls back
        /// to "CV" or to the placeholder form.
        /// </summary>
        public static ExtractedHeaderInfo AnalyzeMessyHeaderLines(
            IList<KeyValuePair<int, string>> topLines,
            StandardSpec spec,
            AgencyProfile profile)
            => AnalyzeMessyHeaderLines(topLines, spec, profile, null);

        public static ExtractedHeaderInfo AnalyzeMessyHeaderLines(
            IList<KeyValuePair<int, string>> topLines,
            StandardSpec spec,
            AgencyProfile profile,
            DetectedGenreInfo genre)
        {
            var info = new ExtractedHeaderInfo();
            var agencyLinesFound = new List<string>();
            bool anyFieldFound = false;

            foreach (var kv in topLines)
            {
                // Null paragraph text counts as empty, and the paragraph is skipped without being
                // consumed.
                string raw = (kv.Value ?? "").Trim();
                if (string.IsNullOrEmpty(raw)) continue;

                if (DocTypeStopRegex.IsMatch(raw) ||
                    raw.StartsWith("V/v ", StringComparison.OrdinalIgnoreCase) ||
                    raw.StartsWith("Về việc ", StringComparison.OrdinalIgnoreCase) ||
                    raw.StartsWith("Kính gửi", StringComparison.OrdinalIgnoreCase))
                {
                    // Leaves the whole loop, so no later paragraph is consumed, even one that
                    // would match a header field.
                    break;
                }

                string[] fragments = TabOrMultiSpaceSplit.Split(raw);
                // Set by any matching fragment; the paragraph index is recorded once, however many
                // fragments match.
                bool lineConsumed = false;

                foreach (string frag in fragments)
                {
                    string f = frag.Trim();
                    if (string.IsNullOrEmpty(f)) continue;

                    if (f.IndexOf("CỘNG HÒA XÃ HỘI CHỦ NGHĨA", StringComparison.OrdinalIgnoreCase) >= 0 ||
                        f.IndexOf("CỘNG HOÀ XÃ HỘI CHỦ NGHĨA", StringComparison.OrdinalIgnoreCase) >= 0 ||
                        f.IndexOf("ĐẢNG CỘNG SẢN VIỆT NAM", StringComparison.OrdinalIgnoreCase) >= 0 ||
                        f.IndexOf("ĐOÀN TNCS HỒ CHÍ MINH", StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        // The spec's own text replaces the document's wording, so spacing or
                        // spelling variants in the source are normalised.
                        info.TopRightLine1 = spec.TopRightLine1;
                        anyFieldFound = true;
                        lineConsumed = true;
                    }
                    else if (f.IndexOf("Độc lập - Tự do", StringComparison.OrdinalIgnoreCase) >= 0 ||
                        f.IndexOf("Độc lập – Tự do", StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        info.TopRightLine2 = spec.TopRightLine2;
                        anyFieldFound = true;
                        lineConsumed = true;
                    }
                    else if (NumberLineRegex.IsMatch(f))
                    {
                        // Adds the prefix when the fragment lacks it, so "12/UBND" becomes "Số:
                        // 12/UBND"; a later matching fragment overwrites an earlier one.
                        info.NumberLine = f.StartsWith("Số", StringComparison.OrdinalIgnoreCase) ? f : "Số: " + f;
                        anyFieldFound = true;
                        lineConsumed = true;
                    }
                    else if (DateLineRegex.IsMatch(f) || SlashDateRegex.IsMatch(f))
                    {
                        info.DateLine = NormalizeDateLineText(f);
                        anyFieldFound = true;
                        lineConsumed = true;
                    }
                    else if (IsLikelyAgencyLine(f) && agencyLinesFound.Count < 2)
                    {
                        // Only the first two agency-like fragments are kept, and unlike the other
                        // branches this one leaves anyFieldFound unset.
                        agencyLinesFound.Add(f);
                        lineConsumed = true;
                    }
                }

                if (lineConsumed)
                    info.ConsumedParagraphIndices.Add(kv.Key);
            }

            if (!anyFieldFound)
            {
                // When no motto, number or date is found, agency matches alone are not enough: the
                // consumed indices are cleared and the info comes back with every field unset.
                info.ConsumedParagraphIndices.Clear();
                return info;
            }

            // With two fragments, the first is the parent and the second the issuing agency; with
            // one, it becomes the issuing agency and the parent comes from the profile.
            if (agencyLinesFound.Count >= 2)
            {
                info.ParentAgency = agencyLinesFound[0];
                info.IssuingAgency = agencyLinesFound[1];
            }
            else if (agencyLinesFound.Count == 1)
            {
                info.ParentAgency = profile.ParentAgency;
                info.IssuingAgency = agencyLinesFound[0];
            }
            else
            {
                info.ParentAgency = profile.ParentAgency;
                info.IssuingAgency = profile.IssuingAgency;
            }

            if (string.IsNullOrEmpty(info.TopRightLine1)) info.TopRightLine1 = spec.TopRightLine1;
            if (string.IsNullOrEmpty(info.TopRightLine2) && !string.IsNullOrEmpty(spec.TopRightLine2)) info.TopRightLine2 = spec.TopRightLine2;

            if (string.IsNullOrEmpty(info.NumberLine))
                info.NumberLine = BuildDefaultNumberLine(spec, profile, genre);

            if (string.IsNullOrEmpty(info.DateLine))
                info.DateLine = BuildCurrentDateLine(profile.PlaceName);

            return info;
        }

        private static string BuildDefaultNumberLine(StandardSpec spec, AgencyProfile profile, DetectedGenreInfo genre)
        {
            // Blank short codes fall back to "CQBH"; other codes are trimmed and upper-cased.
            string code = string.IsNullOrWhiteSpace(profile.AgencyShortCode) ? "CQBH" : profile.AgencyShortCode.Trim().ToUpperInvariant();
            string docType = genre != null && !string.IsNullOrEmpty(genre.ExpectedAbbreviation) ? genre.ExpectedAbbreviation : "";
            // With dash style and no genre this gives "Số ...-CV/CODE"; without dash style,
            // abbreviation "QĐ" and code "UBND" give "Số: .../QĐ-UBND", and no abbreviation gives
            // "Số: .../UBND-...".
            if (spec != null && spec.UsesDashInNumber)
            {
                string dt = string.IsNullOrEmpty(docType) ? "CV" : docType;
                return "Số ...-" + dt + "/" + code;
            }
            if (!string.IsNullOrEmpty(docType))
                return "Số: .../" + docType + "-" + code;
            return "Số: .../" + code + "-...";
        }
    }
}
