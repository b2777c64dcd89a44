/*
 * One background thread per process runs the whole check, and each step that fails or does not
 * pass returns quietly. The order matters: the signature is checked before freshness, and the
 * high-water mark is recorded before the user is asked, so the mark advances even if the prompt is
 * declined. The installed version is a fixed string compared against the manifest. The only state
 * kept between runs is the newest accepted issuedAt in the current user's registry.
 */
using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using CaptionRefAssist.Hosting;
using CaptionRefAssist.Licensing;

namespace CaptionRefAssist.VstoLicensing
{
    /// <summary>
    /// Update prompt on startup. The manifest is downloaded on a background thread, then
    /// validated: manifest schema, signature against the embedded update key, and freshness
    /// against the stored high-water mark. A fresh, newer version prompts the user; accepting
    /// downloads the installer to a temp file and verifies its SHA256 from the signed manifest
    /// before running it. Silent on every failure — never throws into the host.
    /// </summary>
    internal static class UpdatePoller
    {
        private static readonly string ManifestUrl = ConfigurationManager.AppSettings["UpdateManifestUrl"] ??
            "https://downloads.vendor.example/word-addin/version.json";
        private const string UpdateKeyPath = @"Software\CaptionRefAssist\V3\Update";
        /// <summary>
        /// Holds the issuedAt of the newest manifest accepted so far, used to reject older
        /// manifests later.
        /// </summary>
        private const string HighWaterValueName = "HighWaterIssuedAt";

        /// <summary>
        /// Zero until the first call; set atomically to one so the thread starts only once.
        /// </summary>
        private static int _started;

        /// <summary>Start the once-per-process background check.</summary>
        internal static void PollOnceInBackground()
        {
            // Exchange returns the old value, so only the first caller sees zero and continues.
            if (Interlocked.Exchange(ref _started, 1) != 0)
            {
                return;
            }

            // A background thread does not keep the host process alive when it exits.
            new Thread(new ThreadStart(Poll)) { IsBackground = true }.Start();
        }

        private static void Poll()
        {
            try
            {
                string manifestJson;
                using (WebClient client = new WebClient())
                {
                    client.Encoding = System.Text.Encoding.UTF8;
                    manifestJson = client.DownloadString(ManifestUrl);
                }

                // Validation runs before the signature check, so malformed fields are rejected
                // first.
                UpdateCheck.Manifest manifest = UpdateCheck.ValidateManifest(ParseManifest(manifestJson));
                // The key is given as two base64 strings; a manifest that does not verify ends the
                // check.
                if (!UpdateCheck.VerifyManifestSignature(
                    manifest,
                    UpdateConfig.PublicModulus,
                    UpdateConfig.PublicExponent))
                {
                    return;
                }

                string highWater = ReadHighWaterMark();
                // Freshness is judged against the current UTC time and the stored mark; a stale or
                // replayed manifest stops here.
                if (!UpdateCheck.IsFresh(manifest.IssuedAt, DateTime.UtcNow, highWater))
                {
                    return;
                }
                // The mark is recorded only after signature and freshness pass, and before the
                // version comparison.
                RecordHighWaterMark(highWater, manifest.IssuedAt);

                UpdateCheck.CheckResult result = UpdateCheck.CheckForUpdate("3.0.0", manifest);
                // Any status other than an available update, including the same or an older
                // version, ends silently.
                if (!string.Equals(result.Status, "update-available", StringComparison.Ordinal))
                {
                    return;
                }

                DialogResult answer = MessageBox.Show(
                    "CaptionRefAssist " + result.Version + " is available (installed 3.0.0). Download and install it now?",
                    "CaptionRefAssist — Update available",
                    MessageBoxButtons.YesNo);
                // Declining leaves nothing to clean up; the next process start checks again.
                if (answer != DialogResult.Yes)
                {
                    return;
                }

                // The version goes into the file name, so each version gets its own temp file and
                // an older download is overwritten only by the same version.
                string tempPath = Path.Combine(Path.GetTempPath(), "CaptionRefAssist-setup-" + result.Version + ".exe");
                using (WebClient client = new WebClient())
                {
                    client.DownloadFile(result.DownloadUrl, tempPath);
                }

                // The installer is run only when its hash matches the signed manifest.
                if (!Sha256Matches(tempPath, result.Sha256))
                {
                    // The unverified file is removed, and a failure to delete it is ignored.
                    try { File.Delete(tempPath); } catch { }
                    MessageBox.Show(
                        "The downloaded installer failed its SHA256 check and was NOT run. Please re-download from the landing page.",
                        "CaptionRefAssist — Update blocked");
                    return;
                }

                // Starts the installer through the shell; this thread does not wait for it.
                Process.Start(tempPath);
            }
            catch
            {
                // Silent on every failure.
            }
        }

        /// <summary>
        /// Each field is read as a string value; a missing key gives null, which ValidateManifest
        /// has to catch.
        /// </summary>
        private static UpdateCheck.Manifest ParseManifest(string json)
        {
            return new UpdateCheck.Manifest(
                JsonMini.ExtractString(json, "version"),
                JsonMini.ExtractString(json, "downloadUrl"),
                JsonMini.ExtractString(json, "sha256"),
                JsonMini.ExtractString(json, "issuedAt"),
                JsonMini.ExtractString(json, "signature"));
        }

        private static string ReadHighWaterMark()
        {
            try
            {
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(UpdateKeyPath, false))
                {
                    // A non-string value is treated as no mark.
                    return key == null ? null : key.GetValue(HighWaterValueName) as string;
                }
            }
            catch
            {
                return null;
            }
        }

        private static void RecordHighWaterMark(string current, string issuedAt)
        {
            // issuedAt is ASCII ISO-8601 Z: ordinal comparison is chronological.
            if (current != null && string.CompareOrdinal(issuedAt, current) <= 0)
            {
                return;
            }
            try
            {
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(UpdateKeyPath))
                {
                    if (key != null)
                    {
                        key.SetValue(HighWaterValueName, issuedAt, RegistryValueKind.String);
                    }
                }
            }
            catch
            {
                // Replay state is best-effort.
            }
        }

        private static bool Sha256Matches(string path, string expectedHex)
        {
            try
            {
                byte[] digest;
                using (SHA256 sha = SHA256.Create())
                using (FileStream stream = File.OpenRead(path))
                {
                    digest = sha.ComputeHash(stream);
                }
                // Case is ignored, so the manifest may give the SHA256 hex in upper or lower case;
                // any read error counts as a mismatch.
                return string.Equals(Hex.ToHexString(digest, false), expectedHex, StringComparison.OrdinalIgnoreCase);
            }
            catch
            {
                return false;
            }
        }
    }
}
