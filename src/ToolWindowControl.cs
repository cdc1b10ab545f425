/*
 * Shows the XML documentation comment under the Visual Studio caret as HTML in a tool window, and
 * edits such comments in place. A timer polls a shared TextCaretTracker. UpdateCaretResponse waits
 * until the caret has stayed put for PauseInterval, then OnCaretChange collects the run of
 * documentation lines around the caret, has HelpDocumenter turn it into HTML and shows it in the
 * embedded browser. Toolbar actions step between blocks, collapse them, or import and export them,
 * rewriting editor text through the selection and the clipboard. The DTE objects are static and
 * must be set by ConnectDTEEnvironment before a control is built, because the constructor hooks
 * editor events through them. Editor events only raise a flag that makes the next timer tick treat
 * the caret as moved.
 */
namespace x.doc
{
  using System;
  using System.Runtime.InteropServices;
  using System.ComponentModel;
  using System.Windows.Forms;
  using System.Resources;
  using EnvDTE;
  using EnvDTE80;

  /// <summary>
  /// Interaction logic for ToolWindowControl.
  /// </summary>
  public partial class ToolWindowControl : System.Windows.Forms.UserControl
  {
    #region Private Types
    /// <summary>
    /// One run of consecutive documentation lines. Text holds every line followed by "\r" and stays
    /// null when no block was found, which is how every caller tests for "no block". StartPoint is
    /// the start of the first line and EndPoint the end of the last line.
    /// </summary>
    private struct XmlCommentDocumentation
    {
      public TextCaretTracker.CaretInformation.Position StartPoint, EndPoint;
      public string Text;
      /// <summary>
      /// 1-based character offset of the first non-blank character of the block's first line.
      /// Selections of a block start here, so leading indentation is left out.
      /// </summary>
      public int StartSectionPosition;
    }
  
    /// <summary>
    /// Changed means the caret moved since the last render and a render is still owed once the
    /// pause has passed.
    /// </summary>
    private enum CaretChangeState
    {
      Unchanged,
      Changed,
    }

    /// <summary>
    /// Compared with the first character of the key string passed to OnDTEAfterKeyPress.
    /// </summary>
    private enum KeyCode
    {
      VK_DELETE = 127,
    }

    /// <summary>
    /// Set by GetCodeElement from Document.Language. It decides which lines are skipped as comment
    /// or attribute lines when looking for a declaration.
    /// </summary>
    private enum CodeLanguage
    {
      Unknown = 0,
      CS,
      VB,
      CPP
    };
    #endregion

    #region Private Variables
    private System.ComponentModel.IContainer components;
    private System.Windows.Forms.ToolStrip tsDoc;
    /// <summary>
    /// Shows the rendered HTML. Navigation away from the blank page is cancelled in
    /// wbDoc_Navigating.
    /// </summary>
    private System.Windows.Forms.WebBrowser wbDoc;
    /// <summary>
    /// Drives all caret polling; each tick calls UpdateCaretResponse.
    /// </summary>
    private System.Windows.Forms.Timer tmrEvent;
    private System.Windows.Forms.ToolStripComboBox tscmbStyle;
    private System.Windows.Forms.ToolStripButton tsbImportItem;
    private System.Windows.Forms.ToolStripButton tsbExportItem;
   private System.Windows.Forms.ToolStripSeparator tsDocSep1;
    private System.Windows.Forms.ToolStripButton tsbImportAll;
    private System.Windows.Forms.ToolStripButton tsbExportAll;
    private System.Windows.Forms.Panel pnlContent;
    private System.Windows.Forms.ToolStripButton tsbCollapseDocumentation;
    private System.Windows.Forms.ToolStripSeparator tsDocSep2;
    private System.Windows.Forms.ToolStripSeparator tsDocSep0;
    private System.Windows.Forms.ToolStripButton tsbPriorDocumentation;
    private System.Windows.Forms.ToolStripButton tsbNextDocumentation;
    /// <summary>
    /// DateTime ticks of the last caret change seen or of the last render, measured against
    /// PauseInterval to decide when to render.
    /// </summary>
    private long _lastCaretInfoTicks = 0;
    private CaretChangeState _caretChangeIndicator = CaretChangeState.Unchanged;
    /// <summary>
    /// Copy of the caret state from the previous poll, refilled through CopyFrom. Navigation,
    /// import and export read the active document from it rather than asking the editor again.
    /// </summary>
    private TextCaretTracker.CaretInformation _lastCaretInfoUsed = new TextCaretTracker.CaretInformation();
    /// <summary>
    /// Block found at the last render. The toolbar state and the single-item import and export act
    /// on it.
    /// </summary>
    private XmlCommentDocumentation _lastDocumentation = new XmlCommentDocumentation();
    /// <summary>
    /// Last error message written to the output pane, so re-rendering the same broken block does
    /// not print it again.
    /// </summary>
    private string _lastTransformError = null;
    /// <summary>
    /// Set by ForceCaretUpdate and consumed by the next timer tick.
    /// </summary>
    private bool _forceCaretUpdate = false;
    private EnvDTE.WindowEvents _windowsEvents;
    private EnvDTE.DocumentEvents _documentEvents;
    private EnvDTE80.TextDocumentKeyPressEvents _textDocumentKeyPressEvents;
    /// <summary>
    /// Static, so every instance of the control shares one editor connection and one caret tracker.
    /// </summary>
    private static EnvDTE.DTE _applicationDTEObject = null;
    private static EnvDTE80.DTE2 _applicationDTE2Object = null;
    private static EnvDTE.AddIn _addInInstance = null;
    private static EnvDTE.OutputWindowPane _outputWindowPane = null;
    private static TextCaretTracker _caretTracker = null;
    private static int _timerInterval;
    /// <summary>
    /// Milliseconds the caret must stay still before a render. It is set to 500 in the constructor.
    /// </summary>
    private static int _pauseInterval;


    #endregion

    #region Public Static Properties
    /// <summary>
    /// Compared with the caption of a newly activated window, so focusing this tool window does not
    /// force a re-render.
    /// </summary>
    public static string ToolWindowName { get { return "x.doc"; } }

    public static string ToolWindowClassName { get { return ToolWindowName + ".ToolWindowControl"; } }

    public static int TimerInterval { get { return _timerInterval; } set { _timerInterval = value; } }

    public static int PauseInterval { get { return _pauseInterval; } set { _pauseInterval = value; } }
    #endregion

    #region Connect And Disconnect From The DTE Environment
    /// <summary>
    /// Must run before any ToolWindowControl is constructed. application must implement both DTE
    /// and DTE2, or one of the casts throws an InvalidCastException.
    /// </summary>
    public static void ConnectDTEEnvironment(object application, EnvDTE.AddIn addInInstance, EnvDTE.OutputWindowPane outputWindowPane)
    {
      HelpDocumenter.Connect();
      _applicationDTEObject = (EnvDTE.DTE)application;
      _applicationDTE2Object = (EnvDTE80.DTE2)application;
      _addInInstance = addInInstance;
      _outputWindowPane = outputWindowPane;
      _caretTracker = new TextCaretTracker(_applicationDTE2Object);
    }

    /// <summary>
    /// Once the DTE2 reference is null, the next timer tick stops the timer instead of polling.
    /// </summary>
    public static void DisconnectDTEEnvironment()
    {
      HelpDocumenter.Disconnect();
      _applicationDTEObject = null;
      _applicationDTE2Object = null;
      _addInInstance = null;
      _outputWindowPane = null;
    }
    #endregion

