using System.Collections.Generic;

namespace WordPRIRENIA0AddIn
{
    /// <summary>Gợi ý dòng kiểm tra / chỉnh sửa nội dung từ AI.</summary>
    public class AiSuggestion
    {
        /// <summary>
        /// Text of the passage being checked, paired with the proposed replacement in Suggested.
        /// </summary>
        public string Original { get; set; }
        public string Suggested { get; set; }
        public string Reason { get; set; }
        public string Category { get; set; }
    }

    /// <summary>Kết quả soạn thảo văn bản hành chính mới từ AI.</summary>
    public class AiDraftResult
    {
        public string Summary { get; set; }
        public string RecipientOrBasis { get; set; }
        /// <summary>
        /// Initialised to an empty list so callers can add paragraphs without a null check.
        /// </summary>
        public List<string> BodyParagraphs { get; set; } = new List<string>();

        public AiDraftResult()
        {
        }
    }
}
