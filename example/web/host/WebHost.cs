// The ERP's page host, reduced to what the formula editor needs: ASP.NET (Mono's System.Web) hosted in-process,
// fed by an HttpListener. Usage: mono bin/WebHost.exe [siteDir] [port]
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Web;
using System.Web.Hosting;

namespace WebHost
{
    /// <summary>
    /// Marked serializable because AppHost lives in the web application's AppDomain, so Serve's
    /// request crosses that boundary as a copy, not as a reference.
    /// </summary>
    [Serializable]
    public class RequestData
    {
        /// <summary>
        /// Serve fills Path from the URL's absolute path (with its leading slash) and Query without
        /// the leading question mark, which GetRawUrl adds back.
        /// </summary>
        public string Method, Path, Query, Protocol, RemoteAddress, LocalAddress;
        public int LocalPort, RemotePort;
        /// <summary>
        /// A list of pairs rather than a dictionary, so repeated headers and their order survive;
        /// Worker.Header returns only the first match.
        /// </summary>
        public List<KeyValuePair<string, string>> Headers = new List<KeyValuePair<string, string>>();
        /// <summary>
        /// The whole request body, read before the request is handed over; Worker reports it all as
        /// preloaded.
        /// </summary>
        public byte[] Body;
    }

    [Serializable]
    public class ResponseData
    {
        /// <summary>
        /// Stays 200 OK unless the runtime calls SendStatus.
        /// </summary>
        public int Status = 200;
        public string StatusText = "OK";
        public List<KeyValuePair<string, string>> Headers = new List<KeyValuePair<string, string>>();
        /// <summary>
        /// Filled only in EndOfRequest, so it is still null if Process stops waiting first; Serve
        /// then sends an empty body.
        /// </summary>
        public byte[] Body;
    }

    /// <summary>Lives in the web application's AppDomain; runs one request through HttpRuntime.</summary>
    public class AppHost : MarshalByRefObject
    {
        /// <summary>
        /// A null lease never expires, so the proxy that Main holds keeps working however long the
        /// server sits idle.
        /// </summary>
        public override object InitializeLifetimeService() => null;

        /// <summary>
        /// ProcessRequest may finish the request on another thread, so this waits for EndOfRequest
        /// to signal Done, for at most two minutes. After a timeout it returns whatever status and
        /// headers were sent so far, with a null body.
        /// </summary>
        public ResponseData Process(RequestData request)
        {
            var worker = new Worker(request);
            HttpRuntime.ProcessRequest(worker);
            worker.Done.WaitOne(TimeSpan.FromMinutes(2));
            return worker.Response;
        }
    }

    internal sealed class Worker : SimpleWorkerRequest
    {
        private readonly RequestData request;
        private readonly MemoryStream body = new MemoryStream();
        public readonly ManualResetEvent Done = new ManualResetEvent(false);
        public readonly ResponseData Response = new ResponseData();

        /// <summary>
        /// The base gets the page path without its leading slash and a null writer, because all
        /// output is captured through the overridden Send methods into the body stream instead.
        /// </summary>
        public Worker(RequestData request) : base(request.Path.TrimStart('/'), request.Query, TextWriter.Null)
        {
            this.request = request;
        }

        public override string GetHttpVerbName() => request.Method;
        public override string GetHttpVersion() => request.Protocol;
        public override string GetUriPath() => request.Path;
        public override string GetQueryString() => request.Query;
        public override string GetRawUrl() => string.IsNullOrEmpty(request.Query) ? request.Path : request.Path + "?" + request.Query;
        public override string GetRemoteAddress() => request.RemoteAddress;
        public override int GetRemotePort() => request.RemotePort;
        public override string GetLocalAddress() => request.LocalAddress;
        public override int GetLocalPort() => request.LocalPort;

        /// <summary>
        /// Header names compare without regard to case; a missing header gives null.
        /// </summary>
        private string Header(string name)
        {
            foreach (var h in request.Headers)
                if (string.Equals(h.Key, name, StringComparison.OrdinalIgnoreCase)) return h.Value;
            return null;
        }

        /// <summary>
        /// The runtime asks for standard headers by index, so the index is turned into its header
        /// name and looked up like any other.
        /// </summary>
        public override string GetKnownRequestHeader(int index) => Header(GetKnownRequestHeaderName(index));
        public override string GetUnknownRequestHeader(string name) => Header(name);

        /// <summary>
        /// Lists only the headers whose names are not standard ones, each as a name and value pair.
        /// </summary>
        public override string[][] GetUnknownRequestHeaders()
        {
            var list = new List<string[]>();
            foreach (var h in request.Headers)
                if (GetKnownRequestHeaderIndex(h.Key) < 0) list.Add(new[] { h.Key, h.Value });
            return list.ToArray();
        }

        public override byte[] GetPreloadedEntityBody() => request.Body;
        public override int GetPreloadedEntityBodyLength() => request.Body?.Length ?? 0;
        public override int GetTotalEntityBodyLength() => request.Body?.Length ?? 0;
        /// <summary>
        /// The body is always reported as fully preloaded, which is why ReadEntityBody never has
        /// more to give and returns 0.
        /// </summary>
        public override bool IsEntireEntityBodyIsPreloaded() => true;
        public override int ReadEntityBody(byte[] buffer, int size) => 0;

