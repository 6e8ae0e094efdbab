/*
 * Builds a full administrative document in the active Word document. It sets up the page and page
 * numbering, then inserts a header table with the number line, then a title or subject block,
 * optional recipient or basis text, body paragraphs and a closing signer table. All of this runs
 * in one delegate passed to ExecuteWithUndo. Every block after the header is appended at the empty
 * range just before the document's final paragraph mark. That is why the append calls must keep
 * the order shown to keep the blocks in sequence.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace WordPRIRENIA0AddIn
{
    public static partial class WordFormatterEngine
    {
        /// <summary>The bare template of the kind: placeholders in place of the content.</summary>
        public static void InsertFullTemplate(object wordAppObj, TemplateKind kind, AddInConfig config)
        {
            // With all three content arguments null, the default "V/v ...", "Kính gửi: ..." or "Về
            // việc ..." lines are used, the recipient or basis paragraph is skipped for kinds
            // other than CongVan, and no body is added.
            InsertFullTemplateWithContent(wordAppObj, kind, config, null, null, null);
        }

        public static void InsertFullTemplateWithContent(object wordAppObj, TemplateKind kind, AddInConfig config, string summaryText,
            string recipientOrBasis, IList<string> bodyParagraphs)
        {
            dynamic wordApp = wordAppObj;
            dynamic doc = GetActiveDocument(wordApp);
            // Without an active document the method returns before any formatting or undo step.
            if (doc == null)
            {
                return;
            }
            AgencyProfile profile = config.GetActiveProfile();
            ExecuteWithUndo(wordAppObj, "Chèn văn bản AI chuẩn NĐ 30", delegate
            {
                FormatPageAndMargins(wordAppObj, config);
                ApplyStandardPageNumbering(wordAppObj, config);

                string numStr = DocumentTemplates.FormatNumberLine(kind, profile.AgencyShortCode, null);
                // The header table goes at position 0, the start of the document; the first title
                // or subject paragraph is anchored to it.
                dynamic tbl = InsertHeaderTableAt(doc, 0, profile, numStr);

                CultureInfo cultureVi = CultureInfo.GetCultureInfo("vi-VN");

                string templateName = DocumentTemplates.GetTemplateDisplayName(kind).ToUpper(cultureVi);
                if (kind == TemplateKind.CongVan)
                {
                    // Input "Trả lời" becomes "V/v Trả lời"; input "v/v trả lời" is kept as is
                    // because the prefix check ignores case; blank input gives "V/v ...".
                    string vVu = string.IsNullOrWhiteSpace(summaryText) ? "V/v ..." : (summaryText.StartsWith("V/v", StringComparison.OrdinalIgnoreCase) ? summaryText : "V/v " + summaryText);
                    AppendStyledParagraph(doc, tbl, vVu, 12.5f, false, false, 0, 0f, 6f, 6f);

                    string kg = string.IsNullOrWhiteSpace(recipientOrBasis) ? "Kính gửi: ..." : (recipientOrBasis.StartsWith("Kính gửi", StringComparison.OrdinalIgnoreCase) ? recipientOrBasis : "Kính gửi: " + recipientOrBasis);
                    // Content.End - 1 gives an empty range before the last paragraph mark, so the
                    // text lands at the current end of the document.
                    AppendStyledParagraph(doc, doc.Range(doc.Content.End - 1, doc.Content.End - 1), kg, config.BodyFontSizePt, false, false, 1, 0f, 6f, 8f);
                }
                else
                {
                    AppendStyledParagraph(doc, tbl, templateName, config.BodyFontSizePt, true, false, 1, 0f, 6f, 2f);
                    string hueng = string.IsNullOrWhiteSpace(summaryText) ? "Về việc ..." : summaryText;
                    AppendStyledParagraph(doc, doc.Range(doc.Content.End - 1, doc.Content.End - 1), hueng, config.BodyFontSizePt, true, false, 1, 0f, 2f, 8f);

                    if (!string.IsNullOrWhiteSpace(recipientOrBasis))
                    {
                        // The fifth argument is true only for QuyetDinh, so the basis paragraph is
                        // styled differently there.
                        bool sep = (kind == TemplateKind.QuyetDinh);
                        AppendStyledParagraph(doc, doc.Range(doc.Content.End - 1, doc.Content.End - 1), recipientOrBasis, config.BodyFontSizePt, false, sep, 3, CmToPoints(config.FirstLineIndentCm), 0f, 6f);
                    }

                    if (kind == TemplateKind.QuyetDinh)
                    {
                        AppendStyledParagraph(doc, doc.Range(doc.Content.End - 1, doc.Content.End - 1), "QUYẾT ĐỊNH:", config.BodyFontSizePt, true, false, 1, 0f, 6f, 6f);
                    }
                }

                if (bodyParagraphs != null)
                {
                    foreach (string para in bodyParagraphs)
                    {
                        // Blank entries are skipped and the rest are trimmed before their heading
                        // check.
                        if (!string.IsNullOrWhiteSpace(para))
                        {
                            string trimPara = para.Trim();
                            // A paragraph counts as a heading if it matches HeadingSectionRegex or
                            // starts with "I.", "II." or "III.". For example, "II. Nội dung" is
                            // flagged, while "IV. Nội dung" is flagged only if the regex matches
                            // it.
                            bool isHeading = HeadingSectionRegex.IsMatch(trimPara) || trimPara.StartsWith("I.") || trimPara.StartsWith("II.") || trimPara.StartsWith("III.");
                            AppendStyledParagraph(doc, doc.Range(doc.Content.End - 1, doc.Content.End - 1), trimPara, config.BodyFontSizePt, isHeading, false, 3, CmToPoints(config.FirstLineIndentCm), 0f, config.SpaceAfterPt);
                        }
                    }
                }

                // The signer table is added last so it closes the document after the body.
                AppendSignerTable(doc, profile, config.BodyFontSizePt, cultureVi);
            });
        }

        /// <summary>
        /// Appends the borderless 1x2 table that closes a document: "Nơi nhận" on the left, the
        /// signer title and name on the right.
        /// </summary>
        internal static void AppendSignerTable(dynamic doc, AgencyProfile profile, float bodySizePt, CultureInfo cultureVi)
        {
            dynamic signerRange = doc.Range(doc.Content.End - 1, doc.Content.End - 1);
            signerRange.Collapse(0); // collapse to end

            // A one-row, two-column table is created at the document end.
            dynamic signerTbl = doc.Tables.Add(signerRange, 1, 2);
            signerTbl.Borders.Enable = 0;
            signerTbl.AllowAutoFit = false;
            // The column percentages 48 and 52 add up to the table's 100 percent width.
            signerTbl.PreferredWidthType = 2; // PERCENT
            signerTbl.PreferredWidth = 100.0f;
            signerTbl.Columns[1].PreferredWidthType = 2;
            signerTbl.Columns[1].PreferredWidth = 48.0f;
            signerTbl.Columns[2].PreferredWidthType = 2;
            signerTbl.Columns[2].PreferredWidth = 52.0f;

            dynamic recipientsCell = signerTbl.Cell(1, 1).Range;
            // Each "\r" starts a new paragraph in Word, so the cell holds exactly three
            // paragraphs, which Paragraphs[1] to [3] below address; changing the line count means
            // changing those indexes.
            recipientsCell.Text = "Nơi nhận:\r- Như trên;\r- Lưu: VT, ...";
            recipientsCell.Font.Name = "Times New Roman";
            recipientsCell.Font.Color = 0;
            recipientsCell.ParagraphFormat.Alignment = 0;
            recipientsCell.ParagraphFormat.FirstLineIndent = 0.0f;
            recipientsCell.Paragraphs[1].Range.Font.Size = 12;
            // In Word's object model -1 means true, so the heading line is bold and italic.
            recipientsCell.Paragraphs[1].Range.Font.Bold = -1;
            recipientsCell.Paragraphs[1].Range.Font.Italic = -1;
            recipientsCell.Paragraphs[2].Range.Font.Size = 11;
            recipientsCell.Paragraphs[3].Range.Font.Size = 11;

            dynamic signerCell = signerTbl.Cell(1, 2).Range;

            // A blank title falls back to the default title; a given title is upper-cased with
            // Vietnamese casing rules.
            string signerTitle = string.IsNullOrWhiteSpace(profile.SignerTitle) ? "THỦ TRƯỞNG CƠ QUAN" : profile.SignerTitle.ToUpper(cultureVi);
            string signerName = string.IsNullOrWhiteSpace(profile.SignerName) ? "Nguyễn Văn A" : profile.SignerName;

            // Four "\r" separators leave three empty paragraphs between the title and the name.
            signerCell.Text = signerTitle + "\r\r\r\r" + signerName;
            signerCell.Font.Name = "Times New Roman";
            signerCell.Font.Size = bodySizePt;
            signerCell.Font.Color = 0;
            signerCell.Font.Bold = -1;
            // 1 centers the signer block, while 0 above left-aligns the recipients.
            signerCell.ParagraphFormat.Alignment = 1;
            signerCell.ParagraphFormat.FirstLineIndent = 0.0f;
        }
    }
}
