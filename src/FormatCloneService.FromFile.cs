/*
 * Builds a format profile from a template file through a late-bound Word application object. If
 * Word already has the file open (full paths compared case-insensitively), that document is used.
 * Otherwise the file is opened read-only and hidden, profiled, and closed. Both paths pass the
 * file name to ExtractProfileFromDocument.
 */
using System;
using System.IO;

namespace WordPRIRENIA0AddIn
{
    public static partial class FormatCloneService
    {
        public static DocumentFormatProfile ExtractProfileFromFile(object wordAppObj, string filePath)
        {
            if (string.IsNullOrWhiteSpace(filePath) || !File.Exists(filePath))
            {
                throw new FileNotFoundException("Không tìm thấy tệp mẫu.", filePath);
            }

            dynamic wordApp = wordAppObj;
            
            if (wordApp == null)
            {
                throw new InvalidOperationException("Không tìm thấy Microsoft Word.");
            }

            int count;
            string targetFullPath;
            int i;
            dynamic openDoc;
            string openName;
            dynamic foundDoc = null;
            // Any failure while scanning Word's open documents is swallowed, so the code falls
            // through to opening the file itself.
            try
            {
                count = (int)wordApp.Documents.Count;
                targetFullPath = Path.GetFullPath(filePath);
                // Word's Documents collection is 1-based, so the index runs from 1 to count
                // inclusive.
                i = 1;
                while (true)
                {
                    if (i > count)
                    {
                        break;
                    }
                    openDoc = wordApp.Documents[i];
                    openName = (string)(openDoc.FullName ?? "");
                    if (string.Equals(openName, targetFullPath, StringComparison.OrdinalIgnoreCase))
                    {
                        foundDoc = openDoc;
                        break;
                    }
                    i++;
                }
            }
            catch { }

            // A document that was already open is not closed afterwards.
            if (foundDoc != null)
            {
                return ExtractProfileFromDocument(foundDoc, System.IO.Path.GetFileName(filePath));
            }

            dynamic openedDoc = null;
            try
            {
                openedDoc = wordApp.Documents.Open(FileName: filePath, ReadOnly: true, AddToRecentFiles: false, Visible: false);
                return ExtractProfileFromDocument(openedDoc, System.IO.Path.GetFileName(filePath));
            }
            finally
            {
                // Only a document opened here is closed. A SaveChanges value of 0 discards edits,
                // and errors from closing are ignored so they cannot replace the extraction result
                // or its exception.
                if (openedDoc != null)
                {
                    try
                    {
                        openedDoc.Close(SaveChanges: 0);
                    }
                    catch { }
                }
            }
        }
    }
}
