/*
 * Stand-in for Word's interop (not Word): a span of the in-memory document. Start and End follow
 * edits made through any other range; setting Text replaces the span and the range then covers
 * the new text.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.Office.Interop.Word
{
    public class Range
    {
        internal int S, E;
        readonly _Document _doc;

        internal Range(_Document doc, int start, int end)
        {
            _doc = doc;
            S = Clamp(start);
            E = Math.Max(S, Clamp(end));
            doc.Tracked.Add(this);
        }

        int Clamp(int p) { return Math.Max(0, Math.Min(p, _doc.Raw.Length)); }

        public int Start { get { return S; } set { S = Clamp(value); if (E < S) E = S; } }
        public int End { get { return E; } set { E = Clamp(value); if (S > E) S = E; } }
        public Document Document { get { return (Document)_doc; } }
        public Range Duplicate { get { return new Range(_doc, S, E); } }

        /// <summary>The text without field marks.</summary>
        public string Text
        {
            get
            {
                return new string(_doc.Raw.ToString(S, E - S)
                    .Where(c => c != _Document.FieldBegin && c != _Document.FieldEnd).ToArray());
            }
            set { _doc.Replace(S, E, value ?? "", this); }
        }

        public void Collapse(ref object Direction)
        {
            if ((WdCollapseDirection)Direction == WdCollapseDirection.wdCollapseStart) E = S; else S = E;
        }

        public int MoveStart(ref object Unit, ref object Count)
        {
            int before = S;
            Start = S + Convert.ToInt32(Count);
            return S - before;
        }

        public int MoveEnd(ref object Unit, ref object Count)
        {
            int before = E;
            End = E + Convert.ToInt32(Count);
            return E - before;
        }

        public void Delete() { _doc.Replace(S, E, "", this); }

        /// <summary>Adds a paragraph mark at the end; the range grows to hold it.</summary>
        public void InsertParagraphAfter() { _doc.Replace(E, E, "\r", null); E++; }

        public void Select() { _doc.App.Selection.SetRange(S, E); }

        public WdLanguageID LanguageID
        {
            get { return _doc.Formats[S].Language; }
            set { _doc.SetFormat(S, E, f => { f.Language = value; return f; }); }
        }

        public WdLanguageID LanguageIDOther
        {
            get { return _doc.Formats[S].LanguageOther; }
            set { _doc.SetFormat(S, E, f => { f.LanguageOther = value; return f; }); }
        }

        public Font Font { get { return new Font(_doc, this); } }
        public ParagraphFormat ParagraphFormat { get { return new ParagraphFormat(_doc, this); } }
        public Find Find { get { return new Find(_doc, this); } }

        /// <summary>The paragraphs the range touches; a collapsed range gives the one it sits in.</summary>
        public Paragraphs Paragraphs
        {
            get
            {
                var list = new List<Paragraph>();
                int p = _doc.ParagraphStart(Math.Min(S, _doc.Raw.Length - 1));
                do
                {
                    int e = _doc.ParagraphEnd(p);
                    list.Add(new Paragraph(_doc, p, e));
                    p = e;
                } while (p < E && p < _doc.Raw.Length);
                return new Paragraphs(list);
            }
        }

        /// <summary>The fields whose results lie inside the range, in document order.</summary>
        public Fields Fields
        {
            get { return new Fields(_doc.FieldList.Where(f => f.Result.S >= S && f.Result.E <= E).OrderBy(f => f.Result.S).ToList()); }
        }

        public Tables Tables { get { return new Tables(_doc, _doc.TableList.Where(t => Touches(t.Range)).ToList()); } }
        public InlineShapes InlineShapes { get { return new InlineShapes(_doc, _doc.PictureList.Where(s => Touches(s.Range)).ToList()); } }

        internal bool Touches(Range other)
        {
            return S == E ? S >= other.S && S < other.E : S < other.E && other.S < E;
        }

        /// <summary>
        /// Writes "label number" and the title as a caption: into the range's own paragraph when the
        /// range is an insertion point in an empty paragraph, else as a new paragraph above or below.
        /// The number is a SEQ field counting the label's captions in document order. The label must
        /// be one of the application's caption labels.
        /// </summary>
        public void InsertCaption(ref object Label, ref object Title, ref object TitleAutoText, ref object Position, ref object ExcludeLabel)
        {
            string label = (string)Label;
            if (!_doc.App.CaptionLabels.Contains(label)) throw new System.Runtime.InteropServices.COMException("The caption label does not exist.");
            var paras = Paragraphs;
            var first = paras[1].Range;
            bool intoEmpty = S == E && first.E - first.S == 1;
            bool above = (WdCaptionPosition)Position == WdCaptionPosition.wdCaptionPositionAbove;
            int at = intoEmpty || above ? first.S : paras[paras.Count].Range.E;
            string before = ExcludeLabel is bool exclude && exclude ? "" : label + " ";
            string after = (Title as string ?? "") + (intoEmpty ? "" : "\r");
            _doc.InsertField(at, before, "0", after, new Field(WdFieldType.wdFieldSequence, label, "SEQ " + label + " \\* ARABIC"));
            foreach (var f in _doc.SeqFields(label)) f.Update();
        }
    }
}
