/*
 * Builds a per-paragraph preview of proposed spelling fixes for the active Word document, writes
 * back the entries the user keeps selected, and colors findings in place. BuildSpellingDiffPreview
 * walks the paragraphs in order, passing the previous non-blank paragraph's text to the checker as
 * context. It records each changed paragraph with its 1-based Word index and the rule codes behind
 * the change. ApplyDiffPreviewItems later uses those indices and original texts to rewrite
 * paragraphs inside one undo step. HighlightFindingsInWord marks finding text the same way, also
 * as one undo step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Web;
using System.Web.Script.Serialization;

namespace WordPRIRENIA0AddIn
{
    public static partial class WordFormatterEngine
    {
        public static List<DiffPreviewItem> BuildSpellingDiffPreview(dynamic wordAppObj, AddInConfig config)
        {
            dynamic doc = GetActiveDocument(wordAppObj);
            List<DiffPreviewItem> items = new List<DiffPreviewItem>();

            // Without an active document the result is an empty list, not null.
            if (doc == null) return items;
            int n = (int)doc.Paragraphs.Count;
            // Blank paragraphs are skipped before this is updated, so the context passes over them
            // to the last paragraph that had text.
            string lastText = "";
            for (int i = 1; i <= n; i++)
            {
                dynamic p = doc.Paragraphs[i];
                dynamic range = p.Range;
                string sourceText = (string)range.Text ?? "";
                string cleanText = sourceText.TrimEnd(new char[] { '\r', '\n', '\u0007' });
                string trimmed = cleanText.Trim();

                if (string.IsNullOrEmpty(trimmed)) continue;

                string fontName = "";
                // Reading the font name can throw; fontName then stays empty.
                try { fontName = (string)range.Font.Name ?? ""; } catch { }

                // Paragraphs in a font with a legacy encoding get no proposal, but their text
                // still becomes context for the next paragraph.
                if (VietnameseEncodingConverter.DetectEncodingFromFont(fontName) != LegacyEncodingType.None)
                {
                    lastText = trimmed;
                    continue;
                }

                string proposed = VietnameseSpellAndCaseChecker.ApplyAllSafeFixes(cleanText, lastText, config.PreferredToneStyle);

                if (!string.Equals(cleanText, proposed, StringComparison.Ordinal))
                {
                    // Findings are recomputed from the raw text, mark included, only to explain
                    // the change; the proposal itself comes from ApplyAllSafeFixes.
                    List<TextFinding> findings = VietnameseSpellAndCaseChecker.AnalyzeParagraph(sourceText, i, lastText, config.PreferredToneStyle, true);
                    List<string> reasonCodes = new List<string>();
                    foreach (var f in findings)
                    {
                        // Codes are deduplicated in first-seen order, so findings coded A, B, A
                        // give the summary "A, B".
                        if (!string.IsNullOrEmpty(f.RuleCode) && !reasonCodes.Contains(f.RuleCode))
                        {
                            reasonCodes.Add(f.RuleCode);
                        }
                    }

                    items.Add(new DiffPreviewItem
                    {
                        ParagraphIndex = i,
                        OriginalText = cleanText,
                        ProposedText = proposed,
                        ReasonSummary = string.Join(", ", reasonCodes.ToArray()),
                        Selected = true
                    });
                }

                lastText = trimmed;
            }

            return items;
        }

        public static int ApplyDiffPreviewItems(dynamic wordAppObj, List<DiffPreviewItem> items)
        {
            dynamic doc = GetActiveDocument(wordAppObj);
            // A null list returns 0 without opening an undo step.
            if (doc == null || items == null) return 0;

            int applied = 0;
            ExecuteWithUndo(wordAppObj, "Áp dụng xem trước sửa chính tả NĐ 30", (Action)(() =>
            {
                foreach (DiffPreviewItem item in items)
                {
                    if (!item.Selected) continue;
                    try
                    {
                        // The index is the one recorded at preview time; if paragraphs were added
                        // or removed since, the text check below, or the catch for an out-of-range
                        // index, skips the item.
                        dynamic range = doc.Paragraphs[item.ParagraphIndex].Range;
                        string currentText = (string)range.Text ?? "";
                        // Skips the item unless the paragraph still holds exactly the previewed
                        // text followed only by end marks, so edits made after the preview are
                        // never overwritten.
                        if (!string.Equals(currentText, item.OriginalText + "\r", StringComparison.Ordinal) &&
                            !string.Equals(currentText, item.OriginalText + "\n", StringComparison.Ordinal) &&
                            !string.Equals(currentText, item.OriginalText + "\u0007", StringComparison.Ordinal) &&
                            !string.Equals(currentText.TrimEnd(new char[] { '\r', '\n', '\u0007' }), item.OriginalText, StringComparison.Ordinal))
                        {
                            continue;
                        }
                        // The text goes in before the paragraph mark, so the mark (and the
                        // document's final one) stays.
                        doc.Range((int)range.Start, (int)range.End - 1).Text = item.ProposedText;
                        // Only paragraphs actually rewritten are counted; failures fall into the
                        // empty catch.
                        applied++;
                    }
                    catch { }
                }
            }));

            return applied;
        }

        public static int HighlightFindingsInWord(dynamic wordAppObj, List<TextFinding> findings)
        {
            dynamic doc = GetActiveDocument(wordAppObj);
            if (doc == null || findings == null) return 0;

            int highlighted = 0;
            ExecuteWithUndo(wordAppObj, "Tô màu lỗi thể thức & chính tả", (Action)(() =>
            {
                foreach (TextFinding f in findings)
                {
                    // Findings in any other category are left unmarked and uncounted.
                    if (f.Category == IssueCategory.HeaderAndStructure || f.Category == IssueCategory.SpellingAndPunctuation || f.Category == IssueCategory.CapitalizationPRIRENIA0)
                    {
                        try
                        {
                            dynamic paragraph = doc.Paragraphs[f.ParagraphIndex];
                            dynamic range = paragraph.Range;
                            string paraText = (string)range.Text ?? "";
                            string findText = f.OriginalText;
                            int relIndex = 0;

                            if (!string.IsNullOrEmpty(findText))
                            {
                                int found = paraText.IndexOf(findText, StringComparison.Ordinal);
                                // When the text is empty or not found, relIndex stays 0 and
                                // marking starts at the paragraph start.
                                if (found >= 0) relIndex = found;
                            }

                            // A paragraph starting at 100 with a 4-character finding found at
                            // offset 5 marks 105 to 109, clamped to the paragraph's end.
                            int start = range.Start + relIndex;
                            int end = start + findText.Length;
                            if (end > range.End) end = range.End;

                            dynamic targetRange = doc.Range(start, end);
                            targetRange.Font.Color = 255; // Red
                            targetRange.HighlightColorIndex = wdYellow;
                            highlighted++;
                        }
                        catch { }
                    }
                }
            }));

            return highlighted;
        }
    }
}
