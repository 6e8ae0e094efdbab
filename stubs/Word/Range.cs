// Stands in for Microsoft Word's object model: Range and what hangs off it (Font, ParagraphFormat,
// Paragraphs/Paragraph, Characters, Words, Borders, Shading, Information), with Word's late-bound
// looseness: -1/0 or true/false for on/off properties, numbers of any type for positions.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace WordStub
{
    /// <summary>A 1-based Word collection: Count, Item(i), [i], foreach.</summary>
    public class Coll<T> : IEnumerable
    {
        internal Func<IList<T>> Src;
        internal Coll(Func<IList<T>> src) { Src = src; }
        public int Count { get { return Src().Count; } }
        [System.Runtime.CompilerServices.IndexerName("_Default")]
        public T this[object Index] { get { return Item(Index); } }
        public virtual T Item(object Index)
        {
            var l = Src();
            int i = Convert.ToInt32(Index);
            // An index outside 1..Count throws ArgumentOutOfRangeException in this stub, whereas
            // Word raises a COM error for a missing member, so code that catches COMException will
            // not catch this one.
            if (i < 1 || i > l.Count) throw new ArgumentOutOfRangeException("Index", "The requested member of the collection does not exist.");
            return l[i - 1];
        }
        public T First { get { return Item(1); } }
        public T Last { get { return Item(Count); } }
        public IEnumerator GetEnumerator() { return Src().GetEnumerator(); }
    }

    internal static class V
    {
        /// <summary>COM-style truth: -1, 1, true are on; 0, false are off.</summary>
        internal static bool On(object v) { return v is bool ? (bool)v : Convert.ToDouble(v) != 0; }
        internal static int I(object v) { return v is bool ? ((bool)v ? -1 : 0) : Convert.ToInt32(v); }
        internal static bool Given(object v) { return v != null && !(v is System.Reflection.Missing); }
        internal static object Tri(object b) { return b == null ? 9999999 : ((bool)b ? -1 : 0); }
        internal const int Mixed = 9999999;
    }

    public class Range
    {
        internal Story S;
        internal int s, e;
        internal Range(Story story, int start, int end)
        {
            S = story; s = Math.Max(0, Math.Min(start, story.Length)); e = Math.Max(s, Math.Min(end, story.Length));
            story.Track(this);
        }

        public object Start { get { return s; } set { s = Clamp(V.I(value)); if (e < s) e = s; } }
        public object End { get { return e; } set { e = Clamp(V.I(value)); if (s > e) s = e; } }
        int Clamp(int p) { return Math.Max(0, Math.Min(p, S.Length)); }
        public void SetRange(object Start, object End) { s = Clamp(V.I(Start)); e = Math.Max(s, Clamp(V.I(End))); }
        /// <summary>
        /// Any story other than the main text reports 7 here, whereas Word gives footnotes,
        /// endnotes, comments, text frames and each kind of header and footer its own story type.
        /// </summary>
        public int StoryType { get { return S.IsMain ? 1 : 7; } }
        public Document Document { get { return S.Doc; } }
        public Application Application { get { return S.Doc.App; } }

        public string Text
        {
            get { return S.TextOf(s, e); }
            // Cell, row and final paragraph marks stay and the range keeps them, as in Word.
            set { int at = S.Replace(s, e, value); s = at; e = Math.Max(e, at + Norm(value).Length); }
        }
        static string Norm(string t) { return (t ?? "").Replace("\r\n", "\r"); }

        public Range Duplicate { get { return new Range(S, s, e); } }
        public void InsertAfter(string Text) { int at = S.Replace(e, e, Text); if (at < s) s = at; e = at + Norm(Text).Length; }
        public void InsertBefore(string Text) { int at = S.Replace(s, s, Text); s = at; if (e < at + Norm(Text).Length) e = at + Norm(Text).Length; }
        public void InsertParagraphAfter() { InsertAfter("\r"); }
        public void InsertParagraphBefore() { InsertBefore("\r"); }

        public void Collapse(object Direction = null)
        {
            // wdCollapseStart = 1 (the default), wdCollapseEnd = 0.
            if (V.Given(Direction) && V.I(Direction) == 0) s = e; else e = s;
        }

        /// <summary>
        /// Unit and Count are ignored. A collapsed range loses the one character after it, or
        /// nothing at the story's final mark, and a non-empty range loses its text, whereas Word
        /// deletes Count of the given unit.
        /// </summary>
        public int Delete(object Unit = null, object Count = null)
        {
            int len = S.Length;
            if (e == s) { if (s >= len - 1) return 0; S.Replace(s, s + 1, ""); return 1; }
            S.Replace(s, e, "");
            e = s;
            return len == S.Length ? 0 : 1;
        }

        /// <summary>wdPageBreak 7, wdLineBreak 6, wdColumnBreak 8, section breaks 2..5.</summary>
        public void InsertBreak(object Type = null)
        {
            int type = V.Given(Type) ? V.I(Type) : 7;
            if (type >= 2 && type <= 5 && S.IsMain)
            {
                // The new break ends the current section; what follows it is a new section with
                // the same page setup whose headers and footers link to the previous ones.
                int at = S.Replace(s, e, "\f");
                // A cell holds no section break: one put at a table's start goes before the table.
                foreach (var t in S.Tables) if (t.R.s == at && t.R.e > at + 1) t.R.s = at + 1;
                var cur = S.Doc.SectionAt(at);
                var sec = new Section(S.Doc, cur) { Break = cur.Break, Start = type };
                cur.Break = new Range(S, at, at + 1);
                S.Doc.SectionList.Insert(S.Doc.SectionList.IndexOf(cur) + 1, sec);
                s = at; e = at + 1;
                return;
            }
            Text = type == 6 ? "\v" : type == 8 ? "\u000e" : "\f";
        }

        public void Select() { var sel = S.Doc.Sel; sel.S = S; sel.s = s; sel.e = e; S.Track(sel); S.Doc.Activate(); }

        public Font Font { get { return new Font(sel => Uniform(i => S.EffChar(i, sel)), set => S.SetChars(s, e, set)); } }
        public ParagraphFormat ParagraphFormat { get { return new ParagraphFormat(this); } }
        public ParagraphFormat Format { get { return ParagraphFormat; } }

        /// <summary>The value all characters share, else null; paragraph marks count only when
        /// the range holds nothing else.</summary>
        internal object Uniform(Func<int, object> at)
        {
            if (e <= s) return at(s);
            var idx = Enumerable.Range(s, e - s).Where(i => i < S.Length && !S.IsMark(i)).ToList();
            if (idx.Count == 0) idx = Enumerable.Range(s, e - s).ToList();
            object first = at(idx[0]);
            foreach (int i in idx) if (!Equals(at(i), first)) return null;
            return first;
        }

        public object Bold { get { return Font.Bold; } set { Font.Bold = value; } }
        public object Italic { get { return Font.Italic; } set { Font.Italic = value; } }
        public object Underline { get { return Font.Underline; } set { Font.Underline = value; } }
        public object HighlightColorIndex
        {
            get { return Uniform(i => S.EffChar(i, c => c.Highlight)) ?? V.Mixed; }
            set { int v = V.I(value); S.SetChars(s, e, c => c.Highlight = v); }
        }
        public object LanguageID
        {
            get { return Uniform(i => S.EffChar(i, c => c.Lang)) ?? V.Mixed; }
            set { int v = V.I(value); S.SetChars(s, e, c => c.Lang = v); }
        }
        public Shading Shading { get { return new Shading(this); } }

        public object Style
        {
            get { return S.StyleAt(s); }
            set
            {
                var st = S.Doc.StyleList.Resolve(value);
                S.SetParas(s, e, p => p.Style = st.NameLocal);
            }
        }

        public Paragraphs Paragraphs { get { return new Paragraphs(S, () => S.ParasIn(s, e).ToList()); } }
        public Coll<Range> Characters { get { return new Coll<Range>(() => Enumerable.Range(s, e - s).Select(i => new Range(S, i, i + 1)).ToList()); } }
        public Coll<Range> Words { get { return new Coll<Range>(() => WordSpans().Select(w => new Range(S, w[0], w[1])).ToList()); } }

        /// <summary>Word's words: a run of letters/digits with its trailing spaces, or one other character.</summary>
        IEnumerable<int[]> WordSpans()
        {
            int i = s;
            while (i < e)
            {
                int j = i + 1;
                if (char.IsLetterOrDigit(S.T[i])) while (j < e && char.IsLetterOrDigit(S.T[j])) j++;
                if (!S.IsMark(j - 1)) while (j < e && S.T[j] == ' ') j++;
                yield return new[] { i, j };
                i = j;
            }
        }

        public Coll<Section> Sections
        {
            get { return new Coll<Section>(() => S.IsMain ? S.Doc.SectionList.Where(x => x.Overlaps(s, e)).ToList() : new List<Section> { S.Doc.SectionList[0] }); }
        }
        public Tables Tables { get { return new Tables(S, () => S.Tables.Where(t => t.R.s < Math.Max(e, s + 1) && t.R.e > s).OrderBy(t => t.R.s).ToList()); } }
        public Coll<Cell> Cells
        {
            get
            {
                return new Coll<Cell>(() =>
                {
                    var l = new List<Cell>();
                    foreach (var t in S.Tables.OrderBy(t => t.R.s))
                        foreach (var c in t.AllCells()) { int cs = (int)c.Range.s; if (c.Range.e > s && cs < Math.Max(e, s + 1)) l.Add(c); }
                    return l;
                });
            }
        }
        public Fields Fields { get { return new Fields(S.Doc, () => S.Fields.Where(f => f.R.s >= s && f.R.e <= Math.Max(e, s)).OrderBy(f => f.R.s).ToList()); } }
        public Coll<object> InlineShapes { get { return new Coll<object>(() => Enumerable.Range(s, e - s).Where(i => S.T[i] == '\u0001').Select(i => (object)new Range(S, i, i + 1)).ToList()); } }
        /// <summary>
        /// Always empty in this stub; Word returns the shapes anchored in the range.
        /// </summary>
        public Coll<object> ShapeRange { get { return new Coll<object>(() => new List<object>()); } }
        public Find Find { get { return new Find(this); } }
        public Information Information { get { return new Information(this); } }

        internal object Info(int type)
        {
            switch (type)
            {
                case 12: return S.TableAt(s) != null; // wdWithInTable
                case 1: case 3: return S.IsMain ? S.Doc.Layout.PageOf(e) : 1; // wdActive(Adjusted)EndPageNumber
                case 2: return S.IsMain ? S.Doc.Layout.PageOf(e) : 1;
                case 4: return S.Doc.Layout.Pages; // wdNumberOfPagesInDocument
                case 10: return S.IsMain ? S.Doc.Layout.LineOf(s) : 1; // wdFirstCharacterLineNumber
                case 13: { var t = S.TableAt(s); return t == null ? -1 : t.CellAt(s)?.RowIndex ?? -1; } // wdStartOfRangeRowNumber
                case 16: { var t = S.TableAt(s); return t == null ? -1 : t.CellAt(s)?.ColumnIndex ?? -1; } // wdStartOfRangeColumnNumber
                // Any information type not listed gives 0 here, whereas Word returns the value
                // that belongs to that type.
                default: return 0;
            }
        }

        public bool InRange(Range Range) { return Range.S == S && Range.s <= s && Range.e >= e; }
        public override string ToString() { return Text; }
    }

    public class Information
    {
        readonly Range r;
        internal Information(Range r) { this.r = r; }
        [System.Runtime.CompilerServices.IndexerName("_Default")]
        public object this[int Type] { get { return r.Info(Type); } }
    }

    public class Shading
    {
        readonly Range r;
        internal Shading(Range r) { this.r = r; }
        public object BackgroundPatternColor
        {
            get { return r.Uniform(i => r.S.EffChar(i, c => c.Shade)) ?? V.Mixed; }
            set { int v = V.I(value); r.S.SetChars(r.s, r.e, c => c.Shade = v); }
        }
        public int Texture { get; set; }
        public int ForegroundPatternColor { get; set; } = -16777216;
    }

    /// <summary>Character formatting of a range (or of a style).</summary>
    public class Font
    {
        readonly Func<Func<CharFmt, object>, object> get;
        readonly Action<Action<CharFmt>> set;
        internal Font(Func<Func<CharFmt, object>, object> get, Action<Action<CharFmt>> set) { this.get = get; this.set = set; }

        public string Name { get { return (string)get(c => c.Name) ?? ""; } set { set(c => c.Name = value); } }
        public object Size
        {
            get { return (float?)get(c => c.Size) ?? V.Mixed; }
            set { float v = Convert.ToSingle(value); set(c => c.Size = v); }
        }
        public object Bold { get { return V.Tri(get(c => c.Bold)); } set { bool v = V.On(value); set(c => c.Bold = v); } }
        public object Italic { get { return V.Tri(get(c => c.Italic)); } set { bool v = V.On(value); set(c => c.Italic = v); } }
        public object Underline
        {
            get { return (int?)get(c => c.Underline) ?? V.Mixed; }
            set { int v = value is bool ? ((bool)value ? 1 : 0) : Math.Abs(Convert.ToInt32(value)); set(c => c.Underline = v); }
        }
        public object Color { get { return (int?)get(c => c.Color) ?? V.Mixed; } set { int v = V.I(value); set(c => c.Color = v); } }
        /// <summary>
        /// Only two indices are modelled. Setting 1 stores colour 0, and setting any other index
        /// stores the default colour. Reading gives 1 or 0. Word, by contrast, keeps each of its
        /// colour indices.
        /// </summary>
        public object ColorIndex { get { return Color is int && (int)Color == 0 ? 1 : 0; } set { set(c => c.Color = V.I(value) == 1 ? 0 : -16777216); } }
        public void Reset() { set(c => { c.Name = null; c.Size = null; c.Bold = null; c.Italic = null; c.Underline = null; c.Color = null; }); }
    }

    /// <summary>Paragraph formatting of the paragraphs a range touches; Paragraph derives from it.</summary>
    public class ParagraphFormat
    {
        internal readonly Range R;
        readonly Style st;
        internal ParagraphFormat(Range r) { R = r; }
        internal ParagraphFormat(Style s) { st = s; }

        object Get(Func<ParaFmt, object> sel)
        {
            if (st != null) return st.EffPara(sel);
            object first = null; bool any = false;
            foreach (int k in R.S.ParasIn(R.s, R.e))
            {
                object v = R.S.EffPara(k, sel);
                if (!any) { first = v; any = true; } else if (!Equals(v, first)) return null;
            }
            return first;
        }
        void Set(Action<ParaFmt> a) { if (st != null) a(st.PF); else R.S.SetParas(R.s, R.e, a); }
        float F(Func<ParaFmt, object> sel) { return (float?)Get(sel) ?? V.Mixed; }

        public object Alignment { get { return (int?)Get(p => p.Alignment) ?? V.Mixed; } set { int v = V.I(value); Set(p => p.Alignment = v); } }
        public object LeftIndent { get { return F(p => p.LeftIndent); } set { float v = Convert.ToSingle(value); Set(p => p.LeftIndent = v); } }
        public object RightIndent { get { return F(p => p.RightIndent); } set { float v = Convert.ToSingle(value); Set(p => p.RightIndent = v); } }
        public object FirstLineIndent { get { return F(p => p.FirstLineIndent); } set { float v = Convert.ToSingle(value); Set(p => p.FirstLineIndent = v); } }
        public object SpaceBefore { get { return F(p => p.SpaceBefore); } set { float v = Convert.ToSingle(value); Set(p => p.SpaceBefore = v); } }
        public object SpaceAfter { get { return F(p => p.SpaceAfter); } set { float v = Convert.ToSingle(value); Set(p => p.SpaceAfter = v); } }
        public object LineSpacing { get { return F(p => p.LineSpacing); } set { float v = Convert.ToSingle(value); Set(p => p.LineSpacing = v); } }
        public object LineSpacingRule
        {
            get { return (int?)Get(p => p.LineSpacingRule) ?? V.Mixed; }
            set
            {
                // Single, 1.5 and double set the spacing figure as Word does (in points of 12).
                int v = V.I(value);
                Set(p => { p.LineSpacingRule = v; if (v <= 2) p.LineSpacing = 12f * (v == 0 ? 1f : v == 1 ? 1.5f : 2f); });
            }
        }
        public object OutlineLevel { get { return (int?)Get(p => p.OutlineLevel) ?? V.Mixed; } set { int v = V.I(value); Set(p => p.OutlineLevel = v); } }
        public object KeepWithNext { get { return V.Tri(Get(p => p.KeepWithNext)); } set { bool v = V.On(value); Set(p => p.KeepWithNext = v); } }
        public object KeepTogether { get { return V.Tri(Get(p => p.KeepTogether)); } set { bool v = V.On(value); Set(p => p.KeepTogether = v); } }
        public object WidowControl { get { return V.Tri(Get(p => p.WidowControl)); } set { bool v = V.On(value); Set(p => p.WidowControl = v); } }
        public object Style
        {
            get { return st ?? R.S.StyleAt(R.s); }
            set { var x = R.S.Doc.StyleList.Resolve(value); Set(p => p.Style = x.NameLocal); }
        }
        public Borders Borders
        {
            get
            {
                var k = R.S.ParasIn(R.s, R.e).First();
                return new Borders(() => R.S.PF[R.S.Marks[k]].Borders ?? new Dictionary<int, int[]>(),
                    a => Set(p => { if (p.Borders == null) p.Borders = new Dictionary<int, int[]>(); a(p.Borders); }));
            }
        }
        /// <summary>
        /// Reads and writes the same per-character shading as Range.Shading, whereas Word keeps
        /// paragraph shading apart from character shading.
        /// </summary>
        public Shading Shading { get { return new Shading(R); } }
    }

    public class Paragraph : ParagraphFormat
    {
        internal Paragraph(Range r) : base(r) { }
        public Range Range { get { return R; } }
        public ParagraphFormat Format { get { return new ParagraphFormat(R); } }
        public Paragraph Next(object Count = null)
        {
            int k = R.S.ParaAt(R.s) + (V.Given(Count) ? V.I(Count) : 1);
            return k < R.S.Marks.Count ? Paragraphs.Make(R.S, k) : null;
        }
        public Paragraph Previous(object Count = null)
        {
            int k = R.S.ParaAt(R.s) - (V.Given(Count) ? V.I(Count) : 1);
            return k >= 0 ? Paragraphs.Make(R.S, k) : null;
        }
    }

    public class Paragraphs : IEnumerable
    {
        readonly Story S;
        internal readonly Func<List<int>> Src;
        internal Paragraphs(Story s, Func<List<int>> src) { S = s; Src = src; }
        internal static Paragraph Make(Story s, int k) { return new Paragraph(new Range(s, s.ParaStart(k), s.Marks[k] + 1)); }
        public int Count { get { return Src().Count; } }
        [System.Runtime.CompilerServices.IndexerName("_Default")]
        public Paragraph this[object Index] { get { return Item(Index); } }
        public Paragraph Item(object Index)
        {
            var l = Src(); int i = Convert.ToInt32(Index);
            if (i < 1 || i > l.Count) throw new ArgumentOutOfRangeException("Index", "The requested member of the collection does not exist.");
            return Make(S, l[i - 1]);
        }
        public Paragraph First { get { return Item(1); } }
        public Paragraph Last { get { return Item(Count); } }
        public IEnumerator GetEnumerator() { return Src().Select(k => Make(S, k)).ToList().GetEnumerator(); }
        public Paragraph Add(object Range = null)
        {
            var r = Range as Range;
            if (r == null) { int end = S.Length - 1; S.Replace(end, end, "\r"); return Make(S, S.Marks.Count - 1); }
            r.InsertParagraphAfter();
            return Make(S, S.ParaAt(r.e));
        }
    }

    /// <summary>Borders of a table or of paragraphs: wdBorderTop -1, Left -2, Bottom -3, Right -4,
    /// Horizontal -5, Vertical -6.</summary>
    public class Borders : IEnumerable
    {
        internal readonly Func<Dictionary<int, int[]>> Read;
        internal readonly Action<Action<Dictionary<int, int[]>>> Edit;
        internal Borders(Func<Dictionary<int, int[]>> read, Action<Action<Dictionary<int, int[]>>> edit) { Read = read; Edit = edit; }
        [System.Runtime.CompilerServices.IndexerName("_Default")]
        public Border this[int Index] { get { return new Border(this, Index); } }
        public Border Item(int Index) { return this[Index]; }
        public int Count { get { return 6; } }
        public IEnumerator GetEnumerator() { for (int i = -1; i >= -6; i--) yield return this[i]; }
        internal int GetP(int i, int p, int dflt) { int[] v; return Read().TryGetValue(i, out v) ? v[p] : dflt; }
        internal void SetP(IEnumerable<int> idx, int p, int v)
        {
            Edit(d => { foreach (int i in idx) { int[] b; if (!d.TryGetValue(i, out b)) d[i] = b = new[] { 0, 4, -16777216 }; b[p] = v; if (p == 0 && v != 0 && b[1] == 0) b[1] = 4; } });
        }
        static readonly int[] Outside = { -1, -2, -3, -4 }, Inside = { -5, -6 }, All = { -1, -2, -3, -4, -5, -6 };
        public object Enable { get { return All.All(i => GetP(i, 0, 0) != 0) ? -1 : 0; } set { SetP(All, 0, V.On(value) ? 1 : 0); } }
        public int OutsideLineStyle { get { return GetP(-1, 0, 0); } set { SetP(Outside, 0, value); } }
        public int OutsideLineWidth { get { return GetP(-1, 1, 4); } set { SetP(Outside, 1, value); } }
        public int OutsideColor { get { return GetP(-1, 2, -16777216); } set { SetP(Outside, 2, value); } }
        public int InsideLineStyle { get { return GetP(-5, 0, 0); } set { SetP(Inside, 0, value); } }
        public int InsideLineWidth { get { return GetP(-5, 1, 4); } set { SetP(Inside, 1, value); } }
        public int InsideColor { get { return GetP(-5, 2, -16777216); } set { SetP(Inside, 2, value); } }
    }

    public class Border
    {
        readonly Borders b; readonly int i;
        internal Border(Borders b, int i) { this.b = b; this.i = i; }
        public int LineStyle { get { return b.GetP(i, 0, 0); } set { b.SetP(new[] { i }, 0, value); } }
        public int LineWidth { get { return b.GetP(i, 1, 4); } set { b.SetP(new[] { i }, 1, value); } }
        public int Color { get { return b.GetP(i, 2, -16777216); } set { b.SetP(new[] { i }, 2, value); } }
        public object Visible { get { return LineStyle != 0 ? -1 : 0; } set { LineStyle = V.On(value) ? 1 : 0; } }
    }
}
