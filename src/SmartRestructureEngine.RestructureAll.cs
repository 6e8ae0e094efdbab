/*
 * Runs a one-click cleanup of the active Word document as a single undo unit and records counts in
 * a RestructureSummary. Legacy font conversion, a formatting reset and paragraph split/merge come
 * first. Genre detection then reads the first 45 lines, and the genre chooses the effective config
 * and standard that the later steps use. Header and footer rebuilding is skipped for the
 * CV5512_GiaoAn standard. Page setup, fonts, tables, spelling, page numbering and blank-page
 * removal follow in a fixed order.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;

namespace WordPRIRENIA0AddIn {
    public static partial class SmartRestructureEngine {
        public static RestructureSummary RestructureAndFormatAll(object wordAppObj, AddInConfig config) {
            RestructureSummary summary = new RestructureSummary();
            dynamic wordApp = wordAppObj;
            // With no Word application or no open document, an empty summary with default values
            // is returned and nothing is edited.
            if (wordApp == null || (int)wordApp.Documents.Count == 0) return summary;
            // A null config falls back to the saved configuration from AddInConfig.Load().
            if (config == null) config = AddInConfig.Load();
            
            dynamic doc = wordApp.ActiveDocument;
            // The profile comes from the original config, not the genre-adjusted one built later.
            AgencyProfile profile = config.GetActiveProfile();

            // Every edit runs inside this lambda so that it can be undone as one step, and the
            // lambda fills the outer summary through the closure.
            WordFormatterEngine.RunWithUndo(wordAppObj, "Chuẩn hóa 1-Click thông minh", () => {
                // STEP 1: Converting legacy fonts first
                summary.LegacyConvertedCount = WordFormatterEngine.ConvertLegacyFonts(wordAppObj);
                
                // A failure in this reset is swallowed so the remaining steps still run.
                try {
                    // Clean highlight and background formatting
                    doc.Content.HighlightColorIndex = 0;
                    doc.Content.Shading.BackgroundPatternColor = -16777216;
                    doc.Content.Font.Name = "Times New Roman";
                    doc.Content.Font.Color = 0;
                } catch {}

                // STEP 2: Paragraph split and merge
                AutoSplitAndMergeInWord(doc, out int splitCount, out int mergedCount);
                summary.SplitParagraphsCount = splitCount;
                summary.MergedParagraphsCount = mergedCount;

                // Detect Genre from top lines
                List<string> topLines = CollectTopDocumentLines(doc, 45);
                DetectedGenreInfo genreInfo = DetectDocumentGenre(topLines);
                summary.DetectedGenre = genreInfo;
                
                // The effective config, not the caller's config, drives the page, font, table,
                // spelling and numbering steps below.
                AddInConfig effectiveConfig = BuildEffectiveConfigForGenre(config, genreInfo);
                StandardSpec spec = DocumentStandards.GetSpec(effectiveConfig.ActiveStandard);
                summary.StandardDisplayName = spec.DisplayName;

                if (spec.StandardType != DocumentStandardType.CV5512_GiaoAn) {
                    summary.HeaderStandardized = NormalizeOrRebuildHeader(doc, spec, profile, genreInfo);
                }

                if (spec.StandardType != DocumentStandardType.CV5512_GiaoAn) {
                    summary.FooterStandardized = NormalizeOrRebuildFooter(doc, effectiveConfig, profile);
                }

                // Cleanup & Format
                summary.ExtraSpacesCleaned = WordFormatterEngine.RemoveExtraSpaces(wordAppObj);
                
                // Apply standard page characteristics 
                WordFormatterEngine.FormatPageAndMargins(wordAppObj, effectiveConfig);
                WordFormatterEngine.FormatFontsAndParagraphs(wordAppObj, effectiveConfig);
                
                // Format Tables
                summary.TablesFormattedCount = WordFormatterEngine.FormatAdministrativeTables(wordAppObj, effectiveConfig);
                
                // Fix legal basis punctuation, spelling and case
                NormalizeLegalBasisPunctuationInWord(doc);
                // Legal-basis punctuation is normalized before the spelling and case pass runs.
                summary.SpellingParagraphsFixed = WordFormatterEngine.FixAllSpellingAndCase(wordAppObj, effectiveConfig);
                
                // Apply standard page numbering
                WordFormatterEngine.ApplyStandardPageNumbering(wordAppObj, effectiveConfig);
                
                // Cleanup blank pages
                summary.BlankPagesRemoved = WordFormatterEngine.DeleteBlankPages(wordAppObj);
            });
            return summary;
        }
    }
}
