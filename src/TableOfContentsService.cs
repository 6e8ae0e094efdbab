/*
 * Finds the headings of a Vietnamese administrative document by matching text patterns, then uses
 * late-bound COM to mark them in Word and build or refresh a table of contents from their outline
 * levels. BuildOrUpdateTableOfContents reads every paragraph outside tables and passes the texts
 * to ClassifyParagraphHeadings, which returns a map from paragraph number to outline level 1–3. A
 * second pass, run inside RunWithUndo, sets those levels and heading formatting and resets every
 * other paragraph to body text. It then restyles TOC 1–3 and either updates the first existing
 * table of contents or inserts a titled new one before the first heading. Both passes use the same
 * 1-based paragraph numbers and the paragraph count taken before the first pass.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace WordPRIRENIA0AddIn
{
    public static class TableOfContentsService
    {
        /// <summary>
        /// Word enumeration values copied as plain ints, because Word is driven through dynamic
        /// calls rather than typed interop enums.
        /// </summary>
        private const int wdOutlineLevel1 = 1;
        private const int wdOutlineLevel2 = 2;
        private const int wdOutlineLevel3 = 3;
        private const int wdOutlineLevelBodyText = 10;
        private const int wdWithInTable = 12;
        private const int wdAlignParagraphCenter = 1;
        private const int wdCollapseStart = 1;
        private const int wdCollapseEnd = 0;
        private const int wdPageBreak = 7;

        /// <summary>
        /// Negative built-in style ids let doc.Styles reach TOC 1–3 whatever the styles are called
        /// in a localized Word.
        /// </summary>
        private const int wdStyleTOC1 = -20;
        private const int wdStyleTOC2 = -21;
        private const int wdStyleTOC3 = -22;

        /// <summary>
        /// Case-insensitive "PHẦN" or "CHƯƠNG" followed by "THỨ" and a word, a Roman numeral or
        /// digits, so "Chương II" matches but "CHƯƠNG TRÌNH" does not.
        /// </summary>
        private static readonly Regex PartOrChapterRegex = new Regex(@"^(PHẦN|CHƯƠNG)\s+(THỨ\s+[A-ZĐÁÀẢÃẠĂẮẰẲẴẶÂẤẦẨẪẬÉÈẺẼẸÊẾỀỂỄỆÍÌỈĨỊÓÒỎÕỌÔỐỒỔỖỘƠỚỜỞỠỢÚÙỦŨỤƯỨỪỬỮỰÝỲỶỸỴ]+|[IVXLCDM]+|\d+)\b", RegexOptions.IgnoreCase | RegexOptions.Compiled);
        /// <summary>
        /// Also matches a bare "PHỤ LỤC" or "Phụ lục" followed by other words, because the number
        /// part is optional.
        /// </summary>
        private static readonly Regex AppendixHeadingRegex = new Regex(@"^PHỤ\s+LỤC(?:\s+(?:SỐ\s+)?([IVXLCDM]+|\d+))?\b", RegexOptions.IgnoreCase | RegexOptions.Compiled);
        /// <summary>
        /// Case-sensitive; the lookahead rejects a single C, D, L or M followed by a dot, so "D.
        /// Kết luận" is read as a lettered item while "II. Mục tiêu" counts as a section.
        /// </summary>
        private static readonly Regex RomanSectionRegex = new Regex(@"^(?![CDLM]\.)[IVXLCDM]{1,6}\.\s+\S+", RegexOptions.Compiled);
        /// <summary>
        /// Only the "MỤC n" or "Điều n." / "Điều n:" prefix matters, since the trailing \s*\S*
        /// matches anything.
        /// </summary>
        private static readonly Regex MucOrArticleRegex = new Regex(@"^(?:MỤC\s+(?:[IVXLCDM]+|\d+)|Điều\s+\d+[\.:])\s*\S*", RegexOptions.IgnoreCase | RegexOptions.Compiled);
        private static readonly Regex NumberedLevelRegex = new Regex(@"^\d{1,2}\.\s+\S+", RegexOptions.Compiled); // Đề mục số (1., 2.,... 99.)
        private static readonly Regex SubNumberedLevelRegex = new Regex(@"^\d{1,2}\.\d{1,2}\.?\s+\S+", RegexOptions.Compiled); // Đề mục số hai cấp (1.1., 2.3,...)
        /// <summary>
        /// Items ending in $ skip a paragraph only when the whole text is the document type name:
        /// "BÁO CÁO" is skipped, but "BÁO CÁO tình hình" is still tested as a heading.
        /// </summary>
        private static readonly Regex SkipPreambleOrBoilerplateRegex = new Regex(@"^(CỘNG\s+HÒA\s+XÃ\s+HỘI|Độc\s+lập\s*\-\s*Tự\s+do|Số\s*:|Kính\s+gửi\s*:|Căn\s+cứ\s+|Nơi\s+nhận\s*:|MỤC\s+LỤC$|QUYẾT\s+ĐỊNH\s*:$|NGHỊ\s+QUYẾT$|QUYẾT\s+ĐỊNH$|BÁO\s+CÁO$|PHƯƠNG\s+ÁN$|KẾ\s+HOẠCH$|ĐỀ\s+ÁN$|DỰ\s+ÁN$|TỜ\s+TRÌNH$|THÔNG\s+BÁO$|CHƯƠNG\s+TRÌNH$|HƯỚNG\s+DẪN$|QUY\s+CHẾ$|QUY\s+ĐỊNH$|BIÊN\s+BẢN$)", RegexOptions.IgnoreCase | RegexOptions.Compiled);

        /// <summary>
        /// Returns the caller's keys mapped to outline levels 1–3 and leaves non-headings out, so
        /// null or empty input gives an empty map. If a key appears twice, the later paragraph's
        /// level wins. Whether the document has any Part or Chapter shifts the whole hierarchy.
        /// With one, Part/Chapter is 1, Roman/Mục/Điều is 2 and "1." is 3. Without one,
        /// Roman/Mục/Điều is 1, "1." is 2 and "1.1" is 3.
        /// </summary>
        public static Dictionary<int, int> ClassifyParagraphHeadings(IList<KeyValuePair<int, string>> paragraphs)
        {
            Dictionary<int, int> map = new Dictionary<int, int>();
            if (paragraphs == null || paragraphs.Count == 0)
            {
                return map;
            }

            bool hasPartOrChapter = false;

            // This pre-scan uses only the 150-character limit, not the skip or punctuation
            // filters, so a chapter line ending in ";" still switches the mode. An appendix alone
            // does not switch it.
            foreach (KeyValuePair<int, string> p in paragraphs)
            {
                string text = (p.Value ?? "").Trim();
                if (text.Length > 0 && text.Length <= 150 && PartOrChapterRegex.IsMatch(text))
                {
                    hasPartOrChapter = true;
                    break;
                }
            }

            foreach (KeyValuePair<int, string> p in paragraphs)
            {
                int index = p.Key;
                string text = (p.Value ?? "").Trim();
                // Texts over 150 characters are treated as body text, not headings.
                if (text.Length == 0 || text.Length > 150)
                {
                    continue;
                }

                // Bỏ qua Quốc hiệu, tiêu ngữ, số hiệu, căn cứ, nơi nhận và tên loại văn bản
                if (SkipPreambleOrBoilerplateRegex.IsMatch(text))
                {
                    continue;
                }

                // Safe to index because empty text was skipped above.
                char lastChar = text[text.Length - 1];
                // Loại bỏ các vế liệt kê kết thúc bằng ";" hoặc ","
                if (lastChar == ';' || lastChar == ',')
                {
                    continue;
                }

                // 1. Nhận dạng Phần / Chương / Phụ lục
                if (PartOrChapterRegex.IsMatch(text) || AppendixHeadingRegex.IsMatch(text))
                {
                    map[index] = wdOutlineLevel1;
                    continue;
                }

                // In this branch a two-level "1.1" heading is never classified and stays body
                // text.
                if (hasPartOrChapter)
                {
                    // 2. Mục La Mã / Mục / Điều (Cấp 2)
                    if (RomanSectionRegex.IsMatch(text) || MucOrArticleRegex.IsMatch(text))
                    {
                        map[index] = wdOutlineLevel2;
                        continue;
                    }

                    // 3. Đề mục số (Cấp 3)
                    if (NumberedLevelRegex.IsMatch(text))
                    {
                        // A numbered line ending with "." or over 120 characters is taken as a
                        // sentence or list item, not a heading.
                        char lc = text[text.Length - 1];
                        if (lc != '.' && text.Length <= 120)
                        {
                            map[index] = wdOutlineLevel3;
                        }
                    }
                }
                else
                {
                    // Không có Phần/Chương: Mục La Mã / Mục / Điều là Cấp 1
                    if (RomanSectionRegex.IsMatch(text) || MucOrArticleRegex.IsMatch(text))
                    {
                        map[index] = wdOutlineLevel1;
                        continue;
                    }

                    // Tiêu đề mục số hai cấp dạng 1.1. (Cấp 3)
                    if (SubNumberedLevelRegex.IsMatch(text))
                    {
                        // When this check fails, the text falls through to NumberedLevelRegex,
                        // which cannot match "1.1"-style text because it needs whitespace right
                        // after "1.", so the paragraph stays body text.
                        char lc2 = text[text.Length - 1];
                        if (lc2 != '.' && text.Length <= 125)
                        {
                            map[index] = wdOutlineLevel3;
                            continue;
                        }
                    }
                    
                    // Tiêu đề mục số dạng 1., 2., 3. (Cấp 2)
                    if (NumberedLevelRegex.IsMatch(text))
                    {
                        char lc = text[text.Length - 1];
                        if (lc != '.' && text.Length <= 120)
                        {
                            map[index] = wdOutlineLevel2;
                        }
                    }
                }
            }

            return map;
        }

        /// <summary>
        /// Returns false with a message when there is no Word object, no open document or no
        /// heading found. Otherwise returns true, and headingCount is the number of classified
        /// paragraphs, not the number formatted without error. A null config is replaced by
        /// AddInConfig.Load().
        /// </summary>
        public static bool BuildOrUpdateTableOfContents(object wordAppObj, AddInConfig config, out int headingCount, out string statusMessage)
        {
            headingCount = 0;
            statusMessage = "";

            if (wordAppObj == null)
            {
                statusMessage = "Không kết nối được với Microsoft Word.";
                return false;
            }

            dynamic wordApp = wordAppObj;

            if ((int)wordApp.Documents.Count == 0)
            {
                statusMessage = "Vui lòng mở tài liệu Báo cáo / Phương án / Đề án trước khi tạo Mục lục.";
                return false;
            }

            if (config == null)
            {
                config = AddInConfig.Load();
            }

            dynamic doc = wordApp.ActiveDocument;
            var paraInfo = new List<KeyValuePair<int, string>>();
            // Counted once; the write pass also loops only to this count.
            int pCount = (int)doc.Paragraphs.Count;

            // An exception on one paragraph is swallowed, which drops only that paragraph from
            // classification.
            for (int i = 1; i <= pCount; i++)
            {
                try
                {
                    dynamic para = doc.Paragraphs[i];
                    if ((bool)para.Range.Information[wdWithInTable])
                    {
                        continue;
                    }

                    string rawText = (string)para.Range.Text ?? "";
                    // Strips Word's paragraph mark, cell mark and page-break characters before
                    // trimming spaces.
                    string trimmed = rawText.TrimEnd('\r', '\n', '\a', '\f').Trim();
                    if (trimmed.Length > 0)
                    {
                        paraInfo.Add(new KeyValuePair<int, string>(i, trimmed));
                    }
                }
                catch
                {
                }
            }

            Dictionary<int, int> headingMap = ClassifyParagraphHeadings(paraInfo);
            if (headingMap.Count == 0)
            {
                statusMessage = "Không tìm thấy đề mục chuẩn (PHẦN / CHƯƠNG / I. / 1. / 1.1. / Điều...) trong văn bản để lập Mục lục.";
                return false;
            }

            int detectedCount = headingMap.Count;
            bool updatedExisting = false;

            WordFormatterEngine.RunWithUndo(wordAppObj, "Tạo Mục lục tự động chuẩn NĐ 30", () =>
            {
                // Stays int.MaxValue if no heading was applied, so the check below fails and the
                // new TOC goes at document position 0.
                int firstHeadingIndex = int.MaxValue;
                for (int i = 1; i <= pCount; i++)
                {
                    try
                    {
                        dynamic para = doc.Paragraphs[i];
                        dynamic r = para.Range;
                        if ((bool)r.Information[wdWithInTable])
                        {
                            continue;
                        }

                        if (headingMap.TryGetValue(i, out int outlineLevelInt))
                        {
                            if (i < firstHeadingIndex)
                            {
                                firstHeadingIndex = i;
                            }

                            // Outline levels drive the TOC, so headings get their level and every
                            // other non-table paragraph is reset to body text (10), dropping stale
                            // levels. Bold (-1 is true in Word COM) applies only to levels 1 and
                            // 2.
                            para.OutlineLevel = outlineLevelInt;
                            r.Font.Name = "Times New Roman";
                            r.Font.Color = 0;
                            if (outlineLevelInt <= wdOutlineLevel2)
                            {
                                r.Font.Bold = -1;
                            }
                            para.KeepWithNext = -1;
                        }
                        else
                        {
                            para.OutlineLevel = wdOutlineLevelBodyText;
                        }
                    }
                    catch
                    {
                    }
                }

                // Restyled before any update so the regenerated entries pick up the new TOC
                // styles.
                ApplyStandardTocStyles(doc, config);

                // Only the first existing TOC is updated, in place. The early return skips the
                // title, the spacer and the page break.
                if ((int)doc.TablesOfContents.Count > 0)
                {
                    dynamic existingToc = doc.TablesOfContents[1];
                    existingToc.Update();
                    StyleTocRange(existingToc.Range, config);
                    updatedExisting = true;
                    return;
                }

                int tocStart = 0;
                if (firstHeadingIndex <= (int)doc.Paragraphs.Count)
                {
                    tocStart = (int)doc.Paragraphs[firstHeadingIndex].Range.Start;
                }

                // The title is inserted at the start of the first heading, and its trailing "\r"
                // makes it a separate paragraph. After the text is set, the range covers the
                // inserted title, so the formatting below applies only to it.
                dynamic titleRange = doc.Range(tocStart, tocStart);
                titleRange.Collapse(wdCollapseStart);
                titleRange.Text = "MỤC LỤC\r";
                titleRange.Font.Name = "Times New Roman";
                titleRange.Font.Size = config.BodyFontSizePt;
                titleRange.Font.Bold = -1;
                titleRange.Font.Italic = 0;
                titleRange.Font.Color = 0;
                titleRange.ParagraphFormat.Alignment = wdAlignParagraphCenter;
                titleRange.ParagraphFormat.FirstLineIndent = 0f;
                titleRange.ParagraphFormat.SpaceBefore = 6f;
                titleRange.ParagraphFormat.SpaceAfter = 8f;
                // Body-text level keeps the title out of its own table of contents.
                titleRange.ParagraphFormat.OutlineLevel = wdOutlineLevelBodyText;

                int titleEnd = (int)titleRange.End;
                // Adds an empty paragraph after the title. The TOC is then inserted at the same
                // position, into that paragraph, placing it between the title and the first
                // heading.
                dynamic spacerRange = doc.Range(titleEnd, titleEnd);
                spacerRange.Text = "\r";

                dynamic tocRange = doc.Range(titleEnd, titleEnd);
                // Built from outline levels 1–3 rather than heading styles, matching the levels
                // set in the first loop, with hyperlinked entries.
                dynamic toc = doc.TablesOfContents.Add(Range: tocRange, UseHeadingStyles: false, UpperHeadingLevel: 1, LowerHeadingLevel: 3, UseFields: false, TableID: Type.Missing, RightAlignPageNumbers: true, IncludePageNumbers: true, AddedStyles: "", UseHyperlinks: true, HidePageNumbersInWeb: true, UseOutlineLevels: true);
                toc.Update();
                StyleTocRange(toc.Range, config);

                // With 8 or more headings, a page break follows the TOC. Page numbers are
                // refreshed because the break shifts later pages. On failure the TOC is kept
                // without the break.
                if (detectedCount >= 8)
                {
                    try
                    {
                        int tocEnd = (int)toc.Range.End;
                        dynamic breakRange = doc.Range(tocEnd, tocEnd);
                        breakRange.Collapse(wdCollapseEnd);
                        breakRange.InsertBreak(wdPageBreak);
                        toc.UpdatePageNumbers();
                    }
                    catch
                    {
                    }
                }
            });

            headingCount = detectedCount;
            statusMessage = updatedExisting
                ? $"Đã cập nhật Mục lục tự động ({headingCount} đề mục, phông Times New Roman chuẩn NĐ 30)."
                : $"Đã tạo Mục lục tự động gồm {headingCount} đề mục (phông Times New Roman chuẩn NĐ 30).";

            return true;
        }

        private static void ApplyStandardTocStyles(dynamic doc, AddInConfig config)
        {
            // Clamps the body size to 13–14 pt: 12 becomes 13, 15 becomes 14, 13.5 stays 13.5. TOC
            // 2 and 3 use 0.5 pt less, are indented 0, 14 and 28 pt, and only TOC 1 is bold.
            float fontSize = Math.Max(13f, Math.Min(14f, config.BodyFontSizePt));
            int[] styleIds = new int[] { wdStyleTOC1, wdStyleTOC2, wdStyleTOC3 };
            for (int i = 0; i < styleIds.Length; i++)
            {
                try
                {
                    dynamic style = doc.Styles[styleIds[i]];
                    style.Font.Name = "Times New Roman";
                    style.Font.Size = (i == 0 ? fontSize : fontSize - 0.5f);
                    style.Font.Color = 0;
                    style.Font.Underline = 0;
                    style.Font.Italic = 0;
                    style.Font.Bold = (i == 0 ? -1 : 0);
                    style.ParagraphFormat.FirstLineIndent = 0f;
                    style.ParagraphFormat.LeftIndent = (float)i * 14f;
                    style.ParagraphFormat.SpaceBefore = (i == 0 ? 4f : 1.5f);
                    style.ParagraphFormat.SpaceAfter = 2f;
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Sets font name, colour and underline as direct formatting over the whole TOC range, on
        /// top of the styles. Errors are ignored.
        /// </summary>
        private static void StyleTocRange(dynamic tocRange, AddInConfig config)
        {
            try
            {
                tocRange.Font.Name = "Times New Roman";
                tocRange.Font.Color = 0;
                tocRange.Font.Underline = 0;
            }
            catch
            {
            }
        }
    }
}
