/*
 * Builds a complete formatted administrative document in the active Word document. It sets up the
 * page and page numbering, inserts a header table with the number line, and adds a title and
 * subject block chosen by template kind. It then appends the body paragraphs and finishes with a
 * borderless two-column footer table for recipients and signer. All edits run inside one delegate
 * passed to ExecuteWithUndo. Apart from the first paragraph, which goes at the header's returned
 * range, every paragraph is appended at an empty range just before the document's final paragraph
 * mark, so content accumulates in call order.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace WordPRIRENIA0AddIn
{
    public static partial class WordFormatterEngine
    {
        public static void InsertFullTemplateWithContent(
            object wordAppObj,
            TemplateKind kind,
            AddInConfig config,
            string summaryText,
            string recipientOrBasis,
            IList<string> bodyParagraphs)
        {
            dynamic doc = GetActiveDocument((dynamic)wordAppObj);
            // With no active document the method returns before reading the profile or touching
            // any formatting.
            if (doc == null) return;

            AgencyProfile profile = config.GetActiveProfile();

            ExecuteWithUndo(wordAppObj, "Chèn văn bản AI chuẩn NĐ 30", delegate
            {
                FormatPageAndMargins(wordAppObj, config);
                ApplyStandardPageNumbering(wordAppObj, config);

                string numberLine = DocumentTemplates.FormatNumberLine(kind, profile.AgencyShortCode, null);
                // The range returned here positions only the first paragraph after the header;
                // every later paragraph is placed at the document end instead.
                dynamic afterHeader = InsertHeaderTableAt(doc, 0, profile, numberLine);

                // Upper-casing with the vi-VN culture applies that culture's casing rules to
                // Vietnamese letters in the title and signer position.
                CultureInfo viCulture = CultureInfo.GetCultureInfo("vi-VN");
                string displayTitle = DocumentTemplates.GetTemplateDisplayName(kind).ToUpper(viCulture);

                // A CongVan shows no display title. Example: a summary of "tuyển dụng" becomes
                // "V/v tuyển dụng", while "v/v tuyển dụng" is kept unchanged because the prefix
                // check ignores case. A blank summary becomes "V/v ...".
                if (kind == TemplateKind.CongVan)
                {
                    string subj = string.IsNullOrWhiteSpace(summaryText) ? "V/v ..." : (summaryText.StartsWith("V/v", StringComparison.OrdinalIgnoreCase) ? summaryText : "V/v " + summaryText);
                    AppendStyledParagraph(doc, afterHeader, subj, 12.5f, false, false, 0, 0f, 6f, 6f);

                    string recText = string.IsNullOrWhiteSpace(recipientOrBasis) ? "Kính gửi: ..." : (recipientOrBasis.StartsWith("Kính gửi", StringComparison.OrdinalIgnoreCase) ? recipientOrBasis : "Kính gửi: " + recipientOrBasis);
                    // An empty range at End - 1 sits just before the final paragraph mark, so the
                    // new paragraph lands after everything already inserted.
                    AppendStyledParagraph(doc, doc.Range(doc.Content.End - 1, doc.Content.End - 1), recText, config.BodyFontSizePt, false, false, TextAlignment.wdAlignParagraphCenter, 0f, 6f, 8f);
                }
                else
                {
                    AppendStyledParagraph(doc, afterHeader, displayTitle, config.BodyFontSizePt, true, false, TextAlignment.wdAlignParagraphCenter, 0f, 6f, 2f);
                    string subj = string.IsNullOrWhiteSpace(summaryText) ? "Về việc ..." : summaryText;
                    AppendStyledParagraph(doc, doc.Range(doc.Content.End - 1, doc.Content.End - 1), subj, config.BodyFontSizePt, true, false, TextAlignment.wdAlignParagraphCenter, 0f, 2f, 8f);

                    // Unlike the subject, a blank basis gets no placeholder; the paragraph is left
                    // out entirely.
                    if (!string.IsNullOrWhiteSpace(recipientOrBasis))
                    {
                        bool isDecision = kind == TemplateKind.QuyetDinh;
                        // The second flag is set only for QuyetDinh documents.
                        AppendStyledParagraph(doc, doc.Range(doc.Content.End - 1, doc.Content.End - 1), recipientOrBasis, config.BodyFontSizePt, false, isDecision, TextAlignment.wdAlignParagraphJustify, CmToPoints(config.FirstLineIndentCm), 0f, 6f);
                    }

                    if (kind == TemplateKind.QuyetDinh)
                    {
                        AppendStyledParagraph(doc, doc.Range(doc.Content.End - 1, doc.Content.End - 1), "QUYẾT ĐỊNH:", config.BodyFontSizePt, true, false, TextAlignment.wdAlignParagraphCenter, 0f, 6f, 6f);
                    }
                }

                if (bodyParagraphs != null)
                {
                    foreach (string raw in bodyParagraphs)
                    {
                        if (string.IsNullOrWhiteSpace(raw)) continue;
                        string clean = raw.Trim();
                        // Example: "II. Nội dung" starts with "II." and is styled bold as a
                        // heading; blank entries were skipped above and the rest are trimmed
                        // before the check.
                        bool isHeading = HeadingSectionRegex.IsMatch(clean) || clean.StartsWith("I.") || clean.StartsWith("II.") || clean.StartsWith("III.");
                        AppendStyledParagraph(doc, doc.Range(doc.Content.End - 1, doc.Content.End - 1), clean, config.BodyFontSizePt, isHeading, false, TextAlignment.wdAlignParagraphJustify, CmToPoints(config.FirstLineIndentCm), 0f, config.SpaceAfterPt);
                    }
                }

                dynamic footerRange = doc.Range(doc.Content.End - 1, doc.Content.End - 1);
                // Collapsing with 0 (Word's collapse-to-end) makes the footer table start after
                // the last body paragraph.
                footerRange.Collapse(0);
                dynamic footerTable = doc.Tables.Add(footerRange, 1, 2);
                footerTable.Borders.Enable = 0;
                footerTable.AllowAutoFit = false;
                // Width type 2 means percent, so the table spans 100% of the width, split 48% and
                // 52%.
                footerTable.PreferredWidthType = 2;
                footerTable.PreferredWidth = 100f;
                footerTable.Columns[1].PreferredWidthType = 2;
                footerTable.Columns[1].PreferredWidth = 48f;
                footerTable.Columns[2].PreferredWidthType = 2;
                footerTable.Columns[2].PreferredWidth = 52f;

                dynamic leftCell = footerTable.Cell(1, 1).Range;
                // The \r separators create three paragraphs, which the Paragraphs[1] to
                // Paragraphs[3] lines below rely on; changing the line count requires adjusting
                // those indexes.
                leftCell.Text = "Nơi nhận:\r- Như trên;\r- Lưu: VT, ...";
                leftCell.Font.Name = "Times New Roman";
                leftCell.Font.Color = 0;
                leftCell.ParagraphFormat.Alignment = TextAlignment.wdAlignParagraphLeft;
                leftCell.ParagraphFormat.FirstLineIndent = 0f;
                leftCell.Paragraphs[1].Range.Font.Size = 12f;
                // Word uses -1 for true in these font properties.
                leftCell.Paragraphs[1].Range.Font.Bold = -1;
                leftCell.Paragraphs[1].Range.Font.Italic = -1;
                leftCell.Paragraphs[2].Range.Font.Size = 11f;
                leftCell.Paragraphs[3].Range.Font.Size = 11f;

                dynamic rightCell = footerTable.Cell(1, 2).Range;
                string position = string.IsNullOrWhiteSpace(profile.SignerTitle) ? "THỦ TRƯỞNG CƠ QUAN" : profile.SignerTitle.ToUpper(viCulture);
                string signerName = string.IsNullOrWhiteSpace(profile.SignerName) ? "Nguyễn Văn A" : profile.SignerName;
                // Four \r characters leave three empty paragraphs between the position and the
                // name, giving room for the signature.
                rightCell.Text = position + "\r\r\r\r" + signerName;
                rightCell.Font.Name = "Times New Roman";
                rightCell.Font.Size = config.BodyFontSizePt;
                rightCell.Font.Color = 0;
                rightCell.Font.Bold = -1;
                rightCell.ParagraphFormat.Alignment = TextAlignment.wdAlignParagraphCenter;
                rightCell.ParagraphFormat.FirstLineIndent = 0f;
            });
        }
    }
}
