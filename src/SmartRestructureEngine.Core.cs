/*
 * Makes sure a Word document opens with a formatted header table. An existing table is kept and
 * restyled if it starts near the top, has two columns and contains one of the listed heading
 * phrases. Otherwise the untabled paragraphs at the top are parsed into header parts, deleted and
 * replaced by an inserted table. If nothing is recognized, a default header may be inserted
 * instead. The result reports whether a header table ended up in place.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace WordPRIRENIA0AddIn
{
    public static partial class SmartRestructureEngine
    {
        private static bool NormalizeOrRebuildHeader(dynamic doc, StandardSpec spec, AgencyProfile profile, DetectedGenreInfo genre)
        {
            dynamic styledExisting = null;
            // Any COM failure while checking the first table is swallowed, which leaves
            // styledExisting null so the rebuild path below runs instead.
            try
            {
                if ((int)doc.Tables.Count >= 1)
                {
                    dynamic firstTable = doc.Tables[1];
                    string firstPayloadText = (string)firstTable.Range.Text ?? "";

                    // The table must start within the first 15 characters and have exactly two
                    // columns to count as an existing header.
                    if ((int)firstTable.Range.Start < 15 && (int)firstTable.Columns.Count == 2)
                    {
                        if (firstPayloadText.IndexOf("CỘNG HÒA XÃ HỘI", StringComparison.OrdinalIgnoreCase) >= 0 ||
                            firstPayloadText.IndexOf("CỘNG HOÀ XÃ HỘI", StringComparison.OrdinalIgnoreCase) >= 0 ||
                            firstPayloadText.IndexOf("ĐẢNG CỘNG SẢN", StringComparison.OrdinalIgnoreCase) >= 0 ||
                            firstPayloadText.IndexOf("ĐOÀN TNCS", StringComparison.OrdinalIgnoreCase) >= 0)
                        {
                            StyleExistingHeaderTable(firstTable, spec);
                            styledExisting = firstTable;
                        }
                    }
                }
            }
            catch { }

            if (styledExisting == null)
            {
                List<KeyValuePair<int, string>> candidateLines = new List<KeyValuePair<int, string>>();
                int docParaCount = (int)doc.Paragraphs.Count;
                // At most the first 14 paragraphs are scanned, fewer in short documents, and the
                // scan stops at the first paragraph inside a table.
                int scanLimit = Math.Min(docParaCount, 14);
                string originTableText = "";

                for (int i = 1; i <= scanLimit; i++)
                {
                    dynamic p = doc.Paragraphs[i];
                    bool inTable = false;
                    try { inTable = (bool)p.Range.Information[wdWithInTable]; } catch { }
                    if (inTable) break;
                    // Strips the paragraph mark, line feed and the cell-end character \x07 from
                    // each line.
                    string rawLine = ((string)p.Range.Text ?? "").Trim('\r', '\n', '\x07');

                    // Records the first non-blank line, which later decides whether a missing
                    // header may be auto-inserted.
                    if (String.IsNullOrEmpty(originTableText) && !String.IsNullOrWhiteSpace(rawLine))
                    {
                        originTableText = rawLine.Trim();
                    }

                    candidateLines.Add(new KeyValuePair<int, string>(i, rawLine));
                }

                ExtractedHeaderInfo extractedLegacy = AnalyzeMessyHeaderLines(candidateLines, spec, profile, genre);

                if (extractedLegacy.ConsumedParagraphIndices.Count > 0)
                {
                    // Deleting from the highest index down keeps the remaining indices valid; for
                    // example, deleting 3 and then 1 leaves paragraph 1 where it was.
                    extractedLegacy.ConsumedParagraphIndices.Sort((a, b) => b.CompareTo(a));
                    foreach (int consumedIdx in extractedLegacy.ConsumedParagraphIndices)
                    {
                        try { doc.Paragraphs[consumedIdx].Range.Delete(); } catch { }
                    }
                    styledExisting = InsertFormattedHeaderTable(doc, spec, extractedLegacy);
                }
                else if (!String.IsNullOrEmpty(originTableText) && ShouldAutoInsertMissingHeader(doc, originTableText))
                {
                    // The header fields come from the profile and spec, and the date line from
                    // BuildCurrentDateLine using the profile's place name.
                    ExtractedHeaderInfo defaultHeader = new ExtractedHeaderInfo
                    {
                        ParentAgency = profile.ParentAgency,
                        IssuingAgency = profile.IssuingAgency,
                        TopRightLine1 = spec.TopRightLine1,
                        TopRightLine2 = spec.TopRightLine2,
                        NumberLine = BuildDefaultNumberLine(spec, profile, genre),
                        DateLine = BuildCurrentDateLine(profile.PlaceName)
                    };
                    styledExisting = InsertFormattedHeaderTable(doc, spec, defaultHeader);
                }
            }

            // This runs only when a header table was styled or inserted and the genre is flagged
            // IsCongVan.
            if (styledExisting != null && (genre != null) && (genre.IsCongVan))
                NormalizeCongVanSummaryUnderNumber(doc, styledExisting);

            return styledExisting != null;
        }
    }
}
