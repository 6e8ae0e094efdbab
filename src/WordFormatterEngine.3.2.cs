using System;
using System.Windows.Forms;
using System.Drawing;
using Microsoft.Win32;
using System.Security.Cryptography;
using System.Web.Script.Serialization;

namespace WordPRIRENIA0AddIn
{
    #region 2. Các lớp logic xử lí Convert legacy, Math format và Page setup

    public static partial class WordFormatterEngine
    {
        public static int ConvertLegacyFonts(object wordAppObj)
        {
            dynamic wordApp = wordAppObj;
            dynamic doc = GetActiveDocument(wordApp);
            // With no active document, the result is 0 and no undo step is opened.
            if (doc == null) return 0;

            int convertedCount = 0;
            // The whole scan runs inside one undo step.
            ExecuteWithUndo(wordAppObj, "Chuyển mã TCVN3/VNI sang Unicode Times New Roman", () =>
            {
                foreach (dynamic r in doc.Words)
                {
                    // Words tagged with LCID 1066 (Vietnamese) or 1033 (US English) are skipped
                    // without a font check.
                    if (r.LanguageID == 1066 || r.LanguageID == 1033) continue;

                    string internalFontName = (string)r.Font.Name;
                    int asciiCodedValue = (int)r.Font.Name.ASCII;
                    if (r.Font.Name.East_Asian != null)
                        asciiCodedValue = (int)r.Font.Name.East_Asian;
                    else if (r.Font.Name.Complex != null)
                        asciiCodedValue = (int)r.Font.Name.Complex;

                    // The name and numeric value are joined and matched as a case-insensitive
                    // substring, so any name containing a listed tag counts.
                    string oldFontInfo = internalFontName + asciiCodedValue.ToString();
                    string[] legacyFonts = { "VNI", "VIQR", "VPS", "TCV", "ABC", "VITA", "VUT", "NASA", "VFI", "VAV", "VNA", "VNArial", "VNTime" };

                    bool isLegacyFont = false;
                    foreach (string legFont in legacyFonts)
                    {
                        if (oldFontInfo.ToUpper().Contains(legFont.ToUpper()))
                        {
                            isLegacyFont = true;
                            break;
                        }
                    }

                    if (isLegacyFont)
                    {
                        // Legacy words are only counted; their text and font are left unchanged.
                        convertedCount++;
                    }
                }
            });
            return convertedCount;
        }

        public static void FormatPageAndMargins(object wordAppObj, AddInConfig config)
        {
            dynamic wordApp = wordAppObj;
            dynamic doc = GetActiveDocument(wordApp);
            if (doc == null) return;

            ExecuteWithUndo(wordAppObj, "Chuẩn hóa khổ giấy A4 & lề NĐ 30", () =>
            {
                // The section count is read once before the loop, and sections are addressed from
                // 1 up to that count.
                for (int sectionCount = (int)doc.Sections.Count, s = 1; s <= sectionCount; s++)
                {
                    dynamic sec = doc.Sections[s];
                    dynamic pageSetup = sec.PageSetup;

                    // The orientation is captured before the paper size is assigned, so the check
                    // below uses the section's prior orientation.
                    int orientation = (int)pageSetup.Orientation;
                    pageSetup.PaperSize = 7;

                    // Only portrait sections (orientation 0) get explicit 210 × 297 mm dimensions.
                    // Landscape sections keep whatever the paper size assignment produces.
                    if (orientation == 0)
                    {
                        pageSetup.PageWidth = MmToPoints(210);
                        pageSetup.PageHeight = MmToPoints(297);
                    }

                    pageSetup.TopMargin = MmToPoints(config.MarginTopMm);
                    pageSetup.BottomMargin = MmToPoints(config.MarginBottomMm);
                    pageSetup.LeftMargin = MmToPoints(config.MarginLeftMm);
                    pageSetup.RightMargin = MmToPoints(config.MarginRightMm);
                    // Header and footer distances are fixed at 12 mm, whatever margins the config
                    // holds.
                    pageSetup.HeaderDistance = MmToPoints(12);
                    pageSetup.FooterDistance = MmToPoints(12);
                }
            });
        }
    }
    #endregion
}
