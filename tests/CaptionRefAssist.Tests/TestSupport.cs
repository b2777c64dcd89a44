using System;
using System.IO;
using Microsoft.Office.Interop.Word;
using Microsoft.Win32;
using VendorServer;
using Xunit;

// The stores live in one registry and one profile, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CaptionRefAssist.Tests
{
    internal static class TestSupport
    {
        internal const string ServerUrl = "http://localhost:8766";
        internal static readonly string TrialsFile = Path.Combine(Path.GetTempPath(), "standin-trials-" + Guid.NewGuid().ToString("N") + ".txt");
        private static StandInServer _server;

        /// <summary>Starts the server stand-in that App.config points the add-in at, once per run.</summary>
        internal static void EnsureServer()
        {
            if (_server != null) return;
            _server = new StandInServer(8766, Path.Combine(Path.GetTempPath(), "no-manifest.json"), TrialsFile);
            _server.Start();
        }

        /// <summary>Removes the trial and licence records from the registry and the profile.</summary>
        internal static void ClearStores()
        {
            Registry.CurrentUser.DeleteSubKeyTree(@"Software\CaptionRefAssist", false);
            var dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "CaptionRefAssist");
            if (Directory.Exists(dir)) Directory.Delete(dir, true);
        }

        /// <summary>Word with the add-in started, on a fresh trial.</summary>
        internal static Application StartWord(out ThisAddIn addIn)
        {
            EnsureServer();
            ClearStores();
            var app = new Application();
            addIn = new ThisAddIn(app);
            addIn.Startup();
            return app;
        }

        /// <summary>Types each line and presses Enter, as a user would.</summary>
        internal static void Type(Application app, params string[] lines)
        {
            foreach (var line in lines)
            {
                app.Selection.TypeText(line);
                app.Selection.TypeParagraph();
            }
        }

        internal static string Para(Application app, int n)
        {
            return app.ActiveDocument.Paragraphs[n].Range.Text.TrimEnd('\r');
        }

        internal static Range Range(Application app, int start, int end)
        {
            object s = start, e = end;
            return app.ActiveDocument.Range(ref s, ref e);
        }
    }
}
