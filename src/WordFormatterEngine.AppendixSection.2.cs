/*
 * Appends an appendix page to the end of the active Word document. It runs all edits inside
 * ExecuteWithUndo under one label: a page break, then header settings on the last section, then a
 * label paragraph and a placeholder title paragraph.
 */
using System;
using System.Web.Script.Serialization;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Word;
using Word = Microsoft.Office.Interop.Word;

namespace WordPRIRENIA0AddIn
{
    public static partial class WordFormatterEngine
    {
        // =====================================================================
        // SECTION 15: Chèn trang Phụ lục cuối văn bản
        // =====================================================================

        public static void InsertAppendixSection(object wordAppObj, AddInConfig config, string appendixLabel)
        {
            dynamic wordApp = wordAppObj;
            dynamic doc = GetActiveDocument(wordApp);
            // With no active document the method returns without changing anything.
            if (doc == null) return;

            // The edits are passed as a lambda together with the undo label.
            ExecuteWithUndo(wordAppObj, "Chèn trang Phụ lục NĐ 30", () =>
            {
                // 1. Chèn ngắt trang ở cuối tài liệu (Page Break)
                dynamic endRange = doc.Range(doc.Content.End - 1, doc.Content.End - 1);
                // Content.End - 1 is the position just before the document's final paragraph mark,
                // so the break goes in ahead of it.
                endRange.Collapse(wdCollapseEnd);
                endRange.InsertBreak(2); // wdPageBreak

                // 2. Lấy Section cuối cùng của tài liệu
                dynamic sections = doc.Sections;
                int sectCount = sections.Count;
                // Word collections are 1-based, so index Count is the last section.
                dynamic activeSection = sections[sectCount];

                // 3. Tắt trang đầu khác biệt, nối Header với Section trước
                activeSection.PageSetup.DifferentFirstPageHeaderFooter = 0;
                try
                {
                    // In Word's COM interface, -1 means True, and Headers[1] is the primary
                    // header; any exception here is ignored.
                    activeSection.Headers[1].LinkToPrevious = -1;
                }
                catch { }

                // A null, empty or blank label falls back to "Phụ lục I"; any other label is
                // trimmed.
                string pLabel = string.IsNullOrWhiteSpace(appendixLabel) ? "Phụ lục I" : appendixLabel.Trim();

                // The end position is read again because each insertion moves Content.End.
                dynamic labelRange = doc.Range(doc.Content.End - 1, doc.Content.End - 1);
                WordFormatterEngine.AppendStyledParagraph(doc, labelRange, pLabel, config.BodyFontSizePt, true, false, 1, 0f, 0f, 4f); // căn giữa

                dynamic titleRange = doc.Range(doc.Content.End - 1, doc.Content.End - 1);
                WordFormatterEngine.AppendStyledParagraph(doc, titleRange, "TÊN PHỤ LỤC (CHỮ IN HOA, ĐẬM)", config.BodyFontSizePt, true, false, 1, 0f, 2f, 8f);
            });
        }
    }
}
