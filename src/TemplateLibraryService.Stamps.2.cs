/*
 * Inserts a stamp or copy mark at the Word selection as a single undo step. Copy kinds (SaoY,
 * SaoLuc, TrichSao) are handed to InsertCopyAuthorityBlock with the active agency profile. Every
 * other kind becomes a bordered one-cell table holding the label in bold, centered, 13-point Times
 * New Roman. Config is loaded when the caller passes none.
 */
using System;

namespace WordPRIRENIA0AddIn
{
    public static partial class TemplateLibraryService
    {
        public static void InsertStampOrCopyMark(object wordAppObj, StampKind kind, AddInConfig config)
        {
            dynamic wordApp = wordAppObj;
            // Returns without changes when there is no Word object or no open document, since
            // ActiveDocument is needed below.
            if (wordApp == null || wordApp.Documents.Count == 0)
            {
                return;
            }

            dynamic doc = wordApp.ActiveDocument;
            if (config == null) config = AddInConfig.Load();
            AgencyProfile profile = config.GetActiveProfile();
            string label = GetStampLabel(kind);

            // The undo entry is named from the stamp label, so the whole insertion can be reverted
            // with one undo.
            WordFormatterEngine.RunWithUndo(wordAppObj, "Chèn dấu " + label, delegate()
            {
                if (kind == StampKind.SaoY || kind == StampKind.SaoLuc || kind == StampKind.TrichSao)
                {
                    InsertCopyAuthorityBlock(wordApp, doc, label, profile);
                }
                else
                {
                    dynamic sel = wordApp.Selection.Range;
                    // Collapses to the start so the table is added at the cursor instead of over
                    // any selected text.
                    sel.Collapse(1);
                    dynamic range = doc.Tables.Add(sel, 1, 1);
                    range.Borders.Enable = 1;
                    range.Borders.OutsideLineStyle = 1;
                    range.Borders.OutsideLineWidth = 8;
                    range.Borders.OutsideColor = 0;
                    range.AllowAutoFit = true;
                    // Fitting the table to its content is attempted, and any failure is ignored so
                    // the stamp is still inserted.
                    try { range.AutoFitBehavior(1); } catch { }
                    range.TopPadding = 2.5f;
                    range.BottomPadding = 2.5f;
                    range.LeftPadding = 8f;
                    range.RightPadding = 8f;
                    
                    dynamic cell = range.Cell(1, 1).Range;
                    cell.Text = label;
                    cell.Font.Name = "Times New Roman";
                    cell.Font.Size = 13f;
                    cell.Font.Bold = -1; // True
                    cell.Font.Color = 0; // Black
                    cell.ParagraphFormat.Alignment = wdAlignParagraphCenter;
                    cell.ParagraphFormat.FirstLineIndent = 0f;
                    cell.ParagraphFormat.SpaceBefore = 0f;
                    cell.ParagraphFormat.SpaceAfter = 0f;
                }
            });
        }
    }
}
