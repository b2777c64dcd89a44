/*
 * Sets the process-wide protocol to TLS 1.2 only; the assignment replaces earlier settings rather
 * than adding to them.
 */
using System.Net;

namespace CaptionRefAssist.VstoLicensing
{
    /// <summary>
    /// Forces TLS 1.2 for WebClient and HttpWebRequest in the host process.
    /// </summary>
    internal static class TlsConfig
    {
        internal static void EnableTls12()
        {
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
        }
    }
}
