/*
 * Builds, applies and highlights spelling corrections in the active Word document through
 * late-bound COM calls. BuildSpellingDiffPreview walks the paragraphs and runs the safe-fix pass
 * on each one. It records every paragraph whose text would change, along with the rule codes from
 * a per-paragraph analysis. ApplyDiffPreviewItems later writes the selected proposals back, but
 * only where the paragraph text still equals the captured original. HighlightFindingsInWord
 * colours each finding's fragments by locating them in the paragraph text. All three share 1-based
 * Word paragraph indexes, so adding or removing paragraphs between calls shifts which paragraph an
 * item points to.
 */
using System;
using System.Collections.Generic;

namespace WordPRIRENIA0AddIn
{
    /// <summary>
    /// Engine Word cấp thấp xử lý định dạng Nghị định 30/2020/NĐ-CP cho văn bản/phụ lục.
    /// </summary>
    public static partial class WordFormatterEngine
    {
        /// <summary>
        /// Trả về danh sách đoạn sẽ thay đổi (kèm từ/cụm từ gạch chân) để preview trước khi áp dụng.
        /// </summary>
        public static List<DiffPreviewItem> BuildSpellingDiffPreview(object wordAppObj, AddInConfig config)
        {
            dynamic wordApp = wordAppObj;
            List<DiffPreviewItem> result = new List<DiffPreviewItem>();
            dynamic doc = GetActiveDocument(wordApp);
            if (doc == null) return result;
            int total = (int)doc.Paragraphs.Count;
            string prevFont = "";
            for (int i = 1; i <= total; i++)
            {
                dynamic para = doc.Paragraphs[i];
                dynamic range = para.Range;
                string raw = (string)range.Text ?? "";
                // strip paragraph/cell marks for display & comparison
                string displayRaw = raw.TrimEnd('\r', '\n', (char)7);
                string trimmed = displayRaw.Trim();
                // Blank paragraphs are skipped without updating prevFont, so the context passed on
                // is the last non-empty paragraph.
                if (string.IsNullOrEmpty(trimmed)) continue;
                string font = "";
                try { font = (string)range.Font.Name ?? ""; } catch { }
                // A paragraph whose font DetectEncodingFromFont maps to a known encoding is never
                // fixed, but it still becomes context for the next paragraph.
                if (VietnameseEncodingConverter.DetectEncodingFromFont(font) != VietEncoding.Unknown)
                {
                    // Despite its name, prevFont holds the previous paragraph's trimmed text,
                    // which the checker calls receive as context.
                    prevFont = trimmed;
                    continue;
                }
                string fixedText = VietnameseSpellAndCaseChecker.ApplyAllSafeFixes(displayRaw, prevFont, config.PreferredToneStyle);
                if (!string.Equals(displayRaw, fixedText, StringComparison.Ordinal))
                {
                    // The analysis gets raw, with its marks, while the fix used displayRaw; it is
                    // only consulted for rule codes once a change is known to exist.
                    List<TextFinding> findings = VietnameseSpellAndCaseChecker.AnalyzeParagraph(raw, i, prevFont, config.PreferredToneStyle, true);
                    List<string> reasons = new List<string>();
                    foreach (TextFinding f in findings)
                    {
                        // Duplicate and empty rule codes are dropped, keeping first-seen order,
                        // e.g. A, B, A gives "A, B".
                        if (!string.IsNullOrEmpty(f.RuleCode) && !reasons.Contains(f.RuleCode)) reasons.Add(f.RuleCode);
                    }
                    // Items start selected, so the user opts out rather than in.
                    result.Add(new DiffPreviewItem
                    {
                        ParagraphIndex = i,
                        OriginalText = displayRaw,
                        ProposedText = fixedText,
                        ReasonSummary = string.Join(", ", reasons.ToArray()),
                        Selected = true
                    });
                }
                prevFont = trimmed;
            }
            return result;
        }

