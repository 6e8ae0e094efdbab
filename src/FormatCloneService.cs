/*
 * Persists a DocumentFormatProfile as UTF-8 JSON in a per-user application-data folder, reads it
 * back, and lists the open Word documents other than the active one. SaveProfile and
 * LoadSavedProfile share the path from GetSavedProfilePath and swallow every exception, so a
 * failure shows up only as an unchanged file or a null profile. The document listing uses
 * late-bound dynamic calls on the Word application object.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Web.Script.Serialization;

namespace WordPRIRENIA0AddIn
{
    /// <summary>
    /// Saves/loads a format-clone profile across sessions so settings survive the
    /// add-in restarting. Also lists the other open documents so the UI can offer a
    /// "copy from" picker.
    /// </summary>
    public static partial class FormatCloneService
    {
        // Word interop constants.
        private const int wdAlignParagraphLeft = 0;
        private const int wdAlignParagraphCenter = 1;
        private const int wdAlignParagraphJustify = 3;
        private const int wdHeaderFooterPrimary = 1;
        private const int wdFieldPage = 33;
        private const int wdWithInTable = 12;
        private const int wdLineSpaceMultiple = 5;
        private const int wdPreferredWidthPercent = 2;

        private static string GetSavedProfilePath()
        {
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "WordPRIRENIA0AddIn");
            // The folder is created on demand, so callers never need to prepare it before saving
            // or loading.
            if (!Directory.Exists(folder)) { Directory.CreateDirectory(folder); }
            return Path.Combine(folder, "cloned_format_profile.json");
        }

        public static void SaveProfile(DocumentFormatProfile profile)
        {
            // A null profile is ignored, which leaves any previously saved file in place.
            if (profile == null) return;
            try
            {
                JavaScriptSerializer ser = new JavaScriptSerializer();
                // Each save overwrites the whole file.
                File.WriteAllText(GetSavedProfilePath(), ser.Serialize(profile), System.Text.Encoding.UTF8);
            }
            catch { }
        }

        public static DocumentFormatProfile LoadSavedProfile()
        {
            try
            {
                string path = GetSavedProfilePath();
                // A missing file, blank content or JSON that fails to deserialize (caught below)
                // all yield null.
                if (!File.Exists(path)) return null;
                string json = File.ReadAllText(path, System.Text.Encoding.UTF8);
                if (string.IsNullOrWhiteSpace(json)) return null;
                JavaScriptSerializer ser = new JavaScriptSerializer();
                return ser.Deserialize<DocumentFormatProfile>(json);
            }
            catch { return null; }
        }

        public static List<string> ListOtherOpenDocumentNames(object wordAppObj)
        {
            List<string> names = new List<string>();
            try
            {
                dynamic app = wordAppObj;
                if (app == null) return names;
                // Word's Documents collection is 1-based, so the loop runs from 1 to Count
                // inclusive.
                int count = (int)app.Documents.Count;
                string activeFull = "";
                if (count > 0)
                {
                    // If reading the active document fails, activeFull stays empty and no document
                    // is excluded as active.
                    try { activeFull = (string)app.ActiveDocument.FullName ?? ""; } catch { }
                }
                for (int i = 1; i <= count; i++)
                {
                    try
                    {
                        dynamic doc = app.Documents[i];
                        string full = (string)doc.FullName;
                        if (full == null) { full = (string)doc.Name ?? ""; }
                        if (string.IsNullOrEmpty(full)) continue;
                        // Matching is case-insensitive on the full path, but the short Name is
                        // returned, so documents sharing a name in different folders both appear.
                        if (string.Equals(full, activeFull, StringComparison.OrdinalIgnoreCase)) continue;
                        names.Add((string)doc.Name);
                    }
                    catch { }
                }
            }
            catch { }
            return names;
        }
    }
}
