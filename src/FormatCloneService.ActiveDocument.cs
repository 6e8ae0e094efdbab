/*
 * Locates an open Word document, either by case-insensitive name or as the active one, through
 * late-bound calls on a Word.Application object, then passes it and its name to
 * ExtractProfileFromDocument to build the profile.
 */
using System;

namespace WordPRIRENIA0AddIn
{
    /// <summary>
    /// Service clone định dạng tài liệu.
    /// </summary>
    public static partial class FormatCloneService
    {
        #region Extract từ document

        /// <summary>
        /// Trích xuất profile từ tài liệu đang mở có tên cho trước trong Word.
        /// </summary>
        /// <param name="wordAppObj">The Word.Application object</param>
        public static DocumentFormatProfile ExtractProfileFromOpenDocumentByName(object wordAppObj, string docName)
        {
            dynamic app = wordAppObj;
            if (app == null) throw new InvalidOperationException("Không tìm thấy Microsoft Word.");

            // Word's Documents collection is 1-based, so the loop runs from 1 to Count inclusive.
            int count = (int)app.Documents.Count;
            for (int i = 1; i <= count; i++)
            {
                var doc = app.Documents[i];
                string name = (string)doc.Name;
                // The first match wins; the ordinal ignore-case comparison treats "Report.docx"
                // and "REPORT.DOCX" as equal.
                if (string.Equals(name, docName, StringComparison.OrdinalIgnoreCase))
                {
                    return ExtractProfileFromDocument(doc, (string)doc.Name);
                }
            }
            // Reached when no name matches, including when no document is open.
            throw new InvalidOperationException("Không tìm thấy tài liệu đang mở: " + docName);
        }

        public static DocumentFormatProfile ExtractProfileFromActiveDocument(object wordAppObj)
        {
            dynamic app = wordAppObj;
            // Count is checked before ActiveDocument is read, so an empty Documents collection
            // ends here with this message.
            if (app == null || (int)app.Documents.Count == 0)
                throw new InvalidOperationException("Chưa có tài liệu Word nào đang mở.");
            
            var doc = app.ActiveDocument;
            return ExtractProfileFromDocument(doc, (string)doc.Name);
        }

        #endregion
    }
}
