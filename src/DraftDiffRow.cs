namespace WordPRIRENIA0AddIn
{
    /// <summary>One row of the explanation table that compares two drafts.</summary>
    public class DraftDiffRow
    {
        public int Index { get; set; }
        public string SectionContext { get; set; }
        public string ChangeType { get; set; }
        public string OldText { get; set; }
        public string NewText { get; set; }
        public string Note { get; set; }
    }
}
