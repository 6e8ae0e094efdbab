/*
 * Copies formatting from a saved template profile onto Word's active document through late-bound
 * COM calls, all inside one RunWithUndo call labelled as a single undo action. Each option flag
 * turns on an independent stage: clearing highlight and shading, page setup per section, the
 * Normal style font, a paragraph classification pass, page numbering and tables. The paragraph
 * pass walks paragraphs in order and carries state from one to the next, so how a paragraph is
 * styled depends on the paragraphs before it. Failures on a single section or paragraph are
 * swallowed and that item is simply not counted in the returned result.
 */
using System;

namespace WordPRIRENIA0AddIn
{
    /// <summary>
    /// Copy toàn bộ định dạng từ văn bản mẫu (DocumentFormatProfile)
    /// sang văn bản đang soạn: page setup, kiểu đoạn, font body, số trang.
    /// </summary>
    public static partial class FormatCloneService
    {
        /// <summary>
        /// A null profile, or no open document, returns a result with default counts and touches
        /// nothing; a null options falls back to a new FormatCloneOptions.
        /// </summary>
        public static FormatCloneResult ApplyProfileToActiveDocument(
            object wordAppObj,
            DocumentFormatProfile profile,
            FormatCloneOptions options)
        {
            var result = new FormatCloneResult();
            if (profile == null) return result;
            if (options == null) options = new FormatCloneOptions();

            dynamic app = wordAppObj;
            if (app == null || app.Documents.Count == 0) return result;
            dynamic doc = app.ActiveDocument;

            // The lambda writes its counts into result through the closure.
            WordFormatterEngine.RunWithUndo(wordAppObj, "Copy toàn bộ định dạng từ văn bản mẫu", () =>
            {
                if (options.ClearHighlightAndShading)
                {
                    try
                    {
                        // Setting these on doc.Content applies them to the whole main text at
                        // once; any COM error here is ignored so the other stages still run.
                        doc.Content.HighlightColorIndex = 0; // wdNoHighlight
                        doc.Content.Shading.BackgroundPatternColor = -16777216; // wdColorAutomatic
                    }
                    catch { }
                }

                if (options.ClonePageSetup)
                {
                    int sectionCount = 0;
                    // If the section count can't be read it stays 0 and the page setup loop does
                    // nothing.
                    try { sectionCount = (int)doc.Sections.Count; } catch { }
                    for (int s = 1; s <= sectionCount; s++)
                    {
                        try
                        {
                            dynamic section = doc.Sections[s];
                            section.PageSetup.Orientation = profile.Orientation;
                            section.PageSetup.PaperSize = profile.PaperSize;
                            // Explicit width and height are written only when both exceed 100
                            // points, so a profile holding 0 for either leaves the size to
                            // PaperSize alone.
                            if (profile.PageWidthPt > 100f && profile.PageHeightPt > 100f)
                            {
                                section.PageSetup.PageWidth = profile.PageWidthPt;
                                section.PageSetup.PageHeight = profile.PageHeightPt;
                            }
                            section.PageSetup.TopMargin = profile.TopMarginPt;
                            section.PageSetup.BottomMargin = profile.BottomMarginPt;
                            section.PageSetup.LeftMargin = profile.LeftMarginPt;
                            section.PageSetup.RightMargin = profile.RightMarginPt;
                            section.PageSetup.HeaderDistance = profile.HeaderDistancePt;
                            section.PageSetup.FooterDistance = profile.FooterDistancePt;
                            // Reached only if every property above succeeded; a throw midway
                            // leaves the earlier properties applied but the section uncounted.
                            result.SectionsUpdated++;
                        }
                        catch { }
                    }
                }

                if (options.CloneBodyFontAndParagraph)
                {
                    try
                    {
                        dynamic normalStyle = doc.Styles["Normal"];
                        if (!string.IsNullOrWhiteSpace(profile.BodyStyle.FontName))
                            normalStyle.Font.Name = profile.BodyStyle.FontName;
                        // The size is applied only when above 5 points, so an unset 0 size is
                        // skipped, while the colour is written whatever its value.
                        if (profile.BodyStyle.FontSizePt > 5f)
                            normalStyle.Font.Size = profile.BodyStyle.FontSizePt;
                        normalStyle.Font.Color = profile.BodyStyle.FontColor;
                    }
                    catch { }
                }

                if (options.CloneBodyFontAndParagraph || options.CloneHeadingStyles)
                {
                    int paraCount = 0;
                    try { paraCount = (int)doc.Paragraphs.Count; } catch { }
                    // recipientAddress is on while inside a recipient list, afterDocTypeHeading
                    // marks the paragraph right after a document-type title, and bodyTextParaIndex
                    // counts paragraphs that reach classification.
                    bool recipientAddress = false;
                    bool afterDocTypeHeading = false;
                    int bodyTextParaIndex = 0; // đếm đoạn không rỗng (dùng cho heading-area logic)

                    for (int p = 1; p <= paraCount; p++)
                    {
                        try
                        {
                            dynamic para = doc.Paragraphs[p];
                            dynamic rng = para.Range;
                            bool inTable = false;
                            try { inTable = (bool)rng.Information[wdWithInTable]; } catch { }
                            // Table paragraphs are skipped before any state changes, so they
                            // neither end a recipient list nor advance bodyTextParaIndex.
                            if (inTable) continue;

                            string text = ((string)rng.Text ?? "").Trim('\r', '\n', '\a', ' ', '\t');
                            if (string.IsNullOrEmpty(text))
                            {
                                // An empty paragraph ends a recipient list.
                                recipientAddress = false;
                                continue;
                            }

                            if (RecipientHeaderRegex.IsMatch(text))
                            {
                                recipientAddress = true;
                                continue;
                            }

                            // While in recipient mode, lines starting with "-" or "•" are skipped
                            // unstyled; the first other line ends the mode and is classified
                            // normally.
                            if (recipientAddress && (text.StartsWith("-") || text.StartsWith("•")))
                                continue;
                            recipientAddress = false;
                            bodyTextParaIndex++;

                            // Titles are looked for only among the first 8 counted paragraphs; a
                            // match at the 9th falls through to the later checks.
                            if (options.CloneHeadingStyles && bodyTextParaIndex <= 8 && DocTypeRegex.IsMatch(text))
                            {
                                ApplyStyleToParagraph(para, rng, profile.DocTypeTitleStyle, true, true);
                                try { para.KeepWithNext = -1; } catch { }
                                afterDocTypeHeading = true;
                                result.ParagraphsUpdated++;
                                continue;
                            }

                            // Only the single counted paragraph right after a title can become the
                            // summary, and only if it matches none of the four other patterns; the
                            // flag is cleared on both paths.
                            if (options.CloneHeadingStyles && afterDocTypeHeading
                                && !LegalBasisRegex.IsMatch(text)
                                && !CommandColonRegex.IsMatch(text)
                                && !HeadingSectionRegex.IsMatch(text)
                                && !HeadingArticleRegex.IsMatch(text))
                            {
                                ApplyStyleToParagraph(para, rng, profile.SummaryStyle, true, true);
                                try { para.KeepWithNext = -1; } catch { }
                                afterDocTypeHeading = false;
                                result.ParagraphsUpdated++;
                                continue;
                            }
                            afterDocTypeHeading = false;

                            // The checks run in a fixed order and the first match wins through
                            // continue, so a paragraph matching several patterns gets the earliest
                            // style.
                            if (options.CloneHeadingStyles && CommandColonRegex.IsMatch(text))
                            {
                                ApplyStyleToParagraph(para, rng, profile.DocTypeTitleStyle, true, true);
                                try { para.KeepWithNext = -1; } catch { }
                                result.ParagraphsUpdated++;
                                continue;
                            }

                            // The 120-character limit keeps long sentences that begin like a
                            // Roman-numeral heading from being styled as section headings.
                            if (options.CloneHeadingStyles && (HeadingSectionRegex.IsMatch(text) || (RomanHeadingRegex.IsMatch(text) && text.Length <= 120)))
                            {
                                ApplyStyleToParagraph(para, rng, profile.SectionHeadingStyle, true, true);
                                try { para.KeepWithNext = -1; } catch { }
                                result.ParagraphsUpdated++;
                                continue;
                            }

                            if (options.CloneHeadingStyles && HeadingArticleRegex.IsMatch(text))
                            {
                                // Unlike the other heading styles, article headings pass false as
                                // the last flag and do not get KeepWithNext.
                                ApplyStyleToParagraph(para, rng, profile.ArticleHeadingStyle, true, false);
                                result.ParagraphsUpdated++;
                                continue;
                            }

                            if (options.CloneHeadingStyles && LegalBasisRegex.IsMatch(text))
                            {
                                ApplyStyleToParagraph(para, rng, profile.LegalBasisStyle, true, true);
                                result.ParagraphsUpdated++;
                                continue;
                            }

                            // Paragraphs matching no heading pattern get the body style only when
                            // body cloning is on; with heading cloning alone they are left
                            // unchanged.
                            if (options.CloneBodyFontAndParagraph)
                            {
                                ApplyStyleToParagraph(para, rng, profile.BodyStyle, false, false);
                                result.ParagraphsUpdated++;
                            }
                        }
                        catch { }
                    }
                }

                if (options.ClonePageNumbering)
                {
                    ApplyPageNumberingFromProfile(doc, profile);
                    // Set once the numbering call returns, not based on what it changed.
                    result.PageNumberUpdated = true;
                }

                if (options.CloneTables)
                {
                    // TablesUpdated takes whatever count the table stage returns.
                    result.TablesUpdated = ApplyTableStyleFromProfile(doc, profile);
                }
            });

            return result;
        }
    }
}
