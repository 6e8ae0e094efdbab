/*
 * Checks text rules without opening any document: legacy Vietnamese font detection and conversion
 * to Unicode, money figures and their words, the figure/words cross-check, genre detection from
 * opening lines, and the syllable checker. Each Fact calls static engine methods on literal
 * strings and compares exact results, so any change in wording, separators or spacing shows up
 * here.
 */
using System.Collections.Generic;
using WordPRIRENIA0AddIn;
using Xunit;

namespace WordPRIRENIA0AddIn.Tests
{
    public class EngineRuleTests
    {
        [Fact]
        public void Tcvn3AndVniTables_GiveUnicode()
        {
            // Detection goes by the font name alone: the ".Vn" name gives Tcvn3, the same name
            // with a trailing H gives the capitals variant Tcvn3Upper, a "VNI-" name gives Vni,
            // and an ordinary font gives None.
            Assert.Equal(LegacyEncodingType.Tcvn3, VietnameseEncodingConverter.DetectEncodingFromFont(".VnTime"));
            Assert.Equal(LegacyEncodingType.Tcvn3Upper, VietnameseEncodingConverter.DetectEncodingFromFont(".VnTimeH"));
            Assert.Equal(LegacyEncodingType.Vni, VietnameseEncodingConverter.DetectEncodingFromFont("VNI-Times"));
            Assert.Equal(LegacyEncodingType.None, VietnameseEncodingConverter.DetectEncodingFromFont("Times New Roman"));

            Assert.Equal("Cộng hoà xã hội chủ nghĩa Việt Nam. Độc lập - Tự do - Hạnh phúc; được, mới, cơ quan, dân, năm, ưu tiên, có, sẽ, cần, kỳ, tên, Uỷ ban",
                VietnameseEncodingConverter.ConvertToUnicode("Céng hoµ x· héi chñ nghÜa ViÖt Nam. §éc lËp - Tù do - H¹nh phóc; ®\u00ADîc, míi, c¬ quan, d©n, n¨m, \u00ADu tiªn, cã, sÏ, cÇn, kú, tªn, Uû ban", LegacyEncodingType.Tcvn3));
            // With Tcvn3Upper the result is in capitals, although the input characters look
            // lower-case.
            Assert.Equal("CỘNG HÒA", VietnameseEncodingConverter.ConvertToUnicode("céng hßa", LegacyEncodingType.Tcvn3Upper));
            Assert.Equal("Cộng hòa xã hội chủ nghĩa Việt Nam. Độc lập - Tự do - Hạnh phúc; người, năm, đồng, QUYẾT ĐỊNH, ỵ, ỉ",
                VietnameseEncodingConverter.ConvertToUnicode("Coäng hoøa xaõ hoäi chuû nghóa Vieät Nam. Ñoäc laäp - Töï do - Haïnh phuùc; ngöôøi, naêm, ñoàng, QUYEÁT ÑÒNH, yî, æ", LegacyEncodingType.Vni));
        }

        [Fact]
        public void MoneyReading_HandlesThousandsAndDecimalSeparators()
        {
            decimal v; string unit;
            // Dots between groups of three digits are thousands separators, and the word after the
            // figure comes back as the unit.
            Assert.True(VietnameseNumberToWords.TryParseMoneyAmount("2.345.000 đồng", out v, out unit));
            Assert.Equal(2345000m, v);
            Assert.Equal("đồng", unit);
            Assert.True(VietnameseNumberToWords.TryParseMoneyAmount("2,345,000", out v, out unit));
            Assert.Equal(2345000m, v);
            // With both separators present, the dots count as thousands and the comma as the
            // decimal mark: 1.500,5 gives 1500.5, read after "phẩy".
            Assert.True(VietnameseNumberToWords.TryParseMoneyAmount("1.500,5 đồng", out v, out unit));
            Assert.Equal(1500.5m, v);
            Assert.Equal("một nghìn năm trăm phẩy năm đồng", VietnameseNumberToWords.ConvertMoneyToWords(v, "đồng"));
            Assert.Equal("hai triệu ba trăm bốn mươi lăm nghìn đồng", VietnameseNumberToWords.ConvertMoneyToWords(2345000m, "đồng"));
            // A zero hundreds digit inside a later group is spoken: in 15 075 000 the 075 group
            // reads "không trăm bảy mươi lăm nghìn".
            Assert.Equal("mười lăm triệu không trăm bảy mươi lăm nghìn đồng", VietnameseNumberToWords.ConvertMoneyToWords(15075000m, "đồng"));
            // A zero tens digit becomes "lẻ": the 005 group of 1 005 000 reads "không trăm lẻ năm
            // nghìn".
            Assert.Equal("một triệu không trăm lẻ năm nghìn đồng", VietnameseNumberToWords.ConvertMoneyToWords(1005000m, "đồng"));
            // An all-zero group is skipped: 1 000 005 has no thousands words, while its last group
            // 005 still reads "không trăm lẻ năm".
            Assert.Equal("một triệu không trăm lẻ năm đồng", VietnameseNumberToWords.ConvertMoneyToWords(1000005m, "đồng"));
            Assert.Equal("một nghìn tỷ đồng", VietnameseNumberToWords.ConvertMoneyToWords(1000000000000m, "đồng"));

            // The selection reader turns commas into spaces before looking for a decimal part.
            string words;
            Assert.True(VietnameseNumberToWords.TryFormatSelectionMoneyInParens("2,345,000 đồng", out words));
            Assert.Equal("(hai triệu ba trăm bốn mươi lăm nghìn đồng)", words);
        }

