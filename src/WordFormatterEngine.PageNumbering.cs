/*
 * Puts a centred page number in the primary header of every section of the active document, all
 * inside one call to ExecuteWithUndo. The first section gets a distinct first-page header and
 * restarts numbering at 1. Later sections link to the previous header.
 */
using System;

namespace WordPRIRENIA0AddIn
{
    public static partial class WordFormatterEngine
    {
        public static void ApplyStandardPageNumbering(object wordAppObj, AddInConfig config)
        {
            dynamic wordApp = wordAppObj;
            dynamic doc = GetActiveDocument(wordApp);
            if (doc == null) return;

            ExecuteWithUndo(wordAppObj, "Đánh số trang chuẩn NĐ 30", () =>
            {
                // Word collections are 1-based, so the loop runs from 1 through the count.
                int sectionCount = (int)doc.Sections.Count;

                for (int i = 1; i <= sectionCount; i++)
                {
                    dynamic section = doc.Sections[i];

                    // Different first page header/footer only for the first section
                    section.PageSetup.DifferentFirstPageHeaderFooter = (i == 1) ? -1 : 0;

                    // Index 1 is the primary header; -1 and 0 are Word's COM True and False.
                    dynamic header = section.Headers[1];
                    if (i > 1)
                    {
                        header.LinkToPrevious = -1;
                    }

                    dynamic footerRange = header.Range;
                    // Clearing the range first makes the page field replace the existing header
                    // content.
                    footerRange.Delete();

                    footerRange.ParagraphFormat.Alignment = 1; // Center
                    footerRange.Font.Name = "Times New Roman";
                    footerRange.Font.Size = config.PageNumberFontSizePt;
                    footerRange.Font.Color = 0; // Đen
                    footerRange.Font.Bold = 0;

                    if (i == 1)
                    {
                        // Later sections get no restart, so their numbering continues on.
                        header.PageNumbers.RestartNumberingAtSection = true;
                        header.PageNumbers.StartingNumber = 1;
                    }

                    doc.Fields.Add(footerRange, wdFieldPage);

                    // The whole header range is formatted again after the field is inserted.
                    header.Range.Font.Name = "Times New Roman";
                    header.Range.Font.Size = config.PageNumberFontSizePt;
                    header.Range.Font.Color = 0; // Đen
                    header.Range.ParagraphFormat.Alignment = 1;
                }
            });
        }
    }
}
