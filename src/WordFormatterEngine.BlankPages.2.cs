/*
 * Removes empty pages from the active Word document as one undoable action and returns how many
 * pages went away. Inside the ExecuteWithUndo callback there are three passes: empty paragraphs
 * are stripped from the end, doubled page-break codes are collapsed, and each page is checked from
 * last to first and cleared if it has no text, pictures, tables or shapes. The result is the page
 * total before minus the total after.
 */
using System;
using System.Windows.Forms;

namespace WordPRIRENIA0AddIn
    {
    public static partial class WordFormatterEngine
        {
        public static int DeleteBlankPages(object wordAppObj)
            {
            dynamic app = wordAppObj;
            dynamic doc = GetActiveDocument(app);
            if (doc == null) return 0;
            int removedCount = 0;
            // removedCount is set only inside the callback, so 0 is returned if the callback never
            // runs.
            ExecuteWithUndo(wordAppObj, "Xóa trang trắng", () =>
            {
            try { doc.Repaginate(); } catch { }
            // The document is repaginated first so the page total is current; if the total can't
            // be read, 1 is assumed.
            int before = 1;
            try { before = doc.ComputeStatistics(2); } catch { }
            // Walks paragraphs backwards and stops at the first one that is in a table, has
            // visible text or an inline picture, or throws. Stopping at index 2 means the first
            // paragraph is never removed.
            for (int i = doc.Paragraphs.Count; i >= 2; i--)
            {
            try
            {
            dynamic para = doc.Paragraphs[i];
            dynamic r = para.Range;
            bool isInTable = false;
            try { isInTable = (bool)r.Information[wdWithInTable]; } catch { }
            if (isInTable) break;
            string txt = (string)r.Text;
            if (txt == null) txt = "";
            string t = txt.Trim(new char[] { (char)13, (char)10, (char)7, (char)12, (char)11, (char)9, (char)32, (char)160, (char)8203 });
            if (!string.IsNullOrEmpty(t)) break;
            if (r.InlineShapes.Count > 0) break;
            int contentEnd = (int)doc.Content.End;
            // The final paragraph mark can't be deleted, so only the characters before it are
            // removed. A paragraph made of just its mark is left alone.
            if ((int)r.End >= contentEnd)
            {
            int lastCharEnd = (int)r.End - 1;
            if (lastCharEnd > (int)r.Start)
            {
            doc.Range((int)r.Start, (int)r.End - 1).Delete();
            }
            }
            else
            {
            r.Delete();
            }
            }
            catch { break; }
            }
            try
            {
            dynamic find = doc.Content.Find;
            find.ClearFormatting();
            find.Replacement.ClearFormatting();
            find.Text = "^m^m";
            find.Replacement.Text = "^m";
            find.Forward = true;
            find.Wrap = 1;
            // Replace-all repeats until nothing matches, so three page breaks in a row shrink to
            // two and then to one.
            while ((bool)find.Execute(Replace: 2)) { }
            }
            catch { }
            try { doc.Repaginate(); } catch { }
            int pageCount = 1;
            try { pageCount = (int)doc.ComputeStatistics(2); } catch { }
            for (int page = pageCount; page >= 1; page--)
            {
            try
            {
            // Deleting text shrinks the document, so the total is read again on each pass and
            // pages now past the end are skipped.
            pageCount = (int)doc.ComputeStatistics(2);
            if (pageCount <= 1) break;
            if (page > pageCount) continue;
            dynamic pageRange = doc.GoTo(1, 1, page);
            int pageStart = (int)pageRange.Start;
            int pageEnd;
            if (page >= pageCount)
            {
            pageEnd = (int)doc.Content.End;
            }
            else
            {
            pageEnd = (int)doc.GoTo(1, 1, page + 1).Start;
            }
            if (pageEnd <= pageStart) continue;
            dynamic range = doc.Range(pageStart, pageEnd);
            string pageText = (string)range.Text;
            if (pageText == null) pageText = "";
            string trimmed = pageText.Trim(new char[] { (char)13, (char)10, (char)7, (char)12, (char)11, (char)9, (char)32, (char)160, (char)8203 });
            if (!string.IsNullOrEmpty(trimmed)) continue;
            if ((int)range.InlineShapes.Count > 0) continue;
            if ((int)range.Tables.Count > 0) continue;
            try { if ((int)range.ShapeRange.Count > 0) continue; } catch { }
            int docEnd = (int)doc.Content.End;
            if (page == pageCount)
            {
            // For the last page, deletion starts one character earlier to take the break or mark
            // that pushed content onto it, and stops before the final mark.
            if (pageStart > 0 && pageStart - 1 < docEnd - 1)
            {
            try { doc.Range(pageStart - 1, docEnd - 1).Delete(); } catch { }
            }
            else if (pageStart < docEnd - 1)
            {
            try { doc.Range(pageStart, docEnd - 1).Delete(); } catch { }
            }
            try { doc.Repaginate(); } catch { }
            // If the page is still there, the trailing empty paragraph is set to 1-point font with
            // no spacing so it takes as little height as possible.
            if ((int)doc.ComputeStatistics(2) >= pageCount)
            {
            dynamic lastPara = doc.Paragraphs[doc.Paragraphs.Count];
            string lastText = (string)lastPara.Range.Text;
            if (lastText == null) lastText = "";
            string lastTrimmed = lastText.Trim(new char[] { (char)13, (char)10, (char)7, (char)12, (char)11, (char)9, (char)32, (char)160 });
            if (string.IsNullOrEmpty(lastTrimmed))
            {
            lastPara.Range.Font.Size = 1f;
            lastPara.SpaceBefore = 0f;
            lastPara.SpaceAfter = 0f;
            lastPara.LineSpacingRule = 0;
            }
            }
            }
            else
            {
            // Deletion stops before the final mark and is skipped when a section ends inside the
            // range, so section breaks survive.
            int deleteEnd = Math.Min(pageEnd, docEnd - 1);
            bool hasSectionBreak = false;
            foreach (dynamic sec in doc.Sections)
            {
            int secEnd = (int)sec.Range.End;
            if (secEnd > pageStart && secEnd <= deleteEnd) hasSectionBreak = true;
            }
            if (deleteEnd > pageStart && !hasSectionBreak)
            {
            doc.Range(pageStart, deleteEnd).Delete();
            }
            }
            try { doc.Repaginate(); } catch { }
            }
            catch { }
            }
            try { doc.Repaginate(); } catch { }
            int after = before;
            try { after = doc.ComputeStatistics(2); } catch { }
            // Clamped at zero so a layout change that adds pages never gives a negative count.
            removedCount = Math.Max(0, before - after);
        });
        return removedCount;
    }
}
}