        /// <summary>Áp dụng các mục preview đã được người dùng chấp nhận vào tài liệu Word đang mở.</summary>
        public static int ApplyDiffPreviewItems(object wordAppObj, List<DiffPreviewItem> items)
        {
            dynamic wordApp = wordAppObj;
            dynamic doc = GetActiveDocument(wordApp);
            if (doc == null || items == null) return 0;
            int applied = 0;
            // All replacements run inside ExecuteWithUndo under one label.
            ExecuteWithUndo(wordAppObj, "Áp dụng xem trước sửa chính tả NĐ 30", delegate
            {
                foreach (DiffPreviewItem it in items)
                {
                    if (it == null || !it.Selected) continue;
                    try
                    {
                        dynamic paras = doc.Paragraphs;
                        dynamic para = paras[it.ParagraphIndex];
                        dynamic rng = para.Range;
                        string cur = (string)rng.Text ?? "";
                        string original = it.OriginalText ?? "";
                        // The item is skipped if the paragraph's text no longer matches the
                        // preview, which protects against edits or shifted indexes since the
                        // preview was built.
                        if (!string.Equals(cur.TrimEnd('\r', '\n', (char)7), original, StringComparison.Ordinal)) continue;
                        // The range covers only the original text length from the paragraph start,
                        // leaving the paragraph or cell mark intact; e.g. "abc" at Start 100 gives
                        // 100..103.
                        dynamic target = doc.Range(rng.Start, rng.Start + original.Length);
                        string replacement = it.ProposedText ?? "";
                        // A trailing carriage return is dropped so the replacement cannot create a
                        // new paragraph.
                        if (replacement.EndsWith(((char)13).ToString())) replacement = replacement.Substring(0, replacement.Length - 1);
                        target.Text = replacement;
                        applied++;
                    }
                    catch { }
                }
            });
            return applied;
        }

        /// <summary>Tô nền/màu chữ cho các lỗi (đỏ = sai nghiêm trọng, vàng = gợi ý xác nhận).</summary>
        public static int HighlightFindingsInWord(object wordAppObj, List<TextFinding> findings)
        {
            dynamic wordApp = wordAppObj;
            dynamic doc = GetActiveDocument(wordApp);
            if (doc == null || findings == null) return 0;
            int highlighted = 0;
            ExecuteWithUndo(wordAppObj, "Tô màu lỗi thể thức & chính tả", delegate
            {
                foreach (TextFinding f in findings)
                {
                    try
                    {
                        dynamic paras = doc.Paragraphs;
                        dynamic para = paras[f.ParagraphIndex];
                        dynamic rng = para.Range;
                        string pt = (string)rng.Text ?? "";
                        // off makes repeated fragments map to successive occurrences; e.g. in "ab
                        // ab" two "ab" ranges land at 0 and 3.
                        int off = 0;
                        foreach (TextRange tr in f.ProblemRanges)
                        {
                            int idx = pt.IndexOf(tr.Text, off, StringComparison.Ordinal);
                            // If the fragment is not found after off, the search falls back to its
                            // first occurrence anywhere in the paragraph.
                            if (idx < 0) idx = pt.IndexOf(tr.Text, StringComparison.Ordinal);
                            if (idx < 0) continue;
                            off = idx + tr.Text.Length;
                            // Severity "SEVERE" in any letter case gives red, and any other value
                            // gives yellow.
                            int color = string.Equals(f.Severity, "SEVERE", StringComparison.OrdinalIgnoreCase)
                                ? WdColorCode.wdColorRed
                                : WdColorCode.wdColorYellow;
                            // idx is a character offset into the paragraph text, added to the
                            // paragraph's start position.
                            dynamic sub = doc.Range(para.Range.Start + idx, para.Range.Start + idx + tr.Text.Length);
                            sub.HighlightColorIndex = color;
                            highlighted++;
                        }
                    }
                    catch { }
                }
            });
            // The count is of highlighted fragments, not findings.
            return highlighted;
        }
    }
}
