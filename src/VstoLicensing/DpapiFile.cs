/*
 * Stores text in files encrypted with Windows DPAPI for the current user, so only the same Windows
 * account can read it back. Writing creates the folder when needed; reading reports failure
 * instead of throwing.
 */
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace CaptionRefAssist.VstoLicensing
{
    public static class DpapiFile
    {
        public static void WriteText(string path, string text)
        {
            string dir = Path.GetDirectoryName(path);
            if (!string.IsNullOrEmpty(dir) && !Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }
            byte[] bytes = Encoding.UTF8.GetBytes(text ?? string.Empty);
            // No extra entropy is used, so any process running as this user can decrypt the file.
            byte[] protectedBytes = ProtectedData.Protect(bytes, null, DataProtectionScope.CurrentUser);
            // Any existing file is overwritten completely.
            File.WriteAllBytes(path, protectedBytes);
        }

        public static bool TryReadText(string path, out string text)
        {
            text = null;
            try
            {
                // A missing file, unreadable bytes, or data that fails to decrypt, such as another
                // user's file, all return false with null text.
                if (!File.Exists(path)) return false;
                byte[] protectedBytes = File.ReadAllBytes(path);
                byte[] bytes = ProtectedData.Unprotect(protectedBytes, null, DataProtectionScope.CurrentUser);
                text = Encoding.UTF8.GetString(bytes);
                return true;
            }
            catch
            {
                text = null;
                return false;
            }
        }
    }
}
