/*
 * Keeps the trial's first-run and last-seen days in two copies, a registry key and a
 * DPAPI-encrypted file, both as invariant yyyy-MM-dd text. Reads collect both copies and pass
 * them, with any server first-run day, to TrialStore.Resolve for a single answer. Callers either
 * set both days to today, fold in a server day, or move last-seen forward. Every write goes
 * through WriteBoth, which tries each copy separately and swallows its errors, so one unwritable
 * store does not block the other.
 */
using System;
using System.Globalization;
using System.IO;
using Microsoft.Win32;
using CaptionRefAssist.Licensing;

namespace CaptionRefAssist.VstoLicensing
{
    internal static class VstoTrialState
    {
        /// <summary>
        /// Shared by writing and parsing; changing it would make previously stored values
        /// unparseable, and they would then read as null.
        /// </summary>
        private const string DateFormat = "yyyy-MM-dd";

        /// <summary>
        /// A value that is missing or unparseable in a store arrives at Resolve as a null entry,
        /// not as an error.
        /// </summary>
        internal static TrialStore.ResolvedDates ReadResolved(DateTime today, DateTime? serverFirstRun = null)
        {
            DateTime? registryFirstRun;
            DateTime? registryLastSeen;
            ReadRegistry(out registryFirstRun, out registryLastSeen);

            DateTime? fileFirstRun;
            DateTime? fileLastSeen;
            ReadFile(out fileFirstRun, out fileLastSeen);

            return TrialStore.Resolve(
                new DateTime?[] { registryFirstRun, fileFirstRun },
                new DateTime?[] { registryLastSeen, fileLastSeen },
                today,
                serverFirstRun);
        }

        internal static void InitializeStores(DateTime today)
        {
            // Both days set to today gives a fresh trial with zero days used.
            WriteBoth(today.Date, today.Date);
        }

        internal static void MergeServerFirstRun(DateTime serverFirstRun, DateTime today)
        {
            // Example: if today is day 20, a server day 21 is clamped to 20, and a server day 22
            // is ignored entirely, allowing one day of clock difference.
            DateTime clampedServer = serverFirstRun.Date;
            if (clampedServer > today.Date.AddDays(1)) return;
            if (clampedServer > today.Date) clampedServer = today.Date;

            TrialStore.ResolvedDates existing = ReadResolved(today);
            // Only a server day earlier than the stored first run is written, so merging can only
            // move the trial start back, never forward.
            if (existing.HasFirstRun && existing.FirstRun <= clampedServer) return;

            // Last-seen keeps the later of the stored value and the server day; with stored
            // last-seen 18 and server day 15, both copies become FirstRun 15 and LastSeen 18.
            DateTime lastSeen = existing.LastSeen > clampedServer ? existing.LastSeen : clampedServer;
            WriteBoth(clampedServer, lastSeen);
        }

        internal static void TouchLastSeen(DateTime today, DateTime? serverFirstRun = null)
        {
            TrialStore.ResolvedDates resolved = ReadResolved(today, serverFirstRun);
            // With no first run stored in either copy, today becomes the first run.
            DateTime firstRun = resolved.HasFirstRun ? resolved.FirstRun : today.Date;
            // Last-seen never moves backwards: if the clock reads an earlier day than the stored
            // last-seen, the stored value is kept.
            DateTime lastSeen = today.Date > resolved.LastSeen ? today.Date : resolved.LastSeen;
            WriteBoth(firstRun, lastSeen);
        }

        private static void WriteBoth(DateTime firstRun, DateTime lastSeen)
        {
            string firstStr = firstRun.ToString(DateFormat, CultureInfo.InvariantCulture);
            string lastStr = lastSeen.ToString(DateFormat, CultureInfo.InvariantCulture);

            // The registry and file writes are in separate try blocks so that a failure in one
            // still lets the other be written.
            try
            {
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey("Software\\CaptionRefAssist\\V3\\Trial"))
                {
                    key.SetValue("FirstRun", firstStr, RegistryValueKind.String);
                    key.SetValue("LastSeen", lastStr, RegistryValueKind.String);
                }
            }
            catch
            {
            }

            try
            {
                string appData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                string path = VstoStorePaths.ResolveTrialFilePath(appData);
                string text =
                    "FirstRun=" + firstStr + "\n" +
                    "LastSeen=" + lastStr + "\n";
                DpapiFile.WriteText(path, text);
            }
            catch
            {
            }
        }

        private static void ReadRegistry(out DateTime? firstRun, out DateTime? lastSeen)
        {
            firstRun = null;
            lastSeen = null;
            try
            {
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey("Software\\CaptionRefAssist\\V3\\Trial"))
                {
                    if (key == null) return;
                    // A missing value converts to an empty string, which ParseDate turns into
                    // null.
                    firstRun = ParseDate(Convert.ToString(key.GetValue("FirstRun")));
                    lastSeen = ParseDate(Convert.ToString(key.GetValue("LastSeen")));
                }
            }
            catch
            {
                firstRun = null;
                lastSeen = null;
            }
        }

        private static void ReadFile(out DateTime? firstRun, out DateTime? lastSeen)
        {
            firstRun = null;
            lastSeen = null;
            try
            {
                string appData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                string path = VstoStorePaths.ResolveTrialFilePath(appData);
                string text;
                if (!DpapiFile.TryReadText(path, out text) || text == null) return;
                using (StringReader reader = new StringReader(text))
                {
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        // A repeated key keeps its last parsed value; a malformed value sets that
                        // day to null.
                        if (line.StartsWith("FirstRun=", StringComparison.Ordinal))
                        {
                            firstRun = ParseDate(line.Substring("FirstRun=".Length));
                        }
                        else if (line.StartsWith("LastSeen=", StringComparison.Ordinal))
                        {
                            lastSeen = ParseDate(line.Substring("LastSeen=".Length));
                        }
                    }
                }
            }
            catch
            {
                firstRun = null;
                lastSeen = null;
            }
        }

        private static DateTime? ParseDate(string value)
        {
            DateTime parsed;
            // The match is exact and culture-independent, so any other layout, a time part or null
            // input all give null.
            if (DateTime.TryParseExact(value, DateFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out parsed))
            {
                return parsed.Date;
            }
            return null;
        }
    }
}
