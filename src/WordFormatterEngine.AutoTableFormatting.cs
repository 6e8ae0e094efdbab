/*
 * Reformats the eligible tables in a Word document through late-bound COM calls. Tables holding
 * title or recipient text, and borderless tables of at most two rows, are skipped. The rest get
 * centred rows, full-width percentage sizing, single black borders, a repeating header row and one
 * font. The header row is read first to classify each column, and each body cell's horizontal
 * alignment is then chosen from that class, its own text pattern and whether its row is a total
 * row. Each property write sits in its own try, so one failing setting does not stop the others.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Web.Script.Serialization;
using System.Text.RegularExpressions;
using System.Security.Cryptography;
using System.Linq;

namespace WordPRIRENIA0AddIn
{
    public static partial class WordFormatterEngine
    {
        public static void ApplyAutoTableFormatting(dynamic doc, AddInConfig config)
        {
            int formattedCount = 0;
            int tablesTotalCount = doc.Tables.Count;

            // Compile regex once outside the loop to preserve performance
            System.Text.RegularExpressions.Regex rxCurrency = new System.Text.RegularExpressions.Regex(@"^(STT|TT|Stt|Ngày|Tháng|Năm|ĐVT|Đơn\s*vị\s*tính|Tờ|Thửa|Số\s*tờ|Số\s*thửa|Mã|Ký\s*hiệu)\b", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            // Header text containing any of these money, quantity, area, ratio or total terms,
            // anywhere in it, marks its column as type 2 (right-aligned). It is tried only when
            // the anchored first pattern fails.
            System.Text.RegularExpressions.Regex rxNumeric = new System.Text.RegularExpressions.Regex(@"(Số\s*tiền|Thành\s*tiền|Kinh\s*phí|Đơn\s*giá|Giá\s*trị|Dự\s*toán|Quyết\s*toán|Diện\s*tích|Số\s*lượng|Khối\s*lượng|Tỷ\s*lệ|Tổng\s*số|Cộng)", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            // Anchored at the start of a body cell in the first two columns, a match flags the
            // whole row as a total row.
            System.Text.RegularExpressions.Regex rxTotal = new System.Text.RegularExpressions.Regex(@"^(Tổng\s*cộng|Tổng\s*số|Tổng\s*kinh\s*phí|Tổng|Cộng)\b", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            // Matches whole-cell ordinal markers such as "(3)", up to three digits like "12",
            // uppercase Roman numerals like "IV", or slash forms like "1/2". There is no
            // IgnoreCase, so lowercase Roman numerals fail.
            System.Text.RegularExpressions.Regex rxIndex = new System.Text.RegularExpressions.Regex(@"^(\(\d+\)|\d{1,3}|[IVXLCDM]{1,5}|\d{1,2}/\d{1,2}(/\d{2,4})?)$");

            // Word collections are 1-based, so i runs from 1 to the count read before the loop.
            for (int i = 1; i <= tablesTotalCount; i++)
            {
                // An exception here abandons only the current table, and the loop continues with
                // the next one.
                try
                {
                    dynamic tbl = doc.Tables[i];
                    string fullText = tbl.Range.Text ?? "";

                    // EXCLUSIONS (Protect title tables from being misformatted)
                    bool isTitleTable = false;
                    if (fullText.IndexOf("CỘNG HÒA XÃ HỘI", StringComparison.OrdinalIgnoreCase) >= 0) isTitleTable = true;
                    if (fullText.IndexOf("Độc lập - Tự do - Hạnh phúc", StringComparison.OrdinalIgnoreCase) >= 0) isTitleTable = true;
                    if (fullText.IndexOf("Nơi nhận:", StringComparison.OrdinalIgnoreCase) >= 0) isTitleTable = true;
                    if (isTitleTable) continue;

                    // Tables of one or two rows with Borders.Enable equal to 0 are left untouched.
                    // A nonzero value, or three or more rows, lets formatting continue.
                    if ((int)tbl.Rows.Count <= 2)
                    {
                        if ((int)tbl.Borders.Enable == 0) continue;
                    }

                    // Row alignment 1 centres the table. AutoFitBehavior(2) fits it to the window,
                    // and the percent width type with 100 fills the text area.
                    try { tbl.Rows.Alignment = 1; } catch { }
                    try { tbl.AllowAutoFit = true; tbl.AutoFitBehavior(2); } catch { }
                    // Đảm bảo tính toán khung tỷ lệ % luôn thực thi động theo màn hình trang giấy (Giúp textbox xuống dòng đẹp)
                    try { tbl.PreferredWidthType = 2; tbl.PreferredWidth = 100.0f; } catch { }
                    // Cell padding is given in points: 3 above and below, 4.5 left and right.
                    try { tbl.TopPadding = 3.0f; tbl.BottomPadding = 3.0f; tbl.LeftPadding = 4.5f; tbl.RightPadding = 4.5f; } catch { }

                    try
                    {
                        // Sets single-line borders inside and outside, with line-width constant 4
                        // and colour 0 (black).
                        tbl.Borders.Enable = 1;
                        tbl.Borders.InsideLineStyle = 1;
                        tbl.Borders.OutsideLineStyle = 1;
                        tbl.Borders.InsideLineWidth = 4;
                        tbl.Borders.OutsideLineWidth = 4;
                        tbl.Borders.InsideColor = 0;
                        tbl.Borders.OutsideColor = 0;
                    }
                    catch { }

                    // Rows are kept from splitting across pages, and the first row is marked to
                    // repeat as a heading on each page.
                    try { tbl.Rows.AllowBreakAcrossPages = 0; } catch { }
                    try { tbl.Rows[1].HeadingFormat = -1; } catch { }

                    // The body size minus one, clamped to 11–13 pt. For example, 14 gives 13, 12
                    // gives 11, and 16 gives 15, which is clamped to 13.
                    float fontSize = Math.Max(11f, Math.Min(13f, config.BodyFontSizePt - 1f));

                    try
                    {
                        tbl.Range.Font.Name = "Times New Roman";
                        tbl.Range.Font.Size = fontSize;
                        tbl.Range.Font.Color = 0;
                        tbl.Range.ParagraphFormat.FirstLineIndent = 0f;
                        tbl.Range.ParagraphFormat.LeftIndent = 0f;
                        tbl.Range.ParagraphFormat.RightIndent = 0f;
                        tbl.Range.ParagraphFormat.SpaceBefore = 2f;
                        tbl.Range.ParagraphFormat.SpaceAfter = 2f;
                        tbl.Range.ParagraphFormat.LineSpacingRule = 5;
                        // With rule 5 (multiple), 13.2 pt means 1.1 lines.
                        tbl.Range.ParagraphFormat.LineSpacing = 12f * 1.1f;
                    }
                    catch { }

                    // Maps column index to class: 0 plain, 1 centred, 2 right-aligned. It is
                    // filled only from row 1, so header cells must be enumerated before body
                    // cells, which row-by-row enumeration of Range.Cells gives.
                    Dictionary<int, int> colTypes = new Dictionary<int, int>();
                    HashSet<int> totalRows = new HashSet<int>();
                    
                    foreach (dynamic cell in tbl.Range.Cells)
                    {
                        try
                        {
                            int rIdx = (int)cell.RowIndex;
                            int cIdx = (int)cell.ColumnIndex;
                            // Word cell text ends with an end-of-cell mark ("\r\a"), which is
                            // stripped before any pattern match.
                            string cellText = ((string)cell.Range.Text ?? "").TrimEnd('\r', '\n', '\a').Trim();

                            if (rIdx == 1)
                            {
                                cell.VerticalAlignment = 1;
                                cell.Range.Font.Bold = -1;
                                cell.Range.ParagraphFormat.Alignment = 1;

                                // Collapsing whitespace lets a header split across lines still
                                // match the multi-word patterns.
                                string normHeader = System.Text.RegularExpressions.Regex.Replace(cellText, @"\s+", " ");
                                if (rxCurrency.IsMatch(normHeader)) colTypes[cIdx] = 1;
                                else if (rxNumeric.IsMatch(normHeader)) colTypes[cIdx] = 2;
                                else colTypes[cIdx] = 0;
                            }
                            else
                            {
                                cell.VerticalAlignment = 1;
                                // Once a row is flagged, this cell and the cells after it in the
                                // row are bolded.
                                if (cIdx <= 2 && rxTotal.IsMatch(cellText)) totalRows.Add(rIdx);
                                if (totalRows.Contains(rIdx))
                                {
                                    cell.Range.Font.Bold = -1;
                                }

                                int col = 0;
                                // Columns with no header class, such as body cells beyond row 1's
                                // column count, default to 0.
                                if (!colTypes.TryGetValue(cIdx, out col)) col = 0;

                                // The first matching test wins. "(3)" is centred and italic
                                // anywhere. A column-1 index like "II", or any cell in a class-1
                                // column, is centred. Class-2 cells, and any later-column text
                                // that TryParseTableNumber accepts, are right-aligned.
                                if (System.Text.RegularExpressions.Regex.IsMatch(cellText, @"^\(\d+\)$"))
                                {
                                    cell.Range.ParagraphFormat.Alignment = 1;
                                    cell.Range.Font.Italic = -1;
                                }
                                else if (col == 1 || (cIdx == 1 && rxIndex.IsMatch(cellText)))
                                {
                                    cell.Range.ParagraphFormat.Alignment = 1;
                                }
                                else if (col == 2 || (cIdx > 1 && CrossCheckValidator.TryParseTableNumber(cellText, out decimal n)))
                                {
                                    cell.Range.ParagraphFormat.Alignment = 2;
                                }
                                else
                                {
                                    // Remaining text is centred when it is a total-row label in
                                    // the first two columns, and left-aligned otherwise.
                                    cell.Range.ParagraphFormat.Alignment = (totalRows.Contains(rIdx) && cIdx <= 2) ? 1 : 0;
                                }
                            }
                        }
                        catch { }
                    }
                    formattedCount++;
                }
                catch { }
            }
        }
    }
}
