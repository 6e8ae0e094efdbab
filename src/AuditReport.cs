using System.Collections.Generic;

namespace WordPRIRENIA0AddIn
{
    /// <summary>
    /// Compliance audit report with score and per-item findings.
    /// </summary>
    public class AuditReport
    {
        /// <summary>Overall compliance score 0-100.</summary>
        public int ComplianceScore { get; set; }

        /// <summary>Total checks performed.</summary>
        public int TotalChecks { get; set; }

        /// <summary>Checks that passed.</summary>
        public int PassedChecks { get; set; }

        /// <summary>Paragraph-level issues that need fixing.</summary>
        public List<TextFinding> Findings { get; set; }

        /// <summary>Human-readable summary text.</summary>
        public string SummaryText { get; set; }

        /// <summary>
        /// Findings starts as an empty list so callers can add to it or iterate it without a null
        /// check; a report with no issues keeps an empty list rather than null.
        /// </summary>
        public AuditReport()
        {
            Findings = new List<TextFinding>();
        }
    }
}
