/*
 * Builds a formatting profile from an open Word document by reading the first section's page
 * setup, the Normal style's font and up to the first 120 non-table paragraphs. Each paragraph is
 * sorted by regex into title, summary, section heading, article heading, legal basis or body
 * candidate, and the first match for each role sets that role's style. The body style is then
 * picked from up to 25 candidates. Roles that found no match are derived from the body or title
 * style, and page-number and table settings are added last. Each COM read sits in its own try
 * block, so a failure keeps the default instead of aborting.
 */
using System;
using System.Collections.Generic;

namespace WordPRIRENIA0AddIn
{
    public static partial class FormatCloneService
    {
        public static DocumentFormatProfile ExtractProfileFromDocument(dynamic doc, string sourceName)
        {
            if (doc == null) throw new ArgumentNullException("doc");

            DocumentFormatProfile profile = new DocumentFormatProfile
            {
                SourceName = sourceName ?? "",
                ExtractedAt = DateTime.Now.ToString("dd/MM/yyyy HH:mm")
            };

            dynamic ps = null;
            try
            {
                // Word collections are 1-based, so this reads only the first section's page setup.
                // Each value passes the profile's current value as the fallback, together with
                // bounds in points.
                ps = doc.Sections[1].PageSetup;
                profile.PaperSize = SafeInt(ps.PaperSize, 7);
                profile.Orientation = SafeInt(ps.Orientation, 0);
                profile.PageWidthPt = SafeFloat(ps.PageWidth, profile.PageWidthPt, 100f, 3000f);
                profile.PageHeightPt = SafeFloat(ps.PageHeight, profile.PageHeightPt, 100f, 3000f);
                profile.TopMarginPt = SafeFloat(ps.TopMargin, profile.TopMarginPt, 5f, 300f);
                profile.BottomMarginPt = SafeFloat(ps.BottomMargin, profile.BottomMarginPt, 5f, 300f);
                profile.LeftMarginPt = SafeFloat(ps.LeftMargin, profile.LeftMarginPt, 5f, 300f);
                profile.RightMarginPt = SafeFloat(ps.RightMargin, profile.RightMarginPt, 5f, 300f);
                profile.HeaderDistancePt = SafeFloat(ps.HeaderDistance, profile.HeaderDistancePt, 0f, 200f);
                profile.FooterDistancePt = SafeFloat(ps.FooterDistance, profile.FooterDistancePt, 0f, 200f);
                // Word returns this flag as a number, so any nonzero value counts as true.
                profile.DifferentFirstPageHeaderFooter = SafeInt(ps.DifferentFirstPageHeaderFooter, 0) != 0;
            }
            catch
            {
            }

            try
            {
                dynamic normalStyle = doc.Styles["Normal"];
                string globalFont = (string)normalStyle.Font.Name;
                if (!string.IsNullOrWhiteSpace(globalFont)) profile.BodyStyle.FontName = globalFont;
                // Unlike the page values, the fallback here is a fixed 14pt rather than the
                // profile's current size.
                profile.BodyStyle.FontSizePt = SafeFloat(normalStyle.Font.Size, 14f, 6f, 72f);
                profile.BodyStyle.FontColor = SafeInt(normalStyle.Font.Color, 0);
            }
            catch { }

            List<ClonedParagraphStyle> bodyCandidates = new List<ClonedParagraphStyle>();
            bool needTitle = false;
            bool needSummary = false;
            bool needSection = false;
            bool needArticle = false;
            bool needLegal = false;
            int total = 0;

            try { total = (int)doc.Paragraphs.Count; } catch { }
            // If reading Count fails, total stays 0, the loop is skipped and every role falls
            // through to the derived styles below.
            int limit = Math.Min(total, 120);

            for (int k = 1; k <= limit; k++)
            {
                try
                {
                    dynamic ptr = doc.Paragraphs[k];
                    dynamic range = ptr.Range;
                    bool inTable = false;
                    // Table paragraphs are skipped so cell formatting cannot claim a role. A
                    // failed Information read counts as not in a table.
                    try { inTable = (bool)range.Information[wdWithInTable]; } catch { }
                    if (inTable) continue;

                    // Trimming removes the paragraph mark, line breaks, the cell-end character,
                    // spaces and tabs, so blank paragraphs become empty and are skipped.
                    string txt = ((string)range.Text ?? "").Trim(new char[] { '\r', '\n', '\u0007', ' ', '\t' });
                    if (String.IsNullOrEmpty(txt)) continue;

                    // At this point the body style passed in holds only the Normal font values.
                    dynamic s = ReadParagraphStyle(ptr, range, profile.BodyStyle);

                    // Branch order matters. Once a title is found, the next paragraph that is not
                    // legal basis or command text and is at most 220 characters becomes the
                    // summary, even if it also looks like a section heading.
                    if (!needTitle && DocTypeRegex.IsMatch(txt))
                    {
                        profile.DocTypeTitleStyle = s;
                        needTitle = true;
                    }
                    else if (needTitle && !needSummary && !LegalBasisRegex.IsMatch(txt) && !CommandColonRegex.IsMatch(txt) && txt.Length <= 220)
                    {
                        profile.SummaryStyle = s;
                        needSummary = true;
                    }
                    else if (!needSection && (HeadingSectionRegex.IsMatch(txt) || RomanHeadingRegex.IsMatch(txt)))
                    {
                        profile.SectionHeadingStyle = s;
                        needSection = true;
                    }
                    else if (!needArticle && HeadingArticleRegex.IsMatch(txt))
                    {
                        profile.ArticleHeadingStyle = s;
                        needArticle = true;
                    }
                    else if (!needLegal && LegalBasisRegex.IsMatch(txt))
                    {
                        profile.LegalBasisStyle = s;
                        needLegal = true;
                    }
                    else if (txt.Length >= 35 && !txt.StartsWith("Nơi nhận", StringComparison.OrdinalIgnoreCase) && bodyCandidates.Count < 25)
                    {
                        // Only paragraphs of 35 or more characters that do not start with "Nơi
                        // nhận" are kept, up to 25 of them.
                        bodyCandidates.Add(s);
                    }
                }
                catch { }
            }

            // With no candidates, the body style keeps the Normal-style values read above.
            if (bodyCandidates.Count > 0) profile.BodyStyle = SelectMostRepresentativeBodyStyle(bodyCandidates);
            // These fallbacks clone the final body style, so they must run after the selection
            // above.
            if (!needTitle)
            {
                profile.DocTypeTitleStyle = profile.BodyStyle.Clone();
                profile.DocTypeTitleStyle.Bold = true;
                profile.DocTypeTitleStyle.Alignment = 1;
                profile.DocTypeTitleStyle.FirstLineIndentPt = 0;
            }
            if (!needSummary)
            {
                // The summary falls back to the title style, which may itself be the derived bold
                // centered copy.
                profile.SummaryStyle = profile.DocTypeTitleStyle.Clone();
            }
            if (!needSection)
            {
                profile.SectionHeadingStyle = profile.BodyStyle.Clone();
                profile.SectionHeadingStyle.Bold = true;
                profile.SectionHeadingStyle.Alignment = 1;
                profile.SectionHeadingStyle.FirstLineIndentPt = 0;
            }
            if (!needArticle)
            {
                profile.ArticleHeadingStyle = profile.BodyStyle.Clone();
            }
            if (!needLegal)
            {
                profile.LegalBasisStyle = profile.BodyStyle.Clone();
                profile.LegalBasisStyle.Italic = true;
            }

            // Page numbering and table settings are written into the same profile after all
            // paragraph styles are settled.
            ExtractPageNumberSpec(doc, profile);
            ExtractTableSpec(doc, profile);
            return profile;
        }
    }
}
