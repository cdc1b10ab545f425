// Stands in for Visual Studio: the plain host that loads x.doc on Linux (see README).
// devenv.exe <file>.AddIn <files...> loads the add-in that the .AddIn file names, opens each file in
// an editor tab, hosts the add-in's tool windows beside the editor and shows its Output panes below.
// Ctrl+S saves the active document, Ctrl+F4 closes it.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml;
using EnvDTE;
using EnvDTE80;
using Extensibility;

namespace VisualStudio
{
    /// <summary>Stands for DTE, DTE2 and their Windows and Windows2: the host's main window.</summary>
    public class Ide
    {
        private readonly Hooks _hooks = new Hooks();
        private readonly Output _output;
        private readonly Win _outputWindow;
        private Output.Pane _outlining;
        private Win _activeWindow;

        [STAThread]
        public static void Main(string[] args)
        {
            Application.Run(new Ide(args[0], args.Skip(1)).Form);
        }

        public Ide(string addInFile, IEnumerable<string> files)
        {
            Form = new Form { Text = "Visual Studio stand-in", ClientSize = new Size(1200, 800) };
            Editors = new TabControl { Dock = DockStyle.Fill };
            Tools = new TabControl { Dock = DockStyle.Fill, ImageList = new ImageList() };
            Outputs = new TabControl { Dock = DockStyle.Fill };
            SplitContainer top = new SplitContainer { Dock = DockStyle.Fill };
            SplitContainer all = new SplitContainer { Dock = DockStyle.Fill, Orientation = Orientation.Horizontal };
            top.Panel1.Controls.Add(Editors);
            top.Panel2.Controls.Add(Tools);
            all.Panel1.Controls.Add(top);
            all.Panel2.Controls.Add(Outputs);
            Form.Controls.Add(all);
            top.SplitterDistance = 800;
            all.SplitterDistance = 600;

            _output = new Output(Outputs);
            _outputWindow = new Win("Output", Outputs, Automation.Wrap<OutputWindow>(_output));
            Editors.SelectedIndexChanged += delegate { if (ActiveDocument != null) Activated(ActiveDocument.ActiveWindow); };
            foreach (string file in files) Open(file);

            // The host reads Assembly (relative to the .AddIn file) and FullClassName, creates that class and connects it.
            XmlDocument addIn = new XmlDocument();
            addIn.Load(addInFile);
            XmlNamespaceManager ns = new XmlNamespaceManager(addIn.NameTable);
            ns.AddNamespace("e", "http://schemas.microsoft.com/AutomationExtensibility");
            string assembly = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(addInFile)), addIn.SelectSingleNode("/e:Extensibility/e:Addin/e:Assembly", ns).InnerText);
            IDTExtensibility2 connect = (IDTExtensibility2)Assembly.LoadFrom(assembly).CreateInstance(addIn.SelectSingleNode("/e:Extensibility/e:Addin/e:FullClassName", ns).InnerText);

