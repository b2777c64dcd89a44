/*
 * The rules UpdatePoller applies to a downloaded version manifest: every field well formed, an RSA
 * signature over the fields in one fixed order, an issue time that is neither in the future nor
 * stale nor older than the newest one accepted before, and a version newer than the installed one.
 */
using System;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;

namespace CaptionRefAssist.Hosting
{
    internal static class UpdateCheck
    {
        private const string IssuedAtFormat = "yyyy-MM-dd'T'HH:mm:ss'Z'";
        private static readonly TimeSpan ClockSkew = TimeSpan.FromMinutes(5);
        private static readonly TimeSpan MaxAge = TimeSpan.FromDays(90);

        internal sealed class Manifest
        {
            internal Manifest(string version, string downloadUrl, string sha256, string issuedAt, string signature)
            {
                Version = version;
                DownloadUrl = downloadUrl;
                Sha256 = sha256;
                IssuedAt = issuedAt;
                Signature = signature;
            }

            internal string Version { get; }
            internal string DownloadUrl { get; }
            internal string Sha256 { get; }
            internal string IssuedAt { get; }
            internal string Signature { get; }

            /// <summary>The signed bytes: the fields joined by newlines in this order, UTF-8.</summary>
            internal byte[] CanonicalBytes()
            {
                return Encoding.UTF8.GetBytes(Version + "\n" + DownloadUrl + "\n" + Sha256 + "\n" + IssuedAt);
            }
        }

        internal sealed class CheckResult
        {
            internal string Status;
            internal string Version;
            internal string DownloadUrl;
            internal string Sha256;
        }

        /// <summary>Returns the manifest when every field is present and well formed; throws FormatException otherwise.</summary>
        internal static Manifest ValidateManifest(Manifest manifest)
        {
            if (manifest == null) throw new FormatException("No manifest.");
            if (manifest.Version == null || !Regex.IsMatch(manifest.Version, @"^\d+\.\d+\.\d+$"))
                throw new FormatException("Bad version.");
            Uri url;
            if (!Uri.TryCreate(manifest.DownloadUrl, UriKind.Absolute, out url) || url.Scheme != Uri.UriSchemeHttps)
                throw new FormatException("Bad download URL.");
            if (manifest.Sha256 == null || !Regex.IsMatch(manifest.Sha256, "^[0-9a-fA-F]{64}$"))
                throw new FormatException("Bad sha256.");
            DateTime issued;
            if (!TryParseIssuedAt(manifest.IssuedAt, out issued))
                throw new FormatException("Bad issuedAt.");
            if (string.IsNullOrEmpty(manifest.Signature) || Convert.FromBase64String(manifest.Signature).Length == 0)
                throw new FormatException("Bad signature.");
            return manifest;
        }

        /// <summary>RSA PKCS#1 v1.5 SHA-256 check of the canonical fields; false for any malformed input.</summary>
        internal static bool VerifyManifestSignature(Manifest manifest, string modulusBase64, string exponentBase64)
        {
            try
            {
                using (var rsa = new RSACryptoServiceProvider())
                {
                    rsa.ImportParameters(new RSAParameters
                    {
                        Modulus = Convert.FromBase64String(modulusBase64),
                        Exponent = Convert.FromBase64String(exponentBase64),
                    });
                    return rsa.VerifyData(manifest.CanonicalBytes(), Convert.FromBase64String(manifest.Signature),
                        HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                }
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// False when issuedAt is unreadable, later than now beyond the clock skew, older than the
        /// maximum age, or older than the high-water mark. The mark itself passes, so a declined
        /// update is offered again at the next start.
        /// </summary>
        internal static bool IsFresh(string issuedAt, DateTime utcNow, string highWater)
        {
            DateTime issued;
            if (!TryParseIssuedAt(issuedAt, out issued)) return false;
            if (issued > utcNow + ClockSkew || issued < utcNow - MaxAge) return false;
            return highWater == null || string.CompareOrdinal(issuedAt, highWater) >= 0;
        }

        internal static CheckResult CheckForUpdate(string installedVersion, Manifest manifest)
        {
            bool newer = new Version(manifest.Version) > new Version(installedVersion);
            return new CheckResult
            {
                Status = newer ? "update-available" : "up-to-date",
                Version = manifest.Version,
                DownloadUrl = manifest.DownloadUrl,
                Sha256 = manifest.Sha256,
            };
        }

        private static bool TryParseIssuedAt(string value, out DateTime issued)
        {
            return DateTime.TryParseExact(value, IssuedAtFormat, CultureInfo.InvariantCulture,
                DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out issued);
        }
    }
}