    #region Private Methods
    /// <summary>
    /// Counts the columns taken by the part of line that remains after removing the text
    /// RemoveDocumentationTags returns for it, then adds charPosition. A tab counts as
    /// document.TabSize columns but as one character. Example: if that remaining text is "\t/// "
    /// with TabSize 4 and charPosition is 3, the column is 4+1+1+1+1+3 = 11 and actualCharPosition
    /// is 5+3 = 8.
    /// </summary>
    private int ConvertCharToColumnPosition(EnvDTE.Document document, string line, int charPosition, ref int actualCharPosition)
    {
      string blankedLine = HelpDocumenter.RemoveDocumentationTags(line);

      blankedLine = line.Replace(blankedLine, string.Empty);
      int column = 0;
      actualCharPosition = 0;

      foreach (char c in blankedLine)
      {
        ++actualCharPosition;

        if (c == '\t')
        {
          column += document.TabSize;
        }
        else
        {
          column++;
        }
      }

      actualCharPosition += charPosition;
      return column + charPosition;
    }

    private string FormatDocumentationError(EnvDTE.Document document, string documentationError, XmlCommentDocumentation documentation)
    {
      string content = documentation.Text;
      string[] lines = content.Split('\r');

      int lineOffset = documentation.StartPoint.Row - 1;
      int columnOffset = 0;

      string[] words = documentationError.Split(' ');

      string errorMessage = string.Empty;
      int blockLine = 0;
      int editorLine = 0, editorCharPosition = 0;

      for (int i = 0; i < words.Length; ++i)
      {
        string keyword = words[i].ToLower();
        string rewrittenNumber = null;
        string wordToParse = null;

        // The last word has no following word, so it is never parsed as a keyword.
        if (i < words.Length - 1)
        {
          wordToParse = words[i + 1];

          // Only the part before the first ',', '.' or ':' is parsed, so a trailing comma or
          // period survives the rewrite.
          string[] parsedWord = wordToParse.Split(',', '.', ':');

          try
          {
            int number = int.Parse(parsedWord[0]);

            // keyword is lower-cased, so "Line" matches as well.
            if (keyword == "line")
            {
              blockLine = number;
              number += lineOffset;
              editorLine = number;
              rewrittenNumber = number.ToString();
            }

            // This depends on a "line" word coming earlier in the message. Otherwise
            // blockLine is still 0, lines[-1] throws, and the catch leaves the word
            // unchanged.
            if (keyword == "position")
            {
              number = ConvertCharToColumnPosition(document, lines[blockLine - 1], number, ref editorCharPosition);
              number += columnOffset;
              rewrittenNumber = number.ToString();
              keyword = "column";

              // Keeps the capital when the message wrote "Position".
              if (words[i].StartsWith("P"))
              {
                keyword = "Column";
              }
              words[i] = keyword;
            }

            // Only a word that parsed as a number is rewritten; an empty one, as after a double
            // space or before a ',', '.' or ':', has failed the parse above.
            wordToParse = wordToParse.Replace(parsedWord[0], rewrittenNumber);
          }
          catch
          {
            // ignore!
          }
        }

        if (i == 0)
        {
          errorMessage = words[i];
        }
        else
        {
          errorMessage += " " + words[i];
        }

        // The rewritten number word is appended here and skipped by the loop. A number after any
        // other keyword leaves rewrittenNumber null and is copied unchanged on the next pass.
        if (rewrittenNumber != null)
        {
          errorMessage = errorMessage + " " + wordToParse;
          ++i;
        }
      }

      // editorLine and editorCharPosition keep the last values parsed, or 0 when the message had
      // no line or position.
      errorMessage = document.FullName + "(" + editorLine.ToString() + "," + editorCharPosition.ToString() + "): " + errorMessage;
      return errorMessage;
    }

    /// <summary>
    /// Assigning DocumentText loads about:blank first, which is the one navigation wbDoc_Navigating
    /// lets through.
    /// </summary>
    private void SetBrowserHtml(string html)
    {
      wbDoc.DocumentText = html;
    }

    /// <summary>
    /// Finds the code element declared under the block at the caret. From the caret line it steps
    /// down over "/// " comment lines and "[" attribute lines (only when the language is C#) to the
    /// first other line, then probes that line for each element kind. Returns null for a blank line
    /// or when no probe answers.
    /// </summary>
    private EnvDTE.CodeElement GetCodeElement(EnvDTE.Document document)
    {
      if (document == null)
      {
        return null;
      }

      EnvDTE.TextSelection selection = document.Selection as EnvDTE.TextSelection;

      if (selection == null)
      {
        return null;
      }

      CodeLanguage language = CodeLanguage.Unknown;

      switch (document.Language)
      {
        case "CSharp": language = CodeLanguage.CS; break;
      }

      EnvDTE.EditPoint editPoint = selection.ActivePoint.CreateEditPoint();

      editPoint.StartOfLine();

      string lineText = null;

      do
      {
        lineText = editPoint.GetText(editPoint.LineLength).Trim();

        if (
          (language == CodeLanguage.CS && lineText.StartsWith("/// ")) ||
          (language == CodeLanguage.CS && lineText.StartsWith("[")) ||
          (language == CodeLanguage.VB && lineText.StartsWith("''' ")) ||
          (language == CodeLanguage.VB && lineText.StartsWith("<"))
          )
        {
          editPoint.LineDown(1);
          editPoint.StartOfLine();
        }
        else
        {
          break;
        }
      }
      while (!editPoint.AtEndOfDocument);

      EnvDTE.CodeElement codeElement = null;

      // Example of the probing below: on a method line inside class N.C, the class probe answers
      // N.C and the function probe N.C.M, so N.C.M is returned.
      if (lineText != null && lineText.Length > 0)
      {
        // Every kind is probed. A probe answers with the innermost element of its kind, so of the
        // answers the one with the longest full name is the element declared on this line.
        EnvDTE.vsCMElement[] headerScopes =
        {
          EnvDTE.vsCMElement.vsCMElementFunction,
          EnvDTE.vsCMElement.vsCMElementProperty,
          EnvDTE.vsCMElement.vsCMElementVariable,
          EnvDTE.vsCMElement.vsCMElementEvent,
          EnvDTE.vsCMElement.vsCMElementClass,
          EnvDTE.vsCMElement.vsCMElementInterface,
          EnvDTE.vsCMElement.vsCMElementStruct,
          EnvDTE.vsCMElement.vsCMElementEnum
        };

        // The walk starts at the declaration itself: the blanks before a nested type still lie in
        // the type around it.
        string line = editPoint.GetText(editPoint.LineLength);
        // Counts leading whitespace characters. CharRight moves by characters, so a tab counts
        // once here.
        int indent = line.Length - line.TrimStart().Length;

        foreach (EnvDTE.vsCMElement headerScope in headerScopes)
        {
          editPoint.StartOfLine();
          editPoint.CharRight(indent);

          // For each kind the probe moves one character right until it gets an answer.
          // get_CodeElement throws where no element of that kind exists, which the catch absorbs
          // before stepping on.
          for (int i = indent; i < editPoint.LineLength; ++i)
          {
            try
            {
              EnvDTE.CodeElement probed = editPoint.get_CodeElement(headerScope);

              if (probed != null)
              {
                if (codeElement == null || probed.FullName.Length > codeElement.FullName.Length)
                {
                  codeElement = probed;
                }

                break;
              }
            }
            catch
            {
              // Ignore
            }

            editPoint.CharRight(1);
          }
        }
      }

      return codeElement;
    }

    /// <summary>
    /// Returns 0 when there is no text document. Otherwise it reads the line number of a separate
    /// edit point moved to the end, so the selection is not moved.
    /// </summary>
    private int GetDocumentLastLineNo()
    {
      if (_lastCaretInfoUsed.ActiveDocument == null ||
        _lastCaretInfoUsed.ActiveDocument.Selection == null ||
        !(_lastCaretInfoUsed.ActiveDocument.Selection is EnvDTE.TextSelection)
        )
      {
        return 0;
      }

      EnvDTE.TextSelection selection = _lastCaretInfoUsed.ActiveDocument.Selection as EnvDTE.TextSelection;
      EnvDTE.EditPoint editPoint = selection.ActivePoint.CreateEditPoint();

      editPoint.EndOfDocument();
      return editPoint.Line;
    }

