/*
 * Rotates one table of the active Word document onto landscape A4 pages by giving it its own
 * section. The table is the one holding the selection, or else the first table containing neither
 * marker phrase. Inside the ExecuteWithUndo call, section breaks go after and then before it, and
 * that section's page setup takes the config margins.
 */
using System;
using System.Security.Cryptography;

namespace WordPRIRENIA0AddIn
{
    public static partial class WordFormatterEngine
    {
        public static bool ConvertSelectedTableToLandscape(object wordAppObj, AddInConfig config)
        {
            dynamic app = wordAppObj;
            dynamic doc = GetActiveDocument(app);
            if (doc == null) return false;

            dynamic targetTable = null;
            try
            {
                if ((bool)(app.Selection.Information[wdWithInTable]))
                {
                    targetTable = app.Selection.Tables[1];
                }
                else
                {
                    int tableCount = (int)doc.Tables.Count;
                    for (int i = 1; i <= tableCount; i++)
                    {
                        dynamic t = doc.Tables[i];
                        string txt = (string)t.Range.Text ?? "";
                        // Tables containing either phrase are skipped, so if every table has one,
                        // no target is found.
                        if (txt.IndexOf("CỘNG HÒA XÃ HỘI", StringComparison.OrdinalIgnoreCase) < 0 &&
                            txt.IndexOf("Nơi nhận:", StringComparison.OrdinalIgnoreCase) < 0)
                        {
                            targetTable = t;
                            break;
                        }
                    }
                }
            }
            catch {}

            // An exception while locating the table leaves targetTable null and returns false
            // here.
            if (targetTable == null) return false;

            ExecuteWithUndo(wordAppObj, "Xoay trang ngang cho bảng biểu (NĐ 30)", delegate ()
            {
                int tStart = targetTable.Range.Start;
                int tEnd = targetTable.Range.End;

                // A table ending just before the document's final paragraph mark needs no trailing
                // break.
                if (tEnd < (int)doc.Content.End - 1)
                {
                    dynamic afterRange = doc.Range(tEnd, tEnd);
                    afterRange.Collapse(0); // Collapse to end
                    afterRange.InsertBreak(2); // Section break, next page
                }

                // The trailing break is inserted first because a break before the table shifts its
                // offsets and would make tEnd stale; tStart of 0 needs no leading break.
                if (tStart > 0)
                {
                    dynamic beforeRange = doc.Range(tStart, tStart);
                    beforeRange.Collapse(1); // Collapse to start
                    beforeRange.InsertBreak(2); // Section break, next page
                }

                // The section is read from the table again, since the leading break moved it.
                dynamic sec = targetTable.Range.Sections[1];
                sec.PageSetup.Orientation = 1; // Landscape
                sec.PageSetup.PaperSize = 7; // A4
                sec.PageSetup.PageWidth = MmToPoints(297);
                sec.PageSetup.PageHeight = MmToPoints(210);
                sec.PageSetup.TopMargin = MmToPoints(config.MarginTopMm);
                sec.PageSetup.BottomMargin = MmToPoints(config.MarginBottomMm);
                sec.PageSetup.LeftMargin = MmToPoints(config.MarginLeftMm);
                sec.PageSetup.RightMargin = MmToPoints(config.MarginRightMm);
                sec.PageSetup.DifferentFirstPageHeaderFooter = 0;
                try { sec.Headers[1].LinkToPrevious = -1; } catch {}
            });
            return true;
        }
    }
}