        [Fact]
        public void CrossCheck_ReportsWordsThatDisagreeWithTheFigure()
        {
            // Paragraphs are keyed by paragraph index. The first figure agrees with its words; the
            // second figure is 1 200 000 while its words say 1 250 000, so only paragraph 2 is
            // reported, and the suggestion is the words for the figure.
            var paras = new List<KeyValuePair<int, string>>
            {
                new KeyValuePair<int, string>(1, "Tổng kinh phí 2.345.000 đồng (Bằng chữ: hai triệu ba trăm bốn mươi lăm nghìn đồng)."),
                new KeyValuePair<int, string>(2, "Tạm ứng 1.200.000 đồng (một triệu hai trăm năm mươi nghìn đồng)."),
            };
            List<CrossCheckIssue> issues = CrossCheckValidator.AnalyzeTextAndRefs(paras);
            CrossCheckIssue issue = Assert.Single(issues);
            Assert.Equal(2, issue.ParagraphIndex);
            Assert.Equal("một triệu hai trăm nghìn đồng", issue.SuggestedText);
        }

        [Fact]
        public void GenreDetection_ReadsTypeLineNumberAndLessonPlan()
        {
            Assert.Equal("TO_TRINH", SmartRestructureEngine.DetectDocumentGenre(new[] { "UBND TỈNH A", "TỜ TRÌNH", "Về việc xin kinh phí" }).GenreCode);
            // With no type line, the "QĐ" in the number symbol gives the decision genre, and
            // HasExplicitDocType stays false because the genre was inferred.
            DetectedGenreInfo byNumber = SmartRestructureEngine.DetectDocumentGenre(new[] { "Số: 12/QĐ-UBND", "Căn cứ Luật Tổ chức chính quyền địa phương;" });
            Assert.Equal("QUYET_DINH", byNumber.GenreCode);
            Assert.False(byNumber.HasExplicitDocType);
            Assert.Equal(DocumentStandardType.CV5512_GiaoAn, SmartRestructureEngine.DetectDocumentGenre(new[] { "KẾ HOẠCH BÀI DẠY", "Môn: Toán" }).Standard);
            Assert.True(SmartRestructureEngine.DetectDocumentGenre(new[] { "V/v báo cáo số liệu", "Kính gửi: Sở Nội vụ" }).IsCongVan);
        }

        [Fact]
        public void SyllableChecker_FlagsBrokenSyllablesOnly()
        {
            // Accepted words include rare valid syllables, a proper name, an abbreviation, a
            // foreign word and the older tone placement in "hoà".
            foreach (string w in new[] { "người", "quyết", "khuỷu", "nghiêng", "Đắk", "NĐ", "email", "hoà" })
                Assert.True(VietnameseSyllableChecker.IsValidVietnameseOrKnownWord(w), w);
            // Rejected: a doubled final letter, a stray final letter, two tone marks in one
            // syllable, and the capitalised doubled form.
            foreach (string w in new[] { "Việtt", "nhàf", "tóà", "VIỆTT" })
                Assert.False(VietnameseSyllableChecker.IsValidVietnameseOrKnownWord(w), w);
        }
    }
}
