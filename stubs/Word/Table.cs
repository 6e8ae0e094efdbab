// Stands in for Microsoft Word's object model: Tables, Table, Rows/Row, Columns/Column, Cell and
// Cells. A table lives in the story text as Word keeps it: each cell ends in a cell mark, each row
// in a row mark; the table object holds what Word keeps beside the text (widths, borders, padding).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace WordStub
{
    public class Tables : Coll<Table>
    {
        readonly Story S;
        internal Tables(Story s, Func<IList<Table>> src) : base(src) { S = s; }

        public Table Add(Range Range, int NumRows, int NumColumns, object DefaultTableBehavior = null, object AutoFitBehavior = null)
        {
            var st = Range.S;
            if (Range.e > Range.s) st.Replace(Range.s, Range.e, "");
            int p = Range.s;
            if (p > 0 && !st.IsMark(p - 1)) p = st.Replace(p, p, "\r") + 1;
            string row = new string(Story.Cell, NumColumns) + Story.RowEnd;
            string text = string.Concat(Enumerable.Repeat(row, NumRows));
            int at = st.Replace(p, p, text);
            var t = new Table(new Range(st, at, at + text.Length));
            t.Borders.Enable = V.Given(DefaultTableBehavior) && V.I(DefaultTableBehavior) == 0 ? 0 : 1;
            if (V.Given(AutoFitBehavior)) t.AutoFitBehavior(AutoFitBehavior);
            st.Tables.Add(t);
            Range.s = at; Range.e = at + text.Length;
            return t;
        }
    }

    public class Table
    {
        internal readonly Range R;
        internal readonly Dictionary<int, int[]> BorderSet = new Dictionary<int, int[]>();
        internal int RowAlign; // wdAlignRowLeft 0, Center 1, Right 2
        internal readonly List<float[]> ColPrefs = new List<float[]>(); // {PreferredWidthType, PreferredWidth}
        internal readonly Dictionary<Range, Dictionary<string, object>> MarkProps = new Dictionary<Range, Dictionary<string, object>>();
        internal Table(Range r) { R = r; }
        internal Story S { get { return R.S; } }

        /// <summary>Rows as (start, cell mark positions, row mark position).</summary>
        internal List<Tuple<int, List<int>, int>> Grid()
        {
            var rows = new List<Tuple<int, List<int>, int>>();
            int start = R.s; var cells = new List<int>();
            for (int i = R.s; i < R.e; i++)
            {
                if (S.T[i] == Story.Cell) cells.Add(i);
                else if (S.T[i] == Story.RowEnd) { rows.Add(Tuple.Create(start, cells, i)); start = i + 1; cells = new List<int>(); }
            }
            return rows;
        }

        internal object GetMark(int pos, string name, object dflt)
        {
            foreach (var kv in MarkProps) if (kv.Key.s == pos && kv.Key.e > pos && kv.Value.ContainsKey(name)) return kv.Value[name];
            return dflt;
        }
        internal void SetMark(int pos, string name, object v)
        {
            var key = MarkProps.Keys.FirstOrDefault(k => k.s == pos && k.e > pos);
            if (key == null) MarkProps[key = new Range(S, pos, pos + 1)] = new Dictionary<string, object>();
            MarkProps[key][name] = v;
        }

        internal IEnumerable<Cell> AllCells()
        {
            var g = Grid();
            for (int r = 0; r < g.Count; r++) for (int c = 0; c < g[r].Item2.Count; c++) yield return new Cell(this, r + 1, c + 1);
        }
        internal Cell CellAt(int pos)
        {
            var g = Grid();
            for (int r = 0; r < g.Count; r++)
                for (int c = 0; c < g[r].Item2.Count; c++)
                    if (pos <= g[r].Item2[c]) return new Cell(this, r + 1, c + 1);
            return null;
        }

        public Cell Cell(int Row, int Column)
        {
            var g = Grid();
            if (Row < 1 || Row > g.Count || Column < 1 || Column > g[Row - 1].Item2.Count)
                throw new ArgumentOutOfRangeException("Row", "The requested member of the collection does not exist.");
            return new Cell(this, Row, Column);
        }
        public Range Range { get { return new Range(S, R.s, R.e); } }
        public Rows Rows { get { return new Rows(this); } }
        public Columns Columns { get { return new Columns(this); } }
        public Borders Borders { get { return new Borders(() => BorderSet, a => a(BorderSet)); } }
        /// <summary>
        /// Always 1 in this stub, whereas Word reports how deeply a table sits inside the cells of
        /// other tables.
        /// </summary>
        public int NestingLevel { get { return 1; } }
        public bool Uniform { get { return Grid().Select(x => x.Item2.Count).Distinct().Count() <= 1; } }

        public object AllowAutoFit { get; set; } = true;
        public object PreferredWidthType { get; set; } = 1; // wdPreferredWidthAuto
        public object PreferredWidth { get; set; } = 0f;
        public object TopPadding { get; set; } = 0f;
        public object BottomPadding { get; set; } = 0f;
        public object LeftPadding { get; set; } = 5.4f;
        public object RightPadding { get; set; } = 5.4f;
        public object Style { get; set; }

        /// <summary>wdAutoFitFixed 0, wdAutoFitContent 1, wdAutoFitWindow 2.</summary>
        public void AutoFitBehavior(object Behavior)
        {
            int b = V.I(Behavior);
            AllowAutoFit = b != 0;
            if (b == 2) { PreferredWidthType = 2; PreferredWidth = 100f; }
            if (b == 1) { PreferredWidthType = 1; PreferredWidth = 0f; }
        }

        internal float[] Col(int i)
        {
            while (ColPrefs.Count < i) ColPrefs.Add(new float[] { 1, 0 });
            return ColPrefs[i - 1];
        }

        public void Delete() { S.Remove(R.s, R.e); S.Tables.Remove(this); }
    }

    public class Rows : IEnumerable
    {
        readonly Table t;
        internal Rows(Table t) { this.t = t; }
        public int Count { get { return t.Grid().Count; } }
        [System.Runtime.CompilerServices.IndexerName("_Default")]
        public Row this[int Index] { get { return Item(Index); } }
        public Row Item(int Index)
        {
            if (Index < 1 || Index > Count) throw new ArgumentOutOfRangeException("Index", "The requested member of the collection does not exist.");
            return new Row(t, Index);
        }
        public Row First { get { return Item(1); } }
        public Row Last { get { return Item(Count); } }
        public IEnumerator GetEnumerator() { for (int i = 1; i <= Count; i++) yield return new Row(t, i); }

        /// <summary>Adds a row with as many cells as its neighbour, before BeforeRow or at the end.</summary>
        public Row Add(object BeforeRow = null)
        {
            var g = t.Grid();
            var before = BeforeRow as Row;
            int idx = before != null ? before.Index : g.Count + 1;
            var model = g[Math.Min(idx, g.Count) - 1];
            string text = new string(Story.Cell, model.Item2.Count) + Story.RowEnd;
            int at = idx <= g.Count ? g[idx - 1].Item1 : t.R.e;
            t.S.Replace(at, at, text);
            if (idx > g.Count) t.R.e = at + text.Length;
            return new Row(t, idx);
        }

        public object Alignment { get { return t.RowAlign; } set { t.RowAlign = V.I(value); } }
        public object AllowBreakAcrossPages
        {
            get { return this.Cast<Row>().All(r => V.On(r.AllowBreakAcrossPages)) ? -1 : 0; }
            set { foreach (Row r in this) r.AllowBreakAcrossPages = value; }
        }
        public object HeadingFormat
        {
            get { return this.Cast<Row>().All(r => V.On(r.HeadingFormat)) ? -1 : 0; }
            set { foreach (Row r in this) r.HeadingFormat = value; }
        }
    }

    public class Row
    {
        readonly Table t;
        internal Row(Table t, int index) { this.t = t; Index = index; }
        public int Index { get; }
        int Mark { get { return t.Grid()[Index - 1].Item3; } }
        public Range Range { get { var g = t.Grid()[Index - 1]; return new Range(t.S, g.Item1, g.Item3 + 1); } }
        public Coll<Cell> Cells { get { return new Coll<Cell>(() => Enumerable.Range(1, t.Grid()[Index - 1].Item2.Count).Select(c => new Cell(t, Index, c)).ToList()); } }
        public object HeadingFormat { get { return V.On(t.GetMark(Mark, "HeadingFormat", false)) ? -1 : 0; } set { t.SetMark(Mark, "HeadingFormat", V.On(value)); } }
        public object AllowBreakAcrossPages { get { return V.On(t.GetMark(Mark, "AllowBreak", true)) ? -1 : 0; } set { t.SetMark(Mark, "AllowBreak", V.On(value)); } }
        public void Delete() { var g = t.Grid()[Index - 1]; t.S.Remove(g.Item1, g.Item3 + 1); }
    }

    public class Columns : IEnumerable
    {
        readonly Table t;
        internal Columns(Table t) { this.t = t; }
        public int Count { get { return t.Grid().Select(r => r.Item2.Count).DefaultIfEmpty(0).Max(); } }
        [System.Runtime.CompilerServices.IndexerName("_Default")]
        public Column this[int Index] { get { return Item(Index); } }
        public Column Item(int Index)
        {
            if (Index < 1 || Index > Count) throw new ArgumentOutOfRangeException("Index", "The requested member of the collection does not exist.");
            return new Column(t, Index);
        }
        public IEnumerator GetEnumerator() { for (int i = 1; i <= Count; i++) yield return new Column(t, i); }
        public object PreferredWidthType { get { return Item(1).PreferredWidthType; } set { foreach (Column c in this) c.PreferredWidthType = value; } }
        public object PreferredWidth { get { return Item(1).PreferredWidth; } set { foreach (Column c in this) c.PreferredWidth = value; } }
    }

    public class Column
    {
        readonly Table t;
        internal Column(Table t, int index) { this.t = t; Index = index; }
        public int Index { get; }
        public object PreferredWidthType { get { return (int)t.Col(Index)[0]; } set { t.Col(Index)[0] = V.I(value); } }
        public object PreferredWidth { get { return t.Col(Index)[1]; } set { t.Col(Index)[1] = Convert.ToSingle(value); } }
        public object Width
        {
            // Reads back the stored preferred width, so a column never given one reads 0, whereas
            // Word reports the column's laid-out width in points.
            get { return t.Col(Index)[1]; }
            set { t.Col(Index)[0] = 3; t.Col(Index)[1] = Convert.ToSingle(value); }
        }
        public Coll<Cell> Cells { get { return new Coll<Cell>(() => t.AllCells().Where(c => c.ColumnIndex == Index).ToList()); } }
    }

    public class Cell
    {
        readonly Table t;
        internal Cell(Table t, int row, int col) { this.t = t; RowIndex = row; ColumnIndex = col; }
        public int RowIndex { get; }
        public int ColumnIndex { get; }
        int Mark { get { return t.Grid()[RowIndex - 1].Item2[ColumnIndex - 1]; } }
        public Range Range
        {
            get
            {
                var g = t.Grid()[RowIndex - 1];
                int start = ColumnIndex == 1 ? g.Item1 : g.Item2[ColumnIndex - 2] + 1;
                return new Range(t.S, start, g.Item2[ColumnIndex - 1] + 1);
            }
        }
        public object VerticalAlignment { get { return t.GetMark(Mark, "VAlign", 0); } set { t.SetMark(Mark, "VAlign", V.I(value)); } }
        public object PreferredWidthType { get { return t.Col(ColumnIndex)[0]; } set { t.Col(ColumnIndex)[0] = V.I(value); } }
        public object PreferredWidth { get { return t.Col(ColumnIndex)[1]; } set { t.Col(ColumnIndex)[1] = Convert.ToSingle(value); } }
        public Cell Next { get { var all = t.AllCells().ToList(); int i = all.FindIndex(c => c.RowIndex == RowIndex && c.ColumnIndex == ColumnIndex); return i + 1 < all.Count ? all[i + 1] : null; } }
    }
}
