/*
 * Checks the review rules through their static entry points: the numbering order of chapters,
 * articles, clauses and points; spelling and capital fixes; outdated legal citations;
 * cross-references and table totals; and the paragraph alignment between two drafts. Two helpers
 * turn plain strings into the 1-based index and text pairs the validators take. They also flatten
 * findings into "CODE@index" strings, so one assertion checks both which rules fired and on which
 * paragraph. Each test compares against exact codes, texts or suggestions, so a change in a rule's
 * wording or offsets shows up here.
 */
using System.Collections.Generic;
using System.Linq;
using WordPRIRENIA0AddIn;
using Xunit;

namespace WordPRIRENIA0AddIn.Tests
{
    // Rules the review jobs rest on: numbering order, spelling and capitals, cross-checks and the
    // paragraph alignment of the draft comparison.
    public class ReviewRuleTests
    {
        /// <summary>
        /// Pairs each paragraph with its 1-based position, so the first string gets index 1 and the
        /// positions counted in the test comments match the findings.
        /// </summary>
        static List<KeyValuePair<int, string>> Numbered(params string[] paras)
        {
            return paras.Select((p, i) => new KeyValuePair<int, string>(i + 1, p)).ToList();
        }

        /// <summary>
        /// Joins findings in the order returned, so assertions on this string also fix the order in
        /// which a validator reports them.
        /// </summary>
        static string Codes(IEnumerable<TextFinding> findings)
        {
            return string.Join(" ", findings.Select(f => f.RuleCode + "@" + f.ParagraphIndex));
        }

        [Fact]
        public void Structure_ReportsEachBreakOnce_ResyncsAndIgnoresNumbersBeforeTheFirstArticle()
        {
            // Paragraph 1 has a number but comes before any article. At 11 the clause jumps from 1
            // to 3, so "2." is suggested. At 13 "c)" follows "a)", so "b)" is suggested, and the
            // check carries on from "c)", leaving "d)" at 14 unreported. "Điều 3" at 16 resyncs
            // the same way, so "Điều 4" at 19 passes, while its repeat at 20 is reported.
            var findings = StructureValidator.ValidateSequence(Numbered(
                "3. Mục tiêu chung",                 // before any article: not checked
                "CHƯƠNG I", "Điều 1. Phạm vi", "1. Khoản một", "a) điểm a", "b) điểm b", "c) điểm c", "d) điểm d", "đ) điểm đ", "e) điểm e",
                "3. Khoản nhảy",                     // 2 expected
                "a) điểm a", "c) điểm nhảy", "d) điểm d", "f) không có trong bảng chữ",
                "Điều 3. Nhảy điều",                 // 2 expected
                "1. Khoản mới", "CHƯƠNG III", "Điều 4. Tiếp", "Điều 4. Trùng"));
            // Clause 1 under the new article at 17 is not flagged, and "CHƯƠNG III" directly after
            // "CHƯƠNG I" is reported at 18.
            Assert.Equal("STRUCT_CLAUSE_SEQ@11 STRUCT_POINT_SEQ@13 STRUCT_POINT_CHAR@15 STRUCT_ARTICLE_SEQ@16 STRUCT_CHAPTER_SEQ@18 STRUCT_ARTICLE_SEQ@20", Codes(findings));
            // Suggestions line up with the codes above; the letter finding for "f)" has none.
            Assert.Equal(new[] { "2.", "b)", null, "Điều 2", "CHƯƠNG II", "Điều 5" }, findings.Select(f => f.SuggestedText));
            // XIV reads 10 + (5 − 1) = 14, and 49 is written as XL (40) followed by IX (9).
            Assert.Equal(14, StructureValidator.RomanToInt("XIV"));
            Assert.Equal("XLIX", StructureValidator.IntToRoman(49));
        }

