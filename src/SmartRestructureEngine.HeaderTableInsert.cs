/*
 * Builds a two-by-two Word table at the start of the document as a header: upper-cased agencies
 * top left, top-right lines beside them, then the number and date lines below. Null info fields
 * fall back to the spec or placeholders, and StyleExistingHeaderTable formats the finished table.
 */
using System;

namespace WordPRIRENIA0AddIn
{
    public static partial class SmartRestructureEngine
    {
        private static object InsertFormattedHeaderTable(dynamic doc, StandardSpec spec, ExtractedHeaderInfo info)
        {
            // 1. Chèn 1 Bảng 2x2 ngay tại Range(0,0)
            dynamic mainRange = doc.Range(0, 0);
            // Collapsing to the start keeps an empty insertion point at position 0, so the table
            // goes before any existing text.
            mainRange.Collapse(1);
            dynamic headerTable = doc.Tables.Add(mainRange, 2, 2);
            System.Globalization.CultureInfo ci = System.Globalization.CultureInfo.GetCultureInfo("vi-VN");
            
            // 2. Cấu trúc Khớp Y nguyên UI Spec (UPPER)
            headerTable.Cell(1, 1).Range.Text = (info.ParentAgency ?? "").ToUpper(ci) + "\r" + (info.IssuingAgency ?? "").ToUpper(ci);
            // The "\r" above splits parent and issuing agency into two paragraphs, and both get
            // this spacing.
            headerTable.Cell(1, 1).Range.ParagraphFormat.SpaceBefore = 0;
            headerTable.Cell(1, 1).Range.ParagraphFormat.SpaceAfter = 2;

            // The second line is appended only when non-empty, so no blank paragraph is left.
            headerTable.Cell(1, 2).Range.Text = (info.TopRightLine1 ?? spec.TopRightLine1) + (!string.IsNullOrEmpty(info.TopRightLine2) ? "\r" + info.TopRightLine2 : "");
            headerTable.Cell(1, 2).Range.ParagraphFormat.SpaceBefore = 0;
            headerTable.Cell(1, 2).Range.ParagraphFormat.SpaceAfter = 2;

            // 3. Số: 
            dynamic numParent = headerTable.Cell(2, 1).Range;
            numParent.Text = info.NumberLine ?? "Số: .../...";
            numParent.ParagraphFormat.SpaceBefore = 6; // Cách Parent Agency đoạn 6pt
            numParent.ParagraphFormat.SpaceAfter = 6;

            // 4. Date
            dynamic dateParent = headerTable.Cell(2, 2).Range;
            dateParent.Text = info.DateLine ?? "";
            dateParent.ParagraphFormat.SpaceBefore = 6;
            dateParent.ParagraphFormat.SpaceAfter = 6;

            // Áp dụng style cho bảng (StyleExistingHeaderTable)
            StyleExistingHeaderTable(headerTable, spec);
            
            // Callers receive the Word table itself, already styled.
            return headerTable;
        }
    }
}
