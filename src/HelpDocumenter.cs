/*
 * Keeps a per-code-file store of XML documentation, keyed by code element name, and renders member
 * documentation to HTML through XSL styles found next to the add-in assembly. A comment section
 * can be exported to the store and replaced by a one-line `<include>` directive, or imported back
 * by resolving that directive against the store. Connect must run first, because it fills
 * RenderStyles and sets styleIndex. SetCodeFile then chooses which code file's store is loaded;
 * the store reaches its `xdoc\{name}.xdoc` file only when SetCodeFile switches away from that file
 * or Disconnect runs. All of this state is static and shared: the error text, the current file
 * path, the loaded styles and the store.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.XPath;
using System.Xml.Xsl;
using System.Collections;

namespace x.doc
{
	internal class HelpDocumenter
	{
        #region RenderStyler Class

        /// <summary>
        /// A named pair of style files, `{name}.css` and `{name}.xsl`, in one folder. For example,
        /// name "blue" in folder "styles" gives "styles\blue.css" and "styles\blue.xsl".
        /// </summary>
        public class RenderStyler
        {
            /// <summary>
            /// Set only as the constructor's last step, so it is true whenever construction did not
            /// throw.
            /// </summary>
            private bool isValid;
            public bool IsValid
            {
                get { return isValid; }
            }

            private string name;
            public string Name
            {
                get { return name; }
            }

            private string filePath;
            public string CssPath
            {
                get { return filePath + name + ".css"; }
            }
            public string XslPath
            {
                get { return filePath + name + ".xsl"; }
            }

            public RenderStyler(string name, string filePath)
            {
                this.name = name;
                this.filePath = filePath;

                // The trailing separator is needed because CssPath and XslPath join the folder and
                // name with no separator of their own.
                if (!this.filePath.EndsWith("\\")) this.filePath += "\\";

                FileInfo fileInfo = new FileInfo(CssPath);
                // A missing stylesheet of either kind makes the whole style unusable;
                // CreateRenderStyles catches this and skips the style.
                if (!fileInfo.Exists) throw new InvalidOperationException("Cannot find file " + CssPath + ".");
                fileInfo = new FileInfo(XslPath);
                if (!fileInfo.Exists) throw new InvalidOperationException("Cannot find file " + XslPath + ".");

                isValid = true;
            }
        }

        #endregion

        #region Fields

        /// <summary>
        /// Every prefix is exactly three characters long. RemoveDocumentationTags relies on this
        /// when it cuts three characters after the indentation.
        /// </summary>
        static private string[] documentationTag = new string[] { "///", 
                                                                "'''", 
                                                                "//*" };

        /// <summary>
        /// Comment sections are split and rejoined on a bare CR. Stored XML is normalized to this
        /// same separator, so text from both sources joins consistently.
        /// </summary>
        static private char lineSeparator = '\r';
        static private string lastError = string.Empty;

        static private string codeFilePath;
        /// <summary>
        /// Null until Connect runs. styleIndex is -1 while no style is selected.
        /// </summary>
        static private RenderStyler[] renderStyles = null;
        static private int styleIndex = -1;

        /// <summary>
        /// Maps a code element name to the inner XML of its x.member element for the current code
        /// file only.
        /// </summary>
        static private Hashtable docMembers = new Hashtable();

        #endregion

        public HelpDocumenter()
        {
        }

        #region Public Methods

        /// <summary>
        /// Loads the render styles from the folder that holds the add-in assembly. This must run
        /// before RenderHtml or SetRenderStyle are used.
        /// </summary>
        public static void Connect()
        {
            string addinFilePath = GetAddinFilePath();
            CreateRenderStyles(addinFilePath);
        }

        public static void Disconnect()
        {
            // Saves the current code file's store and lets go of the file, as switching to no file does.
            SetCodeFile(null, true);
        }

		#endregion

        #region Private Methods

        #region GetAddinFilePath Method

		private static string GetAddinFilePath()
        {
            System.Reflection.Assembly myself = System.Reflection.Assembly.GetExecutingAssembly();
            FileInfo fileInfo = new FileInfo(myself.Location);
            // The trailing separator is kept so the result reads as a folder path.
            return fileInfo.DirectoryName + Path.DirectorySeparatorChar;
        }

        #endregion

        #region CreateRenderStyles Method

        private static void CreateRenderStyles(string folderPath)
		{
			// Each .xsl file is a candidate style. Its name is the file name without the
			// extension, and it is accepted only when the matching .css exists in the same folder.
			string[] xslFilePaths = Directory.GetFiles(folderPath, "*.xsl");

            ArrayList listStylers = new ArrayList();
            Hashtable htStylers = new Hashtable();
            FileInfo xslFileInfo;
            RenderStyler styler;

			foreach (string xslFilePath in xslFilePaths)
            {
                xslFileInfo = new FileInfo(xslFilePath);

                try
                {
                    styler = new RenderStyler(xslFileInfo.Name.Replace(xslFileInfo.Extension, string.Empty), xslFileInfo.DirectoryName);
                    // The first style with a given name wins; later ones with the same name are
                    // dropped.
                    if (styler.IsValid && !htStylers.ContainsKey(styler.Name))
                    {
                        htStylers.Add(styler.Name, styler);
                        listStylers.Add(styler);
                    }
                }
                catch
                {
                }
			}

            // Selects the first style only when none was chosen before, so a later reload keeps an
            // earlier choice that the styles found still hold.
            if (styleIndex >= listStylers.Count) styleIndex = -1;
            if ((listStylers.Count > 0) && (styleIndex == -1))
            {
                styleIndex = 0;
            }

            // The array order follows the folder listing order, so styleIndex 0 is the first valid
            // style found.
            renderStyles = (RenderStyler[]) listStylers.ToArray(typeof(RenderStyler));
        }

        #endregion

        #region SetXmlRootTag Method

        private static string SetXmlRootTag(string xml, string rootTagName)
		{
			// For example, ("a", "x.nodoc") gives "<x.nodoc>a</x.nodoc>".
			return "<" + rootTagName + ">" + xml + "</" + rootTagName + ">";
		}        

        #endregion

        #region DocTagName Property

		private static string DocTagName
		{
			get 
			{
				return "x.doc";
			}
		}

		#endregion

        #region MemberTagName Property

        private static string MemberTagName
		{
			get 
			{
				return "x.member";
			}
		}

		#endregion

        #region ErrorTagName Property

        private static string ErrorTagName
		{
			get 
			{
				return "x.error";
			}
		}

		#endregion

        #region NoDocTagName Property

		private static string NoDocTagName
		{
			get 
			{
				return "x.nodoc";
			}
		}

		#endregion

        #region InvalidDocTagName Property

        private static string InvalidDocTagName
        {
            get 
            {
                return "x.invaliddoc";
            }
        }

        #endregion

        #region DocFileExt Property

		private static string DocFileExt
		{
			get 
			{
				return ".xdoc";
			}
		}

		#endregion

        #region DocFolder Property

		private static string DocFolder
		{
			get 
			{
				return "xdoc\\";
			}
		}

		#endregion

        #region GetTagCharOffsetString Method

        private static string GetTagCharOffsetString(string commentPrefix)
		{
			// For example, the prefix "    ///" (7 characters) gives "8".
			return ((commentPrefix.Length + 1).ToString());
		}

		#endregion

        #region RenderStyles Property

        public static RenderStyler[] RenderStyles
        {
            get { return renderStyles; }
        }

        #endregion

        #region StyleIndex Property

        public static int StyleIndex
        {
            get { return styleIndex; }
        }

        #endregion

        #region SetRenderStyle Method

        public static void SetRenderStyle(string stylerName)
        {
            // Uses an exact, case-sensitive name match. An unknown name leaves the current
            // selection unchanged.
            for (int i = 0; i < renderStyles.Length; i++)
            {
                if (stylerName == renderStyles[i].Name)
                {
                    styleIndex = i;
                    break;
                }
            }
        }

        #endregion

        #region GetIncludeDocumentationLine Method

        /// <summary>
        /// Returns the directive text, with its comment tag and indentation removed, only when the
        /// section holds a single line (a trailing CR is allowed) that starts with "&lt;include".
        /// Any other section returns null, as does a null section. For example, "    ///
        /// &lt;include file='x' /&gt;\r" returns "&lt;include file='x' /&gt;".
        /// </summary>
        public static string GetIncludeDocumentationLine(string documentation)
        {
            if (documentation == null) return null;

            string[] docLines = documentation.Split(lineSeparator);
            if ((docLines.Length == 1) ||
                ((docLines.Length == 2) && (docLines[1] == string.Empty)))
            {
                string docLine = RemoveDocumentationTags(docLines[0]).TrimStart();
                if (docLine.StartsWith("<include"))
                {
                    return docLine;
                }
            }

            return null;
        }

        #endregion

        #region ExtractXmlString Method

        /// <summary>
        /// Walks the lines from last to first and drops trailing empty lines. Once a non-empty line
        /// has been seen, every earlier line is kept, empty ones included, and the lines are
        /// rejoined with CR, each with its comment tag removed. For example, "/// &lt;a&gt;\r///
        /// b\r\r" gives "&lt;a&gt;\r  b", or "&lt;a&gt;\rb" when removeWhitespace trims each line.
        /// </summary>
        public static string ExtractXmlString(string commentSection, bool removeWhitespace)
		{
			StringBuilder sbXml = new StringBuilder();

			string[] commentLines = commentSection.Split(lineSeparator);
			bool getLine = false;

			for (int i = commentLines.Length - 1; i >= 0; i--)
			{
				string commentLine;

				if (getLine)
				{
					sbXml.Insert(0, lineSeparator);
				}
				else
				{
					if (commentLines[i] == string.Empty) continue;
				}

				commentLine = removeWhitespace ? commentLines[i].Trim() : commentLines[i];
				sbXml.Insert(0, RemoveDocumentationTags(commentLine));

				getLine = true;
			}

			return sbXml.ToString();
		}

		#endregion

        #region GetDocumentationStartWhitespace Method

        /// <summary>
        /// Returns the part that RemoveDocumentationTags strips from the first line: the
        /// indentation, the tag and at most one space. For example, "    /// &lt;a&gt;" gives "
        /// /// ". A section that does not start with a tag gives an empty string.
        /// </summary>
        public static string GetDocumentationStartWhitespace(string commentSection)
        {
            string result = RemoveDocumentationTags(commentSection);
            return commentSection.Substring(0, commentSection.Length - result.Length);
        }

        #endregion

        #region RemoveDocumentationTags Method

		public static string RemoveDocumentationTags(string line)
		{
			if (IsDocumentationLine(line))
			{
				// The indentation goes with the tag, so text outside a tagged line keeps its
				// leading whitespace.
				line = line.TrimStart().Substring(3);
				// Only one space after the tag is removed, so deeper indentation inside the
				// comment survives.
				if (line.StartsWith(" ")) line = line.Substring(1);
			}

			return line;
		}

		#endregion

        #region IsDocumentationLine Method

		public static bool IsDocumentationLine(string line)
		{
			bool result = false;
			// A line matches when its trimmed text starts with one of the prefixes, so "////" also
			// counts as a documentation line.
			string lineTrimmed = line.Trim();

            foreach (string docTag in documentationTag)
            {
                if (lineTrimmed.StartsWith(docTag))
                {
                    result = true;
                    break;
                }
            }

			return result;
		}

		#endregion

        #region LastError Property

        public static string LastError
        {
            get { return lastError; }
            // Each assignment replaces the previous message instead of adding to it, and ends it
            // with a CR.
            private set { lastError = value + "\r"; }
        }

		#endregion

        #region GetInvalidDocXml Method

		public static string GetInvalidDocXml(string error)
		{
			// The CDATA section keeps markup characters in the message from being parsed as XML.
			return SetXmlRootTag("<![CDATA[" + error + "]]>", InvalidDocTagName);
		}

		#endregion

        #region GetNoDocXml Method

		public static string GetNoDocXml()
		{
			return SetXmlRootTag(string.Empty, NoDocTagName);
		}

		#endregion

        #region GetErrorXml Method

		public static string GetErrorXml(string error)
		{
			return SetXmlRootTag("<![CDATA[" + error + "]]>", ErrorTagName);
		}

		#endregion

        #region RenderHtml Method

		/// <summary>
		/// Wraps the member XML in an x.member root and transforms it with the selected style's
		/// XSL, passing the style's CSS location as the "csspath" parameter. Returns the HTML, or
		/// null after setting LastError when the XML or XSL fails to load or transform, or when no
		/// style was found. The XSL file is read again on every call.
		/// </summary>
		public string RenderHtml(string xml)
		{
            if (xml == null)
            {
                return null;
            }

            string result = null;

            if (styleIndex != -1)
            {
                RenderStyler renderStyle = renderStyles[styleIndex];

                // For example, "<summary>s</summary>" becomes
                // "<x.member><summary>s</summary></x.member>", which gives the XSL a single root
                // element even when the member XML has several top-level elements.
                xml = SetXmlRootTag(xml, MemberTagName);

                StringReader stringReader = new StringReader(xml);

                StreamReader xslReader = null;
                StringWriter stringWriter = null;
                XmlTextReader textReader = null;

                try
                {
                    XPathDocument xpathDoc = new XPathDocument(stringReader);

                    XslCompiledTransform xslTransform = new XslCompiledTransform();

                    // Load XSL transform file
                    xslReader = new StreamReader(renderStyle.XslPath);
                    textReader = new XmlTextReader(xslReader);
                    xslTransform.Load(textReader);

                    // Specify arguments
                    XsltArgumentList argList = new XsltArgumentList();
                    argList.AddParam("csspath", string.Empty, "file:///" + renderStyle.CssPath);

                    // Navigate xpath doc
                    XPathNavigator navigator = xpathDoc.CreateNavigator();

                    // Transform
                    stringWriter = new StringWriter();
                    xslTransform.Transform(navigator, argList, stringWriter);
                    result = stringWriter.ToString();
                }
                catch (Exception ex)
                {
                    LastError = ex.Message;
                }
                finally
                {
                    if (textReader != null) textReader.Close();
                    if (xslReader != null) xslReader.Close();
                    if (stringReader != null) stringReader.Close();
                    if (stringWriter != null) stringWriter.Close();
                }
            }
            else
            {
                LastError = "No valid style-files found!";
            }

            return result;
        }

		#endregion

        #region GetIncludeDirective Method

        private static string GetIncludeDirective(string codeElementName)
        {
            FileInfo fileInfo = GetExternalFileInfo(codeFilePath);

            StringBuilder sbIncludeText = new StringBuilder();
            sbIncludeText.Append("<include file='");
            sbIncludeText.Append(DocFolder);
            sbIncludeText.Append(fileInfo.Name);
            sbIncludeText.Append("' path='");
            sbIncludeText.Append(DocTagName);
            sbIncludeText.Append("/");
            sbIncludeText.Append(MemberTagName);
            sbIncludeText.Append("[@name=\"");
            // A generic name such as N.Box<T> has its angle brackets escaped, so the directive stays
            // well-formed XML.
            sbIncludeText.Append(codeElementName.Replace("<", "&lt;").Replace(">", "&gt;"));
            sbIncludeText.Append("\"]/*' />");
            return sbIncludeText.ToString();
        }

		#endregion

        #region GetCodeElementName Method

        /// <summary>
        /// Reverses GetIncludeDirective. Returns the element name, or null after setting LastError
        /// when the text is not an `&lt;include&gt;` for the current code file's .xdoc file with
        /// the expected path.
        /// </summary>
        private static string GetCodeElementName(string includeDirective)
        {
            string result = null;
            StringReader stringReader = null;

            includeDirective = includeDirective.Replace("\"", "|");
            includeDirective = includeDirective.Replace("'", "\"");

            try
            {
                FileInfo fileInfo = new FileInfo(codeFilePath);
                stringReader = new StringReader(includeDirective);

                // Parsing as XML also turns "&lt;" and "&gt;" back into angle brackets, so an
                // escaped generic name round-trips to its original form.
                XPathDocument xpathDoc = new XPathDocument(stringReader);

                XPathNavigator navigator = xpathDoc.CreateNavigator();
                if (navigator.MoveToChild(XPathNodeType.Element) && (navigator.Name == "include"))
                {
                    string docFileName = DocFolder + fileInfo.Name.Replace(fileInfo.Extension, string.Empty) + DocFileExt;

                    string fileAttr = navigator.GetAttribute("file", string.Empty);
                    // The file and path checks ignore case.
                    if (fileAttr.ToLower() == docFileName.ToLower())
                    {
                        string pathCheck = DocTagName + "/" + MemberTagName + "[@name=";
                        string pathAttr = navigator.GetAttribute("path", string.Empty);

                        if (pathAttr.ToLower().StartsWith(pathCheck.ToLower()))
                        {
                            string[] split = pathAttr.Split('|');
                            if (split.Length == 3)
                            {
                                result = split[1];
                            }
                        }
                    }
                }

                if (result == null) throw new InvalidOperationException("<include> directive is invalid.");
            }
            catch (Exception ex)
            {
                LastError = ex.Message;
            }
            finally
            {
                if (stringReader != null) stringReader.Close();
            }

            return result;
        }

        #endregion

        #region GetExternDocumentationXml Method

        private static string GetExternDocumentationXml(string codeElementName)
        {
            // Returns null for an unknown name. Otherwise line endings become bare CRs and
            // trailing CRs are cut, so "<a/>\r\n<b/>\n" gives "<a/>\r<b/>".
            string result = docMembers[codeElementName] as string;
            if (result != null)
            {
                result = result.Replace("\r\n", "\r");
                result = result.Replace("\n", "\r");
                while (result.EndsWith("\r"))
                {
                    result = result.Substring(0, result.Length - 1);
                }
            }

            return result;
        }

        #endregion

        #region SetExternDocumentationXml Method

        /// <summary>
        /// Uses the same normalization as GetExternDocumentationXml and overwrites any existing
        /// entry. The change stays in memory until SaveDocumentationMembers runs.
        /// </summary>
        private static void SetExternDocumentationXml(string codeElementName, string xml)
        {
            xml = xml.Replace("\r\n", "\r");
            xml = xml.Replace("\n", "\r");
            while (xml.EndsWith("\r"))
            {
                xml = xml.Substring(0, xml.Length - 1);
            }

            docMembers[codeElementName] = xml;
        }

        #endregion

        #region DeleteExternDocumentationXml Method

        /// <summary>
        /// Removing an absent name does nothing. Like other store edits, this is written to disk
        /// only on the next save.
        /// </summary>
        public static void DeleteExternDocumentationXml(string codeElementName)
        {
            if (docMembers.ContainsKey(codeElementName))
            {
                docMembers.Remove(codeElementName);
            }
        }

        #endregion

        #region GetDocumentationMembers Method

        /// <summary>
        /// Replaces the store with the members of the given file. The store is cleared first, so it
        /// is empty after a failed load. A missing file counts as success.
        /// </summary>
        private static bool GetDocumentationMembers(FileInfo docFileInfo)
        {
            bool result = true;
            docMembers.Clear();
            // A code file with nothing exported yet has no documentation file, so its store stays empty.
            if (!docFileInfo.Exists) return result;

            StreamReader reader = null;
            XmlTextReader textReader = null;

            try
            {
                reader = new StreamReader(docFileInfo.FullName);
                textReader = new XmlTextReader(reader);
                // With no resolver, the reader does not fetch external resources such as DTDs
                // while loading the file.
                textReader.XmlResolver = null;
                XPathDocument xpathDoc = new XPathDocument(textReader);

                XPathNavigator navigator = xpathDoc.CreateNavigator();
                if (navigator.MoveToChild(XPathNodeType.Element) &&
                    (navigator.Name == DocTagName))
                {
                    if (navigator.MoveToChild(XPathNodeType.Element))
                    {
                        do
                        {
                            // Only direct x.member children of the x.doc root are read; other
                            // elements are skipped. A repeated name keeps the last entry.
                            if (navigator.Name == MemberTagName)
                            {
                                string nameAttr = navigator.GetAttribute("name", string.Empty);
                                docMembers[nameAttr] = navigator.InnerXml;
                            }
                        } while (navigator.MoveToNext());
                    }
                }
            }
            catch (Exception ex)
            {
                LastError = ex.Message;
                result = false;
            }
            finally
            {
                if (textReader != null) textReader.Close();
                if (reader != null) reader.Close();
            }

            return result;
        }
        #endregion

        #region SaveDocumentationMembers Method

        /// <summary>
        /// Writes the whole store as one x.doc document. The file is opened only after every member
        /// has been built, so an entry whose XML fails to parse ends the save with false before the
        /// existing file is overwritten.
        /// </summary>
        private static bool SaveDocumentationMembers(FileInfo docFileInfo)
        {
            bool result = true;
            XmlDocument xmlDoc = new XmlDocument();

            StreamWriter writer = null;
            XmlTextWriter textWriter = null;

            try
            {
                // Destroy if no entries to save
                if (docMembers.Count == 0)
                {
                    // An empty store removes the documentation file rather than leaving an empty
                    // document.
                    if (docFileInfo.Exists)
                    {
                        docFileInfo.Delete();
                    }
                    return result;
                }

                // Create directories
                DirectoryInfo docDirectoryInfo = docFileInfo.Directory;
                if (!docDirectoryInfo.Exists)
                {
                    docDirectoryInfo.Create();
                }

                XmlDeclaration rootDeclaration = xmlDoc.CreateXmlDeclaration("1.0", "utf-8", null);

                // Create doc root element
                XmlElement docRoot = xmlDoc.CreateElement(DocTagName);
                xmlDoc.InsertBefore(docRoot, null);
                xmlDoc.InsertBefore(rootDeclaration, docRoot);

                // Members are written in Hashtable enumeration order, which is not insertion
                // order.
                foreach (string keyName in docMembers.Keys)
                {
                    // Get Xml document
                    string xml = docMembers[keyName].ToString();

                    // Create member element
                    XmlElement memberElem = xmlDoc.CreateElement(MemberTagName);

                    XmlAttribute nameAttr = xmlDoc.CreateAttribute("name");
                    nameAttr.Value = keyName;

                    memberElem.Attributes.Append(nameAttr);
                    // Setting InnerXml parses the stored text, so each entry must be a well-formed
                    // XML fragment.
                    memberElem.InnerXml = xml;

                    docRoot.AppendChild(memberElem);
                }

                // Save documentation file
                writer = new StreamWriter(docFileInfo.FullName, false, Encoding.UTF8);
                textWriter = new XmlTextWriter(writer);
                xmlDoc.Save(textWriter);

            }
            catch (Exception ex)
            {
                LastError = ex.Message;
                result = false;
            }
            finally
            {
                if (textWriter != null) textWriter.Close();
                if (writer != null) writer.Close();
            }

            return result;
        }

        #endregion

        #region GetExternalFileInfo Method

        /// <summary>
        /// Maps a code file to its documentation file in an "xdoc" subfolder of the code file's
        /// folder. For example, "src\Foo.cs" maps to "src\xdoc\Foo.xdoc".
        /// </summary>
        private static FileInfo GetExternalFileInfo(string codeFilePath)
        {
            FileInfo documentedFileInfo = new FileInfo(codeFilePath);
            string docFileName = documentedFileInfo.Name.Replace(documentedFileInfo.Extension, string.Empty);

            DirectoryInfo docDirectoryInfo = new DirectoryInfo(documentedFileInfo.DirectoryName + "\\" + DocFolder);

            string docFilePath = docDirectoryInfo.FullName + "\\" + docFileName + DocFileExt;
            return (new FileInfo(docFilePath));
        }

        #endregion

        #region PrefixDocumentationLines Method

        /// <summary>
        /// Works like ExtractXmlString in reverse. It drops trailing empty lines and puts the
        /// prefix before every remaining line, empty ones included. For example, "&lt;a&gt;\rb"
        /// with prefix "    /// " gives "    /// &lt;a&gt;\r    /// b".
        /// </summary>
        private static string PrefixDocumentationLines(string documentation, string prefix)
        {
            StringBuilder result = new StringBuilder();

            string[] lines = documentation.Split(lineSeparator);
            bool isFirstAppended = false;
            for (int i = lines.Length - 1; i >= 0; i--)
            {
                string line = lines[i];
                if (isFirstAppended)
                {
                    result.Insert(0, lineSeparator);
                }
                else if (line == string.Empty) continue;

                isFirstAppended = true;

                result.Insert(0, line);
                result.Insert(0, prefix);
            }

            return result.ToString();
        }
        #endregion

        #region SetCodeFile Method

        /// <summary>
        /// Switching files first saves the previous file's store when asked; if that save failed,
        /// the previous file stays current and the new file is not loaded.
        /// </summary>
        public static bool SetCodeFile(string codeFilePath, bool saveCurrent)
        {
            // Passing the path that is already current does nothing and returns true. Passing null
            // saves the current store if asked and then loads nothing.
            bool result = true;

            if (HelpDocumenter.codeFilePath != codeFilePath)
            {
                try
                {
                    FileInfo fileInfo = null;

                    if (HelpDocumenter.codeFilePath != null)
                    {
                        fileInfo = GetExternalFileInfo(HelpDocumenter.codeFilePath);

                        if (saveCurrent)
                        {
                            if (!SaveDocumentationMembers(fileInfo))
                            {
                                result = false;
                                LastError = "Could not save '" + fileInfo.FullName + "'.";
                            }
                        }
                    }

                    // The path is switched only when saving succeeded, so an unsaved store stays
                    // with its own file and is never saved under another file's path.
                    if (result) HelpDocumenter.codeFilePath = codeFilePath;

                    // If loading fails here, the new path is already current and its store is
                    // empty, because GetDocumentationMembers clears the store first.
                    if (result && (HelpDocumenter.codeFilePath != null))
                    {
                        fileInfo = GetExternalFileInfo(HelpDocumenter.codeFilePath);

                        if (!GetDocumentationMembers(fileInfo))
                        {
                            result = false;
                            LastError = "Could not load '" + fileInfo.FullName + "'.";
                        }
                    }
                }
                catch (Exception ex)
                {
                    result = false;
                    LastError = ex.Message;
                }
            }

            return result;
        }

        #endregion

        #region ImportDocumentationComments Method

        /// <summary>
        /// Turns a one-line `&lt;include&gt;` section back into documentation from the store. With
        /// createCommentText set, each line is prefixed with the section's indentation and tag;
        /// otherwise the raw XML is returned. On any failure it returns null and sets LastError.
        /// codeElementName receives the name parsed from the directive, which is null when parsing
        /// fails. The store entry is left in place.
        /// </summary>
        public static string ImportDocumentationComments(string commentSection, bool createCommentText, ref string codeElementName)
        {
            string result = null;
            string commentPrefix = string.Empty;

            string includeDocumentationLine = GetIncludeDocumentationLine(commentSection);
            if (includeDocumentationLine != null)
            {
                commentPrefix = GetDocumentationStartWhitespace(commentSection);
                // The directive has already lost its tag; this step trims it so GetCodeElementName
                // parses the bare element.
                string includeDocumentationString = ExtractXmlString(includeDocumentationLine, true);

                codeElementName = GetCodeElementName(includeDocumentationString);
                if (codeElementName != null)
                {
                    result = GetExternDocumentationXml(codeElementName);
                    if (result != null)
                    {
                        if (createCommentText)
                        {
                            result = PrefixDocumentationLines(result, commentPrefix);
                        }
                    }
                    else
                    {
                        LastError = "Documentation for '" + codeElementName + "' not found. Line 1, position 1.";
                    }
                }
                else
                {
                    LastError = "Line 1, position 1: Include directive should be:\r\t<include file='xdoc\\{code-file-name}.xdoc' path='x.doc/x.member[@name=\"{code-element-name}\"]/*' />";
                }
            }
            else
            {
                LastError = "Documentation does not contain an <include> directive. Line 1, position 1.";
            }

            return result;
        }

        #endregion

        #region ExportDocumentationComments Method

        /// <summary>
        /// Moves a comment section into the store under the given name and returns the include line
        /// that replaces it, with the section's indentation and tag in front. For example, "    ///
        /// &lt;summary&gt;s&lt;/summary&gt;" becomes "    /// &lt;include file='xdoc\Foo.xdoc'
        /// path=... /&gt;". Returns null after setting LastError when the section is already an
        /// include.
        /// </summary>
        public static string ExportDocumentationComments(string commentSection, string codeElementName)
        {
            string result = null;
            string commentPrefix = string.Empty;

            string includeDocumentationLine = GetIncludeDocumentationLine(commentSection);
            if (includeDocumentationLine == null)
            {
                commentPrefix = GetDocumentationStartWhitespace(commentSection);
                // Whitespace inside the comment is kept, so the stored XML preserves its
                // indentation past the first space.
                result = ExtractXmlString(commentSection, false);
                SetExternDocumentationXml(codeElementName, result);
                result = commentPrefix + GetIncludeDirective(codeElementName);
            }
            else
            {
                LastError = "Documentation already contains an <include> directive. Line 1, position 1.";
            }

            return result;
        }

        #endregion

        #endregion
    }
}
