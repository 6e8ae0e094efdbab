using MessageBox = System.Windows.Forms.MessageBox;
using MessageBoxButtons = System.Windows.Forms.MessageBoxButtons;
using MessageBoxIcon = System.Windows.Forms.MessageBoxIcon;
using DialogResult = System.Windows.Forms.DialogResult;
using System.Collections.Generic;

namespace WordPRIRENIA0AddIn
{
    public static partial class TemplateLibraryService
    {
        // ------------------------------------------------------------
        // STRICT 8 GROUPS ONLY
        // ------------------------------------------------------------
        private static readonly List<StandardTemplateGroup> EightGroups = BuildEightGroups();
    }
}
