/*
 * Defines raw Word interop enumeration values as plain integers, and converts millimetres and
 * centimetres into points, the unit Word uses for page and margin measurements.
 */
using Word = Microsoft.Office.Interop.Word;

namespace WordPRIRENIA0AddIn
{
    public static partial class WordFormatterEngine
    {
        #region Constants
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

        // Highlight colors
        private const int wdYellow = 7;
        private const int wdNoHighlight = 0;

        // Story type for find/replace
        private const int wdStory = 6; // Entire document

        // 1 point = 1/72 inch
        private const float PointsPerInch = 72f;
        #endregion

        #region Helper Methods
        /// <summary>
        /// Scales millimetres to inches with 25.4 mm per inch, then to points, so 25.4 mm gives 72
        /// points and 10 mm gives about 28.35.
        /// </summary>
        public static float MmToPoints(float mm) => mm * PointsPerInch / 25.4f;
        /// <summary>
        /// Reverses MmToPoints, so 72 points gives 25.4 mm.
        /// </summary>
        public static float PointsToMm(float pts) => pts * 25.4f / PointsPerInch;
        /// <summary>
        /// Uses 2.54 cm per inch, so 2.54 cm gives 72 points and 1 cm gives about 28.35.
        /// </summary>
        public static float CmToPoints(float cm) => cm * PointsPerInch / 2.54f;
        #endregion
    }
}
