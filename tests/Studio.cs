/*
 * Provides the fixture for the tool window tests. It creates a temporary folder with three sample
 * files, opens an Ide instance on them with the x.doc add-in, and adds reflection helpers that
 * reach the control's private fields, its toolbar and the editor's key handling. A proxy replaces
 * the browser's web host and keeps the last HTML the view set. Render clears that HTML and pumps
 * the message loop until a new one arrives. Dispose closes the form and clears the add-in's store.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Windows.Forms;
using VisualStudio;

namespace x.doc.Tests
{
    /// <summary>
    /// Starts x.doc through the Visual Studio stand-in as the README's start command does, on a
    /// fresh copy of the sample files, and reads what a user would see.
    /// </summary>
    sealed class Studio : IDisposable
    {
        /// <summary>
        /// Holds one block for each case the tests need: a class block at 3, a two-line member
        /// block at 6-7, a malformed block at 9-10 whose para is closed by summary, a block at 13
        /// with no code element after it, and a property's block at 15.
        /// </summary>
        public const string Sample =
            "namespace Demo\n" +                                                  // 1
            "{\n" +                                                               // 2
            "    /// <summary>A small calculator.</summary>\n" +                  // 3
            "    public class Calc\n" +                                           // 4
            "    {\n" +                                                           // 5
            "        /// <summary>Adds <paramref name=\"a\"/>.</summary>\n" +     // 6
            "        /// <param name=\"a\">The value.</param>\n" +                // 7
            "        public int Add(int a) { return a; }\n" +                     // 8
            "        /// <summary>Broken.\n" +                                    // 9
            "        /// <para>x</summary>\n" +                                   // 10
            "        public void Broken() { }\n" +                                // 11
            "\n" +                                                                // 12
            "        /// <summary>Belongs to nothing.</summary>\n" +              // 13
            "\n" +                                                                // 14
            "        /// <summary>The total.</summary>\n" +                       // 15
            "        public int Total { get { return 0; } }\n" +                  // 16
            "    }\n" +                                                           // 17
            "}\n";

        /// <summary>
        /// Each Studio gets a new GUID-named folder under the temp path, so it works on its own
        /// copies of the files.
        /// </summary>
        public readonly string Dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        public readonly Ide Ide;
        public readonly ToolWindowControl Tool;
        /// <summary>
        /// The last HTML the view set, written by the Recorder; it is null while a render is being
        /// awaited.
        /// </summary>
        public string Html;

        public Studio()
        {
            Directory.CreateDirectory(Dir);
            File.WriteAllText(Path.Combine(Dir, "Calc.cs"), Sample);
            // Other.cs repeats the sample with every Calc replaced, so its members are named
            // Demo.Other. notes.txt gives a non-C# document that still contains a block.
            File.WriteAllText(Path.Combine(Dir, "Other.cs"), Sample.Replace("Calc", "Other"));
            File.WriteAllText(Path.Combine(Dir, "notes.txt"), "/// <summary>Not C#.</summary>\n");

            Ide = new Ide(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "x.doc.AddIn"), new[] { "Calc.cs", "Other.cs", "notes.txt" }.Select(f => Path.Combine(Dir, f)));
            // PauseInterval is static, so the value of 20 stays for every later Studio in the
            // process.
            ToolWindowControl.PauseInterval = 20;
            Ide.Form.Show();
            Tool = (ToolWindowControl)Ide.Tools.TabPages[0].Controls[0];

            // Mono's WebBrowser has no engine: a stand-in web host records the HTML that the view got.
            object browser = Field("wbDoc");
            // The private webHost field of WebBrowserBase gets a transparent proxy of the field's
            // own type, so every call the control makes on it goes to Recorder.Invoke.
            FieldInfo webHost = typeof(WebBrowserBase).GetField("webHost", BindingFlags.NonPublic | BindingFlags.Instance);
            webHost.SetValue(browser, new Recorder(this, webHost.FieldType).GetTransparentProxy());
        }

        public object Field(string name)
        {
            // Reads a private instance field of the tool window control by name, such as its
            // timer, toolbar or browser.
            return typeof(ToolWindowControl).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Tool);
        }

        public TextBox Editor
        {
            get { return Ide.ActiveDocument.Box; }
        }

        public EnvDTE.VirtualPoint Active
        {
            get { return ((EnvDTE.TextSelection)Ide.ActiveDocument.Selection).ActivePoint; }
        }

        public ToolStripItem Button(string name)
        {
            return ((ToolStrip)Field("tsDoc")).Items[name];
        }

        public void Click(string button)
        {
            Button(button).PerformClick();
        }

        /// <summary>A key pressed in the editor, as the editor's KeyDown sees it.</summary>
        public void Key(Keys keys)
        {
            // OnKeyDown is protected, so it is invoked by reflection to raise KeyDown on the
            // editor.
            typeof(Control).GetMethod("OnKeyDown", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Editor, new object[] { new KeyEventArgs(keys) });
        }

        public string Output(string pane)
        {
            return Ide.Outputs.TabPages[pane].Controls[0].Text;
        }

        /// <summary>Puts the caret where a user clicks: a 1-based line and character offset.</summary>
        public void Caret(int line, int offset)
        {
            Lines lines = Ide.ActiveDocument.Read();
            // Lines.Index turns the 1-based line and offset into a character index, and a
            // zero-length selection there places the caret.
            Editor.Select(lines.Index(line, offset), 0);
        }

        /// <summary>Lets the timer run until the condition holds, or fails after five seconds.</summary>
        public void Wait(Func<bool> condition)
        {
            DateTime end = DateTime.Now.AddSeconds(5);
            while (!condition())
            {
                // The message carries the last HTML seen, which is empty when no render came.
                if (DateTime.Now > end) throw new TimeoutException("Condition not met; the view got: " + Html);
                // DoEvents lets queued messages, among them the Windows Forms timer's ticks, run
                // between checks.
                Application.DoEvents();
                System.Threading.Thread.Sleep(5);
            }
        }

        /// <summary>Waits until the view is rendered anew.</summary>
        public string Render()
        {
            // Clearing the HTML first means only a render after this call ends the wait.
            Html = null;
            Wait(() => Html != null);
            return Html;
        }

        public void Dispose()
        {
            // Closing the form lets the add-in save its store, as the closing test shows, before
            // the store is cleared below.
            Ide.Form.Close();
            Ide.Form.Dispose();
            // The add-in's store outlives its host in the process, and one that could not be saved stays; each test starts without it.
            HelpDocumenter.SetCodeFile(null, false);
        }

        /// <summary>
        /// Answers every call made on the proxied interface. It records the OuterHTML setter, hands
        /// out further Recorders for Document and DocumentElement so chained calls reach that
        /// setter, returns a default value for value-typed results, and returns null otherwise.
        /// </summary>
        private sealed class Recorder : RealProxy
        {
            private readonly Studio _studio;

            public Recorder(Studio studio, Type type) : base(type)
            {
                _studio = studio;
            }

            public override IMessage Invoke(IMessage msg)
            {
                IMethodCallMessage call = (IMethodCallMessage)msg;
                MethodInfo method = (MethodInfo)call.MethodBase;
                object result = null;
                if (method.Name == "set_OuterHTML") _studio.Html = (string)call.Args[0];
                else if (method.Name == "get_Document" || method.Name == "get_DocumentElement") result = new Recorder(_studio, method.ReturnType).GetTransparentProxy();
                else if (method.ReturnType.IsValueType && method.ReturnType != typeof(void)) result = Activator.CreateInstance(method.ReturnType);
                // No out arguments are returned; the call's own context and message are passed
                // back with the result.
                return new ReturnMessage(result, null, 0, call.LogicalCallContext, call);
            }
        }
    }
}
