/*
 * Holds the integer values this partial class uses in place of Word interop enumerations, plus
 * helpers that convert millimetres and centimetres to Word's points and points back to
 * millimetres.
 */
using System.Windows.Forms;
using System.Security.Cryptography;
using System.Web.Script.Serialization;
using Microsoft.Win32;
using Word = Microsoft.Office.Interop.Word;

namespace WordPRIRENIA0AddIn
{
    public static partial class WordFormatterEngine
    {
        #region Word API Constants
        private const int wdPaperA4 = 7;
        private const int wdOrientPortrait = 0;
        private const int wdAlignParagraphLeft = 0;
        private const int wdAlignParagraphCenter = 1;
        private const int wdAlignParagraphRight = 2;
        private const int wdAlignParagraphJustify = 3;
        private const int wdLineSpaceMultiple = 5;
        private const int wdHeaderFooterPrimary = 1;
        private const int wdFieldPage = 33;
        private const int wdWithInTable = 12;
        private const int wdLineStyleSingle = 1;
        private const int wdBorderBottom = -3;
        private const int wdPreferredWidthPercent = 2;
        private const int wdCollapseStart = 1;
        private const int wdCollapseEnd = 0;
        private const int wdYellow = 7;
        private const int wdNoHighlight = 0;
        private const int wdStory = 6;
        #endregion

        #region Units Conversions
        /// <summary>
        /// Word measures page and margin sizes in points at 72 per inch, so each conversion goes
        /// through inches.
        /// </summary>
        private const float PointsPerInch = 72f;
        /// <summary>
        /// Example: A4 width of 210 mm gives 210 × 72 / 25.4 ≈ 595.28 points.
        /// </summary>
        public static float MmToPoints(float mm) { return mm * PointsPerInch / 25.4f; }
        /// <summary>
        /// Inverse of MmToPoints; float rounding means a round trip may differ slightly from the
        /// input.
        /// </summary>
        public static float PointsToMm(float pts) { return pts * 25.4f / PointsPerInch; }
        /// <summary>
        /// Example: a 2 cm margin gives 2 × 72 / 2.54 ≈ 56.69 points.
        /// </summary>
        public static float CmToPoints(float cm) { return cm * PointsPerInch / 2.54f; }
        #endregion
    }
}
