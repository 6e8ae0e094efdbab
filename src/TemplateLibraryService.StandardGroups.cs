/*
 * Gives callers the standard template groups and a total template count across them, and declares
 * numeric constants for Word paragraph alignment, range collapsing, table width and borders.
 */
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Web.Script.Serialization;
using Word = Microsoft.Office.Interop.Word;

namespace WordPRIRENIA0AddIn
{
    public static partial class TemplateLibraryService
    {
        private const int wdAlignParagraphLeft = 0;
        private const int wdAlignParagraphCenter = 1;
        private const int wdAlignParagraphRight = 2;
        private const int wdAlignParagraphJustify = 3;
        private const int wdCollapseEnd = 0;
        private const int wdCollapseStart = 1;
        private const int wdPreferredWidthPercent = 2;
        private const int wdLineStyleSingle = 1;
        private const int wdBorderBottom = -3;

        public static IList<StandardTemplateGroup> GetStandardGroups()
        {
            // AsReadOnly wraps the list without copying it, so callers cannot add or remove groups
            // but do see later changes.
            return EightGroups.AsReadOnly();
        }

        public static int GetTotalStandardTemplateCount()
        {
            // Adds up each group's Templates count, and returns zero when there are no groups.
            int n = 0;
            foreach (StandardTemplateGroup g in EightGroups)
                n += g.Templates.Count;
            return n;
        }
    }
}
