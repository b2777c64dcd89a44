/*
 * Stand-in for the vendor's servers (not the real ones), on this machine:
 *   POST /v1/trial     records the day each machine hash is first seen, in a file, and answers it
 *                      as {"ok":true,"firstRun":"yyyy-MM-dd"};
 *   POST /v1/activate  always refuses with 403 — no licence is ever activated here;
 *   GET  /word-addin/version.json  serves the manifest file it was given.
 * Usage: VendorServer.exe PORT MANIFEST_FILE TRIALS_FILE
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace VendorServer
{
    public sealed class StandInServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly string _manifestFile;
        private readonly string _trialsFile;
        private readonly object _lock = new object();

        public StandInServer(int port, string manifestFile, string trialsFile)
        {
            _manifestFile = manifestFile;
            _trialsFile = trialsFile;
            _listener.Prefixes.Add("http://localhost:" + port + "/");
        }

        public static void Main(string[] args)
        {
            using (var server = new StandInServer(int.Parse(args[0]), args[1], args[2]))
            {
                server.Start();
                Console.WriteLine("Stand-in server listening on http://localhost:" + args[0] + "/");
                Thread.Sleep(Timeout.Infinite);
            }
        }

        public void Start()
        {
            _listener.Start();
            new Thread(() =>
            {
                while (_listener.IsListening)
                {
                    try { Handle(_listener.GetContext()); } catch { }
                }
            }) { IsBackground = true }.Start();
        }

        private void Handle(HttpListenerContext context)
        {
            string body;
            using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8)) body = reader.ReadToEnd();
            string path = context.Request.Url.AbsolutePath;
            if (context.Request.HttpMethod == "POST" && path == "/v1/trial")
            {
                var hash = Regex.Match(body, "\"machineHash\"\\s*:\\s*\"([^\"]+)\"");
                if (hash.Success) Reply(context, 200, "{\"ok\":true,\"firstRun\":\"" + FirstRun(hash.Groups[1].Value) + "\"}");
                else Reply(context, 400, "{\"ok\":false}");
            }
            else if (context.Request.HttpMethod == "POST" && path == "/v1/activate")
                Reply(context, 403, "{\"ok\":false,\"error\":\"license_mismatch\"}");
            else if (context.Request.HttpMethod == "GET" && path == "/word-addin/version.json" && File.Exists(_manifestFile))
                Reply(context, 200, File.ReadAllText(_manifestFile));
            else
                Reply(context, 404, "{\"ok\":false}");
        }

        /// <summary>The day this machine hash was first seen; today for a new one, which is then recorded.</summary>
        private string FirstRun(string machineHash)
        {
            lock (_lock)
            {
                var lines = File.Exists(_trialsFile) ? File.ReadAllLines(_trialsFile) : new string[0];
                var known = lines.Select(l => l.Split(' ')).FirstOrDefault(p => p.Length == 2 && p[0] == machineHash);
                if (known != null) return known[1];
                var today = DateTime.Today.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
                File.AppendAllText(_trialsFile, machineHash + " " + today + "\n");
                return today;
            }
        }

        private static void Reply(HttpListenerContext context, int status, string json)
        {
            Console.WriteLine("stand-in server: {0} {1} -> {2}", context.Request.HttpMethod, context.Request.Url.AbsolutePath, status);
            var bytes = Encoding.UTF8.GetBytes(json);
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json";
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        public void Dispose()
        {
            _listener.Close();
        }
    }
}
