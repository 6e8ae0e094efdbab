/*
 * Plain data holders for a legal reference library: named groups of legal-basis lines, rules that
 * identify outdated citations by a regex or an exact text swap, and findings tied to a paragraph
 * index. LegalLibraryData bundles the groups and the rules.
 */
using System.Collections.Generic;

namespace WordPRIRENIA0AddIn
{
    public class LegalBasisGroup
    {
        public string Id { get; set; }
        public string GroupName { get; set; }
        public string Category { get; set; }
        public List<string> Lines { get; set; }

        public LegalBasisGroup()
        {
            // Starts with an empty list so callers can add lines without a null check, though the
            // setter can still assign null.
            Lines = new List<string>();
        }

        public override string ToString()
        {
            // Adds the bracketed category only when Category has non-blank text; for example,
            // Category "A" with GroupName "B" gives "[A] B", and a null GroupName shows the
            // placeholder.
            if (string.IsNullOrWhiteSpace(Category))
                return GroupName ?? "(Không tên)";
            return string.Format("[{0}] {1}", Category, GroupName ?? "(Không tên)");
        }
    }

    public class OutdatedLegalRule
    {
        public string Id { get; set; }
        public string RegexPattern { get; set; }
        public string OutdatedTitle { get; set; }
        public string ReplacedByTitle { get; set; }
        public string ExactReplaceFrom { get; set; }
        public string ExactReplaceTo { get; set; }
        public string Note { get; set; }
    }

    public class OutdatedCitationFinding
    {
        public int ParagraphIndex { get; set; }
        public string MatchedText { get; set; }
        public string OutdatedTitle { get; set; }
        public string ReplacedByTitle { get; set; }
        public string SuggestedReplacement { get; set; }
        public string Note { get; set; }
    }

    public class LegalLibraryData
    {
        public List<LegalBasisGroup> Groups { get; set; }
        public List<OutdatedLegalRule> Rules { get; set; }

        public LegalLibraryData()
        {
            // Both lists start empty, so a new library can be filled without null checks.
            Groups = new List<LegalBasisGroup>();
            Rules = new List<OutdatedLegalRule>();
        }
    }
}
