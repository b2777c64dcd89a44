/*
 * Stand-in for Word's interop assembly (not Word itself): an in-memory document that holds its text
 * with "\r" after every paragraph, per-character language, fonts and reading order, fields, tables
 * and inline pictures. A field takes a begin and an end mark in the text around its result, so
 * positions count them as Word's do, while Range.Text leaves them out. Every Range is kept in
 * step with edits made anywhere in the document.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Microsoft.Office.Interop.Word
{
    public class _Document
    {
        internal const char FieldBegin = '\u0013', FieldEnd = '\u0015', PictureMark = '\u0001';
        internal readonly StringBuilder Raw = new StringBuilder("\r");
        internal readonly List<Fmt> Formats = new List<Fmt> { Fmt.Default };
        internal readonly List<Range> Tracked = new List<Range>();
        internal readonly List<Field> FieldList = new List<Field>();
        internal readonly List<Table> TableList = new List<Table>();
        internal readonly List<InlineShape> PictureList = new List<InlineShape>();
        internal Application App;

        public Range Content { get { return new Range(this, 0, Raw.Length); } }
        public Paragraphs Paragraphs { get { return Content.Paragraphs; } }
        public Tables Tables { get { return new Tables(this, TableList); } }
        public InlineShapes InlineShapes { get { return new InlineShapes(this, PictureList); } }
        public Shapes Shapes { get { return new Shapes(); } }
        public Application Application { get { return App; } }

        public Range Range(ref object Start, ref object End)
        {
            return new Range(this, Convert.ToInt32(Start), Convert.ToInt32(End));
        }

        /// <summary>The texts of the caption paragraphs of a label, in document order, as a 1-based array.</summary>
        public object GetCrossReferenceItems(ref object ReferenceType)
        {
            var fields = SeqFields((string)ReferenceType);
            var items = Array.CreateInstance(typeof(string), new[] { fields.Count }, new[] { 1 });
            for (int i = 0; i < fields.Count; i++)
                items.SetValue(fields[i].Result.Paragraphs[1].Range.Text.TrimEnd('\r'), i + 1);
            return items;
        }

        internal List<Field> SeqFields(string label)
        {
            return FieldList.Where(f => f.Type == WdFieldType.wdFieldSequence && f.Label == label)
                .OrderBy(f => f.Result.Start).ToList();
        }

        /// <summary>Replaces [start, end) with text; new characters take the formatting of the text they join.</summary>
        internal void Replace(int start, int end, string text, Range self)
        {
            var fmt = start > 0 && Raw[start - 1] != '\r' ? Formats[start - 1]
                : start < Formats.Count ? Formats[start] : Formats[Formats.Count - 1];
            Raw.Remove(start, end - start).Insert(start, text);
            Formats.RemoveRange(start, end - start);
            Formats.InsertRange(start, Enumerable.Repeat(fmt, text.Length));
            foreach (var r in Tracked)
            {
                if (r == self) continue;
                bool collapsed = r.S == r.E;
                r.S = Map(r.S, false, collapsed, start, end, text.Length);
                r.E = Map(r.E, true, collapsed, start, end, text.Length);
            }
            if (self != null) { self.S = start; self.E = start + text.Length; }
        }

        static int Map(int p, bool isEnd, bool collapsed, int start, int end, int length)
        {
            if (p < start || (p == start && start < end)) return p;
            int delta = length - (end - start);
            if (p > end) return p + delta;
            if (p == end) return start == end && isEnd && !collapsed ? p : p + delta;
            return isEnd ? start + length : start;
        }

        internal void SetFormat(int start, int end, Func<Fmt, Fmt> change)
        {
            for (int i = start; i < end && i < Formats.Count; i++) Formats[i] = change(Formats[i]);
        }

        internal int ParagraphStart(int pos)
        {
            int i = Math.Min(pos, Raw.Length) - 1;
            while (i >= 0 && Raw[i] != '\r') i--;
            return i + 1;
        }

        internal int ParagraphEnd(int pos)
        {
            int i = pos;
            while (i < Raw.Length && Raw[i] != '\r') i++;
            return Math.Min(i + 1, Raw.Length);
        }

        /// <summary>Writes text with a field in it: before, then the field's result between its marks, then after.</summary>
        internal Field InsertField(int at, string before, string result, string after, Field field)
        {
            Replace(at, at, before + FieldBegin + result + FieldEnd + after, null);
            int s = at + before.Length + 1;
            field.Result = new Range(this, s, s + result.Length);
            FieldList.Add(field);
            return field;
        }
    }

    public class Document : _Document
    {
        internal Document(Application app) { App = app; }
    }

    internal struct Fmt
    {
        internal WdLanguageID Language, LanguageOther;
        internal string FontName, FontNameBi;
        internal WdReadingOrder ReadingOrder;

        internal static readonly Fmt Default = new Fmt
        {
            Language = WdLanguageID.wdEnglishUS, LanguageOther = WdLanguageID.wdEnglishUS,
            FontName = "Calibri", FontNameBi = "Arial", ReadingOrder = WdReadingOrder.wdReadingOrderLtr,
        };
    }
}
