/*
 * Records and checks a paid licence in two copies under the current user: a registry key and a
 * DPAPI-encrypted text file at a path resolved from the roaming application-data folder. Save
 * writes the normalized email, the code and the activation day to both copies. HasLicensed accepts
 * the licence if either copy passes LicenseCore.Verify against the configured public key, trying
 * the registry first. Reads turn every error into "no entry", so a damaged or missing copy only
 * falls back to the other one.
 */
using System;
using System.IO;
using Microsoft.Win32;
using CaptionRefAssist.Licensing;

namespace CaptionRefAssist.VstoLicensing
{
    internal sealed class VstoLicenseStore : ILicenseStore
    {
        public bool HasLicensed()
        {
            // A registry copy that is missing, unreadable or fails verification falls through to
            // the file copy instead of ending the check.
            if (Verifies(ReadRegistry())) return true;
            return Verifies(ReadFile());
        }

        public void Save(string email, string licenseCode)
        {
            // The normalized form is what gets stored, and it is later passed back to Verify, so
            // both copies hold the same spelling.
            string normalized = LicenseCore.NormalizeEmail(email);
            string activatedUtc = DateTime.Today.ToString("yyyy-MM-dd");
            // The registry is written before the file and nothing here catches exceptions, so a
            // registry failure skips the file write and reaches the caller.
            WriteRegistry(normalized, licenseCode, activatedUtc);
            WriteFile(normalized, licenseCode, activatedUtc);
        }

        /// <summary>
        /// Holds one copy's raw email and code until Verifies checks them.
        /// </summary>
        private sealed class LicensedEntry
        {
            internal string Email;
            internal string Code;
        }

        private static bool Verifies(LicensedEntry entry)
        {
            // Null means that copy was absent or could not be read.
            if (entry == null) return false;
            return LicenseCore.Verify(entry.Email, entry.Code, LicenseConfig.PublicKey);
        }

        private static LicensedEntry ReadRegistry()
        {
            try
            {
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey("Software\\CaptionRefAssist\\V3\\License"))
                {
                    if (key == null) return null;
                    object email = key.GetValue("Email");
                    object code = key.GetValue("Code");
                    // Both values must exist; an empty string still goes on to Verify.
                    if (email == null || code == null) return null;
                    return new LicensedEntry
                    {
                        Email = Convert.ToString(email),
                        Code = Convert.ToString(code)
                    };
                }
            }
            catch
            {
                // Any registry error, such as denied access, counts as no stored licence.
                return null;
            }
        }

        private static void WriteRegistry(string email, string code, string activatedUtc)
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey("Software\\CaptionRefAssist\\V3\\License"))
            {
                key.SetValue("Email", email, RegistryValueKind.String);
                key.SetValue("Code", code, RegistryValueKind.String);
                key.SetValue("ActivatedUtc", activatedUtc, RegistryValueKind.String);
            }
        }

        private static LicensedEntry ReadFile()
        {
            try
            {
                string appData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                string path = VstoStorePaths.ResolveLicenseFilePath(appData);
                string text;
                // A missing file, or one that this user cannot decrypt, yields no entry.
                if (!DpapiFile.TryReadText(path, out text) || text == null) return null;
                LicensedEntry entry = new LicensedEntry();
                using (StringReader reader = new StringReader(text))
                {
                    string line;
                    // Lines other than Email= and Code=, such as ActivatedUtc, are ignored, and a
                    // repeated key keeps its last value.
                    while ((line = reader.ReadLine()) != null)
                    {
                        if (line.StartsWith("Email=", StringComparison.Ordinal))
                        {
                            entry.Email = line.Substring("Email=".Length);
                        }
                        else if (line.StartsWith("Code=", StringComparison.Ordinal))
                        {
                            entry.Code = line.Substring("Code=".Length);
                        }
                    }
                }
                // A copy that is partial or blank-valued counts as absent, so Verify never sees
                // it.
                if (string.IsNullOrWhiteSpace(entry.Email) || string.IsNullOrWhiteSpace(entry.Code)) return null;
                return entry;
            }
            catch
            {
                return null;
            }
        }

        private static void WriteFile(string email, string code, string activatedUtc)
        {
            string appData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            string path = VstoStorePaths.ResolveLicenseFilePath(appData);
            // The key=value lines match what ReadFile parses; renaming a prefix on one side only
            // makes every saved file read as absent.
            string text =
                "Email=" + email + "\n" +
                "Code=" + code + "\n" +
                "ActivatedUtc=" + activatedUtc + "\n";
            DpapiFile.WriteText(path, text);
        }
    }
}
