/*
 * Holds the registry subkey names and builds file paths for the license and trial records. Both
 * public resolvers share one private helper, so the two files always sit in the same per-version
 * folder and differ only in file name.
 */
using System.IO;

namespace CaptionRefAssist.Licensing
{
    /// <summary>
    /// The V3 Windows persistence locations, held in one place so the store that
    /// writes and the file the user is told about can never diverge.
    /// </summary>
    public static class VstoStorePaths
    {
        /// <summary>HKCU-relative key holding the durable license record.</summary>
        public const string LicenseRegistrySubKey = @"Software\CaptionRefAssist\V3\License";

        /// <summary>HKCU-relative key holding the trial baseline mirror.</summary>
        public const string TrialRegistrySubKey = @"Software\CaptionRefAssist\V3\Trial";

        /// <summary>HKCU-relative parent of both subkeys.</summary>
        public const string MachineRegistrySubKey = @"Software\CaptionRefAssist\V3";

        /// <summary>Filename of the durable license record under the V3 app-data folder.</summary>
        public const string LicenseFileName = "license.dat";

        /// <summary>Filename of the trial baseline mirror under the V3 app-data folder.</summary>
        public const string TrialFileName = "trial.dat";

        /// <summary>
        /// The durable license record's file path under an app-data root.
        /// </summary>
        public static string ResolveLicenseFilePath(string appDataRoot)
        {
            return ResolveFilePath(appDataRoot, LicenseFileName);
        }

        /// <summary>
        /// The trial baseline mirror's file path under an app-data root.
        /// </summary>
        public static string ResolveTrialFilePath(string appDataRoot)
        {
            return ResolveFilePath(appDataRoot, TrialFileName);
        }

        /// <summary>
        /// Both files go three levels below the root. For example, root R gives
        /// R\CaptionRefAssist\V3\license.dat and R\CaptionRefAssist\V3\trial.dat.
        /// </summary>
        private static string ResolveFilePath(string appDataRoot, string fileName)
        {
            if (string.IsNullOrWhiteSpace(appDataRoot))
            {
                // A null, empty or whitespace-only root yields a relative path. That path resolves
                // against the process's current directory when it is used, not against an app-data
                // folder.
                return Path.Combine("CaptionRefAssist", "V3", fileName);
            }

            return Path.Combine(appDataRoot, "CaptionRefAssist", "V3", fileName);
        }
    }
}
