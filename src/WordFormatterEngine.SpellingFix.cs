using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;

namespace WordPRIRENIA0AddIn
{
    public static partial class WordFormatterEngine
    {
        public static void ClearHighlightsInWord(object wordAppObj)
        {
            dynamic app = wordAppObj;
            dynamic doc = GetActiveDocument(app);
            if (doc == null) return;

            // The whole document's highlighting is cleared as one undo step; setting the colour
            // index to wdNoHighlight removes highlights of every colour, not only those from error checks.
            ExecuteWithUndo(wordAppObj, "Xóa tô màu kiểm tra lỗi", () =>
            {
                doc.Content.HighlightColorIndex = wdNoHighlight;
            });
        }

        public static int FixAllSpellingAndCase(object wordAppObj, AddInConfig config)
        {
            dynamic app = wordAppObj;
            dynamic doc = GetActiveDocument(app);
            if (doc == null) return 0;

            int fixedParagraphs = 0;
            ExecuteWithUndo(wordAppObj, "Sửa chính tả & viết hoa NĐ 30", () =>
            {
                int pCount = doc.Paragraphs.Count;
                // Word paragraphs are 1-based, so the loop runs 1..pCount inclusive.
                for (int pi = 1; pi <= pCount; pi++)
                {
                    object paraObj = doc.Paragraphs[pi];
                    dynamic para = paraObj;
                    dynamic r = para.Range;

                    string raw = r.Text ?? "";
                    if (string.IsNullOrWhiteSpace(raw)) continue;

                    // Checks only the paragraph's first character; paragraphs under two characters
                    // are always re-fonted, and a mismatch on a later character alone is left
                    // untouched.
                    bool needsSync = para.Range.Characters.Count < 2 || para.Range.Characters[1].Font.Name != "Times New Roman" || para.Range.Characters[1].Font.Size != (float)config.BodyFontSizePt;
                    if (needsSync)
                    {
                        r.Font.Name = "Times New Roman";
                        r.Font.Size = (float)config.BodyFontSizePt;
                    }

                    // Runs after the font sync, but only its return value counts: a paragraph
                    // whose font alone was changed is not added to the total.
                    int localFix = CorrectGovSpellingAndCase(wordAppObj, r, config, false);
                    if (localFix > 0)
                    {
                        fixedParagraphs++;
                    }
                }
            }
            );
            return fixedParagraphs;
        }

        /// <summary>
        /// Applies the spelling, spacing and capitalisation fixes to the paragraph of range;
        /// returns 1 when its text changed, else 0. The previous non-empty paragraph (read from
        /// the 400 characters before) decides whether the paragraph starts with a capital.
        /// </summary>
        private static int CorrectGovSpellingAndCase(object wordAppObj, dynamic range, AddInConfig config, bool skipAllCapsHeading)
        {
            dynamic doc = GetActiveDocument(wordAppObj);
            dynamic para = range.Paragraphs[1];
            int start = (int)para.Range.Start;
            string before = start > 0 ? (string)doc.Range(Math.Max(0, start - 400), start).Text ?? "" : "";
            string prev = before.Split('\r', '\a').Select(t => t.Trim('\n', ' ', '\t')).LastOrDefault(t => t.Length > 0) ?? "";

            List<TextFinding> findings = VietnameseSpellAndCaseChecker.AnalyzeParagraph((string)para.Range.Text ?? "", 0, prev, config.PreferredToneStyle, skipAllCapsHeading);
            if (findings.Count == 0) return 0;
            return ApplyFindingsToParagraphRange(doc, para, findings, prev, config.PreferredToneStyle) ? 1 : 0;
        }
    }
}
