/*
 * Removes blank pages from the active Word document in three passes inside a single undo step, and
 * returns how many pages were removed. First it trims empty trailing paragraphs, then it collapses
 * repeated manual page breaks, and then it walks pages from last to first, deleting any page range
 * with no visible content. It reads the ComputeStatistics(2) count before and after, and the
 * difference is the result. Word calls are late-bound through dynamic, and most calls swallow
 * their own failures, so one failing step does not stop the others.
 */
using System;
using System.Linq;
using System.Web.Script.Serialization;

namespace WordPRIRENIA0AddIn
{
    public static partial class WordFormatterEngine
    {
        /// <summary>
        /// Accepts the Word application as object and returns 0 when there is no active document;
        /// otherwise the count is the drop in ComputeStatistics(2) across the whole operation,
        /// never negative.
        /// </summary>
        public static int DeleteBlankPages(object wordAppObj)
        {
            dynamic wordApp = wordAppObj;
            dynamic doc = GetActiveDocument(wordApp);

            if (doc == null)
                return 0;

            int removedCount = 0;

            // All three passes run inside ExecuteWithUndo with the given label, and removedCount
            // is set only by the final step of the lambda, so it stays 0 if that step is not
            // reached.
            ExecuteWithUndo(wordAppObj, "Xóa trang trắng", () =>
            {
                // Update logical page count before DOM scanning.
                try
                {
                    doc.Repaginate();
                }
                catch
                {
                }

                // If the statistic cannot be read, before stays 1, so the result is computed
                // against that default.
                int before = 1;
                try
                {
                    before = (int)doc.ComputeStatistics(2);
                }
                catch
                {
                }

                // Pass 1:
                // Remove empty paragraphs at the document tail.
                // Scanning stops at the first table, text, inline picture or anchored floating shape.
                for (int i = (int)doc.Paragraphs.Count; i >= 2; i--)
                {
                    try
                    {
                        // The loop stops at 2, so the first paragraph is never removed even if it
                        // is blank.
                        dynamic pr = doc.Paragraphs[i];
                        dynamic rr = pr.Range;

                        bool isInTable = false;
                        try
                        {
                            // A paragraph inside a table ends the tail scan, so table rows are
                            // never deleted here.
                            isInTable = (bool)rr.Information[wdWithInTable];
                        }
                        catch
                        {
                        }

                        if (isInTable)
                            break;

                        string txt = (string)rr.Text;
                        if (txt == null) txt = "";

                        // Whitespace here includes control characters, non-breaking spaces and
                        // zero-width spaces, so a paragraph holding only these counts as empty.
                        string clean = txt.Trim(new[] { '\r', '\n', '\a', '\f', '\v', '\t', ' ', (char)160 , (char)8203 });

                        if (!String.IsNullOrEmpty(clean))
                            break;

                        if ((int)rr.InlineShapes.Count > 0)
                            break;

                        if ((int)rr.ShapeRange.Count > 0)
                            break;

                        int contentEnd = (int)doc.Content.End;

                        // Only the document's last paragraph reaches Content.End; deleting its
                        // range whole would fail, so just the text before its mark is removed, and
                        // only when that text is non-empty.
                        if ((int)rr.End >= contentEnd)
                        {
                            // The final paragraph mark cannot be deleted; clear what precedes it.
                            if ((int)rr.End - 1 > (int)rr.Start)
                            {
                                doc.Range((int)rr.Start, (int)rr.End - 1).Delete();
                            }
                        }
                        else
                        {
                            rr.Delete();
                        }
                    }
                    catch
                    {
                        // Any COM failure ends the pass rather than skipping a paragraph, so later
                        // paragraphs are never deleted past an unreadable one.
                        break;
                    }
                }

                // Pass 2: collapse consecutive manual page breaks.
                try
                {
                    dynamic find = doc.Content.Find;
                    find.ClearFormatting();
                    find.Replacement.ClearFormatting();
                    find.Text = "^m^m";
                    find.Replacement.Text = "^m";
                    find.Forward = true;
                    find.Wrap = 1;

                    // The empty loop body is intentional: each Execute call replaces the matches
                    // it finds, and repeating it collapses longer runs; for example four breaks
                    // become two, then one, and then Execute returns false and the loop ends.
                    do
                    {
                    }
                    while ((bool)find.Execute(Replace: 2));
                }
                catch
                {
                }

                // Pass 3: per-page scan for direct blank pages, from the last page backwards.
                try
                {
                    doc.Repaginate();
                }
                catch
                {
                }

                int pages = 1;
                try
                {
                    pages = (int)doc.ComputeStatistics(2);
                }
                catch
                {
                }

                for (int p = pages; p >= 1; p--)
                {
                    try
                    {
                        // The count is re-read each iteration because earlier deletions shift the
                        // numbering; p values beyond the new count are skipped, and a one-page
                        // document is never touched.
                        pages = (int)doc.ComputeStatistics(2);

                        if (pages <= 1)
                            break;

                        if (p > pages)
                            continue;

                        int pageStart = (int)doc.GoTo(1, 1, p).Start;

                        int nextPageStart;

                        if (p >= pages)
                        {
                            // The last page has no following page, so its range extends to the end
                            // of the content.
                            nextPageStart = (int)doc.Content.End;
                        }
                        else
                        {
                            nextPageStart = (int)doc.GoTo(1, 1, p + 1).Start;
                        }

                        if (nextPageStart <= pageStart)
                            continue;

                        dynamic pageRange = doc.Range(pageStart, nextPageStart);
                        string text = (string)pageRange.Text;
                        if (text == null)
                            text = "";

                        string cleanText = text.Trim(new[] { '\r', '\n', '\a', '\f', '\v', '\t', ' ', (char)160, (char)8203 });

                        if (!String.IsNullOrEmpty(cleanText))
                            continue;

                        if ((int)pageRange.InlineShapes.Count > 0)
                            continue;

                        if ((int)pageRange.Tables.Count > 0)
                            continue;

                        // A failure when reading ShapeRange is ignored, and the page is then
                        // treated as having no floating shapes.
                        try
                        {
                            if ((int)pageRange.ShapeRange.Count > 0)
                                continue;
                        }
                        catch
                        {
                        }

                        int contentEnd = (int)doc.Content.End;

                        if (p == pages)
                        {
                            // For the last page, deletion starts one character before the page so
                            // that the character ending the previous page goes too, and it stops
                            // before the final paragraph mark. For example, pageStart 120 and
                            // contentEnd 125 delete 119 to 124. When pageStart is 0, the deletion
                            // starts at 0 instead.
                            if (pageStart > 0 && pageStart - 1 < contentEnd - 1)
                            {
                                try
                                {
                                    doc.Range(pageStart - 1, contentEnd - 1).Delete();
                                }
                                catch
                                {
                                }
                            }
                            else if (pageStart < contentEnd - 1)
                            {
                                try
                                {
                                    doc.Range(pageStart, contentEnd - 1).Delete();
                                }
                                catch
                                {
                                }
                            }

                            try
                            {
                                doc.Repaginate();
                            }
                            catch
                            {
                            }

                            // If the count did not drop, a blank final paragraph is made as small
                            // as possible, with 1-point font and zero spacing, so it is less
                            // likely to fill a page by itself.
                            if ((int)doc.ComputeStatistics(2) >= pages)
                            {
                                // Shrink a leftover empty last paragraph so it cannot spill onto its own page.
                                dynamic lastPara = doc.Paragraphs[doc.Paragraphs.Count];
                                string lastText = (string)lastPara.Range.Text;
                                if (lastText == null)
                                    lastText = "";

                                string lastClean = lastText.Trim(new[] { '\r', '\n', '\a', '\f', '\v', '\t', ' ', (char)160 });

                                if (String.IsNullOrEmpty(lastClean))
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
                            // For a middle page, the end is clamped to contentEnd - 1 so the final
                            // paragraph mark is never in the deleted range.
                            int limit = Math.Min(nextPageStart, contentEnd - 1);
                            if (limit > pageStart)
                            {
                                doc.Range(pageStart, limit).Delete();
                            }
                        }

                        try
                        {
                            // Repaginating after each page keeps the page positions that GoTo
                            // returns current for the next, lower page.
                            doc.Repaginate();
                        }
                        catch
                        {
                        }
                    }
                    catch
                    {
                    }
                }

                try
                {
                    doc.Repaginate();
                }
                catch
                {
                }

                // after defaults to before, so a failed final read reports 0 removed.
                int after = before;
                try
                {
                    after = (int)doc.ComputeStatistics(2);
                }
                catch
                {
                }

                // For example, before 5 and after 3 give 2; if the page count grew, the result is
                // 0.
                removedCount = Math.Max(0, before - after);
            });

            return removedCount;
        }
    }
}