            Array custom = new object[0];
            connect.OnConnection(Automation.Wrap<DTE2>(this), ext_ConnectMode.ext_cm_Startup, Automation.Wrap<AddIn>(addIn), ref custom);
            Form.FormClosing += delegate { connect.OnDisconnection(ext_DisconnectMode.ext_dm_HostShutdown, ref custom); };
        }

        public Form Form { get; private set; }
        public TabControl Editors { get; private set; }
        public TabControl Tools { get; private set; }
        public TabControl Outputs { get; private set; }
        /// <summary>
        /// A plain property that nothing in this stub reads, so setting it changes nothing, unlike
        /// Visual Studio, where it keeps automation from showing UI.
        /// </summary>
        public bool SuppressUI { get; set; }

        public Ide Windows
        {
            get { return this; }
        }

        public Hooks Events
        {
            get { return _hooks; }
        }

        public Doc ActiveDocument
        {
            get { return Editors.SelectedTab == null ? null : (Doc)Editors.SelectedTab.Tag; }
        }

        public Win Item(object index)
        {
            // Only the Output window kind is found and any other index throws, unlike Visual
            // Studio, whose Windows.Item also takes a numeric index and other window kinds.
            if (index as string == EnvDTE.Constants.vsWindowKindOutput) return _outputWindow;
            throw new ArgumentException("The Visual Studio stand-in has no window " + index + ".");
        }

        /// <summary>Creates the control class from the assembly and hosts it in a tab beside the editor.</summary>
        public Win CreateToolWindow2(object addIn, string assemblyPath, string className, string caption, string guid, ref object control)
        {
            // The addIn and guid arguments are ignored, and each call loads a new control into a
            // new tab, whereas Visual Studio identifies the tool window by that guid.
            Control tool = (Control)Assembly.LoadFrom(assemblyPath).CreateInstance(className);
            tool.Dock = DockStyle.Fill;
            TabPage page = new TabPage(caption);
            page.Controls.Add(tool);
            Tools.TabPages.Add(page);

            Win window = new Win(caption, tool, tool);
            tool.Enter += delegate { Activated(window); };
            control = tool;
            return window;
        }

        private void Open(string file)
        {
            Doc doc = new Doc(this, file);
            doc.Page.Tag = doc;
            doc.Box.Enter += delegate { Activated(doc.ActiveWindow); };
            doc.Box.KeyDown += (sender, e) => KeyDown(doc, e);
            doc.Box.KeyPress += (sender, e) => AfterKeyPress(doc, e.KeyChar);
            Editors.TabPages.Add(doc.Page);
        }

        private void KeyDown(Doc doc, KeyEventArgs e)
        {
            if (e.KeyData == (Keys.Control | Keys.S))
            {
                File.WriteAllText(doc.FullName, doc.Box.Text);
                _hooks.Raise("DocumentSaved", Automation.Wrap<Document>(doc));
                e.SuppressKeyPress = true;
            }
            else if (e.KeyData == (Keys.Control | Keys.F4))
            {
                _hooks.Raise("DocumentClosing", Automation.Wrap<Document>(doc));
                Editors.TabPages.Remove(doc.Page);
                // Mono's tab control marks the next tab selected but shows its page only when it is selected anew.
                int next = Editors.SelectedIndex;
                Editors.SelectedIndex = -1;
                Editors.SelectedIndex = next;
                e.SuppressKeyPress = true;
            }
            else if (e.KeyData == Keys.Delete)
            {
                AfterKeyPress(doc, (char)127);
            }
        }

        /// <summary>Raised once the box has handled the key.</summary>
        private void AfterKeyPress(Doc doc, char key)
        {
            Form.BeginInvoke((Action)(() => _hooks.Raise("AfterKeyPress", key.ToString(), doc.Selection, false)));
        }

        private void Activated(Win window)
        {
            if (window == _activeWindow) return;
            Win lostFocus = _activeWindow;
            _activeWindow = window;
            _hooks.Raise("WindowActivated", Automation.Wrap<Window>(window), Automation.Wrap<Window>(lostFocus));
        }

        public void Outline(Doc doc, int firstLine, int lastLine)
        {
            if (_outlining == null) _outlining = _output.Add("Outlining");
            _outlining.OutputString(doc.FullName + "(" + firstLine + "-" + lastLine + "): outlined\r");
        }
    }

    /// <summary>Stands for Window: a document's editor, a tool window or the Output box.</summary>
    public class Win
    {
        private readonly Control _control;

        public Win(string caption, Control control, object obj)
        {
            Caption = caption;
            _control = control;
            Object = obj;
        }

        public string Caption { get; private set; }
        public object Object { get; private set; }

        public bool Visible
        {
            // Setting false does nothing and there is no getter, unlike Visual Studio, where
            // Visible can be read and false hides the window.
            set { if (value) Select(); }
        }

        /// <summary>The picture is a bitmap handle.</summary>
        public void SetTabPicture(object picture)
        {
            TabPage page = (TabPage)_control.Parent;
            ImageList images = ((TabControl)page.Parent).ImageList;
            images.Images.Add(Image.FromHbitmap((IntPtr)picture));
            page.ImageIndex = images.Images.Count - 1;
        }

        public void Activate()
        {
            Select();
            _control.Focus();
        }

        private void Select()
        {
            for (Control c = _control; c.Parent != null; c = c.Parent)
            {
                if (c is TabPage) ((TabControl)c.Parent).SelectedTab = (TabPage)c;
            }
        }
    }

    /// <summary>Stands for Events, Events2 and the events objects whose handlers the add-in hooks.</summary>
    public class Hooks
    {
        public readonly Dictionary<string, Delegate> Handlers = new Dictionary<string, Delegate>();

        /// <summary>
        /// The filter is ignored, so handlers hear events of every window and document, unlike
        /// Visual Studio, where a filter limits them to that window or document.
        /// </summary>
        public Hooks get_WindowEvents(object filter) { return this; }
        public Hooks get_DocumentEvents(object filter) { return this; }
        public Hooks get_TextDocumentKeyPressEvents(object filter) { return this; }

        public void add_WindowActivated(Delegate handler) { Add("WindowActivated", handler); }
        public void add_DocumentClosing(Delegate handler) { Add("DocumentClosing", handler); }
        public void add_DocumentSaved(Delegate handler) { Add("DocumentSaved", handler); }
        public void add_AfterKeyPress(Delegate handler) { Add("AfterKeyPress", handler); }

        private void Add(string name, Delegate handler)
        {
            Delegate hooked;
            Handlers.TryGetValue(name, out hooked);
            Handlers[name] = Delegate.Combine(hooked, handler);
        }

        public void Raise(string name, params object[] args)
        {
            Delegate handler;
            if (Handlers.TryGetValue(name, out handler)) handler.DynamicInvoke(args);
        }
    }

    /// <summary>Stands for OutputWindow and its OutputWindowPanes: each pane is a tab of the Output box.</summary>
    public class Output
    {
        private readonly TabControl _tabs;

        public Output(TabControl tabs)
        {
            _tabs = tabs;
        }

        public Output OutputWindowPanes
        {
            get { return this; }
        }

        public Pane Add(string name)
        {
            TextBox box = new TextBox { Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Both, WordWrap = false, Dock = DockStyle.Fill, Font = new Font(FontFamily.GenericMonospace, 9) };
            TabPage page = new TabPage(name) { Name = name };
            page.Controls.Add(box);
            _tabs.TabPages.Add(page);
            return new Pane(box);
        }

        /// <summary>Stands for OutputWindowPane.</summary>
        public class Pane
        {
            private readonly TextBox _box;

            public Pane(TextBox box)
            {
                _box = box;
            }

            public void OutputString(string text)
            {
                _box.AppendText(Regex.Replace(text, "\r\n|\r|\n", "\r\n"));
            }
        }
    }
}