    /// <summary>
    /// Scans rows from lineNo down to the end of the document for the first documentation line. The
    /// block returned may start above lineNo, because the block grows upward too. Each probe moves
    /// the editor selection, so the caret is left on the last row probed. On success lineNo becomes
    /// the row above the block; when nothing is found, lineNo becomes 0 and Text stays null.
    /// </summary>
    private XmlCommentDocumentation GetNextXmlCommentDocumentation(ref int lineNo)
    {
      XmlCommentDocumentation documentation = new XmlCommentDocumentation();

      if (_lastCaretInfoUsed.ActiveDocument == null ||
        _lastCaretInfoUsed.ActiveDocument.Selection == null ||
        !(_lastCaretInfoUsed.ActiveDocument.Selection is EnvDTE.TextSelection)
        )
      {
        return documentation;
      }

      TextCaretTracker.CaretInformation caretInfo = new TextCaretTracker.CaretInformation();

      caretInfo.ActiveDocument = _lastCaretInfoUsed.ActiveDocument;

      int lastLineNo = GetDocumentLastLineNo();

      for (int i = lineNo; i <= lastLineNo; ++i)
      {
        caretInfo.CaretPosition.SetPosition(i, 1, 1);
        documentation = GetXmlCommentDocumentation(caretInfo, null);

        if (documentation.Text != null)
        {
          lineNo = documentation.StartPoint.Row - 1;

          if (lineNo <= lastLineNo)
          {
            break;
          }
          else
          {
            lineNo = 0;
            break;
          }
        }
      }

      if (documentation.Text == null)
      {
        lineNo = 0;
      }

      return documentation;
    }

    /// <summary>
    /// Mirror of the forward scan, walking rows from lineNo up to 1 and moving the selection the
    /// same way. lineNo becomes the row above the block, or 0 when the block starts on row 1, and
    /// is left unchanged when nothing is found. Example with blocks on rows 3-5 and 10-12: starting
    /// at 20 gives 10-12 with lineNo 9, then 3-5 with lineNo 2, then no block.
    /// </summary>
    private XmlCommentDocumentation GetPriorXmlCommentDocumentation(ref int lineNo)
    {
      XmlCommentDocumentation documentation = new XmlCommentDocumentation();

      if (_lastCaretInfoUsed.ActiveDocument == null ||
        _lastCaretInfoUsed.ActiveDocument.Selection == null ||
        !(_lastCaretInfoUsed.ActiveDocument.Selection is EnvDTE.TextSelection)
        )
      {
        return documentation;
      }

      TextCaretTracker.CaretInformation caretInfo = new TextCaretTracker.CaretInformation();

      caretInfo.ActiveDocument = _lastCaretInfoUsed.ActiveDocument;

      for (int i = lineNo; i >= 1; --i)
      {
        caretInfo.CaretPosition.SetPosition(i, 1, 1);
        documentation = GetXmlCommentDocumentation(caretInfo, null);

        if (documentation.Text != null)
        {
          lineNo = documentation.StartPoint.Row - 1;

          if (lineNo >= 1)
          {
            break;
          }
          else
          {
            lineNo = 0;
            break;
          }
        }
      }

      return documentation;
    }

    /// <summary>
    /// With caretInfo given, the document's selection is first moved to the caret position, and its
    /// Selection must be a TextSelection because the cast result is used directly. Otherwise the
    /// given selection is read in place. If the caret's row is a documentation line, the block is
    /// grown upward and downward over neighbouring documentation lines.
    /// </summary>
    private XmlCommentDocumentation GetXmlCommentDocumentation(TextCaretTracker.CaretInformation caretInfo, EnvDTE.TextSelection selection)
    {
      XmlCommentDocumentation documentation = new XmlCommentDocumentation();

      if (caretInfo != null && caretInfo.ActiveDocument != null)
      {
        selection = caretInfo.ActiveDocument.Selection as EnvDTE.TextSelection;
        selection.MoveToLineAndOffset(caretInfo.CaretPosition.Row, caretInfo.CaretPosition.CharOffset, false);
      }

      if (selection != null)
      {
        EnvDTE.EditPoint editPoint = selection.ActivePoint.CreateEditPoint();

        // GetLines(n, n + 1) returns the text of row n alone.
        if (HelpDocumenter.IsDocumentationLine(editPoint.GetLines(editPoint.Line, editPoint.Line + 1)))
        {
          EnvDTE.EditPoint tempEditPoint = editPoint.CreateEditPoint();

          tempEditPoint.EndOfLine();
          // Both points start on the caret's row; the walks below move StartPoint up and EndPoint
          // down.
          documentation.EndPoint = new TextCaretTracker.CaretInformation.Position(tempEditPoint.Line, tempEditPoint.DisplayColumn, tempEditPoint.LineCharOffset);
          tempEditPoint.StartOfLine();
          documentation.StartPoint = new TextCaretTracker.CaretInformation.Position(tempEditPoint.Line, tempEditPoint.DisplayColumn, tempEditPoint.LineCharOffset);

          string txt = tempEditPoint.GetLines(tempEditPoint.Line, tempEditPoint.Line + 1);

          documentation.Text = txt + "\r";

          // Earlier lines are prepended, so Text stays in document order.
          while (!tempEditPoint.AtStartOfDocument)
          {
            tempEditPoint.LineUp(1);
            tempEditPoint.StartOfLine();
            txt = tempEditPoint.GetLines(tempEditPoint.Line, tempEditPoint.Line + 1);

            if (!HelpDocumenter.IsDocumentationLine(txt))
            {
              break;
            }

            documentation.Text = txt + "\r" + documentation.Text;
            documentation.StartPoint.SetPosition(tempEditPoint.Line, tempEditPoint.DisplayColumn, tempEditPoint.LineCharOffset);
          }

          tempEditPoint = editPoint.CreateEditPoint();
          tempEditPoint.EndOfLine();

          while (!tempEditPoint.AtEndOfDocument)
          {
            tempEditPoint.LineDown(1);
            tempEditPoint.EndOfLine();
            txt = tempEditPoint.GetLines(tempEditPoint.Line, tempEditPoint.Line + 1);

            if (!HelpDocumenter.IsDocumentationLine(txt))
            {
              break;
            }

            documentation.Text += txt + "\r";
            documentation.EndPoint.SetPosition(tempEditPoint.Line, tempEditPoint.DisplayColumn, tempEditPoint.LineCharOffset);
          }
        }
      }

      if (documentation.Text != null)
      {
        string trimmedText = documentation.Text.TrimStart();

        // Leading whitespace count plus one. Example: a first line "    /// <summary>" gives 5.
        documentation.StartSectionPosition = documentation.Text.Length - trimmedText.Length + 1;
      }

      return documentation;
    }

    /// <summary>
    /// Renders right away without waiting for the pause. OnCaretChange must run before the toolbar
    /// update because it refreshes _lastDocumentation, which that update reads.
    /// </summary>
    private void UpdateWindowState()
    {
      TextCaretTracker.CaretInformation caretInfo = _caretTracker.TrackCaret();

      OnCaretChange(caretInfo);
      _caretChangeIndicator = CaretChangeState.Unchanged;
      UpdateWindowState(caretInfo, _lastDocumentation);
      _lastCaretInfoUsed.CopyFrom(caretInfo);
    }

