/*
 * Renders byte arrays as hex text, two digits per byte, in the case the caller chooses.
 */
using System.Linq;
using System.Text;

namespace CaptionRefAssist.Licensing
{
    /// <summary>
    /// Hex string encoding shared by the licensing code: byte-to-hex rendering in
    /// lowercase or uppercase.
    /// </summary>
    public static class Hex
    {
        /// <summary>Renders <paramref name="bytes"/> as fixed two-digit hex pairs, concatenated.</summary>
        public static string ToHexString(byte[] bytes, bool uppercase)
        {
            // Null and empty input both give an empty string rather than throwing.
            if (bytes == null || bytes.Length == 0)
            {
                return "";
            }

            var format = uppercase ? "X2" : "x2";
            // The capacity is exact because each byte adds two characters. For example, {0x0A,
            // 0xFF} gives "0AFF" or "0aff".
            var builder = new StringBuilder(bytes.Length * 2);
            for (var i = 0; i < bytes.Length; i++)
            {
                builder.Append(bytes[i].ToString(format));
            }

            return builder.ToString();
        }
    }
}
