/*
 * Fixes the closing punctuation of the legal basis paragraphs that come before a decision heading
 * in a Word document. The first 40 paragraphs are scanned, skipping table cells and blank lines,
 * and the indexes of the basis lines found are collected until the heading is reached. Edits are
 * made only if that heading was found. Each collected line then gets ';', except the last, which
 * gets '.'.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Text.RegularExpressions;

namespace WordPRIRENIA0AddIn
{
    public static partial class SmartRestructureEngine
    {
        // Legal basis lines ("Căn cứ ...") before the decision heading end with ';', the last one with '.'
        private static void NormalizeLegalBasisPunctuationInWord(dynamic doc)
        {
            if (doc == null) return;
            try
            {
                dynamic paras = doc.Paragraphs;

                // Word paragraphs are 1-based, so this is the highest index scanned, capped at 40.
                int endTest = Math.Min((int)paras.Count, 40);
                List<int> bases = new List<int>();
                bool isQuyetDinh = false;

                for (int i = 1; i <= endTest; i++)
                {
                    dynamic p = paras[i];
                    bool isInTbl = false;
                    // If the table check throws, the paragraph is treated as outside a table.
                    try { isInTbl = (bool)p.Range.Information[wdWithInTable]; } catch { }
                    if (isInTbl) continue;

                    string pText = (string)p.Range.Text ?? "";
                    pText = pText.Trim('\r', '\n', '\u0007', ' ', '\t');
                    if (string.IsNullOrEmpty(pText)) continue;

                    if (Regex.IsMatch(pText, @"^(QUYẾT ĐỊNH|NGHỊ QUYẾT|CHỈ THỊ|THÔNG BÁO)\s*:$", RegexOptions.IgnoreCase))
                    {
                        isQuyetDinh = true;
                        break;
                    }

                    if (pText.StartsWith("Căn cứ ", StringComparison.OrdinalIgnoreCase) || 
                        pText.StartsWith("Xét đề nghị ", StringComparison.OrdinalIgnoreCase) ||
                        pText.StartsWith("Theo đề nghị ", StringComparison.OrdinalIgnoreCase))
                    {
                        bases.Add(i);
                    }
                    else
                    {
                        // Only one unbroken run of basis lines counts. Other text after the run
                        // ends the scan with no heading found, so nothing is edited.
                        if (bases.Count > 0) break;
                    }
                }

                if (!isQuyetDinh || bases.Count == 0) return;

                for (int k = 0; k < bases.Count; k++)
                {
                    int pIdx = bases[k];
                    bool isLast = (k == bases.Count - 1);
                    char targetPunct = isLast ? '.' : ';';

                    // The range is read again for each paragraph because an earlier insertion
                    // shifts the offsets of later ones.
                    dynamic pObj = paras[pIdx];
                    string rawText = (string)pObj.Range.Text ?? "";
                    string trimmedText = rawText.TrimEnd(new char[] { '\r', '\n', '\u0007' });

                    if (string.IsNullOrWhiteSpace(trimmedText)) continue;

                    // Skip paragraphs whose range length does not match their text
                    int rangeStart = (int)pObj.Range.Start;
                    // If the range length differs from the text length, text offsets would not
                    // match document positions, so the paragraph is left as is.
                    if ((int)pObj.Range.End - rangeStart != rawText.Length) continue;

                    string strippedTrimmed = trimmedText.TrimEnd(new char[] { ' ', '\t' });
                    char lastChar = strippedTrimmed[strippedTrimmed.Length - 1];
                    if (lastChar != targetPunct)
                    {
                        // For example, "Căn cứ Luật X," that is not last has its comma replaced by
                        // ';'. Replacing one character keeps the length unchanged.
                        if (lastChar == '.' || lastChar == ';' || lastChar == ',')
                        {
                            int targetCharOffset = rangeStart + strippedTrimmed.Length - 1;
                            doc.Range(targetCharOffset, targetCharOffset + 1).Text = targetPunct.ToString();
                        }
                        else
                        {
                            // Append punctuation right before the paragraph mark
                            int offset = rangeStart + strippedTrimmed.Length;
                            // For example, a last line "Căn cứ Luật X" gets '.' inserted after the
                            // X.
                            doc.Range(offset, offset).Text = targetPunct.ToString();
                        }
                    }
                }
            }
            catch { }
        }
    }
}