    /// <summary>
    /// With no document, every control is disabled. Otherwise Import Item is enabled only for a
    /// block holding an include line and Export Item only for a block without one. Both export
    /// buttons are turned off for a file without a code model, since export locates the element
    /// through it.
    /// </summary>
    private void UpdateWindowState(TextCaretTracker.CaretInformation caretInfo, XmlCommentDocumentation documentation)
    {
      if (caretInfo.ActiveDocument == null)
      {
        tsbNextDocumentation.Enabled = false;
        tsbPriorDocumentation.Enabled = false;
        tsbImportItem.Enabled = false;
        tsbExportItem.Enabled = false;
        tsbImportAll.Enabled = false;
        tsbExportAll.Enabled = false;
        tsbCollapseDocumentation.Enabled = false;
        tscmbStyle.Enabled = false;
        return;
      }

      tsbNextDocumentation.Enabled = true;
      tsbPriorDocumentation.Enabled = true;
      tsbImportAll.Enabled = true;
      tsbExportAll.Enabled = true;
      tsbCollapseDocumentation.Enabled = true;
      tscmbStyle.Enabled = true;

      if (documentation.Text != null)
      {
        string includeDocumentationLine = HelpDocumenter.GetIncludeDocumentationLine(documentation.Text);

        tsbImportItem.Enabled =  (includeDocumentationLine != null);
        tsbExportItem.Enabled =  (includeDocumentationLine == null);
      }
      else
      {
        tsbImportItem.Enabled = false;
        tsbExportItem.Enabled = false;
      }

      if (caretInfo.ActiveDocument.ProjectItem == null || caretInfo.ActiveDocument.ProjectItem.FileCodeModel == null)
      {
        tsbExportAll.Enabled = false;
        tsbExportItem.Enabled = false;
      }
    }

    /// <summary>
    /// Invalidate and Update repaint the toolbar at once, so the disabled state shows while the
    /// following action runs on the UI thread.
    /// </summary>
    private void DisableWindowControls()
    {
      tsbNextDocumentation.Enabled = false;
      tsbPriorDocumentation.Enabled = false;
      tsbImportItem.Enabled = false;
      tsbExportItem.Enabled = false;
      tsbImportAll.Enabled = false;
      tsbExportAll.Enabled = false;
      tsbCollapseDocumentation.Enabled = false;
      tscmbStyle.Enabled = false;

      tsDoc.Invalidate();
      tsDoc.Update();
    }

    /// <summary>
    /// Takes effect only on the next timer tick.
    /// </summary>
    private void ForceCaretUpdate()
    {
      _forceCaretUpdate = true;
    }

    /// <summary>
    /// Debounces caret movement. Example with PauseInterval 500 and a 100 ms timer: a move at t=0
    /// marks Changed, and ticks at 100-400 see no change but too little elapsed time. The tick at
    /// 500 renders. A document switch is handled as soon as the change is seen. ignoreElapsedTime
    /// makes a second call with an unmoved caret render at once.
    /// </summary>
    private void UpdateCaretResponse(bool updateUI, bool ignoreElapsedTime)
    {
      TextCaretTracker.CaretInformation caretInfo = _caretTracker.TrackCaret();

      if (_lastCaretInfoUsed != caretInfo)
      {
        _caretChangeIndicator = CaretChangeState.Changed;
        if (caretInfo.ActiveDocument != _lastCaretInfoUsed.ActiveDocument)
        {
          OnCaretDocumentChange(caretInfo);
        }
        _lastCaretInfoTicks = System.DateTime.Now.Ticks;
      }
      else if (_caretChangeIndicator == CaretChangeState.Changed)
      {
        DateTime now = DateTime.Now;

        if (now.Ticks - _lastCaretInfoTicks >= PauseInterval * TimeSpan.TicksPerMillisecond || ignoreElapsedTime)
        {
          OnCaretChange(caretInfo);
          _caretChangeIndicator = CaretChangeState.Unchanged;
          if (updateUI)
          {
            UpdateWindowState(caretInfo, _lastDocumentation);
          }
          _lastCaretInfoTicks = System.DateTime.Now.Ticks;
        }
      }
      _lastCaretInfoUsed.CopyFrom(caretInfo);
    }

    /// <summary>
    /// Selects the first block at or below the caret row, from its first non-blank character to the
    /// end of its last line. SwapAnchor leaves the active point at the start. Returns false and
    /// leaves the selection wherever the scan stopped when no block is found.
    /// </summary>
    private bool SelectCommentSection(TextCaretTracker.CaretInformation caretInfo)
    {
      bool result = false;
      XmlCommentDocumentation documentation = new XmlCommentDocumentation();
      EnvDTE.TextSelection selection = caretInfo.ActiveDocument.Selection as EnvDTE.TextSelection;
      int lineNo = selection.ActivePoint.Line;

      documentation = GetNextXmlCommentDocumentation(ref lineNo);

      if (documentation.Text != null)
      {
        selection.MoveToLineAndOffset(documentation.StartPoint.Row, documentation.StartSectionPosition, false);
        selection.MoveToLineAndOffset(documentation.EndPoint.Row, documentation.EndPoint.CharOffset, true);
        selection.SwapAnchor();
        result = true;
      }

      return result;
    }

    /// <summary>
    /// Selects the next block with the anchor at its end and the active point at its start. With no
    /// later block it restarts from row 1 once. restart is true on that pass, so the recursion
    /// stops and the containment check is skipped, letting the first block of the file be chosen.
    /// </summary>
    private void StepToNextDocumentation(bool restart)
    {
      XmlCommentDocumentation documentation = new XmlCommentDocumentation();
      EnvDTE.TextSelection selection = _lastCaretInfoUsed.ActiveDocument.Selection as EnvDTE.TextSelection;
      int lineNo = selection.ActivePoint.Line;
      int caretLineNo = lineNo;

      documentation = GetNextXmlCommentDocumentation(ref lineNo);

      // If the block found already contains the caret, the search moves past its end so that
      // "next" actually moves forward. The search moves the selection, so the caret line is the
      // one kept from before it.
      if (documentation.Text != null && !restart && documentation.StartPoint.Row <= caretLineNo)
      {
        lineNo = documentation.EndPoint.Row + 1;
        documentation = GetNextXmlCommentDocumentation(ref lineNo);
      }

      if (documentation.Text != null)
      {
        selection.MoveToLineAndOffset(documentation.EndPoint.Row, documentation.EndPoint.CharOffset, false);
        selection.MoveToLineAndOffset(documentation.StartPoint.Row, documentation.StartSectionPosition, true);
      }
      else if (!restart)
      {
        selection.MoveToLineAndOffset(1, 1, false);
        StepToNextDocumentation(true);
      }
    }

    /// <summary>
    /// Backward mirror of StepToNextDocumentation. A block ending on or below the caret row already
    /// holds the caret, so the search continues from the row above its start; with nothing above,
    /// the search wraps once to the last row.
    /// </summary>
    private void StepToPriorDocumentation(bool restart)
    {
      XmlCommentDocumentation documentation = new XmlCommentDocumentation();
      EnvDTE.TextSelection selection = _lastCaretInfoUsed.ActiveDocument.Selection as EnvDTE.TextSelection;
      int lineNo = selection.ActivePoint.Line;
      int caretLineNo = lineNo;

      documentation = GetPriorXmlCommentDocumentation(ref lineNo);

      if (documentation.Text != null && !restart && documentation.EndPoint.Row >= caretLineNo)
      {
        lineNo = documentation.StartPoint.Row - 1;
        documentation = GetPriorXmlCommentDocumentation(ref lineNo);
      }

      if (documentation.Text != null)
      {
        selection.MoveToLineAndOffset(documentation.EndPoint.Row, documentation.EndPoint.CharOffset, false);
        selection.MoveToLineAndOffset(documentation.StartPoint.Row, documentation.StartSectionPosition, true);
      }
      else if (!restart)
      {
        selection.MoveToLineAndOffset(GetDocumentLastLineNo(), 1, false);
        StepToPriorDocumentation(true);
      }
    }

