using System;

namespace WordPRIRENIA0AddIn
{
    public static partial class FormatCloneService
    {
        /// <summary>
        /// Reads where the sample puts its PAGE field (primary header first, then footer) and how
        /// it is styled. A sample whose first section has no PAGE field records no page numbers.
        /// </summary>
        private static void ExtractPageNumberSpec(dynamic doc, DocumentFormatProfile profile)
        {
            try
            {
                dynamic sec = doc.Sections[1];
                // Only the first section's primary header and footer are inspected. The header is
                // tried first, so a PAGE field in both places is recorded as being in the header.
                dynamic[] places = { sec.Headers[wdHeaderFooterPrimary], sec.Footers[wdHeaderFooterPrimary] };
                for (int k = 0; k < places.Length; k++)
                {
                    dynamic rng = places[k].Range;
                    bool hasPage = false;
                    int fieldCount = 0;
                    // If the field count cannot be read it stays 0, and that place counts as
                    // having no PAGE field.
                    try { fieldCount = (int)rng.Fields.Count; } catch { }
                    for (int f = 1; f <= fieldCount && !hasPage; f++)
                    {
                        try { hasPage = SafeInt(rng.Fields[f].Type, 0) == wdFieldPage; } catch { }
                    }
                    if (!hasPage) continue;

                    profile.HasPageNumbers = true;
                    profile.PageNumberInHeader = k == 0;
                    // Alignment, font and size come from the whole header or footer range, not
                    // just from the PAGE field.
                    profile.PageNumberAlignment = SafeInt(rng.ParagraphFormat.Alignment, profile.PageNumberAlignment);
                    string font = null;
                    try { font = (string)rng.Font.Name; } catch { }
                    if (!string.IsNullOrWhiteSpace(font)) profile.PageNumberFontName = font;
                    profile.PageNumberFontSizePt = SafeFloat(rng.Font.Size, profile.PageNumberFontSizePt, 6f, 72f);
                    // Word COM reports true as -1. Any other value, including mixed formatting,
                    // reads as not bold.
                    profile.PageNumberBold = SafeInt(rng.Font.Bold, 0) == -1;
                    return;
                }
                // Reached only when neither the header nor the footer holds a PAGE field.
                profile.HasPageNumbers = false;
            }
            catch
            {
                // An unreadable header/footer keeps the default numbering spec.
            }
        }

        /// <summary>
        /// Header (Quốc hiệu) and signature blocks are small borderless layout tables; they are
        /// neither sampled nor restyled.
        /// </summary>
        private static bool IsLayoutTable(dynamic table)
        {
            // Both conditions must hold: a borderless table with three or more rows is treated as
            // content. If Enable cannot be read it defaults to 1, so such a table counts as
            // content.
            return SafeInt(table.Borders.Enable, 1) == 0 && SafeInt(table.Rows.Count, 0) <= 2;
        }

        /// <summary>
        /// Takes the first content table of the sample as the table spec; with none, HasTableSample
        /// stays false and the built-in table rule is kept.
        /// </summary>
        private static void ExtractTableSpec(dynamic doc, DocumentFormatProfile profile)
        {
            int count = 0;
            try { count = (int)doc.Tables.Count; } catch { }
            for (int i = 1; i <= count; i++)
            {
                try
                {
                    dynamic t = doc.Tables[i];
                    if (IsLayoutTable(t)) continue;

                    profile.TableBordersEnabled = SafeInt(t.Borders.Enable, 1) != 0;
                    if (profile.TableBordersEnabled)
                    {
                        // Only the outside borders are sampled. When applied, they are also
                        // written to the inside borders.
                        profile.TableBorderLineStyle = SafeInt(t.Borders.OutsideLineStyle, profile.TableBorderLineStyle);
                        profile.TableBorderLineWidth = SafeInt(t.Borders.OutsideLineWidth, profile.TableBorderLineWidth);
                        profile.TableBorderColor = SafeInt(t.Borders.OutsideColor, profile.TableBorderColor);
                    }
                    string font = null;
                    try { font = (string)t.Range.Font.Name; } catch { }
                    if (!string.IsNullOrWhiteSpace(font)) profile.TableFontName = font;
                    profile.TableFontSizePt = SafeFloat(t.Range.Font.Size, profile.TableFontSizePt, 6f, 72f);
                    profile.TableTopPaddingPt = SafeFloat(t.TopPadding, profile.TableTopPaddingPt, 0f, 100f);
                    profile.TableBottomPaddingPt = SafeFloat(t.BottomPadding, profile.TableBottomPaddingPt, 0f, 100f);
                    profile.TableLeftPaddingPt = SafeFloat(t.LeftPadding, profile.TableLeftPaddingPt, 0f, 100f);
                    profile.TableRightPaddingPt = SafeFloat(t.RightPadding, profile.TableRightPaddingPt, 0f, 100f);
                    // Only the first row decides whether a header row repeats.
                    profile.TableRepeatHeaderRow = SafeInt(t.Rows[1].HeadingFormat, 0) != 0;
                    // Any nonzero value, including a mixed one, reads as breaking allowed.
                    profile.TableAllowBreakAcrossPages = SafeInt(t.Rows.AllowBreakAcrossPages, 0) != 0;
                    profile.HasTableSample = true;
                    return;
                }
                catch { }
            }
        }

        /// <summary>
        /// Gives every content table of doc the profile's borders, font, paddings and row rules;
        /// returns how many tables went through without an exception.
        /// </summary>
        private static int ApplyTableStyleFromProfile(dynamic doc, DocumentFormatProfile profile)
        {
            int updated = 0;
            int count = 0;
            try { count = (int)doc.Tables.Count; } catch { }
            for (int i = 1; i <= count; i++)
            {
                try
                {
                    dynamic t = doc.Tables[i];
                    if (IsLayoutTable(t)) continue;

                    // With borders turned off, the line style, width and colour are left
                    // untouched.
                    t.Borders.Enable = profile.TableBordersEnabled ? 1 : 0;
                    if (profile.TableBordersEnabled)
                    {
                        t.Borders.OutsideLineStyle = profile.TableBorderLineStyle;
                        t.Borders.OutsideLineWidth = profile.TableBorderLineWidth;
                        t.Borders.OutsideColor = profile.TableBorderColor;
                        t.Borders.InsideLineStyle = profile.TableBorderLineStyle;
                        t.Borders.InsideLineWidth = profile.TableBorderLineWidth;
                        t.Borders.InsideColor = profile.TableBorderColor;
                    }
                    if (!string.IsNullOrWhiteSpace(profile.TableFontName))
                        t.Range.Font.Name = profile.TableFontName;
                    // A size outside 6–72 pt leaves the table's own font size in place.
                    if (profile.TableFontSizePt >= 6f && profile.TableFontSizePt <= 72f)
                        t.Range.Font.Size = profile.TableFontSizePt;
                    t.TopPadding = profile.TableTopPaddingPt;
                    t.BottomPadding = profile.TableBottomPaddingPt;
                    t.LeftPadding = profile.TableLeftPaddingPt;
                    t.RightPadding = profile.TableRightPaddingPt;
                    // Word COM uses -1 for true.
                    t.Rows[1].HeadingFormat = profile.TableRepeatHeaderRow ? -1 : 0;
                    t.Rows.AllowBreakAcrossPages = profile.TableAllowBreakAcrossPages ? -1 : 0;
                    // A table counts only when every setting succeeded. A failure partway leaves
                    // the earlier settings applied but not counted.
                    updated++;
                }
                catch { }
            }
            return updated;
        }
    }
}