        [Fact]
        public void SpellAndCase_FindingsPointAtTheirText_AndSafeFixesApplyThem()
        {
            // One paragraph holding a double space, a repeated word, a misspelling, a space before
            // ",", no space after "5.", a lower-case "điều", an old tone spelling, an unpadded
            // date and a sentence start after "TP.".
            string text = "Sở  đã đã xử dụng kinh phí , theo điều 5.tháng sau uỷ ban nhân dân tỉnh họp ngày 5 tháng 03 năm 2024. hồ sơ gửi TP. Hà Nội.";
            List<TextFinding> findings = VietnameseSpellAndCaseChecker.AnalyzeParagraph(text + "\r", 7, "", ToneStyle.Classic);
            // Offsets count into the text without the trailing "\r"; zero-length findings and
            // UNICODE_NFC are left out of this check.
            foreach (TextFinding f in findings.Where(f => f.Length > 0 && f.RuleCode != "UNICODE_NFC"))
                Assert.Equal(f.OriginalText, text.Substring(f.StartOffset, f.Length));
            // Every finding carries the index passed in, here 7.
            Assert.All(findings, f => Assert.Equal(7, f.ParagraphIndex));
            var byCode = findings.ToLookup(f => f.RuleCode);
            Assert.Equal("sử dụng", byCode["SPELL_DICT"].Single().SuggestedText);
            Assert.Equal("đã", byCode["DUP_WORD"].Single().SuggestedText);
            Assert.Equal("Điều 5", byCode["PRIRENIA0_UNIT_CAP"].Single().SuggestedText);
            Assert.Equal("Ủy ban nhân dân", byCode["PRIRENIA0_PROPER_NAME"].Single().SuggestedText);
            // The day "5" gains a leading zero and the month "03" loses one.
            Assert.Equal("ngày 05 tháng 3 năm 2024", byCode["PRIRENIA0_DATE"].Single().SuggestedText);
            Assert.Equal(new[] { "H" }, byCode["SENTENCE_CAP"].Select(f => f.SuggestedText));   // not after "TP."
            Assert.Single(byCode["MULTI_SPACE"]);
            Assert.Single(byCode["SPACE_BEFORE_PUNCT"]);
            Assert.Single(byCode["SPACE_AFTER_PUNCT"]);

            // The fixes drop the repeated "đã" and the double space, move the comma, add the space
            // after "5." and also capitalise "Tháng", though the only SENTENCE_CAP finding is for
            // "hồ"; the trailing "\r" is kept.
            Assert.Equal("Sở đã sử dụng kinh phí, theo Điều 5. Tháng sau Ủy ban nhân dân tỉnh họp ngày 05 tháng 3 năm 2024. Hồ sơ gửi TP. Hà Nội.\r",
                VietnameseSpellAndCaseChecker.ApplyAllSafeFixes(text + "\r", "", ToneStyle.Classic));
            // The modern tone style keeps its own tone places; a right phrase and a web address stay as typed.
            const string modern = "Uỷ ban nhân dân tỉnh nắm sát thực tế về văn hoá, xem www.chinhphu.vn.\r";
            Assert.Empty(VietnameseSpellAndCaseChecker.AnalyzeParagraph(modern, 1, "", ToneStyle.Modern));
            Assert.Equal(modern, VietnameseSpellAndCaseChecker.ApplyAllSafeFixes(modern, "", ToneStyle.Modern));

            // Casing follows what was typed; all-caps headings skip the dictionary; list items after
            // ':' keep their lower-case start and a capital after a dash is only a hint.
            Assert.Equal("Xử lý", VietnameseSpellAndCaseChecker.AnalyzeParagraph("Xử lý. Sử lý hồ sơ", 1, "", ToneStyle.Classic).Single(f => f.RuleCode == "SPELL_DICT").SuggestedText);
            // The same misspelling in capitals yields no dictionary finding.
            Assert.DoesNotContain(VietnameseSpellAndCaseChecker.AnalyzeParagraph("SỬ LÝ HỒ SƠ", 1, "", ToneStyle.Classic), f => f.RuleCode == "SPELL_DICT");
            // The third argument holds "Kính gửi:"; a plain list line after it yields no findings
            // at all, not even for its lower-case start.
            Assert.Empty(VietnameseSpellAndCaseChecker.AnalyzeParagraph("các phòng chuyên môn;", 2, "Kính gửi:", ToneStyle.Classic));
            TextFinding hint = VietnameseSpellAndCaseChecker.AnalyzeParagraph("- Các phòng chuyên môn;", 2, "Kính gửi:", ToneStyle.Classic).Single();
            Assert.Equal("PRIRENIA0_AFTER_COLON_LOWER", hint.RuleCode);
            Assert.False(hint.CanAutoFix);
        }

        [Fact]
        public void OutdatedLaws_CitedByNumberOrByDate_AreMatchedWhole()
        {
            // The second argument is null here. Each match spans the law name plus its number or
            // its date, without "Căn cứ" or the closing ";".
            List<OutdatedCitationFinding> found = LegalBasisService.ScanOutdatedCitations(Numbered(
                "Căn cứ Luật Đất đai số 45/2013/QH13;", "Căn cứ Luật Đấu thầu ngày 26 tháng 11 năm 2013;"), null);
            Assert.Equal(new[] { "Luật Đất đai số 45/2013/QH13", "Luật Đấu thầu ngày 26 tháng 11 năm 2013" }, found.Select(f => f.MatchedText));
        }

