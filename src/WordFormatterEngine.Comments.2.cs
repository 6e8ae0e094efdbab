/*
 * Marks up the active Word document. It searches for text snippets taken from AI suggestions or
 * audit findings, then adds a comment, a highlight or both at the match. It can also delete all
 * comments and normalize table fonts and line spacing. Each public method gets the active document
 * through GetActiveDocument, returns early when that or its input is null, and runs its edits
 * inside ExecuteWithUndo under a labelled undo step. An exception inside an edit is swallowed, so
 * a returned count covers only the items handled before the failure.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace WordPRIRENIA0AddIn
{
    public static partial class WordFormatterEngine
    {
        /// <summary>
        /// Returns how many Word comments were created. The counter is captured by the delegate and
        /// read after ExecuteWithUndo returns.
        /// </summary>
        public static int AddAiCommentsToWord(dynamic wordAppObj, System.Collections.Generic.IList<WordPRIRENIA0AddIn.AiSuggestion> suggestions)
        {
            var doc = GetActiveDocument(wordAppObj);
            if (doc == null || suggestions == null) return 0;

            int added = 0;
            ExecuteWithUndo(wordAppObj, "Gắn Comment đề xuất AI", delegate
            {
                try
                {
                    foreach (var s in suggestions)
                    {
                        if (string.IsNullOrWhiteSpace(s.OriginalText)) continue;

                        // A fresh doc.Content is taken for each suggestion, so every search starts
                        // at the top of the document and only the first match gets a comment.
                        dynamic rangeObj = doc.Content;
                        dynamic findObj = rangeObj.Find;
                        findObj.ClearFormatting();
                        findObj.MatchCase = false;
                        findObj.MatchWholeWord = false;

                        // Keeps the search string well below Word's 255-character Find limit. For
                        // example, a 400-character OriginalText is searched by its first 150
                        // characters only.
                        string searchSub = s.OriginalText.Length > 150 ? s.OriginalText.Substring(0, 150) : s.OriginalText;
                        // Normalization runs after truncation, so the final string can be shorter
                        // than 150 characters.
                        searchSub = WordSelectionHelper.NormalizeWhitespace(searchSub);
                        if (string.IsNullOrWhiteSpace(searchSub)) continue;

                        if (findObj.Execute(searchSub))
                        {
                            // After a successful Execute, Word redefines the searched range to the
                            // found text, and Parent returns that range.
                            dynamic r = findObj.Parent;
                            Word.VerifyRange(r);
                            // Find ignores case here, but this comparison is exact and
                            // case-sensitive. A match of "Report" for the search "report" is
                            // skipped and gets no comment.
                            if (doc.Range(r.Start, r.End).Text != searchSub)
                                continue;
                            // A null Reason concatenates as empty, leaving just the prefix.
                            dynamic comment = doc.Comments.Add(r, "AI Assistant: " + s.Reason);
                            if (comment != null)
                            {
                                comment.Author = "AI Assistant (PRIRENIA0 Checker)";
                                comment.Initial = "AI";
                                added++;
                            }
                        }
                    }
                }
                catch { }
            });

            return added;
        }

        /// <summary>
        /// Uses the same search and exact-text check as AddAiCommentsToWord, but marks each first
        /// match in yellow instead of commenting. Returns the number of ranges highlighted.
        /// </summary>
        public static int HighlightAiSuggestionsInWord(dynamic wordAppObj, System.Collections.Generic.IList<WordPRIRENIA0AddIn.AiSuggestion> suggestions)
        {
            var doc = GetActiveDocument(wordAppObj);
            if (doc == null || suggestions == null) return 0;

            int highlighted = 0;
            ExecuteWithUndo(wordAppObj, "Tô màu vị trí AI đề xuất", delegate
            {
                try
                {
                    foreach (var s in suggestions)
                    {
                        if (string.IsNullOrWhiteSpace(s.OriginalText)) continue;

                        dynamic rangeObj = doc.Content;
                        dynamic findObj = rangeObj.Find;
                        findObj.ClearFormatting();
                        findObj.MatchCase = false;
                        findObj.MatchWholeWord = false;

                        string searchSub = s.OriginalText.Length > 150 ? s.OriginalText.Substring(0, 150) : s.OriginalText;
                        searchSub = WordSelectionHelper.NormalizeWhitespace(searchSub);
                        if (string.IsNullOrWhiteSpace(searchSub)) continue;

                        if (findObj.Execute(searchSub))
                        {
                            dynamic r = findObj.Parent;
                            Word.VerifyRange(r);
                            if (doc.Range(r.Start, r.End).Text != searchSub)
                                continue;
                            r.HighlightColorIndex = wdYellow;
                            highlighted++;
                        }
                    }
                }
                catch { }
            });

            return highlighted;
        }

        /// <summary>
        /// Differs from the AI variants in three ways: the search is case-sensitive, excerpts are
        /// cut at 180 characters, and each match gets both a comment and a highlight.
        /// </summary>
        public static int AddAuditCommentsToWord(dynamic wordAppObj, List<TextFinding> findings)
        {
            var doc = GetActiveDocument(wordAppObj);
            if (doc == null || findings == null) return 0;

            int added = 0;
            ExecuteWithUndo(wordAppObj, "Gắn Comment kiểm tra NĐ 30", delegate
            {
                try
                {
                    foreach (var f in findings)
                    {
                        if (string.IsNullOrWhiteSpace(f.Excerpt)) continue;

                        dynamic rangeObj = doc.Content;
                        dynamic findObj = rangeObj.Find;
                        findObj.ClearFormatting();
                        findObj.MatchCase = true;
                        findObj.MatchWholeWord = false;

                        string searchSub = f.Excerpt.Length > 180 ? f.Excerpt.Substring(0, 180) : f.Excerpt;
                        searchSub = WordSelectionHelper.NormalizeWhitespace(searchSub);
                        if (string.IsNullOrWhiteSpace(searchSub)) continue;

                        if (findObj.Execute(searchSub))
                        {
                            dynamic r = findObj.Parent;
                            Word.VerifyRange(r);
                            if (doc.Range(r.Start, r.End).Text != searchSub)
                                continue;
                            string msg = "[" + f.CheckId + "] " + f.Message + "\r\nGợi ý: " + f.Suggestion;
                            // Caps the comment at 400 characters. A 450-character message becomes
                            // its first 397 characters plus "...".
                            if (msg.Length > 400) msg = msg.Substring(0, 397) + "...";
                            dynamic comment = doc.Comments.Add(r, msg);
                            if (comment != null)
                            {
                                comment.Author = "System Checker";
                                // The check identifier becomes the comment's initials, so the ID
                                // is visible in the comment balloon.
                                comment.Initial = f.CheckId;
                                added++;
                            }

                            // The highlight is applied even when Comments.Add returns null, but
                            // only created comments are counted.
                            r.HighlightColorIndex = 4; // wdBrightGreen
                        }
                    }
                }
                catch { }
            });

            return added;
        }

        /// <summary>
        /// Removes every comment in the document, including any not added by these methods. A
        /// failure is ignored.
        /// </summary>
        public static void ClearAllComments(dynamic wordAppObj)
        {
            var doc = GetActiveDocument(wordAppObj);
            if (doc == null) return;
            ExecuteWithUndo(wordAppObj, "Xóa toàn bộ Comments", delegate
            {
                try { doc.DeleteAllComments(); } catch { }
            });
        }

        public static int FormatAdministrativeTables(dynamic wordAppObj, AddInConfig config)
        {
            var doc = GetActiveDocument(wordAppObj);
            if (doc == null) return 0;

            // Falls back to the saved configuration when no config is passed in.
            if (config == null) config = AddInConfig.Load();
            int formattedCount = 0;
            ExecuteWithUndo(wordAppObj, "Chuẩn hóa Bảng biểu Hành chính (NĐ 30)", delegate
            {
                try
                {
                    dynamic tables = doc.Tables;
                    // Word collections are 1-based, so the loop runs from 1 to Count inclusive.
                    for (int i = 1; i <= tables.Count; i++)
                    {
                        dynamic tbl = tables.Item(i);
                        dynamic borders = tbl.Borders;

                        // Thể thức số 7: Bảng biểu hiển thị kẻ đường
                        borders.Enable = true;

                        // Each cell is visited through the table range's Cells collection rather
                        // than by row and column.
                        dynamic cells = tbl.Range.Cells;
                        for (int j = 1; j <= cells.Count; j++)
                        {
                            dynamic cell = cells.Item(j);
                            dynamic cellRange = cell.Range;
                            cellRange.Font.Name = config.FontName;

                            // Thể thức số 4: Cỡ chữ miêu tả trong bảng linh hoạt (10 - 13)
                            float tSize = cellRange.Font.Size;
                            // Clamps cell font size to the range 10–13 pt. For example, 14 becomes
                            // 13, 8 becomes 10, and 11.5 is left as is. A cell with mixed sizes
                            // reports Word's large undefined value and so is set to 13. A size of
                            // zero or less takes config.FontSize.
                            if (tSize > 13f) cellRange.Font.Size = 13f;
                            else if (tSize < 10f && tSize > 0f) cellRange.Font.Size = 10f;
                            else if (tSize <= 0f) cellRange.Font.Size = config.FontSize;

                            // Rule 5 is Word's multiple line spacing, where 12 pt equals one line.
                            // A LineSpacing of 1.5 therefore gives 18 pt.
                            cellRange.ParagraphFormat.LineSpacingRule = 5;
                            cellRange.ParagraphFormat.LineSpacing = (float)config.LineSpacing * 12f;
                        }
                        // A table is counted only after all its cells are formatted. An exception
                        // partway through stops the loop and leaves that table uncounted.
                        formattedCount++;
                    }
                }
                catch { }
            });

            return formattedCount;
        }
    }
}
