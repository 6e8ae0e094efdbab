using System;
using System.Windows.Forms;
using System.Drawing;
using Microsoft.Win32;
using System.Security.Cryptography;
using System.Web.Script.Serialization;

namespace WordPRIRENIA0AddIn
{
    #region 2. Các lớp logic xử lí Convert legacy, Math format và Page setup

    public static partial class WordFormatterEngine
    {
        public static int ConvertLegacyFonts(object wordAppObj)
        {
            dynamic wordApp = wordAppObj;
            dynamic doc = GetActiveDocument(wordApp);
            // With no active document, the result is 0 and no undo step is opened.
            if (doc == null) return 0;

            int convertedCount = 0;
            // The whole conversion runs inside one undo step; the count is one per whole
            // paragraph or per word in a paragraph of mixed fonts.
            ExecuteWithUndo(wordAppObj, "Chuyển mã TCVN3/VNI sang Unicode Times New Roman", () =>
            {
                convertedCount = convertLegacyFontsToTimesNewRoman(doc);
            });
            return convertedCount;
        }

        public static void FormatPageAndMargins(object wordAppObj, AddInConfig config)
        {
            dynamic wordApp = wordAppObj;
            dynamic doc = GetActiveDocument(wordApp);
            if (doc == null) return;

            ExecuteWithUndo(wordAppObj, "Chuẩn hóa khổ giấy A4 & lề NĐ 30", () =>
            {
                // The section count is read once before the loop, and sections are addressed from
                // 1 up to that count.
                for (int sectionCount = (int)doc.Sections.Count, s = 1; s <= sectionCount; s++)
                {
                    dynamic sec = doc.Sections[s];
                    dynamic pageSetup = sec.PageSetup;

                    // The orientation is captured before the paper size is assigned, so the check
                    // below uses the section's prior orientation.
                    int orientation = (int)pageSetup.Orientation;
                    pageSetup.PaperSize = 7;

                    // Only portrait sections (orientation 0) get explicit 210 × 297 mm dimensions.
                    // Landscape sections keep whatever the paper size assignment produces.
                    if (orientation == 0)
                    {
                        pageSetup.PageWidth = MmToPoints(210);
                        pageSetup.PageHeight = MmToPoints(297);
                    }

                    pageSetup.TopMargin = MmToPoints(config.MarginTopMm);
                    pageSetup.BottomMargin = MmToPoints(config.MarginBottomMm);
                    pageSetup.LeftMargin = MmToPoints(config.MarginLeftMm);
                    pageSetup.RightMargin = MmToPoints(config.MarginRightMm);
                    // Header and footer distances are fixed at 12 mm, whatever margins the config
                    // holds.
                    pageSetup.HeaderDistance = MmToPoints(12);
                    pageSetup.FooterDistance = MmToPoints(12);
                }
            });
        }

        /// <summary>
        /// Times New Roman in black for the whole text; outside tables the body size, first-line
        /// indent (none on centred or right-aligned lines), spacing before/after and line spacing
        /// from the settings. The "Nơi nhận:" block (Phụ lục I NĐ 30) gets its own form: the
        /// heading 12 pt bold italic, its "-" lines 11 pt upright, no indent or spacing, single
        /// lines.
        /// </summary>
        public static void FormatFontsAndParagraphs(object wordAppObj, AddInConfig config)
        {
            dynamic wordApp = wordAppObj;
            dynamic doc = GetActiveDocument(wordApp);
            if (doc == null) return;

            ExecuteWithUndo(wordAppObj, "Chuẩn hóa phông chữ & đoạn văn NĐ 30", () =>
            {
                bool isRecipientBlock = false;
                int paraCount = (int)doc.Paragraphs.Count;
                for (int i = 1; i <= paraCount; i++)
                {
                    dynamic para = doc.Paragraphs[i];
                    dynamic r = para.Range;
                    string trimmed = ((string)r.Text ?? "").Trim('\r', '\n', '\x07', ' ', '\t');
                    r.Font.Name = "Times New Roman";
                    r.Font.Color = 0;

                    // The block runs from "Nơi nhận:" over its "-" lines, as in AuditDocument.
                    bool isRecipientHeader = RecipientHeaderRegex.IsMatch(trimmed);
                    if (isRecipientHeader) isRecipientBlock = true;
                    else if (isRecipientBlock && !trimmed.StartsWith("-") && !trimmed.StartsWith("•")) isRecipientBlock = false;
                    if (isRecipientBlock)
                    {
                        r.Font.Size = isRecipientHeader ? 12f : 11f;
                        r.Font.Bold = isRecipientHeader ? -1 : 0;
                        r.Font.Italic = isRecipientHeader ? -1 : 0;
                        para.FirstLineIndent = 0f;
                        para.SpaceBefore = 0f;
                        para.SpaceAfter = 0f;
                        para.LineSpacingRule = 0; // wdLineSpaceSingle
                        continue;
                    }

                    bool isInTable = false;
                    try { isInTable = (bool)r.Information[wdWithInTable]; } catch { }
                    if (isInTable) continue;

                    r.Font.Size = config.BodyFontSizePt;
                    int align = (int)para.Alignment;
                    para.FirstLineIndent = (align == wdAlignParagraphCenter || align == wdAlignParagraphRight) ? 0f : CmToPoints(config.FirstLineIndentCm);
                    para.SpaceBefore = config.SpaceBeforePt;
                    para.SpaceAfter = config.SpaceAfterPt;
                    para.LineSpacingRule = wdLineSpaceMultiple;
                    // In multiple mode Word counts LineSpacing in points, 12 to a line.
                    para.LineSpacing = config.LineSpacingMultiple * 12f;
                }
            });
        }
    }
    #endregion
}
