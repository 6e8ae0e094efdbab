/*
 * Reshapes a Word document through late-bound COM calls in three passes. The first pass scans up
 * to ten non-empty paragraphs outside tables at the top of the document and records their indices,
 * stopping at the first line that matches the heading pattern. The second pass walks paragraphs
 * from last to first. It splits or joins soft-line-break segments, normalizes bullet prefixes and
 * rewrites each changed paragraph. The third pass joins neighbouring paragraphs that
 * ShouldMergeBrokenPdfLines accepts. Walking backward means inserted or removed paragraphs only
 * shift indices that have already been visited.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace WordPRIRENIA0AddIn
{
    public static partial class SmartRestructureEngine
    {
        private static void AutoSplitAndMergeInWord(dynamic doc, out int splitCount, out int mergedCount)
        {
            splitCount = 0;
            mergedCount = 0;
            if (doc == null) return;

            // Indices are taken before any edits. They stay valid in the second pass because that
            // pass reaches lower indices only after rewriting higher ones.
            HashSet<int> softBreakPromoteIndices = new HashSet<int>();
            try
            {
                int dcCnt = (int)doc.Paragraphs.Count;
                // Only paragraphs that are neither in a table nor blank count toward the limit of
                // ten.
                for (int ki = 1, examined = 0; ki <= dcCnt && examined < 10; ki++)
                {
                    dynamic k = doc.Paragraphs[ki];
                    bool kInTable = false;
                    try { kInTable = (bool)k.Range.Information[wdWithInTable]; } catch { }
                    if (kInTable) continue;
                    string kt = ((string)k.Range.Text) ?? "";
                    string kTrim = kt.Trim(new[] { '\r', '\n', '\x07', ' ', '\t' });
                    if (string.IsNullOrEmpty(kTrim)) continue;
                    examined++;
                    // The lookahead keeps a lone "C.", "D.", "L." or "M." prefix from being read
                    // as a Roman numeral. The matching paragraph itself is not recorded.
                    if (Regex.IsMatch(kTrim, @"^(Căn cứ|Điều\s+1[\.:]|(?![CDLM]\.)[IVXLCDM]+\.\s+|1\.\s+)", RegexOptions.IgnoreCase)) break;
                    softBreakPromoteIndices.Add(ki);
                }
            }
            catch { }

            int n = (int)doc.Paragraphs.Count;
            for (int i = n; i >= 1; i--)
            {
                try
                {
                    dynamic r = doc.Paragraphs[i];
                    dynamic rng = r.Range;
                    bool inTable = false;
                    try { inTable = (bool)rng.Information[wdWithInTable]; } catch { }
                    if (inTable) continue;
                    // Paragraphs holding inline shapes or fields are skipped because replacing
                    // their Text would discard those objects.
                    if ((int)rng.InlineShapes.Count > 0 || (int)rng.Fields.Count > 0) continue;
                    string raw = ((string)rng.Text) ?? "";
                    string text = raw.TrimEnd('\r', '\n', '\x07');
                    if (string.IsNullOrWhiteSpace(text)) continue;
                    int start = (int)rng.Start;
                    int end = (int)rng.End;
                    // The rewrite below computes document positions from string offsets, so the
                    // paragraph must have exactly one character per range position.
                    if (end - start != raw.Length) continue;
                    int split = 0, merged = 0;
                    List<string> parts = new List<string>();
                    if (text.IndexOf('\v') >= 0)
                    {
                        string[] lines = text.Split(new[] { '\v' });
                        // Example: segments "a", "b", "c", where the split test passes for a/b and
                        // fails for b/c. The result is parts ["a", "b c"] with split 1 and merged
                        // 1.
                        string acc = (lines[0] ?? "").Trim();
                        for (int li = 1; li < lines.Length; li++)
                        {
                            string ln = (lines[li] ?? "").Trim();
                            if (string.IsNullOrEmpty(ln)) continue;
                            if (string.IsNullOrEmpty(acc)) { acc = ln; continue; }
                            if (ShouldSplitSoftBreak(acc, ln))
                            {
                                parts.Add(acc);
                                acc = ln;
                                split++;
                            }
                            else
                            {
                                acc = acc + " " + ln;
                                merged++;
                            }
                        }
                        if (!string.IsNullOrEmpty(acc)) parts.Add(acc);
                    }
                    else
                    {
                        parts.Add(text.Trim());
                    }
                    // Space-separated bullets may only be split in paragraphs recorded by the
                    // first pass.
                    bool allowSpaceBulletSplit = softBreakPromoteIndices.Contains(i);
                    List<string> withBullets = new List<string>();
                    foreach (string p in parts)
                    {
                        // Normalizing both before and after expansion covers pieces that start
                        // with their own odd bullet once split apart.
                        string renormalized = NonStandardBulletPrefixRegex.Replace(p.Trim(), "- ");
                        List<string> expanded = SplitJammedSingleParagraph(renormalized, allowSpaceBulletSplit);
                        if (expanded.Count > 1)
                            split += expanded.Count - 1;
                        foreach (string e in expanded)
                        {
                            withBullets.Add(NonStandardBulletPrefixRegex.Replace(e.Trim(), "- "));
                        }
                    }
                    // Text joined with "\r" becomes separate Word paragraphs. The range stops
                    // before the paragraph mark, so the original mark and its formatting remain on
                    // the last piece.
                    if (withBullets.Count > 1 || merged > 0)
                    {
                        string replacement = string.Join("\r", withBullets.ToArray());
                        doc.Range(start, start + text.Length).Text = replacement;
                        splitCount += split;
                        mergedCount += merged;
                    }
                    else if (withBullets.Count == 1 && NonStandardBulletPrefixRegex.IsMatch(text.TrimStart()))
                    {
                        Match bm = Regex.Match(text, @"^\s*(?:[•\*]|[–—])\s+");
                        if (bm.Success)
                            doc.Range(start, start + bm.Length).Text = "- ";
                    }
                }
                catch { }
            }

            // Counts are taken again because the second pass changed the number of paragraphs.
            n = (int)doc.Paragraphs.Count;
            // Starting at n - 1 guarantees that paragraph i + 1 exists.
            for (int i = n - 1; i >= 1; i--)
            {
                try
                {
                    dynamic cur = doc.Paragraphs[i];
                    dynamic next = doc.Paragraphs[i + 1];
                    dynamic curRng = cur.Range;
                    dynamic nextRng = next.Range;
                    bool curInTable = false;
                    bool nextInTable = false;
                    try { curInTable = (bool)curRng.Information[wdWithInTable]; } catch { }
                    try { nextInTable = (bool)nextRng.Information[wdWithInTable]; } catch { }
                    if (curInTable || nextInTable) continue;
                    if ((int)curRng.InlineShapes.Count > 0 || (int)nextRng.InlineShapes.Count > 0) continue;
                    string curText = ((string)curRng.Text) ?? "";
                    string nextText = ((string)nextRng.Text) ?? "";
                    string curTrim = curText.TrimEnd('\r', '\n', '\x07');
                    string nextTrim = nextText.TrimEnd('\r', '\n', '\x07');
                    if (!ShouldMergeBrokenPdfLines(curTrim, nextTrim)) continue;
                    int sepStart = (int)curRng.End;
                    int curStart = (int)curRng.Start;
                    if (sepStart <= curStart) continue;
                    // The last character of the current range is its paragraph mark. Turning it
                    // into a space pulls the next paragraph into this one, and the backward walk
                    // lets a chain of broken lines collapse into one paragraph.
                    doc.Range(sepStart - 1, sepStart).Text = " ";
                    mergedCount++;
                }
                catch { }
            }
        }
    }
}
