/*
 * Checks that the headings in a document body are numbered in order: chapters with Roman numerals,
 * articles, clauses numbered "n." and lettered points. ValidateSequence scans the paragraphs once
 * and keeps an expected next number for each level. It adds a TextFinding for each heading whose
 * number differs from that expectation. After a mismatch, the counter moves to the number actually
 * found, so one gap yields one finding and later headings are not all flagged. RomanToInt and
 * IntToRoman convert chapter numerals for the comparison and for the suggested text.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace WordPRIRENIA0AddIn
{
    public static class StructureValidator
    {
        // Regex Patterns
        private static readonly Regex ChapterRegex = new Regex(@"^CHƯƠNG\s+([IVXLCDM]+)\b", RegexOptions.Compiled);
        /// <summary>
        /// The optional '.' or ':' after the number is part of the match value, so it appears in
        /// the OriginalText of an article finding.
        /// </summary>
        private static readonly Regex ArticleRegex = new Regex(@"^Điều\s+(\d+)\b[\.:]?", RegexOptions.Compiled);
        /// <summary>
        /// A clause needs a dot, then whitespace, then text, so "1.2" or a bare "1." line does not
        /// count as a clause.
        /// </summary>
        private static readonly Regex ClauseRegex = new Regex(@"^(\d+)\.\s+\S", RegexOptions.Compiled);
        /// <summary>
        /// Accepts any lower-case Latin letter or đ. Letters missing from VietnamesePointOrder are
        /// reported later rather than rejected here.
        /// </summary>
        private static readonly Regex PointRegex = new Regex(@"^([a-zđ])\)\s+\S", RegexOptions.Compiled);

        // Vietnamese Alphabet Point Sequence (Phụ lục I NĐ 30)
        private static readonly string[] VietnamesePointOrder = { "a", "b", "c", "d", "đ", "e", "g", "h", "i", "k", "l", "m", "n", "o", "p", "q", "r", "s", "t", "u", "v", "x", "y" };

        /// <summary>
        /// Evaluates sequential logical order inside a document body list.
        /// </summary>
        public static List<TextFinding> ValidateSequence(IList<KeyValuePair<int, string>> bodyParagraphs)
        {
            var findings = new List<TextFinding>();
            // Null or empty input returns an empty list.
            if (bodyParagraphs == null || bodyParagraphs.Count == 0) return findings;

            // Each expected counter holds the number the next heading of that level should carry.
            // Points are tracked as a zero-based position in VietnamesePointOrder, so 0 means
            // "a)".
            int expectedChapter = 1;
            int expectedArticle = 1;
            int expectedClause = 1;
            int expectedPointNeixt = 0;

            // hasArticles stays false until the first article heading, so clauses and points
            // before it are skipped by the check further down.
            bool hasArticles = false;
            bool inClause = false;

            foreach (var kv in bodyParagraphs)
            {
                // The key is passed through unchanged as ParagraphIndex, so findings use whatever
                // paragraph numbering the caller supplied.
                int idx = kv.Key;
                // Trimming lets indented headings still match the patterns, which are anchored at
                // the start.
                string text = (kv.Value ?? "").Trim();
                if (string.IsNullOrEmpty(text)) continue;

                // 1. Chapter Sequence
                var chapterMatch = ChapterRegex.Match(text);
                // Chapter is tested before article, clause and point, and each matched level ends
                // with continue. A paragraph therefore counts as at most one heading.
                if (chapterMatch.Success)
                {
                    var romanStr = chapterMatch.Groups[1].Value;
                    int val = RomanToInt(romanStr);
                    if (val > 0 && val != expectedChapter)
                    {
                        findings.Add(new TextFinding
                        {
                            Category = IssueCategory.HeaderAndStructure,
                            Severity = IssueSeverity.Warning,
                            ParagraphIndex = idx,
                            OriginalText = chapterMatch.Value,
                            SuggestedText = "CHƯƠNG " + IntToRoman(expectedChapter),
                            RuleCode = "STRUCT_CHAPTER_SEQ",
                            Description = $"Đoạn {idx}: Thứ tự Chương bị nhảy/trùng (hiện tại {chapterMatch.Value}, dự kiến {"CHƯƠNG " + IntToRoman(expectedChapter)}).",
                            CanAutoFix = false
                        });
                    }
                    // Setting the counter to val + 1, not expected + 1, compares the next chapter
                    // with the one just seen. In the example above, CHƯƠNG V is then accepted
                    // without a second finding.
                    if (val > 0) expectedChapter = val + 1;
                    // A new chapter restarts the clause and point counters but not
                    // expectedArticle, so article numbers are expected to run on across chapters.
                    expectedClause = 1;
                    expectedPointNeixt = 0;
                    inClause = false;
                    continue;
                }

                // 2. Article Sequence
                var articleMatch = ArticleRegex.Match(text);
                if (articleMatch.Success)
                {
                    // TryParse fails for numbers too large for int. Such a paragraph is skipped
                    // with no finding and no change of state.
                    if (int.TryParse(articleMatch.Groups[1].Value, out int articleNum))
                    {
                        // An article mismatch is reported as an Error, while mismatches at the
                        // other levels are Warnings.
                        if (articleNum != expectedArticle)
                        {
                            findings.Add(new TextFinding
                            {
                                Category = IssueCategory.HeaderAndStructure,
                                Severity = IssueSeverity.Error,
                                ParagraphIndex = idx,
                                OriginalText = articleMatch.Value,
                                SuggestedText = $"Điều {expectedArticle}",
                                RuleCode = "STRUCT_ARTICLE_SEQ",
                                Description = $"Đoạn {idx}: Số thứ tự Điều bị nhảy hoặc trùng (đang là Điều {articleNum}, dự kiến Điều {expectedArticle}).",
                                CanAutoFix = false
                            });
                        }
                        // Articles resynchronise the same way as chapters: "Điều 1", "Điều 3",
                        // "Điều 4" gives a single finding, at "Điều 3".
                        expectedArticle = articleNum + 1;
                        expectedClause = 1;
                        expectedPointNeixt = 0;
                        hasArticles = true;
                        inClause = false;
                    }
                    continue;
                }

                // Once set, hasArticles stays true for the rest of the scan, including later
                // chapters.
                if (!hasArticles) continue;

                // 3. Clause Sequence
                var clauseMatch = ClauseRegex.Match(text);
                if (clauseMatch.Success)
                {
                    if (int.TryParse(clauseMatch.Groups[1].Value, out int clauseNum))
                    {
                        // For clauses, OriginalText and SuggestedText hold only the number and
                        // dot, not the whole matched text.
                        if (clauseNum != expectedClause)
                        {
                            findings.Add(new TextFinding
                            {
                                Category = IssueCategory.HeaderAndStructure,
                                Severity = IssueSeverity.Warning,
                                ParagraphIndex = idx,
                                OriginalText = clauseNum + ".",
                                SuggestedText = expectedClause + ".",
                                RuleCode = "STRUCT_CLAUSE_SEQ",
                                Description = $"Đoạn {idx}: Thứ tự Khoản trong Điều bị nhảy/trùng (đang là {clauseNum}., dự kiến {expectedClause}.).",
                                CanAutoFix = false
                            });
                        }
                        // A new clause restarts point lettering at "a)".
                        expectedClause = clauseNum + 1;
                        expectedPointNeixt = 0;
                        inClause = true;
                    }
                    continue;
                }

                // 4. Point Sequence
                var pointMatch = PointRegex.Match(text);
                if (pointMatch.Success)
                {
                    if (!hasArticles && !inClause) continue; // Ignore random bullet points in headers/footers

                    string ch = pointMatch.Groups[1].Value;
                    // Looks up the letter's position in VietnamesePointOrder, where đ follows d
                    // and f, j, w and z are absent.
                    int expectedIndex = Array.IndexOf(VietnamesePointOrder, ch);
                    // A letter outside the table gets STRUCT_POINT_CHAR with no suggestion and
                    // leaves expectedPointNeixt unchanged.
                    if (expectedIndex < 0)
                    {
                        findings.Add(new TextFinding
                        {
                            Category = IssueCategory.HeaderAndStructure,
                            Severity = IssueSeverity.Warning,
                            ParagraphIndex = idx,
                            OriginalText = ch + ")",
                            RuleCode = "STRUCT_POINT_CHAR",
                            Description = $"Đoạn {idx}: Ký hiệu điểm \"{ch})\" không thuộc bảng chữ cái đánh số điểm tiếng Việt (Phụ lục I NĐ 30).",
                            CanAutoFix = false
                        });
                    }
                    else if (expectedIndex != expectedPointNeixt)
                    {
                        // After "y)", the last entry at index 22, the expected index is 23, which
                        // is past the end of the table, so the suggestion falls back to "?".
                        string nextChar = expectedPointNeixt < VietnamesePointOrder.Length ? VietnamesePointOrder[expectedPointNeixt] : "?";
                        findings.Add(new TextFinding
                        {
                            Category = IssueCategory.HeaderAndStructure,
                            Severity = IssueSeverity.Warning,
                            ParagraphIndex = idx,
                            OriginalText = ch + ")",
                            SuggestedText = nextChar + ")",
                            RuleCode = "STRUCT_POINT_SEQ",
                            Description = $"Đoạn {idx}: Thứ tự Điểm bị nhảy/trùng (đang là {ch}), dự kiến {nextChar})).",
                            CanAutoFix = false
                        });
                        // Example: for "a)", "b)", "d)", the expected index at "d)" is 2 but "d"
                        // is at 3, so the finding suggests "c)". The counter then moves to 4, so a
                        // following "đ)" passes.
                        expectedPointNeixt = expectedIndex + 1;
                    }
                    else
                    {
                        expectedPointNeixt = expectedIndex + 1;
                    }
                }
            }

            // StartOffset and Length are not set in any of these findings, so they stay 0.
            return findings;
        }

        /// <summary>
        /// Converts strict Roman numerals (I, V, X, L, C, D, M) to integer.
        /// </summary>
        public static int RomanToInt(string roman)
        {
            // Returns 0 for empty input and for any character other than I, V, X, L, C, D or M (in
            // either case), so 0 means "not a numeral".
            if (string.IsNullOrEmpty(roman)) return 0;
            int res = 0;
            int prev = 0;
            for (int i = roman.Length - 1; i >= 0; i--)
            {
                int cur = 0;
                switch (char.ToUpperInvariant(roman[i]))
                {
                    case 'I': cur = 1; break;
                    case 'V': cur = 5; break;
                    case 'X': cur = 10; break;
                    case 'L': cur = 50; break;
                    case 'C': cur = 100; break;
                    case 'D': cur = 500; break;
                    case 'M': cur = 1000; break;
                    default: return 0;
                }
                // Non-standard forms are not rejected: "IIII" yields 4 and "IC" yields 99.
                if (cur < prev)
                    res -= cur;
                else
                    res += cur;
                prev = cur;
            }
            return res;
        }

        /// <summary>
        /// Converts standard integer to Roman numerals representation.
        /// </summary>
        public static string IntToRoman(int num)
        {
            // Zero or a negative number gives an empty string.
            if (num <= 0) return "";
            // Greedy conversion from 100 downward. With no D or M symbols, 400 becomes "CCCC".
            // Example 49: XL then IX gives "XLIX".
            int[] vals = { 100, 90, 50, 40, 10, 9, 5, 4, 1 };
            string[] syms = { "C", "XC", "L", "XL", "X", "IX", "V", "IV", "I" };
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            for (int i = 0; i < vals.Length; i++)
            {
                while (num >= vals[i])
                {
                    num -= vals[i];
                    sb.Append(syms[i]);
                }
            }
            return sb.ToString();
        }
    }
}
