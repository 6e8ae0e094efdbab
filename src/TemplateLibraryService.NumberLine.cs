/*
 * Builds the document-number line for a template entry, picking a dash form or a colon form by the
 * spec and leaving dots where the number is filled in.
 */
using System;
using System.Web.Script.Serialization;
using Microsoft.Office.Interop.Word;
using Task = System.Threading.Tasks.Task;

namespace WordPRIRENIA0AddIn
{
    public static partial class TemplateLibraryService
    {
        private static string BuildNumberLineForEntry(StandardTemplateEntry entry, string shortCode, StandardSpec spec)
        {
            // A blank short code falls back to "CQBH"; otherwise " ab " becomes "AB".
            string code = string.IsNullOrWhiteSpace(shortCode) ? "CQBH" : shortCode.Trim().ToUpperInvariant();
            // A null spec takes the colon form below.
            if (spec != null && spec.UsesDashInNumber)
            {
                var t = string.IsNullOrEmpty(entry.NumberAbbr) ? "CV" : entry.NumberAbbr;
                return "Số ...-" + t + "/" + code;
            }
            // Without an abbreviation, the code comes first and a dash placeholder follows it.
            if (string.IsNullOrEmpty(entry.NumberAbbr))
                return "Số: .../" + code + "-...";
            return "Số: .../" + entry.NumberAbbr + "-" + code;
        }
    }
}
