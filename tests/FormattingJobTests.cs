/*
 * Builds each test document with the Open XML SDK, opens it through WordStub.Application, runs one
 * engine job, then reads the result back from a second file. P and Tbl make the blocks, Open
 * writes them to a temporary .docx, SaveAndReopen writes the edited document out and opens that
 * copy in a fresh application, and Cell reads cell text without its end markers. Word's numeric
 * conventions appear throughout: -1 is true, sizes and margins are in points, and alignments and
 * line widths are Word enumeration values.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using W = DocumentFormat.OpenXml.Wordprocessing;
using Xunit;

namespace WordPRIRENIA0AddIn.Tests
{
    // Ribbon jobs of "Chuẩn hóa cốt lõi", "Trang & Định dạng", "Dọn sạch & Tiện ích" and "Biểu mẫu & Pháp lý",
    // run as Connect.OnRibbonAction calls them on a .docx made here, saved and reopened in the Word stand-in.
    public class FormattingJobTests
    {
        /// <summary>
        /// A "\f" line becomes a paragraph holding only a page break; any other text keeps its
        /// spaces exactly, because Space is set to Preserve.
        /// </summary>
        static W.Paragraph P(string text)
        {
            return new W.Paragraph(text == "\f" ? new W.Run(new W.Break { Type = W.BreakValues.Page })
                : new W.Run(new W.Text(text) { Space = SpaceProcessingModeValues.Preserve }));
        }

        /// <summary>
        /// Each inner array is one row and each string one cell holding a single paragraph; no
        /// widths or borders are set, so any found later were written by the job.
        /// </summary>
        static W.Table Tbl(params string[][] rows)
        {
            return new W.Table(rows.Select(r => new W.TableRow(r.Select(c => new W.TableCell(P(c))))));
        }

        /// <summary>
        /// A random temporary name keeps tests apart, and disposing the package before opening
        /// makes sure the file is complete on disk. The application comes back through app because
        /// engine methods take the application, not the document.
        /// </summary>
        static dynamic Open(out dynamic app, params OpenXmlElement[] blocks)
        {
            string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".docx");
            using (var pkg = WordprocessingDocument.Create(path, WordprocessingDocumentType.Document))
                pkg.AddMainDocumentPart().Document = new W.Document(new W.Body(blocks));
            app = new WordStub.Application();
            return app.Documents.Open(path);
        }

        static dynamic Open(out dynamic app, params string[] lines) { return Open(out app, lines.Select(P).ToArray()); }

        /// <summary>
        /// FileFormat 16 saves as a default .docx; opening the copy in a new application means
        /// nothing carries over from the first instance's memory.
        /// </summary>
        static dynamic SaveAndReopen(dynamic doc)
        {
            string saved = (string)doc.FullName + ".out.docx";
            doc.SaveAs2(FileName: saved, FileFormat: 16);
            return new WordStub.Application().Documents.Open(saved);
        }

        /// <summary>
        /// Cell text ends in a paragraph mark and the end-of-cell mark, both trimmed; inner
        /// paragraph marks stay, so a two-line cell compares as "line1\rline2".
        /// </summary>
        static string Cell(dynamic table, int r, int c) { return ((string)table.Cell(r, c).Range.Text).TrimEnd('\r', '\a'); }

        /// <summary>
        /// A config with a single agency profile; header, footer and stamp jobs take agency names,
        /// short code, place and signer from it, with no active profile name set.
        /// </summary>
        static AddInConfig Cfg()
        {
            var cfg = new AddInConfig();
            cfg.Profiles.Add(new AgencyProfile { ProfileName = "Sở", ParentAgency = "UBND TỈNH BẮC NINH", IssuingAgency = "SỞ NỘI VỤ",
                AgencyShortCode = "SNV", PlaceName = "Bắc Ninh", SignerTitle = "GIÁM ĐỐC", SignerName = "Nguyễn Văn A" });
            return cfg;
        }

        [Fact]
        public void SmartRestructure_GivesRawCongVanItsHeaderFooterPageAndFonts()
        {
            dynamic app;
            dynamic doc = Open(out app, "V/v đôn đốc nộp báo cáo", "Kính gửi: Các phòng, ban chuyên môn",
                "Sở Nội vụ đề nghị các đơn vị nộp báo cáo đúng hạn.", "Nơi nhận:", "- Như trên", "- Lưu: VT", "GIÁM ĐỐC", "Trần Văn B");

            // The input has no tables, so TablesFormattedCount stays 0 even though the job builds
            // header and footer tables; the genre comes from the "V/v" and "Kính gửi" lines.
            RestructureSummary summary = SmartRestructureEngine.RestructureAndFormatAll(app, Cfg());
            Assert.Equal("CONG_VAN", summary.DetectedGenre.GenreCode);
            Assert.True(summary.HeaderStandardized && summary.FooterStandardized);
            Assert.Equal(0, summary.TablesFormattedCount);
            Assert.Contains("Thể loại nhận diện tự động: Công văn", summary.BuildUserSummaryMessage());

            dynamic d = SaveAndReopen(doc);
            // The job builds two tables, the header block first and the footer block second.
            Assert.Equal(2, (int)d.Tables.Count);
            dynamic head = d.Tables[1], foot = d.Tables[2];
            Assert.Equal("UBND TỈNH BẮC NINH\rSỞ NỘI VỤ", Cell(head, 1, 1).TrimEnd('\r'));
            Assert.StartsWith("CỘNG HÒA XÃ HỘI CHỦ NGHĨA VIỆT NAM\rĐộc lập - Tự do - Hạnh phúc", Cell(head, 1, 2));
            // The subject line moves from the top of the body into the header's left column on the
            // second row.
            Assert.EndsWith("\rV/v đôn đốc nộp báo cáo", Cell(head, 2, 1));
            Assert.StartsWith("Bắc Ninh, ngày ", Cell(head, 2, 2));
            // Recipient lines gain punctuation: a semicolon after each middle line and a full stop
            // after the last.
            Assert.Equal("Nơi nhận:\r- Như trên;\r- Lưu: VT.", Cell(foot, 1, 1));
            // Four paragraph marks leave three empty paragraphs as signing space between the title
            // and the name.
            Assert.Equal("GIÁM ĐỐC\r\r\r\rTrần Văn B", Cell(foot, 1, 2));

            dynamic ps = d.PageSetup;
            // Margins are read in points and converted to millimetres (points / 72 * 25.4): for
            // example 85.04 pt becomes 30 mm, so the job set 20, 20, 30 and 15 mm.
            Assert.Equal(new[] { 20.0, 20.0, 30.0, 15.0 }, new object[] { ps.TopMargin, ps.BottomMargin, ps.LeftMargin, ps.RightMargin }.Select(v => Math.Round(Convert.ToDouble(v) / 72 * 25.4)));
            dynamic body = ((System.Collections.IEnumerable)d.Paragraphs).Cast<dynamic>().Single(p => ((string)p.Range.Text).StartsWith("Sở Nội vụ"));
            Assert.Equal("Times New Roman", (string)body.Range.Font.Name);
            Assert.Equal(14f, (float)body.Range.Font.Size);
            // 36 points is 1.27 cm of first-line indent, with the body set in 14 pt Times New
            // Roman.
            Assert.Equal(36f, (float)body.FirstLineIndent);
        }

        [Fact]
        public void InsertToc_PutsTitledContentsBeforeTheFirstHeading()
        {
            dynamic app;
            dynamic doc = Open(out app, "BÁO CÁO", "Kết quả công tác năm 2025", "I. KẾT QUẢ ĐẠT ĐƯỢC", "1. Công tác tổ chức",
                "Nội dung một.", "II. PHƯƠNG HƯỚNG", "Nội dung hai.");
            int headings; string msg;

            // The message is passed as the failure text; three headings count because the title
            // and its subtitle are not headings, while the "I.", "1." and "II." lines are.
            Assert.True(TableOfContentsService.BuildOrUpdateTableOfContents(app, Cfg(), out headings, out msg), msg);
            Assert.Equal(3, headings);

            dynamic d = SaveAndReopen(doc);
            var paras = ((System.Collections.IEnumerable)d.Paragraphs).Cast<dynamic>().ToList();
            // The contents block is inserted after the title lines and before the first heading,
            // under "MỤC LỤC", each entry being the heading text, a tab and its page number.
            Assert.Equal(new[] { "BÁO CÁO", "Kết quả công tác năm 2025", "MỤC LỤC", "I. KẾT QUẢ ĐẠT ĐƯỢC\t1", "1. Công tác tổ chức\t1", "II. PHƯƠNG HƯỚNG\t1" },
                paras.Take(6).Select(p => ((string)p.Range.Text).TrimEnd('\r')));
            // Roman-numbered headings go in TOC 1 and Arabic-numbered ones in TOC 2.
            Assert.Equal(new[] { "TOC 1", "TOC 2", "TOC 1" }, paras.Skip(3).Take(3).Select(p => (string)p.Range.Style.NameLocal));
            // Outline level 10 is body text, which filters out the contents entry with the same
            // text and finds the heading paragraph itself.
            dynamic heading = paras.First(p => (string)p.Range.Text == "1. Công tác tổ chức\r" && (int)p.OutlineLevel != 10);
            Assert.Equal(2, (int)heading.OutlineLevel);
            // Sections lettered A. to D. are no Roman headings.
            Assert.Empty(TableOfContentsService.ClassifyParagraphHeadings(new[] { "A. Kết quả", "B. Hạn chế", "C. Nguyên nhân", "D. Kiến nghị" }
                .Select((s, i) => new KeyValuePair<int, string>(i + 1, s)).ToList()));
        }

        [Fact]
        public void FormatTables_FitsBordersAndAlignsContentTablesOnly()
        {
            dynamic app;
            dynamic doc = Open(out app, P("Bảng kinh phí"),
                Tbl(new[] { "STT", "Nội dung", "Số tiền" }, new[] { "1", "Mua sắm", "1.200.000" }, new[] { "", "Tổng cộng", "1.200.000" }),
                P(""), Tbl(new[] { "Nơi nhận:", "GIÁM ĐỐC" }), P(""));

            // Only the content table counts; the two-cell signing table with "Nơi nhận:" is left
            // alone.
            Assert.Equal(1, WordFormatterEngine.FormatAdministrativeTables(app, Cfg()));

            dynamic d = SaveAndReopen(doc);
            dynamic t = d.Tables[1], sign = d.Tables[2];
            Assert.Equal(3, (int)t.Rows.Count);
            Assert.Equal("STT", Cell(t, 1, 1));
            // The first row repeats as a heading row on each page, and rows are not allowed to
            // split across pages.
            Assert.Equal(new[] { -1, 0 }, new[] { (int)t.Rows[1].HeadingFormat, (int)t.Rows.AllowBreakAcrossPages });
            // Width type 2 is percent, so 100 means full page width; row alignment 1 centres the
            // table; borders are on; inside line width 4 is the half-point line.
            Assert.Equal(new object[] { 2, 100f, 1, -1, 4 }, new object[] { Convert.ToInt32(t.PreferredWidthType), Convert.ToSingle(t.PreferredWidth), (int)t.Rows.Alignment, (int)t.Borders.Enable, (int)t.Borders.InsideLineWidth });
            Assert.Equal(13f, (float)t.Range.Font.Size);
            // In a data row the number column is centred, text is left-aligned and the amount is
            // right-aligned.
            Assert.Equal(new[] { 1, 0, 2 }, new[] { 1, 2, 3 }.Select(c => (int)t.Cell(2, c).Range.ParagraphFormat.Alignment));
            // The "Tổng cộng" row is bold.
            Assert.Equal(-1, (int)t.Cell(3, 2).Range.Font.Bold);
            // The signing table keeps its single row and gets no borders.
            Assert.Equal(new[] { 1, 0 }, new[] { (int)sign.Rows.Count, (int)sign.Borders.Enable });
        }

        [Fact]
        public void LandscapeTable_PutsTheTableInItsOwnLandscapeSection()
        {
            dynamic app;
            dynamic doc = Open(out app, P("Đoạn đầu"), Tbl(new[] { "STT", "Chỉ tiêu" }, new[] { "1", "Dân số" }), P("Đoạn cuối"));

            Assert.True(WordFormatterEngine.ConvertSelectedTableToLandscape(app, Cfg()));

            dynamic d = SaveAndReopen(doc);
            // Section breaks are placed before and after the table, giving three sections:
            // portrait, landscape, portrait.
            Assert.Equal(3, (int)d.Sections.Count);
            Assert.Equal(new[] { 0, 1, 0 }, new[] { 1, 2, 3 }.Select(i => (int)d.Sections[i].PageSetup.Orientation));
            dynamic land = d.Sections[2];
            Assert.Equal(1, (int)land.Range.Tables.Count);
            // 842 points is the 297 mm long side of A4, and 85 points is the 30 mm left margin.
            Assert.Equal(842.0, Math.Round(Convert.ToDouble(land.PageSetup.PageWidth)));
            Assert.Equal(85.0, Math.Round(Convert.ToDouble(land.PageSetup.LeftMargin)));
            Assert.StartsWith("Đoạn cuối", (string)d.Sections[3].Range.Text);
        }

        [Fact]
        public void DeleteBlankPages_DropsTrailingBreaksAndEmptyParagraphs()
        {
            dynamic app;
            dynamic doc = Open(out app, "Nội dung", "\f", "", "", "\f", "\f", "");
            // Statistic 2 counts pages: the text page, a page of two empty paragraphs, a page
            // ended by a break, and a last page with one empty paragraph.
            Assert.Equal(4, (int)doc.ComputeStatistics(2));

            // Three pages go, leaving only the text page.
            Assert.Equal(3, WordFormatterEngine.DeleteBlankPages(app));

            dynamic d = SaveAndReopen(doc);
            Assert.Equal(1, (int)d.ComputeStatistics(2));
            Assert.Equal("Nội dung", ((string)d.Content.Text).TrimEnd('\r'));
        }

        [Fact]
        public void QuocHieu_BuildsHeaderFromActiveProfileAndStandard()
        {
            dynamic app;
            dynamic doc = Open(out app, "Kính gửi: Sở Tài chính", "Nội dung.");
            AddInConfig cfg = Cfg();
            cfg.ActiveStandard = DocumentStandardType.HD05_Dang; // as btnStdHD05 keeps it

            WordFormatterEngine.InsertStandardHeaderBlock(app, cfg);

            dynamic d = SaveAndReopen(doc);
            dynamic t = d.Tables[1];
            // The header table starts at position 0, above the existing paragraphs.
            Assert.Equal(0, (int)t.Range.Start);
            Assert.Equal("UBND TỈNH BẮC NINH\rSỞ NỘI VỤ", Cell(t, 1, 1).TrimEnd('\r'));
            // The HD05_Dang standard puts the party heading in the top right instead of the
            // national heading.
            Assert.Equal("ĐẢNG CỘNG SẢN VIỆT NAM", Cell(t, 1, 2));
            // The number line keeps dots for the number, then the type code and the profile's
            // AgencyShortCode after the slash.
            Assert.Equal("Số ...-CV/SNV", Cell(t, 2, 1));
            Assert.StartsWith("Bắc Ninh, ngày ", Cell(t, 2, 2));
            // The original paragraphs follow the table unchanged and in order.
            Assert.Contains("\rKính gửi: Sở Tài chính\rNội dung.\r", (string)d.Content.Text);
        }

        [Fact]
        public void Appendix_StartsANewSectionWithLabelAndTitle()
        {
            dynamic app;
            dynamic doc = Open(out app, "Nội dung chính.");

            WordFormatterEngine.InsertAppendixSection(app, Cfg(), "Phụ lục I");

            dynamic d = SaveAndReopen(doc);
            Assert.Equal(2, (int)d.Sections.Count);
            // The original text stays in the first section; the second section opens with the
            // label and then a placeholder title paragraph.
            Assert.StartsWith("Nội dung chính.", (string)d.Sections[1].Range.Text);
            dynamic label = d.Sections[2].Range.Paragraphs[1];
            Assert.Equal("Phụ lục I\r", (string)label.Range.Text);
            Assert.Equal("TÊN PHỤ LỤC (CHỮ IN HOA, ĐẬM)\r", (string)d.Sections[2].Range.Paragraphs[2].Range.Text);
            // The label is centred (1) and bold (-1).
            Assert.Equal(new[] { 1, -1 }, new[] { (int)label.Alignment, (int)label.Range.Font.Bold });
        }

        [Fact]
        public void Stamps_PutABoxedMarkAtTheCursorAndACopyBlockAtTheEnd()
        {
            dynamic app;
            dynamic doc = Open(out app, "Nội dung chính.", "Đoạn hai.");
            AddInConfig cfg = Cfg();

            // The cursor at the very start puts the urgency stamp there; Content.End - 1 places
            // the second cursor before the final paragraph mark, at the document end.
            doc.Range(0, 0).Select();
            TemplateLibraryService.InsertStampOrCopyMark(app, StampKind.HoaToc, cfg);
            doc.Range(doc.Content.End - 1, doc.Content.End - 1).Select();
            TemplateLibraryService.InsertStampOrCopyMark(app, StampKind.SaoY, cfg);

            dynamic d = SaveAndReopen(doc);
            dynamic stamp = d.Tables[1], copy = d.Tables[2];
            Assert.Equal(0, (int)stamp.Range.Start);
            Assert.Equal("HỎA TỐC", Cell(stamp, 1, 1));
            // The stamp box has a single-line outside border of width 8 (1 point) and bold text.
            Assert.Equal(new[] { 1, 8, -1 }, new[] { (int)stamp.Borders.OutsideLineStyle, (int)stamp.Borders.OutsideLineWidth, (int)stamp.Range.Font.Bold });
            Assert.Equal("SỞ NỘI VỤ", Cell(copy, 1, 1).TrimEnd('\r'));
            // The copy block's right cell holds the heading, a number with the SY code and the
            // agency short code, place and a date with two-digit day and month, the signer title,
            // three empty paragraphs and the profile's signer name.
            Assert.Matches(@"^SAO Y\rSố: \.\.\./SY-SNV\rBắc Ninh, ngày \d\d tháng \d\d năm \d{4}\rGIÁM ĐỐC\r\r\r\rNguyễn Văn A$", Cell(copy, 1, 2));
            // The original paragraphs lie between the two tables; TrimStart allows for empty
            // paragraphs left after the stamp.
            Assert.StartsWith("Nội dung chính.\rĐoạn hai.\r", ((string)d.Range(stamp.Range.End, copy.Range.Start).Text).TrimStart('\r'));
        }

        [Fact]
        public void HeaderAndFooterLines_SplitColumnsAndKeepSignerPrefixes()
        {
            // Turns lines into pairs of a 1-based paragraph index and text, as the analysers take
            // them.
            Func<string[], List<KeyValuePair<int, string>>> lines = a => a.Select((s, i) => new KeyValuePair<int, string>(i + 1, s)).ToList();
            StandardSpec spec = DocumentStandards.GetSpec(DocumentStandardType.PRIRENIA0_HanhChinh);

            // The left and right columns are split on a tab or a run of spaces, the en dashes
            // become hyphens, and the short date with a trailing full stop becomes the long form
            // with a two-digit day.
            ExtractedHeaderInfo h = SmartRestructureEngine.AnalyzeMessyHeaderLines(lines(new[] { "ỦY BAN NHÂN DÂN\tCỘNG HÒA XÃ HỘI CHỦ NGHĨA VIỆT NAM",
                "HUYỆN AN BÌNH   Độc lập – Tự do – Hạnh phúc", "Số: 12/UBND-VP\tAn Bình, ngày 3/4/2025.", "V/v nộp báo cáo", "SỞ Y TẾ" }), spec, Cfg().GetActiveProfile(), null);
            Assert.Equal(new[] { "ỦY BAN NHÂN DÂN", "HUYỆN AN BÌNH", "Độc lập - Tự do - Hạnh phúc", "Số: 12/UBND-VP", "An Bình, ngày 03 tháng 4 năm 2025" },
                new[] { h.ParentAgency, h.IssuingAgency, h.TopRightLine2, h.NumberLine, h.DateLine });
            // Only the first three paragraphs are consumed; the subject line and the last agency
            // line stay in the body.
            Assert.Equal(new[] { 1, 2, 3 }, h.ConsumedParagraphIndices);

            // Signer prefixes (TM., KT., TL.) end in a dot; the block starts at them.
            ExtractedFooterInfo jammed = SmartRestructureEngine.AnalyzeMessyFooterLines(lines(new[] { "Nội dung.", "Nơi nhận:\tTM. ỦY BAN NHÂN DÂN",
                "- Như trên;\tKT. CHỦ TỊCH", "- Lưu: VT.", "PHÓ CHỦ TỊCH", "", "Lê Văn C" }));
            // Tab-split lines are divided by column: left parts join the recipients and right
            // parts the signer block, and the empty paragraph is not kept as a signer line.
            Assert.Equal(new[] { "Nơi nhận:", "- Như trên;", "- Lưu: VT." }, jammed.RecipientLines);
            Assert.Equal(new[] { "TM. ỦY BAN NHÂN DÂN", "KT. CHỦ TỊCH", "PHÓ CHỦ TỊCH", "Lê Văn C" }, jammed.SignerLines);
            ExtractedFooterInfo bare = SmartRestructureEngine.AnalyzeMessyFooterLines(lines(new[] { "Nội dung.", "TL. GIÁM ĐỐC", "CHÁNH VĂN PHÒNG", "Lê D" }));
            Assert.Equal(new[] { "TL. GIÁM ĐỐC", "CHÁNH VĂN PHÒNG", "Lê D" }, bare.SignerLines);
            // With no "Nơi nhận:" line, the block starts at the prefixed line, so the body
            // paragraph before it stays unconsumed.
            Assert.Equal(new[] { 2, 3, 4 }, bare.ConsumedParagraphIndices);
            // A recipient without a dash, before any signer line, is kept with the recipients.
            Assert.Equal(new[] { "Nơi nhận:", "Sở Nội vụ;" }, SmartRestructureEngine.AnalyzeMessyFooterLines(lines(new[] { "Nơi nhận:", "Sở Nội vụ;", "GIÁM ĐỐC", "Lê E" })).RecipientLines);
        }
    }
}
