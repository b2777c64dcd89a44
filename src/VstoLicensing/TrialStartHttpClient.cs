/*
 * Asks the trial service when this machine's trial began, within a two-second limit, and never
 * throws. Every failure, timeout or unexpected reply comes back as an unavailable response. A
 * usable answer needs a 200 status, "ok": true and a firstRun string in exact yyyy-MM-dd form.
 */
using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;

namespace CaptionRefAssist.VstoLicensing
{
    /// <summary>
    /// Ok is false and FirstRun is null unless the server gave a usable date.
    /// </summary>
    internal sealed class TrialStartResponse
    {
        internal bool Ok;
        internal DateTime? FirstRun;

        internal static TrialStartResponse Available(DateTime firstRun)
        {
            // Only the date part is kept, matching the day-only trial stores.
            return new TrialStartResponse { Ok = true, FirstRun = firstRun.Date };
        }

        internal static TrialStartResponse Unavailable()
        {
            return new TrialStartResponse();
        }
    }

    internal sealed class TrialStartHttpClient
    {
        /// <summary>
        /// Applied both to obtaining the response and to each stream read or write.
        /// </summary>
        internal const int TimeoutMilliseconds = 2000;
        private readonly string _trialUrl;

        internal TrialStartHttpClient(string trialBaseUrl)
        {
            string baseUrl = (trialBaseUrl ?? string.Empty).TrimEnd('/');
            _trialUrl = baseUrl + "/v1/trial";
        }

        internal TrialStartResponse GetFirstRun(string machineHash)
        {
            // A blank hash sends no request at all.
            if (string.IsNullOrWhiteSpace(machineHash))
            {
                return TrialStartResponse.Unavailable();
            }

            try
            {
                byte[] body = Encoding.UTF8.GetBytes("{\"machineHash\":" + JsonMini.Quote(machineHash) + "}");
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(_trialUrl);
                request.Method = "POST";
                request.ContentType = "application/json";
                // The length is the UTF-8 byte count, not the string length, because the body is
                // written as bytes.
                request.ContentLength = body.Length;
                request.Timeout = TimeoutMilliseconds;
                request.ReadWriteTimeout = TimeoutMilliseconds;
                // The connection is closed after one exchange instead of being pooled.
                request.KeepAlive = false;
                using (Stream stream = request.GetRequestStream())
                {
                    stream.Write(body, 0, body.Length);
                }

                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                {
                    string text = ReadBody(response);
                    return MapBody(response.StatusCode, text);
                }
            }
            catch (WebException ex)
            {
                // Without an HTTP response, for example on a timeout or DNS failure, the server is
                // unavailable.
                HttpWebResponse response = ex.Response as HttpWebResponse;
                if (response == null)
                {
                    return TrialStartResponse.Unavailable();
                }

                // A non-200 reply still carries its response, which is read and disposed here;
                // MapBody then returns unavailable for it.
                using (response)
                {
                    string text = ReadBody(response);
                    return MapBody(response.StatusCode, text);
                }
            }
            catch
            {
                return TrialStartResponse.Unavailable();
            }
        }

        internal static TrialStartResponse MapBody(HttpStatusCode status, string body)
        {
            // Any status other than 200, or a missing or false ok flag, ends here.
            if (status != HttpStatusCode.OK || !JsonMini.HasTrue(body, "ok"))
            {
                return TrialStartResponse.Unavailable();
            }

            string firstRun = JsonMini.ExtractString(body, "firstRun");
            DateTime parsed;
            // A missing firstRun, or one with a time part or another layout, is rejected.
            if (firstRun == null || !TryParseFirstRun(firstRun, out parsed))
            {
                return TrialStartResponse.Unavailable();
            }

            return TrialStartResponse.Available(parsed);
        }

        private static bool TryParseFirstRun(string value, out DateTime firstRun)
        {
            return DateTime.TryParseExact(value, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out firstRun);
        }

        private static string ReadBody(HttpWebResponse response)
        {
            try
            {
                using (Stream stream = response.GetResponseStream())
                {
                    if (stream == null)
                    {
                        return null;
                    }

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
    }
}
