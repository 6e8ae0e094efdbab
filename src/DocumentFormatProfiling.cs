/*
 * Holds a snapshot of page setup, paragraph styles, page numbering and table formatting, with
 * defaults for an A4 portrait layout, and turns it into readable Vietnamese text.
 * ClonedParagraphStyle bundles font and paragraph settings, and DocumentFormatProfile holds six of
 * them alongside section, page-number and table values. BuildPreviewSummary reads those values
 * through two private helpers that map Word enum codes to labels. Word enum values are stored as
 * plain ints, and millimetre figures are converted to points through WordFormatterEngine.
 * FormatCloneOptions carries on/off flags that all start true, and FormatCloneResult gathers
 * counts and builds a completion message from them.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Web.Script.Serialization;
using Office = Microsoft.Office.Core;
using Word = Microsoft.Office.Interop.Word;

namespace WordPRIRENIA0AddIn
{
    /// <summary>
    /// Settings bag for one paragraph kind; Alignment and LineSpacingRule keep Word enum values as
    /// ints so they can be cast back to WdParagraphAlignment and WdLineSpacing.
    /// </summary>
    public class ClonedParagraphStyle
    {
        public string FontName { get; set; }
        public float FontSizePt { get; set; }
        public int FontColor { get; set; }
        public bool Bold { get; set; }
        public bool Italic { get; set; }
        public int Alignment { get; set; }
        public float FirstLineIndentPt { get; set; }
        public float LeftIndentPt { get; set; }
        public float RightIndentPt { get; set; }
        public float SpaceBeforePt { get; set; }
        public float SpaceAfterPt { get; set; }
        public int LineSpacingRule { get; set; }
        public float LineSpacingPt { get; set; }

        /// <summary>
        /// Defaults are Times New Roman 14pt, justified, a 36pt first-line indent, 6pt after, and
        /// multiple spacing of 14.4pt, which FormatLineSpacingDescription shows as 14.4 / 12 =
        /// 1.2x; Bold, Italic and the left and right indents stay at false or zero.
        /// </summary>
        public ClonedParagraphStyle()
        {
            FontName = "Times New Roman";
            FontSizePt = 14.0f;
            FontColor = 0;
            Alignment = (int)Word.WdParagraphAlignment.wdAlignParagraphJustify;
            FirstLineIndentPt = 36.0f; // 1.27 cm
            SpaceBeforePt = 0.0f;
            SpaceAfterPt = 6.0f;
            LineSpacingRule = (int)Word.WdLineSpacing.wdLineSpaceMultiple;
            LineSpacingPt = 14.4f;
        }

        /// <summary>
        /// MemberwiseClone makes a shallow copy, but every member is a value type or an immutable
        /// string, so changing the copy leaves the original untouched.
        /// </summary>
        public ClonedParagraphStyle Clone()
        {
            return (ClonedParagraphStyle)this.MemberwiseClone();
        }
    }

    /// <summary>
    /// Only a plain data holder: it records values and describes them, and the class itself reads
    /// nothing from a document.
    /// </summary>
    public class DocumentFormatProfile
    {
        public string SourceName { get; set; }
        public string ExtractedAt { get; set; }

        // Section properties
        public int PaperSize { get; set; }
        public int Orientation { get; set; }
        public float PageWidthPt { get; set; }
        public float PageHeightPt { get; set; }
        public float TopMarginPt { get; set; }
        public float BottomMarginPt { get; set; }
        public float LeftMarginPt { get; set; }
        public float RightMarginPt { get; set; }
        public float HeaderDistancePt { get; set; }
        public float FooterDistancePt { get; set; }
        public bool DifferentFirstPageHeaderFooter { get; set; }

        // Paragraph Styles
        public ClonedParagraphStyle BodyStyle { get; set; }
        public ClonedParagraphStyle DocTypeTitleStyle { get; set; }
        public ClonedParagraphStyle SummaryStyle { get; set; }
        public ClonedParagraphStyle SectionHeadingStyle { get; set; }
        public ClonedParagraphStyle ArticleHeadingStyle { get; set; }
        public ClonedParagraphStyle LegalBasisStyle { get; set; }

        // Page Numbering
        public bool HasPageNumbers { get; set; }
        public bool PageNumberInHeader { get; set; }
        public int PageNumberAlignment { get; set; }
        public float PageNumberFontSizePt { get; set; }
        public string PageNumberFontName { get; set; }
        public bool PageNumberBold { get; set; }

        // Table style
        public bool HasTableSample { get; set; }
        public bool TableBordersEnabled { get; set; }
        public int TableBorderLineStyle { get; set; }
        public int TableBorderLineWidth { get; set; }
        public int TableBorderColor { get; set; }
        public string TableFontName { get; set; }
        public float TableFontSizePt { get; set; }
        public float TableTopPaddingPt { get; set; }
        public float TableBottomPaddingPt { get; set; }
        public float TableLeftPaddingPt { get; set; }
        public float TableRightPaddingPt { get; set; }
        public bool TableRepeatHeaderRow { get; set; }
        public bool TableAllowBreakAcrossPages { get; set; }

        /// <summary>
        /// ExtractedAt is stamped once, in local time, when the object is built. HasTableSample,
        /// PageNumberBold and TableAllowBreakAcrossPages are left false.
        /// </summary>
        public DocumentFormatProfile()
        {
            SourceName = "";
            ExtractedAt = DateTime.Now.ToString("dd/MM/yyyy HH:mm");

            // Default: A4 Portrait with PRIRENIA0 margins (20/30/15/20 mm)
            PaperSize = (int)Word.WdPaperSize.wdPaperA4;
            Orientation = (int)Word.WdOrientation.wdOrientPortrait;
            PageWidthPt = WordFormatterEngine.MmToPoints(210.0f);
            PageHeightPt = WordFormatterEngine.MmToPoints(297.0f);
            TopMarginPt = WordFormatterEngine.MmToPoints(20.0f);
            BottomMarginPt = WordFormatterEngine.MmToPoints(20.0f);
            LeftMarginPt = WordFormatterEngine.MmToPoints(30.0f);
            RightMarginPt = WordFormatterEngine.MmToPoints(15.0f);
            HeaderDistancePt = WordFormatterEngine.MmToPoints(12.0f);
            FooterDistancePt = WordFormatterEngine.MmToPoints(12.0f);
            DifferentFirstPageHeaderFooter = true;

            BodyStyle = new ClonedParagraphStyle();
            // Each heading style begins from the body defaults and overrides only the listed
            // properties, so font name, size and line spacing stay the same as BodyStyle's.
            DocTypeTitleStyle = new ClonedParagraphStyle { Bold = true, Alignment = (int)Word.WdParagraphAlignment.wdAlignParagraphCenter, FirstLineIndentPt = 0.0f, SpaceBeforePt = 6.0f, SpaceAfterPt = 2.0f };
            SummaryStyle = new ClonedParagraphStyle { Bold = true, Alignment = (int)Word.WdParagraphAlignment.wdAlignParagraphCenter, FirstLineIndentPt = 0.0f, SpaceBeforePt = 2.0f, SpaceAfterPt = 8.0f };
            SectionHeadingStyle = new ClonedParagraphStyle { Bold = true, Alignment = (int)Word.WdParagraphAlignment.wdAlignParagraphCenter, FirstLineIndentPt = 0.0f, SpaceBeforePt = 6.0f, SpaceAfterPt = 6.0f };
            ArticleHeadingStyle = new ClonedParagraphStyle { Bold = false, Alignment = (int)Word.WdParagraphAlignment.wdAlignParagraphJustify, FirstLineIndentPt = 36.0f, SpaceBeforePt = 0.0f, SpaceAfterPt = 6.0f };
            LegalBasisStyle = new ClonedParagraphStyle { Italic = true, Alignment = (int)Word.WdParagraphAlignment.wdAlignParagraphJustify, FirstLineIndentPt = 36.0f, SpaceBeforePt = 0.0f, SpaceAfterPt = 6.0f };

            HasPageNumbers = true;
            PageNumberInHeader = true;
            PageNumberAlignment = (int)Word.WdParagraphAlignment.wdAlignParagraphCenter;
            PageNumberFontSizePt = 13.0f;
            PageNumberFontName = "Times New Roman";

            TableBordersEnabled = true;
            TableBorderLineStyle = (int)Word.WdLineStyle.wdLineStyleSingle;
            TableBorderLineWidth = (int)Word.WdLineWidth.wdLineWidth050pt;
            TableBorderColor = 0;
            TableFontName = "Times New Roman";
            TableFontSizePt = 13.0f;
            TableTopPaddingPt = 3.0f;
            TableBottomPaddingPt = 3.0f;
            TableLeftPaddingPt = 4.5f;
            TableRightPaddingPt = 4.5f;
            TableRepeatHeaderRow = true;
        }

        /// <summary>
        /// Builds one bullet line per topic from the current field values. The text is rebuilt on
        /// every call, so edits to the fields show up on the next call.
        /// </summary>
        public string BuildPreviewSummary()
        {
            var sb = new StringBuilder();
            float wMm = WordFormatterEngine.PointsToMm(PageWidthPt);
            float hMm = WordFormatterEngine.PointsToMm(PageHeightPt);
            string orientStr = Orientation == (int)Word.WdOrientation.wdOrientLandscape ? "Ngang" : "Đứng";
            // A size counts as A4 within 3mm in either orientation, so 209.9 x 297.0 gives "A4
            // (...)" while 215.9 x 279.4 prints its own dimensions. The orientation label comes
            // from the Orientation field, not from the page dimensions.
            string paperStr = (Math.Abs(wMm - 210) <= 3 && Math.Abs(hMm - 297) <= 3) || (Math.Abs(wMm - 297) <= 3 && Math.Abs(hMm - 210) <= 3) 
                              ? $"A4 ({orientStr})" 
                              : $"{wMm:0.#} x {hMm:0.#} mm ({orientStr})";

            // A null or empty SourceName is replaced with a generic fallback label.
            sb.AppendFormat("• Nguồn mẫu: {0} ({1})\r\n", string.IsNullOrEmpty(SourceName) ? "Văn bản mẫu" : SourceName, ExtractedAt);
            sb.AppendFormat("• Khổ giấy & Lề: {0} | Trên {1:0.#}mm, Dưới {2:0.#}mm, Trái {3:0.#}mm, Phải {4:0.#}mm\r\n",
                paperStr,
                WordFormatterEngine.PointsToMm(TopMarginPt),
                WordFormatterEngine.PointsToMm(BottomMarginPt),
                WordFormatterEngine.PointsToMm(LeftMarginPt),
                WordFormatterEngine.PointsToMm(RightMarginPt));

            string alignStr = AlignmentName(BodyStyle.Alignment);
            string lineStr = FormatLineSpacingDescription(BodyStyle);
            // The first-line indent is converted from points to centimetres inline, so the default
            // 36pt prints as 36 * 2.54 / 72 = 1.27.
            sb.AppendFormat("• Nội dung chính: {0}, {1:0.#}pt | Căn: {2} | Thụt đầu dòng: {3:0.##} cm\r\n",
                BodyStyle.FontName,
                BodyStyle.FontSizePt,
                alignStr,
                (BodyStyle.FirstLineIndentPt * 2.54f / 72f));
            sb.AppendFormat("• Giãn dòng & Đoạn: {0} | Trước {1:0.#}pt, Sau {2:0.#}pt\r\n",
                lineStr,
                BodyStyle.SpaceBeforePt,
                BodyStyle.SpaceAfterPt);

            if (HasPageNumbers)
            {
                // The first-page suffix depends on DifferentFirstPageHeaderFooter, a section
                // property, and is shown only inside this page-numbering line.
                sb.AppendFormat("• Đánh số trang: {0} ({1}), {2} {3:0.#}pt{4}\r\n",
                    PageNumberInHeader ? "Lề trên (Header)" : "Lề dưới (Footer)",
                    AlignmentName(PageNumberAlignment),
                    PageNumberFontName,
                    PageNumberFontSizePt,
                    DifferentFirstPageHeaderFooter ? ", ẩn trang 1" : "");
            }
            else
            {
                sb.AppendLine("• Đánh số trang: Không đánh số trang");
            }

            if (HasTableSample)
            {
                // This final line ends with no line break, unlike the lines before it.
                sb.AppendFormat("• Bảng biểu mẫu: {0}, {1:0.#}pt, {2}{3}",
                    TableFontName,
                    TableFontSizePt,
                    TableBordersEnabled ? "Có viền" : "Không viền",
                    TableRepeatHeaderRow ? ", lặp dòng tiêu đề" : "");
            }
            else
            {
                // With no table sample, fixed text is printed and the Table* fields are not read.
                sb.Append("• Bảng biểu: Theo chuẩn hành chính gọn sạch (viền 0.5pt, lặp tiêu đề)");
            }

            return sb.ToString();
        }

        /// <summary>
        /// Any value other than the four handled alignments falls to the default label.
        /// </summary>
        private static string AlignmentName(int align)
        {
            switch (align)
            {
                case (int)Word.WdParagraphAlignment.wdAlignParagraphLeft: return "Trái";
                case (int)Word.WdParagraphAlignment.wdAlignParagraphCenter: return "Giữa";
                case (int)Word.WdParagraphAlignment.wdAlignParagraphRight: return "Phải";
                case (int)Word.WdParagraphAlignment.wdAlignParagraphJustify: return "Đều 2 bên";
                default: return "Mặc định";
            }
        }

        /// <summary>
        /// The checks run in order. Multiple spacing is shown as a multiple of 12pt, so 18pt gives
        /// 1.5x. A non-positive LineSpacingPt, or any other rule, falls through to a plain point
        /// value, such as "12pt".
        /// </summary>
        private static string FormatLineSpacingDescription(ClonedParagraphStyle st)
        {
            if (st.LineSpacingRule == (int)Word.WdLineSpacing.wdLineSpaceSingle) return "Đơn (1.0)";
            if (st.LineSpacingRule == (int)Word.WdLineSpacing.wdLineSpace1pt5) return "1.5 dòng";
            if (st.LineSpacingRule == (int)Word.WdLineSpacing.wdLineSpaceDouble) return "Đôi (2.0)";
            if (st.LineSpacingRule == (int)Word.WdLineSpacing.wdLineSpaceMultiple && st.LineSpacingPt > 0) 
                return $"Multiple {(st.LineSpacingPt / 12.0f):0.##}x";
            return $"{st.LineSpacingPt:0.#}pt";
        }
    }

    /// <summary>
    /// Flags, all true by default, that name which groups of formatting are to be carried over.
    /// </summary>
    public class FormatCloneOptions
    {
        public bool ClonePageSetup { get; set; }
        public bool CloneBodyFontAndParagraph { get; set; }
        public bool CloneHeadingStyles { get; set; }
        public bool ClonePageNumbering { get; set; }
        public bool CloneTables { get; set; }
        public bool ClearHighlightAndShading { get; set; }

        public FormatCloneOptions()
        {
            ClonePageSetup = true;
            CloneBodyFontAndParagraph = true;
            CloneHeadingStyles = true;
            ClonePageNumbering = true;
            CloneTables = true;
            ClearHighlightAndShading = true;
        }
    }

    /// <summary>
    /// Counters describing what a formatting pass changed; this class only stores them and reports
    /// them.
    /// </summary>
    public class FormatCloneResult
    {
        public int SectionsUpdated { get; set; }
        public int ParagraphsUpdated { get; set; }
        public int TablesUpdated { get; set; }
        public bool PageNumberUpdated { get; set; }

        /// <summary>
        /// The section and paragraph counts are always listed, even when zero. The table line
        /// appears only for a count above zero, and the page-number line only when the flag is set.
        /// Lines end with "\n", and the closing undo hint has no trailing break.
        /// </summary>
        public string BuildSummaryMessage(string sourceName)
        {
            var sb = new StringBuilder();
            sb.AppendFormat("Đã sao chép và áp dụng toàn bộ định dạng từ \"{0}\" sang văn bản hiện tại!\n\n", string.IsNullOrEmpty(sourceName) ? "Văn bản mẫu" : sourceName);
            sb.AppendFormat("• Số Section cập nhật khổ giấy & lề: {0}\n", SectionsUpdated);
            sb.AppendFormat("• Số đoạn văn được đồng bộ phông & căn lề: {0}\n", ParagraphsUpdated);
            if (TablesUpdated > 0)
                sb.AppendFormat("• Số bảng biểu được đồng bộ: {0}\n", TablesUpdated);
            if (PageNumberUpdated)
                sb.AppendLine("• Đã đồng bộ quy cách đánh số trang");
            sb.Append("\n(Bấm Ctrl+Z nếu muốn hoàn tác toàn bộ chỉ với 1 bước)");
            return sb.ToString();
        }
    }
}
