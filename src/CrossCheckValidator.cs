/*
 * Finds three kinds of inconsistency in a Word document: money amounts whose words in parentheses
 * don't spell the figure, references to articles or appendices that no heading in the text
 * defines, and total rows in tables that don't add up. InspectWordDocument reads paragraphs and
 * tables over late-bound COM into plain strings and string grids. It passes them to
 * AnalyzeTextAndRefs and AnalyzeTableMatrix, which touch no COM and return CrossCheckIssue lists.
 * SelectIssueInWord and FixMoneyWordsIssue locate an issue again by its 1-based table, row, column
 * or paragraph number. Those are positions, so they only hold while the document is unchanged
 * since the scan.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace WordPRIRENIA0AddIn
{
    /// <summary>
    /// BỘ KIỂM TRA CHÉO DỮ LIỆU TỰ ĐỘNG (cross-check engine)
    /// - Bảng matrix: đối chiếu dòng tổng với tổng các dòng phía trên theo từng cột
    /// - Tiền ↔ Chữ đọc trong ngoặc
    /// - Viện dẫn nội bộ ↔ tiêu đề thực tế
    /// Duyệt tài liệu Word qua COM.
    /// </summary>
    public static class CrossCheckValidator
    {
        #region Regex

        /// <summary>
        /// The num group takes grouped thousands with dot or comma ("1.250.000") or plain digits
        /// with up to two decimals after a comma ("1500,5"). An optional currency word and an
        /// optional "Bằng chữ:" prefix may follow. The words group is the lazy 4 to 160 characters
        /// inside the parentheses, with no nested parentheses or line breaks.
        /// </summary>
        private static readonly Regex MoneyWithWordsRegex = new Regex(
            "(?<num>\\d{1,3}(?:[\\.,]\\d{3})+|\\d+(?:,\\d{1,2})?)\\s*(?:đồng|vnđ|vnd|đ)?\\s*\\(\\s*(?:Bằng chữ\\s*:\\s*|Viết bằng chữ\\s*:\\s*)?(?<words>[^()\\r\\n]{4,160}?)\\s*\\)",
            RegexOptions.IgnoreCase | RegexOptions.Compiled);

        /// <summary>
        /// Spelled number and currency words. AnalyzeTextAndRefs needs at least two of them inside
        /// the parentheses before it treats the bracket as the amount written in words.
        /// </summary>
        private static readonly Regex NumberWordCueRegex = new Regex(
            "\\b(không|một|mốt|hai|ba|bốn|tư|năm|lăm|sáu|bảy|tám|chín|mười|mươi|trăm|nghìn|ngàn|triệu|tỷ|đồng|chẵn|linh|lẻ)\\b",
            RegexOptions.IgnoreCase | RegexOptions.Compiled);

        /// <summary>
        /// An article heading is a paragraph that starts with "Điều" and a number; group 1 holds
        /// the digits.
        /// </summary>
        private static readonly Regex DefArticleRegex = new Regex(
            "^Điều\\s+(\\d+)\\b",
            RegexOptions.IgnoreCase | RegexOptions.Compiled);

        /// <summary>
        /// An appendix heading may carry a Roman or Arabic number in group 1. A bare "PHỤ LỤC"
        /// leaves the group empty and is counted as an untitled appendix.
        /// </summary>
        private static readonly Regex DefAppendixRegex = new Regex(
            "^PHỤ\\s+LỤC(?:\\s+(?:SỐ\\s+)?([IVXLCDM]+|\\d+))?\\b",
            RegexOptions.IgnoreCase | RegexOptions.Compiled);

        /// <summary>
        /// Matches a citing word followed by an article or appendix target, for example "quy định
        /// tại Điều 5" or "kèm theo Phụ lục số II"; the target group keeps only the article or
        /// appendix part.
        /// </summary>
        private static readonly Regex RefInternalRegex = new Regex(
            "(?:theo|tại|quy định tại|nêu tại|xem|kèm theo)\\s+(?<target>(?:Điều\\s+\\d+|Phụ\\s+lục\\s+(?:số\\s+)?(?:[IVXLCDM]+|\\d+)))",
            RegexOptions.IgnoreCase | RegexOptions.Compiled);

        /// <summary>
        /// Tested on the text right after a reference: a phrase such as "của Quyết định này" marks
        /// the reference as pointing into the same document.
        /// </summary>
        private static readonly Regex SelfDocTailRegex = new Regex(
            "^\\s*(?:của\\s+)?(?:Quyết định|Nghị quyết|Kế hoạch|Phương án|Quy chế|Quy định|Thông báo|Báo cáo|Tờ trình|Công văn|Biên bản|Hợp đồng|Đề án|Dự án|văn bản)\\s+này\\b",
            RegexOptions.IgnoreCase | RegexOptions.Compiled);

        /// <summary>
        /// Tested on the same tail. If a law, decree or issuing body is named within 38 characters,
        /// with no ';' or '.', "và theo/tại" or another "Điều N" in between, the reference is taken
        /// as external. Example: in "theo Điều 5 Luật Đất đai" the tail " Luật Đất đai" matches.
        /// </summary>
        private static readonly Regex ExternalLawContextRegex = new Regex(
            "^(?:(?!\\b(?:và\\s+(?:theo|tại|quy\\s+định)|Điều\\s+\\d+)\\b)[^;\\.]){0,38}\\b(Luật|Bộ luật|Nghị định|Thông tư|Quyết định|Nghị quyết|Pháp lệnh|Công văn|Chỉ thị|Hiến pháp|Chính phủ|UBND|BXD|BTC|BTNMT|BNNPTNT)\\b",
            RegexOptions.IgnoreCase | RegexOptions.Compiled);

        /// <summary>
        /// Any label that opens a total row, including plain "Tổng"/"Cộng" subtotals; the longer
        /// alternatives come first so they win.
        /// </summary>
        private static readonly Regex TotalRowRegex = new Regex(
            "^(Tổng\\s*cộng|Tổng\\s*số|Tổng\\s*kinh\\s*phí|Tổng|Cộng)\\b",
            RegexOptions.IgnoreCase | RegexOptions.Compiled);

        /// <summary>
        /// The subset of labels treated as grand totals; these are compared but never added into
        /// the running subtotal sums.
        /// </summary>
        private static readonly Regex GrandTotalRegex = new Regex(
            "^(Tổng\\s*cộng|Tổng\\s*số|Tổng\\s*kinh\\s*phí)\\b",
            RegexOptions.IgnoreCase | RegexOptions.Compiled);

        /// <summary>
        /// Header texts whose columns hold identifiers, dates, units or notes. The whole header
        /// must match, and such columns are neither checked nor summed.
        /// </summary>
        private static readonly Regex SkipColHeaderRegex = new Regex(
            "^(STT|TT|Stt|Năm|Ngày|Tháng|Mã|Tờ|Thửa|Số\\s*hiệu|Số\\s*tờ|Số\\s*thửa|ĐVT|Đơn\\s*vị\\s*tính|Ghi\\s*chú)$",
            RegexOptions.IgnoreCase | RegexOptions.Compiled);

        /// <summary>
        /// A cell of the form "(1)", "(2)"; rows made only of these number the columns and carry no
        /// data.
        /// </summary>
        private static readonly Regex ColumnOrderMarkerRegex = new Regex(
            @"^\(\d+\)$",
            RegexOptions.Compiled);
        #endregion

        #region Position: Text & Refs

        /// <summary>Scan paragraphs for money/words mismatch + internal reference mismatch.</summary>
        public static List<CrossCheckIssue> AnalyzeTextAndRefs(System.Collections.Generic.IList<System.Collections.Generic.KeyValuePair<int, string>> paragraphs)
        {
            // The list is filled from two passes over the same paragraphs, so a reference can name
            // a heading that appears later.
            var results = new List<CrossCheckIssue>();
            if (paragraphs == null || paragraphs.Count == 0) return results;

            // Article numbers are kept with leading zeros removed, so "Điều 05" and "Điều 5" are
            // the same entry.
            var defArticleNumbers = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            var defAppendixTitles = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            // Set when an appendix heading has no number; used below to accept "Phụ lục I" in a
            // document with a single unnumbered appendix.
            bool hasUntitledAppendix = false;

            // Pass 1: definitions
            foreach (var kv in paragraphs)
            {
                string text = (kv.Value ?? "").Trim();
                if (text.Length == 0) continue;

                var m1 = DefArticleRegex.Match(text);
                if (m1.Success)
                {
                    // An all-zero number such as "00" becomes empty here and is stored as "0", the
                    // same rule the reference check applies.
                    string num = m1.Groups[1].Value.TrimStart('0');
                    defArticleNumbers.Add(num.Length > 0 ? num : "0");
                }

                var m2 = DefAppendixRegex.Match(text);
                // The length cap keeps body sentences that merely begin with "Phụ lục ..." from
                // counting as appendix headings.
                if (m2.Success && text.Length <= 80)
                {
                    string title = (m2.Groups[1].Value ?? "").Trim();
                    if (string.IsNullOrEmpty(title))
                        hasUntitledAppendix = true;
                    else
                        defAppendixTitles.Add(title.ToUpperInvariant());
                }
            }

            // Pass 2: validate money + refs
            foreach (var kv in paragraphs)
            {
                // The key is the caller's paragraph number (the Word paragraph index when called
                // from InspectWordDocument) and becomes the issue's ParagraphIndex.
                int idx = kv.Key;
                string text = (kv.Value ?? "").Trim();
                if (text.Length == 0) continue;

                var mMoneys = MoneyWithWordsRegex.Matches(text);
                foreach (Match mMoney in mMoneys)
                {
                    string numRaw = mMoney.Groups["num"].Value;
                    string wordsRaw = mMoney.Groups["words"].Value.Trim();

                    var numCues = NumberWordCueRegex.Matches(wordsRaw);
                    // Brackets with fewer than two number words, such as a short note or
                    // abbreviation, are not read as an amount in words.
                    if (numCues.Count < 2) continue;

                    decimal val;
                    string unit;
                    // The unit is appended so the figure is parsed as a money amount; a figure
                    // that can't be parsed is skipped, not reported.
                    if (!VietnameseNumberToWords.TryParseMoneyAmount(numRaw + " đồng", out val, out unit)) continue;

                    string correctWords = VietnameseNumberToWords.ConvertMoneyToWords(val, "đồng");

                    // Both sides are normalized so case, punctuation, "ngàn"/"nghìn", "lẻ"/"linh",
                    // "chẵn" and a trailing currency word do not count as differences.
                    string normReal = NormalizeVietnameseWordsForCompare(wordsRaw);
                    string normExp = NormalizeVietnameseWordsForCompare(correctWords);

                    if (!string.Equals(normReal, normExp, StringComparison.Ordinal))
                    {
                        // OriginalText is the words text exactly as found. FixMoneyWordsIssue
                        // searches the paragraph for it and replaces it with SuggestedText.
                        results.Add(new CrossCheckIssue
                        {
                            Category = "Số tiền ↔ Chữ đọc",
                            Severity = IssueSeverity.Error,
                            LocationLabel = "Đoạn " + idx,
                            ParagraphIndex = idx,
                            OriginalText = wordsRaw,
                            SuggestedText = correctWords,
                            Description = "Số tiền '" + numRaw + "' không khớp với phần chữ đọc trong ngoặc. Đúng phải là: '" + correctWords + "'.",
                            CanAutoFix = true,
                        });
                    }
                }

                var mRefs = RefInternalRegex.Matches(text);
                foreach (Match mRef in mRefs)
                {
                    string target = mRef.Groups["target"].Value.Trim();
                    // The tail is the rest of the paragraph after the reference; only it decides
                    // whether the reference is internal.
                    string tail = text.Substring(mRef.Index + mRef.Length);

                    // A reference is checked when the tail names this document, or when no
                    // external legal instrument follows it. Example: "theo Điều 3 Nghị định 15" is
                    // skipped, while "theo Điều 3 của Quyết định này" is checked.
                    if (SelfDocTailRegex.IsMatch(tail) || !ExternalLawContextRegex.IsMatch(tail))
                    {
                        if (target.StartsWith("Điều", StringComparison.OrdinalIgnoreCase))
                        {
                            // The number gets the same leading-zero rule as the definitions in
                            // pass 1.
                            string n = Regex.Replace(target, @"^Điều\s+", "", RegexOptions.IgnoreCase).Trim().TrimStart('0');
                            if (n.Length == 0) n = "0";
                            // With no article headings found at all, a missing article is reported
                            // only when the tail explicitly names this document.
                            if (defArticleNumbers.Count > 0 || SelfDocTailRegex.IsMatch(tail))
                            {
                                if (!defArticleNumbers.Contains(n))
                                {
                                    results.Add(new CrossCheckIssue
                                    {
                                        Category = "Tham chiếu nội bộ",
                                        Severity = IssueSeverity.Warning,
                                        LocationLabel = "Đoạn " + idx,
                                        ParagraphIndex = idx,
                                        OriginalText = mRef.Value,
                                        SuggestedText = "",
                                        Description = "Viện dẫn '" + target + "' nhưng không tìm thấy '" + target + "' trong tài liệu.",
                                        CanAutoFix = false,
                                    });
                                }
                            }
                        }
                        else if (target.StartsWith("Phụ", StringComparison.OrdinalIgnoreCase))
                        {
                            // Leaves the bare Roman or Arabic number, uppercased to match how
                            // headings were stored.
                            string t = Regex.Replace(target, @"^Phụ\s+lục\s+(?:số\s+)?", "", RegexOptions.IgnoreCase).Trim().ToUpperInvariant();
                            if (!string.IsNullOrEmpty(t) && !defAppendixTitles.Contains(t))
                            {
                                // A lone unnumbered "PHỤ LỤC" heading, with no numbered ones,
                                // satisfies a reference to "Phụ lục I".
                                bool skip = (t == "I" && hasUntitledAppendix && defAppendixTitles.Count == 0);
                                if (!skip)
                                {
                                    results.Add(new CrossCheckIssue
                                    {
                                        Category = "Tham chiếu nội bộ",
                                        Severity = IssueSeverity.Warning,
                                        LocationLabel = "Đoạn " + idx,
                                        ParagraphIndex = idx,
                                        OriginalText = mRef.Value,
                                        SuggestedText = "",
                                        Description = "Viện dẫn '" + target + "' nhưng không tìm thấy tiêu đề '" + target + "' đính kèm trong tài liệu.",
                                        CanAutoFix = false,
                                    });
                                }
                            }
                        }
                    }
                }
            }

            return results;
        }
        #endregion

        #region Position: Table Matrix
        /// <summary>
        /// Phân tích ma trận bảng: đối chiếu giá trị ở các dòng tổng với tổng các dòng phía trên theo từng cột.
        /// </summary>
        public static List<CrossCheckIssue> AnalyzeTableMatrix(int tableIndex, string[,] cells, int rowCount, int colCount)
        {
            var results = new List<CrossCheckIssue>();
            // A table needs at least a header row, a data row and a total row, and two columns, or
            // nothing is checked.
            if (cells == null || rowCount < 3 || colCount < 2) return results;

            // Only row 0 is read as the header when deciding which columns to skip.
            bool[] isSkipCol = new bool[colCount];
            for (int c = 0; c < colCount; c++)
            {
                string hdrRaw = cells[0, c];
                if (hdrRaw == null) hdrRaw = "";
                string hdr = hdrRaw.Trim();
                // Runs of whitespace, including line breaks inside a header cell, collapse to one
                // space so the whole-text header match works.
                hdr = Regex.Replace(hdr, @"\s+", " ");
                if (SkipColHeaderRegex.IsMatch(hdr))
                    isSkipCol[c] = true;
            }

            // Rows whose non-empty cells are all column markers (1), (2), (3), ... only number the columns
            // and are not data rows, so they are left out of the sums.

            decimal[] leafSums = new decimal[colCount];
            // Three sums per column, each with a count that tells "no values seen" apart from a
            // real zero. leafSums adds every data row since the table start. subtotalRowSums adds
            // the values written in subtotal rows. arithExpectedSum adds only the data rows since
            // the last subtotal.
            int[] leafFilled = new int[colCount];
            decimal[] subtotalRowSums = new decimal[colCount];
            int[] subtotalRowFilled = new int[colCount];
            decimal[] arithExpectedSum = new decimal[colCount];
            int[] arithExpectedCount = new int[colCount];

            // Row 0 is the header and is never summed or checked.
            for (int r = 1; r < rowCount; r++)
            {
                // Check if this row is a column-order indicator row
                bool isColOrderRow = true;
                // Rows that are empty, or hold only "(n)" column markers, fail the test below and
                // are ignored entirely.
                int nonEmptyCellsInRow = 0;
                for (int c = 0; c < colCount; c++)
                {
                    string cellRaw = cells[r, c];
                    if (cellRaw == null) cellRaw = "";
                    string cell = cellRaw.Trim();
                    if (cell.Length > 0)
                    {
                        nonEmptyCellsInRow++;
                        if (!ColumnOrderMarkerRegex.IsMatch(cell))
                        {
                            isColOrderRow = false;
                        }
                    }
                }

                if (nonEmptyCellsInRow > 0 && !isColOrderRow)
                {
                    // --- Total rows: compare each column with the sums of the rows above ---
                    string leftLabel = "";
                    int labelFoundIdx = -1;
                    // The label is looked for in the first three columns. Column 0 is always
                    // tested, other columns only when they don't parse as a number. Example: a row
                    // "", "Tổng cộng", "1.500" finds the label in column 1 and checks from column
                    // 2.
                    for (int c = 0; c < Math.Min(3, colCount); c++)
                    {
                        string cRaw = cells[r, c];
                        if (cRaw == null) cRaw = "";
                        string cTrim = cRaw.Trim();
                        if (cTrim.Length > 0)
                        {
                            decimal tmp;
                            if (!TryParseTableNumber(cTrim, out tmp) || c == 0)
                            {
                                if (TotalRowRegex.IsMatch(cTrim))
                                {
                                    leftLabel = cTrim;
                                    labelFoundIdx = c;
                                    break;
                                }
                            }
                        }
                    }

                    if (labelFoundIdx >= 0)
                    {
                        bool isGrandTotalRow = GrandTotalRegex.IsMatch(leftLabel);
                        for (int c = labelFoundIdx + 1; c < colCount; c++)
                        {
                            string valRaw = cells[r, c];
                            if (valRaw == null) valRaw = "";
                            string valStr = valRaw.Trim();
                            if (string.IsNullOrEmpty(valStr) || isSkipCol[c]) continue;
                            decimal rval;
                            if (!TryParseTableNumber(valStr, out rval)) continue;

                            // A total is accepted if it is within 0.01 of any one of the three
                            // sums. Example: data 100 and 200, then "Cộng" 300 matches arith. Data
                            // 50, then "Cộng" 50 matches arith again and stored becomes 350. "Tổng
                            // cộng" 350 matches leaf and stored; written as 400, it is reported
                            // with 350 suggested.
                            bool hasArith = arithExpectedCount[c] > 0;
                            bool hasStored = subtotalRowFilled[c] > 0;
                            bool hasLeaf = leafFilled[c] > 0;

                            if (hasArith || hasStored || hasLeaf)
                            {
                                bool matchArith = hasArith && Math.Abs(rval - arithExpectedSum[c]) <= 0.01m;
                                bool matchStored = hasStored && Math.Abs(rval - subtotalRowSums[c]) <= 0.01m;
                                bool matchLeaf = hasLeaf && Math.Abs(rval - leafSums[c]) <= 0.01m;

                                if (!matchArith && !matchStored && !matchLeaf)
                                {
                                    decimal suggested;
                                    // A grand total is expected to equal all data rows, or the
                                    // subtotals when none exist. A subtotal is expected to equal
                                    // its own group, or all data rows when no group is open.
                                    if (isGrandTotalRow)
                                    {
                                        suggested = hasLeaf ? leafSums[c] : subtotalRowSums[c];
                                    }
                                    else
                                    {
                                        suggested = hasArith ? arithExpectedSum[c] : leafSums[c];
                                    }
                                    string suggestedStr = FormatVietnameseNumber(suggested);
                                    string cName = cells[0, c];
                                    if (cName == null) cName = "";
                                    cName = cName.Trim();
                                    // Falls back to a 1-based column name when the header cell is
                                    // blank.
                                    if (string.IsNullOrEmpty(cName)) cName = "Cột " + (c + 1);

                                    // Row and column are stored 1-based, matching Word's
                                    // Table.Cell(row, column) used by SelectIssueInWord and
                                    // FixMoneyWordsIssue.
                                    results.Add(new CrossCheckIssue
                                    {
                                        Category = "Tổng cộng bảng",
                                        Severity = IssueSeverity.Error,
                                        LocationLabel = string.Format("Bảng {0} (Dòng {1}, Cột {2})", tableIndex, r + 1, c + 1),
                                        TableIndex = tableIndex,
                                        RowIndex = r + 1,
                                        ColIndex = c + 1,
                                        OriginalText = valStr,
                                        SuggestedText = suggestedStr,
                                        Description = string.Format("Sai số cộng tổng tại '{0}' – cột '{1}': đang ghi {2}, cộng thực tế là {3}.", leftLabel, cName, valStr, suggestedStr),
                                        CanAutoFix = true,
                                    });
                                }

                                // A subtotal row, matched or not, adds its written value to the
                                // stored sum and closes the current group. A subtotal in a column
                                // with no earlier values is not recorded at all.
                                if (!isGrandTotalRow)
                                {
                                    subtotalRowSums[c] += rval;
                                    subtotalRowFilled[c]++;
                                    arithExpectedSum[c] = 0;
                                    arithExpectedCount[c] = 0;
                                }
                            }
                        }
                    }
                    else
                    {
                        // Leaf data row
                        for (int c = 1; c < colCount; c++)
                        {
                            // Column 0 is never summed, and neither is any skipped column.
                            if (isSkipCol[c]) continue;
                            string cellRaw = cells[r, c];
                            if (cellRaw == null) cellRaw = "";
                            string cellStr = cellRaw.Trim();
                            decimal v;
                            // Cells that don't parse as numbers (text, dashes, dates with '/') add
                            // nothing and don't count as filled.
                            if (TryParseTableNumber(cellStr, out v))
                            {
                                arithExpectedSum[c] += v;
                                arithExpectedCount[c]++;
                                leafSums[c] += v;
                                leafFilled[c]++;
                            }
                        }
                    }
                }
            }
            return results;
        }
        #endregion
        #region Word DOM Inspector
        /// <summary>
        /// Quét tài liệu Word: đoạn văn + viện dẫn + bảng số liệu.
        /// </summary>
        public static List<CrossCheckIssue> InspectWordDocument(object wordAppObj)
        {
            var results = new List<CrossCheckIssue>();
            if (wordAppObj == null) return results;

            try
            {
                // Late binding: the object must be a Word Application; any member error ends in
                // the outer catch with the issues gathered so far.
                dynamic wordApp = wordAppObj;
                if (wordApp.Documents.Count == 0) return results;
                dynamic doc = wordApp.ActiveDocument;

                // 1) Text & refs pass
                var paragraphs = new List<KeyValuePair<int, string>>();
                // Word paragraphs are numbered from 1, and paragraphs inside table cells are
                // included in this count.
                int pCount = (int)doc.Paragraphs.Count;
                for (int i = 1; i <= pCount; i++)
                {
                    try
                    {
                        // Paragraph text ends with a paragraph mark, and text in a cell ends with
                        // the end-of-cell mark '\a'; both are trimmed off.
                        string pText = (string)doc.Paragraphs[i].Range.Text ?? "";
                        string clean = pText.TrimEnd('\r', '\n', '\a', '\f').Trim();
                        if (clean.Length > 0)
                        {
                            // The Word index is kept even though empty paragraphs are dropped, so
                            // issues point at the real paragraph.
                            paragraphs.Add(new KeyValuePair<int, string>(i, clean));
                        }
                    }
                    catch { /* skip */ }
                }
                results.AddRange(AnalyzeTextAndRefs(paragraphs));

                // 2) Tables pass
                int tCount = (int)doc.Tables.Count;
                for (int t = 1; t <= tCount; t++)
                {
                    try
                    {
                        dynamic tbl = doc.Tables[t];
                        string tblText = (string)tbl.Range.Text ?? "";
                        // Layout tables holding the national heading or the recipient block are
                        // not number tables and are skipped.
                        if (tblText.IndexOf("CỘNG HÒA XÃ HỘI", StringComparison.OrdinalIgnoreCase) >= 0) continue;
                        if (tblText.IndexOf("Nơi nhận:", StringComparison.OrdinalIgnoreCase) >= 0) continue;

                        int rCount = (int)tbl.Rows.Count;
                        int colCount = (int)tbl.Columns.Count;
                        // Tables too small to have a total row, or larger than 500 rows or 40
                        // columns, are skipped.
                        if (rCount < 3 || colCount < 2 || rCount > 500 || colCount > 40) continue;

                        // Cells are placed by their own row and column indexes rather than by
                        // walking rows, so merged or irregular tables still fill the grid.
                        // Positions with no cell stay null, and AnalyzeTableMatrix treats null as
                        // empty.
                        string[,] matrix = new string[rCount, colCount];
                        foreach (dynamic cell in tbl.Range.Cells) {
                            int R = (int)cell.RowIndex - 1;
                            int C = (int)cell.ColumnIndex - 1;
                            if (R >= 0 && R < rCount && C >= 0 && C < colCount) {
                                string cellText = (string)cell.Range.Text ?? "";
                                matrix[R, C] = cellText.TrimEnd('\r', '\n', '\a').Trim();
                            }
                        }

                        // t is the Word table index, stored as TableIndex and used again as
                        // doc.Tables[t].
                        results.AddRange(AnalyzeTableMatrix(t, matrix, rCount, colCount));
                    }
                    catch { /* skip */ }
                }
            }
            catch { /* swallow */ }

            return results;
        }

        /// <summary>
        /// Chọn và cuộn tới ngay vị trí lỗi trong tài liệu.
        /// </summary>
        public static void SelectIssueInWord(object wordAppObj, CrossCheckIssue issue)
        {
            if (wordAppObj == null || issue == null) return;
            try
            {
                dynamic wordApp = wordAppObj;
                if (wordApp.Documents.Count == 0) return;
                dynamic doc = wordApp.ActiveDocument;

                // A table position takes precedence over a paragraph position when both are set.
                if (issue.TableIndex > 0 && issue.TableIndex <= doc.Tables.Count)
                {
                    dynamic tbl = doc.Tables[issue.TableIndex];
                    try
                    {
                        dynamic cellRange = tbl.Cell(issue.RowIndex, issue.ColIndex).Range;
                        // Shortening by one leaves out the end-of-cell mark, so only the cell's
                        // content is selected.
                        cellRange.End = cellRange.End - 1;
                        cellRange.Select();
                        wordApp.ActiveWindow.ScrollIntoView(cellRange, true);
                    }
                    catch
                    {
                        // If the cell can't be addressed, for example in a merged layout, the
                        // whole table is selected instead.
                        tbl.Range.Select();
                    }
                }
                else if (issue.ParagraphIndex > 0 && issue.ParagraphIndex <= doc.Paragraphs.Count)
                {
                    dynamic pRange = doc.Paragraphs[issue.ParagraphIndex].Range;
                    if (!string.IsNullOrEmpty(issue.OriginalText))
                    {
                        int startIdx = pRange.Start;
                        // The search range stops before the paragraph mark; Math.Max keeps it from
                        // inverting on an empty paragraph.
                        int endIdx = Math.Max(startIdx, pRange.End - 1);
                        dynamic selRange = doc.Range(startIdx, endIdx);
                        dynamic find = selRange.Find;
                        find.ClearFormatting();
                        find.Text = issue.OriginalText;
                        find.Forward = true;
                        // With Wrap set to 0 the search stops at the end of the paragraph; on
                        // success Execute moves selRange onto the found text.
                        find.Wrap = 0; // no wrap
                        if ((bool)find.Execute())
                        {
                            selRange.Select();
                            wordApp.ActiveWindow.ScrollIntoView(selRange, true);
                            return;
                        }
                    }
                    // Without OriginalText, or when it is no longer found, the whole paragraph is
                    // selected.
                    pRange.Select();
                    wordApp.ActiveWindow.ScrollIntoView(pRange, true);
                }
            }
            catch { /* ignore */ }
        }

        /// <summary>
        /// Sửa lỗi tại chỗ: thay chữ đọc tiền hoặc số tổng vào ngay Range lỗi.
        /// Bọc trong WordFormatterEngine.RunWithUndo để hoàn tác bằng Ctrl+Z.
        /// </summary>
        public static bool FixMoneyWordsIssue(object wordAppObj, CrossCheckIssue issue)
        {
            // Serves both table totals and money words: only issues marked auto-fixable and
            // carrying a suggestion are applied.
            if (wordAppObj == null || issue == null || !issue.CanAutoFix || string.IsNullOrEmpty(issue.SuggestedText)) return false;
            bool fixedOk = false;
            // fixedOk is set inside the callback, so the return value reflects the edit only once
            // RunWithUndo has run it.
            WordFormatterEngine.RunWithUndo(wordAppObj, "Sửa lỗi kiểm tra chéo", () =>
            {
                try
                {
                    dynamic wordApp = wordAppObj;
                    if (wordApp.Documents.Count == 0) return;
                    dynamic doc = wordApp.ActiveDocument;

                    if (issue.TableIndex > 0 && issue.TableIndex <= doc.Tables.Count)
                    {
                        dynamic tbl = doc.Tables[issue.TableIndex];
                        dynamic cellRange = tbl.Cell(issue.RowIndex, issue.ColIndex).Range;
                        // The end-of-cell mark is excluded so assigning Text replaces the cell's
                        // content without touching the cell itself.
                        cellRange.End = cellRange.End - 1;
                        cellRange.Text = issue.SuggestedText;
                        fixedOk = true;
                    }
                    else if (issue.ParagraphIndex > 0 && issue.ParagraphIndex <= doc.Paragraphs.Count)
                    {
                        dynamic pRange = doc.Paragraphs[issue.ParagraphIndex].Range;
                        if (!string.IsNullOrEmpty(issue.OriginalText))
                        {
                            int startIdx = pRange.Start;
                            int endIdx = Math.Max(startIdx, pRange.End - 1);
                            dynamic selRange = doc.Range(startIdx, endIdx);
                            dynamic find = selRange.Find;
                            find.ClearFormatting();
                            find.Replacement.ClearFormatting();
                            find.Text = issue.OriginalText;
                            find.Replacement.Text = issue.SuggestedText;
                            find.MatchCase = false;
                            find.Forward = true;
                            find.Wrap = 0;
                            // Replaces only the first match inside the paragraph,
                            // case-insensitively; an exception inside leaves fixedOk false.
                            if (find.Execute(Replace: 1)) // wdReplaceOne
                            {
                                fixedOk = true;
                            }
                        }
                    }
                }
                catch { /* swallow */ }
            });
            return fixedOk;
        }
        #endregion

        #region Vietnamese Number / Parsing Helpers
        public static bool TryParseTableNumber(string raw, out decimal val)
        {
            val = 0m;
            if (string.IsNullOrWhiteSpace(raw)) return false;
            string t = raw.Trim();
            // A lone dash marks an empty cell, not a number.
            if (t == "-" || t == "–" || t == "—") return false;

            // A trailing currency word is dropped so "1.500 đ" parses as 1500.
            t = Regex.Replace(t, @"\s*(đồng|vnđ|vnd|đ)\s*$", "", RegexOptions.IgnoreCase).Trim();
            if (t.Length == 0) return false;
            // Slashes mean dates or fractions, which are never summed.
            if (t.IndexOf('/') >= 0) return false;

            if (!Regex.IsMatch(t, @"^[\+\-]?\d[\d\.,\s]*$")) return false;

            bool isNeg = t.StartsWith("-");
            // The sign is recorded and removed, and spaces, including non-breaking ones, are
            // removed from digit groups.
            t = t.TrimStart('+', '-').Replace(" ", "").Replace("\u00A0", "");
            if (t.Length == 0) return false;

            // The last separator decides which one is decimal. "1.234,56" gives 1234.56,
            // "1,234.56" gives 1234.56, and "1.234.567" gives 1234567. "12.5" gives 12.5 but
            // "1.2345" gives 12345. "1,5" gives 1.5 and "1,234" gives 1234.
            int lastDot = t.LastIndexOf('.');
            int lastComma = t.LastIndexOf(',');

            string normalized;
            if (lastDot >= 0 && lastComma >= 0)
            {
                if (lastComma > lastDot) // vi_VN: dot=group, comma=dec
                    normalized = t.Replace(".", "").Replace(",", ".");
                else
                    normalized = t.Replace(",", ""); // comma=group, dot=dec
            }
            else if (lastDot >= 0)
            {
                if (Regex.IsMatch(t, @"^\d{1,3}(\.\d{3})+$"))
                    normalized = t.Replace(".", "");
                else if (t.IndexOf('.') == lastDot && (t.Length - lastDot - 1) <= 2)
                    normalized = t;
                else
                    normalized = t.Replace(".", "");
            }
            else if (lastComma >= 0)
            {
                if (Regex.IsMatch(t, @"^\d{1,3}(,\d{3})+$"))
                    normalized = t.Replace(",", "");
                else
                    normalized = t.Replace(",", ".");
            }
            else
            {
                normalized = t;
            }

            // The rewritten text is parsed with invariant rules, so any leftover mix of separators
            // fails here.
            if (!decimal.TryParse(normalized, NumberStyles.Number, CultureInfo.InvariantCulture, out val))
                return false;

            if (isNeg) val = -val;
            return true;
        }

        public static string FormatVietnameseNumber(decimal val)
        {
            // vi-VN groups with '.' and uses ',' as the decimal mark, the same convention
            // TryParseTableNumber reads back.
            var viCulture = CultureInfo.GetCultureInfo("vi-VN");
            // Whole values print without decimals, for example 1234567 as "1.234.567". Others keep
            // at most two, for example 1234.5 as "1.234,5".
            if (val == Math.Truncate(val))
                return val.ToString("#,0", viCulture);
            return val.ToString("#,0.##", viCulture);
        }

        public static string NormalizeVietnameseWordsForCompare(string s)
        {
            if (string.IsNullOrWhiteSpace(s)) return "";
            var viCulture = CultureInfo.GetCultureInfo("vi-VN");
            // NFC makes precomposed and decomposed diacritics compare equal before lowercasing.
            string t = s.Normalize(NormalizationForm.FormC).ToLower(viCulture);
            t = Regex.Replace(t, @"^(bằng chữ|viết bằng chữ)\s*:\s*", "");
            t = Regex.Replace(t, @"[\.,;:\!\?\(\)\[\]""'“”\-\–\—\/]+", " ");
            t = Regex.Replace(t, @"\bngàn\b", "nghìn");
            t = Regex.Replace(t, @"\blẻ\b", "linh");
            // "chẵn" only says the amount is exact, so it is removed.
            t = Regex.Replace(t, @"\bchẵn\b", "");
            t = Regex.Replace(t, @"\b(vnđ|vnd|đ)\b", "đồng");
            // Currency words were first unified to "đồng" and a trailing one is now dropped. "Một
            // triệu đồng chẵn" and "một triệu" both end as "một triệu".
            t = Regex.Replace(t, @"\s+đồng\s*$", "");
            t = Regex.Replace(t, @"\s+", " ").Trim();
            return t;
        }
        #endregion
    }
}
