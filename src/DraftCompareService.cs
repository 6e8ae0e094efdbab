/*
 * Compares an old and a new list of paragraphs and turns the differences into numbered rows marked
 * as modified, removed or added, each tagged with the latest heading-like paragraph as its section
 * context. Both lists are cleaned first. Matching pairs are then found either from a full
 * longest-common-subsequence table or, for large inputs, by a bounded greedy scan. The unmatched
 * stretches between consecutive matches become the rows. Paragraph text comes from Word through
 * late-bound calls, either from the active document or from a file opened read-only.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

#pragma warning disable 1591
namespace WordPRIRENIA0AddIn
{
    public static partial class DraftCompareService
    {
        private const int wdPaperA4 = 7;
        private const int wdOrientLandscape = 1;
        private const int wdAlignParagraphLeft = 0;
        private const int wdAlignParagraphCenter = 1;
        private const int wdLineStyleSingle = 1;
        private const int wdPreferredWidthPercent = 2;

        /// <summary>
        /// Matched paragraphs produce no row. Within each gap between matches, the first
        /// min(oldCount, newCount) paragraphs are paired by position as edits, extra old ones
        /// become removals and extra new ones become additions. For example, a gap of 3 old and 1
        /// new paragraphs yields one "Sửa đổi" row followed by two "Lược bỏ" rows.
        /// </summary>
        public static List<DraftDiffRow> CompareParagraphs(IList<string> oldParas, IList<string> newParas)
        {
            var oldList = NormalizeList(oldParas);
            var newList = NormalizeList(newParas);
            var rows = new List<DraftDiffRow>();

            if (oldList.Count == 0 && newList.Count == 0) return rows;

            // The LCS table holds (n+1)(m+1) ints, so the product is capped to bound memory. For
            // example, 1000×900 uses the LCS path and 1000×901 uses the greedy path. The long cast
            // keeps the product from overflowing int.
            var anchors = ((long)oldList.Count * newList.Count <= 900000L)
                ? ComputeLcsAnchors(oldList, newList)
                : GreedyAnchors(oldList, newList);

            // This sentinel past both ends makes the loop also process the trailing gap after the
            // last real match.
            anchors.Add(new KeyValuePair<int, int>(oldList.Count, newList.Count));

            // Context starts at a default label and carries over from one gap to the next.
            string ctx = "Phần mở đầu";
            int oldStart = 0;
            int newStart = 0;
            int autoIndex = 1;

            foreach (var anchor in anchors)
            {
                int oldEnd = anchor.Key;
                int newEnd = anchor.Value;

                int oldCount = oldEnd - oldStart;
                int newCount = newEnd - newStart;
                int common = Math.Min(oldCount, newCount);

                for (int i = 0; i < common; i++)
                {
                    string oldText = oldList[oldStart + i];
                    string newText = newList[newStart + i];
                    ctx = UpdateContext(ctx, newText);
                    rows.Add(new DraftDiffRow
                    {
                        Index = autoIndex++,
                        SectionContext = ctx,
                        ChangeType = "Sửa đổi",
                        OldText = oldText,
                        NewText = newText,
                        Note = "Chỉnh sửa nội dung"
                    });
                }

                for (int i = common; i < oldCount; i++)
                {
                    string oldText = oldList[oldStart + i];
                    ctx = UpdateContext(ctx, oldText);
                    rows.Add(new DraftDiffRow
                    {
                        Index = autoIndex++,
                        SectionContext = ctx,
                        ChangeType = "Lược bỏ",
                        OldText = oldText,
                        NewText = "(Đã lược bỏ)",
                        Note = "Lược bỏ nội dung dự thảo cũ"
                    });
                }

                for (int i = common; i < newCount; i++)
                {
                    string newText = newList[newStart + i];
                    ctx = UpdateContext(ctx, newText);
                    rows.Add(new DraftDiffRow
                    {
                        Index = autoIndex++,
                        SectionContext = ctx,
                        ChangeType = "Bổ sung",
                        OldText = "(Không có)",
                        NewText = newText,
                        Note = "Bổ sung nội dung mới"
                    });
                }

                // The matched paragraph at the anchor emits no row, but it may be a heading, so it
                // still updates the context. The bounds check skips the sentinel.
                if (oldEnd < oldList.Count && newEnd < newList.Count)
                {
                    ctx = UpdateContext(ctx, newList[newEnd]);
                }

                // Both starts step past the matched pair so it is not reported again.
                oldStart = oldEnd + 1;
                newStart = newEnd + 1;
            }

            return rows;
        }

        /// <summary>
        /// dp[i,j] is the LCS length of the suffixes a[i..] and b[j..], filled from the end.
        /// Comparisons use copies with whitespace runs collapsed and trimmed. The forward walk
        /// takes equal pairs as anchors. Otherwise it advances whichever side keeps the longer
        /// remaining LCS, preferring a on ties. Anchor indices therefore increase strictly in both
        /// lists.
        /// </summary>
        private static List<KeyValuePair<int, int>> ComputeLcsAnchors(IList<string> a, IList<string> b)
        {
            int n = a.Count;
            int m = b.Count;
            int[,] dp = new int[n + 1, m + 1];

            string[] na = new string[n];
            for (int i = 0; i < n; i++) na[i] = Regex.Replace(a[i], @"\s+", " ").Trim();
            string[] nb = new string[m];
            for (int j = 0; j < m; j++) nb[j] = Regex.Replace(b[j], @"\s+", " ").Trim();

            for (int i = n - 1; i >= 0; i--)
            {
                for (int j = m - 1; j >= 0; j--)
                {
                    if (string.Equals(na[i], nb[j], StringComparison.Ordinal))
                        dp[i, j] = dp[i + 1, j + 1] + 1;
                    else
                        dp[i, j] = Math.Max(dp[i + 1, j], dp[i, j + 1]);
                }
            }

            var anchors = new List<KeyValuePair<int, int>>();
            int pi = 0, pj = 0;
            while (pi < n && pj < m)
            {
                if (string.Equals(na[pi], nb[pj], StringComparison.Ordinal))
                {
                    anchors.Add(new KeyValuePair<int, int>(pi, pj));
                    pi++; pj++;
                }
                else if (dp[pi + 1, pj] >= dp[pi, pj + 1]) pi++;
                else pj++;
            }
            return anchors;
        }

        /// <summary>
        /// For each old paragraph, only the next 60 new paragraphs after the last match are
        /// searched; for example, startJ = 10 scans 10..69. The first exact match becomes an anchor
        /// and moves the window. Unmatched old paragraphs leave the window where it is. Unlike the
        /// LCS path, whitespace is not collapsed here.
        /// </summary>
        private static List<KeyValuePair<int, int>> GreedyAnchors(IList<string> a, IList<string> b)
        {
            var anchors = new List<KeyValuePair<int, int>>();
            int startJ = 0;
            for (int i = 0; i < a.Count; i++)
            {
                int maxJ = Math.Min(b.Count, startJ + 60);
                for (int j = startJ; j < maxJ; j++)
                {
                    if (string.Equals(a[i], b[j], StringComparison.Ordinal))
                    {
                        anchors.Add(new KeyValuePair<int, int>(i, j));
                        startJ = j + 1;
                        break;
                    }
                }
            }
            return anchors;
        }

        /// <summary>
        /// A null list gives an empty result. Blank items are dropped, and non-breaking spaces
        /// become ordinary spaces before trimming. All anchor indices refer to this filtered list,
        /// not to the caller's original positions.
        /// </summary>
        private static List<string> NormalizeList(IList<string> raw)
        {
            var list = new List<string>();
            if (raw == null) return list;
            foreach (var item in raw)
            {
                if (!string.IsNullOrWhiteSpace(item))
                {
                    string cleaned = item.Replace('\u00A0', ' ').Trim();
                    if (cleaned.Length > 0) list.Add(cleaned);
                }
            }
            return list;
        }

        /// <summary>
        /// A paragraph matching the heading pattern becomes the new context. If it is longer than
        /// 70 characters it is cut to 67 plus "...", so an 80-character heading becomes 70
        /// characters. Any other paragraph keeps the current context.
        /// </summary>
        private static string UpdateContext(string currentCtx, string para)
        {
            if (string.IsNullOrWhiteSpace(para)) return currentCtx;
            string t = para.Trim();
            if (HeadingCtxRegex.IsMatch(t))
            {
                if (t.Length <= 70) return t;
                return t.Substring(0, 67) + "...";
            }
            return currentCtx;
        }

        /// <summary>
        /// Returns an empty list when there is no application, no open document, or any exception.
        /// </summary>
        public static List<string> ExtractParagraphsFromActiveDocument(object wordAppObj)
        {
            if (wordAppObj == null) return new List<string>();
            try
            {
                dynamic app = wordAppObj;
                int count = (int)app.Documents.Count;
                if (count == 0) return new List<string>();
                return ExtractParagraphsFromDoc(app.ActiveDocument);
            }
            catch { return new List<string>(); }
        }

        /// <summary>
        /// A missing or blank path returns an empty list. Unlike the active-document path,
        /// exceptions from opening or extracting reach the caller, while the finally block still
        /// closes the document without saving and ignores errors from closing.
        /// </summary>
        public static List<string> ExtractParagraphsFromFile(object wordAppObj, string filePath)
        {
            if (wordAppObj == null || string.IsNullOrWhiteSpace(filePath) || !File.Exists(filePath)) return new List<string>();
            dynamic app = wordAppObj;
            dynamic doc = null;
            try
            {
                // The file is opened hidden and read-only, with no conversion prompt and no entry
                // in the recent-files list.
                doc = app.Documents.Open(FileName: Path.GetFullPath(filePath), ConfirmConversions: false, ReadOnly: true, AddToRecentFiles: false, Visible: false);
                return ExtractParagraphsFromDoc(doc);
            }
            finally
            {
                if (doc != null) { try { doc.Close(SaveChanges: 0); } catch { } }
            }
        }
    }
}
#pragma warning restore 1591
