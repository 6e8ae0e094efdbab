/*
 * Keeps one shared list of standard template groups for TemplateLibraryService, built once during
 * static initialization.
 */
using System.Collections.Generic;
using System.Web.Script.Serialization;
using System.Windows.Forms;
using Microsoft.Office.Interop.Word;
using WordPRIRENIA0AddIn.Legacy;
using WordPRIRENIA0AddIn.Models;

namespace WordPRIRENIA0AddIn
{
    public static partial class TemplateLibraryService
    {
        /// <summary>
        /// Only the reference is readonly, so the list can still change; static initializer order
        /// across partial class files is unspecified.
        /// </summary>
        private static readonly List<StandardTemplateGroup> EightGroups = BuildEightGroups();
    }
}