    /// <summary>
    /// A null section counts as success and nothing changes. Otherwise the text is pasted over the
    /// block at or below the caret row, which replaces the clipboard's contents, and the new block
    /// is then selected again.
    /// </summary>
    private bool ReplaceCommentSection(TextCaretTracker.CaretInformation caretInfo, string commentSection)
    {
      if (commentSection == null)
      {
        return true;
      }

      if (caretInfo.ActiveDocument != null && caretInfo.ActiveDocument.Selection is EnvDTE.TextSelection)
      {
        _applicationDTE2Object.SuppressUI = true;

        if (SelectCommentSection(caretInfo))
        {
          EnvDTE.TextSelection selection = caretInfo.ActiveDocument.Selection as EnvDTE.TextSelection;

          // Extends the selection back to column 1 of the block's first row, so its indentation is
          // replaced along with the text.
          selection.MoveTo(selection.ActivePoint.Line, 1, true);
          Clipboard.SetData(DataFormats.Text, commentSection);
          selection.Paste();

          caretInfo = _lastCaretInfoUsed;
          caretInfo.CaretPosition = new TextCaretTracker.CaretInformation.Position(selection.ActivePoint.Line, selection.ActivePoint.DisplayColumn, selection.ActivePoint.LineCharOffset);
          SelectCommentSection(caretInfo);
          _applicationDTE2Object.SuppressUI = false;

          return true;
        }
      }

      return false;
    }

    /// <summary>
    /// Walks the blocks from the bottom up, selects each one and outlines it as a collapsible
    /// section. Afterwards it puts the caret back at the row and character offset it had before.
    /// </summary>
    private void CollapseAllDocumentationComments()
    {
      XmlCommentDocumentation documentation = new XmlCommentDocumentation();
      int lineNo = GetDocumentLastLineNo();

      _applicationDTE2Object.SuppressUI = true;
      EnvDTE.TextSelection selection = _lastCaretInfoUsed.ActiveDocument.Selection as EnvDTE.TextSelection;
      TextCaretTracker.CaretInformation.Position originalPos = new TextCaretTracker.CaretInformation.Position(
        selection.ActivePoint.Line,
        selection.ActivePoint.DisplayColumn,
        selection.ActivePoint.LineCharOffset);

      do
      {
        documentation = GetPriorXmlCommentDocumentation(ref lineNo);

        if (documentation.Text == null)
        {
          break;
        }

        selection.MoveToLineAndOffset(documentation.EndPoint.Row, documentation.EndPoint.CharOffset, false);
        selection.MoveToLineAndOffset(documentation.StartPoint.Row, documentation.StartSectionPosition, true);
        selection.OutlineSection();
      }
      while (lineNo >= 1);

      selection.MoveToLineAndOffset(originalPos.Row, originalPos.CharOffset, false);

      _applicationDTE2Object.SuppressUI = false;
    }

    /// <summary>
    /// Looks up the code element under the block at the caret and replaces the block with the
    /// section HelpDocumenter.ExportDocumentationComments returns for the block text and the
    /// element's full name.
    /// </summary>
    private void ExportCurrentDocumentationComment(bool updateUI)
    {
      CodeElement element = GetCodeElement(_lastCaretInfoUsed.ActiveDocument);

      if (element != null)
      {
        string elementName = element.FullName;

        if (_lastDocumentation.Text != null)
        {
          string newCommentSection = HelpDocumenter.ExportDocumentationComments(_lastDocumentation.Text, elementName);

          if (newCommentSection != null)
          {
            ReplaceCommentSection(_lastCaretInfoUsed, newCommentSection);
          }

          if (updateUI)
          {
            UpdateWindowState();
          }
        }
      }
      else
      {
        string documentationError = "Invalid code element for documentation starting at line 1, position 1.";
        HelpDocumenter documenter = new HelpDocumenter();
        string errorMessage = FormatDocumentationError(_lastCaretInfoUsed.ActiveDocument, documentationError, _lastDocumentation);
        string transformedHtml = documenter.RenderHtml(HelpDocumenter.GetErrorXml(errorMessage));

        // Ends each output pane entry with a line break.
        if (!errorMessage.EndsWith("\r"))
        {
          errorMessage += "\r";
        }

        if (transformedHtml != null)
        {
          SetBrowserHtml(transformedHtml);
          _outputWindowPane.OutputString(errorMessage);
        }
        else
        {
          _outputWindowPane.OutputString(HelpDocumenter.LastError);
        }
      }

      if (updateUI)
      {
        ActivateDocumentWindow();
      }
    }

    /// <summary>
    /// Exports every block, starting at the bottom. A replacement that changes a block's line count
    /// shifts only rows below it, which have already been handled, so the row found for the next
    /// block above stays valid.
    /// </summary>
    private void ExportAllDocumentationComments()
    {
      XmlCommentDocumentation documentation = new XmlCommentDocumentation();
      int lineNo = GetDocumentLastLineNo();

      _applicationDTE2Object.SuppressUI = true;
      EnvDTE.TextSelection selection = _lastCaretInfoUsed.ActiveDocument.Selection as EnvDTE.TextSelection;

      do
      {
        documentation = GetPriorXmlCommentDocumentation(ref lineNo);

        if (documentation.Text == null)
        {
          break;
        }

        selection.MoveToLineAndOffset(documentation.EndPoint.Row, documentation.EndPoint.CharOffset, false);
        selection.MoveToLineAndOffset(documentation.StartPoint.Row, documentation.StartSectionPosition, true);
        // When the selection differs from the last state, the first call records the change. The
        // second call sees an unmoved caret with a render owed and, because elapsed time is
        // ignored, renders at once, which loads _lastDocumentation for the export.
        UpdateCaretResponse(false, true);
        UpdateCaretResponse(false, true); // Yes - we want to do this twice.
        ExportCurrentDocumentationComment(false);
      }
      while (lineNo >= 1);

      // Leaves the caret at the top of the document.
      selection.MoveTo(1, 1, false);
      _applicationDTE2Object.SuppressUI = false;
      ActivateDocumentWindow();
    }

    /// <summary>
    /// Replaces the block at the caret with the section HelpDocumenter.ImportDocumentationComments
    /// builds from it. The stored external entry is deleted only when deleteExtDoc is set, a
    /// replacement happened and an element name came back.
    /// </summary>
    private void ImportCurrentDocumentationComment(bool updateUI, bool deleteExtDoc)
    {
      if (_lastDocumentation.Text != null)
      {
        string codeElementName = null;
        // Passing true makes the include get resolved and inlined for writing back. codeElementName
        // is returned so the caller can choose to delete the stored entry.
        string newCommentSection = HelpDocumenter.ImportDocumentationComments(_lastDocumentation.Text, true, ref codeElementName);

        if (newCommentSection != null)
        {
          ReplaceCommentSection(_lastCaretInfoUsed, newCommentSection);

          if (codeElementName != null)
          {
            if (deleteExtDoc)
            {
              HelpDocumenter.DeleteExternDocumentationXml(codeElementName);
            }
          }
        }

        if (updateUI)
        {
          UpdateWindowState();
        }
      }

      if (updateUI)
      {
        ActivateDocumentWindow();
      }
    }

