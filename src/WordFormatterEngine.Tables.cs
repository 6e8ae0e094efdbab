/*
 * Formats the tables of the active Word document through late-bound COM calls.
 * FormatAdministrativeTables resolves the document and config, then runs FormatTables inside
 * ExecuteWithUndo. FormatTables skips layout tables such as the motto header or the recipients
 * block. For every other table it sets the table's width, borders, padding and fonts. It then
 * aligns each cell by the class of its column's header and by the cell's own text. Most Word
 * property sets sit in their own try/catch, so one rejected setting does not stop the rest.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;

namespace WordPRIRENIA0AddIn
{
    public static partial class WordFormatterEngine
    {
        /// <summary>
        /// Ribbon job "Chuẩn hóa bảng": FormatTables on the active document as one undo step;
        /// returns the number of content tables formatted.
        /// </summary>
        public static int FormatAdministrativeTables(object wordAppObj, AddInConfig config)
        {
            dynamic doc = GetActiveDocument(wordAppObj);
            if (doc == null) return 0;
            if (config == null) config = AddInConfig.Load();
            int formattedCount = 0;
            // formattedCount is captured by the delegate and passed by ref, so the value returned
            // is whatever FormatTables counted when the delegate ran; it stays 0 if the delegate
            // never runs.
            ExecuteWithUndo(wordAppObj, "Chuẩn hóa Bảng biểu Hành chính (NĐ 30)", delegate { FormatTables(doc, config, ref formattedCount); });
            return formattedCount;
        }

        public static void FormatTables(dynamic doc, AddInConfig config, ref int formattedCount)
        {
            // The count is read once; Word collections are 1-based, hence the loop from 1 to
            // tablesCount inclusive.
            int tablesCount = (int)doc.Tables.Count;
            // Headers starting with an index, date, unit or code label mark their column as level
            // 1 (centered body cells); this test runs before moneyRegex, so such a header never
            // becomes level 2.
            var markerRegex = new Regex(@"^(STT|TT|Stt|Ngày|Tháng|Năm|ĐVT|Đơn\s*vị\s*tính|Tờ|Thửa|Số\s*tờ|Số\s*thửa|Mã|Ký\s*hiệu)\b", RegexOptions.IgnoreCase);
            // Unanchored, so a header containing an amount, quantity or ratio label anywhere marks
            // its column as level 2 (right-aligned body cells).
            var moneyRegex = new Regex(@"(Số\s*tiền|Thành\s*tiền|Kinh\s*phí|Đơn\s*giá|Giá\s*trị|Dự\s*toán|Quyết\s*toán|Diện\s*tích|Số\s*lượng|Khối\s*lượng|Tỷ\s*lệ|Tổng\s*số|Cộng)", RegexOptions.IgnoreCase);
            var totalRegex = new Regex(@"^(Tổng\s*cộng|Tổng\s*số|Tổng\s*kinh\s*phí|Tổng|Cộng)\b", RegexOptions.IgnoreCase);
            // Matches a whole cell that is a step or ordinal marker, such as "(3)", "12", "IV" or
            // "1/2".
            var stepRegex = new Regex(@"^(\(\d+\)|\d{1,3}|[IVXLCDM]{1,5}|\d{1,2}/\d{1,2}(/\d{2,4})?)$");
            for (int i = 1; i <= tablesCount; i++)
            {
                try
                {
                    string t0 = (string)doc.Tables[i].Range.Text ?? "";
                    // Tables holding the national motto or the recipients block are layout tables
                    // and are left untouched.
                    if (t0.IndexOf("CỘNG HÒA XÃ HỘI", StringComparison.OrdinalIgnoreCase) >= 0) continue;
                    if (t0.IndexOf("Độc lập - Tự do - Hạnh phúc", StringComparison.OrdinalIgnoreCase) >= 0) continue;
                    if (t0.IndexOf("Nơi nhận:", StringComparison.OrdinalIgnoreCase) >= 0) continue;
                    // A table with at most two rows and no borders is treated as layout and
                    // skipped.
                    if ((int)doc.Tables[i].Rows.Count <= 2 && (int)doc.Tables[i].Borders.Enable == 0) continue;
                    try { doc.Tables[i].Rows.Alignment = 1; } catch { }
                    try { doc.Tables[i].AllowAutoFit = true; doc.Tables[i].AutoFitBehavior(2); } catch { }
                    // Width type 2 is percent, so the table spans 100% of the available width.
                    try { doc.Tables[i].PreferredWidthType = 2; doc.Tables[i].PreferredWidth = 100f; } catch { }
                    try { doc.Tables[i].TopPadding = 3f; doc.Tables[i].BottomPadding = 3f; doc.Tables[i].LeftPadding = 4.5f; doc.Tables[i].RightPadding = 4.5f; } catch { }
                    // Single lines of width constant 4 (0.5 pt) in color 0 (black), inside and
                    // outside.
                    try { doc.Tables[i].Borders.Enable = 1; doc.Tables[i].Borders.InsideLineStyle = 1; doc.Tables[i].Borders.OutsideLineStyle = 1; doc.Tables[i].Borders.InsideLineWidth = 4; doc.Tables[i].Borders.OutsideLineWidth = 4; doc.Tables[i].Borders.InsideColor = 0; doc.Tables[i].Borders.OutsideColor = 0; } catch { }
                    try { doc.Tables[i].Rows.AllowBreakAcrossPages = 0; } catch { }
                    // -1 is True in Word's COM API: the first row repeats as a heading on each
                    // page.
                    try { doc.Tables[i].Rows[1].HeadingFormat = -1; } catch { }
                    // Body size minus one, clamped to 11–13 pt: 14 gives 13, 12 gives 11, 16 gives
                    // 13, 10 gives 11.
                    float fontSize = Math.Max(11f, Math.Min(13f, config.BodyFontSizePt - 1f));
                    try
                    {
                        doc.Tables[i].Range.Font.Name = "Times New Roman";
                        doc.Tables[i].Range.Font.Size = fontSize;
                        doc.Tables[i].Range.Font.Color = 0;
                        doc.Tables[i].Range.ParagraphFormat.FirstLineIndent = 0f;
                        doc.Tables[i].Range.ParagraphFormat.LeftIndent = 0f;
                        doc.Tables[i].Range.ParagraphFormat.RightIndent = 0f;
                        doc.Tables[i].Range.ParagraphFormat.SpaceBefore = 2f;
                        doc.Tables[i].Range.ParagraphFormat.SpaceAfter = 2f;
                        // Rule 5 is multiple spacing, where 12 pt is one line, so 13.2 means 1.1
                        // lines.
                        doc.Tables[i].Range.ParagraphFormat.LineSpacingRule = 5;
                        doc.Tables[i].Range.ParagraphFormat.LineSpacing = 13.2f;
                    }
                    catch { }
                    try { int cols = (int)doc.Tables[i].Columns.Count; } catch { }
                    // Keyed by column number; the value is 0, 1 or 2 from that column's header
                    // cell. A column with no entry falls back to level 0.
                    var levelByRow = new Dictionary<int, int>();
                    // Holds the row numbers whose first or second column starts with a total
                    // label.
                    var moneyRows = new HashSet<int>();
                    // Walking Range.Cells yields each cell's own row and column, which copes with
                    // merged cells.
                    foreach (dynamic cell in doc.Tables[i].Range.Cells)
                    {
                        try
                        {
                            int r = (int)cell.RowIndex;
                            int c = (int)cell.ColumnIndex;
                            string txt = (string)cell.Range.Text ?? "";
                            // Strips Word's end-of-cell mark before matching.
                            txt = txt.TrimEnd('\r', '\n', '\a').Trim();
                            if (r == 1)
                            {
                                cell.VerticalAlignment = 1;
                                cell.Range.Font.Bold = -1;
                                cell.Range.ParagraphFormat.Alignment = 1;
                                string norm = Regex.Replace(txt, @"\s+", " ");
                                if (markerRegex.IsMatch(norm)) levelByRow[c] = 1;
                                else if (moneyRegex.IsMatch(norm)) levelByRow[c] = 2;
                                else levelByRow[c] = 0;
                            }
                            else
                            {
                                cell.VerticalAlignment = 1;
                                if (c <= 2 && totalRegex.IsMatch(txt)) moneyRows.Add(r);
                                if (moneyRows.Contains(r)) cell.Range.Font.Bold = -1;
                                int level;
                                if (!levelByRow.TryGetValue(c, out level)) level = 0;
                                // A cell holding only a column number like "(4)" is centered and
                                // italic.
                                if (Regex.IsMatch(txt, @"^\(\d+\)$"))
                                {
                                    cell.Range.ParagraphFormat.Alignment = 1;
                                    cell.Range.Font.Italic = -1;
                                }
                                else if (level == 1 || (c == 1 && stepRegex.IsMatch(txt)))
                                {
                                    cell.Range.ParagraphFormat.Alignment = 1;
                                }
                                else if (level == 2 || (c > 1 && CrossCheckValidator.TryParseTableNumber(txt, out decimal _)))
                                {
                                    cell.Range.ParagraphFormat.Alignment = 2;
                                }
                                else
                                {
                                    // Total label cells are centered; other text is left-aligned.
                                    cell.Range.ParagraphFormat.Alignment = (moneyRows.Contains(r) && c <= 2) ? 1 : 0;
                                }
                            }
                        }
                        catch { }
                    }
                    // Counted only when no exception escapes the table's block; failures on single
                    // cells are swallowed above.
                    formattedCount++;
                }
                catch { continue; }
            }
        }
    }
}
