using System;

namespace WordPRIRENIA0AddIn
{
    public static partial class TemplateLibraryService
    {
        /// <summary>
        /// Copy kinds get an authority block and all other kinds get a bordered 1x1 table at the
        /// cursor, each as one undo step. A null config falls back to the saved one.
        /// </summary>
        public static void InsertStampOrCopyMark(object wordAppObj, StampKind kind, AddInConfig config)
        {
            dynamic wordApp = wordAppObj;

            // Nothing to do without an open document.
            if (wordApp == null || wordApp.Documents.Count == 0)
            {
                return;
            }

            dynamic doc = wordApp.ActiveDocument;

            // Load current active profile to build stamps
            if (config == null)
            {
                config = AddInConfig.Load();
            }
            AgencyProfile profile = config.GetActiveProfile();

            string stampLabel = GetStampLabel(kind);

            // Wrap stamp insertion in RunWithUndo so Ctrl+Z restores the previous state.
            WordFormatterEngine.RunWithUndo(wordAppObj, "Chèn dấu " + stampLabel, () =>
            {
                // For SaoY, SaoLuc, TrichSao, insert the copy authority block instead of a stamp box.
                if (kind == StampKind.SaoY || kind == StampKind.SaoLuc || kind == StampKind.TrichSao)
                {
                    InsertCopyAuthorityBlock(wordApp, doc, stampLabel, profile);
                    // This return only leaves the lambda, so copy kinds never reach the table code
                    // below.
                    return;
                }

                // Table-Based Stamps
                dynamic range = wordApp.Selection.Range;
                // Collapsing to the start puts the table at the cursor instead of replacing any
                // selected text.
                range.Collapse(wdCollapseStart);

                // Add a single table at the cursor
                dynamic stampTable = doc.Tables.Add(range, 1, 1);

                // Outside stamp border style: single weight solid black
                stampTable.Borders.Enable = 1;
                stampTable.Borders.OutsideLineStyle = wdLineStyleSingle;
                stampTable.Borders.OutsideLineWidth = 8; // wdLineWidth100pt
                stampTable.Borders.OutsideColor = 0; // Black

                // Fit the table to its content
                stampTable.AllowAutoFit = true;
                // If autofit fails, the error is swallowed and the table keeps its default widths.
                try { stampTable.AutoFitBehavior(1); } catch {} // wdAutoFitContent

                // Cell Padding (Internal top/bottom/left/right spacing)
                stampTable.TopPadding = 2.5f;
                stampTable.BottomPadding = 2.5f;
                stampTable.LeftPadding = 8f;
                stampTable.RightPadding = 8f;

                // Input stamp text in cell
                dynamic cell = stampTable.Cell(1, 1).Range;
                cell.Text = stampLabel;

                // Cell font
                cell.Font.Name = "Times New Roman";
                cell.Font.Size = 13f;
                // Word's COM boolean uses -1 for true.
                cell.Font.Bold = -1; // msoTrue
                cell.Font.Color = 0; // Black

                // Cell paragraph alignment
                cell.ParagraphFormat.Alignment = wdAlignParagraphCenter;
                cell.ParagraphFormat.FirstLineIndent = 0f;
                cell.ParagraphFormat.SpaceBefore = 0f;
                cell.ParagraphFormat.SpaceAfter = 0f;
            });
        }
    }
}
