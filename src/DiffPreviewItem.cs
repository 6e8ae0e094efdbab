namespace WordPRIRENIA0AddIn
{
    /// <summary>
    /// One proposed change in the diff preview modal.
    /// </summary>
    public class DiffPreviewItem
    {
        /// <summary>Paragraph index in the document.</summary>
        public int ParagraphIndex { get; set; }

        /// <summary>Original text in the paragraph.</summary>
        public string OriginalText { get; set; }

        /// <summary>Proposed replacement text.</summary>
        public string ProposedText { get; set; }

        /// <summary>Display badge summarizing the reason for the change.</summary>
        public string ReasonSummary { get; set; }

        /// <summary>Whether the user selected this change for apply.</summary>
        public bool Selected { get; set; }
    }
}
