/*
 * Moves one table of the active Word document onto its own landscape A4 section. It uses the table
 * under the selection; otherwise it takes the first table whose text contains neither of two fixed
 * phrases. Within one undo step it puts section breaks around that table and sets the new
 * section's page setup from the config margins.
 */
using System;

namespace WordPRIRENIA0AddIn
{
    public static partial class WordFormatterEngine
    {
        public static bool ConvertSelectedTableToLandscape(object wordAppObj, AddInConfig config)
        {
            dynamic wordApp = wordAppObj;
            dynamic doc = GetActiveDocument(wordApp);
            if (doc == null) return false;
            dynamic targetTable = null;
            
            try 
            { 
                // Any COM error while looking for a table is swallowed, so targetTable stays null
                // and the method returns false.
                if ((bool)wordApp.Selection.Information[wdWithInTable]) 
                    targetTable = wordApp.Selection.Tables[1]; 
                else 
                { 
                    for (int i = 1; i <= (int)doc.Tables.Count; i++) 
                    { 
                        dynamic tbl = doc.Tables[i]; 
                        string tblText = (string)tbl.Range.Text ?? ""; 
                        if (tblText.IndexOf("CỘNG HÒA XÃ HỘI", StringComparison.OrdinalIgnoreCase) < 0 && 
                            tblText.IndexOf("Nơi nhận:", StringComparison.OrdinalIgnoreCase) < 0) 
                        { 
                            targetTable = tbl; 
                            break; 
                        } 
                    } 
                } 
            } 
            catch { }
            
            if (targetTable == null) return false;
            
            ExecuteWithUndo(wordAppObj, "Xoay trang ngang cho bảng biểu (NĐ 30)", () =>
            {
                int tStart = (int)targetTable.Range.Start; 
                int tEnd = (int)targetTable.Range.End; 
                
                // The break after the table is inserted first, so tStart still points at the same
                // place; inserting at the start first would shift tEnd. No break is added when the
                // table already reaches the final paragraph mark.
                if (tEnd < (int)doc.Content.End - 1) 
                { 
                    dynamic rEnd = doc.Range(tEnd, tEnd); 
                    rEnd.Collapse(0); 
                    rEnd.InsertBreak(2); 
                }
                
                // At offset 0 there is nothing before the table to split off.
                if (tStart > 0) 
                { 
                    dynamic rStart = doc.Range(tStart, tStart); 
                    rStart.Collapse(1); 
                    rStart.InsertBreak(2); 
                }
                
                // Once both breaks exist, the table's section holds only the table, so these
                // settings touch no other pages.
                dynamic newSec = targetTable.Range.Sections[1]; 
                dynamic pageSetup = newSec.PageSetup; 
                pageSetup.Orientation = wdOrientLandscape; 
                pageSetup.PaperSize = wdPaperA4; 
                // Width and height are set explicitly to 297 by 210 mm.
                pageSetup.PageWidth = MmToPoints(297f); 
                pageSetup.PageHeight = MmToPoints(210f); 
                pageSetup.TopMargin = MmToPoints(config.MarginTopMm); 
                pageSetup.BottomMargin = MmToPoints(config.MarginBottomMm); 
                pageSetup.LeftMargin = MmToPoints(config.MarginLeftMm); 
                pageSetup.RightMargin = MmToPoints(config.MarginRightMm); 
                pageSetup.DifferentFirstPageHeaderFooter = 0; 
                
                try 
                { 
                    // -1 is COM true, so this section reuses the previous section's header;
                    // failures are ignored.
                    newSec.Headers[wdHeaderFooterPrimary].LinkToPrevious = -1; 
                }
                catch { }
            });
            
            return true;
        }
    }
}
