/*
 * Reads the host's active document and the caret's line, display column and character offset into
 * one reused CaretInformation. CaretInformation compares by value, using the document's hash code
 * and the three position numbers. A caller can therefore keep a copy made with CopyFrom and
 * compare it with the next TrackCaret result to tell whether the caret or document changed.
 */
using EnvDTE80;
using EnvDTE;

namespace x.doc
{
    internal class TextCaretTracker
    {
        private DTE2 _applicationObject;

        public TextCaretTracker(DTE2 applicationObject)
        {
            _applicationObject = applicationObject;
        }

        /// <summary>
        /// This one instance is returned by every TrackCaret call, so a caller that holds it sees
        /// it change on the next call. Use CopyFrom to keep a snapshot.
        /// </summary>
        private CaretInformation currentCaretInfo = new CaretInformation();

        public CaretInformation TrackCaret()
        {
            Document activeDocument = null;

            // Any exception while reading the active document is treated as having no active
            // document.
            try
            {
                activeDocument = _applicationObject.ActiveDocument;
            }
            catch
            {
            }

            if (activeDocument != null)
            {
                TextSelection textSelection = activeDocument.Selection as TextSelection;

                // When the document has no text selection, the previous position is kept, but the
                // document reference below is still updated.
                if (textSelection != null)
                {
                    currentCaretInfo.CaretPosition = new CaretInformation.Position(
                                                        textSelection.ActivePoint.Line,
                                                        textSelection.ActivePoint.DisplayColumn,
                                                        textSelection.ActivePoint.LineCharOffset);
                }
            }
            else
            {
                // With no document, the position resets to 0, 0, 0, which matches the hash code 0
                // that GetDocumentHashCode gives for no document.
                currentCaretInfo.CaretPosition = new CaretInformation.Position(0, 0, 0);
            }

            currentCaretInfo.ActiveDocument = activeDocument;

            return currentCaretInfo;
        }

        public class CaretInformation
        {
            private Document activeDocument;
            public Document ActiveDocument
            {
                get { return activeDocument; }
                set { activeDocument = value; }
            }
            /// <summary>
            /// Returns 0 when there is no document, so two infos without a document compare as the
            /// same document.
            /// </summary>
            public int GetDocumentHashCode()
            {
                return ActiveDocument == null ? 0 : ActiveDocument.GetHashCode();
            }

            public class Position
            {
                // Constructors
                public Position()
                {
                }

                public Position(int row, int column, int charOffset)
                {
                    Row = row;
                    Column = column;
                    CharOffset = charOffset;
                }

                // Fields
                int row;
                int column;
                int charOffset;

                // Properties
                public int Row 
                { 
                    get { return row; } 
                    set { row = value; }
                }

                public int Column 
                {
                    get { return column; }
                    set { column = value; }
                }

                public int CharOffset 
                {
                    get { return charOffset; }
                    set { charOffset = value; }
                }

                // Methods
                public void SetPosition(int row, int column, int charOffset)
                {
                    Row = row;
                    Column = column;
                    CharOffset = charOffset;

                }
            }

            private Position caretPosition = new Position();
            public Position CaretPosition
            {
                get
                {
                    return caretPosition;
                }
                // Copies the three numbers into this instance's own Position and does not keep the
                // object passed in. A snapshot therefore never shares its Position with the
                // tracker's instance.
                set
                {
                    caretPosition.Row = value.Row;
                    caretPosition.Column = value.Column;
                    caretPosition.CharOffset = value.CharOffset;
                }
            }

            public override bool Equals(object obj)
            {
                if(obj == null || GetType() != obj.GetType()) 
                {
                    return false;
                }

                CaretInformation other = (CaretInformation)obj;
                // Value equality is left to the == operator.
                return this == other;
            }

            public static bool operator == (CaretInformation ci1, CaretInformation ci2)
            {
                if ((object)ci1 == null && (object)ci2 == null)
                {
                    return true;
                }

                if ((object)ci1 == null && (object)ci2 != null)
                {
                    return false;
                }

                if ((object)ci1 != null && (object)ci2 == null)
                {
                    return false;
                }

                // Documents are compared only by hash code. The caret must also match in all three
                // numbers: row, display column and character offset.
                if ((ci1.GetDocumentHashCode() != ci2.GetDocumentHashCode()) ||
                    (ci1.CaretPosition.Row != ci2.CaretPosition.Row) ||
                    (ci1.CaretPosition.Column != ci2.CaretPosition.Column) ||
                    (ci1.CaretPosition.CharOffset != ci2.CaretPosition.CharOffset))
                {
                    return false;
                }

                return true;
            }

            /// <summary>
            /// Gives the exact opposite of == for every input, nulls included.
            /// </summary>
            public static bool operator != (CaretInformation ci1, CaretInformation ci2)
            {
                if ((object)ci1 == null && (object)ci2 == null)
                {
                    return false;
                }

                if ((object)ci1 == null && (object)ci2 != null)
                {
                    return true;
                }

                if ((object)ci1 != null && (object)ci2 == null)
                {
                    return true;
                }

                if ((ci1.GetDocumentHashCode() == ci2.GetDocumentHashCode()) &&
                    (ci1.CaretPosition.Row == ci2.CaretPosition.Row) &&
                    (ci1.CaretPosition.Column == ci2.CaretPosition.Column) &&
                    (ci1.CaretPosition.CharOffset == ci2.CaretPosition.CharOffset))
                {
                    return false;
                }

                return true;
            }

            /// <summary>
            /// Takes the document reference and copies the position values through the
            /// CaretPosition setter, so later TrackCaret calls do not move this copy's caret. A
            /// null argument leaves this instance unchanged.
            /// </summary>
            public void CopyFrom(CaretInformation ci)
            {
                if (ci != null)
                {
                    ActiveDocument = ci.ActiveDocument;
                    CaretPosition = ci.CaretPosition;
                }
            }

            /// <summary>
            /// Row XOR column XOR the document's hash; for example, row 3 and column 5 give 6
            /// before the document's hash is applied. The character offset is left out, which keeps
            /// equal objects giving equal hashes.
            /// </summary>
            public override int GetHashCode()
            {
                return CaretPosition.Row ^
                       caretPosition.Column ^
                       GetDocumentHashCode();
            }
        }
    }
}
