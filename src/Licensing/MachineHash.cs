/*
 * Derives a machine identity string: it joins a volume serial and a seed with '|', hashes the
 * UTF-8 bytes with SHA-256, and renders the 32-byte digest through Hex as 64 uppercase hex
 * characters.
 */
using System.Security.Cryptography;
using System.Text;

namespace CaptionRefAssist.Licensing
{
    /// <summary>
    /// Composes the stable machine identity hash: the volume serial string, the literal
    /// <c>'|'</c>, and the fixed seed are joined into one input, SHA-256 hashed, and
    /// rendered as uppercase hexadecimal.
    /// </summary>
    public static class MachineHash
    {
        /// <summary>
        /// The token for a machine with no volume serial, which deliberately collides
        /// across such machines.
        /// </summary>
        public const string UnknownVolumeToken = "UNKNOWN-VOLUME";

        /// <summary>
        /// Builds the machine hash for a volume serial string and a fixed seed.
        ///
        /// A null or empty volume serial is substituted with <see cref="UnknownVolumeToken"/>
        /// before the <c>'|'</c> join. The input is encoded as UTF-8.
        /// </summary>
        public static string BuildMachineHash(string volumeSerial, string seed)
        {
            var hasSerial = !string.IsNullOrEmpty(volumeSerial);
            // A null serial and an empty serial both map to the same token, so every machine
            // without a serial produces the same hash for a given seed.
            var volume = hasSerial ? volumeSerial : UnknownVolumeToken;
            var material = volume + "|" + seed;
            var bytes = Encoding.UTF8.GetBytes(material);

            byte[] hash;
            using (var sha = SHA256.Create())
            {
                hash = sha.ComputeHash(bytes);
            }

            // The digest is always 32 bytes, so the result is always 64 characters, and the same
            // serial and seed always give the same string.
            return Hex.ToHexString(hash, uppercase: true);
        }
    }
}
