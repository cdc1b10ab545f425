/*
 * Drives the x.doc tool window from end to end through a Studio fixture. Each test places the
 * caret in the sample Calc.cs, waits for a fresh render, and clicks toolbar buttons or sends keys.
 * It then checks the rendered HTML, the output panes, the editor lines and the xdoc store files.
 * Caret and line positions are 1-based editor lines of Studio.Sample. Exports shorten multi-line
 * blocks to one include line, so later positions within a test shift upward. Every test builds its
 * own Studio, so files and store start fresh.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace x.doc.Tests
{
    public class JobTests
    {
        static string Include(string name, string indent = "        ", string file = "Calc")
        {
            return indent + "/// <include file='xdoc\\" + file + ".xdoc' path='x.doc/x.member[@name=\"" + name + "\"]/*' />";
        }

        /// <summary>
        /// Read() is indexed with the same 1-based line numbers that Caret takes, so Line(studio,
        /// 6) is the sample's sixth line.
        /// </summary>
        static string Line(Studio studio, int line)
        {
            return studio.Ide.ActiveDocument.Read()[line];
        }

        [Fact]
        public void PreviewFollowsTheCaretTheDocumentAndTheEvents()
        {
            using (Studio studio = new Studio())
            {
                studio.Caret(6, 12);
                Assert.Contains("<i>a</i>", studio.Render());
                studio.Caret(8, 12);
                Assert.Contains("No documentation comment", studio.Render());

                studio.Caret(10, 12);
                string error = Path.Combine(studio.Dir, "Calc.cs") + "(10,22): The 'para' start tag on line 10 column 14 does not match the end tag of 'summary'. Line 10, column 22.";
                Assert.Contains("<p class=\"error\">" + error, studio.Render());
                // A second render within the same broken block must not log again: the x.doc pane
                // holds exactly one non-empty line.
                studio.Caret(10, 14);
                studio.Render();
                Assert.StartsWith(error, studio.Output("x.doc"));
                Assert.Single(studio.Output("x.doc").Split(new[] { "\r\n" }, System.StringSplitOptions.RemoveEmptyEntries));

                // After the focus moves to the tool window and back, a fresh render still shows
                // the same block.
                studio.Caret(6, 12);
                studio.Render();
                studio.Tool.Focus();
                studio.Editor.Focus();
                Assert.Contains("<i>a</i>", studio.Render());
                // Both keys go through the editor's KeyDown. Delete leaves the block in view;
                // Ctrl+F4 closes Calc.cs, and only then does the view lose the block.
                studio.Key(Keys.Delete);
                Assert.Contains("<i>a</i>", studio.Render());
                studio.Key(Keys.Control | Keys.F4);
                Assert.Contains("No documentation comment", studio.Render());

                // With Calc.cs closed, index 1 is notes.txt, which is not C#.
                studio.Ide.Editors.SelectedIndex = 1;
                Assert.Contains("Sorry! Currently available only for C# documents.", studio.Render());
            }
        }

        [Fact]
        public void ExportItemLeavesAnIncludeThatPreviewsTheStoredComment()
        {
            using (Studio studio = new Studio())
            {
                studio.Caret(7, 12);
                studio.Render();
                studio.Click("tsbExportItem");
                Assert.Equal(Include("Demo.Calc.Add"), Line(studio, 6));
                Assert.Equal("        public int Add(int a) { return a; }", Line(studio, 7));
                Assert.False(studio.Ide.SuppressUI);

                // On the include line the view renders the stored comment, where the param shows
                // as a dt entry.
                studio.Caret(6, 12);
                Assert.Contains("<dt>a</dt>", studio.Render());
                // Editing the name inside the include breaks the lookup. An unknown name and a
                // name with a space inside both report not found, quoting the name as written.
                studio.Editor.Text = studio.Editor.Text.Replace("Demo.Calc.Add", "Demo.Calc.Nope");
                studio.Caret(6, 14);
                Assert.Contains("Documentation for 'Demo.Calc.Nope' not found.", studio.Render());
                studio.Editor.Text = studio.Editor.Text.Replace("Demo.Calc.Nope", "Demo.Calc .Add");
                studio.Caret(6, 12);
                Assert.Contains("Documentation for 'Demo.Calc .Add' not found.", studio.Render());
            }
        }

        [Fact]
        public void ExportItemOfABlockWithoutCodeElementShowsTheError()
        {
            using (Studio studio = new Studio())
            {
                studio.Caret(13, 12);
                studio.Render();
                studio.Click("tsbExportItem");
                string error = Path.Combine(studio.Dir, "Calc.cs") + "(13,13): Invalid code element for documentation starting at line 13, column 13.";
                Assert.Contains(error, studio.Html);
                Assert.Equal(error + "\r\n", studio.Output("x.doc"));
                Assert.Equal("        /// <summary>Belongs to nothing.</summary>", Line(studio, 13));
            }
        }

        [Fact]
        public void ImportItemPutsTheStoredCommentBack()
        {
            using (Studio studio = new Studio())
            {
                studio.Caret(7, 12);
                studio.Render();
                studio.Click("tsbExportItem");
                studio.Caret(6, 12);
                studio.Render();
                // Importing on the include line writes the stored two-line block back, restoring
                // the sample text exactly.
                studio.Click("tsbImportItem");
                Assert.Equal(Studio.Sample, studio.Editor.Text);
            }
        }

        [Fact]
        public void ChoosingAnotherStyleRendersWithIt()
        {
            // A second style is created next to Default before the Studio starts: a copy of
            // Default.xsl whose body tag carries a class, and a copy of Default.css. The combo box
            // offers it as "Second".
            string folder = System.AppDomain.CurrentDomain.BaseDirectory;
            File.WriteAllText(Path.Combine(folder, "Second.xsl"), File.ReadAllText(Path.Combine(folder, "Default.xsl")).Replace("<body>", "<body class=\"second\">"));
            File.Copy(Path.Combine(folder, "Default.css"), Path.Combine(folder, "Second.css"), true);
            try
            {
                using (Studio studio = new Studio())
                {
                    ToolStripComboBox styles = (ToolStripComboBox)studio.Button("tscmbStyle");
                    studio.Caret(6, 12);
                    Assert.DoesNotContain("second", studio.Render());
                    styles.SelectedItem = "Second";
                    Assert.Contains("<body class=\"second\">", studio.Render());
                    // The rendered page names Second.css, so the stylesheet follows the chosen
                    // style.
                    Assert.Contains("Second.css", studio.Html);
                    // Set back to Default while both Second files still exist; StartTests expects
                    // Default to be selected when a Studio starts.
                    styles.SelectedItem = "Default";
                }
            }
            finally
            {
                // Runs even if an assertion fails, so the base directory keeps only the Default
                // style after the test.
                File.Delete(Path.Combine(folder, "Second.xsl"));
                File.Delete(Path.Combine(folder, "Second.css"));
            }
        }

        [Fact]
        public void NextAndPriorStepThroughTheBlocksAndWrapRound()
        {
            using (Studio studio = new Studio())
            {
                studio.Caret(1, 1);
                studio.Render();
                foreach (int line in new[] { 3, 6, 9, 13, 15, 3 })
                {
                    studio.Click("tsbNextDocumentation");
                    Assert.Equal(line, studio.Active.Line);
                    Assert.StartsWith("/// <summary>", studio.Editor.SelectedText);
                }
                // Prior from the first block wraps round to the last one.
                studio.Click("tsbPriorDocumentation");
                Assert.Equal(15, studio.Active.Line);
                studio.Caret(8, 1);
                studio.Click("tsbPriorDocumentation");
                Assert.Equal(6, studio.Active.Line);
                Assert.Equal("/// <summary>Adds <paramref name=\"a\"/>.</summary>\n        /// <param name=\"a\">The value.</param>", studio.Editor.SelectedText);
            }
        }

        [Fact]
        public void CollapseOutlinesEveryBlockAndKeepsTheCaret()
        {
            using (Studio studio = new Studio())
            {
                studio.Caret(8, 5);
                studio.Render();
                // Collapsing with the caret at 8,5 outlines the blocks from bottom to top and logs
                // each range to the Outlining pane. The two-line blocks show as 9-10 and 6-7, and
                // the caret is left where it was.
                studio.Click("tsbCollapseDocumentation");
                string calc = Path.Combine(studio.Dir, "Calc.cs");
                Assert.Equal(string.Join("", new[] { "15-15", "13-13", "9-10", "6-7", "3-3" }.Select(r => calc + "(" + r + "): outlined\r\n")), studio.Output("Outlining"));
                Assert.Equal(8, studio.Active.Line);
                Assert.Equal(5, studio.Active.LineCharOffset);
            }
        }

        [Fact]
        public void ExportAllThenImportAllGivesTheTextBack()
        {
            using (Studio studio = new Studio())
            {
                // The editor has the focus, and the first block exported has three lines, its last one wider than the editor.
                string text = Studio.Sample.Replace("The total.</summary>\n", "The total.</summary>\n        /// <value>Zero.</value>\n        /// <remarks>Always zero, whatever the calculator has added so far, as it keeps no total.</remarks>\n");
                studio.Editor.Text = text;
                studio.Editor.Focus();
                studio.Caret(8, 5);
                studio.Render();
                studio.Click("tsbExportAll");
                Assert.Equal(Include("Demo.Calc", "    "), Line(studio, 3));
                Assert.Equal(Include("Demo.Calc.Add"), Line(studio, 6));
                Assert.Equal(Include("Demo.Calc.Broken"), Line(studio, 8));
                Assert.Equal("        /// <summary>Belongs to nothing.</summary>", Line(studio, 11));
                Assert.Equal(Include("Demo.Calc.Total"), Line(studio, 13));

                // Import all has to restore the edited text exactly, including the longer Total
                // block.
                studio.Click("tsbImportAll");
                Assert.Equal(text, studio.Editor.Text);
            }
        }

        [Fact]
        public void ExportAllNamesANestedTypeAfterItself()
        {
            // Every block in this source is one line long, so the exports shift no lines. The
            // generic Inner<T> is named with its angle brackets escaped for the XML attribute.
            string nested = "namespace N\n{\n    /// <summary>The outer class.</summary>\n    public class Outer\n    {\n        /// <summary>The inner class.</summary>\n        public class Inner<T>\n        {\n        }\n\n        /// <summary>The inner struct.</summary>\n        public struct Part { }\n\n        /// <summary>The inner interface.</summary>\n        public interface IPart { }\n    }\n}\n";
            using (Studio studio = new Studio())
            {
                studio.Editor.Text = nested;
                studio.Caret(1, 1);
                studio.Render();
                studio.Click("tsbExportAll");
                Assert.Equal(Include("N.Outer", "    "), Line(studio, 3));
                Assert.Equal(Include("N.Outer.Inner&lt;T&gt;"), Line(studio, 6));
                Assert.Equal(Include("N.Outer.Part"), Line(studio, 11));
                Assert.Equal(Include("N.Outer.IPart"), Line(studio, 14));

                studio.Click("tsbImportAll");
                Assert.Equal(nested, studio.Editor.Text);
            }
        }

        [Fact]
        public void SavingAndSwitchingDocumentsKeepEachFilesStore()
        {
            using (Studio studio = new Studio())
            {
                // Each C# file gets its own store in an xdoc folder beside it, named after the
                // file.
                string xdoc = Path.Combine(studio.Dir, "xdoc", "Calc.xdoc");
                studio.Caret(7, 12);
                studio.Render();
                studio.Click("tsbExportItem");
                // After the first export, Total's block has moved up from 15 to 14. Ctrl+S writes
                // the editor text to Calc.cs and the store, holding Add, to Calc.xdoc.
                studio.Caret(14, 12);
                studio.Render();
                studio.Key(Keys.Control | Keys.S);
                Assert.Equal(studio.Editor.Text, File.ReadAllText(Path.Combine(studio.Dir, "Calc.cs")));
                Assert.Contains("<x.member name=\"Demo.Calc.Add\">", File.ReadAllText(xdoc));
                studio.Render();
                studio.Click("tsbExportItem");
                Assert.Equal(Include("Demo.Calc.Total"), Line(studio, 14));

                // Switching to Other.cs writes Calc's store again, now holding Total, and the next
                // export goes to Other.xdoc.
                studio.Ide.Editors.SelectedIndex = 1;
                studio.Caret(7, 12);
                studio.Render();
                Assert.Contains("<x.member name=\"Demo.Calc.Total\">", File.ReadAllText(xdoc));
                studio.Click("tsbExportItem");
                Assert.Equal(Include("Demo.Other.Add", file: "Other"), Line(studio, 6));

                studio.Ide.Editors.SelectedIndex = 0;
                studio.Caret(6, 12);
                Assert.Contains("<dt>a</dt>", studio.Render());
                Assert.True(File.Exists(Path.Combine(studio.Dir, "xdoc", "Other.xdoc")));
                studio.Click("tsbImportItem");
                Assert.Equal(Studio.Sample.Split('\n')[6], Line(studio, 7));
            }
        }

        [Fact]
        public void ClosingTheHostSavesTheStoreAndStopsTheTimer()
        {
            using (Studio studio = new Studio())
            {
                Timer timer = (Timer)studio.Field("tmrEvent");
                studio.Caret(7, 12);
                studio.Render();
                studio.Click("tsbExportItem");
                // A handler cancels the close, yet the store is still written during the attempt.
                // The timer is still enabled right after Close and must stop within Wait's five
                // seconds.
                studio.Ide.Form.FormClosing += (sender, e) => e.Cancel = true;
                studio.Ide.Form.Close();
                Assert.Contains("Demo.Calc.Add", File.ReadAllText(Path.Combine(studio.Dir, "xdoc", "Calc.xdoc")));
                Assert.True(timer.Enabled);
                studio.Wait(() => !timer.Enabled);
            }
        }

        [Fact]
        public void ToolbarFollowsTheBlockTheDocumentAndItsCodeModel()
        {
            using (Studio studio = new Studio())
            {
                // Lists which of five buttons are enabled, in a fixed order, as one
                // comma-separated string.
                System.Func<string> enabled = () => string.Join(",", new[] { "tsbImportItem", "tsbExportItem", "tsbImportAll", "tsbExportAll", "tsbNextDocumentation" }.Where(b => studio.Button(b).Enabled));
                studio.Caret(7, 12);
                studio.Render();
                // In a block that is not yet exported, everything but Import item is enabled.
                // After the export, Import item takes Export item's place.
                Assert.Equal("tsbExportItem,tsbImportAll,tsbExportAll,tsbNextDocumentation", enabled());
                studio.Click("tsbExportItem");
                Assert.Equal("tsbImportItem,tsbImportAll,tsbExportAll,tsbNextDocumentation", enabled());

                // notes.txt has no code model, so only Import all and Next stay enabled.
                studio.Ide.Editors.SelectedIndex = 2;
                studio.Render();
                Assert.Equal("tsbImportAll,tsbNextDocumentation", enabled());
                studio.Ide.Editors.SelectedIndex = 0;
                // Each Ctrl+F4 closes the active document. The editor stays visible while any
                // document is left, and once all three are closed every button is off.
                studio.Key(Keys.Control | Keys.F4);
                Assert.True(studio.Editor.Visible);
                studio.Key(Keys.Control | Keys.F4);
                Assert.True(studio.Editor.Visible);
                studio.Key(Keys.Control | Keys.F4);
                studio.Render();
                Assert.Equal("", enabled());
            }
        }
    }
}
