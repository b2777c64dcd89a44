/*
 * Stand-in for Word's interop (not Word): the application with one active document, its
 * selection, the undo record, the caption labels (Word's built-in three to begin with), and the
 * selection-change event that typing and moving the selection raise.
 */
using System.Linq;

namespace Microsoft.Office.Interop.Word
{
    public delegate void ApplicationEvents4_WindowSelectionChangeEventHandler(Selection Sel);

    public class Application
    {
        public Application()
        {
            ActiveDocument = new Document(this);
            Selection = new Selection(ActiveDocument);
        }

        public Document ActiveDocument { get; }
        public Selection Selection { get; }
        public UndoRecord UndoRecord { get; } = new UndoRecord();
        public CaptionLabels CaptionLabels { get; } = new CaptionLabels();
        public event ApplicationEvents4_WindowSelectionChangeEventHandler WindowSelectionChange;

        internal void RaiseSelectionChange()
        {
            WindowSelectionChange?.Invoke(Selection);
        }
    }

    public class UndoRecord
    {
        int _depth;
        public bool IsRecordingCustomRecord { get { return _depth > 0; } }
        /// <summary>
        /// Only a nesting depth is kept: the name is ignored and no edits are gathered into one
        /// undo step, unlike Word's custom undo record.
        /// </summary>
        public void StartCustomRecord(string Name) { _depth++; }
        public void EndCustomRecord() { if (_depth > 0) _depth--; }
    }

    public class SelectionInformation
    {
        readonly Selection _sel;
        internal SelectionInformation(Selection sel) { _sel = sel; }

        public object this[WdInformation Type]
        {
            // The Type argument is ignored, so every kind of information gives whether the
            // selection touches a table, unlike Word, which answers by type.
            get { return _sel.Span.Document.TableList.Any(t => _sel.Span.Touches(t.Range)); }
        }
    }

    public class Selection
    {
        internal readonly Range Span;
        readonly Document _doc;

        internal Selection(Document doc)
        {
            _doc = doc;
            Span = new Range(doc, 0, 0);
        }

        public Range Range { get { return Span.Duplicate; } }
        public int Start { get { return Span.Start; } }
        public int End { get { return Span.End; } }
        public Paragraphs Paragraphs { get { return Span.Paragraphs; } }
        public Tables Tables { get { return new Tables(_doc, _doc.TableList.Where(t => Span.Start <= t.Range.Start && t.Range.End <= Span.End && Span.Start < Span.End).ToList()); } }
        public InlineShapes InlineShapes { get { return new InlineShapes(_doc, _doc.PictureList.Where(s => Span.Start <= s.Range.Start && s.Range.End <= Span.End).ToList()); } }
        public SelectionInformation Information { get { return new SelectionInformation(this); } }

        public void SetRange(int Start, int End)
        {
            Span.Start = Start;
            Span.End = End;
            _doc.App.RaiseSelectionChange();
        }

        public void Collapse(ref object Direction) { Span.Collapse(ref Direction); }

        /// <summary>Replaces the selection with the text and leaves the cursor after it.</summary>
        public void TypeText(string Text)
        {
            _doc.Replace(Span.Start, Span.End, Text, Span);
            Span.Start = Span.End;
            _doc.App.RaiseSelectionChange();
        }

        public void TypeParagraph() { TypeText("\r"); }

        /// <summary>Puts a reference field to the label's caption number ReferenceItem (1-based) at the selection.</summary>
        public void InsertCrossReference(ref object ReferenceType, WdReferenceKind ReferenceKind, ref object ReferenceItem)
        {
            // ReferenceKind is ignored, so every kind inserts label and number, unlike Word.
            string label = (string)ReferenceType;
            var target = _doc.SeqFields(label)[(int)ReferenceItem - 1];
            var field = new Field(WdFieldType.wdFieldRef, label, "REF " + label + (int)ReferenceItem + " \\h") { Target = target };
            _doc.Replace(Span.Start, Span.End, "", Span);
            _doc.InsertField(Span.Start, "", label + " " + target.Result.Text, "", field);
        }
    }
}
