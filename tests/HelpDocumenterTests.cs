/*
 * Runs HelpDocumenter through xUnit facts that each write a tiny code file into a fresh temp
 * folder and point HelpDocumenter at it. A documentation section is exported into an include
 * directive and imported back, and the xdoc store beside the code file is checked as the current
 * file changes. HelpDocumenter's members here are static (the current code file, LastError), so
 * each fact calls SetCodeFile or Connect before it relies on that state. Other facts check
 * RenderHtml markers, and check that failing calls return null with LastError set.
 */
using System;
using System.IO;
using Xunit;

namespace x.doc.Tests
{
    public class HelpDocumenterTests
    {
        /// <summary>
        /// Lines end in \r and carry a four-space indent, which the export must keep in the
        /// directive and the import must give back.
        /// </summary>
        const string Section = "    /// <summary>Adds <c>a</c>.</summary>\r    /// <param name=\"a\">First.</param>\r";
        const string Include = "    /// <include file='xdoc\\Foo.xdoc' path='x.doc/x.member[@name=\"N.C.Add\"]/*' />";

        static string NewCodeFile(string name)
        {
            // A GUID-named folder per call keeps two files named Foo.cs from sharing one xdoc
            // store.
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            string path = Path.Combine(dir, name);
            File.WriteAllText(path, "class C { }");
            return path;
        }

        [Fact]
        public void ExportKeepsIndentAndImportGivesTheCommentBack()
        {
            Assert.True(HelpDocumenter.SetCodeFile(NewCodeFile("Foo.cs"), true));

            // The whole section becomes one include line with the section's indent.
            Assert.Equal(Include, HelpDocumenter.ExportDocumentationComments(Section, "N.C.Add"));

            string name = null;
            // With true, the import gives the indented /// lines without the last \r and sets
            // name; with false, only the bare XML joined by \r.
            Assert.Equal(Section.TrimEnd('\r'), HelpDocumenter.ImportDocumentationComments(Include, true, ref name));
            Assert.Equal("N.C.Add", name);
            Assert.Equal("<summary>Adds <c>a</c>.</summary>\r<param name=\"a\">First.</param>", HelpDocumenter.ImportDocumentationComments(Include, false, ref name));
        }

        [Fact]
        public void SetCodeFileSavesLoadsAndDeletesTheStore()
        {
            string foo = NewCodeFile("Foo.cs"), bar = NewCodeFile("Bar.cs");
            string xdoc = Path.Combine(Path.GetDirectoryName(foo), "xdoc", "Foo.xdoc");
            HelpDocumenter.SetCodeFile(foo, true);
            HelpDocumenter.ExportDocumentationComments(Section, "N.C.Add");

            // Switching away from foo is what writes its store to xdoc/Foo.xdoc; while bar is
            // current, foo's directive finds nothing.
            Assert.True(HelpDocumenter.SetCodeFile(bar, true));
            Assert.Contains("<x.member name=\"N.C.Add\">", File.ReadAllText(xdoc));
            string name = null;
            Assert.Null(HelpDocumenter.ImportDocumentationComments(Include, true, ref name));

            Assert.True(HelpDocumenter.SetCodeFile(foo, true));
            Assert.Equal(Section.TrimEnd('\r'), HelpDocumenter.ImportDocumentationComments(Include, true, ref name));

            // Once the only member is deleted, the next switch removes the empty store file
            // instead of saving it.
            HelpDocumenter.DeleteExternDocumentationXml("N.C.Add");
            Assert.True(HelpDocumenter.SetCodeFile(bar, true));
            Assert.False(File.Exists(xdoc));

            // A store whose file cannot be saved stays with that file.
            string baz = NewCodeFile("Baz.cs");
            string blocker = Path.Combine(Path.GetDirectoryName(baz), "xdoc");
            // A plain file named xdoc stops the xdoc folder being made, so baz's store cannot be
            // saved.
            File.WriteAllText(blocker, "");
            Assert.True(HelpDocumenter.SetCodeFile(baz, true));
            HelpDocumenter.ExportDocumentationComments(Section, "N.C.Add");
            // Both switches fail and baz stays current, so no Bar.xdoc appears; once the blocker
            // is gone, switching to null saves Baz.xdoc.
            Assert.False(HelpDocumenter.SetCodeFile(bar, true));
            Assert.False(HelpDocumenter.SetCodeFile(null, true));
            Assert.False(File.Exists(Path.Combine(Path.GetDirectoryName(bar), "xdoc", "Bar.xdoc")));
            File.Delete(blocker);
            Assert.True(HelpDocumenter.SetCodeFile(null, true));
            Assert.Contains("<x.member name=\"N.C.Add\">", File.ReadAllText(Path.Combine(blocker, "Baz.xdoc")));
        }

        [Fact]
        public void RenderHtmlUsesTheShippedStyle()
        {
            HelpDocumenter.Connect();
            HelpDocumenter documenter = new HelpDocumenter();

            // A paramref is expected to render in italics and a param as a dt entry.
            string html = documenter.RenderHtml("<summary>Adds <paramref name=\"a\"/>.</summary><param name=\"a\">First.</param>");
            Assert.Contains("Default.css", html);
            Assert.Contains("<i>a</i>", html);
            Assert.Contains("<dt>a</dt>", html);
            Assert.Contains("No documentation", documenter.RenderHtml(HelpDocumenter.GetNoDocXml()));
            // The error text must come out HTML-escaped.
            Assert.Contains("Broken &lt;x&gt;", documenter.RenderHtml(HelpDocumenter.GetErrorXml("Broken <x>")));
        }

        [Fact]
        public void ErrorPathsSetLastError()
        {
            HelpDocumenter.Connect();
            HelpDocumenter.SetCodeFile(NewCodeFile("Foo.cs"), true);
            string name = null;

            // The fresh store of this Foo.cs holds no members.
            Assert.Null(HelpDocumenter.ImportDocumentationComments(Include, true, ref name));
            Assert.StartsWith("Documentation for 'N.C.Add' not found.", HelpDocumenter.LastError);

            // Failing on the directive itself leaves name unset.
            Assert.Null(HelpDocumenter.ImportDocumentationComments(Include.Replace("Foo", "Bar"), true, ref name));
            Assert.Null(name);
            Assert.StartsWith("Line 1, position 1: Include directive should be", HelpDocumenter.LastError);

            // A section that already holds an include directive is refused.
            Assert.Null(HelpDocumenter.ExportDocumentationComments(Include, "N.C.Add"));
            Assert.StartsWith("Documentation already contains an <include> directive.", HelpDocumenter.LastError);

            // An unclosed tag gives null, with the parse position in LastError.
            Assert.Null(new HelpDocumenter().RenderHtml("<summary>Open"));
            Assert.Contains("Line 1", HelpDocumenter.LastError);
        }
    }
}
