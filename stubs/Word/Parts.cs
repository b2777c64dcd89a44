/*
 * Stand-in for Word's interop (not Word): the document's parts — paragraphs, fields, tables,
 * inline pictures, floating shapes, caption labels — and the font, paragraph format and find
 * views of a range, all reading and writing the in-memory document.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Word
{
    /// <summary>A 1-based, enumerable list of document parts.</summary>
    public class ItemList<T> : IEnumerable
    {
        internal readonly List<T> Items;
        internal ItemList(List<T> items) { Items = items; }
        public int Count { get { return Items.Count; } }
        public T this[int Index] { get { return Items[Index - 1]; } }
        public IEnumerator GetEnumerator() { return Items.GetEnumerator(); }
    }

    public class Paragraphs : ItemList<Paragraph> { internal Paragraphs(List<Paragraph> items) : base(items) { } }
    public class Fields : ItemList<Field> { internal Fields(List<Field> items) : base(items) { } }
    public class Shapes : ItemList<Shape> { internal Shapes() : base(new List<Shape>()) { } }

    public class Paragraph
    {
        readonly _Document _doc;
        internal Paragraph(_Document doc, int start, int end) { _doc = doc; Range = new Range(doc, start, end); }

        /// <summary>The paragraph's text with its closing "\r".</summary>
        public Range Range { get; }

        public Paragraph Next(object Count)
        {
            int start = _doc.ParagraphEnd(Range.Start);
            return start >= _doc.Raw.Length ? null : new Paragraph(_doc, start, _doc.ParagraphEnd(start));
        }

        public Paragraph Previous(object Count)
        {
            int start = _doc.ParagraphStart(Range.Start);
            return start == 0 ? null : new Paragraph(_doc, _doc.ParagraphStart(start - 1), start);
        }
    }

    public class FieldCode { public string Text { get; internal set; } }

    public class Field
    {
        internal readonly string Label;
        internal Field Target;

        internal Field(WdFieldType type, string label, string code)
        {
            Type = type;
            Label = label;
            Code = new FieldCode { Text = code };
        }

        public WdFieldType Type { get; }
        public FieldCode Code { get; }

        /// <summary>The field's shown text, between its marks.</summary>
        public Range Result { get; internal set; }

        /// <summary>A SEQ field counts its label's fields up to itself; a reference repeats its caption's label and number.</summary>
        public bool Update()
        {
            var doc = Result.Document;
            string text = Type == WdFieldType.wdFieldSequence
                ? (doc.SeqFields(Label).IndexOf(this) + 1).ToString()
                : Label + " " + Target.Result.Text;
            doc.Replace(Result.Start, Result.End, text, Result);
            return true;
        }
    }

    public class Table
    {
        internal Table(Range range) { Range = range; }
        public Range Range { get; }
    }

    public class Tables : ItemList<Table>
    {
        readonly _Document _doc;
        internal Tables(_Document doc, List<Table> items) : base(items) { _doc = doc; }

        /// <summary>Makes the paragraphs of a range into a table.</summary>
        public Table Add(Range Range)
        {
            var paras = Range.Paragraphs;
            var table = new Table(new Range(_doc, paras[1].Range.Start, paras[paras.Count].Range.End));
            _doc.TableList.Add(table);
            return table;
        }
    }

    public class InlineShape
    {
        internal InlineShape(Range range) { Range = range; }
        public Range Range { get; }
    }

    public class InlineShapes : ItemList<InlineShape>
    {
        readonly _Document _doc;
        internal InlineShapes(_Document doc, List<InlineShape> items) : base(items) { _doc = doc; }

        /// <summary>Puts a picture, one character wide, at the start of a range.</summary>
        public InlineShape AddPicture(string FileName, Range Range)
        {
            int at = Range.Start;
            _doc.Replace(at, at, _Document.PictureMark.ToString(), null);
            var shape = new InlineShape(new Range(_doc, at, at + 1));
            _doc.PictureList.Add(shape);
            return shape;
        }
    }

    public class Shape { public Range Anchor { get; internal set; } }

    public class CaptionLabels
    {
        readonly List<string> _names = new List<string> { "Figure", "Table", "Equation" };

        internal bool Contains(string name) { return _names.Contains(name); }

        public void Add(string Name)
        {
            if (_names.Contains(Name)) throw new COMException("The caption label already exists.", unchecked((int)0x800A1066));
            _names.Add(Name);
        }
    }

    public class Font
    {
        readonly _Document _doc;
        readonly Range _range;
        internal Font(_Document doc, Range range) { _doc = doc; _range = range; }

        public string Name
        {
            get { return _doc.Formats[_range.Start].FontName; }
            set { _doc.SetFormat(_range.Start, _range.End, f => { f.FontName = value; return f; }); }
        }

        public string NameBi
        {
            get { return _doc.Formats[_range.Start].FontNameBi; }
            set { _doc.SetFormat(_range.Start, _range.End, f => { f.FontNameBi = value; return f; }); }
        }
    }

    /// <summary>A paragraph's reading order is kept on its paragraph mark.</summary>
    public class ParagraphFormat
    {
        readonly _Document _doc;
        readonly Range _range;
        internal ParagraphFormat(_Document doc, Range range) { _doc = doc; _range = range; }

        public WdReadingOrder ReadingOrder
        {
            get { return _doc.Formats[_range.Paragraphs[1].Range.End - 1].ReadingOrder; }
            set
            {
                foreach (Paragraph p in _range.Paragraphs)
                    _doc.SetFormat(p.Range.End - 1, p.Range.End, f => { f.ReadingOrder = value; return f; });
            }
        }
    }

    public class Replacement
    {
        public string Text { get; set; }
        public void ClearFormatting() { }
    }

    /// <summary>Plain-text find, and replace-all, inside its range only.</summary>
    public class Find
    {
        readonly _Document _doc;
        readonly Range _range;
        internal Find(_Document doc, Range range) { _doc = doc; _range = range; }

        public string Text { get; set; }
        public Replacement Replacement { get; } = new Replacement();
        public bool Forward { get; set; }
        public bool Format { get; set; }
        public bool MatchWildcards { get; set; }
        public WdFindWrap Wrap { get; set; }
        public void ClearFormatting() { }

        public bool Execute(ref object FindText, ref object MatchCase, ref object MatchWholeWord, ref object MatchWildcards,
            ref object MatchSoundsLike, ref object MatchAllWordForms, ref object Forward, ref object Wrap, ref object Format,
            ref object ReplaceWith, ref object Replace, ref object MatchKashida, ref object MatchDiacritics,
            ref object MatchAlefHamza, ref object MatchControl)
        {
            bool replaceAll = Replace is WdReplace r && r == WdReplace.wdReplaceAll;
            bool found = false;
            int from = _range.Start;
            while (!string.IsNullOrEmpty(Text))
            {
                int i = _doc.Raw.ToString().IndexOf(Text, from, StringComparison.Ordinal);
                if (i < 0 || i + Text.Length > _range.End) break;
                found = true;
                if (!replaceAll) break;
                string with = Replacement.Text ?? "";
                _doc.Replace(i, i + Text.Length, with, null);
                from = i + with.Length;
            }
            return found;
        }
    }
}
