/*
 * Audits the active Word document through late-bound COM and returns an AuditReport holding
 * findings, check totals, a compliance score and a one-line summary. Page setup is read section by
 * section first. Then come the first section's primary header and the whole document text, which
 * is used for the heading lines and the number abbreviation. Each paragraph is then visited once,
 * and its counters feed both the pass tally and a risk score. Texts collected in that pass go to
 * StructureValidator, and a separate read of the first 30 paragraphs gives
 * SmartRestructureEngine's genre label.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web.UI;
using System.Windows.Forms;
using System.Drawing;

namespace WordPRIRENIA0AddIn
{
    public static partial class WordFormatterEngine
    {
        // 1. AUDIT ENGINE: Quét tối ưu tài liệu (tránh timeout Late-Binding COM)
        public static AuditReport AuditDocument(object wordAppObj, AddInConfig config)
        {
            dynamic wordApp = wordAppObj;
            AuditReport report = new AuditReport();

            // With no open document, the report comes back with only the summary set, and
            // TotalChecks and PassedChecks keep their defaults.
            dynamic doc = GetActiveDocument(wordApp);
            if (doc == null)
            {
                report.SummaryText = "Chưa có tài liệu nào đang mở trong Word.";
                return report;
            }

            // The tally ends at 8 checks: 2 for page setup, 1 for page numbering, 1 for the
            // heading lines and 4 for the paragraph categories. The Appendix III abbreviation
            // check adds findings but no check.
            int totalChecks = 0;
            int passedChecks = 0;

            // --- (1) KIỂM TRA KHỔ GIẤY, LỀ & TRÌNH BÀY ---
            int totalSections = (int)doc.Sections.Count;
            // One flag covers every section, so a single bad margin in any section fails the whole
            // page-setup check.
            bool pageSetupValid = true;
            for (int i = 1; i <= totalSections; i++)
            {
                dynamic sec = doc.Sections[i];
                // These values are compared as millimetres against the paper and margin ranges
                // below.
                float pageWidthMm = PointsToMm((float)sec.PageSetup.PageWidth);
                float pageHeightMm = PointsToMm((float)sec.PageSetup.PageHeight);
                float topMm = PointsToMm((float)sec.PageSetup.TopMargin);
                float bottomMm = PointsToMm((float)sec.PageSetup.BottomMargin);
                float leftMm = PointsToMm((float)sec.PageSetup.LeftMargin);
                float rightMm = PointsToMm((float)sec.PageSetup.RightMargin);

                // A4 is accepted in either orientation with a 2 mm tolerance. For example, 297 x
                // 210 passes as landscape, while 215.9 x 279.4 fails because the width is 5.9 mm
                // off.
                bool isA4 = (Math.Abs(pageWidthMm - 210f) <= 2.0f && Math.Abs(pageHeightMm - 297f) <= 2.0f) ||
                            (Math.Abs(pageWidthMm - 297f) <= 2.0f && Math.Abs(pageHeightMm - 210f) <= 2.0f);
                if (!isA4)
                {
                    pageSetupValid = false;
                    report.Findings.Add(new TextFinding
                    {
                        Category = IssueCategory.PageAndMargin,
                        Severity = IssueSeverity.Error,
                        ParagraphIndex = 0,
                        RuleCode = "PAGE_A4",
                        Description = $"Phần {i}: Khổ giấy hiện tại ({pageWidthMm:0.#} x {pageHeightMm:0.#} mm) chưa phải chuẩn A4 (210 x 297 mm).",
                        CanAutoFix = true
                    });
                }

                // Each margin range is the stated range widened by 0.5 mm on both sides, so a 19.6
                // mm top margin passes and 25.6 mm fails.
                if (topMm < 19.5f || topMm > 25.5f)
                {
                    pageSetupValid = false;
                    report.Findings.Add(new TextFinding
                    {
                        Category = IssueCategory.PageAndMargin,
                        Severity = IssueSeverity.Error,
                        ParagraphIndex = 0,
                        RuleCode = "MARGIN_TOP",
                        Description = $"Phần {i}: Lề trên ({topMm:0.#} mm) ngoài khung NĐ 30 (20 – 25 mm).",
                        CanAutoFix = true
                    });
                }

                if (bottomMm < 19.5f || bottomMm > 25.5f)
                {
                    pageSetupValid = false;
                    report.Findings.Add(new TextFinding
                    {
                        Category = IssueCategory.PageAndMargin,
                        Severity = IssueSeverity.Error,
                        ParagraphIndex = 0,
                        RuleCode = "MARGIN_BOTTOM",
                        Description = $"Phần {i}: Lề dưới ({bottomMm:0.#} mm) ngoài khung NĐ 30 (20 – 25 mm).",
                        CanAutoFix = true
                    });
                }

                if (leftMm < 29.5f || leftMm > 35.5f)
                {
                    pageSetupValid = false;
                    report.Findings.Add(new TextFinding
                    {
                        Category = IssueCategory.PageAndMargin,
                        Severity = IssueSeverity.Error,
                        ParagraphIndex = 0,
                        RuleCode = "MARGIN_LEFT",
                        Description = $"Phần {i}: Lề trái ({leftMm:0.#} mm) ngoài khung NĐ 30 (30 – 35 mm).",
                        CanAutoFix = true
                    });
                }

                if (rightMm < 14.5f || rightMm > 20.5f)
                {
                    pageSetupValid = false;
                    report.Findings.Add(new TextFinding
                    {
                        Category = IssueCategory.PageAndMargin,
                        Severity = IssueSeverity.Error,
                        ParagraphIndex = 0,
                        RuleCode = "MARGIN_RIGHT",
                        Description = $"Phần {i}: Lề phải ({rightMm:0.#} mm) ngoài khung NĐ 30 (15 – 20 mm).",
                        CanAutoFix = true
                    });
                }
            }
            // Page setup counts as two checks and both pass or fail together.
            totalChecks += 2;
            if (pageSetupValid) passedChecks += 2;

            // KIỂM TRA SỐ TRANG Ở HEADER VÀ TRANG ĐẦU TIÊN
            totalChecks++;
            // Only the first section's primary header is inspected. A header counts as having a
            // page number if it has any field or any non-blank text.
            bool pageNumValid = true;
            try
            {
                dynamic firstSection = doc.Sections[1];
                int diffFirstPage = (int)firstSection.PageSetup.DifferentFirstPageHeaderFooter;
                dynamic headerFirst = firstSection.Headers[1]; // wdHeaderFooterPrimary
                string h1Text = headerFirst.Range.Text ?? "";
                string trimmed = h1Text.Trim(new char[] { '\r', '\n', ' ' });
                int hasNum = (int)headerFirst.Range.Fields.Count;
                
                // A missing page number is reported first. The different-first-page rule is only
                // checked when the header has content.
                if (hasNum == 0 && string.IsNullOrEmpty(trimmed))
                {
                    pageNumValid = false;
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
                else if (diffFirstPage == 0)
                {
                    pageNumValid = false;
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
                // Any COM failure while reading the header fails the check silently, with no
                // finding added.
                pageNumValid = false;
            }
            if (pageNumValid) passedChecks++;

            // A null config falls back to the default standard. Further down, a null config
            // also falls back to the default tone style.
            var spec = DocumentStandards.GetSpec(config != null ? config.ActiveStandard : default(DocumentStandardType));

            // KIỂM TRA QUỐC HIỆU, TIÊU NGỮ THEO CHUẨN ĐƯỢC CHỌN
            totalChecks++;
            // The whole document text is searched, not only its top lines, so the heading lines
            // count as present wherever they appear.
            string topRightText = (string)doc.Content.Text ?? "";
            // Under the CV 5512 lesson-plan standard this check always passes.
            if (spec.StandardType == DocumentStandardType.CV5512_GiaoAn)
            {
                passedChecks++; // CV 5512 không bắt buộc có Quốc hiệu phía trên
            }
            else
            {
                // When the expected line contains "HÒA", the variant spelling "HOÀ" is also
                // accepted, compared without regard to case.
                bool hasQuocHieu = topRightText.IndexOf(spec.TopRightLine1, StringComparison.OrdinalIgnoreCase) >= 0 ||
                                   (spec.TopRightLine1.Contains("HÒA") && topRightText.IndexOf("CỘNG HOÀ XÃ HỘI CHỦ NGHĨA VIỆT NAM", StringComparison.OrdinalIgnoreCase) >= 0);
                bool hasTieuNgu;

                // A standard with no second heading line treats the motto as present.
                if (string.IsNullOrEmpty(spec.TopRightLine2))
                {
                    hasTieuNgu = true;
                }
                else
                {
                    hasTieuNgu = topRightText.IndexOf(spec.TopRightLine2, StringComparison.OrdinalIgnoreCase) >= 0;
                }

                if (!hasQuocHieu || !hasTieuNgu)
                {
                    // This finding is only Info. It costs a check but does not add to the risk
                    // score.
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
                    passedChecks++;
                }
            }

            // The abbreviation check runs only when the detected document type has an entry in the
            // Appendix III table.
            string docName = DetectDocumentType(doc);
            if (!string.IsNullOrEmpty(docName) && DocumentTemplates.AppendixIIIAbbreviations.TryGetValue(docName, out string abbr))
            {
                string topText = topRightText ?? "";
                // Group 1 of the match is taken as the number/symbol text after "Số:".
                Match m = DocNumberRegex.Match(topText);
                if (m.Success)
                {
                    // Placeholder numbers containing "..." are skipped. Otherwise the number must
                    // contain "/" followed by the abbreviation somewhere, ignoring case.
                    string numVal = m.Groups[1].Value.Trim();
                    // Kiểm tra xem có viết tắt đúng không
                    if (!numVal.Contains("...") && numVal.IndexOf("/" + abbr + "-", StringComparison.OrdinalIgnoreCase) < 0 && numVal.IndexOf("/" + abbr, StringComparison.OrdinalIgnoreCase) < 0)
                    {
                        report.Findings.Add(new TextFinding
                        {
                            Category = IssueCategory.HeaderAndStructure,
                            Severity = IssueSeverity.Warning,
                            ParagraphIndex = 0,
                            OriginalText = "Số: " + numVal,
                            RuleCode = "APPENDIX_III_ABBR",
                            Description = $"Phụ lục III NĐ 30: Văn bản \"{docName}\" dùng chữ viết tắt \"{abbr}\" trong Số/ký hiệu (ví dụ: Số: .../{abbr}-CQ).",
                            CanAutoFix = false
                        });
                    }
                }
            }

            // --- (2) KIỂM TRA PHÔNG CHỮ, CỠ CHỮ & GIÃN ĐOẠN ---
            int totalParas = (int)doc.Paragraphs.Count;
            // FONT_NAME and FONT_SIZE problems share one counter, so together they produce at most
            // 12 findings.
            int fontIssueCount = 0;
            int legacyFontCount = 0;
            int spacingIssueCount = 0;
            int spellingIssueCount = 0;

            // This list holds the paragraph number and trimmed text of each non-table, non-legacy
            // paragraph, in document order, for the structure validator.
            List<KeyValuePair<int, string>> structureParaTexts = new List<KeyValuePair<int, string>>();
            string prevParaText = "";
            // A recipient block starts at a paragraph matching RecipientHeaderRegex. It continues
            // through lines starting with "-" or "•" and ends at any other paragraph or at a blank
            // one. Size and spacing rules are not applied inside it.
            bool inRecipientBlock = false;

            for (int i = 1; i <= totalParas; i++)
            {
                dynamic para = doc.Paragraphs[i];
                dynamic rng = para.Range;
                string text = rng.Text ?? "";
                // Character 7 is Word's end-of-cell mark, so empty table cells trim to nothing and
                // are skipped here.
                string trimmed = text.Trim(new char[] { '\r', '\n', (char)7, ' ', '\t' });

                // Blank paragraphs also leave prevParaText unchanged, so the spelling checker sees
                // the last non-blank paragraph.
                if (string.IsNullOrEmpty(trimmed)) { inRecipientBlock = false; continue; }

                if (RecipientHeaderRegex.IsMatch(trimmed))
                {
                    inRecipientBlock = true;
                }
                else if (inRecipientBlock && !trimmed.StartsWith("-") && !trimmed.StartsWith("•"))
                {
                    inRecipientBlock = false;
                }
                
                bool isInTable = false;
                // If the table query fails, the paragraph is treated as outside a table.
                try { isInTable = rng.Information[wdWithInTable]; } catch {}

                string fontName = "";
                float fontSize = 0f;
                // On failure the name stays empty and the size stays 0. An empty name skips the
                // font-name rule and a size of 0 skips the size rule.
                try { fontName = rng.Font.Name ?? ""; fontSize = (float)rng.Font.Size; } catch {}

                // Paragraphs whose font marks a TCVN3/VNI-style encoding are reported as legacy
                // text instead of a wrong font, and are later kept out of spelling and structure
                // analysis.
                LegacyEncodingType encType = VietnameseEncodingConverter.DetectEncodingFromFont(fontName);
                if (encType != LegacyEncodingType.None)
                {
                    legacyFontCount++;
                    // Legacy-font findings stop after 8, but the count keeps rising for scoring.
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

                // The upper bound excludes the very large size Word reports when a range mixes
                // font sizes.
                if (!isInTable && !inRecipientBlock && fontSize > 0f && fontSize < 9000f)
                {
                    bool isVVPhu = trimmed.StartsWith("V/v ", StringComparison.OrdinalIgnoreCase);
                    // Paragraphs starting with "V/v " may be 12 pt, while all others must be 13 to
                    // 14 pt. For example, a 12.5 pt body paragraph is flagged and a 12 pt "V/v "
                    // line is not.
                    float expectedMin = isVVPhu ? 12f : 13f;
                    if (fontSize < expectedMin || fontSize > 14f)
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
                                Description = $"Đoạn {i}: Cỡ chữ {fontSize:0.#}pt ngoài chuẩn {expectedMin:0.#}–14pt.",
                                CanAutoFix = true
                            });
                        }
                    }
                }

                // KIỂM TRA GIÃN ĐOẠN TRONG VĂN BẢN
                if (!isInTable && !inRecipientBlock)
                {
                    try
                    {
                        float sAfter = (float)para.SpaceAfter;
                        float sBefore = (float)para.SpaceBefore;
                        // A paragraph is flagged only when both its before and after spacing are
                        // under 5.5 pt, and the larger of the two is the value shown.
                        if (sAfter < 5.5f && sBefore < 5.5f)
                        {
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
                                    Description = $"Đoạn {i}: Khoảng cách giữa các đoạn ({Math.Max(sAfter, sBefore):0.#}pt) nhỏ hơn mức tối thiểu 6pt theo Phụ lục I.",
                                    CanAutoFix = true
                                });
                            }
                        }
                    }
                    catch { }
                }

                // --- KIỂM TRA CHÍNH TẢ & VĂN PHONG ---
                if (encType == LegacyEncodingType.None)
                {
                    // Every spelling finding is added without a cap and each one counts toward the
                    // spelling penalty. A null config uses a fresh AddInConfig's tone style.
                    List<TextFinding> spellingFindings = VietnameseSpellAndCaseChecker.AnalyzeParagraph(text, i, prevParaText, (config ?? new AddInConfig()).PreferredToneStyle, true);
                    foreach (TextFinding tf in spellingFindings)
                    {
                        report.Findings.Add(tf);
                        spellingIssueCount++;
                    }

                    if (!isInTable)
                    {
                        structureParaTexts.Add(new KeyValuePair<int, string>(i, trimmed));
                    }
                }
                // The previous-paragraph text advances for every non-blank paragraph, including
                // table and legacy ones.
                prevParaText = trimmed;
            }

            // --- KIỂM TRA CÚ PHÁP VĂN THƯ & NHÁP BIÊN BẢN ---
            List<TextFinding> structFindings = StructureValidator.ValidateSequence(structureParaTexts);
            foreach (TextFinding st in structFindings)
            {
                report.Findings.Add(st);
            }

            totalChecks += 4; // Phông & cỡ chữ, giãn đoạn, chính tả, cấu trúc
            // The font check fails if there is any legacy font or any font-name or size problem.
            if (legacyFontCount == 0 && fontIssueCount == 0) passedChecks++;
            if (spacingIssueCount == 0) passedChecks++;
            if (spellingIssueCount == 0) passedChecks++;
            if (structFindings.Count == 0) passedChecks++; // chung mục phân tích

            report.TotalChecks = totalChecks;
            report.PassedChecks = passedChecks;

            // The risk is a sum of fixed penalties plus 2 per spelling finding (capped at 20),
            // with the total capped at 75. For example, legacy fonts, spacing problems and 5
            // spelling findings give 15+10+10=35, so the score is 65. With every problem present
            // the sum of 100 is cut to 75, so the lowest score is 25.
            int riskScore = Math.Min(75,
                (legacyFontCount > 0 ? 15 : 0) +
                (fontIssueCount > 0 ? 15 : 0) +
                (spacingIssueCount > 0 ? 10 : 0) +
                (structFindings.Count > 0 ? 10 : 0) +
                (pageSetupValid ? 0 : 20) +
                (pageNumValid ? 0 : 10) +
                Math.Min(20, spellingIssueCount * 2));

            // --- DETECT AND SHOW SMART GENRE ---
            List<string> allParaTexts = new List<string>();
            // The first 30 paragraphs are read again, including table paragraphs, and blank ones
            // are skipped. A read that throws drops that paragraph.
            for (int j = 1; j <= Math.Min(totalParas, 30); j++)
            {
                try
                {
                    string rawText = doc.Paragraphs[j].Range.Text ?? "";
                    string cleaned = rawText.Trim(new char[] { '\r', '\n', (char)7, ' ', '\t' });
                    if (!string.IsNullOrEmpty(cleaned))
                    {
                        allParaTexts.Add(cleaned);
                    }
                }
                catch { }
            }
            DetectedGenreInfo genre = SmartRestructureEngine.DetectDocumentGenre(allParaTexts);
            // If genre detection returns null, the generic label is used.
            string genreText = genre != null ? genre.GenreDisplayName : "Văn bản";

            report.ComplianceScore = Math.Max(0, 100 - riskScore);
            // The finding count in the summary includes Info, structure and spelling findings.
            report.SummaryText = $"Thể loại: {genreText} | Điểm NĐ 30: {report.ComplianceScore}/100 | {report.Findings.Count} lưu ý";

            return report;
        }
    }
}
