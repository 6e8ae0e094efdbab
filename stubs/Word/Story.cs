// Stands in for Microsoft Word's object model: the text of one story (main text, a header or a
// footer) as Word keeps it: one string whose paragraphs end in "\r" (table cells in a cell mark,
// rows in a row mark), character formatting per character, paragraph formatting on each paragraph
// mark, and live ranges that follow every edit.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace WordStub
{
    internal sealed class CharFmt
    {
        internal string Name; internal float? Size; internal bool? Bold, Italic;
        internal int? Underline, Color, Highlight, Shade, Lang;
        internal CharFmt Clone() { return (CharFmt)MemberwiseClone(); }
        internal static readonly CharFmt Base = new CharFmt { Name = "Calibri", Size = 11, Bold = false, Italic = false, Underline = 0, Color = -16777216, Highlight = 0, Shade = -16777216, Lang = 1033 };
    }

    internal sealed class ParaFmt
    {
        internal string Style; internal int? Alignment, LineSpacingRule, OutlineLevel;
        internal float? LeftIndent, RightIndent, FirstLineIndent, SpaceBefore, SpaceAfter, LineSpacing;
        internal bool? KeepWithNext, KeepTogether, WidowControl;
        internal Dictionary<int, int[]> Borders; // border index -> {LineStyle, LineWidth, Color}
        internal ParaFmt Clone()
        {
            var p = (ParaFmt)MemberwiseClone();
            if (Borders != null) p.Borders = Borders.ToDictionary(k => k.Key, k => (int[])k.Value.Clone());
            return p;
        }
        internal static readonly ParaFmt Base = new ParaFmt { Alignment = 0, LineSpacingRule = 0, OutlineLevel = 10, LeftIndent = 0, RightIndent = 0, FirstLineIndent = 0, SpaceBefore = 0, SpaceAfter = 0, LineSpacing = 12, KeepWithNext = false, KeepTogether = false, WidowControl = true };
    }

    internal sealed class Story
    {
        internal const char Cell = '\a', RowEnd = '\uE007', Page = '\f';
        internal readonly Document Doc;
        internal readonly bool IsMain;
        internal readonly StringBuilder T = new StringBuilder();
        internal readonly List<CharFmt> CF = new List<CharFmt>();
        internal readonly List<ParaFmt> PF = new List<ParaFmt>();
        internal readonly List<Table> Tables = new List<Table>();
        internal readonly List<Field> Fields = new List<Field>();
        readonly List<WeakReference> live = new List<WeakReference>();
        int version, marksVersion = -1;
        List<int> marks;

        internal Story(Document doc, bool main) { Doc = doc; IsMain = main; Append("\r", new CharFmt(), new ParaFmt()); }

        internal int Length { get { return T.Length; } }
        internal void Track(Range r) { live.Add(new WeakReference(r)); }

        internal void Append(string text, CharFmt cf, ParaFmt pf)
        {
            foreach (char ch in text) { T.Append(ch); CF.Add(cf); PF.Add(IsMarkChar(ch) ? pf?.Clone() : null); }
            version++;
        }

        static bool IsMarkChar(char ch) { return ch == '\r' || ch == Cell || ch == RowEnd || ch == Page; }

        internal bool IsMark(int i)
        {
            char ch = T[i];
            if (ch == Page) return IsMain && Doc.SectionList.Any(x => x.Break != null && x.Break.s == i);
            return ch == '\r' || ch == Cell || ch == RowEnd;
        }

        internal List<int> Marks
        {
            get
            {
                if (marksVersion != version)
                {
                    marks = new List<int>();
                    for (int i = 0; i < T.Length; i++) if (IsMark(i)) marks.Add(i);
                    marksVersion = version;
                }
                return marks;
            }
        }

        /// <summary>Index into Marks of the paragraph holding position pos.</summary>
        internal int ParaAt(int pos)
        {
            var m = Marks; int lo = 0, hi = m.Count - 1;
            while (lo < hi) { int mid = (lo + hi) / 2; if (m[mid] < pos) lo = mid + 1; else hi = mid; }
            return lo;
        }
        internal int ParaStart(int k) { return k == 0 ? 0 : Marks[k - 1] + 1; }

        /// <summary>Paragraph indexes overlapping [s, e) (the one holding s when collapsed).</summary>
        internal IEnumerable<int> ParasIn(int s, int e)
        {
            int a = ParaAt(s), b = e > s ? ParaAt(e - 1) : a;
            for (int k = a; k <= b; k++) yield return k;
        }

        internal string TextOf(int s, int e)
        {
            var sb = new StringBuilder();
            for (int i = s; i < e && i < T.Length; i++)
            {
                char ch = T[i];
                if (ch == Cell || ch == RowEnd) sb.Append("\r\a"); else sb.Append(ch);
            }
            return sb.ToString();
        }

        internal ParaFmt MarkFmt(int pos) { return PF[Marks[ParaAt(pos)]]; }

        internal Style StyleAt(int pos)
        {
            return Doc.StyleList.FindName(MarkFmt(Math.Min(pos, T.Length - 1)).Style) ?? Doc.StyleList.Normal;
        }

        internal object EffChar(int i, Func<CharFmt, object> sel)
        {
            i = Math.Max(0, Math.Min(i, T.Length - 1));
            return sel(CF[i]) ?? StyleAt(i).EffChar(sel);
        }
        internal object EffPara(int k, Func<ParaFmt, object> sel)
        {
            var pf = PF[Marks[k]];
            return sel(pf) ?? (Doc.StyleList.FindName(pf.Style) ?? Doc.StyleList.Normal).EffPara(sel);
        }

        static bool Structural(char ch) { return ch == Cell || ch == RowEnd; }

        /// <summary>Replaces [s, e) by ins as Word does: cell and row marks and the story's last
        /// paragraph mark stay; returns where the new text starts.</summary>
        internal int Replace(int s, int e, string ins, CharFmt fmt = null)
        {
            ins = (ins ?? "").Replace("\r\n", "\r").Replace('\n', '\r');
            s = Math.Max(0, Math.Min(s, T.Length)); e = Math.Max(s, Math.Min(e, T.Length));
            if (fmt == null) fmt = FmtFor(s, e);
            int last = T.Length - 1;
            if (e > last) e = last;
            if (s > last) s = last;
            // Edits are logged as revisions only in the main story here, whereas Word with Track
            // Changes on also records edits made in headers and footers.
            if (Doc.Tracking && IsMain && e > s) Doc.RevisionList.Add(new Revision(new Range(this, s, s), 2));
            for (int j = e; j > s;)
            {
                if (Structural(T[j - 1])) { j--; continue; }
                int k = j; while (k > s && !Structural(T[k - 1])) k--;
                Remove(k, j); j = k;
            }
            if (ins.Length > 0) Insert(s, ins, fmt);
            if (Doc.Tracking && IsMain && ins.Length > 0) Doc.RevisionList.Add(new Revision(new Range(this, s, s + ins.Length), 1));
            return s;
        }

        CharFmt FmtFor(int s, int e)
        {
            if (T.Length == 0) return new CharFmt();
            if (e > s || s == 0 || IsMark(s - 1)) return CF[Math.Min(s, T.Length - 1)];
            return CF[s - 1];
        }

        internal void Remove(int s, int e)
        {
            T.Remove(s, e - s); CF.RemoveRange(s, e - s); PF.RemoveRange(s, e - s);
            Shift(s, e, 0);
        }

        void Insert(int s, string ins, CharFmt fmt)
        {
            int m = s; while (m < T.Length && !IsMark(m)) m++;
            ParaFmt pf = m < T.Length ? PF[m] : new ParaFmt();
            T.Insert(s, ins);
            CF.InsertRange(s, Enumerable.Repeat(fmt, ins.Length));
            PF.InsertRange(s, ins.Select(ch => IsMarkChar(ch) ? pf.Clone() : null));
            Shift(s, s, ins.Length);
        }

        void Shift(int s, int e, int insLen)
        {
            version++;
            int delta = insLen - (e - s);
            live.RemoveAll(w => !w.IsAlive);
            foreach (var w in live)
            {
                var r = (Range)w.Target;
                if (r == null) continue;
                r.s = r.s <= s ? r.s : (r.s >= e ? r.s + delta : s);
                r.e = r.e <= s ? r.e : (r.e >= e ? r.e + delta : s);
            }
            Tables.RemoveAll(t => t.R.e <= t.R.s);
            Fields.RemoveAll(f => f.R.e <= f.R.s);
            if (IsMain) Doc.SectionList.RemoveAll(x => x.Break != null && x.Break.e <= x.Break.s);
        }

        /// <summary>Sets one character property on [s, e).</summary>
        internal void SetChars(int s, int e, Action<CharFmt> set)
        {
            CharFmt prev = null, made = null;
            for (int i = s; i < e && i < T.Length; i++)
            {
                if (!ReferenceEquals(CF[i], prev)) { prev = CF[i]; made = prev.Clone(); set(made); }
                CF[i] = made;
            }
        }

        internal void SetParas(int s, int e, Action<ParaFmt> set)
        {
            foreach (int k in ParasIn(s, e).ToList()) set(PF[Marks[k]]);
        }

        internal Table TableAt(int pos)
        {
            return Tables.FirstOrDefault(t => pos >= t.R.s && pos < t.R.e);
        }
    }
}
