// Stands in for Visual Studio: part of the plain host that loads x.doc on Linux (see README).
// A document is an editor tab holding a plain text box; its selection and edit points work on the
// box's own text and caret. OutlineSection folds nothing here: it records the outlined lines in the
// "Outlining" pane of the Output box.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using EnvDTE;

namespace VisualStudio
{
    /// <summary>Stands for Document: a file opened in an editor tab.</summary>
    public class Doc
    {
        private readonly Selection _selection;

        public Doc(Ide ide, string path)
        {
            Ide = ide;
            FullName = Path.GetFullPath(path);
            Box = new TextBox { Multiline = true, AcceptsReturn = true, AcceptsTab = true, WordWrap = false, ScrollBars = ScrollBars.Both, Dock = DockStyle.Fill, Font = new Font(FontFamily.GenericMonospace, 10), Text = File.ReadAllText(FullName) };
            Page = new TabPage(Path.GetFileName(FullName));
            Page.Controls.Add(Box);
            ActiveWindow = new Win(Path.GetFileName(FullName), Box, null);
            _selection = new Selection(this);
        }

        public Ide Ide { get; private set; }
        public TextBox Box { get; private set; }
        public TabPage Page { get; private set; }
        public string FullName { get; private set; }
        public Win ActiveWindow { get; private set; }

        public string Language
        {
            get { return Path.GetExtension(FullName).ToLowerInvariant() == ".cs" ? "CSharp" : "Plain Text"; }
        }

        public int TabSize
        {
            get { return 4; }
        }

        public object Selection
        {
            get { return Automation.Wrap<TextSelection>(_selection); }
        }

        /// <summary>Only a C# file has a code model; the stand-in reads it with Roslyn (CodeModel).</summary>
        public ProjectFile ProjectItem
        {
            get { return Language == "CSharp" ? new ProjectFile() : null; }
        }

        public Lines Read()
        {
            return new Lines(Box.Text, TabSize);
        }
    }

    /// <summary>Stands for ProjectItem and its FileCodeModel.</summary>
    public class ProjectFile
    {
        public ProjectFile FileCodeModel
        {
            get { return this; }
        }
    }

    /// <summary>The editor's text cut into 1-based lines; a line break is \r\n, \n or \r and counts as one character.</summary>
    public class Lines
    {
        private readonly List<int> _starts = new List<int>();
        private readonly List<string> _lines = new List<string>();
        private readonly int _tabSize;

        public Lines(string text, int tabSize)
        {
            Text = text;
            _tabSize = tabSize;
            int start = 0;
            for (int i = 0; i <= text.Length; i++)
            {
                if (i == text.Length || text[i] == '\r' || text[i] == '\n')
                {
                    _starts.Add(start);
                    _lines.Add(text.Substring(start, i - start));
                    if (i + 1 < text.Length && text[i] == '\r' && text[i + 1] == '\n') i++;
                    start = i + 1;
                }
            }
        }

        public string Text { get; private set; }

        public int Count
        {
            get { return _lines.Count; }
        }

        public string this[int line]
        {
            get { return _lines[line - 1]; }
        }

        public int ClampLine(int line)
        {
            return Math.Max(1, Math.Min(line, Count));
        }

        public int Index(int line, int offset)
        {
            line = ClampLine(line);
            return _starts[line - 1] + Math.Max(1, Math.Min(offset, this[line].Length + 1)) - 1;
        }

        public void Locate(int index, out int line, out int offset)
        {
            line = Count;
            while (line > 1 && _starts[line - 1] > index) line--;
            offset = index - _starts[line - 1] + 1;
            if (offset > this[line].Length + 1 && line < Count)
            {
                line++;
                offset = 1;
            }
            offset = Math.Max(1, Math.Min(offset, this[line].Length + 1));
        }

        /// <summary>Tabs widen to the next tab stop.</summary>
        public int DisplayColumn(int line, int offset)
        {
            int column = 1;
            for (int i = 0; i < offset - 1 && i < this[line].Length; i++)
            {
                column += this[line][i] == '\t' ? _tabSize - (column - 1) % _tabSize : 1;
            }
            return column;
        }

        public int Offset(int line, int displayColumn)
        {
            int offset = 1;
            while (offset <= this[line].Length && DisplayColumn(line, offset + 1) <= displayColumn) offset++;
            return offset;
        }
    }

    /// <summary>Stands for VirtualPoint and EditPoint: a line and character offset in a document.</summary>
    public class Point
    {
        private readonly Doc _doc;
        private int _line, _offset;

        public Point(Doc doc, int line, int offset)
        {
            _doc = doc;
            _line = line;
            _offset = offset;
        }

        public int Line
        {
            get { return _line; }
        }

        public int LineCharOffset
        {
            get { return _offset; }
        }

