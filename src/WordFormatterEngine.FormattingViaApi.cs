/*
 * Cleans up spacing in a Word document reached through late-bound COM. It walks the paragraphs
 * from last to first, collapses runs of empty paragraphs outside tables, and removes extra spaces
 * inside paragraphs that hold text. Where a paragraph's document offsets match its text one to
 * one, single space characters are deleted by position. Otherwise a wildcard Find/Replace squeezes
 * runs of spaces. Any exception on a paragraph is swallowed, and the method returns a count of the
 * changes made.
 */
using System;
using System.Collections.Generic;

namespace WordPRIRENIA0AddIn
{
    /// <summary>
    /// Text formatter that cleans up spacing and empty paragraphs left behind
    /// by copy-paste, working on a Word document through COM.
    /// </summary>
    public static partial class WordFormatterEngine
    {
        /// <summary>
        /// Removes stray spaces and repeated empty paragraphs from the document.
        /// </summary>
        /// <param name="doc">The active Word document.</param>
        /// <param name="tableIndex">The 1-based index of the table to format.</param>
        /// <returns>The number of formatting changes successfully applied.</returns>
        public static int applyWordFormattingViaAPI(dynamic doc, int tableIndex)
        {
            int changes = 0;

            try
            {
                // The count is read once. Walking backward means deleting a paragraph never shifts
                // the indexes still to be visited.
                int paraCount = (int)doc.Paragraphs.Count;
                // Because the walk runs backward, this flag means the paragraph after the current
                // one was empty and outside a table. Empty paragraphs inside tables leave it
                // unchanged.
                bool prevWasEmpty = false;

                for (int paraIndex = paraCount; paraIndex >= 1; paraIndex--)
                {
                    // A failure on one paragraph skips only that paragraph.
                    try
                    {
                        var para = doc.Paragraphs[paraIndex];
                        var range = para.Range;

                        // Check if we are in a table (wdWithInTable)
                        bool isInTable = false;
                        // If Information throws, the paragraph is treated as being outside a
                        // table.
                        try { isInTable = (bool)range.Information[wdWithInTable]; } catch { }

                        string txt = (string)range.Text ?? "";
                        // Drops the paragraph mark and Word's end-of-cell character so only
                        // visible content is tested.
                        string cleanTxt = txt.TrimEnd('\r', '\n', '\a');

                        if (string.IsNullOrWhiteSpace(cleanTxt))
                        {
                            // Empty paragraph handling (tables are left alone)
                            if (!isInTable)
                            {
                                // Collapse runs of empty paragraphs
                                if (prevWasEmpty && paraIndex < (int)doc.Paragraphs.Count)
                                {
                                    // Deletes this empty paragraph when the one after it was also
                                    // empty. The flag stays set, so in a run of three empty
                                    // paragraphs the last one is kept and the two before it are
                                    // removed.
                                    range.Delete();
                                    changes++;
                                    continue;
                                }

                                // Strip whitespace left inside the empty paragraph
                                int start = (int)range.Start;
                                int end = (int)range.End;
                                // The whitespace is deleted from the paragraph's start only when
                                // offsets match the text one to one and the paragraph actually
                                // holds whitespace.
                                if (end - start == txt.Length && cleanTxt.Length > 0)
                                {
                                    doc.Range(start, start + cleanTxt.Length).Delete();
                                    changes++;
                                }
                                prevWasEmpty = true;
                            }
                            continue;
                        }

                        prevWasEmpty = false;

                        int textStart = (int)range.Start;
                        int textEnd = (int)range.End;

                        // When the range length equals the text length, document offset textStart
                        // + i addresses cleanTxt[i]. Fields or other hidden content would break
                        // that mapping.
                        if (textEnd - textStart == txt.Length)
                        {
                            // Offsets map 1:1 to characters, so delete single spaces directly.
                            List<int> positions = new List<int>();
                            int len = cleanTxt.Length;
                            int first = 0;

                            if (!isInTable)
                            {
                                // Leading spaces, tabs and no-break spaces are removed only
                                // outside tables. Inside a table, first stays 0.
                                for (; first < len && (cleanTxt[first] == ' ' || cleanTxt[first] == '\t' || cleanTxt[first] == '\u00A0'); first++)
                                {
                                    positions.Add(first);
                                }
                            }

                            int last = len - 1;
                            // Trailing whitespace is collected everywhere. Stopping at first keeps
                            // this loop from reaching positions the leading loop already took.
                            for (; last >= first && (cleanTxt[last] == ' ' || cleanTxt[last] == '\t' || cleanTxt[last] == '\u00A0'); last--)
                            {
                                positions.Add(last);
                            }

                            for (int i = first; i <= last; i++)
                            {
                                char ch = cleanTxt[i];
                                // Tabs between the first and last text characters are never
                                // removed; only a space or a no-break space is tested.
                                if (ch != ' ' && ch != '\u00A0')
                                    continue;

                                char next = i + 1 <= last ? cleanTxt[i + 1] : '\0';
                                char prev = i - 1 >= first ? cleanTxt[i - 1] : '\0';

                                // In a run of spaces, every space but the last is removed, leaving
                                // a single space.
                                if (next == ' ' || next == '\u00A0')
                                {
                                    positions.Add(i);
                                }
                                else if (next == ',' || next == ';' || next == ':' || next == '?' ||
                                         next == '!' || next == ')' || next == ']')
                                {
                                    positions.Add(i);
                                }
                                else if (next == '.' && (i + 2 > last || (!char.IsDigit(cleanTxt[i + 2]) && cleanTxt[i + 2] != '.')))
                                {
                                    // A space before a period is removed unless the period is
                                    // followed by a digit or another period. So "x ." loses its
                                    // space, while "x .5" and "x ..." keep theirs.
                                    positions.Add(i);
                                }
                                else if (prev == '(' || prev == '[')
                                {
                                    // A space directly after an opening bracket is removed.
                                    positions.Add(i);
                                }
                            }

                            if (positions.Count > 0)
                            {
                                // For example, "a  b ," gives positions 1 and 4, and deleting 4
                                // then 1 yields "a b,". Deleting from the highest position down
                                // keeps the lower offsets valid.
                                positions.Sort();
                                for (int k = positions.Count - 1; k >= 0; k--)
                                {
                                    // Skips a repeated position so the same character is not
                                    // deleted twice.
                                    if (k >= positions.Count - 1 || positions[k] != positions[k + 1])
                                    {
                                        int pos = textStart + positions[k];
                                        doc.Range(pos, pos + 1).Delete();
                                    }
                                }
                                // Each collected position counts as one change, one per removed
                                // character.
                                changes += positions.Count;
                            }
                        }
                        else
                        {
                            // Offsets don't match the text (fields etc.): fall back to a wildcard replace.
                            var findRange = doc.Range(textStart, Math.Max(textStart, textEnd - 1));
                            // The search range stops before the paragraph mark. Math.Max keeps it
                            // from ending before it starts.
                            var find = findRange.Find;
                            find.ClearFormatting();
                            find.Replacement.ClearFormatting();
                            find.MatchWildcards = true;
                            // Matches runs of two or more plain spaces and replaces each run with
                            // one space. Tabs, no-break spaces and the punctuation rules are not
                            // handled on this path.
                            find.Text = "[ ]{2,}";
                            find.Replacement.Text = " ";
                            find.Forward = true;
                            find.Wrap = 0; // wdFindStop
                            if ((bool)find.Execute(Replace: 2)) // wdReplaceAll
                            {
                                // A successful replace-all counts as one change, however many runs
                                // it collapsed.
                                changes++;
                            }
                        }
                    }
                    catch { }
                }
            }
            catch { }

            // Returns 0 if reading the paragraph count failed.
            return changes;
        }
    }
}
