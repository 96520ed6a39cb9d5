// Stands in for the feedback web service that the problem reporter (ConnecterFeedback.exe, 023
// ConnecterAppFeedbackAPI) posts its reports to; the program's FeedbackServiceUrl setting names
// its address. Served over HTTP on 127.0.0.1 at a free port: a POST of a JSON report (subject,
// message, logs of file name and base64 content) to v1/feedback. It keeps each report it takes,
// with the logs decoded, and answers as the sender reads the reply: {"error":-1} when it took the
// report, an error code and message when the report has no subject or message or a log is not
// base64.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace FeedbackServer
{
    public class FeedbackRestServer : IDisposable
    {
        /// <summary>The reply code of a report taken.</summary>
        public const int Taken = -1;
        /// <summary>The reply code of a report the service cannot take.</summary>
        public const int InvalidReport = 1;

        readonly HttpListener mListener = new HttpListener();
        readonly Thread mThread;
        readonly object mLock = new object();

        public readonly List<FeedbackReport> Reports = new List<FeedbackReport>();

        public FeedbackRestServer()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            BaseUrl = string.Format(CultureInfo.InvariantCulture, "http://127.0.0.1:{0}/", port);
            mListener.Prefixes.Add(BaseUrl);
            mListener.Start();
            mThread = new Thread(Serve) { IsBackground = true };
            mThread.Start();
        }

        public string BaseUrl { get; private set; }
        public string FeedbackUrl { get { return BaseUrl + "v1/feedback"; } }

        public void Dispose()
        {
            try { mListener.Stop(); mListener.Close(); } catch (Exception) { }
        }

        void Serve()
        {
            while (mListener.IsListening)
            {
                HttpListenerContext context;
                try { context = mListener.GetContext(); }
                catch (Exception) { return; }

                try
                {
                    int status;
                    byte[] body;
                    lock (mLock)
                    {
                        body = Answer(context.Request, out status);
                    }
                    context.Response.StatusCode = status;
                    context.Response.ContentType = "application/json";
                    context.Response.ContentLength64 = body.Length;
                    context.Response.OutputStream.Write(body, 0, body.Length);
                    context.Response.OutputStream.Close();
                }
                catch (Exception)
                {
                    try { context.Response.Abort(); } catch (Exception) { }
                }
            }
        }

        byte[] Answer(HttpListenerRequest request, out int status)
        {
            if (request.HttpMethod != "POST" || request.Url.AbsolutePath != "/v1/feedback")
            {
                status = 404;
                return Reply(InvalidReport, "no such address");
            }

            status = 200;
            JObject report;
            using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
            {
                try { report = JObject.Parse(reader.ReadToEnd()); }
                catch (JsonException) { return Reply(InvalidReport, "the report is no JSON object"); }
            }

            var taken = new FeedbackReport { Subject = (string)report["subject"], Message = (string)report["message"] };
            if (string.IsNullOrEmpty(taken.Subject) || string.IsNullOrEmpty(taken.Message))
            {
                return Reply(InvalidReport, "the report needs a subject and a message");
            }

            foreach (var log in (report["logs"] as JArray) ?? new JArray())
            {
                try
                {
                    taken.Logs.Add(new FeedbackLog { FileName = (string)log["filename"], Content = Convert.FromBase64String((string)log["content"] ?? string.Empty) });
                }
                catch (FormatException)
                {
                    return Reply(InvalidReport, "the log " + (string)log["filename"] + " is not base64");
                }
            }

            Reports.Add(taken);
            return Reply(Taken, "report taken");
        }

        static byte[] Reply(int error, string message)
        {
            return Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(new { error, message }));
        }
    }

    public class FeedbackReport
    {
        public string Subject;
        public string Message;
        public readonly List<FeedbackLog> Logs = new List<FeedbackLog>();
    }

    public class FeedbackLog
    {
        public string FileName;
        public byte[] Content;
    }
}
