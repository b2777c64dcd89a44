/*
 * Sends an activation request as a hand-built JSON POST and turns the HTTP outcome into an
 * ActivationResponse. Successful replies and server refusals both go through MapBody. Only a
 * failure with no readable reply becomes an ActivationTransportException, which lets callers tell
 * an unreachable server apart from a rejected licence.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using CaptionRefAssist.Licensing;

namespace CaptionRefAssist.VstoLicensing
{
    internal sealed class ActivationHttpClient : IActivationClient
    {
        private readonly string _activateUrl;

        internal ActivationHttpClient(string activateBaseUrl)
        {
            // Trailing slashes are trimmed so the joined path never has a double slash; a null
            // base leaves just "/v1/activate".
            string baseUrl = (activateBaseUrl ?? "").TrimEnd('/');
            _activateUrl = baseUrl + "/v1/activate";
        }

        public ActivationResponse Activate(string email, string licenseCode, string machineHash)
        {
            string json;
            try
            {
                using (WebClient client = new WebClient())
                {
                    client.Encoding = Encoding.UTF8;
                    client.Headers[HttpRequestHeader.ContentType] = "application/json";
                    // Each value is escaped by JsonMini.Quote, and a null value becomes the JSON
                    // literal null.
                    string body = "{" +
                        "\"email\":" + JsonMini.Quote(email) + "," +
                        "\"license\":" + JsonMini.Quote(licenseCode) + "," +
                        "\"machineHash\":" + JsonMini.Quote(machineHash) +
                        "}";
                    // WebClient throws WebException for non-success status codes, so server
                    // refusals arrive in the catch below with their response attached.
                    json = client.UploadString(_activateUrl, "POST", body);
                }
            }
            catch (WebException ex)
            {
                string body = ReadErrorBody(ex);
                // No HTTP response, or a body that cannot be read, is treated as the server not
                // being reached.
                if (body == null)
                {
                    throw new ActivationTransportException("The activation server could not be reached.", ex);
                }
                // A readable error body is a real server answer and is mapped like a normal reply,
                // using its status code.
                return MapBody(GetStatus(ex), body);
            }
            catch (ActivationTransportException)
            {
                throw;
            }
            catch (Exception ex)
            {
                // Any other failure, such as a malformed URL, is also reported as unreachable.
                throw new ActivationTransportException("The activation server could not be reached.", ex);
            }
            return MapBody(HttpStatusCode.OK, json);
        }

        internal static ActivationResponse MapBody(HttpStatusCode status, string body)
        {
            ActivationResponse r = new ActivationResponse();
            if (status == HttpStatusCode.OK)
            {
                // The fragment must appear exactly, with no spaces, for the reply to count as a
                // reuse; any other 200 body counts as a new activation.
                r.Status = Contains(body, "\"reused\":true")
                    ? ActivationStatus.ActivatedReused
                    : ActivationStatus.Activated;
            }
            else if (status == HttpStatusCode.Forbidden && Contains(body, "activation_limit"))
            {
                r.Status = ActivationStatus.Limited;
                // The fallback contact is used when the body has no resetContact string.
                r.ResetContact = JsonMini.ExtractString(body, "resetContact") ?? "mailto:support@vendor.example";
            }
            else
            {
                // Every other status, including server errors that return a body, is reported as a
                // mismatch.
                return Mismatch();
            }
            return r;
        }

        private static ActivationResponse Mismatch()
        {
            return new ActivationResponse { Status = ActivationStatus.Mismatch };
        }

        private static HttpStatusCode GetStatus(WebException ex)
        {
            HttpWebResponse response = ex.Response as HttpWebResponse;
            // Zero stands for no HTTP status when the failure had no HTTP response.
            return response != null ? response.StatusCode : (HttpStatusCode)0;
        }

        private static string ReadErrorBody(WebException ex)
        {
            try
            {
                HttpWebResponse response = ex.Response as HttpWebResponse;
                if (response == null) return null;
                using (Stream stream = response.GetResponseStream())
                {
                    if (stream == null) return null;
                    using (StreamReader reader = new StreamReader(stream, Encoding.UTF8))
                    {
                        return reader.ReadToEnd();
                    }
                }
            }
            catch
            {
                return null;
            }
        }

        private static bool Contains(string body, string fragment)
        {
            return body != null && body.IndexOf(fragment, StringComparison.Ordinal) >= 0;
        }
    }
}