    /// <summary>
    /// Same bottom-up walk and double caret poll as the export of all blocks. Stored external
    /// entries are kept because deleteExtDoc is false.
    /// </summary>
    private void ImportAllDocumentationComments()
    {
      XmlCommentDocumentation documentation = new XmlCommentDocumentation();
      int lineNo = GetDocumentLastLineNo();

      _applicationDTE2Object.SuppressUI = true;
      EnvDTE.TextSelection selection = _lastCaretInfoUsed.ActiveDocument.Selection as EnvDTE.TextSelection;

      do
      {
        documentation = GetPriorXmlCommentDocumentation(ref lineNo);

        if (documentation.Text == null)
        {
          break;
        }

        selection.MoveToLineAndOffset(documentation.EndPoint.Row, documentation.EndPoint.CharOffset, false);
        selection.MoveToLineAndOffset(documentation.StartPoint.Row, documentation.StartSectionPosition, true);
        UpdateCaretResponse(false, true);
        UpdateCaretResponse(false, true); // Yes - we want to do this twice.
        ImportCurrentDocumentationComment(false, false);
      }
      while (lineNo >= 1);

      _applicationDTE2Object.SuppressUI = false;
      ActivateDocumentWindow();
    }

    /// <summary>
    /// Gives focus back to the editor window of the document after a toolbar click.
    /// </summary>
    private void SetActiveDocument(EnvDTE.Document document)
    {
      if (document != null)
      {
        document.ActiveWindow.Activate();
      }
    }

    private void ActivateDocumentWindow()
    {
      SetActiveDocument(_lastCaretInfoUsed.ActiveDocument);
    }

    /// <summary>
    /// For a C# document, or for no document at all, HelpDocumenter is given the new file (null
    /// when none). If that fails, the error is shown in the browser and written to the output pane.
    /// Documents in other languages leave the current code file as it was.
    /// </summary>
    private void OnCaretDocumentChange(TextCaretTracker.CaretInformation caretInfo)
    {
      string fullName = (caretInfo.ActiveDocument == null ? null : caretInfo.ActiveDocument.FullName);

      if (caretInfo.ActiveDocument == null || caretInfo.ActiveDocument.Language == "CSharp")
      {
        if (!HelpDocumenter.SetCodeFile(fullName, true))
        {
          HelpDocumenter documenter = new HelpDocumenter();
          string transformedHtml = documenter.RenderHtml(HelpDocumenter.GetErrorXml(HelpDocumenter.LastError));

          if (transformedHtml != null)
          {
            SetBrowserHtml(transformedHtml);
          }
          _outputWindowPane.OutputString(HelpDocumenter.LastError);
        }
      }
    }

    /// <summary>
    /// Renders the block at the caret without moving the selection. A block with an include line is
    /// resolved for display only, with false, so nothing is written back. A failed render is shown
    /// as an error in editor coordinates, and a missing block shows the no-documentation page.
    /// </summary>
    private void OnCaretChange(TextCaretTracker.CaretInformation caretInfo)
    {
      HelpDocumenter documenter = new HelpDocumenter();

      if (caretInfo.ActiveDocument != null && caretInfo.ActiveDocument.Language != "CSharp")
      {
        // No block of another language's document is imported or exported, so none is kept for the toolbar.
        _lastDocumentation = new XmlCommentDocumentation();
        string transformedHtml = documenter.RenderHtml(HelpDocumenter.GetInvalidDocXml("Sorry! Currently available only for C# documents."));

        if (transformedHtml != null)
        {
          SetBrowserHtml(transformedHtml);
        }
      }
      else
      {
        string commentXmlStr = null;

        _lastDocumentation = GetXmlCommentDocumentation(null, caretInfo.ActiveDocument == null ? null : caretInfo.ActiveDocument.Selection as EnvDTE.TextSelection);

        if (_lastDocumentation.Text != null)
        {
          string includeDocumentationLine = HelpDocumenter.GetIncludeDocumentationLine(_lastDocumentation.Text);

          if (includeDocumentationLine != null)
          {
            string codeElementName = null;

            commentXmlStr = HelpDocumenter.ImportDocumentationComments(_lastDocumentation.Text, false, ref codeElementName);
          }
          else
          {
            commentXmlStr = HelpDocumenter.ExtractXmlString(_lastDocumentation.Text, false);
          }

          string transformedHtml = documenter.RenderHtml(commentXmlStr);

          if (transformedHtml != null)
          {
            SetBrowserHtml(transformedHtml);
          }
          else
          {
            string errorMessage = FormatDocumentationError(caretInfo.ActiveDocument, HelpDocumenter.LastError, _lastDocumentation);

            transformedHtml = documenter.RenderHtml(HelpDocumenter.GetErrorXml(errorMessage));

            if (!errorMessage.EndsWith("\r"))
            {
              errorMessage += "\r";
            }
            if (transformedHtml != null)
            {
              SetBrowserHtml(transformedHtml);
              // Prints only a message different from the previous one, so moving within a broken
              // block does not repeat it.
              if (_lastTransformError != errorMessage)
              {
                _outputWindowPane.OutputString(errorMessage);
                _lastTransformError = errorMessage;
              }
            }
            else
            {
              _outputWindowPane.OutputString(HelpDocumenter.LastError);
            }
          }
        }
        else
        {
          string transformedHtml = documenter.RenderHtml(HelpDocumenter.GetNoDocXml());

          if (transformedHtml != null)
          {
            SetBrowserHtml(transformedHtml);
          }
          else
          {
            _outputWindowPane.OutputString(HelpDocumenter.LastError);
          }
        }
      }
    }
    #endregion

    #region Initializaton
    /// <summary>
    /// ConnectDTEEnvironment must have run first, because InitializeEventing reads the static DTE
    /// reference.
    /// </summary>
    public ToolWindowControl()
    {
      this.InitializeComponent(); // This Call Is Required By The Windows Form Designer

      InitializeEventing(); // Initializing The Event Hooks

      TimerInterval = 100;
      tmrEvent.Interval = TimerInterval; // 100 milliseconds
      PauseInterval = 500; // 500 milliseconds - 1/2 second
      tmrEvent.Start(); // Start The Timer

      foreach (HelpDocumenter.RenderStyler styler in HelpDocumenter.RenderStyles)
      {
        tscmbStyle.Items.Add(styler.Name); // Add Them To The Combobox In The Same Logic List Order
      }

      // Moving SelectedIndex to a different index raises SelectedIndexChanged, which applies the
      // style and forces a render on the next tick.
      tscmbStyle.SelectedIndex = HelpDocumenter.StyleIndex; // Select The Default Render Style
    }

    private void InitializeEventing()
    {
      // The events objects are kept in fields, so their hooks live as long as this control.
      _windowsEvents = _applicationDTEObject.Events.get_WindowEvents(null);
      _windowsEvents.WindowActivated += new EnvDTE._dispWindowEvents_WindowActivatedEventHandler(OnDTEWindowActivated);

      _documentEvents = _applicationDTEObject.Events.get_DocumentEvents(null);
      _documentEvents.DocumentClosing += new EnvDTE._dispDocumentEvents_DocumentClosingEventHandler(OnDTEDocumentClosing);
      _documentEvents.DocumentSaved += new EnvDTE._dispDocumentEvents_DocumentSavedEventHandler(OnDTEDocumentSaved);

      // Key press events come only from Events2, so the DTE2 object is needed here.
      _textDocumentKeyPressEvents = ((EnvDTE80.Events2)_applicationDTE2Object.Events).get_TextDocumentKeyPressEvents(null);
      _textDocumentKeyPressEvents.AfterKeyPress += new EnvDTE80._dispTextDocumentKeyPressEvents_AfterKeyPressEventHandler(OnDTEAfterKeyPress);
    }
    #endregion

    #region Events
    #region Documents Events Handlers
    /// <summary>
    /// Forces a fresh look on the next tick, so whatever document becomes active is loaded and
    /// rendered.
    /// </summary>
    private void OnDTEDocumentClosing(EnvDTE.Document document)
    {
      ForceCaretUpdate();
    }

