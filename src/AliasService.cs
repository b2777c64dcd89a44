/*
 * Resolves typed aliases such as short or full names, in English or Hebrew, to caption labels, and
 * registers those labels with Word. Both lookup tables and the label list are filled once
 * by the static constructor before any member is used. After that they are only read.
 * EnsureLabelExists adds a label to Word's caption labels and hides every error from the
 * caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Office.Interop.Word;

namespace CaptionRefAssist
{
    public static class AliasService
    {
        /// <summary>
        /// Lookups ignore case, so "FIG" and "fig" both give "Figure"; if two Map calls share an
        /// alias, the later label wins.
        /// </summary>
        static readonly Dictionary<string, string> AliasToLabel = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// This reverse table uses default string comparison, so AliasesForLabel needs the label
        /// spelled exactly, case included.
        /// </summary>
        static readonly Dictionary<string, string[]> LabelToAliases = new Dictionary<string, string[]>();

        /// <summary>
        /// Each full label is also listed as one of its own aliases, so typing "figure" resolves
        /// the same way as "fig".
        /// </summary>
        static AliasService()
        {
            // English
            Map("Figure", "fig", "figure");
            Map("Table", "tbl", "table");
            Map("Picture", "pic", "picture");
            Map("Map", "map");
            Map("Diagram", "diag", "diagram");
            Map("Appendix", "app", "appendix");
            // Hebrew
            Map(StringsHebrew.HB_Figure(), StringsHebrew.HB_FigShort(), StringsHebrew.HB_Figure());
            Map(StringsHebrew.HB_Table(), StringsHebrew.HB_TblShort(), StringsHebrew.HB_Table());
            Map(StringsHebrew.HB_Picture(), StringsHebrew.HB_PicShort(), StringsHebrew.HB_Picture());
            // Map gets a single alias here, the full label itself, so this label has no short
            // form.
            Map(StringsHebrew.HB_Map(), StringsHebrew.HB_Map());
            Map(StringsHebrew.HB_Diagram(), StringsHebrew.HB_DiagShort(), StringsHebrew.HB_Diagram());
            Map(StringsHebrew.HB_Appendix(), StringsHebrew.HB_AppShort(), StringsHebrew.HB_Appendix());

            // English labels come first, then Hebrew, in the same order as the Map calls above.
            AllLabels = new[] { "Figure","Table","Picture","Map","Diagram","Appendix" }
                .Concat(new[] { StringsHebrew.HB_Figure(), StringsHebrew.HB_Table(), StringsHebrew.HB_Picture(), StringsHebrew.HB_Map(), StringsHebrew.HB_Diagram(), StringsHebrew.HB_Appendix() })
                .ToArray();
        }

        /// <summary>
        /// Calling Map twice with the same label replaces its alias array, but aliases from the
        /// earlier call still point to the label.
        /// </summary>
        internal static void Map(string label, params string[] aliases)
        {
            foreach (var a in aliases) AliasToLabel[a] = label;
            LabelToAliases[label] = aliases;
        }

        public static bool IsValidAlias(string text) => AliasToLabel.ContainsKey(text);
        /// <summary>
        /// An unknown alias gives an empty string, not null, so callers must test for empty.
        /// </summary>
        public static string LabelForAlias(string alias) => AliasToLabel.TryGetValue(alias, out var l) ? l : "";
        public static string[] AliasesForLabel(string label) => LabelToAliases.TryGetValue(label, out var a) ? a : Array.Empty<string>();

        public static readonly string[] AllLabels;

        public static void EnsureLabelExists(Document doc, string label)
        {
            // Any failure is swallowed, including the two named COM error codes, so the caller
            // never learns whether the label was added.
            try { doc.Application.CaptionLabels.Add(label); }
            catch (System.Runtime.InteropServices.COMException ex) when (ex.HResult == unchecked((int)0x800A1066) || ex.HResult == unchecked((int)0x800A1735)) { }
            catch (Exception) { }
        }
    }
}
