// Stands in for Microsoft Word's object model: Document and its parts (Sections, PageSetup,
// HeadersFooters, PageNumbers, Fields, Comments, Revisions, Styles, TablesOfContents,
// BuiltInDocumentProperties), with page figures from a plain layout estimate.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace WordStub
{
    public class Document
    {
        internal readonly Application App;
        internal readonly Story Main;
        internal readonly List<Section> SectionList = new List<Section>();
        internal readonly Styles StyleList;
        internal readonly List<Comment> CommentList = new List<Comment>();
        internal readonly List<Revision> RevisionList = new List<Revision>();
        internal readonly List<TableOfContents> TocList = new List<TableOfContents>();
        internal readonly Dictionary<string, object> Props = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        internal readonly Selection Sel;
        internal readonly Layout Layout;
        internal string path, name;
        static int counter;

        internal Document(Application app)
        {
            App = app;
            StyleList = new Styles(this);
            SectionList.Add(new Section(this, null));
            Main = new Story(this, true);
            Sel = new Selection(Main);
            Layout = new Layout(this);
            Window = new Window(this);
            name = "Document" + (++counter);
            foreach (var k in DocumentProperties.Names) Props[k] = "";
        }

        public Application Application { get { return App; } }
        public string Name { get { return name; } }
        public string FullName { get { return path ?? name; } }
        public string Path { get { return path == null ? "" : System.IO.Path.GetDirectoryName(path); } }
        public bool Saved { get; set; }
        public bool ReadOnly { get; internal set; }
        public Window Window { get; }
        public Window ActiveWindow { get { return Window; } }

        public Range Content { get { return new Range(Main, 0, Main.Length); } }
        public Range Range(object Start = null, object End = null)
        {
            return new Range(Main, V.Given(Start) ? V.I(Start) : 0, V.Given(End) ? V.I(End) : Main.Length);
        }
        public Paragraphs Paragraphs { get { return Content.Paragraphs; } }
        public Coll<Range> Characters { get { return Content.Characters; } }
        public Coll<Range> Words { get { return Content.Words; } }
        public Tables Tables { get { return new Tables(Main, () => Main.Tables.OrderBy(t => t.R.s).ToList()); } }
        public Coll<Section> Sections { get { return new Coll<Section>(() => SectionList); } }
        public PageSetup PageSetup { get { return new PageSetup(SectionList); } }
        public Fields Fields { get { return new Fields(this, () => Main.Fields.OrderBy(f => f.R.s).ToList()); } }
        public Comments Comments { get { return new Comments(this); } }
        public Styles Styles { get { return StyleList; } }
        public TablesOfContents TablesOfContents { get { return new TablesOfContents(this); } }
        public Coll<object> InlineShapes { get { return Content.InlineShapes; } }
        public DocumentProperties BuiltInDocumentProperties { get { return new DocumentProperties(this); } }
        public Coll<Revision> Revisions { get { return new Coll<Revision>(() => RevisionList); } }
        public object TrackRevisions { get; set; } = false;
        internal bool Tracking { get { return V.On(TrackRevisions); } }

        /// <summary>
        /// This and RejectAllRevisions only empty the revision list and leave the story text
        /// untouched, whereas Word removes the text of accepted deletions and of rejected
        /// insertions.
        /// </summary>
        public void AcceptAllRevisions() { RevisionList.Clear(); }
        public void RejectAllRevisions() { RevisionList.Clear(); }
        public void DeleteAllComments() { CommentList.Clear(); }
        public void Activate() { App.Active = this; }
        /// <summary>
        /// Has no effect, since Layout recomputes the page figures on every read anyway.
        /// </summary>
        public void Repaginate() { }
        /// <summary>
        /// Has no effect here, whereas Word empties the document's undo list.
        /// </summary>
        public void UndoClear() { }

        /// <summary>wdStatisticWords 0, Lines 1, Pages 2, Characters 3, Paragraphs 4,
        /// CharactersWithSpaces 5.</summary>
        public int ComputeStatistics(int Statistic, object IncludeFootnotesAndEndnotes = null)
        {
            string text = new string(Main.T.ToString().Select(c => c == Story.Cell || c == Story.RowEnd ? '\r' : c).ToArray());
            switch (Statistic)
            {
                case 0: return text.Split(new[] { ' ', '\r', '\t', '\v', '\f', '\u00a0' }, StringSplitOptions.RemoveEmptyEntries).Length;
                // Lines and pages come from the Layout estimate, so they can differ from what Word
                // reports for the same text.
                case 1: return Layout.Lines;
                case 2: return Layout.Pages;
                case 3: return text.Count(c => !char.IsWhiteSpace(c) && c != '\u00a0');
                case 4: return text.Split('\r').Count(p => p.Trim().Length > 0);
                case 5: return text.Count(c => c != '\r' && c != '\f' && c != '\v');
                default: return 0;
            }
        }

        /// <summary>wdGoToSection 0, wdGoToPage 1, wdGoToTable 2; Which wdGoToAbsolute/First 1,
        /// Last -1, Next 2, Previous 3.</summary>
        public Range GoTo(object What = null, object Which = null, object Count = null, object Name = null)
        {
            int what = V.Given(What) ? V.I(What) : 1, which = V.Given(Which) ? V.I(Which) : 1;
            int n = V.Given(Count) ? V.I(Count) : 1;
            List<int> starts = what == 0 ? SectionList.Select(s => s.StartPos).ToList()
                : what == 2 ? Main.Tables.Select(t => t.R.s).OrderBy(x => x).ToList()
                : Layout.PageStarts;
            if (starts.Count == 0) return new Range(Main, Sel.s, Sel.s);
            int cur = starts.Count(p => p <= Sel.s);
            int idx = which == -1 ? starts.Count : which == 2 ? cur + n : which == 3 ? cur - n : n;
            idx = Math.Max(1, Math.Min(idx, starts.Count));
            return new Range(Main, starts[idx - 1], starts[idx - 1]);
        }

        internal Section SectionAt(int pos)
        {
            foreach (var s in SectionList) if (s.Break == null || pos <= s.Break.s) return s;
            return SectionList.Last();
        }

        /// <summary>
        /// With SaveChanges omitted or set to wdPromptToSaveChanges -2, Word would ask the user;
        /// here nothing is saved. A document with no path is closed unsaved even with -1, where
        /// Word would show Save As.
        /// </summary>
        public void Close(object SaveChanges = null, object OriginalFormat = null, object RouteDocument = null)
        {
            // wdSaveChanges -1 saves, wdDoNotSaveChanges 0 does not.
            if (V.Given(SaveChanges) && V.I(SaveChanges) == -1 && path != null) Save();
            App.Docs.Remove(this);
            if (App.Active == this) App.Active = App.Docs.LastOrDefault();
        }

        public void Save()
        {
            // Word would open the Save As dialog for a document never saved; this stub throws
            // instead.
            if (path == null) throw new COMException("The document has no file name; use SaveAs2.");
            SaveAs2(path);
        }

        /// <summary>wdFormatDocument 0, wdFormatText 2, wdFormatUnicodeText 7, wdFormatXMLDocument
        /// 12, wdFormatDocumentDefault 16, wdFormatPDF 17.</summary>
        public void SaveAs2(object FileName = null, object FileFormat = null, object LockComments = null, object Password = null,
            object AddToRecentFiles = null, object WritePassword = null, object ReadOnlyRecommended = null,
            object EmbedTrueTypeFonts = null, object SaveNativePictureFormat = null, object SaveFormsData = null,
            object SaveAsAOCELetter = null, object Encoding = null, object InsertLineBreaks = null,
            object AllowSubstitutions = null, object LineEnding = null, object AddBiDiMarks = null, object CompatibilityMode = null)
        {
            string file = System.IO.Path.GetFullPath(V.Given(FileName) ? Convert.ToString(FileName) : FullName);
            int fmt = V.Given(FileFormat) ? V.I(FileFormat) : 16;
            if (fmt == 17) { Pdf.Write(this, file); return; }
            // Both text formats go through File.WriteAllText, which writes UTF-8 without a byte
            // order mark, while Word writes wdFormatUnicodeText 7 as UTF-16.
            if (fmt == 2 || fmt == 7) File.WriteAllText(file, Main.TextOf(0, Main.Length).Replace("\r\a", "\t").Replace("\r", Environment.NewLine));
            else Docx.Save(this, file);
            path = file; name = System.IO.Path.GetFileName(file); Saved = true;
        }

        public void SaveAs(object FileName = null, object FileFormat = null, object LockComments = null, object Password = null,
            object AddToRecentFiles = null, object WritePassword = null, object ReadOnlyRecommended = null,
            object EmbedTrueTypeFonts = null, object SaveNativePictureFormat = null, object SaveFormsData = null,
            object SaveAsAOCELetter = null, object Encoding = null, object InsertLineBreaks = null,
            object AllowSubstitutions = null, object LineEnding = null, object AddBiDiMarks = null)
        {
            // Passes on only FileName and FileFormat; the password, encoding and all other
            // arguments are dropped, where Word would apply them.
            SaveAs2(FileName, FileFormat);
        }

        /// <summary>wdExportFormatPDF 17; XPS (18) is not made by the stand-in.</summary>
        public void ExportAsFixedFormat(string OutputFileName, int ExportFormat, object OpenAfterExport = null, object OptimizeFor = null,
            object Range = null, object From = null, object To = null, object Item = null, object IncludeDocProps = null,
            object KeepIRM = null, object CreateBookmarks = null, object DocStructureTags = null,
            object BitmapMissingFonts = null, object UseISO19005_1 = null, object FixedFormatExtClassPtr = null)
        {
            if (ExportFormat != 17) throw new COMException("Only PDF export is available.");
            // Range, From, To, Item and the other options are ignored, so the whole document is
            // always written.
            Pdf.Write(this, System.IO.Path.GetFullPath(OutputFileName));
        }
    }

    public class Section
    {
        internal readonly Document D;
        internal Range Break; // the section break that ends it; null for the last section
        internal float Top = 72, Bottom = 72, Left = 72, Right = 72, W = 612, H = 792, HeaderDist = 36, FooterDist = 36;
        internal int Orient, Start = 2;
        internal bool DiffFirst, OddEven, Restart;
        internal int StartNum = 1;
        internal readonly HeaderFooter[] Hdr = new HeaderFooter[3], Ftr = new HeaderFooter[3];

        internal Section(Document d, Section like)
        {
            D = d;
            if (like != null)
            {
                Top = like.Top; Bottom = like.Bottom; Left = like.Left; Right = like.Right; W = like.W; H = like.H;
                HeaderDist = like.HeaderDist; FooterDist = like.FooterDist; Orient = like.Orient; DiffFirst = like.DiffFirst; OddEven = like.OddEven;
            }
            for (int i = 0; i < 3; i++) { Hdr[i] = new HeaderFooter(this, i + 1, true); Ftr[i] = new HeaderFooter(this, i + 1, false); }
        }

        public int Index { get { return D.SectionList.IndexOf(this) + 1; } }
        internal Section Prev { get { int i = D.SectionList.IndexOf(this); return i > 0 ? D.SectionList[i - 1] : null; } }
        internal int StartPos { get { var p = Prev; return p == null ? 0 : p.Break.e; } }
        internal int EndPos { get { return Break != null ? Break.e : D.Main.Length; } }
        internal bool Overlaps(int s, int e) { return s < EndPos && Math.Max(e, s + 1) > StartPos; }
        public Range Range { get { return new Range(D.Main, StartPos, EndPos); } }
        public PageSetup PageSetup { get { return new PageSetup(new[] { this }); } }
        public HeadersFooters Headers { get { return new HeadersFooters(Hdr); } }
        public HeadersFooters Footers { get { return new HeadersFooters(Ftr); } }
    }

    /// <summary>Page setup of one section, or of all of them (Document.PageSetup): reads give
    /// 9999999 where sections differ.</summary>
    public class PageSetup
    {
        readonly IList<Section> secs;
        internal PageSetup(IList<Section> secs) { this.secs = secs; }
        object G(Func<Section, object> f) { var v = secs.Select(f).Distinct().ToList(); return v.Count == 1 ? v[0] : (object)V.Mixed; }
        void S(Action<Section> a) { foreach (var s in secs) a(s); }
        static float F(object v) { return Convert.ToSingle(v); }

        public object TopMargin { get { return G(s => s.Top); } set { S(s => s.Top = F(value)); } }
        public object BottomMargin { get { return G(s => s.Bottom); } set { S(s => s.Bottom = F(value)); } }
        public object LeftMargin { get { return G(s => s.Left); } set { S(s => s.Left = F(value)); } }
        public object RightMargin { get { return G(s => s.Right); } set { S(s => s.Right = F(value)); } }
        public object PageWidth { get { return G(s => s.W); } set { S(s => s.W = F(value)); } }
        public object PageHeight { get { return G(s => s.H); } set { S(s => s.H = F(value)); } }
        public object HeaderDistance { get { return G(s => s.HeaderDist); } set { S(s => s.HeaderDist = F(value)); } }
        public object FooterDistance { get { return G(s => s.FooterDist); } set { S(s => s.FooterDist = F(value)); } }
        /// <summary>
        /// Always reads 0 and drops assignments, unlike Word, which stores a gutter width for each
        /// section.
        /// </summary>
        public object Gutter { get { return 0f; } set { } }
        public object SectionStart { get { return G(s => s.Start); } set { S(s => s.Start = V.I(value)); } }
        public object DifferentFirstPageHeaderFooter { get { return G(s => s.DiffFirst ? -1 : 0); } set { S(s => s.DiffFirst = V.On(value)); } }
        public object OddAndEvenPagesHeaderFooter { get { return G(s => s.OddEven ? -1 : 0); } set { S(s => s.OddEven = V.On(value)); } }

        /// <summary>wdOrientPortrait 0, wdOrientLandscape 1; turning the page swaps its sides.</summary>
        public object Orientation
        {
            get { return G(s => s.Orient); }
            set
            {
                int o = V.I(value);
                S(s => { if (s.Orient != o) { float w = s.W; s.W = s.H; s.H = w; s.Orient = o; } });
            }
        }

        static readonly Dictionary<int, float[]> Papers = new Dictionary<int, float[]>
        {
            { 7, new[] { 595.3f, 841.9f } }, { 2, new[] { 612f, 792f } }, { 8, new[] { 841.9f, 1190.55f } },
            { 9, new[] { 419.55f, 595.3f } }, { 4, new[] { 612f, 1008f } },
        };

        /// <summary>wdPaperA4 7, Letter 2, A3 8, A5 9, Legal 4, Custom 41.</summary>
        public object PaperSize
        {
            get
            {
                return G(s =>
                {
                    float a = Math.Min(s.W, s.H), b = Math.Max(s.W, s.H);
                    foreach (var kv in Papers) if (Math.Abs(kv.Value[0] - a) < 1 && Math.Abs(kv.Value[1] - b) < 1) return kv.Key;
                    return 41;
                });
            }
            set
            {
                float[] p;
                if (!Papers.TryGetValue(V.I(value), out p)) return;
                S(s => { if (s.Orient == 1) { s.W = p[1]; s.H = p[0]; } else { s.W = p[0]; s.H = p[1]; } });
            }
        }
    }

    public class HeadersFooters : IEnumerable
    {
        readonly HeaderFooter[] items;
        internal HeadersFooters(HeaderFooter[] items) { this.items = items; }
        /// <summary>wdHeaderFooterPrimary 1, FirstPage 2, EvenPages 3.</summary>
        [System.Runtime.CompilerServices.IndexerName("_Default")]
        public HeaderFooter this[int Index] { get { return Item(Index); } }
        public HeaderFooter Item(int Index) { return items[Index - 1]; }
        public int Count { get { return 3; } }
        public IEnumerator GetEnumerator() { return items.GetEnumerator(); }
    }

    public class HeaderFooter
    {
        internal readonly Section Sec;
        public bool IsHeader { get; }
        internal Story Own;
        internal bool Linked;
        internal HeaderFooter(Section sec, int index, bool header) { Sec = sec; Index = index; IsHeader = header; Linked = sec.D.SectionList.Count > 0; }

        public int Index { get; }
        /// <summary>
        /// Assignments are ignored here, though Word's Exists is read/write; the value follows only
        /// the section's first-page and odd/even options.
        /// </summary>
        public bool Exists { get { return Index == 1 || (Index == 2 ? Sec.DiffFirst : Sec.OddEven); } set { } }
        internal HeaderFooter Source
        {
            get
            {
                var p = Sec.Prev;
                if (Linked && p != null) return (IsHeader ? p.Hdr : p.Ftr)[Index - 1].Source;
                return this;
            }
        }
        internal Story Story { get { var src = Source; return src.Own ?? (src.Own = new Story(Sec.D, false)); } }
        public Range Range { get { var st = Story; return new Range(st, 0, st.Length); } }

        /// <summary>Unlinking keeps a copy of what the previous section shows, as Word does.</summary>
        public object LinkToPrevious
        {
            get { return Linked && Sec.Prev != null ? -1 : 0; }
            set
            {
                bool v = V.On(value);
                if (!v && Linked && Sec.Prev != null)
                {
                    var from = Story; Own = new Story(Sec.D, false);
                    Own.T.Clear(); Own.CF.Clear(); Own.PF.Clear();
                    for (int i = 0; i < from.Length; i++) { Own.T.Append(from.T[i]); Own.CF.Add(from.CF[i]); Own.PF.Add(from.PF[i]?.Clone()); }
                }
                Linked = v;
            }
        }
        public PageNumbers PageNumbers { get { return new PageNumbers(Sec); } }
    }

    public class PageNumbers
    {
        readonly Section s;
        internal PageNumbers(Section s) { this.s = s; }
        public object RestartNumberingAtSection { get { return s.Restart; } set { s.Restart = V.On(value); } }
        public object StartingNumber { get { return s.StartNum; } set { s.StartNum = V.I(value); } }
        /// <summary>
        /// Stored only; nothing here reads it, whereas Word formats page numbers by it.
        /// </summary>
        public int NumberStyle { get; set; }
    }

    public class Field
    {
        internal readonly Range R;
        internal Field(Range r, int type) { R = r; Type = type; }
        public int Type { get; }
        /// <summary>
        /// Code and Result give the same range, holding the code text such as PAGE; in Word, Result
        /// holds the computed value, e.g. the page number, apart from the code.
        /// </summary>
        public Range Code { get { return new Range(R.S, R.s, R.e); } }
        public Range Result { get { return new Range(R.S, R.s, R.e); } }
        public bool Locked { get; set; }
        /// <summary>
        /// Reports success without computing anything, so the story keeps showing the code text.
        /// </summary>
        public bool Update() { return true; }
        public void Delete() { R.S.Replace(R.s, R.e, ""); }
        internal string CodeText { get { return R.S.T.ToString(R.s, R.e - R.s); } }
    }

    public class Fields : Coll<Field>
    {
        readonly Document d;
        internal Fields(Document d, Func<IList<Field>> src) : base(src) { this.d = d; }
        internal static readonly Dictionary<int, string> Codes = new Dictionary<int, string>
        { { 33, "PAGE" }, { 26, "NUMPAGES" }, { 31, "DATE" }, { 32, "TIME" }, { 65, "SECTIONPAGES" }, { 13, "TOC" }, { 88, "HYPERLINK" } };

        /// <summary>Puts a field in place of Range; its code (e.g. PAGE for wdFieldPage 33) is
        /// what the story text shows.</summary>
        public Field Add(Range Range, object Type = null, object Text = null, object PreserveFormatting = null)
        {
            int type = V.Given(Type) ? V.I(Type) : -1;
            string code;
            if (!Codes.TryGetValue(type, out code)) code = "";
            if (V.Given(Text)) code = (code + " " + Convert.ToString(Text)).Trim();
            var st = Range.S;
            int at = st.Replace(Range.s, Range.e, code);
            var f = new Field(new Range(st, at, at + code.Length), type);
            st.Fields.Add(f);
            Range.s = at; Range.e = at + code.Length;
            return f;
        }
        public int Update() { return 0; }
    }

    public class Comment
    {
        internal readonly Range ScopeR;
        internal readonly Story Body;
        internal Comment(Document d, Range scope, string text)
        {
            ScopeR = scope; Body = new Story(d, false);
            Body.Replace(0, 0, text ?? "");
        }
        public Range Scope { get { return new Range(ScopeR.S, ScopeR.s, ScopeR.e); } }
        public Range Range { get { return new Range(Body, 0, Body.Length - 1); } }
        /// <summary>
        /// A fixed default, where Word takes the author from the user's name setting.
        /// </summary>
        public string Author { get; set; } = "Word";
        public string Initial { get; set; } = "W";
        public DateTime Date { get; set; } = DateTime.Now;
        public void Delete() { ScopeR.S.Doc.CommentList.Remove(this); }
    }

    public class Comments : Coll<Comment>
    {
        readonly Document d;
        internal Comments(Document d) : base(() => d.CommentList.OrderBy(c => c.ScopeR.s).ToList()) { this.d = d; }
        public Comment Add(Range Range, object Text = null)
        {
            var c = new Comment(d, new Range(Range.S, Range.s, Range.e), V.Given(Text) ? Convert.ToString(Text) : "");
            d.CommentList.Add(c);
            return c;
        }
    }

    public class Revision
    {
        internal readonly Range R;
        internal Revision(Range r, int type) { R = r; Type = type; }
        /// <summary>wdRevisionInsert 1, wdRevisionDelete 2.</summary>
        public int Type { get; }
        public Range Range { get { return new Range(R.S, R.s, R.e); } }
        /// <summary>
        /// Accept and Reject only drop the revision from the list and leave its text as is, unlike
        /// Word.
        /// </summary>
        public void Accept() { R.S.Doc.RevisionList.Remove(this); }
        public void Reject() { R.S.Doc.RevisionList.Remove(this); }
    }

    public class Style
    {
        internal readonly Document D;
        internal CharFmt CF = new CharFmt();
        internal ParaFmt PF = new ParaFmt();
        internal string Id;
        internal Style(Document d, string name, int type) { D = d; NameLocal = name; Type = type; }
        public string NameLocal { get; set; }
        /// <summary>wdStyleTypeParagraph 1, Character 2, Table 3.</summary>
        public int Type { get; }
        /// <summary>
        /// Stored only: EffChar and EffPara fall back to Normal and then to the base formats, never
        /// through BaseStyle as Word's style inheritance does.
        /// </summary>
        public object BaseStyle { get; set; } = "";
        public bool BuiltIn { get; internal set; }
        public Font Font { get { return new Font(sel => EffChar(sel), a => a(CF)); } }
        public ParagraphFormat ParagraphFormat { get { return new ParagraphFormat(this); } }
        internal object EffChar(Func<CharFmt, object> sel)
        {
            return sel(CF) ?? (this != D.StyleList.Normal ? sel(D.StyleList.Normal.CF) : null) ?? sel(CharFmt.Base);
        }
        internal object EffPara(Func<ParaFmt, object> sel)
        {
            return sel(PF) ?? (this != D.StyleList.Normal ? sel(D.StyleList.Normal.PF) : null) ?? sel(ParaFmt.Base);
        }
        public override string ToString() { return NameLocal; }
    }

    /// <summary>Styles by name or by Word's negative built-in id (wdStyleNormal -1, Heading 1..9
    /// -2..-10, TOC 1..9 -20..-28 and a few more).</summary>
    public class Styles : Coll<Style>
    {
        readonly Document d;
        internal readonly List<Style> List = new List<Style>();
        /// <summary>
        /// Only these built-ins and Heading and TOC 1 to 9 exist here; Word knows many more
        /// built-in ids, which here fall through to base.Item.
        /// </summary>
        internal static readonly Dictionary<int, string> BuiltIn = new Dictionary<int, string>
        { { -1, "Normal" }, { -32, "Header" }, { -33, "Footer" }, { -63, "Title" }, { -75, "Subtitle" }, { -66, "Default Paragraph Font" }, { -155, "Table Grid" }, { -180, "List Paragraph" } };
        static Styles()
        {
            for (int i = 1; i <= 9; i++) { BuiltIn[-1 - i] = "Heading " + i; BuiltIn[-19 - i] = "TOC " + i; }
        }

        internal Styles(Document d) : base(null)
        {
            this.d = d; Src = () => List;
            foreach (var kv in BuiltIn.OrderByDescending(k => k.Key))
            {
                var st = new Style(d, kv.Value, kv.Value == "Default Paragraph Font" ? 2 : kv.Value == "Table Grid" ? 3 : 1) { BuiltIn = true };
                List.Add(st);
            }
            var n = Normal;
            n.CF = new CharFmt { Name = "Calibri", Size = 11 };
            n.PF = new ParaFmt { SpaceAfter = 8, LineSpacingRule = 5, LineSpacing = 12.95f };
            for (int i = 1; i <= 9; i++)
            {
                var h = FindName("Heading " + i);
                h.CF = new CharFmt { Bold = true, Size = i == 1 ? 16 : i == 2 ? 13 : 12 };
                h.PF = new ParaFmt { Style = null, OutlineLevel = i, KeepWithNext = true, SpaceBefore = i == 1 ? 12 : 2, SpaceAfter = 0 };
                FindName("TOC " + i).PF = new ParaFmt { LeftIndent = 11 * (i - 1), SpaceAfter = 5 };
            }
        }

        internal Style Normal { get { return List[0]; } }
        internal Style FindName(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            return List.FirstOrDefault(s => string.Equals(s.NameLocal, name, StringComparison.OrdinalIgnoreCase))
                ?? List.FirstOrDefault(s => string.Equals(s.Id, name, StringComparison.OrdinalIgnoreCase));
        }

        public override Style Item(object Index)
        {
            if (Index is Style) return (Style)Index;
            if (Index is string)
            {
                var s = FindName((string)Index);
                if (s == null) throw new COMException("The requested member of the collection does not exist.");
                return s;
            }
            int i = Convert.ToInt32(Index);
            string name;
            if (i < 0 && BuiltIn.TryGetValue(i, out name)) return FindName(name);
            return base.Item(i);
        }
        internal Style Resolve(object v) { return Item(v); }

        public Style Add(string Name, object Type = null)
        {
            if (FindName(Name) != null) throw new COMException("This style name already exists.");
            var s = new Style(d, Name, V.Given(Type) ? V.I(Type) : 1);
            List.Add(s);
            return s;
        }
    }

    public class TableOfContents
    {
        internal readonly Range R;
        internal int Upper = 1, Lower = 3;
        internal bool ByStyles = true, ByOutline, PageNums = true, RightAlign = true;
        internal TableOfContents(Range r) { R = r; }
        public Range Range { get { return new Range(R.S, R.s, R.e); } }
        public object UpperHeadingLevel { get { return Upper; } set { Upper = V.I(value); } }
        public object LowerHeadingLevel { get { return Lower; } set { Lower = V.I(value); } }

        /// <summary>Rebuilds the entries: one paragraph (style TOC n) per heading of the levels
        /// asked for, with its estimated page.</summary>
        public void Update()
        {
            // Entries become plain paragraphs of heading text, a tab and the estimated page, not a
            // TOC field with hyperlinks as Word inserts; RightAlign is stored but unused, and the
            // field and hyperlink options are never read.
            var S = R.S; var d = S.Doc;
            var entries = new List<Tuple<string, int, int>>();
            for (int k = 0; k < S.Marks.Count; k++)
            {
                int ps = S.ParaStart(k);
                if (ps >= R.s && ps < R.e) continue;
                var st = d.StyleList.FindName(S.PF[S.Marks[k]].Style);
                bool heading = st != null && st.NameLocal.StartsWith("Heading ", StringComparison.OrdinalIgnoreCase);
                int lvl = Convert.ToInt32(S.EffPara(k, p => p.OutlineLevel));
                if (!(ByOutline || (ByStyles && heading))) continue;
                string text = S.TextOf(ps, S.Marks[k]).Trim();
                if (lvl >= Upper && lvl <= Lower && text.Length > 0 && S.TableAt(ps) == null)
                    entries.Add(Tuple.Create(text, lvl, d.Layout.PageOf(ps)));
            }
            string body = entries.Count == 0 ? "No table of contents entries found.\r"
                : string.Concat(entries.Select(x => x.Item1 + (PageNums ? "\t" + x.Item3 : "") + "\r"));
            int at = S.Replace(R.s, R.e, body);
            R.s = at; R.e = at + body.Length;
            int i = 0;
            foreach (int k in S.ParasIn(R.s, R.e - 1).ToList())
            {
                if (i >= entries.Count) break;
                S.PF[S.Marks[k]] = new ParaFmt { Style = "TOC " + entries[i++].Item2 };
                S.SetChars(S.ParaStart(k), S.Marks[k] + 1, c => { c.Name = null; c.Size = null; c.Bold = null; c.Italic = null; c.Underline = null; c.Color = null; c.Highlight = null; });
            }
        }
        public void UpdatePageNumbers() { Update(); }
        public void Delete() { R.S.Replace(R.s, R.e, ""); R.S.Doc.TocList.Remove(this); }
    }

    public class TablesOfContents : Coll<TableOfContents>
    {
        readonly Document d;
        internal TablesOfContents(Document d) : base(() => { d.TocList.RemoveAll(t => t.R.e <= t.R.s); return d.TocList.OrderBy(t => t.R.s).ToList(); }) { this.d = d; }
        public TableOfContents Add(Range Range, object UseHeadingStyles = null, object UpperHeadingLevel = null, object LowerHeadingLevel = null,
            object UseFields = null, object TableID = null, object RightAlignPageNumbers = null, object IncludePageNumbers = null,
            object AddedStyles = null, object UseHyperlinks = null, object HidePageNumbersInWeb = null, object UseOutlineLevels = null)
        {
            var t = new TableOfContents(new Range(Range.S, Range.s, Range.e));
            if (V.Given(UseHeadingStyles)) t.ByStyles = V.On(UseHeadingStyles);
            if (V.Given(UpperHeadingLevel)) t.Upper = V.I(UpperHeadingLevel);
            if (V.Given(LowerHeadingLevel)) t.Lower = V.I(LowerHeadingLevel);
            if (V.Given(RightAlignPageNumbers)) t.RightAlign = V.On(RightAlignPageNumbers);
            if (V.Given(IncludePageNumbers)) t.PageNums = V.On(IncludePageNumbers);
            if (V.Given(UseOutlineLevels)) t.ByOutline = V.On(UseOutlineLevels);
            t.Update();
            d.TocList.Add(t);
            return t;
        }
    }

    public class DocumentProperty
    {
        readonly Document d;
        internal DocumentProperty(Document d, string name) { this.d = d; Name = name; }
        public string Name { get; }
        public object Value { get { return d.Props[Name]; } set { d.Props[Name] = value; } }
        public int Type { get { return 4; } } // msoPropertyTypeString
    }

    public class DocumentProperties : IEnumerable
    {
        /// <summary>
        /// Only these thirteen names exist; Word's built-in set also has counts and dates, such as
        /// Number of Pages and Creation Date, which throw here.
        /// </summary>
        internal static readonly string[] Names = { "Title", "Subject", "Author", "Keywords", "Comments", "Template", "Last Author",
            "Revision Number", "Application Name", "Category", "Manager", "Company", "Hyperlink base" };
        readonly Document d;
        internal DocumentProperties(Document d) { this.d = d; }
        [System.Runtime.CompilerServices.IndexerName("_Default")]
        public DocumentProperty this[object Index] { get { return Item(Index); } }
        public DocumentProperty Item(object Index)
        {
            string name = Index is string ? (string)Index : Names[Convert.ToInt32(Index) - 1];
            if (!d.Props.ContainsKey(name)) throw new ArgumentException("Invalid procedure call or argument", "Index");
            return new DocumentProperty(d, Names.First(n => n.Equals(name, StringComparison.OrdinalIgnoreCase)));
        }
        public int Count { get { return Names.Length; } }
        public IEnumerator GetEnumerator() { return Names.Select(n => new DocumentProperty(d, n)).GetEnumerator(); }
    }

    /// <summary>A plain page estimate: lines of about half the font size per character across the
    /// text width, line height from the spacing rule, new pages at page and section breaks.</summary>
    internal class Layout
    {
        readonly Document d;
        internal Layout(Document d) { this.d = d; }
        internal List<int> PageStarts { get { return Run().Item1; } }
        internal int Pages { get { return PageStarts.Count; } }
        internal int Lines { get { return Run().Item2.Count; } }
        internal int PageOf(int pos) { return Math.Max(1, PageStarts.Count(p => p <= pos)); }
        internal int LineOf(int pos)
        {
            var r = Run(); int page = PageOf(pos);
            int start = r.Item1[page - 1];
            return 1 + r.Item2.Count(l => l > start && l <= pos);
        }

        /// <summary>
        /// Page starts feed GoTo by page, ComputeStatistics, TOC page numbers and PageOf, so all of
        /// these follow this rough estimate rather than Word's real pagination.
        /// </summary>
        Tuple<List<int>, List<int>> Run()
        {
            var S = d.Main; var starts = new List<int> { 0 }; var lines = new List<int>();
            double y = 0;
            for (int k = 0; k < S.Marks.Count; k++)
            {
                int ps = S.ParaStart(k), pe = S.Marks[k];
                if (S.T[pe] == Story.RowEnd) continue;
                var sec = d.SectionAt(ps);
                double h = sec.H - sec.Top - sec.Bottom, w = sec.W - sec.Left - sec.Right;
                float size = Convert.ToSingle(S.EffChar(ps, c => c.Size));
                int rule = Convert.ToInt32(S.EffPara(k, p => p.LineSpacingRule));
                float ls = Convert.ToSingle(S.EffPara(k, p => p.LineSpacing));
                double lh = rule == 4 ? ls : rule == 3 ? Math.Max(ls, size * 1.2) : size * 1.2 * (rule == 5 ? ls / 12 : rule == 1 ? 1.5 : rule == 2 ? 2 : 1);
                w -= Convert.ToSingle(S.EffPara(k, p => p.LeftIndent)) + Convert.ToSingle(S.EffPara(k, p => p.RightIndent));
                int perLine = Math.Max(1, (int)(w / (size * 0.5)));
                y += Convert.ToSingle(S.EffPara(k, p => p.SpaceBefore));
                int segStart = ps;
                for (int i = ps; i <= pe; i++)
                {
                    bool brk = S.T[i] == Story.Page;
                    if (!brk && i < pe) continue;
                    int n = i - segStart;
                    int count = Math.Max(1, (n + perLine - 1) / perLine);
                    for (int j = 0; j < count; j++)
                    {
                        int at = segStart + j * perLine;
                        if (y + lh > h && y > 0) { starts.Add(at); y = 0; }
                        lines.Add(at); y += lh;
                    }
                    if (brk && i + 1 < S.Length) { starts.Add(i + 1); y = 0; }
                    segStart = i + 1;
                }
                y += Convert.ToSingle(S.EffPara(k, p => p.SpaceAfter));
            }
            return Tuple.Create(starts.Distinct().ToList(), lines);
        }
    }
}
