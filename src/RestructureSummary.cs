#region Script Metadata
/// <summary>
/// Tên script: DetectedGenreInfo.cs & RestructureSummary.cs
/// Trình duyệt: Microsoft Word (VSTO)
/// Mục đích: Cung cấp thông tin báo cáo chi tiết sau khi hoàn tất thao tác canh chỉnh bộ máy 1-Click (Restructure)
/// Tham gia lưu ý: Tích hợp in chỉ mục liệt kê các thao tác xử lý và quy chuẩn nhận diện tự động
/// </summary>
#endregion

using System.Collections.Generic;
using System.Text;

namespace WordPRIRENIA0AddIn
{
    public class DetectedGenreInfo
    {
        public string GenreCode { get; set; }
        public string GenreDisplayName { get; set; }
        public DocumentStandardType Standard { get; set; }
        public TemplateKind TemplateKind { get; set; }
        public string ExpectedAbbreviation { get; set; }
        public bool IsCongVan { get; set; }
        public bool HasExplicitDocType { get; set; }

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

    /// <summary>
    /// Collects the outcome of one restructure pass: the detected genre, the standard's display
    /// name, two flags for whether the header and footer blocks were standardized, and counters for
    /// each cleanup step. BuildUserSummaryMessage turns these into the text shown to the user.
    /// </summary>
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
        /// The constructor leaves every flag false and every counter at zero. A summary nobody
        /// fills in therefore reports only the fixed lines, with the default genre and standard
        /// names.
        /// </summary>
        public RestructureSummary()
        {
            DetectedGenre = new DetectedGenreInfo();
            StandardDisplayName = "Hành chính (NĐ 30/2020/NĐ-CP)";
        }

        /// <summary>
        /// Builds the report in a fixed order: genre, standard, a header line, the always-present
        /// layout line, then one line per optional item, then the page-numbering line and the undo
        /// hint. Optional items appear only when their flag is true or their counter is above zero.
        /// </summary>
        public string BuildUserSummaryMessage()
        {
            var sb = new StringBuilder();
            // A null DetectedGenre falls back to a fixed generic name. StandardDisplayName has no
            // such check, and a null there formats as an empty string.
            string genreName = DetectedGenre != null ? DetectedGenre.GenreDisplayName : "Văn bản hành chính";
            sb.AppendFormat("✔ Thể loại nhận diện tự động: {0}\n", genreName);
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

            // One positive count is enough to print this line, and both values are shown. For
            // example, Split 2 and Merged 0 prints 2 for the split paragraphs and 0 for the joined
            // lines.
            if (SplitParagraphsCount > 0 || MergedParagraphsCount > 0)
            {
                sb.AppendFormat("• Tự ngắt / gộp đoạn thông minh: tách {0} đoạn dính, nối {1} dòng đứt\n", SplitParagraphsCount, MergedParagraphsCount);
            }

            if (TablesFormattedCount > 0)
            {
                sb.AppendFormat("• Chuẩn hóa {0} bảng biểu nội dung (khớp A4, viền 0.5pt, lặp tiêu đề)\n", TablesFormattedCount);
            }

            // As with the paragraph line, either counter being positive prints both values. Note
            // that the whitespace count is the first placeholder and the paragraph count the
            // second.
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

            // This line and the layout line above are printed whatever the flags and counters say.
            // They describe steps the report assumes always run.
            sb.AppendLine("• Đánh số trang tự động giữa lề trên (ẩn trang đầu tiên)");
            // Append, not AppendLine, is used here, so the message ends on the undo hint with no
            // trailing newline.
            sb.Append("\n(Bấm Ctrl+Z nếu muốn hoàn tác toàn bộ chỉ với 1 bước)");
            return sb.ToString();
        }
    }

    /// <summary>
    /// The string properties start as null until a caller sets them. Only the index list is created
    /// up front.
    /// </summary>
    public class ExtractedHeaderInfo
    {
        public string ParentAgency { get; set; }
        public string IssuingAgency { get; set; }
        public string TopRightLine1 { get; set; }
        public string TopRightLine2 { get; set; }
        public string NumberLine { get; set; }
        public string DateLine { get; set; }
        /// <summary>
        /// Starts as an empty list, so callers can add indices without a null check unless they
        /// replace the list through the setter.
        /// </summary>
        public List<int> ConsumedParagraphIndices { get; set; }

        public ExtractedHeaderInfo()
        {
            ConsumedParagraphIndices = new List<int>();
        }
    }

    /// <summary>
    /// All three lists start empty rather than null, so a caller can append recipient lines, signer
    /// lines and indices straight away.
    /// </summary>
    public class ExtractedFooterInfo
    {
        public List<string> RecipientLines { get; set; }
        public List<string> SignerLines { get; set; }
        public List<int> ConsumedParagraphIndices { get; set; }

        public ExtractedFooterInfo()
        {
            RecipientLines = new List<string>();
            SignerLines = new List<string>();
            ConsumedParagraphIndices = new List<int>();
        }
    }
}