        public int DisplayColumn
        {
            get { return _doc.Read().DisplayColumn(_line, _offset); }
        }

        public int LineLength
        {
            get { return _doc.Read()[_line].Length; }
        }

        public bool AtStartOfDocument
        {
            get { return _line == 1 && _offset == 1; }
        }

        public bool AtEndOfDocument
        {
            get { Lines lines = _doc.Read(); return _line == lines.Count && _offset > lines[_line].Length; }
        }

        public Point CreateEditPoint()
        {
            return new Point(_doc, _line, _offset);
        }

        public void StartOfLine()
        {
            _offset = 1;
        }

        public void EndOfLine()
        {
            _offset = LineLength + 1;
        }

        public void LineUp(int count)
        {
            LineDown(-count);
        }

        public void LineDown(int count)
        {
            Lines lines = _doc.Read();
            lines.Locate(lines.Index(_line + count, _offset), out _line, out _offset);
        }

        public void CharRight(int count)
        {
            Lines lines = _doc.Read();
            lines.Locate(lines.Index(_line, _offset) + count, out _line, out _offset);
        }

        public void EndOfDocument()
        {
            Lines lines = _doc.Read();
            _line = lines.Count;
            _offset = lines[_line].Length + 1;
        }

        public string GetLines(int start, int exclusiveEnd)
        {
            Lines lines = _doc.Read();
            List<string> result = new List<string>();
            for (int line = start; line < exclusiveEnd; line++) result.Add(lines[line]);
            return string.Join("\r\n", result);
        }

        public string GetText(object count)
        {
            Lines lines = _doc.Read();
            int index = lines.Index(_line, _offset);
            return lines.Text.Substring(index, Math.Min((int)count, lines.Text.Length - index));
        }

        public Element get_CodeElement(vsCMElement scope)
        {
            Lines lines = _doc.Read();
            return CodeModel.Find(lines.Text, lines.Index(_line, _offset), scope);
        }
    }

    /// <summary>Stands for TextSelection: the editor box's selection, with an anchor and an active end.</summary>
    public class Selection
    {
        private readonly Doc _doc;
        private int _anchor, _active;

        public Selection(Doc doc)
        {
            _doc = doc;
        }

        public Point ActivePoint
        {
            get
            {
                Sync();
                int line, offset;
                _doc.Read().Locate(_active, out line, out offset);
                return new Point(_doc, line, offset);
            }
        }

        public void MoveToLineAndOffset(int line, int offset, bool extend)
        {
            Sync();
            _active = _doc.Read().Index(line, offset);
            if (!extend) _anchor = _active;
            Show();
        }

        public void MoveTo(int line, int displayColumn, bool extend)
        {
            Lines lines = _doc.Read();
            MoveToLineAndOffset(line, lines.Offset(lines.ClampLine(line), displayColumn), extend);
        }

        public void SwapAnchor()
        {
            Sync();
            int anchor = _anchor;
            _anchor = _active;
            _active = anchor;
        }

        /// <summary>Replaces the selection with the clipboard's text, its line breaks made the document's own.</summary>
        public void Paste()
        {
            Sync();
            // The whole text is set, as Mono's box does not redraw the lines below a replaced selection.
            string text = _doc.Box.Text;
            string pasted = Regex.Replace(Clipboard.GetText(), "\r\n|\r|\n", text.Contains("\r\n") ? "\r\n" : "\n");
            int start = Math.Min(_anchor, _active);
            // Mono's box, focused and scrolled sideways, reads the emptied lines' selection while it sets the text.
            _doc.Box.Select(0, 0);
            _doc.Box.ScrollToCaret();
            _doc.Box.Text = text.Substring(0, start) + pasted + text.Substring(Math.Max(_anchor, _active));
            _anchor = _active = start + pasted.Length;
            Show();
        }

        public void OutlineSection()
        {
            Sync();
            int first, last, offset;
            Lines lines = _doc.Read();
            lines.Locate(Math.Min(_anchor, _active), out first, out offset);
            lines.Locate(Math.Max(_anchor, _active), out last, out offset);
            _doc.Ide.Outline(_doc, first, last);
        }

        /// <summary>Takes over a selection that the user made in the box.</summary>
        private void Sync()
        {
            // Mono's SelectionLength miscounts line breaks; the selected text has the right length.
            TextBox box = _doc.Box;
            int length = box.SelectedText.Length;
            if (box.SelectionStart != Math.Min(_anchor, _active) || length != Math.Abs(_anchor - _active))
            {
                _anchor = box.SelectionStart;
                _active = box.SelectionStart + length;
            }
        }

        private void Show()
        {
            _doc.Box.Select(Math.Min(_anchor, _active), Math.Abs(_anchor - _active));
            _doc.Box.ScrollToCaret();
        }
    }
}
