/*
 * Applies page layout, style typography, paragraph alignment and borders to a Word document
 * through late-bound COM calls, and marks up the document with highlights and comments. The layout
 * step first builds a plan from the document's paragraphs. The plan's actions are keyed by Word's
 * 1-based paragraph index and decide each paragraph's alignment. Each public method returns a
 * running count of what it changed. Failures on individual styles, suggestions or findings are
 * swallowed so the rest still run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace WordPRIRENIA0AddIn
{
    /// <summary>
    /// Bộ máy xử lý tài liệu Word.
    /// Phase 1 (Prepare thuần .NET) và Phase 2 (Apply với COM Interop).
    /// </summary>
    public static partial class WordFormatterEngine
    {
        /// <summary>Phase 2 — Đổi trang, bìa, justify, vẽ khung (cần COM Interop)</summary>
        public static int ApplyTemplateAndLayout(object doc, AddInConfig config)
        {
            int formattedCount = 0;
            // The plan is built before any formatting, so its paragraph indices refer to the
            // document as it was on entry.
            var plan = PRIRENIA0LayoutPlanner.Prepare(PrepareParagraphs(doc));

            try
            {
                if (config.Settings.ApplyPageSetup)
                {
                    dynamic document = doc;
                    document.PageSetup.PaperSize = ReflectionHelper.GetEnumValue("Word", "WdPaperSize", "wdPaperA4");
                    // 28.3465 converts centimetres to Word's points (72 / 2.54), so a 2 cm margin
                    // becomes about 56.69 pt.
                    document.PageSetup.TopMargin = config.Settings.TopMarginCm * 28.3465f;
                    document.PageSetup.BottomMargin = config.Settings.BottomMarginCm * 28.3465f;
                    document.PageSetup.LeftMargin = config.Settings.LeftMarginCm * 28.3465f;
                    document.PageSetup.RightMargin = config.Settings.RightMarginCm * 28.3465f;
                    document.PageSetup.HeaderDistance = config.Settings.HeaderDistanceCm * 28.3465f;
                    document.PageSetup.FooterDistance = config.Settings.FooterDistanceCm * 28.3465f;
                    formattedCount++;
                }

                // The empty catch below confines a failing style to itself, so the loop moves on
                // to the next style.
                foreach (dynamic style in ((dynamic)doc).Styles)
                {
                    try
                    {
                        // A style whose lowercased local name contains "bia" gets the cover style.
                        // When body formatting is on, every other style gets the body style.
                        if (config.Settings.ApplyCoverFormatting && style.NameLocal.ToString().ToLower().Contains("bia"))
                        {
                            ApplyTypographyToParagraphs(style, config.Settings.CoverStyle);
                            formattedCount += 7;
                        }
                        else if (config.Settings.ApplyBodyFormatting)
                            ApplyTypographyToParagraphs(style, config.Settings.BodyStyle);
                        // The title style is applied after the cover or body style, so it
                        // overrides them for headings matched by either name.
                        if (config.Settings.ApplyTitleFormatting && (style.NameLocal.ToString().ToLower().Contains("heading 1") || style.NameLocal.ToString().ToLower().Contains("tiêu đề 1")))
                            ApplyTypographyToParagraphs(style, config.Settings.TitleStyle);
                    }
                    catch { }
                }

                object justifyValue = ReflectionHelper.GetEnumValue("Word", "WdParagraphAlignment", "wdAlignParagraphJustify");
                dynamic paragraphs = ((dynamic)doc).Paragraphs;
                // The count is read once, and the loop starts at 1 because Word collections are
                // 1-based.
                int paragraphCount = (int)paragraphs.Count;
                for (int i = 1; i <= paragraphCount; i++)
                {
                    object paragraph = paragraphs[i];
                    dynamic range = ((dynamic)paragraph).Range;
                    // Blank or whitespace-only paragraphs are skipped and are not counted.
                    if (string.IsNullOrWhiteSpace(((dynamic)range).Text))
                        continue;

                    // A paragraph in the plan is never justified, even when structured alignment
                    // is turned off, but it is still counted.
                    if (plan.ParagraphActions.TryGetValue(i, out ParagraphFormattingAction action))
                    {
                        if (config.Settings.ApplyStructuredBodyAlignment)
                        {
                            dynamic pf = ((dynamic)paragraph).Format;
                            pf.Alignment = ReflectionHelper.GetEnumValue("Word", "WdParagraphAlignment", action.AlignmentName);
                        }
                        formattedCount++;
                    }
                    else if (config.Settings.ApplyJustifyAlignment)
                    {
                        dynamic pf = ((dynamic)paragraph).Format;
                        pf.Alignment = (int)justifyValue;
                        formattedCount++;
                    }
                }

                // Vẽ khung viền
                if (config.Settings.ApplyDashedBorders)
                {
                    AddBorderToParagraphs(doc, config);
                    formattedCount++;
                }
            }
            catch (Exception ex)
            {
                // Any exception here stops the remaining steps, including borders. The method
                // still returns the count reached so far.
                MessageBox.Show("Lỗi trong Phase 2 (Layout):\n" + ex.ToString(), "Lỗi Phase 2", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            return formattedCount;
        }

        /// <summary>
        /// Phase 3 — Highlight các đề xuất AI lên Word
        /// </summary>
        public static int HighlightSuggestionsInDoc(object doc, IList<AiSuggestion> suggestions)
        {
            int highlighted = 0;
            foreach (AiSuggestion s in suggestions)
            {
                // Null suggestions and suggestions with blank original text are skipped. Only
                // snippets actually found and coloured count toward the result.
                if (s == null || string.IsNullOrWhiteSpace(s.Original)) continue;
                try
                {
                    dynamic found = FindSnippetRangeInDoc(doc, s.Original);
                    if (found != null)
                    {
                        found.HighlightColorIndex = wdYellow;
                        highlighted++;
                    }
                }
                catch { }
            }
            return highlighted;
        }

        /// <summary>
        /// Phase 3B — Hiển thị danh sách cần sửa dưới dạng Word Comments
        /// </summary>
        public static int ShowFindingsAsComments(object doc, List<TextFinding> findings)
        {
            int added = 0;
            int paragraphCount = (int)((dynamic)doc).Paragraphs.Count;
            // At most 60 comments are added. Findings after the cap are ignored even if they are
            // valid.
            const int maxComments = 60;

            foreach (TextFinding f in findings)
            {
                if (added >= maxComments) break;
                // Paragraph indices are 1-based. Findings pointing outside the current paragraph
                // count are skipped.
                if (f.ParagraphIndex <= 0 || f.ParagraphIndex > paragraphCount) continue;

                try
                {
                    dynamic paragraph = ((dynamic)doc).Paragraphs[f.ParagraphIndex];
                    dynamic paragraphRange = paragraph.Range;
                    dynamic rng = paragraphRange;
                    int paragraphStart = (int)paragraphRange.Start;
                    int paragraphEnd = (int)paragraphRange.End;
                    string rawParagraphText = (string)paragraphRange.Text ?? "";
                    // Trailing paragraph and cell marks are trimmed, so a narrowed finding cannot
                    // reach into them.
                    string paragraphText = rawParagraphText.TrimEnd('\r', '\n', (char)7);

                    // The comment is narrowed to the finding only when the range length equals the
                    // text length, so offsets map one-to-one to document positions. Otherwise it
                    // stays on the whole paragraph.
                    if (f.Length > 0 &&
                        paragraphEnd - paragraphStart == rawParagraphText.Length &&
                        f.StartOffset >= 0 &&
                        f.StartOffset + f.Length <= paragraphText.Length)
                    {
                        // For example, a paragraph starting at 100 with offset 5 and length 3
                        // gives range 105–108.
                        rng = ((dynamic)doc).Range(paragraphStart + f.StartOffset, paragraphStart + f.StartOffset + f.Length);
                    }

                    string comment = "[NĐ 30] " + f.Description + (string.IsNullOrEmpty(f.SuggestedText) ? "" : " → Đề xuất: " + f.SuggestedText);
                    ((dynamic)doc).Comments.Add(rng, comment);
                    // The counter increases only after Comments.Add succeeds, so failed findings
                    // use none of the 60-comment cap.
                    added++;
                }
                catch { }
            }
            return added;
        }
    }
}
