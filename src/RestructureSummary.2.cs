/*
 * Plain data holders for a document restructuring step. DetectedGenreInfo records a detected genre
 * and starts out describing an official letter under the administrative standard.
 * RestructureSummary gathers flags and counters and turns them into a message for the user.
 * ExtractedHeaderInfo and ExtractedFooterInfo hold extracted header and footer text together with
 * a list of paragraph indices. WordFormatterEngine is declared here as an empty partial.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Security.Cryptography;
using System.Web.Script.Serialization;

namespace WordPRIRENIA0AddIn
{
    // === NHÓM 1: PHÂN LOẠI THỂ LOẠI & NHẬN DIỆN TỰ ĐỘNG ===
    public class DetectedGenreInfo
    {
        public string GenreCode { get; set; }
        public string GenreDisplayName { get; set; }
        public DocumentStandardType Standard { get; set; }
        public TemplateKind TemplateKind { get; set; }
        public string ExpectedAbbreviation { get; set; }
        public bool IsCongVan { get; set; }
        public bool HasExplicitDocType { get; set; }

        /// <summary>
        /// Every new instance starts as an official letter with an empty expected abbreviation and
        /// HasExplicitDocType false, so a caller that detects nothing still gets a complete record.
        /// </summary>
        public DetectedGenreInfo()
        {
            GenreCode = "CONG_VAN";
            GenreDisplayName = "Công văn";
            Standard = DocumentStandardType.PRIRENIA0_HanhChinh;
            TemplateKind = TemplateKind.CongVan;
            ExpectedAbbreviation = "";
            IsCongVan = true;
            HasExplicitDocType = false;
        }
    }

    // === TÓM TẮT KẾT QUẢ RESTRUCTURE ===
    public class RestructureSummary
    {
        public DetectedGenreInfo DetectedGenre { get; set; }
        public string StandardDisplayName { get; set; }
        public bool HeaderStandardized { get; set; }
        public bool FooterStandardized { get; set; }
        public int SplitParagraphsCount { get; set; }
        public int MergedParagraphsCount { get; set; }
        public int ExtraSpacesCleaned { get; set; }
        public int TablesFormattedCount { get; set; }
        public int SpellingParagraphsFixed { get; set; }
        public int LegacyConvertedCount { get; set; }
        public int BlankPagesRemoved { get; set; }

        /// <summary>
        /// Only these two properties are set here; the counters start at 0 and the flags at false,
        /// so a fresh summary lists only the fixed bullets.
        /// </summary>
        public RestructureSummary()
        {
            DetectedGenre = new DetectedGenreInfo();
            StandardDisplayName = "Hành chính (NĐ 30/2020/NĐ-CP)";
        }

        /// <summary>
        /// Writes the genre and standard lines first, then a blank line. The margin/font bullet and
        /// the page-numbering bullet are always written. Each other bullet appears only when its
        /// flag is true or one of its counters is positive.
        /// </summary>
        public string BuildUserSummaryMessage()
        {
            StringBuilder sb = new StringBuilder();
            // The fallback text is used only when DetectedGenre is null. A non-null genre whose
            // display name is null prints nothing after the label.
            string genre = DetectedGenre != null ? DetectedGenre.GenreDisplayName : "Văn bản hành chính";
            sb.AppendFormat("✔ Thể loại nhận diện tự động: {0}\n", genre);
            sb.AppendFormat("✔ Quy chuẩn áp dụng: {0}\n\n", StandardDisplayName);
            
            sb.AppendLine("Các hạng mục đã chuẩn hóa 1-Click:");
            sb.AppendLine("• Tự canh lề trang A4, phông Times New Roman, thụt lề 1,27cm & giãn đoạn 6pt");
            if (HeaderStandardized)
            {
                sb.AppendLine("• Chuẩn hóa / dựng bảng Tiêu đề cơ quan, Quốc hiệu, Số ký hiệu & Ngày tháng");
            }
            if (FooterStandardized)
            {
                sb.AppendLine("• Chuẩn hóa / dựng bảng Nơi nhận & Chữ ký 2 cột không viền");
            }
            // Either counter alone triggers the combined line, so the other prints as zero. For
            // example, Split 3 and Merged 0 gives "tách 3 đoạn dính, nối 0 dòng đứt".
            if (SplitParagraphsCount > 0 || MergedParagraphsCount > 0)
            {
                sb.AppendFormat("• Tự ngắt / gộp đoạn thông minh: tách {0} đoạn dính, nối {1} dòng đứt\n", SplitParagraphsCount, MergedParagraphsCount);
            }
            if (TablesFormattedCount > 0)
            {
                sb.AppendFormat("• Chuẩn hóa {0} bảng biểu nội dung (khớp A4, viền 0.5pt, lặp tiêu đề)\n", TablesFormattedCount);
            }
            // This check uses the same either-counter rule, so the line can print zero spaces or
            // zero paragraphs.
            if (SpellingParagraphsFixed > 0 || ExtraSpacesCleaned > 0)
            {
                sb.AppendFormat("• Dọn {0} khoảng trắng thừa & sửa chính tả/viết hoa trên {1} đoạn\n", ExtraSpacesCleaned, SpellingParagraphsFixed);
            }
            if (LegacyConvertedCount > 0)
            {
                sb.AppendFormat("• Chuyển mã TCVN3/VNI sang Unicode: {0} vị trí\n", LegacyConvertedCount);
            }
            if (BlankPagesRemoved > 0)
            {
                sb.AppendFormat("• Xóa {0} trang trắng dư thừa cuối văn bản\n", BlankPagesRemoved);
            }
            sb.AppendLine("• Đánh số trang tự động giữa lề trên (ẩn trang đầu tiên)");
            // This uses Append rather than AppendLine, so the returned text ends without a
            // trailing newline.
            sb.Append("\n(Bấm Ctrl+Z nếu muốn hoàn tác toàn bộ chỉ với 1 bước)");
            return sb.ToString();
        }
    }

    // === NHÓM 2: BÓC TÁCH TÁCH RIÊNG HEADER & FOOTER (Engineering Decoupling) ===
    public class ExtractedHeaderInfo
    {
        public string ParentAgency { get; set; }
        public string IssuingAgency { get; set; }
        public string TopRightLine1 { get; set; }
        public string TopRightLine2 { get; set; }
        public string NumberLine { get; set; }
        public string DateLine { get; set; }

        /// <summary>
        /// The constructor sets this to an empty list, so a new instance can be added to without a
        /// null check.
        /// </summary>
        public List<int> ConsumedParagraphIndices { get; set; }

        public ExtractedHeaderInfo()
        {
            ConsumedParagraphIndices = new List<int>();
        }
    }

    public class ExtractedFooterInfo
    {
        public List<string> RecipientLines { get; set; }
        public List<string> SignerLines { get; set; }

        public List<int> ConsumedParagraphIndices { get; set; }

        /// <summary>
        /// All three lists start empty rather than null.
        /// </summary>
        public ExtractedFooterInfo()
        {
            RecipientLines = new List<string>();
            SignerLines = new List<string>();
            ConsumedParagraphIndices = new List<int>();
        }
    }

    public static partial class WordFormatterEngine
    {
    }
}