        [Fact]
        public void CrossCheck_ReferencesAndTableTotals()
        {
            List<CrossCheckIssue> refs = CrossCheckValidator.AnalyzeTextAndRefs(Numbered(
                "Điều 1. Phạm vi",
                "Thực hiện theo Điều 1 và theo Điều 4 của Quyết định này.",
                "Áp dụng theo Điều 7 Luật Đất đai năm 2024.",
                "Mẫu biểu kèm theo Phụ lục II.",
                "Số liệu tại Phụ lục I.",
                "PHỤ LỤC I",
                "Tạm ứng 1.500.000 đồng (một triệu năm trăm ngàn đồng chẵn)."));
            // Only the missing "Điều 4" and "Phụ lục II" are reported, each with the words before
            // it. "Điều 7" names another law, and "PHỤ LỤC I" in capitals satisfies "Phụ lục I".
            // The amount in figures and in words agree, so paragraph 7 adds nothing.
            Assert.Equal(new[] { "2:theo Điều 4", "4:kèm theo Phụ lục II" }, refs.Select(r => r.ParagraphIndex + ":" + r.OriginalText));
            Assert.All(refs, r => Assert.False(r.CanAutoFix));

            // Row 2 holds bracketed column numbers; the first subtotal at row 5 still passes with
            // it present.
            string[,] cells =
            {
                { "STT", "Nội dung", "Kinh phí" },
                { "(1)", "(2)", "(3)" },
                { "1", "Hạng mục A", "1.500.000" },
                { "2", "Hạng mục B", "2.000.000" },
                { "", "Cộng", "3.500.000" },
                { "3", "Hạng mục C", "500.000" },
                { "", "Cộng", "600.000" },
                { "", "Tổng cộng", "4.100.000" },
            };
            // The arguments are the table number, the cells and the row and column counts. Row 7
            // states 600.000, but only row 6 (500.000) lies after the subtotal at row 5. The grand
            // total 4.100.000 equals the subtotals as written, 3.500.000 + 600.000, and is not
            // flagged, although the items add to 4.000.000.
            CrossCheckIssue total = Assert.Single(CrossCheckValidator.AnalyzeTableMatrix(2, cells, 8, 3));
            // Rows and columns in the label count from 1.
            Assert.Equal("Bảng 2 (Dòng 7, Cột 3)", total.LocationLabel);
            Assert.Equal("500.000", total.SuggestedText);

            decimal v;
            // Dots group thousands and a comma marks decimals, so "1.234,5" is 1234.5; a leading
            // minus and a trailing "đ" are accepted.
            Assert.True(CrossCheckValidator.TryParseTableNumber("1.234,5", out v) && v == 1234.5m);
            Assert.True(CrossCheckValidator.TryParseTableNumber("-2,5 đ", out v) && v == -2.5m);
            // A value containing "/" and a bare dash are not read as numbers.
            Assert.False(CrossCheckValidator.TryParseTableNumber("12/2023", out v));
            Assert.False(CrossCheckValidator.TryParseTableNumber("-", out v));
        }

        [Fact]
        public void DraftAlignment_IgnoresSpacing_KeepsHeadingContext_AndLongDraftsStillMatch()
        {
            // The old draft has a double space in "Phạm  vi" and a trailing empty paragraph;
            // neither yields a row.
            var oldParas = new List<string> { "Điều 1. Phạm  vi", "Nội dung A.", "Điều 2. Hiệu lực", "Nội dung B.", "" };
            var newParas = new List<string> { "Điều 1. Phạm vi", "Nội dung A.", "Điều 2. Hiệu lực", "Nội dung B sửa." };
            DraftDiffRow row = Assert.Single(DraftCompareService.CompareParagraphs(oldParas, newParas));
            // The context is the nearest heading above the changed paragraph, not the first
            // heading of the draft.
            Assert.Equal("Điều 2. Hiệu lực", row.SectionContext);
            Assert.Equal("Nội dung B.", row.OldText);

            // Over 900,000 cells the alignment goes window by window and still finds the one change.
            List<string> longOld = Enumerable.Range(1, 1000).Select(i => "Đoạn " + i).ToList();
            // 1000 old by 1001 new paragraphs gives 1,001,000 cells, above the window limit.
            List<string> longNew = longOld.Select(p => p == "Đoạn 500" ? "Đoạn 500 sửa" : p).ToList();
            longNew.Insert(800, "Đoạn chèn");
            var rows = DraftCompareService.CompareParagraphs(longOld, longNew);
            // Rows come in document order; the inserted paragraph has no old text, shown as
            // "(Không có)".
            Assert.Equal(new[] { "Sửa đổi:Đoạn 500", "Bổ sung:(Không có)" }, rows.Select(r => r.ChangeType + ":" + r.OldText));
        }
    }
}
