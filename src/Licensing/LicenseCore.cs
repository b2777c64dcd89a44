/*
 * Verifies offline license codes. A code is a key identifier followed by a 64-byte ECDSA P-256
 * signature in hex, and it is valid when that signature checks out against the normalized buyer
 * email under the supplied public key. FormatCode produces the grouped text that TryParseCode
 * reads back. Verify strips separators, checks the prefix, decodes the base64url key coordinates
 * and runs the ECDSA check, turning every failure into false.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace CaptionRefAssist.Licensing
{
    /// <summary>
    /// A verification key as its EC public-point coordinates (ECDSA P-256 / SHA-256), with the
    /// raw X/Y coordinates encoded as base64url. Coordinates that fail to decode make
    /// Verify return false.
    /// </summary>
    public sealed class LicensePublicKey
    {
        /// <summary>Builds a verification key from its identifier and EC point coordinates.</summary>
        public LicensePublicKey(string keyId, string x, string y)
        {
            KeyId = keyId;
            X = x;
            Y = y;
        }

        /// <summary>Key identifier embedded in, and required to match, a license code.</summary>
        public string KeyId { get; private set; }

        /// <summary>Base64url-encoded EC public X coordinate.</summary>
        public string X { get; private set; }

        /// <summary>Base64url-encoded EC public Y coordinate.</summary>
        public string Y { get; private set; }
    }

    /// <summary>
    /// Static license-code verification for CaptionRefAssist V3. A code is the literal key
    /// identifier followed by the uppercase hex of an IEEE-P1363 64-byte ECDSA P-256/SHA-256
    /// signature over the normalized buyer email (UTF-8 bytes). Grouping with hyphens is
    /// display-only and ignored. Verify checks the signature against exactly one passed-in key.
    /// </summary>
    public static class LicenseCore
    {
        /// <summary>The verification key identifier.</summary>
        public const string KeyId = "K1";

        /// <summary>
        /// The P1363 layout is r followed by s, 32 bytes each for P-256, which is the form
        /// ECDsa.VerifyData takes here. Those 64 bytes take 128 hex characters.
        /// </summary>
        private const int SignatureBytes = 64;
        private const int HexChars = SignatureBytes * 2;

        /// <summary>Normalizes a buyer email for signing/verification (trim, invariant lowercase).</summary>
        public static string NormalizeEmail(string email)
        {
            if (email == null)
            {
                return "";
            }

            // Trimming and lowercasing make padded or mixed-case input sign and verify as one
            // form. Null becomes "", but Verify rejects a blank email before it gets here.
            return email.Trim().ToLowerInvariant();
        }

        /// <summary>
        /// Formats a signature as the shippable grouped form: KeyId followed by the uppercase hex of
        /// the 64-byte signature, grouped in fours — the exact inverse of Verify's parser.
        /// </summary>
        public static string FormatCode(byte[] signature)
        {
            // Any length other than exactly 64 bytes throws instead of producing a code the parser
            // would reject.
            if (signature == null || signature.Length != SignatureBytes)
            {
                throw new ArgumentException("P-256 signatures are 64 bytes.", "signature");
            }

            var hex = new StringBuilder(HexChars);
            for (var i = 0; i < signature.Length; i++)
            {
                hex.Append(signature[i].ToString("X2"));
            }
            var full = hex.ToString();

            // The output is KeyId, a hyphen, then the 128 hex digits with a hyphen before every
            // fourth. That gives 32 groups and 2 + 1 + 128 + 31 = 162 characters, within the
            // reserved capacity.
            var builder = new StringBuilder(KeyId.Length + 1 + HexChars + 32);
            builder.Append(KeyId);
            builder.Append('-');
            for (var i = 0; i < full.Length; i++)
            {
                if (i > 0 && i % 4 == 0)
                {
                    builder.Append('-');
                }
                builder.Append(full[i]);
            }
            return builder.ToString();
        }

        /// <summary>
        /// Verifies a license code against an exact verification key: the KeyId must match the code's
        /// embedded identifier and the P-256 signature must be valid for the normalized email's UTF-8
        /// bytes. A blank email, blank/garbled code, mismatched key, or bad Base64 never throws onto
        /// the caller path.
        /// </summary>
        public static bool Verify(string buyerEmail, string licenseCode, LicensePublicKey verificationKey)
        {
            // These argument checks come first so that input which cannot verify never reaches
            // parsing or key import.
            if (string.IsNullOrWhiteSpace(buyerEmail) || string.IsNullOrWhiteSpace(licenseCode) ||
                verificationKey == null ||
                string.IsNullOrEmpty(verificationKey.X) || string.IsNullOrEmpty(verificationKey.Y))
            {
                return false;
            }

            string parsedKeyId;
            byte[] signature;
            if (!TryParseCode(licenseCode, out parsedKeyId, out signature))
            {
                return false;
            }

            // TryParseCode accepts only the constant KeyId prefix, so this check passes only for a
            // key whose KeyId is that same constant.
            if (!string.Equals(parsedKeyId, verificationKey.KeyId, StringComparison.Ordinal))
            {
                return false;
            }

            // The try covers base64url decoding, key import and verification. Malformed
            // coordinates or a point off the curve become false instead of an exception.
            try
            {
                var parameters = new ECParameters
                {
                    Curve = ECCurve.NamedCurves.nistP256,
                    Q = new ECPoint
                    {
                        X = Base64UrlDecode(verificationKey.X),
                        Y = Base64UrlDecode(verificationKey.Y),
                    },
                };

                using (var ecdsa = ECDsa.Create())
                {
                    ecdsa.ImportParameters(parameters);
                    var normalized = NormalizeEmail(buyerEmail);
                    // The message is the normalized email's UTF-8 bytes, and VerifyData hashes
                    // them with SHA-256 before checking the signature.
                    var message = Encoding.UTF8.GetBytes(normalized);
                    return ecdsa.VerifyData(message, signature, HashAlgorithmName.SHA256);
                }
            }
            catch
            {
                return false;
            }
        }

        // Strips the separators, then requires the literal KeyId prefix followed by exactly
        // 128 hex characters, and decodes those to the raw signature bytes.
        private static bool TryParseCode(string code, out string keyId, out byte[] signature)
        {
            keyId = null;
            signature = null;

            // Removing separators first lets grouped, spaced and ungrouped codes all reduce to 130
            // characters: 2 for the key identifier plus 128 hex.
            var stripped = StripSeparators(code);
            if (stripped.Length != KeyId.Length + HexChars)
            {
                return false;
            }

            // The whole string was uppercased, so a code typed in lowercase still matches the
            // prefix and passes IsHex, which accepts only uppercase digits.
            var parsedKeyId = stripped.Substring(0, KeyId.Length);
            var hex = stripped.Substring(KeyId.Length);
            if (!string.Equals(parsedKeyId, KeyId, StringComparison.Ordinal) || !IsHex(hex))
            {
                return false;
            }

            var raw = new byte[SignatureBytes];
            for (var i = 0; i < SignatureBytes; i++)
            {
                // Each pair of characters becomes one byte, in order. For example, "0A" at the
                // start gives raw[0] = 10.
                raw[i] = Convert.ToByte(hex.Substring(i * 2, 2), 16);
            }

            keyId = parsedKeyId;
            signature = raw;
            return true;
        }

        // Drops hyphens, spaces and tabs and uppercases the rest, so case is accepted leniently.
        private static string StripSeparators(string code)
        {
            // The code is never null here because Verify rejects null and blank codes before
            // parsing.
            var builder = new StringBuilder(code.Length);
            for (var i = 0; i < code.Length; i++)
            {
                var c = code[i];
                if (c == '-' || c == ' ' || c == '\t')
                {
                    continue;
                }
                builder.Append(char.ToUpperInvariant(c));
            }
            return builder.ToString();
        }

        /// <summary>
        /// Expects input that is already uppercased. An empty string counts as hex, but the length
        /// check in TryParseCode rules that case out.
        /// </summary>
        private static bool IsHex(string s)
        {
            for (var i = 0; i < s.Length; i++)
            {
                var c = s[i];
                var digit = c >= '0' && c <= '9';
                var upper = c >= 'A' && c <= 'F';
                if (!digit && !upper)
                {
                    return false;
                }
            }
            return true;
        }

        // Base64url (RFC 4648 §5) -> standard Base64 by restoring the '-'/'_' alphabet swaps and the
        // stripped '=' padding (length mod 4: 2 -> '==', 3 -> '='), then Convert.FromBase64String.
        private static byte[] Base64UrlDecode(string value)
        {
            // For example, a 43-character coordinate, the usual length for 32 bytes, has remainder
            // 3 and gets one '='. Remainder 0 needs no padding. Remainder 1 is left as it is, so
            // FromBase64String throws and Verify returns false.
            var s = value.Replace('-', '+').Replace('_', '/');
            switch (s.Length % 4)
            {
                case 2:
                    s += "==";
                    break;
                case 3:
                    s += "=";
                    break;
            }
            return Convert.FromBase64String(s);
        }
    }
}