        public override void SendStatus(int statusCode, string statusDescription)
        {
            Response.Status = statusCode;
            Response.StatusText = statusDescription;
        }

        public override void SendKnownResponseHeader(int index, string value) =>
            Response.Headers.Add(new KeyValuePair<string, string>(GetKnownResponseHeaderName(index), value));

        public override void SendUnknownResponseHeader(string name, string value) =>
            Response.Headers.Add(new KeyValuePair<string, string>(name, value));

        public override void SendResponseFromMemory(byte[] data, int length) => body.Write(data, 0, length);

        /// <summary>
        /// A negative length means the rest of the file: for a 1000-byte file at offset 200, the
        /// buffer holds 800 bytes. Only the bytes one Read actually returns are appended.
        /// </summary>
        public override void SendResponseFromFile(string filename, long offset, long length)
        {
            using (var f = File.OpenRead(filename))
            {
                f.Seek(offset, SeekOrigin.Begin);
                var buffer = new byte[length < 0 ? f.Length - offset : length];
                int read = f.Read(buffer, 0, buffer.Length);
                body.Write(buffer, 0, read);
            }
        }

        /// <summary>
        /// Nothing is sent early; all output stays in memory until EndOfRequest.
        /// </summary>
        public override void FlushResponse(bool finalFlush) { }

        /// <summary>
        /// The body must be copied before Done is set, since setting Done releases Process, which
        /// returns Response.
        /// </summary>
        public override void EndOfRequest()
        {
            Response.Body = body.ToArray();
            Done.Set();
        }
    }

    public static class Program
    {
        public static void Main(string[] args)
        {
            // Defaults to the current folder and port 8080; a port argument that is not a number
            // makes int.Parse throw.
            string site = Path.GetFullPath(args.Length > 0 ? args[0] : ".");
            int port = args.Length > 1 ? int.Parse(args[1]) : 8080;
            // Creates the application's AppDomain rooted at the site folder under virtual path
            // "/", and returns a proxy to an AppHost inside it.
            var host = (AppHost)ApplicationHost.CreateApplicationHost(typeof(AppHost), "/", site);
            var listener = new HttpListener();
            // The "*" host accepts requests for any host name on this port.
            listener.Prefixes.Add($"http://*:{port}/");
            listener.Start();
            Console.WriteLine($"Serving {site} on http://localhost:{port}/Default.aspx");
            // Runs until the process is killed; each request goes to the thread pool, so a slow
            // page does not hold up accepting the next one.
            while (true)
            {
                var context = listener.GetContext();
                ThreadPool.QueueUserWorkItem(_ => Serve(host, context));
            }
        }

        private static void Serve(AppHost host, HttpListenerContext context)
        {
            var req = context.Request;
            try
            {
                var data = new RequestData
                {
                    Method = req.HttpMethod,
                    Path = req.Url.AbsolutePath,
                    Query = req.Url.Query.TrimStart('?'),
                    Protocol = "HTTP/" + req.ProtocolVersion,
                    RemoteAddress = req.RemoteEndPoint?.Address.ToString() ?? "127.0.0.1",
                    RemotePort = req.RemoteEndPoint?.Port ?? 0,
                    LocalAddress = req.LocalEndPoint?.Address.ToString() ?? "127.0.0.1",
                    LocalPort = req.LocalEndPoint?.Port ?? 0,
                };
                foreach (string key in req.Headers.AllKeys)
                    data.Headers.Add(new KeyValuePair<string, string>(key, req.Headers[key]));
                // The body is read completely here because Worker cannot read any more of it
                // later.
                using (var ms = new MemoryStream())
                {
                    if (req.HasEntityBody) req.InputStream.CopyTo(ms);
                    data.Body = ms.ToArray();
                }
                var response = host.Process(data);
                var res = context.Response;
                res.StatusCode = response.Status;
                foreach (var h in response.Headers)
                {
                    // Content-Length is dropped because it is set below from the bytes actually
                    // collected; Content-Type and Location go through the response's own
                    // properties.
                    if (h.Key.Equals("Content-Length", StringComparison.OrdinalIgnoreCase)) continue;
                    if (h.Key.Equals("Content-Type", StringComparison.OrdinalIgnoreCase)) res.ContentType = h.Value;
                    else if (h.Key.Equals("Location", StringComparison.OrdinalIgnoreCase)) res.RedirectLocation = h.Value;
                    else res.Headers.Add(h.Key, h.Value);
                }
                // A null body, as after a timeout, is sent as an empty one.
                var body = response.Body ?? new byte[0];
                res.ContentLength64 = body.Length;
                res.OutputStream.Write(body, 0, body.Length);
                res.Close();
            }
            catch (Exception e)
            {
                // The error is logged, then a 500 carrying the exception text is tried; if that
                // fails too, for example because the response was already closed, the failure is
                // ignored.
                Console.Error.WriteLine(e);
                try
                {
                    context.Response.StatusCode = 500;
                    var msg = Encoding.UTF8.GetBytes(e.ToString());
                    context.Response.OutputStream.Write(msg, 0, msg.Length);
                    context.Response.Close();
                }
                catch { }
            }
        }
    }
}
