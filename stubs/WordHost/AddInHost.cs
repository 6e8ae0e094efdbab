// Stand-in for Word as the host of COM add-ins: what Word does when it loads a COM add-in.
// It creates the add-in from its ProgId, calls IDTExtensibility2, asks for the RibbonX markup,
// resolves the markup's callbacks by name on the add-in, and hands it a custom task pane factory.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Xml.Linq;
using Extensibility;
using Microsoft.Office.Core;

namespace WordHost
{
    public class AddInHost
    {
        public const string AddInProgId = "WordPRIRENIA0AddIn.Connect";

        public object Application { get; private set; }
        public object AddIn { get; private set; }
        public XDocument Ribbon { get; private set; }
        public TaskPaneFactory PaneFactory { get; private set; }

        public AddInHost(object wordApplication, Action<TaskPane> showPane)
        {
            Application = wordApplication;
            PaneFactory = new TaskPaneFactory(showPane);
        }

        /// <summary>Finds a COM-visible class by its ProgId, as the registry would.</summary>
        public static Type FindProgId(string progId)
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            foreach (string dll in Directory.GetFiles(dir, "*.dll"))
            {
                try { AppDomain.CurrentDomain.Load(AssemblyName.GetAssemblyName(dll)); } catch { }
            }
            foreach (Assembly asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type[] types;
                try { types = asm.GetTypes(); } catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
                foreach (Type t in types)
                {
                    var attr = (ProgIdAttribute)Attribute.GetCustomAttribute(t, typeof(ProgIdAttribute));
                    if (attr != null && attr.Value == progId) return t;
                }
            }
            return null;
        }

        /// <summary>Loads the add-in the way Word does at start-up.</summary>
        public void Connect()
        {
            Type type = FindProgId(AddInProgId);
            if (type == null) throw new InvalidOperationException("Không tìm thấy add-in " + AddInProgId);
            AddIn = Activator.CreateInstance(type);
            Array custom = new object[0];
            ((IDTExtensibility2)AddIn).OnConnection(Application, ext_ConnectMode.ext_cm_Startup, null, ref custom);
            var consumer = AddIn as ICustomTaskPaneConsumer;
            if (consumer != null) consumer.CTPFactoryAvailable(PaneFactory);
            var ribbon = AddIn as IRibbonExtensibility;
            if (ribbon != null)
            {
                Ribbon = XDocument.Parse(ribbon.GetCustomUI("Microsoft.Word.Document"));
                string onLoad = (string)Ribbon.Root.Attribute("onLoad");
                if (onLoad != null) Invoke(onLoad, new RibbonUI());
            }
            ((IDTExtensibility2)AddIn).OnStartupComplete(ref custom);
        }

        public void Disconnect()
        {
            if (AddIn == null) return;
            Array custom = new object[0];
            ((IDTExtensibility2)AddIn).OnBeginShutdown(ref custom);
            ((IDTExtensibility2)AddIn).OnDisconnection(ext_DisconnectMode.ext_dm_HostShutdown, ref custom);
            AddIn = null;
        }

        /// <summary>The callback names the markup uses, e.g. onAction and getImage.</summary>
        public IEnumerable<string> CallbackNames()
        {
            string[] callbackAttributes = { "onLoad", "onAction", "getImage", "getLabel", "getEnabled", "getVisible", "getContent" };
            return Ribbon.Descendants().SelectMany(e => e.Attributes())
                .Where(a => callbackAttributes.Contains(a.Name.LocalName))
                .Select(a => a.Value).Distinct();
        }

        /// <summary>Calls a ribbon callback on the add-in, resolved by name as Word does.</summary>
        public object Invoke(string callback, params object[] args)
        {
            MethodInfo m = AddIn.GetType().GetMethod(callback, BindingFlags.Public | BindingFlags.Instance);
            if (m == null) throw new MissingMethodException(AddIn.GetType().Name, callback);
            return m.Invoke(AddIn, args);
        }
    }

    /// <summary>The control Word hands to a ribbon callback.</summary>
    public class RibbonControl
    {
        public RibbonControl(string id) { Id = id; }
        public string Id { get; private set; }
        public object Context { get; set; }
        public string Tag { get; set; }
    }

    /// <summary>The ribbon object Word hands to onLoad.</summary>
    public class RibbonUI
    {
        public event Action Invalidated;
        public void Invalidate() { if (Invalidated != null) Invalidated(); }
        public void InvalidateControl(string ControlID) { Invalidate(); }
    }

    /// <summary>Creates custom task panes whose content is a control created from its ProgId.</summary>
    public class TaskPaneFactory : ICTPFactory
    {
        private readonly Action<TaskPane> _show;
        public TaskPaneFactory(Action<TaskPane> show) { _show = show; }

        public object CreateCTP(string CTPAxID, string CTPTitle, object CTPParentWindow)
        {
            Type type = AddInHost.FindProgId(CTPAxID);
            if (type == null) throw new COMException("Không tạo được điều khiển " + CTPAxID);
            return new TaskPane((Control)Activator.CreateInstance(type), CTPTitle, CTPParentWindow, _show);
        }
    }

    /// <summary>A custom task pane: a control docked beside the document.</summary>
    public class TaskPane
    {
        private readonly Action<TaskPane> _show;
        private bool _visible;

        public TaskPane(Control content, string title, object window, Action<TaskPane> show)
        {
            ContentControl = content;
            Title = title;
            Window = window;
            _show = show;
            Width = 300;
        }

        public Control ContentControl { get; private set; }
        public string Title { get; private set; }
        public object Window { get; private set; }
        public int DockPosition { get; set; }
        public int Width { get; set; }

        public bool Visible
        {
            get { return _visible; }
            set { _visible = value; ContentControl.Visible = value; if (_show != null) _show(this); }
        }

        public void Delete()
        {
            Visible = false;
            ContentControl.Dispose();
        }
    }
}
