/*
 * Holds one detected issue: its paragraph index, offset and length, category, severity, rule code,
 * original and suggested text, a message, and an auto-fix flag.
 */
namespace WordPRIRENIA0AddIn
{
    public class TextFinding
    {
        public IssueCategory Category { get; set; }
        public IssueSeverity Severity { get; set; }
        public int ParagraphIndex { get; set; }
        public int StartOffset { get; set; }
        public int Length { get; set; }
        public string OriginalText { get; set; }
        public string SuggestedText { get; set; }
        public string RuleCode { get; set; }
        public string Description { get; set; }
        public bool CanAutoFix { get; set; }
    }
}
