/*
 * Inserts the active agency's header block into the active Word document as one undo step,
 * building its number line from the configured document standard.
 */
using System.Windows.Forms;

namespace WordPRIRENIA0AddIn
{
    public static partial class WordFormatterEngine
    {

        public static void InsertStandardHeaderBlock(object wordAppObj, AddInConfig config)
        {
            dynamic doc = GetActiveDocument(wordAppObj);
            // Without an open document the method returns and changes nothing.
            if (doc == null) return;

            AgencyProfile profile = config.GetActiveProfile();
            StandardSpec spec = DocumentStandards.GetSpec(config.ActiveStandard);
            string numText = DocumentTemplates.FormatNumberLine(TemplateKind.CongVan, profile.AgencyShortCode, spec);

            // The undo label carries the standard's badge.
            ExecuteWithUndo(wordAppObj, "Chèn tiêu đề cơ quan (" + spec.ShortBadge + ")", delegate() {
                InsertHeaderTableAt(doc, 0, profile, numText, spec);
            });
        }
    }
}
