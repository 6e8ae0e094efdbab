// Stands in for Microsoft Word's object model: reading and writing .docx files (as Word's
// Documents.Open/Add and SaveAs2 do) through DocumentFormat.OpenXml: paragraphs with their text and
// the formatting the model holds, tables as tables, sections with page setup, headers and footers,
// page fields, comments and document properties.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace WordStub
{
    internal static class Docx
    {
        static readonly string[] Highlights = { "none", "black", "blue", "cyan", "green", "magenta", "red", "yellow", "white", "darkBlue", "darkCyan", "darkGreen", "darkMagenta", "darkRed", "darkYellow", "darkGray", "lightGray" };
        static readonly Dictionary<string, int> Underlines = new Dictionary<string, int> { { "none", 0 }, { "single", 1 }, { "words", 2 }, { "double", 3 }, { "dotted", 4 }, { "thick", 6 }, { "dash", 7 }, { "wave", 11 } };
        static readonly string[] Aligns = { "left", "center", "right", "both", "distribute" };
        static readonly string[] PageCodes = { "PAGE", "NUMPAGES", "SECTIONPAGES" };

        static int ToColor(string hex)
        {
            if (string.IsNullOrEmpty(hex) || hex == "auto") return -16777216;
            int rgb = int.Parse(hex, NumberStyles.HexNumber);
            return ((rgb >> 16) & 255) | (rgb & 0xff00) | ((rgb & 255) << 16);
        }
        static string FromColor(int c)
        {
            if (c < 0) return "auto";
            return ((c & 255) << 16 | (c & 0xff00) | ((c >> 16) & 255)).ToString("X6");
        }
        static float Tw(string v) { return v == null ? 0 : float.Parse(v, CultureInfo.InvariantCulture) / 20f; }
        static string ToTw(float pt) { return ((int)Math.Round(pt * 20)).ToString(CultureInfo.InvariantCulture); }
        static bool OnOff(W.OnOffType o) { return o.Val == null || o.Val.Value; }

        // ───────────────────────────── reading ─────────────────────────────

        internal static void Load(Document d, string path)
        {
            using (var pkg = WordprocessingDocument.Open(path, false))
            {
                var main = pkg.MainDocumentPart;
                var ids = ReadStyles(d, main.StyleDefinitionsPart);
                var comments = new Dictionary<string, string>();
                // Only each comment's text is kept here, with its paragraphs joined by "\r". The
                // author, initials and date stored with each comment in the file are not read,
                // although Word reads them back.
                if (main.WordprocessingCommentsPart != null && main.WordprocessingCommentsPart.Comments != null)
                    foreach (var c in main.WordprocessingCommentsPart.Comments.Elements<W.Comment>())
                        comments[c.Id.Value] = string.Join("\r", c.Elements<W.Paragraph>().Select(p => p.InnerText));
                var S = d.Main;
                S.T.Clear(); S.CF.Clear(); S.PF.Clear(); S.Tables.Clear(); S.Fields.Clear();
                d.SectionList.Clear();
                var rd = new Reader { D = d, Ids = ids, Main = main, Comments = comments };
                rd.Blocks(S, main.Document.Body.ChildElements);
                if (S.Length == 0 || !S.IsMark(S.Length - 1)) S.Append("\r", new CharFmt(), new ParaFmt());
                var last = new Section(d, null);
                d.SectionList.Add(last);
                rd.ReadSect(last, main.Document.Body.GetFirstChild<W.SectionProperties>());
                var pp = pkg.PackageProperties;
                d.Props["Title"] = pp.Title ?? ""; d.Props["Subject"] = pp.Subject ?? ""; d.Props["Author"] = pp.Creator ?? "";
                d.Props["Keywords"] = pp.Keywords ?? ""; d.Props["Comments"] = pp.Description ?? ""; d.Props["Last Author"] = pp.LastModifiedBy ?? "";
                d.Props["Category"] = pp.Category ?? "";
                var ext = pkg.ExtendedFilePropertiesPart?.Properties;
                if (ext != null)
                {
                    d.Props["Company"] = ext.Company?.Text ?? ""; d.Props["Manager"] = ext.Manager?.Text ?? "";
                    d.Props["Hyperlink base"] = ext.HyperlinkBase?.Text ?? "";
                }
            }
        }

        static Dictionary<string, string> ReadStyles(Document d, StyleDefinitionsPart part)
        {
            var ids = new Dictionary<string, string>();
            var styles = part?.Styles;
            var n = d.StyleList.Normal;
            // Without styles or defaults in the file, Word shows Times New Roman 10 pt, single spaced.
            n.CF = new CharFmt(); n.PF = new ParaFmt();
            if (styles == null) { n.CF.Name = "Times New Roman"; n.CF.Size = 10; return ids; }
            var defaults = styles.DocDefaults;
            foreach (var st in styles.Elements<W.Style>())
            {
                string id = st.StyleId?.Value, name = st.StyleName?.Val?.Value ?? id;
                if (id == null) continue;
                int type = st.Type?.InnerText == "character" ? 2 : st.Type?.InnerText == "table" ? 3 : 1;
                var s = d.StyleList.FindName(name);
                if (s == null) { s = new Style(d, name, type); d.StyleList.List.Add(s); }
                s.Id = id; ids[id] = s.NameLocal;
                s.CF = CharFrom(st.StyleRunProperties);
                s.PF = ParaFrom(st.StyleParagraphProperties, ids);
            }
            // Document defaults fill what Normal leaves open.
            var dr = CharFrom(defaults?.RunPropertiesDefault?.RunPropertiesBaseStyle);
            var dp = ParaFrom(defaults?.ParagraphPropertiesDefault?.ParagraphPropertiesBaseStyle, ids);
            n.CF.Name = n.CF.Name ?? dr.Name ?? "Times New Roman"; n.CF.Size = n.CF.Size ?? dr.Size ?? 10;
            n.CF.Lang = n.CF.Lang ?? dr.Lang;
            n.PF.SpaceAfter = n.PF.SpaceAfter ?? dp.SpaceAfter; n.PF.LineSpacing = n.PF.LineSpacing ?? dp.LineSpacing;
            n.PF.LineSpacingRule = n.PF.LineSpacingRule ?? dp.LineSpacingRule;
            return ids;
        }

        internal static CharFmt CharFrom(OpenXmlElement rp)
        {
            var f = new CharFmt();
            if (rp == null) return f;
            var fonts = rp.GetFirstChild<W.RunFonts>();
            if (fonts != null) f.Name = fonts.Ascii?.Value ?? fonts.HighAnsi?.Value ?? fonts.ComplexScript?.Value;
            var sz = rp.GetFirstChild<W.FontSize>();
            if (sz?.Val != null) f.Size = float.Parse(sz.Val.Value, CultureInfo.InvariantCulture) / 2f;
            var b = rp.GetFirstChild<W.Bold>(); if (b != null) f.Bold = OnOff(b);
            var i = rp.GetFirstChild<W.Italic>(); if (i != null) f.Italic = OnOff(i);
            var u = rp.GetFirstChild<W.Underline>();
            if (u?.Val != null) { int uv; f.Underline = Underlines.TryGetValue(u.Val.InnerText, out uv) ? uv : 1; }
            var c = rp.GetFirstChild<W.Color>(); if (c?.Val != null) f.Color = ToColor(c.Val.Value);
            var h = rp.GetFirstChild<W.Highlight>(); if (h?.Val != null) f.Highlight = Math.Max(0, Array.IndexOf(Highlights, h.Val.InnerText));
            var shd = rp.GetFirstChild<W.Shading>(); if (shd?.Fill != null) f.Shade = ToColor(shd.Fill.Value);
            var lang = rp.GetFirstChild<W.Languages>();
            if (lang?.Val != null) { try { f.Lang = new CultureInfo(lang.Val.Value).LCID; } catch { } }
            return f;
        }

        internal static ParaFmt ParaFrom(OpenXmlElement pp, Dictionary<string, string> ids)
        {
            var f = new ParaFmt();
            if (pp == null) return f;
            var ps = pp.GetFirstChild<W.ParagraphStyleId>();
            if (ps?.Val != null) { string name; f.Style = ids.TryGetValue(ps.Val.Value, out name) ? name : ps.Val.Value; }
            var jc = pp.GetFirstChild<W.Justification>();
            if (jc?.Val != null) { string j = jc.Val.InnerText; f.Alignment = j == "start" ? 0 : j == "end" ? 2 : Math.Max(0, Array.IndexOf(Aligns, j)); }
            var ind = pp.GetFirstChild<W.Indentation>();
            if (ind != null)
            {
                if ((ind.Left ?? ind.Start) != null) f.LeftIndent = Tw((ind.Left ?? ind.Start).Value);
                if ((ind.Right ?? ind.End) != null) f.RightIndent = Tw((ind.Right ?? ind.End).Value);
                if (ind.FirstLine != null) f.FirstLineIndent = Tw(ind.FirstLine.Value);
                if (ind.Hanging != null) f.FirstLineIndent = -Tw(ind.Hanging.Value);
            }
            var sp = pp.GetFirstChild<W.SpacingBetweenLines>();
            if (sp != null)
            {
                if (sp.Before != null) f.SpaceBefore = Tw(sp.Before.Value);
                if (sp.After != null) f.SpaceAfter = Tw(sp.After.Value);
                if (sp.Line != null)
                {
                    f.LineSpacing = Tw(sp.Line.Value);
                    string rule = sp.LineRule?.InnerText ?? "auto";
                    f.LineSpacingRule = rule == "exact" ? 4 : rule == "atLeast" ? 3 : f.LineSpacing == 12 ? 0 : f.LineSpacing == 18 ? 1 : f.LineSpacing == 24 ? 2 : 5;
                }
            }
            var kn = pp.GetFirstChild<W.KeepNext>(); if (kn != null) f.KeepWithNext = OnOff(kn);
            var kl = pp.GetFirstChild<W.KeepLines>(); if (kl != null) f.KeepTogether = OnOff(kl);
            var wc = pp.GetFirstChild<W.WidowControl>(); if (wc != null) f.WidowControl = OnOff(wc);
            var ol = pp.GetFirstChild<W.OutlineLevel>(); if (ol?.Val != null) f.OutlineLevel = ol.Val.Value + 1;
            var bdr = pp.GetFirstChild<W.ParagraphBorders>();
            if (bdr != null)
            {
                f.Borders = new Dictionary<int, int[]>();
                foreach (var x in new[] { Tuple.Create(-1, (W.BorderType)bdr.TopBorder), Tuple.Create(-2, (W.BorderType)bdr.LeftBorder), Tuple.Create(-3, (W.BorderType)bdr.BottomBorder), Tuple.Create(-4, (W.BorderType)bdr.RightBorder) })
                    if (x.Item2 != null) f.Borders[x.Item1] = BorderFrom(x.Item2);
            }
            return f;
        }

        static int[] BorderFrom(W.BorderType b)
        {
            string v = b.Val?.InnerText ?? "single";
            int style = v == "nil" || v == "none" ? 0 : v == "double" ? 7 : v == "dotted" ? 2 : v == "dashed" ? 3 : 1;
            return new[] { style, (int)(b.Size?.Value ?? 4), ToColor(b.Color?.Value) };
        }

        class Reader
        {
            internal Document D; internal Dictionary<string, string> Ids; internal MainDocumentPart Main;
            internal Dictionary<string, string> Comments;
            readonly Dictionary<string, int> commentStart = new Dictionary<string, int>();
            readonly Stack<Tuple<string, bool>> fields = new Stack<Tuple<string, bool>>();
            string instr; bool skipping;

            internal void Blocks(Story S, IEnumerable<OpenXmlElement> els)
            {
                foreach (var el in els)
                {
                    if (el is W.Paragraph) Para(S, (W.Paragraph)el, '\0');
                    else if (el is W.Table) Table(S, (W.Table)el);
                    else if (el is W.SdtBlock) Blocks(S, ((W.SdtBlock)el).SdtContentBlock?.ChildElements ?? Enumerable.Empty<OpenXmlElement>());
                }
            }

            void Para(Story S, W.Paragraph p, char mark)
            {
                var ppr = p.ParagraphProperties;
                var pf = ParaFrom(ppr, Ids);
                Inline(S, p);
                var markCf = CharFrom(ppr?.ParagraphMarkRunProperties);
                var sect = ppr?.SectionProperties;
                if (mark == '\0' && sect != null && S.IsMain)
                {
                    var sec = new Section(D, null);
                    D.SectionList.Add(sec);
                    ReadSect(sec, sect);
                    sec.Break = new Range(S, S.Length, S.Length + 1);
                    S.Append("\f", markCf, pf);
                    sec.Break.e = S.Length;
                    return;
                }
                S.Append(mark == '\0' ? "\r" : mark.ToString(), markCf, pf);
            }

            void Table(Story S, W.Table t)
            {
                int start = S.Length;
                var table = new Table(null);
                foreach (var row in t.Elements<W.TableRow>())
                {
                    foreach (var cell in row.Elements<W.TableCell>())
                    {
                        // Descendants also reaches the paragraphs of a nested table. A table
                        // inside a cell is therefore flattened into that cell's paragraphs,
                        // whereas Word keeps it as a table.
                        var paras = cell.Descendants<W.Paragraph>().ToList();
                        if (paras.Count == 0) S.Append(Story.Cell.ToString(), new CharFmt(), new ParaFmt());
                        for (int i = 0; i < paras.Count; i++) Para(S, paras[i], i == paras.Count - 1 ? Story.Cell : '\r');
                    }
                    S.Append(Story.RowEnd.ToString(), new CharFmt(), new ParaFmt());
                }
                var tr = new Table(new Range(S, start, S.Length));
                var tp = t.GetFirstChild<W.TableProperties>();
                var tb = tp?.TableBorders;
                if (tb != null)
                {
                    var m = new[] { Tuple.Create(-1, (W.BorderType)tb.TopBorder), Tuple.Create(-2, (W.BorderType)tb.LeftBorder), Tuple.Create(-3, (W.BorderType)tb.BottomBorder),
                        Tuple.Create(-4, (W.BorderType)tb.RightBorder), Tuple.Create(-5, (W.BorderType)tb.InsideHorizontalBorder), Tuple.Create(-6, (W.BorderType)tb.InsideVerticalBorder) };
                    foreach (var x in m) if (x.Item2 != null) tr.BorderSet[x.Item1] = BorderFrom(x.Item2);
                }
                var tw = tp?.TableWidth;
                if (tw?.Type != null)
                {
                    string ty = tw.Type.InnerText;
                    tr.PreferredWidthType = ty == "pct" ? 2 : ty == "dxa" ? 3 : 1;
                    tr.PreferredWidth = WidthFrom(ty, tw.Width?.Value);
                }
                if (tp?.TableLayout?.Type?.InnerText == "fixed") tr.AllowAutoFit = false;
                string jc = tp?.TableJustification?.Val?.InnerText;
                if (jc != null) tr.RowAlign = jc == "center" ? 1 : jc == "right" || jc == "end" ? 2 : 0;
                var firstRow = t.Elements<W.TableRow>().FirstOrDefault();
                if (firstRow != null)
                {
                    int c = 1;
                    foreach (var cell in firstRow.Elements<W.TableCell>())
                    {
                        var w = cell.TableCellProperties?.TableCellWidth;
                        if (w?.Type != null) { string ty = w.Type.InnerText; var col = tr.Col(c); col[0] = ty == "pct" ? 2 : ty == "dxa" ? 3 : 1; col[1] = WidthFrom(ty, w.Width?.Value); }
                        c++;
                    }
                }
                var grid = tr.Grid(); int r = 0;
                foreach (var row in t.Elements<W.TableRow>())
                {
                    if (r >= grid.Count) break;
                    var trp = row.TableRowProperties;
                    if (trp?.GetFirstChild<W.TableHeader>() != null) tr.SetMark(grid[r].Item3, "HeadingFormat", true);
                    if (trp?.GetFirstChild<W.CantSplit>() != null) tr.SetMark(grid[r].Item3, "AllowBreak", false);
                    int c = 0;
                    foreach (var cell in row.Elements<W.TableCell>())
                    {
                        var va = cell.TableCellProperties?.TableCellVerticalAlignment?.Val?.InnerText;
                        if (va != null && c < grid[r].Item2.Count) tr.SetMark(grid[r].Item2[c], "VAlign", va == "center" ? 1 : va == "bottom" ? 3 : 0);
                        c++;
                    }
                    r++;
                }
                S.Tables.Add(tr);
            }

            static float WidthFrom(string type, string w)
            {
                if (string.IsNullOrEmpty(w)) return 0;
                if (type == "pct") return w.EndsWith("%") ? float.Parse(w.TrimEnd('%'), CultureInfo.InvariantCulture) : float.Parse(w, CultureInfo.InvariantCulture) / 50f;
                return type == "dxa" ? Tw(w) : 0;
            }

            void Inline(Story S, OpenXmlElement parent)
            {
                foreach (var el in parent.ChildElements)
                {
                    // A deleted run only adds an empty revision at the current position, and its
                    // text is not kept. Word keeps deleted text in the document, inside the
                    // revision's range.
                    if (el is W.ParagraphProperties || el is W.DeletedRun) { if (el is W.DeletedRun) D.RevisionList.Add(new Revision(new Range(S, S.Length, S.Length), 2)); continue; }
                    if (el is W.Run) { Run(S, (W.Run)el); continue; }
                    if (el is W.SimpleField)
                    {
                        var sf = (W.SimpleField)el;
                        string code = (sf.Instruction?.Value ?? "").Trim();
                        string first = code.Split(' ')[0].ToUpperInvariant();
                        // Only PAGE, NUMPAGES and SECTIONPAGES become Field entries. Any other
                        // simple field contributes just its result text, whereas Word lists every
                        // field in the document's Fields collection.
                        if (PageCodes.Contains(first))
                        {
                            var cf = CharFrom(sf.Descendants<W.RunProperties>().FirstOrDefault());
                            AddField(S, first, cf);
                        }
                        else Inline(S, sf);
                        continue;
                    }
                    if (el is W.InsertedRun) { int at = S.Length; Inline(S, el); D.RevisionList.Add(new Revision(new Range(S, at, S.Length), 1)); continue; }
                    if (el is W.CommentRangeStart) { commentStart[((W.CommentRangeStart)el).Id.Value] = S.Length; continue; }
                    if (el is W.CommentRangeEnd)
                    {
                        string id = ((W.CommentRangeEnd)el).Id.Value; int st; string text;
                        if (S.IsMain && commentStart.TryGetValue(id, out st) && Comments.TryGetValue(id, out text))
                            D.CommentList.Add(new Comment(D, new Range(S, st, S.Length), text));
                        continue;
                    }
                    if (el.HasChildren) Inline(S, el);
                }
            }

            void AddField(Story S, string code, CharFmt cf)
            {
                int at = S.Length;
                S.Append(code, cf, null);
                S.Fields.Add(new Field(new Range(S, at, S.Length), code == "PAGE" ? 33 : code == "NUMPAGES" ? 26 : 65));
            }

            void Run(Story S, W.Run run)
            {
                var cf = CharFrom(run.RunProperties);
                foreach (var el in run.ChildElements)
                {
                    if (el is W.FieldChar)
                    {
                        string t = ((W.FieldChar)el).FieldCharType?.InnerText;
                        if (t == "begin") { fields.Push(Tuple.Create(instr, skipping)); instr = ""; }
                        else if (t == "separate")
                        {
                            string first = (instr ?? "").Trim().Split(' ')[0].ToUpperInvariant();
                            // Complex fields follow the same rule as simple ones: any other code
                            // leaves only its result runs in the text and adds no Field.
                            if (PageCodes.Contains(first)) { AddField(S, first, cf); skipping = true; }
                        }
                        else if (t == "end" && fields.Count > 0) { var f = fields.Pop(); instr = f.Item1; skipping = f.Item2; }
                        continue;
                    }
                    if (el is W.FieldCode) { instr += ((W.FieldCode)el).Text; continue; }
                    if (skipping) continue;
                    string s = null;
                    if (el is W.Text) s = ((W.Text)el).Text;
                    else if (el is W.TabChar) s = "\t";
                    else if (el is W.Break) s = ((W.Break)el).Type?.InnerText == "page" ? "\f" : "\v";
                    else if (el is W.CarriageReturn) s = "\v";
                    else if (el is W.Drawing || el is W.Picture) s = "\u0001";
                    else if (el is W.NoBreakHyphen) s = "\u001e";
                    else if (el is W.SoftHyphen) s = "\u001f";
                    if (s != null) S.Append(s, cf, null);
                }
            }

            internal void ReadSect(Section sec, W.SectionProperties sp)
            {
                if (sp == null) return;
                var sz = sp.GetFirstChild<W.PageSize>();
                if (sz != null)
                {
                    if (sz.Width != null) sec.W = sz.Width.Value / 20f;
                    if (sz.Height != null) sec.H = sz.Height.Value / 20f;
                    sec.Orient = sz.Orient?.InnerText == "landscape" ? 1 : 0;
                }
                var m = sp.GetFirstChild<W.PageMargin>();
                if (m != null)
                {
                    if (m.Top != null) sec.Top = m.Top.Value / 20f;
                    if (m.Bottom != null) sec.Bottom = m.Bottom.Value / 20f;
                    if (m.Left != null) sec.Left = m.Left.Value / 20f;
                    if (m.Right != null) sec.Right = m.Right.Value / 20f;
                    if (m.Header != null) sec.HeaderDist = m.Header.Value / 20f;
                    if (m.Footer != null) sec.FooterDist = m.Footer.Value / 20f;
                }
                var tp = sp.GetFirstChild<W.TitlePage>(); sec.DiffFirst = tp != null && OnOff(tp);
                var pn = sp.GetFirstChild<W.PageNumberType>();
                if (pn?.Start != null) { sec.Restart = true; sec.StartNum = pn.Start.Value; }
                foreach (var hf in sp.Elements<W.HeaderFooterReferenceType>())
                {
                    string t = hf.Type?.InnerText ?? "default";
                    int idx = t == "first" ? 2 : t == "even" ? 3 : 1;
                    var target = (hf is W.HeaderReference ? sec.Hdr : sec.Ftr)[idx - 1];
                    var part = Main.GetPartById(hf.Id.Value);
                    var root = part is HeaderPart ? (OpenXmlElement)((HeaderPart)part).Header : ((FooterPart)part).Footer;
                    target.Linked = false;
                    target.Own = new Story(D, false);
                    target.Own.T.Clear(); target.Own.CF.Clear(); target.Own.PF.Clear();
                    Blocks(target.Own, root.ChildElements);
                    if (target.Own.Length == 0 || !target.Own.IsMark(target.Own.Length - 1)) target.Own.Append("\r", new CharFmt(), new ParaFmt());
                }
            }
        }

        // ───────────────────────────── writing ─────────────────────────────

        internal static void Save(Document d, string path)
        {
            using (var pkg = WordprocessingDocument.Create(path, WordprocessingDocumentType.Document))
            {
                var main = pkg.AddMainDocumentPart();
                var wr = new Writer { D = d, Main = main };
                WriteStyles(d, main.AddNewPart<StyleDefinitionsPart>());
                var body = new W.Body();
                foreach (var el in wr.Blocks(d.Main)) body.Append(el);
                body.Append(wr.Sect(d.SectionList.Last()));
                main.Document = new W.Document(body);
                if (d.CommentList.Count > 0)
                {
                    var cp = main.AddNewPart<WordprocessingCommentsPart>();
                    cp.Comments = new W.Comments(d.CommentList.Select((c, i) => new W.Comment(new W.Paragraph(new W.Run(new W.Text(c.Body.TextOf(0, c.Body.Length - 1)) { Space = SpaceProcessingModeValues.Preserve })))
                    { Id = i.ToString(), Author = c.Author, Initials = c.Initial, Date = c.Date }));
                }
                var pp = pkg.PackageProperties;
                Func<string, string> P = k => { var v = Convert.ToString(d.Props[k]); return string.IsNullOrEmpty(v) ? null : v; };
                pp.Title = P("Title"); pp.Subject = P("Subject"); pp.Creator = P("Author"); pp.Keywords = P("Keywords");
                pp.Description = P("Comments"); pp.LastModifiedBy = P("Last Author"); pp.Category = P("Category");
                var ext = pkg.AddExtendedFilePropertiesPart();
                ext.Properties = new DocumentFormat.OpenXml.ExtendedProperties.Properties(new DocumentFormat.OpenXml.ExtendedProperties.Application("Microsoft Office Word"));
                if (P("Company") != null) ext.Properties.Append(new DocumentFormat.OpenXml.ExtendedProperties.Company(P("Company")));
                if (P("Manager") != null) ext.Properties.Append(new DocumentFormat.OpenXml.ExtendedProperties.Manager(P("Manager")));
            }
        }

        static void WriteStyles(Document d, StyleDefinitionsPart part)
        {
            var styles = new W.Styles();
            foreach (var s in d.StyleList.List)
            {
                string id = s.Id ?? s.NameLocal.Replace(" ", "");
                s.Id = id;
                bool lower = s.BuiltIn && (s.NameLocal.StartsWith("Heading ") || s.NameLocal.StartsWith("TOC "));
                var st = new W.Style { StyleId = id, Type = s.Type == 2 ? W.StyleValues.Character : s.Type == 3 ? W.StyleValues.Table : W.StyleValues.Paragraph };
                if (s == d.StyleList.Normal) st.Default = true;
                st.Append(new W.StyleName { Val = lower ? s.NameLocal.ToLowerInvariant() : s.NameLocal });
                if (s != d.StyleList.Normal && s.Type == 1) st.Append(new W.BasedOn { Val = d.StyleList.Normal.Id ?? "Normal" });
                if (s.Type == 1) { var ppr = new W.StyleParagraphProperties(); FillPara(ppr, s.PF, null); if (ppr.HasChildren) st.Append(ppr); }
                var rpr = new W.StyleRunProperties(); FillRun(rpr, s.CF); if (rpr.HasChildren) st.Append(rpr);
                styles.Append(st);
            }
            part.Styles = styles;
        }

        static void FillRun(OpenXmlCompositeElement rp, CharFmt f)
        {
            // Children in schema order: rFonts, b, i, color, sz, highlight, u, shd, lang.
            if (f.Name != null) rp.Append(new W.RunFonts { Ascii = f.Name, HighAnsi = f.Name, ComplexScript = f.Name, EastAsia = f.Name });
            if (f.Bold != null) rp.Append(new W.Bold { Val = f.Bold.Value });
            if (f.Italic != null) rp.Append(new W.Italic { Val = f.Italic.Value });
            if (f.Color != null) rp.Append(new W.Color { Val = FromColor(f.Color.Value) });
            if (f.Size != null) { string hp = ((int)Math.Round(f.Size.Value * 2)).ToString(); rp.Append(new W.FontSize { Val = hp }); rp.Append(new W.FontSizeComplexScript { Val = hp }); }
            if (f.Highlight != null && f.Highlight > 0 && f.Highlight < Highlights.Length) rp.Append(new W.Highlight { Val = new W.HighlightColorValues(Highlights[f.Highlight.Value]) });
            if (f.Underline != null) rp.Append(new W.Underline { Val = new W.UnderlineValues(Underlines.FirstOrDefault(k => k.Value == f.Underline.Value).Key ?? "single") });
            if (f.Shade != null && f.Shade.Value >= 0) rp.Append(new W.Shading { Val = W.ShadingPatternValues.Clear, Color = "auto", Fill = FromColor(f.Shade.Value) });
            if (f.Lang != null) { try { rp.Append(new W.Languages { Val = new CultureInfo(f.Lang.Value).Name }); } catch { } }
        }

        static W.BorderType Bd(W.BorderType b, int[] v)
        {
            b.Val = v[0] == 0 ? W.BorderValues.Nil : v[0] == 7 ? W.BorderValues.Double : v[0] == 2 ? W.BorderValues.Dotted : v[0] == 3 ? W.BorderValues.Dashed : W.BorderValues.Single;
            b.Size = (uint)Math.Max(2, v[1]); b.Color = FromColor(v[2]); b.Space = 0;
            return b;
        }

        static void FillPara(OpenXmlCompositeElement pp, ParaFmt f, string styleId)
        {
            // Children in schema order: pStyle, keepNext, keepLines, widowControl, pBdr, spacing, ind, jc, outlineLvl.
            if (styleId != null) pp.Append(new W.ParagraphStyleId { Val = styleId });
            if (f.KeepWithNext != null) pp.Append(new W.KeepNext { Val = f.KeepWithNext.Value });
            if (f.KeepTogether != null) pp.Append(new W.KeepLines { Val = f.KeepTogether.Value });
            if (f.WidowControl != null) pp.Append(new W.WidowControl { Val = f.WidowControl.Value });
            if (f.Borders != null && f.Borders.Count > 0)
            {
                var pb = new W.ParagraphBorders(); int[] v;
                if (f.Borders.TryGetValue(-1, out v)) pb.TopBorder = (W.TopBorder)Bd(new W.TopBorder(), v);
                if (f.Borders.TryGetValue(-2, out v)) pb.LeftBorder = (W.LeftBorder)Bd(new W.LeftBorder(), v);
                if (f.Borders.TryGetValue(-3, out v)) pb.BottomBorder = (W.BottomBorder)Bd(new W.BottomBorder(), v);
                if (f.Borders.TryGetValue(-4, out v)) pb.RightBorder = (W.RightBorder)Bd(new W.RightBorder(), v);
                pp.Append(pb);
            }
            if (f.SpaceBefore != null || f.SpaceAfter != null || f.LineSpacing != null)
            {
                var sp = new W.SpacingBetweenLines();
                if (f.SpaceBefore != null) sp.Before = ToTw(f.SpaceBefore.Value);
                if (f.SpaceAfter != null) sp.After = ToTw(f.SpaceAfter.Value);
                if (f.LineSpacing != null)
                {
                    int rule = f.LineSpacingRule ?? 5;
                    sp.Line = ToTw(f.LineSpacing.Value);
                    sp.LineRule = rule == 4 ? W.LineSpacingRuleValues.Exact : rule == 3 ? W.LineSpacingRuleValues.AtLeast : W.LineSpacingRuleValues.Auto;
                }
                pp.Append(sp);
            }
            if (f.LeftIndent != null || f.RightIndent != null || f.FirstLineIndent != null)
            {
                var ind = new W.Indentation();
                if (f.LeftIndent != null) ind.Left = ToTw(f.LeftIndent.Value);
                if (f.RightIndent != null) ind.Right = ToTw(f.RightIndent.Value);
                if (f.FirstLineIndent != null) { if (f.FirstLineIndent < 0) ind.Hanging = ToTw(-f.FirstLineIndent.Value); else ind.FirstLine = ToTw(f.FirstLineIndent.Value); }
                pp.Append(ind);
            }
            if (f.Alignment != null) pp.Append(new W.Justification { Val = new W.JustificationValues(Aligns[Math.Max(0, Math.Min(4, f.Alignment.Value))]) });
            if (f.OutlineLevel != null && f.OutlineLevel < 10) pp.Append(new W.OutlineLevel { Val = f.OutlineLevel.Value - 1 });
        }

        class Writer
        {
            internal Document D; internal MainDocumentPart Main;

            internal IEnumerable<OpenXmlElement> Blocks(Story S)
            {
                var list = new List<OpenXmlElement>();
                int pos = 0;
                while (pos < S.Length)
                {
                    var t = S.Tables.FirstOrDefault(x => x.R.s == pos && x.R.e > pos);
                    if (t != null) { list.Add(Table(t)); pos = t.R.e; continue; }
                    int m = S.Marks[S.ParaAt(pos)];
                    list.Add(Para(S, pos, m));
                    pos = m + 1;
                }
                return list;
            }

            W.Paragraph Para(Story S, int ps, int m)
            {
                var p = new W.Paragraph();
                var ppr = new W.ParagraphProperties();
                var pf = S.PF[m];
                var st = D.StyleList.FindName(pf.Style);
                FillPara(ppr, pf, st == null || st == D.StyleList.Normal ? null : st.Id);
                var mrp = new W.ParagraphMarkRunProperties(); FillRun(mrp, S.CF[m]);
                if (mrp.HasChildren) ppr.Append(mrp);
                if (S.T[m] == Story.Page && S.IsMain) ppr.Append(Sect(D.SectionList.First(x => x.Break != null && x.Break.s == m)));
                if (ppr.HasChildren) p.Append(ppr);
                var comments = S.IsMain ? D.CommentList : new List<Comment>();
                int i = ps;
                while (i <= m)
                {
                    for (int c = 0; c < comments.Count; c++)
                        if (comments[c].ScopeR.s == i) p.Append(new W.CommentRangeStart { Id = c.ToString() });
                    for (int c = 0; c < comments.Count; c++)
                        if (comments[c].ScopeR.e == i || (i == m && m == S.Length - 1 && comments[c].ScopeR.e > m))
                        {
                            p.Append(new W.CommentRangeEnd { Id = c.ToString() });
                            p.Append(new W.Run(new W.CommentReference { Id = c.ToString() }));
                        }
                    if (i == m) break;
                    var f = S.Fields.FirstOrDefault(x => x.R.s == i && x.R.e > i);
                    if (f != null)
                    {
                        var rp = new W.RunProperties(); FillRun(rp, S.CF[i]);
                        // SECTIONPAGES is saved with the fixed result "1", whereas Word stores the
                        // number of pages in the field's section.
                        string result = f.Type == 33 ? D.Layout.PageOf(i).ToString() : f.Type == 26 ? D.Layout.Pages.ToString() : "1";
                        var run = new W.Run(new W.Text(result));
                        if (rp.HasChildren) run.PrependChild(rp);
                        p.Append(new W.SimpleField(run) { Instruction = " " + f.CodeText + " " });
                        i = Math.Min(f.R.e, m); continue;
                    }
                    int j = i;
                    var cf = S.CF[i];
                    while (j < m && ReferenceEquals(S.CF[j], cf) && !S.Fields.Any(x => x.R.s == j) && !comments.Any(c => c.ScopeR.s == j || c.ScopeR.e == j && j > i)) j++;
                    if (j == i) j = i + 1;
                    p.Append(Run(S.T.ToString(i, j - i), cf));
                    i = j;
                }
                return p;
            }

            static W.Run Run(string text, CharFmt cf)
            {
                var r = new W.Run();
                var rp = new W.RunProperties(); FillRun(rp, cf);
                if (rp.HasChildren) r.Append(rp);
                var sb = new System.Text.StringBuilder();
                Action flush = () => { if (sb.Length > 0) { r.Append(new W.Text(sb.ToString()) { Space = SpaceProcessingModeValues.Preserve }); sb.Clear(); } };
                foreach (char c in text)
                {
                    if (c == '\t') { flush(); r.Append(new W.TabChar()); }
                    else if (c == '\v') { flush(); r.Append(new W.Break()); }
                    else if (c == '\f') { flush(); r.Append(new W.Break { Type = W.BreakValues.Page }); }
                    else if (c == '\u001e') { flush(); r.Append(new W.NoBreakHyphen()); }
                    else if (c == '\u001f') { flush(); r.Append(new W.SoftHyphen()); }
                    else if (c >= ' ' || c == '\u00a0') sb.Append(c);
                }
                flush();
                return r;
            }

            static string WidthType(float t) { return t == 2 ? "pct" : t == 3 ? "dxa" : "auto"; }
            static string WidthVal(float t, float v) { return t == 2 ? ((int)Math.Round(v * 50)).ToString() : t == 3 ? ToTw(v) : "0"; }

            W.Table Table(Table t)
            {
                var S = t.S;
                var tbl = new W.Table();
                var tp = new W.TableProperties();
                float ptype = Convert.ToSingle(t.PreferredWidthType), pw = Convert.ToSingle(t.PreferredWidth);
                tp.TableWidth = new W.TableWidth { Type = new W.TableWidthUnitValues(WidthType(ptype)), Width = WidthVal(ptype, pw) };
                if (t.BorderSet.Count > 0)
                {
                    var tb = new W.TableBorders(); int[] v; var b = t.BorderSet;
                    if (b.TryGetValue(-1, out v)) tb.TopBorder = (W.TopBorder)Bd(new W.TopBorder(), v);
                    if (b.TryGetValue(-2, out v)) tb.LeftBorder = (W.LeftBorder)Bd(new W.LeftBorder(), v);
                    if (b.TryGetValue(-3, out v)) tb.BottomBorder = (W.BottomBorder)Bd(new W.BottomBorder(), v);
                    if (b.TryGetValue(-4, out v)) tb.RightBorder = (W.RightBorder)Bd(new W.RightBorder(), v);
                    if (b.TryGetValue(-5, out v)) tb.InsideHorizontalBorder = (W.InsideHorizontalBorder)Bd(new W.InsideHorizontalBorder(), v);
                    if (b.TryGetValue(-6, out v)) tb.InsideVerticalBorder = (W.InsideVerticalBorder)Bd(new W.InsideVerticalBorder(), v);
                    tp.TableBorders = tb;
                }
                if (!V.On(t.AllowAutoFit)) tp.TableLayout = new W.TableLayout { Type = W.TableLayoutValues.Fixed };
                if (t.RowAlign != 0) tp.TableJustification = new W.TableJustification { Val = t.RowAlign == 1 ? W.TableRowAlignmentValues.Center : W.TableRowAlignmentValues.Right };
                tp.TableCellMarginDefault = new W.TableCellMarginDefault
                {
                    TopMargin = new W.TopMargin { Width = ToTw(Convert.ToSingle(t.TopPadding)), Type = W.TableWidthUnitValues.Dxa },
                    TableCellLeftMargin = new W.TableCellLeftMargin { Width = (short)(Convert.ToSingle(t.LeftPadding) * 20), Type = W.TableWidthValues.Dxa },
                    BottomMargin = new W.BottomMargin { Width = ToTw(Convert.ToSingle(t.BottomPadding)), Type = W.TableWidthUnitValues.Dxa },
                    TableCellRightMargin = new W.TableCellRightMargin { Width = (short)(Convert.ToSingle(t.RightPadding) * 20), Type = W.TableWidthValues.Dxa },
                };
                tbl.Append(tp);
                var grid = t.Grid();
                int cols = grid.Select(r => r.Item2.Count).DefaultIfEmpty(1).Max();
                var sec = D.SectionAt(t.R.s);
                float textW = sec.W - sec.Left - sec.Right;
                float tableW = ptype == 2 ? textW * pw / 100 : ptype == 3 ? pw : textW;
                var tg = new W.TableGrid();
                for (int c = 1; c <= cols; c++)
                {
                    var col = t.Col(c);
                    float w = col[0] == 2 ? tableW * col[1] / 100 : col[0] == 3 ? col[1] : tableW / cols;
                    tg.Append(new W.GridColumn { Width = ToTw(w) });
                }
                tbl.Append(tg);
                foreach (var row in grid)
                {
                    var tr = new W.TableRow();
                    var trp = new W.TableRowProperties();
                    if (!V.On(t.GetMark(row.Item3, "AllowBreak", true))) trp.Append(new W.CantSplit());
                    if (V.On(t.GetMark(row.Item3, "HeadingFormat", false))) trp.Append(new W.TableHeader());
                    if (trp.HasChildren) tr.Append(trp);
                    int cs = row.Item1;
                    for (int c = 0; c < row.Item2.Count; c++)
                    {
                        int cm = row.Item2[c];
                        var tc = new W.TableCell();
                        var tcp = new W.TableCellProperties();
                        var col = t.Col(c + 1);
                        tcp.TableCellWidth = new W.TableCellWidth { Type = new W.TableWidthUnitValues(WidthType(col[0])), Width = WidthVal(col[0], col[1]) };
                        int va = V.I(t.GetMark(cm, "VAlign", 0));
                        if (va != 0) tcp.TableCellVerticalAlignment = new W.TableCellVerticalAlignment { Val = va == 1 ? W.TableVerticalAlignmentValues.Center : W.TableVerticalAlignmentValues.Bottom };
                        tc.Append(tcp);
                        int p = cs;
                        while (p <= cm)
                        {
                            int m = p; while (m < cm && S.T[m] != '\r') m++;
                            tc.Append(Para(S, p, m));
                            p = m + 1;
                        }
                        tr.Append(tc);
                        cs = cm + 1;
                    }
                    tbl.Append(tr);
                }
                return tbl;
            }

            internal W.SectionProperties Sect(Section s)
            {
                var sp = new W.SectionProperties();
                for (int k = 0; k < 3; k++)
                {
                    foreach (bool header in new[] { true, false })
                    {
                        var hf = (header ? s.Hdr : s.Ftr)[k];
                        if (hf.Linked && s.Prev != null) continue;
                        if (hf.Own == null) continue;
                        var type = k == 1 ? W.HeaderFooterValues.First : k == 2 ? W.HeaderFooterValues.Even : W.HeaderFooterValues.Default;
                        if (header)
                        {
                            var part = Main.AddNewPart<HeaderPart>();
                            part.Header = new W.Header(Blocks(hf.Own));
                            sp.Append(new W.HeaderReference { Type = type, Id = Main.GetIdOfPart(part) });
                        }
                        else
                        {
                            var part = Main.AddNewPart<FooterPart>();
                            part.Footer = new W.Footer(Blocks(hf.Own));
                            sp.Append(new W.FooterReference { Type = type, Id = Main.GetIdOfPart(part) });
                        }
                    }
                }
                // Header references first, then footer references, as the schema wants.
                var refs = sp.ChildElements.OrderBy(e => e is W.HeaderReference ? 0 : 1).Select(e => e.CloneNode(true)).ToList();
                sp.RemoveAllChildren();
                foreach (var r in refs) sp.Append(r);
                if (s.Start != 2) sp.Append(new W.SectionType { Val = s.Start == 3 ? W.SectionMarkValues.Continuous : s.Start == 4 ? W.SectionMarkValues.EvenPage : s.Start == 5 ? W.SectionMarkValues.OddPage : W.SectionMarkValues.NextPage });
                var size = new W.PageSize { Width = (uint)Math.Round(s.W * 20), Height = (uint)Math.Round(s.H * 20) };
                if (s.Orient == 1) size.Orient = W.PageOrientationValues.Landscape;
                sp.Append(size);
                sp.Append(new W.PageMargin
                {
                    Top = (int)Math.Round(s.Top * 20), Bottom = (int)Math.Round(s.Bottom * 20), Left = (uint)Math.Round(s.Left * 20),
                    Right = (uint)Math.Round(s.Right * 20), Header = (uint)Math.Round(s.HeaderDist * 20), Footer = (uint)Math.Round(s.FooterDist * 20), Gutter = 0
                });
                if (s.Restart) sp.Append(new W.PageNumberType { Start = s.StartNum });
                if (s.DiffFirst) sp.Append(new W.TitlePage());
                return sp;
            }
        }
    }

    /// <summary>ExportAsFixedFormat's stand-in: a small plain PDF of the document's text (Helvetica,
    /// letters folded to their base form where the standard font lacks them).</summary>
    internal static class Pdf
    {
        internal static void Write(Document d, string path)
        {
            string text = d.Main.TextOf(0, d.Main.Length).Replace("\r\a", "\t");
            var lines = new List<string>();
            foreach (var para in text.Split('\r', '\v', '\f'))
            {
                string p = Fold(para);
                // Lines are cut every 90 characters and pages every 50 lines on a fixed A4 box,
                // whatever the document's page setup, fonts and tables. Word's export lays the
                // pages out from the document's own formatting.
                do { lines.Add(p.Length > 90 ? p.Substring(0, 90) : p); p = p.Length > 90 ? p.Substring(90) : ""; } while (p.Length > 0);
            }
            var pages = new List<List<string>>();
            for (int i = 0; i < lines.Count; i += 50) pages.Add(lines.Skip(i).Take(50).ToList());
            if (pages.Count == 0) pages.Add(new List<string>());
            var objs = new List<string>();
            int n = pages.Count;
            objs.Add("<< /Type /Catalog /Pages 2 0 R >>");
            objs.Add("<< /Type /Pages /Kids [" + string.Join(" ", Enumerable.Range(0, n).Select(i => (4 + 2 * i) + " 0 R")) + "] /Count " + n + " >>");
            objs.Add("<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica /Encoding /WinAnsiEncoding >>");
            foreach (var pg in pages)
            {
                var sb = new System.Text.StringBuilder("BT /F1 11 Tf 14 TL 56 790 Td\n");
                foreach (var l in pg) sb.Append("(" + l.Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)") + ") Tj T*\n");
                sb.Append("ET");
                objs.Add("<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Resources << /Font << /F1 3 0 R >> >> /Contents " + (objs.Count + 2) + " 0 R >>");
                objs.Add("<< /Length " + sb.Length + " >>\nstream\n" + sb + "\nendstream");
            }
            var outp = new System.Text.StringBuilder("%PDF-1.4\n");
            var offsets = new List<int>();
            for (int i = 0; i < objs.Count; i++) { offsets.Add(outp.Length); outp.Append((i + 1) + " 0 obj\n" + objs[i] + "\nendobj\n"); }
            int xref = outp.Length;
            outp.Append("xref\n0 " + (objs.Count + 1) + "\n0000000000 65535 f \n");
            foreach (int o in offsets) outp.Append(o.ToString("D10") + " 00000 n \n");
            outp.Append("trailer\n<< /Size " + (objs.Count + 1) + " /Root 1 0 R >>\nstartxref\n" + xref + "\n%%EOF\n");
            System.IO.File.WriteAllBytes(path, System.Text.Encoding.GetEncoding(1252).GetBytes(outp.ToString()));
        }

        static string Fold(string s)
        {
            var sb = new System.Text.StringBuilder();
            foreach (char c in s.Replace('đ', 'd').Replace('Đ', 'D').Normalize(System.Text.NormalizationForm.FormD))
            {
                if (CharUnicodeInfo.GetUnicodeCategory(c) == UnicodeCategory.NonSpacingMark) continue;
                sb.Append(c < 256 && c >= ' ' ? c : c == '\t' ? ' ' : '?');
            }
            return sb.ToString();
        }
    }
}
