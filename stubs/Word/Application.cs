// Stands in for Microsoft Word's object model: Application, Documents, Window, Selection and
// UndoRecord. Entry point: new WordStub.Application().
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace WordStub
{
    public class Application
    {
        internal readonly List<Document> Docs = new List<Document>();
        internal Document Active;
        public Application() { Documents = new Documents(this); UndoRecord = new UndoRecord(); }

        public string Name { get { return "Microsoft Word"; } }
        public string Version { get { return "16.0"; } }
        public bool Visible { get; set; }
        public Documents Documents { get; }
        public UndoRecord UndoRecord { get; }
        public object ScreenUpdating { get; set; } = true;
        /// <summary>wdAlertsNone 0, wdAlertsAll -1 (the default).</summary>
        public object DisplayAlerts { get { return alerts; } set { alerts = V.I(value); } }
        int alerts = -1;

        public Document ActiveDocument
        {
            get
            {
                if (Active == null) throw new COMException("This command is not available because no document is open.");
                return Active;
            }
        }
        public Selection Selection { get { return ActiveDocument.Sel; } }
        public Window ActiveWindow { get { return ActiveDocument.Window; } }

        /// <summary>
        /// Only closes each open document, saving it just when SaveChanges is -1 and it has a path;
        /// unlike Word, no process ends and this Application stays usable afterwards.
        /// </summary>
        public void Quit(object SaveChanges = null, object OriginalFormat = null, object RouteDocument = null)
        {
            foreach (var d in Docs.ToList()) d.Close(SaveChanges);
        }
    }

    public class Documents : IEnumerable
    {
        readonly Application app;
        internal Documents(Application app) { this.app = app; }
        public int Count { get { return app.Docs.Count; } }
        [System.Runtime.CompilerServices.IndexerName("_Default")]
        public Document this[object Index] { get { return Item(Index); } }
        public Document Item(object Index)
        {
            if (Index is string)
            {
                var d = app.Docs.FirstOrDefault(x => string.Equals(x.Name, (string)Index, StringComparison.OrdinalIgnoreCase) || string.Equals(x.FullName, (string)Index, StringComparison.OrdinalIgnoreCase));
                if (d == null) throw new COMException("Bad file name.");
                return d;
            }
            int i = Convert.ToInt32(Index);
            if (i < 1 || i > app.Docs.Count) throw new COMException("The requested member of the collection does not exist.");
            return app.Docs[i - 1];
        }
        public IEnumerator GetEnumerator() { return app.Docs.ToList().GetEnumerator(); }

        /// <summary>A new document, blank or with the content of a .docx/.dotx template.</summary>
        public Document Add(object Template = null, object NewTemplate = null, object DocumentType = null, object Visible = null)
        {
            var d = new Document(app);
            if (V.Given(Template) && Convert.ToString(Template).Length > 0) Docx.Load(d, Path.GetFullPath(Convert.ToString(Template)));
            app.Docs.Add(d); app.Active = d;
            return d;
        }

        public Document Open(object FileName, object ConfirmConversions = null, object ReadOnly = null, object AddToRecentFiles = null,
            object PasswordDocument = null, object PasswordTemplate = null, object Revert = null, object WritePasswordDocument = null,
            object WritePasswordTemplate = null, object Format = null, object Encoding = null, object Visible = null,
            object OpenAndRepair = null, object DocumentDirection = null, object NoEncodingDialog = null, object XMLTransform = null)
        {
            string file = Path.GetFullPath(Convert.ToString(FileName));
            var open = app.Docs.FirstOrDefault(x => string.Equals(x.FullName, file, StringComparison.OrdinalIgnoreCase));
            if (open != null) { app.Active = open; return open; }
            if (!File.Exists(file)) throw new COMException("Sorry, we couldn't find your file. (" + file + ")");
            var d = new Document(app);
            if (file.EndsWith(".txt", StringComparison.OrdinalIgnoreCase)) d.Main.Replace(0, 0, File.ReadAllText(file).TrimEnd('\r', '\n'));
            else Docx.Load(d, file);
            d.path = file; d.name = Path.GetFileName(file); d.Saved = true;
            d.ReadOnly = V.Given(ReadOnly) && V.On(ReadOnly);
            app.Docs.Add(d); app.Active = d;
            return d;
        }

        public void Close(object SaveChanges = null, object OriginalFormat = null, object RouteDocument = null) { app.Quit(SaveChanges); }
    }

    public class Window
    {
        static int next = 0x10000;
        readonly Document d;
        /// <summary>
        /// Hwnd is a number from a counter that steps by 4, not the handle of a real window as Word
        /// gives.
        /// </summary>
        internal Window(Document d) { this.d = d; Hwnd = next += 4; }
        public int Hwnd { get; }
        public Document Document { get { return d; } }
        public bool Visible { get; set; } = true;
        public string Caption { get { return d.Name + " - Word"; } }
        /// <summary>The range last scrolled into view.</summary>
        public Range Shown { get; private set; }
        /// <summary>
        /// Only records Obj as Shown, which is null when Obj is not a Range; nothing scrolls and
        /// Start is ignored.
        /// </summary>
        public void ScrollIntoView(object Obj, object Start = null) { Shown = Obj as Range; }
        public void Activate() { d.Activate(); }
    }

    public class Selection : Range
    {
        internal Selection(Story s) : base(s, 0, 0) { }
        public Range Range { get { return new Range(S, s, e); } }
        public void TypeText(string Text) { this.Text = Text; s = e; }
        public void TypeParagraph() { TypeText("\r"); }
        public new int Delete(object Unit = null, object Count = null) { return base.Delete(Unit, Count); }
    }

    /// <summary>Word's custom undo record: keeps the names of the records opened.</summary>
    public class UndoRecord
    {
        readonly List<string> done = new List<string>();
        readonly Stack<string> open = new Stack<string>();
        public void StartCustomRecord(string Name = "") { open.Push(Name ?? ""); }
        public void EndCustomRecord() { if (open.Count > 0) { string n = open.Pop(); if (open.Count == 0) done.Add(n); } }
        public bool IsRecordingCustomRecord { get { return open.Count > 0; } }
        public string CustomRecordName { get { return open.Count > 0 ? open.Peek() : ""; } }
        public int CustomRecordLevel { get { return open.Count; } }
        /// <summary>Names of the closed outermost records, oldest first.</summary>
        public IList<string> Records { get { return done.AsReadOnly(); } }
    }
}
