/*
 * Audits the active Word document against the layout rules of the selected standard (page size and
 * margins, page numbering, heading lines, fonts, spacing, spelling and structure) and returns an
 * AuditReport. Every section's page setup is checked first, then the first header, then the
 * heading lines in the whole text. A single pass over the paragraphs feeds counters, findings and
 * a sequence list for StructureValidator. Pass counts over eight weighted checks are kept apart
 * from a 0–100 score built from per-group deductions. A label from SmartRestructureEngine's genre
 * detection goes into the summary line.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace WordPRIRENIA0AddIn
{
    #region Word Formatter Engine

    public static partial class WordFormatterEngine
    {
        /// <summary>
        /// Kiểm tra tài liệu theo thể thức NĐ 30: khổ giấy A4 và lề trang, số trang, tiêu đề, phông chữ, cỡ chữ,
        /// khoảng cách đoạn, chính tả và cấu trúc; trả về danh sách lưu ý và điểm đánh giá.
        /// </summary>

        public static AuditReport AuditDocument(dynamic wordAppObj, AddInConfig config)
        {
            // The report is created before the document lookup so that the early return still
            // carries a summary message.
            AuditReport report = new AuditReport();
            dynamic doc = GetActiveDocument(wordAppObj);

            if (doc == null)
            {
                report.SummaryText = "Chưa có tài liệu nào đang mở trong Word.";
                return report;
            }

            // total and passed only feed TotalChecks and PassedChecks; ComplianceScore is computed
            // separately from deductions.
            int total = 0;
            int passed = 0;

            // 1. Kiểm tra khổ giấy và lề trang (NĐ 30/2020)
            int sectionCount = (int)doc.Sections.Count;
            // One flag covers every section and all five page rules, so a single bad margin in any
            // section fails the whole two-point page check.
            bool allPagesCompliant = true;
            for (int i = 1; i <= sectionCount; i++)
            {
                dynamic pageSetup = doc.Sections[i].PageSetup;
                // Values are converted to millimetres before comparison, so every threshold below
                // is in mm.
                float pageWidth = PointsToMm((float)pageSetup.PageWidth);
                float pageHeight = PointsToMm((float)pageSetup.PageHeight);
                float topMargin = PointsToMm((float)pageSetup.TopMargin);
                float bottomMargin = PointsToMm((float)pageSetup.BottomMargin);
                float leftMargin = PointsToMm((float)pageSetup.LeftMargin);
                float rightMargin = PointsToMm((float)pageSetup.RightMargin);

                // Khổ giấy A4: 210 x 297 mm (cho phép sai số nhỏ ±2mm)
                bool isA4Portrait = Math.Abs(pageWidth - 210f) <= 2.0f && Math.Abs(pageHeight - 297.0f) <= 2.0f;
                // Either orientation is accepted with ±2 mm tolerance; for example 209 x 297.5 mm
                // passes as portrait and 297 x 210 mm passes as landscape.
                bool isA4Landscape = Math.Abs(pageWidth - 297f) <= 2.0f && Math.Abs(pageHeight - 210.0f) <= 2.0f;

                if (!(isA4Portrait || isA4Landscape))
                {
                    allPagesCompliant = false;
                    report.Findings.Add(new TextFinding
                    {
                        Category = IssueCategory.PageAndMargin,
                        Severity = IssueSeverity.Error,
                        ParagraphIndex = 0,
                        RuleCode = "PAGE_A4",
                        Description = $"Phần {i}: Khổ giấy hiện tại ({pageWidth:0.#} x {pageHeight:0.#} mm) chưa phải chuẩn A4 (210 x 297 mm).",
                        CanAutoFix = true
                    });
                }

                // Lề trên: 20-25 mm
                if (topMargin < 19.5f || topMargin > 25.5f)
                {
                    // Each margin range is widened by 0.5 mm on both ends, so a 19.6 mm top margin
                    // passes while 19.4 mm is reported.
                    allPagesCompliant = false;
                    report.Findings.Add(new TextFinding
                    {
                        Category = IssueCategory.PageAndMargin,
                        Severity = IssueSeverity.Error,
                        ParagraphIndex = 0,
                        RuleCode = "MARGIN_TOP",
                        Description = $"Phần {i}: Lề trên ({topMargin:0.#} mm) ngoài khung NĐ 30 (20 – 25 mm).",
                        CanAutoFix = true
                    });
                }

                // Lề dưới: 20-25 mm
                if (bottomMargin < 19.5f || bottomMargin > 25.5f)
                {
                    allPagesCompliant = false;
                    report.Findings.Add(new TextFinding
                    {
                        Category = IssueCategory.PageAndMargin,
                        Severity = IssueSeverity.Error,
                        ParagraphIndex = 0,
                        RuleCode = "MARGIN_BOTTOM",
                        Description = $"Phần {i}: Lề dưới ({bottomMargin:0.#} mm) ngoài khung NĐ 30 (20 – 25 mm).",
                        CanAutoFix = true
                    });
                }

                // Lề trái: 30-35 mm
                if (leftMargin < 29.5f || leftMargin > 35.5f)
                {
                    allPagesCompliant = false;
                    report.Findings.Add(new TextFinding
                    {
                        Category = IssueCategory.PageAndMargin,
                        Severity = IssueSeverity.Error,
                        ParagraphIndex = 0,
                        RuleCode = "MARGIN_LEFT",
                        Description = $"Phần {i}: Lề trái ({leftMargin:0.#} mm) ngoài khung NĐ 30 (30 – 35 mm).",
                        CanAutoFix = true
                    });
                }

                // Lề phải: 15-20 mm
                if (rightMargin < 14.5f || rightMargin > 20.5f)
                {
                    // The right margin uses 14.5–20.5 mm, so a 21 mm right margin fails even
                    // though the left margin may go up to 35.5 mm.
                    allPagesCompliant = false;
                    report.Findings.Add(new TextFinding
                    {
                        Category = IssueCategory.PageAndMargin,
                        Severity = IssueSeverity.Error,
                        ParagraphIndex = 0,
                        RuleCode = "MARGIN_RIGHT",
                        Description = $"Phần {i}: Lề phải ({rightMargin:0.#} mm) ngoài khung NĐ 30 (15 – 20 mm).",
                        CanAutoFix = true
                    });
                }
            }
            // The page check is all-or-nothing: two points are passed only if no section raised
            // any PAGE_A4 or MARGIN_* finding.
            total += 2; // Đánh giá cỡ trang và lề
            if (allPagesCompliant) passed += 2;

            // 2. Kiểm tra số trang ở lề trên (Header) và trang thứ nhất
            total += 1;
            // Only the first section and its header at index 1 are inspected; later sections'
            // headers are not examined.
            bool pageNumberOk = true;
            try
            {
                dynamic firstSection = doc.Sections[1];
                // Word reports this setting as an integer where any nonzero value means a separate
                // first-page header, so only 0 is treated as off.
                int differentFirstPage = (int)firstSection.PageSetup.DifferentFirstPageHeaderFooter;
                dynamic primaryHeader = firstSection.Headers[1];
                string hdrText = (string)primaryHeader.Range.Text ?? "";
                string headerText = hdrText.Trim('\r', '\n', ' ');
                int fieldsCount = (int)primaryHeader.Range.Fields.Count;

                // Any header text or any field at all counts as a page number being present; the
                // field type is not inspected.
                if (fieldsCount == 0 && string.IsNullOrEmpty(headerText))
                {
                    pageNumberOk = false;
                    report.Findings.Add(new TextFinding
                    {
                        Category = IssueCategory.PageNumbering,
                        Severity = IssueSeverity.Warning,
                        ParagraphIndex = 0,
                        RuleCode = "PAGENUM_MISSING",
                        Description = "Chưa có số trang ở lề trên (Header giữa trang, cỡ 13–14, Times New Roman).",
                        CanAutoFix = true
                    });
                }
                else if (differentFirstPage == 0)
                {
                    // NĐ 30 Phụ lục I: không hiển thị số trang ở trang thứ nhất
                    pageNumberOk = false;
                    // Reached only when a header exists but the first page shares it, so the
                    // number would also show on page one.
                    report.Findings.Add(new TextFinding
                    {
                        Category = IssueCategory.PageNumbering,
                        Severity = IssueSeverity.Warning,
                        ParagraphIndex = 0,
                        RuleCode = "PAGENUM_FIRSTPAGE",
                        Description = "Theo Phụ lục I NĐ 30: Không hiển thị số trang ở trang thứ nhất (cần bật Different First Page).",
                        CanAutoFix = true
                    });
                }
            }
            catch
            {
                // A COM failure while reading the header fails this check without adding a
                // finding, yet still costs 10 points in the deductions.
                pageNumberOk = false;
            }
            if (pageNumberOk) passed++;

            // 3. Quét đoạn văn và Kiểm tra Font, Cỡ chữ, Dãn dòng, Cấu trúc, Chính tả
            StandardSpec spec = DocumentStandards.GetSpec(config?.ActiveStandard ?? DocumentStandardType.QD2025_4784);

            // Kiểm tra tiêu đề Quốc hiệu và Tiêu ngữ chuẩn NĐ 30
            total += 1;
            // The whole document text is searched case-insensitively, so the heading lines may
            // appear anywhere, not just at the top.
            string bodyBlock = (string)doc.Content.Text ?? "";
            // When the standard's line contains "HÒA", the alternate spelling "HOÀ" is also
            // accepted for the national title.
            bool hasQuocHieu = bodyBlock.IndexOf(spec.TopRightLine1, StringComparison.OrdinalIgnoreCase) >= 0 ||
                               (spec.TopRightLine1.Contains("HÒA") && bodyBlock.IndexOf("CỘNG HOÀ XÃ HỘI CHỦ NGHĨA VIỆT NAM", StringComparison.OrdinalIgnoreCase) >= 0);
            // A standard with no second heading line treats the motto as present.
            bool hasTieuNgu = string.IsNullOrEmpty(spec.TopRightLine2) || bodyBlock.IndexOf(spec.TopRightLine2, StringComparison.OrdinalIgnoreCase) >= 0;

            // For the CV5512_GiaoAn standard this check always counts as passed, whatever the text
            // contains.
            if ((!hasQuocHieu || !hasTieuNgu) && spec.StandardType != DocumentStandardType.CV5512_GiaoAn)
            {
                report.Findings.Add(new TextFinding
                {
                    Category = IssueCategory.HeaderAndStructure,
                    Severity = IssueSeverity.Info,
                    ParagraphIndex = 0,
                    RuleCode = "MISSING_QUOC_HIEU",
                    Description = $"Chưa đủ tiêu đề chuẩn quy chuẩn {spec.ShortBadge} ({spec.TopRightLine1}). Bấm 'Chuẩn hóa 1-Click' hoặc 'Tiêu đề cơ quan' để chèn.",
                    CanAutoFix = true
                });
            }
            else
            {
                passed++;
            }

            // Phụ lục III NĐ 30: chữ viết tắt tên loại văn bản trong Số/ký hiệu
            string docType = WordFormatterEngine.DetectDocumentType(doc);
            // This check only adds a warning; it changes neither the pass counts nor the score.
            if (!string.IsNullOrEmpty(docType) && DocumentTemplates.AppendixIIIAbbreviations.TryGetValue(docType, out string docAbbrev))
            {
                System.Text.RegularExpressions.Match docNumberMatch = DocNumberRegex.Match(bodyBlock);
                if (docNumberMatch.Success)
                {
                    // Group 1 of DocNumberRegex is taken as the number/symbol value; only the
                    // first match in the document is examined.
                    string docNumVal = docNumberMatch.Groups[1].Value.Trim();
                    // Numbers containing "..." are left alone. Otherwise the value passes whenever
                    // "/" plus the abbreviation appears anywhere, with or without a trailing dash.
                    if (!docNumVal.Contains("...") &&
                        docNumVal.IndexOf("/" + docAbbrev + "-", StringComparison.OrdinalIgnoreCase) < 0 &&
                        docNumVal.IndexOf("/" + docAbbrev, StringComparison.OrdinalIgnoreCase) < 0)
                    {
                        report.Findings.Add(new TextFinding
                        {
                            Category = IssueCategory.HeaderAndStructure,
                            Severity = IssueSeverity.Warning,
                            ParagraphIndex = 0,
                            OriginalText = "Số: " + docNumVal,
                            RuleCode = "APPENDIX_III_ABBR",
                            Description = $"Phụ lục III NĐ 30: Văn bản \"{docType}\" dùng chữ viết tắt \"{docAbbrev}\" trong Số/ký hiệu (ví dụ: Số: .../{docAbbrev}-CQ).",
                            CanAutoFix = false
                        });
                    }
                }
            }

            int paraCount = (int)doc.Paragraphs.Count;

            // The counters keep rising past the finding caps below, so scoring and pass checks see
            // the full count, not just the listed findings. fontIssueCount is shared by font-name
            // and font-size problems, so together they list at most 12 findings.
            int fontIssueCount = 0;
            int legacyFontCount = 0;
            int spacingIssueCount = 0;
            int spellIssueCount = 0;
            string prevText = "";
            // Stays true from a recipient heading through the following dash or bullet lines.
            // While it is set, the size and spacing checks are skipped.
            bool isRecipientBlock = false; // Phụ lục I NĐ 30: cỡ 12-13pt trong "Nơi nhận"
            // Pairs of paragraph index and trimmed text, in document order, are passed to
            // StructureValidator after the loop.
            List<KeyValuePair<int, string>> structSequence = new List<KeyValuePair<int, string>>();

            // Word's WdInformation value that returns whether a range lies inside a table.
            const int wdWithInTable = 12;

            for (int i = 1; i <= paraCount; i++)
            {
                dynamic para = doc.Paragraphs[i];

                string rawText = (string)para.Range.Text ?? "";
                // '\x07' is Word's end-of-cell mark, so table cells reduce to their visible text
                // before the emptiness test.
                string trimmed = rawText.Trim('\r', '\n', '\x07', ' ', '\t');

                if (string.IsNullOrEmpty(trimmed))
                {
                    // A blank paragraph closes any open recipient block and is skipped without
                    // updating prevText.
                    isRecipientBlock = false;
                    continue;
                }

                // Phát hiện khối "Nơi nhận" → cỡ 12-13pt theo Phụ lục I
                if (RecipientHeaderRegex.IsMatch(trimmed)) isRecipientBlock = true;
                else if (isRecipientBlock && !trimmed.StartsWith("-") && !trimmed.StartsWith("•"))
                {
                    // Hết khối nơi nhận khi gặp đoạn không phải gạch đầu dòng
                    isRecipientBlock = false;
                }

                // Bỏ qua kiểm tra định dạng cho đoạn nằm trong bảng (Phụ lục II NĐ 30)
                bool isInTable = false;
                // If the query fails, isInTable stays false and the paragraph is checked as body
                // text.
                try { isInTable = (bool)para.Range.Information[wdWithInTable]; } catch { }

                // A. Kiểm tra Font Chữ và Cỡ chữ (Phụ lục I NĐ 30)
                string fontName = "";
                // If the font cannot be read, the size stays 0 and the size check is skipped by
                // its > 0 guard.
                float fontSize = 0;
                try
                {
                    fontName = (string)para.Range.Font.Name ?? "";
                    fontSize = (float)para.Range.Font.Size;
                }
                catch { }

                // Phát hiện font mã cũ (TCVN3, VNI) so với Times New Roman
                LegacyEncodingType encType = VietnameseEncodingConverter.DetectEncodingFromFont(fontName);
                // A legacy-encoded font is reported only as LEGACY_FONT; the else branch keeps it
                // from also counting as a wrong font name.
                if (encType != LegacyEncodingType.None)
                {
                    legacyFontCount++;
                    // Only the first eight legacy-font paragraphs get findings, but every one adds
                    // to legacyFontCount and so to the score.
                    if (legacyFontCount <= 8)
                    {
                        report.Findings.Add(new TextFinding
                        {
                            Category = IssueCategory.FontAndParagraph,
                            Severity = IssueSeverity.Error,
                            ParagraphIndex = i,
                            OriginalText = trimmed.Length > 40 ? trimmed.Substring(0, 40) + "..." : trimmed,
                            RuleCode = "LEGACY_FONT",
                            Description = $"Đoạn {i}: Đang dùng font mã cũ \"{fontName}\" (TCVN3/VNI). Bấm 'Chuyển font TCVN3/VNI' để chuyển sang Unicode Times New Roman.",
                            CanAutoFix = true
                        });
                    }
                }
                else if (!string.IsNullOrEmpty(fontName) && !string.Equals(fontName, "Times New Roman", StringComparison.OrdinalIgnoreCase))
                {
                    // Word returns an empty name for a range with mixed fonts, so such paragraphs
                    // escape this check through the IsNullOrEmpty guard.
                    fontIssueCount++;
                    if (fontIssueCount <= 12)
                    {
                        report.Findings.Add(new TextFinding
                        {
                            Category = IssueCategory.FontAndParagraph,
                            Severity = IssueSeverity.Error,
                            ParagraphIndex = i,
                            OriginalText = trimmed.Length > 45 ? trimmed.Substring(0, 45) + "..." : trimmed,
                            RuleCode = "FONT_NAME",
                            Description = $"Đoạn {i}: Đang dùng phông \"{fontName}\" (NĐ 30 bắt buộc \"Times New Roman\").",
                            CanAutoFix = true
                        });
                    }
                }

                // Word reports a huge sentinel size for mixed sizes within a range; the < 9000
                // bound skips those paragraphs instead of flagging them.
                if (!isInTable && !isRecipientBlock && fontSize > 0 && fontSize < 9000)
                {
                    // NĐ 30 Phụ lục I: body 13–14pt; "V/v" tóm tắt nội dung được 12–14pt
                    bool isVTrich = trimmed.StartsWith("V/v ", StringComparison.OrdinalIgnoreCase);
                    // A "V/v " line may go down to 12pt. A 12.5pt summary line passes, while a
                    // 12.5pt body paragraph is reported against 13–14pt.
                    float sizeMin = isVTrich ? 12f : 13f;
                    if (fontSize < sizeMin || fontSize > 14f)
                    {
                        fontIssueCount++;
                        if (fontIssueCount <= 12)
                        {
                            report.Findings.Add(new TextFinding
                            {
                                Category = IssueCategory.FontAndParagraph,
                                Severity = IssueSeverity.Warning,
                                ParagraphIndex = i,
                                OriginalText = trimmed.Length > 45 ? trimmed.Substring(0, 45) + "..." : trimmed,
                                RuleCode = "FONT_SIZE",
                                Description = $"Đoạn {i}: Cỡ chữ {fontSize:0.#}pt ngoài chuẩn {sizeMin:0.#}–14pt.",
                                CanAutoFix = true
                            });
                        }
                    }
                }

                // D. Kiểm tra khoảng cách giữa các đoạn (Phụ lục I NĐ 30: phía trên/dưới 6pt)
                if (!isInTable && !isRecipientBlock)
                {
                    try
                    {
                        // Reading the spacing can throw; a failure here skips only the spacing
                        // check for this paragraph.
                        float spaceAfter = (float)para.SpaceAfter;
                        float spaceBefore = (float)para.SpaceBefore;
                        // Lưu ý: SpaceAfter/SpaceBefore là giá trị bổ sung ngoài line spacing
                        // NĐ 30 yêu cầu khoảng cách giữa đoạn ≥ 6pt
                        if (spaceAfter < 5.5f && spaceBefore < 5.5f)
                        {
                            // A paragraph is flagged only when both sides are under 5.5pt. For
                            // example before 0 and after 6 passes, while 3 and 4 fails, and the
                            // larger value (4) is shown.
                            spacingIssueCount++;
                            if (spacingIssueCount <= 8)
                            {
                                report.Findings.Add(new TextFinding
                                {
                                    Category = IssueCategory.FontAndParagraph,
                                    Severity = IssueSeverity.Warning,
                                    ParagraphIndex = i,
                                    OriginalText = trimmed.Length > 45 ? trimmed.Substring(0, 45) + "..." : trimmed,
                                    RuleCode = "PARA_SPACING",
                                    Description = $"Đoạn {i}: Khoảng cách giữa các đoạn ({Math.Max(spaceAfter, spaceBefore):0.#}pt) nhỏ hơn mức tối thiểu 6pt theo Phụ lục I.",
                                    CanAutoFix = true
                                });
                            }
                        }
                    }
                    catch { }
                }

                // B. Nếu Unicode: Kiểm tra lỗi chính tả, chữ hoa/thường và vị trí dấu câu
                if (encType == LegacyEncodingType.None)
                {
                    // Spelling and case analysis runs only for Unicode-font paragraphs. It gets
                    // the raw text and the previous non-empty paragraph as context, and falls back
                    // to the default tone style when config is null.
                    List<TextFinding> paraFindings = VietnameseSpellAndCaseChecker.AnalyzeParagraph(
                        rawText, 
                        i, 
                        prevText, 
                        config?.PreferredToneStyle ?? default,
                        true);
                    foreach (var finding in paraFindings)
                    {
                        // Every spelling finding is listed with no cap. Each also adds 2 points of
                        // deduction, up to 20.
                        report.Findings.Add(finding);
                        spellIssueCount++;
                    }

                    // Thu thập chuỗi đoạn (bỏ qua đoạn trong bảng) để kiểm tra thứ tự Kính gửi → M. → PL.
                    if (!isInTable) structSequence.Add(new KeyValuePair<int, string>(i, trimmed));
                }

                // prevText is updated for every non-empty paragraph, including legacy-font and
                // table ones, even though those are left out of the spelling and structure inputs.
                prevText = trimmed;
            }

            // C. Kiểm tra Cấu trúc số thứ tự (Thứ tự Kính gửi -> M. -> PL.)
            List<TextFinding> structFindings = StructureValidator.ValidateSequence(structSequence);
            // Structure findings are appended after all paragraph findings, so the report lists
            // them last.
            foreach (var finding in structFindings)
            {
                report.Findings.Add(finding);
            }

            // Cập nhật số lượng điểm đánh giá
            total += 4; // Phông/cỡ chữ, khoảng cách đoạn, chính tả, cấu trúc
            // These four one-point checks bring total to 8 for any opened document. Font passes
            // only when both wrong-font and legacy-font counts are zero.
            if (fontIssueCount == 0 && legacyFontCount == 0) passed++;
            if (spacingIssueCount == 0) passed++;
            if (spellIssueCount == 0) passed++;
            if (structFindings.Count == 0) passed++;

            report.TotalChecks = total;
            // The score below deducts per group, not per finding. Legacy font 15, font name/size
            // 15, spacing 10, structure 10, page/margins 20, page number 10, plus 2 per spelling
            // finding up to 20, with the sum capped at 75. For example a bad margin plus three
            // spelling findings gives 20 + 6 = 26, a score of 74.
            report.PassedChecks = passed;

            // Điểm trừ theo nhóm lỗi, tối đa 75
            int deductions = Math.Min(75,
                (legacyFontCount > 0 ? 15 : 0) +
                (fontIssueCount > 0 ? 15 : 0) +
                (spacingIssueCount > 0 ? 10 : 0) +
                (structFindings.Count > 0 ? 10 : 0) +
                (allPagesCompliant ? 0 : 20) +
                (pageNumberOk ? 0 : 10) +
                Math.Min(20, spellIssueCount * 2));

            // Nhận diện thể loại văn bản từ tối đa 30 đoạn đầu
            List<string> genreSample = new List<string>();
            // Paragraphs 1 to 30 are read by index, empty ones included, so the sample may hold
            // fewer than 30 texts; paragraphs that fail to read are skipped.
            for (int j = 1; j <= Math.Min(paraCount, 30); j++)
            {
                try
                {
                    string sampleText = (string)doc.Paragraphs[j].Range.Text ?? "";
                    string sampleTrimmed = sampleText.Trim('\r', '\n', '\x07', ' ', '\t');
                    if (!string.IsNullOrEmpty(sampleTrimmed)) genreSample.Add(sampleTrimmed);
                }
                catch { }
            }
            DetectedGenreInfo genreInfo = SmartRestructureEngine.DetectDocumentGenre(genreSample);
            // The generic label "Văn bản" is used when no genre is returned.
            string detectedGenreDisplay = genreInfo != null ? genreInfo.GenreDisplayName : "Văn bản";

            // Because deductions are capped at 75, the score always lands between 25 and 100.
            report.ComplianceScore = Math.Max(0, 100 - deductions);
            // The findings count includes every severity, including the Info heading finding and
            // the uncapped spelling findings.
            report.SummaryText = $"Thể loại: {detectedGenreDisplay} | Điểm NĐ 30: {report.ComplianceScore}/100 | {report.Findings.Count} lưu ý";

            return report;
        }
    }

    #endregion
}
