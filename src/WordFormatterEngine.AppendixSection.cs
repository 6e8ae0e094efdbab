/*
 * Appends an appendix page to the end of the active document as one undo step: a next-page section
 * break, header settings for the new section, then a label paragraph and a placeholder title.
 */
using System;

namespace WordPRIRENIA0AddIn
{
    public static partial class WordFormatterEngine
    {
        public static void InsertAppendixSection(object wordAppObj, AddInConfig config, string appendixLabel)
        {
            dynamic wordApp = wordAppObj;
            dynamic doc = GetActiveDocument(wordApp);
            if (doc == null) return;

            ExecuteWithUndo(wordAppObj, "Chèn trang Phụ lục NĐ 30", new Action(() => {
                // End minus one puts the insertion point just before the document's final
                // paragraph mark.
                dynamic range = doc.Range(doc.Content.End - 1, doc.Content.End - 1);
                range.Collapse(wdCollapseEnd);
                range.InsertBreak(2); // wdSectionBreakNextPage
                // The break went in at the end, so the last section is the new one.
                dynamic newSection = doc.Sections[doc.Sections.Count];
                newSection.PageSetup.DifferentFirstPageHeaderFooter = 0;
                try {
                    // -1 is COM True; failures are ignored so the text is still added.
                    newSection.Headers[1].LinkToPrevious = -1;
                } catch { }

                string label = string.IsNullOrWhiteSpace(appendixLabel) ? "Phụ lục I" : appendixLabel.Trim();
                // Recomputed before each insert because the document end has moved.
                dynamic labelRange = doc.Range(doc.Content.End - 1, doc.Content.End - 1);
                AppendStyledParagraph(doc, labelRange, label, config.BodyFontSizePt, true, false, 1, 0f, 0f, 4f);
                dynamic titleRange = doc.Range(doc.Content.End - 1, doc.Content.End - 1);
                AppendStyledParagraph(doc, titleRange, "TÊN PHỤ LỤC (CHỮ IN HOA, ĐẬM)", config.BodyFontSizePt, true, false, 1, 0f, 2f, 8f);
            }));
        }
    }
}
