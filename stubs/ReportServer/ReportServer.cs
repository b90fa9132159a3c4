// Stand-in for the game's report server (Title posts entry and bad-record reports, ExceptionHandler posts errors).
// It keeps every report in memory, prints one line per report and answers the entry report with the newest version.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Threading;

namespace ReportStub
{
    public class ReceivedReport
    {
        public string Kind;   // last path segment: reportentry, reportrecord or reporterror
        public string Body;
    }

    public class ReportServer : IDisposable
    {
        static readonly string[] Kinds = { "reportentry", "reportrecord", "reporterror" };
        const int PrintLength = 200;

        readonly HttpListener _listener = new HttpListener();
        readonly List<ReceivedReport> _reports = new List<ReceivedReport>();
        Thread _thread;

        public string Prefix { get; private set; }
        public string Version { get; set; }
        public string Url { get; set; }

        public ReportServer(string prefix, string version, string url)
        {
            Prefix = prefix;
            Version = version;
            Url = url;
            _listener.Prefixes.Add(prefix);
            // The game's editor URLs name localhost, and HttpListener matches prefixes by the Host header.
            if (prefix.Contains("//127.0.0.1:"))
                _listener.Prefixes.Add(prefix.Replace("//127.0.0.1:", "//localhost:"));
        }

        /// <summary>A copy of the reports received so far, oldest first.</summary>
        public List<ReceivedReport> Reports
        {
            get { lock (_reports) return new List<ReceivedReport>(_reports); }
        }

        public void Start()
        {
            _listener.Start();
            _thread = new Thread(_serve) { IsBackground = true, Name = "ReportServer" };
            _thread.Start();
        }

        public void Stop()
        {
            if (!_listener.IsListening) return;
            _listener.Stop();
            _thread.Join();
        }

        public void Dispose()
        {
            Stop();
            _listener.Close();
        }

        void _serve()
        {
            while (true) {
                HttpListenerContext context;
                try {
                    context = _listener.GetContext();
                } catch (HttpListenerException) {
                    return;
                } catch (ObjectDisposedException) {
                    return;
                } catch (InvalidOperationException) {
                    return;
                }
                try {
                    _handle(context);
                } catch (Exception e) {
                    Console.WriteLine("report server error: " + e.Message);
                    try { context.Response.Abort(); } catch { }
                }
            }
        }

        void _handle(HttpListenerContext context)
        {
            string path = context.Request.Url.AbsolutePath;
            string kind = path.StartsWith("/api/unity/") ? path.Substring("/api/unity/".Length) : null;
            if (Array.IndexOf(Kinds, kind) < 0) {
                _answer(context.Response, 404, "{\"Result\":\"NotFound\"}");
                return;
            }

            string body;
            using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                body = reader.ReadToEnd();
            lock (_reports)
                _reports.Add(new ReceivedReport { Kind = kind, Body = body });

            string shown = body.Replace("\r", " ").Replace("\n", " ");
            if (shown.Length > PrintLength) shown = shown.Substring(0, PrintLength) + "...";
            Console.WriteLine("report " + kind + ": " + shown);

            if (kind == "reportentry")
                _answer(context.Response, 200, JsonSerializer.Serialize(new Dictionary<string, string> { { "Version", Version }, { "Url", Url } }));
            else
                _answer(context.Response, 200, "{\"Result\":\"OK\"}");
        }

        static void _answer(HttpListenerResponse response, int status, string json)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(json);
            response.StatusCode = status;
            response.ContentType = "application/json; charset=utf-8";
            response.ContentLength64 = bytes.Length;
            response.OutputStream.Write(bytes, 0, bytes.Length);
            response.Close();
        }
    }
}