    private void OnDTEAfterKeyPress(string keypress, EnvDTE.TextSelection selection, bool inStatementCompletion)
    {
      // Only the first character of the key string is examined, and only DEL triggers an update.
      char key = keypress[0];

      switch (key)
      {
        case (char)KeyCode.VK_DELETE:
          // To avoid deleting the CRLF without being detected as a backspace indent unindent.
          // The previous code location is maintained rather than getting the next code location.
          //
          ForceCaretUpdate();
          break;
      }
    }
    #endregion

    #region Windows Events Handlers
    /// <summary>
    /// Activations of this tool window itself are ignored, so clicking into it keeps the current
    /// view.
    /// </summary>
    private void OnDTEWindowActivated(EnvDTE.Window gotFocus, EnvDTE.Window lostFocus)
    {
      if (gotFocus.Caption != ToolWindowName)
      {
        ForceCaretUpdate();
      }
    }
    #endregion

    #region DocumentEvents
    private void OnDTEDocumentSaved(EnvDTE.Document target)
    {
      // Saves of documents in other languages are ignored.
      if (target.Language == "CSharp")
      {
        if (!HelpDocumenter.SetCodeFile(null, true))
        {
          HelpDocumenter documenter = new HelpDocumenter();
          string transformedHtml = documenter.RenderHtml(HelpDocumenter.GetErrorXml(HelpDocumenter.LastError));

          if (transformedHtml != null)
          {
            SetBrowserHtml(transformedHtml);
          }
          _outputWindowPane.OutputString(HelpDocumenter.LastError);
        }

        // Saving let go of the code file; the next tick sees the active document anew and sets it again.
        ForceCaretUpdate();
      }
    }
    #endregion
    #endregion

    #region Control Event Handlers
    private void tmrEvent_Tick(object sender, System.EventArgs e)
    {
      // Stops polling once DisconnectDTEEnvironment has cleared the editor reference.
      if (_applicationDTE2Object == null)
      {
        tmrEvent.Stop();
      }
      else
      {
        if (_forceCaretUpdate)
        {
          // Replacing the last caret state makes the next tick see a change, which triggers a
          // document reload and a new render. No caret is on row -1, so the change is seen even
          // with no document, whose caret is 0,0,0 like a fresh state's.
          _lastCaretInfoUsed = new TextCaretTracker.CaretInformation();
          _lastCaretInfoUsed.CaretPosition.Row = -1;
          _forceCaretUpdate = false;
        }
        UpdateCaretResponse(true, false);
      }
    }

    /// <summary>
    /// Each toolbar action first disables the toolbar. UpdateWindowState enables it again, either
    /// inside the action or on a later render from a timer tick, which passes updateUI as true.
    /// </summary>
    private void tsbExportItem_Click(object sender, System.EventArgs e)
    {
      DisableWindowControls();
      ExportCurrentDocumentationComment(true);
    }

    private void tsbImportItem_Click(object sender, System.EventArgs e)
    {
      DisableWindowControls();
      ImportCurrentDocumentationComment(true, false);
    }

    private void tsbImportAll_Click(object sender, System.EventArgs e)
    {
      DisableWindowControls();
      ImportAllDocumentationComments();
    }

    private void tsbExportAll_Click(object sender, System.EventArgs e)
    {
      DisableWindowControls();
      ExportAllDocumentationComments();
    }

    /// <summary>
    /// Assigning DocumentText navigates to about:blank, whose AbsolutePath is "blank". Every other
    /// navigation, such as a clicked link, is cancelled so the rendered page stays in place.
    /// </summary>
    private void wbDoc_Navigating(object sender, System.Windows.Forms.WebBrowserNavigatingEventArgs e)
    {
      if (e.Url.AbsolutePath != "blank")
      {
        e.Cancel = true;
      }
    }

    /// <summary>
    /// The order matters: the collapse runs, then the immediate render re-enables the toolbar, and
    /// only then does focus return to the editor.
    /// </summary>
    private void tsbCollapseDocumentation_Click(object sender, System.EventArgs e)
    {
      DisableWindowControls();
      CollapseAllDocumentationComments();
      UpdateWindowState();
      ActivateDocumentWindow();
    }

    private void tsbPriorDocumentation_Click(object sender, System.EventArgs e)
    {
      DisableWindowControls();
      StepToPriorDocumentation(false);
      UpdateWindowState();
      ActivateDocumentWindow();
    }

    private void tsbNextDocumentation_Click(object sender, System.EventArgs e)
    {
      DisableWindowControls();
      StepToNextDocumentation(false);
      UpdateWindowState();
      ActivateDocumentWindow();
    }

    private void tscmbStyle_SelectedIndexChanged(object sender, System.EventArgs e)
    {
      // The style is applied by the display name added to the list in the constructor.
      ToolStripComboBox cmb = sender as ToolStripComboBox; // Get Which ComboBox Events (There Is Only One)

      HelpDocumenter.SetRenderStyle(cmb.SelectedItem.ToString()); // Call The HelpDocumenter To Set The Render Style
      ForceCaretUpdate();
    }
    #endregion

    #region Windows Form Designer Generated Code
  /// <summary>
  /// The timer was created with the components container, so disposing the container also disposes
  /// the timer.
  /// </summary>
  protected override void Dispose(bool disposing)
  {
    if (disposing)
    {
      if (components != null)
      {
        components.Dispose();
      }
    }
    base.Dispose(disposing);
  }

