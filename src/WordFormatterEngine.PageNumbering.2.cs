/*
 * Puts a centred page-number field in the primary header of every section of the active document,
 * as one undoable step. Each header is cleared, formatted from config and given a new page field,
 * and numbering restarts at 1 in section one.
 */
using System;
using System.Windows.Forms;

namespace WordPRIRENIA0AddIn
{
    public static partial class WordFormatterEngine
    {
        public static void ApplyStandardPageNumbering(object wordAppObj, AddInConfig config)
        {
            dynamic wordApp = wordAppObj;
            dynamic doc = GetActiveDocument(wordApp);
            // Without an active document nothing changes and no undo step is recorded.
            if (doc == null) return;

ExecuteWithUndo(wordAppObj, "Đánh số trang chuẩn NĐ 30", () => {
                int sectionCount = (int)doc.Sections.Count;
                
                for (int i = 1; i <= sectionCount; i++)
                {
                    dynamic sec = doc.Sections[i];
                    // -1 is Word's True, so only section one gets a separate first-page header,
                    // and the primary header set below is not used on the document's first page.
                    sec.PageSetup.DifferentFirstPageHeaderFooter = (i == 1) ? -1 : 0;
                    
                    dynamic header = sec.Headers[1];
                    // Later sections share the previous section's header.
                    if (i > 1) header.LinkToPrevious = -1;
                    
                    dynamic range = header.Range;
                    range.Delete();
                    range.ParagraphFormat.Alignment = 1;

                    range.Font.Name = "Times New Roman";
                    range.Font.Size = config.PageNumberFontSizePt;

                    range.Font.Color = 0;
                    range.Font.Bold = 0;

                    // Restart page numbering at the first section
                    if (i == 1) {
                        dynamic pageNums = header.PageNumbers;
                        pageNums.RestartNumberingAtSection = true;
                        pageNums.StartingNumber = 1;
                    }

                    doc.Fields.Add(range, wdFieldPage);
                    // Formatting is applied again after the field is added, across the whole
                    // header range.
                    dynamic hr = header.Range;
                    hr.Font.Name = "Times New Roman";
                    hr.Font.Size = config.PageNumberFontSizePt;
                    hr.Font.Color = 0;
                    hr.ParagraphFormat.Alignment = 1;
                }
            });
        }
    }
}
