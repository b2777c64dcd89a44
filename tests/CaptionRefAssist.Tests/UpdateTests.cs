/*
 * Checks the update-check helpers of UpdateCheck: validation of manifest fields, RSA signature
 * checks over a manifest's canonical bytes, freshness and replay checks on the issue time, and
 * version comparison. Each test starts from one default manifest and changes a single field, so
 * each failure points to that field.
 */
using System;
using System.Security.Cryptography;
using CaptionRefAssist.Hosting;
using Xunit;

namespace CaptionRefAssist.Tests
{
    public class UpdateTests
    {
        private const string Sha = "9f86d081884c7d659a2feaa0c55ad015a3bf4f1b2b0b822cd15d6c15b0f00a08";
        private const string Url = "https://downloads.vendor.example/setup.exe";

        /// <summary>
        /// Builds a manifest that passes validation; each named argument overrides one field, so a
        /// test can break exactly one thing.
        /// </summary>
        private static UpdateCheck.Manifest Manifest(string version = "3.1.0", string url = Url, string sha = Sha, string issuedAt = "2026-12-01T00:00:00Z", string signature = "AAEC")
        {
            return new UpdateCheck.Manifest(version, url, sha, issuedAt, signature);
        }

        [Fact]
        public void Validation_accepts_a_well_formed_manifest_and_rejects_each_bad_field()
        {
            Assert.NotNull(UpdateCheck.ValidateManifest(Manifest()));
            // One case per rule: a two-part version, a missing version, a plain http URL, a
            // relative URL, a 63-character hash, a non-hex hash, a time without the T and Z form,
            // an empty signature, a non-Base64 signature, and a null manifest.
            var bad = new[]
            {
                Manifest(version: "3.1"), Manifest(version: null), Manifest(url: "http://downloads.vendor.example/setup.exe"),
                Manifest(url: "setup.exe"), Manifest(sha: Sha.Substring(1)), Manifest(sha: Sha.Replace('f', 'g')),
                Manifest(issuedAt: "2026-12-01 00:00:00"), Manifest(signature: ""), Manifest(signature: "not base64!"), null,
            };
            foreach (var manifest in bad)
                Assert.ThrowsAny<Exception>(() => UpdateCheck.ValidateManifest(manifest));
        }

        [Fact]
        public void Signature_check_accepts_the_signed_fields_only()
        {
            using (var rsa = new RSACryptoServiceProvider(2048))
            {
                var key = rsa.ExportParameters(false);
                string modulus = Convert.ToBase64String(key.Modulus), exponent = Convert.ToBase64String(key.Exponent);
                // Signs the canonical bytes of the default manifest with a fresh 2048-bit key, so
                // only the public modulus and exponent go to the verifier.
                var signature = Convert.ToBase64String(rsa.SignData(Manifest().CanonicalBytes(), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1));

                Assert.True(UpdateCheck.VerifyManifestSignature(Manifest(signature: signature), modulus, exponent));
                // Reusing the signature with a changed version or issue time must fail, which
                // shows that both fields are part of the signed bytes.
                Assert.False(UpdateCheck.VerifyManifestSignature(Manifest(version: "9.0.0", signature: signature), modulus, exponent));
                Assert.False(UpdateCheck.VerifyManifestSignature(Manifest(issuedAt: "2026-12-02T00:00:00Z", signature: signature), modulus, exponent));
                // A modulus that isn't Base64 must give false rather than throw.
                Assert.False(UpdateCheck.VerifyManifestSignature(Manifest(signature: signature), "%%", exponent));
            }
        }

        [Fact]
        public void Freshness_rejects_future_stale_and_replayed_manifests()
        {
            var now = new DateTime(2026, 12, 24, 12, 0, 0, DateTimeKind.Utc);
            // Against the fixed now: four minutes ahead passes and six fails; 89 days old passes
            // and 91 fails. An issue time earlier than the last one seen fails, an equal one
            // passes, and unparsable text fails.
            Assert.True(UpdateCheck.IsFresh("2026-12-24T12:04:00Z", now, null));
            Assert.False(UpdateCheck.IsFresh("2026-12-24T12:06:00Z", now, null));
            Assert.True(UpdateCheck.IsFresh("2026-09-26T12:00:00Z", now, null));
            Assert.False(UpdateCheck.IsFresh("2026-09-24T12:00:00Z", now, null));
            Assert.False(UpdateCheck.IsFresh("2026-12-01T00:00:00Z", now, "2026-12-02T00:00:00Z"));
            Assert.True(UpdateCheck.IsFresh("2026-12-02T00:00:00Z", now, "2026-12-02T00:00:00Z"));
            Assert.False(UpdateCheck.IsFresh("yesterday", now, null));
        }

        [Fact]
        public void Only_a_newer_version_is_an_update()
        {
            // Three-part version 3.0.10 against installed 3.0.0 counts as newer and carries its
            // URL and hash through; an equal or lower version does not.
            var newer = UpdateCheck.CheckForUpdate("3.0.0", Manifest(version: "3.0.10"));
            Assert.Equal("update-available", newer.Status);
            Assert.Equal(Url, newer.DownloadUrl);
            Assert.Equal(Sha, newer.Sha256);
            Assert.NotEqual("update-available", UpdateCheck.CheckForUpdate("3.0.0", Manifest(version: "3.0.0")).Status);
            Assert.NotEqual("update-available", UpdateCheck.CheckForUpdate("3.0.0", Manifest(version: "2.9.9")).Status);
        }
    }
}
