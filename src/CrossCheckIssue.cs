namespace WordPRIRENIA0AddIn
{
    /// <summary>
    /// One finding of the cross-check (money in figures and words, numbering, dates, references).
    /// Paragraph, table, row and column indexes are 1-based as Word counts them.
    /// </summary>
    public class CrossCheckIssue
    {
        public string Category { get; set; }
        public IssueSeverity Severity { get; set; }
        public string LocationLabel { get; set; }
        public string OriginalText { get; set; }
        public string SuggestedText { get; set; }
        public string Description { get; set; }
        public int ParagraphIndex { get; set; }
        public int TableIndex { get; set; }
        public int RowIndex { get; set; }
        public int ColIndex { get; set; }
        public bool CanAutoFix { get; set; }
    }
}
