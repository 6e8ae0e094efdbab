using System;
using System.Linq;
using System.Web.Script.Serialization;
using System.Windows.Forms;

namespace WordPRIRENIA0AddIn
{
    public static partial class FormatCloneService
    {
        /// <summary>
        /// Rebuilds page numbering in every section from the profile; any failure inside one
        /// section is swallowed and the loop moves on to the next.
        /// </summary>
        private static void ApplyPageNumberingFromProfile(dynamic doc, DocumentFormatProfile profile)
        {
            int sectionCount = 0;
            // If the section count cannot be read it stays zero and nothing is changed.
            try { sectionCount = (int)doc.Sections.Count; } catch {}
            for (int i = 1; i <= sectionCount; i++)
            {
                try
                {
                    dynamic sec = doc.Sections[i];
                    
                    // Only the first section keeps a different first page, and only if the profile recorded one.
                    sec.PageSetup.DifferentFirstPageHeaderFooter = i == 1 && profile.DifferentFirstPageHeaderFooter ? -1 : 0;
                    
                    dynamic primaryHeader = sec.Headers[1];
                    dynamic primaryFooter = sec.Footers[1];
                    
                    // Wipe existing page fields/content from typical locations so we don't end up with duplicates
                    try { primaryHeader.Range.Delete(); } catch {}
                    // Both header and footer are cleared even when numbering goes in only one of
                    // them, so a number on the opposite side does not survive.
                    try { primaryFooter.Range.Delete(); } catch {}
                    
                    // With no page numbers recorded, sections are left cleared and nothing is
                    // added.
                    if (!profile.HasPageNumbers) continue;
                    
                    // Apply page numbers depending on recorded profile
                    dynamic targetHeaderFooter = profile.PageNumberInHeader ? primaryHeader : primaryFooter;
                    
                    // Later sections are linked to the previous header/footer
                    if (i > 1)
                    {
                         // -1 is the COM true value; linking makes later sections show the first
                         // section's header or footer.
                         targetHeaderFooter.LinkToPrevious = -1;
                    }

                    dynamic targetRange = targetHeaderFooter.Range;
                    targetRange.ParagraphFormat.Alignment = profile.PageNumberAlignment;
                    targetRange.Font.Name = string.IsNullOrWhiteSpace(profile.PageNumberFontName) ? profile.BodyStyle.FontName : profile.PageNumberFontName;
                    // Sizes of 6 pt or less fall back to 13 pt.
                    targetRange.Font.Size = profile.PageNumberFontSizePt > 6 ? profile.PageNumberFontSizePt : 13;
                    targetRange.Font.Color = profile.BodyStyle.FontColor;
                    targetRange.Font.Bold = profile.PageNumberBold ? -1 : 0;
                    
                    if (i == 1)
                    {
                        // Numbering restarts at 1 only in the first section; linked later sections
                        // continue the count.
                        targetHeaderFooter.PageNumbers.RestartNumberingAtSection = true;
                        targetHeaderFooter.PageNumbers.StartingNumber = 1;
                    }
                    
                    // The field is inserted after the range was formatted, so its text is restyled
                    // below.
                    doc.Fields.Add(targetRange, wdFieldPage);

                    // Reapply the formatting to the range that now holds the field
                    targetHeaderFooter.Range.Font.Name = string.IsNullOrWhiteSpace(profile.PageNumberFontName) ? profile.BodyStyle.FontName : profile.PageNumberFontName;
                    targetHeaderFooter.Range.Font.Size = profile.PageNumberFontSizePt > 6 ? profile.PageNumberFontSizePt : 13;
                    targetHeaderFooter.Range.Font.Color = profile.BodyStyle.FontColor;
                    targetHeaderFooter.Range.Font.Bold = profile.PageNumberBold ? -1 : 0;
                    targetHeaderFooter.Range.ParagraphFormat.Alignment = profile.PageNumberAlignment;
                }
                catch
                {
                    // Ignore errors for header setup during section apply
                }
            }
        }
    }
}