    /// <summary>
    /// Required method for Designer support - do not modify the contents of this method with the code editor.
    /// </summary>
  private void InitializeComponent()
  {
      this.components = new System.ComponentModel.Container();
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ToolWindowControl));
      this.tsDoc = new System.Windows.Forms.ToolStrip();
      this.tsbPriorDocumentation = new System.Windows.Forms.ToolStripButton();
      this.tsbNextDocumentation = new System.Windows.Forms.ToolStripButton();
      this.tsDocSep0 = new System.Windows.Forms.ToolStripSeparator();
      this.tsbCollapseDocumentation = new System.Windows.Forms.ToolStripButton();
      this.tsDocSep1 = new System.Windows.Forms.ToolStripSeparator();
      this.tsbImportItem = new System.Windows.Forms.ToolStripButton();
      this.tsbExportItem = new System.Windows.Forms.ToolStripButton();
      this.tsbImportAll = new System.Windows.Forms.ToolStripButton();
      this.tsbExportAll = new System.Windows.Forms.ToolStripButton();
      this.tsDocSep2 = new System.Windows.Forms.ToolStripSeparator();
      this.tscmbStyle = new System.Windows.Forms.ToolStripComboBox();
      this.wbDoc = new System.Windows.Forms.WebBrowser();
      this.tmrEvent = new System.Windows.Forms.Timer(this.components);
      this.pnlContent = new System.Windows.Forms.Panel();
      this.tsDoc.SuspendLayout();
      this.pnlContent.SuspendLayout();
      this.SuspendLayout();
      // 
      // tsDoc
      // 
      this.tsDoc.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
      this.tsDoc.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsbPriorDocumentation,
            this.tsbNextDocumentation,
            this.tsDocSep0,
            this.tsbCollapseDocumentation,
            this.tsDocSep1,
            this.tsbImportItem,
            this.tsbExportItem,
            this.tsbImportAll,
            this.tsbExportAll,
            this.tsDocSep2,
            this.tscmbStyle});
      this.tsDoc.Location = new System.Drawing.Point(0, 0);
      this.tsDoc.Name = "tsDoc";
      this.tsDoc.Padding = new System.Windows.Forms.Padding(4, 1, 4, 0);
      this.tsDoc.RenderMode = System.Windows.Forms.ToolStripRenderMode.Professional;
      this.tsDoc.Size = new System.Drawing.Size(290, 27);
      this.tsDoc.TabIndex = 1;
      this.tsDoc.Text = "x.doc";
      // 
      // tsbPriorDocumentation
      // 
      this.tsbPriorDocumentation.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
      this.tsbPriorDocumentation.Enabled = false;
      this.tsbPriorDocumentation.Image = ((System.Drawing.Image)(resources.GetObject("tsbPriorDocumentation.Image")));
      this.tsbPriorDocumentation.ImageTransparentColor = System.Drawing.Color.Magenta;
      this.tsbPriorDocumentation.Name = "tsbPriorDocumentation";
      this.tsbPriorDocumentation.Size = new System.Drawing.Size(23, 23);
      this.tsbPriorDocumentation.Text = "Prior Documentation Item";
      this.tsbPriorDocumentation.Click += new System.EventHandler(this.tsbPriorDocumentation_Click);
      // 
      // tsbNextDocumentation
      // 
      this.tsbNextDocumentation.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
      this.tsbNextDocumentation.Enabled = false;
      this.tsbNextDocumentation.Image = ((System.Drawing.Image)(resources.GetObject("tsbNextDocumentation.Image")));
      this.tsbNextDocumentation.ImageTransparentColor = System.Drawing.Color.Magenta;
      this.tsbNextDocumentation.Name = "tsbNextDocumentation";
      this.tsbNextDocumentation.Size = new System.Drawing.Size(23, 23);
      this.tsbNextDocumentation.Text = "Next Documentation Item";
      this.tsbNextDocumentation.Click += new System.EventHandler(this.tsbNextDocumentation_Click);
      // 
      // tsDocSep0
      // 
      this.tsDocSep0.Name = "tsDocSep0";
      this.tsDocSep0.Size = new System.Drawing.Size(6, 26);
      // 
      // tsbCollapseDocumentation
      // 
      this.tsbCollapseDocumentation.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
      this.tsbCollapseDocumentation.Enabled = false;
      this.tsbCollapseDocumentation.Image = ((System.Drawing.Image)(resources.GetObject("tsbCollapseDocumentation.Image")));
      this.tsbCollapseDocumentation.ImageTransparentColor = System.Drawing.Color.Magenta;
      this.tsbCollapseDocumentation.Name = "tsbCollapseDocumentation";
      this.tsbCollapseDocumentation.Size = new System.Drawing.Size(23, 23);
      this.tsbCollapseDocumentation.Text = "Collapse All Documentation";
      this.tsbCollapseDocumentation.Click += new System.EventHandler(this.tsbCollapseDocumentation_Click);
      // 
      // tsDocSep1
      // 
      this.tsDocSep1.Name = "tsDocSep1";
      this.tsDocSep1.Size = new System.Drawing.Size(6, 26);
      // 
      // tsbImportItem
      // 
      this.tsbImportItem.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
      this.tsbImportItem.Enabled = false;
      this.tsbImportItem.Image = ((System.Drawing.Image)(resources.GetObject("tsbImportItem.Image")));
      this.tsbImportItem.ImageTransparentColor = System.Drawing.Color.Magenta;
      this.tsbImportItem.Name = "tsbImportItem";
      this.tsbImportItem.Padding = new System.Windows.Forms.Padding(2, 1, 2, 2);
      this.tsbImportItem.Size = new System.Drawing.Size(24, 23);
      this.tsbImportItem.Text = "Import Item";
      this.tsbImportItem.ToolTipText = "Import Documentation Item";
      this.tsbImportItem.Click += new System.EventHandler(this.tsbImportItem_Click);
      // 
      // tsbExportItem
      // 
      this.tsbExportItem.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
      this.tsbExportItem.Enabled = false;
      this.tsbExportItem.Image = ((System.Drawing.Image)(resources.GetObject("tsbExportItem.Image")));
      this.tsbExportItem.ImageTransparentColor = System.Drawing.Color.Magenta;
      this.tsbExportItem.Name = "tsbExportItem";
      this.tsbExportItem.Size = new System.Drawing.Size(23, 23);
      this.tsbExportItem.Text = "Export Item";
      this.tsbExportItem.ToolTipText = "Export Documentation Item";
      this.tsbExportItem.Click += new System.EventHandler(this.tsbExportItem_Click);
      // 
      // tsbImportAll
      // 
      this.tsbImportAll.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
      this.tsbImportAll.Enabled = false;
      this.tsbImportAll.Image = ((System.Drawing.Image)(resources.GetObject("tsbImportAll.Image")));
      this.tsbImportAll.ImageTransparentColor = System.Drawing.Color.Magenta;
      this.tsbImportAll.Name = "tsbImportAll";
      this.tsbImportAll.Size = new System.Drawing.Size(23, 23);
      this.tsbImportAll.Text = "Import All Documentation";
      this.tsbImportAll.Click += new System.EventHandler(this.tsbImportAll_Click);
      // 
      // tsbExportAll
      // 
      this.tsbExportAll.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
      this.tsbExportAll.Enabled = false;
      this.tsbExportAll.Image = ((System.Drawing.Image)(resources.GetObject("tsbExportAll.Image")));
      this.tsbExportAll.ImageTransparentColor = System.Drawing.Color.Magenta;
      this.tsbExportAll.Name = "tsbExportAll";
      this.tsbExportAll.Size = new System.Drawing.Size(23, 23);
      this.tsbExportAll.Text = "Export All Documentation";
      this.tsbExportAll.Click += new System.EventHandler(this.tsbExportAll_Click);
      // 
      // tsDocSep2
      // 
      this.tsDocSep2.Name = "tsDocSep2";
      this.tsDocSep2.Size = new System.Drawing.Size(6, 26);
      // 
      // tscmbStyle
      // 
      this.tscmbStyle.AutoSize = false;
      this.tscmbStyle.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      this.tscmbStyle.Name = "tscmbStyle";
      this.tscmbStyle.Size = new System.Drawing.Size(80, 21);
      this.tscmbStyle.ToolTipText = "Documentation Display Style";
      this.tscmbStyle.SelectedIndexChanged += new System.EventHandler(this.tscmbStyle_SelectedIndexChanged);
      // 
      // wbDoc
      // 
      this.wbDoc.AllowWebBrowserDrop = false;
      this.wbDoc.Dock = System.Windows.Forms.DockStyle.Fill;
      this.wbDoc.IsWebBrowserContextMenuEnabled = false;
      this.wbDoc.Location = new System.Drawing.Point(0, 0);
      this.wbDoc.MinimumSize = new System.Drawing.Size(20, 20);
      this.wbDoc.Name = "wbDoc";
      this.wbDoc.Size = new System.Drawing.Size(290, 73);
      this.wbDoc.TabIndex = 2;
      this.wbDoc.WebBrowserShortcutsEnabled = false;
      this.wbDoc.Navigating += new System.Windows.Forms.WebBrowserNavigatingEventHandler(this.wbDoc_Navigating);
      // 
      // tmrEvent
      // 
      this.tmrEvent.Interval = 100;
      this.tmrEvent.Tick += new System.EventHandler(this.tmrEvent_Tick);
      // 
      // pnlContent
      // 
      this.pnlContent.Controls.Add(this.wbDoc);
      this.pnlContent.Dock = System.Windows.Forms.DockStyle.Fill;
      this.pnlContent.Location = new System.Drawing.Point(0, 27);
      this.pnlContent.Name = "pnlContent";
      this.pnlContent.Size = new System.Drawing.Size(290, 73);
      this.pnlContent.TabIndex = 3;
      // 
      // ToolWindowControl
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.Controls.Add(this.pnlContent);
      this.Controls.Add(this.tsDoc);
      this.MinimumSize = new System.Drawing.Size(290, 100);
      this.Name = "ToolWindowControl";
      this.Size = new System.Drawing.Size(290, 100);
      this.tsDoc.ResumeLayout(false);
      this.tsDoc.PerformLayout();
      this.pnlContent.ResumeLayout(false);
      this.ResumeLayout(false);
      this.PerformLayout();

  }
    #endregion
  }
}
