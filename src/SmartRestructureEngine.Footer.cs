/*
 * Makes sure the document ends with a two-column footer table that holds the recipient list and
 * the signer block. If the last table already has two columns and mentions "Nơi nhận", it is only
 * restyled. Otherwise the last paragraphs outside any table are analysed, the paragraphs the
 * analysis consumed are deleted, and a new 1×2 table is built at the end of the document. The
 * method returns false only when the analysis consumes nothing.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Web.Script.Serialization;
using System.Runtime.CompilerServices;
using System.Linq;

// ============================================================================
// ⚙️ CORE ENGINE: SMART RESTRUCTURING TRANSACTIONS
// ============================================================================
namespace WordPRIRENIA0AddIn
{
    public static partial class SmartRestructureEngine
    {
        #region === SỬA LỖI: SẠCH LỀ VỤN DÍNH VÀ VÁ LỖI DẤU CHẤM PHẨY NƠI NHẬN ===

        private static bool NormalizeOrRebuildFooter(dynamic doc, AddInConfig config, AgencyProfile profile)
        {
            try
            {
                // Word collections are 1-based, so Tables[Tables.Count] is the last table; any
                // error in this check falls through to a rebuild.
                if (doc.Tables.Count >= 1)
                {
                    dynamic footerTable = doc.Tables[doc.Tables.Count];
                    string tableText = (string)footerTable.Range.Text ?? "";
                    if ((int)footerTable.Columns.Count == 2 && tableText.IndexOf("Nơi nhận", StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        StyleSignatureTable(footerTable, config);
                        return true;
                    }
                }
            }
            catch { }

            int pCount = (int)doc.Paragraphs.Count;
            // Scans at most the last 17 paragraphs: with pCount = 40, p runs from 24 to 40; with
            // pCount ≤ 17, it starts at 1.
            int startP = Math.Max(1, pCount - 16);
            var rawLines = new List<KeyValuePair<int, string>>();
            for (int p = startP; p <= pCount; p++)
            {
                dynamic para = doc.Paragraphs[p];
                bool inTable = false;
                try { inTable = (bool)para.Range.Information[wdWithInTable]; } catch { }
                // Clearing the list on a table paragraph keeps only the lines that come after the
                // last table in the window.
                if (inTable) { rawLines.Clear(); continue; }
                // Strips the carriage return, line feed and the \x07 cell-end marker that Word
                // appends.
                string txt = ((string)((dynamic)para.Range).Text ?? "").Trim(new char[] { '\r', '\n', '\x07' });
                rawLines.Add(new KeyValuePair<int, string>(p, txt));
            }

            var analysis = AnalyzeMessyFooterLines(rawLines);
            if (analysis.ConsumedParagraphIndices.Count == 0) return false;

            // Deleting from the highest index down keeps the lower indices pointing at the same
            // paragraphs.
            analysis.ConsumedParagraphIndices.Sort((a, b) => b.CompareTo(a));
            foreach (var pIdx in analysis.ConsumedParagraphIndices)
            {
                try { doc.Paragraphs[pIdx].Range.Delete(); } catch { }
            }

            // A collapsed range just before the final paragraph mark places the table at the very
            // end.
            dynamic sigRange = doc.Range(doc.Content.End - 1, doc.Content.End - 1);
            dynamic newFooterTable = doc.Tables.Add(sigRange, 1, 2);
            
            var filteredLines = NormalizeRecipientLinesPunctuation(analysis.RecipientLines);
            newFooterTable.Cell(1, 1).Range.Text = filteredLines.Count > 0 ? String.Join("\r", filteredLines.ToArray()) : "Nơi nhận:\r- Như trên;\r- Lưu: VT.";
            
            var viCulture = System.Globalization.CultureInfo.GetCultureInfo("vi-VN");

            // The first line becomes the uppercased title and the last line the name. With three
            // or more lines, the second line is added to the title only if it matches
            // SignerRoleRegex. The four breaks leave room for a signature.
            if (analysis.SignerLines.Count >= 2)
            {
                string title = analysis.SignerLines[0].ToUpper(viCulture);
                string nameVal = analysis.SignerLines[analysis.SignerLines.Count - 1];
                if (analysis.SignerLines.Count >= 3 && SignerRoleRegex.IsMatch(analysis.SignerLines[1]))
                    title += "\r" + analysis.SignerLines[1].ToUpper(viCulture);
                newFooterTable.Cell(1, 2).Range.Text = title + "\r\r\r\r" + nameVal;
            }
            else if (analysis.SignerLines.Count == 1)
                newFooterTable.Cell(1, 2).Range.Text = analysis.SignerLines[0].ToUpper(viCulture) + "\r\r\r\r" + profile.SignerName;
            else
                newFooterTable.Cell(1, 2).Range.Text = (profile.SignerTitle ?? "THỦ TRƯỞNG ĐƠN VỊ").ToUpper(viCulture) + "\r\r\r\r" + profile.SignerName;

            StyleSignatureTable(newFooterTable, config);
            return true;
        }

        #endregion
    }
}
