// Stand-in for xsp4, the Mono ASP.NET web server (Debian's xsp4 4.2 does not start on Mono 6.8).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Web;
using System.Web.Hosting;

namespace WebHost
{
    /// <summary>
    /// Serves an ASP.NET site on one address and port through System.Web's hosting API, taking
    /// xsp4's options (Debian's xsp4 4.2 does not start on Mono 6.8). Must run from the site's bin/.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Proxy to the AppHost inside the site's application domain, shared by every request
        /// thread and replaced in Serve when that domain unloads.
        /// </summary>
        static AppHost host;
        /// <summary>
        /// Full path of the site directory, kept so Serve can host the site anew at the same root.
        /// </summary>
        static string root;

        /// <summary>
        /// Parses the options, hosts the site, then accepts connections forever, handing each to a
        /// thread-pool work item.
        /// </summary>
        public static void Main(string[] args)
        {
            string address = "127.0.0.1", port = "8080";
            root = ".";
            // Options are read as name/value pairs: i + 1 < args.Length drops a trailing name that
            // has no value, and an unknown name is skipped together with its value. For example,
            // "--port 9000 --root ../site" sets port 9000 and root ../site and keeps address
            // 127.0.0.1.
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                if (args[i] == "--address") address = args[i + 1];
                else if (args[i] == "--port") port = args[i + 1];
                else if (args[i] == "--root") root = args[i + 1];
            }
            // Made absolute because CreateApplicationHost takes the site's physical directory, and
            // the same path is reused after a restart.
            root = Path.GetFullPath(root);
            // Creates an AppHost in a new application domain whose virtual root "/" maps to root,
            // and returns a proxy to it.
            host = (AppHost)ApplicationHost.CreateApplicationHost(typeof(AppHost), "/", root);
            // A malformed address or port throws here, before anything listens.
            TcpListener listener = new TcpListener(IPAddress.Parse(address), int.Parse(port));
            listener.Start();
            Console.WriteLine("Listening on http://{0}:{1}/", address, port);
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                // Each connection gets its own work item, so requests run at the same time against
                // the one shared host.
                ThreadPool.QueueUserWorkItem(delegate { Serve(client); });
            }
        }

        /// <summary>
        /// Handles exactly one request per connection: it reads the request line, the headers and a
        /// body of Content-Length bytes, has the host produce the full response, writes it and then
        /// disposes the client.
        /// </summary>
        static void Serve(TcpClient client)
        {
            using (client)
            using (NetworkStream stream = client.GetStream())
            {
                // A request line such as "GET /a.aspx?x=1 HTTP/1.1" splits into verb, target and
                // version; only the first two are used.
                string[] request = ReadLine(stream).Split(' ');
                // An empty or one-word line, which is also what a connection closed before sending
                // yields, writes nothing and closes.
                if (request.Length < 2) return;
                List<string> headers = new List<string>();
                int length = 0;
                // Stops at the blank line ending the headers; at end of stream ReadLine also
                // returns "", which ends the loop as well.
                for (string line = ReadLine(stream); line.Length > 0; line = ReadLine(stream))
                {
                    int colon = line.IndexOf(':');
                    // colon < 1 skips lines with no colon and lines starting with one, so no
                    // header gets an empty name.
                    if (colon < 1) continue;
                    // The flat list keeps each name at an even index and its value at the next odd
                    // one, the layout WorkerRequest walks in steps of two.
                    headers.Add(line.Substring(0, colon).Trim());
                    headers.Add(line.Substring(colon + 1).Trim());
                    // The last Content-Length seen wins; without one, length stays 0 and no body
                    // is read.
                    if (string.Equals(headers[headers.Count - 2], "Content-Length", StringComparison.OrdinalIgnoreCase))
                        length = int.Parse(headers[headers.Count - 1]);
                }
                byte[] body = new byte[length];
                // A single Read may return fewer bytes than asked, so it loops; if the stream ends
                // first (n is 0), the rest of body stays zero.
                for (int read = 0, n; read < length && (n = stream.Read(body, read, length - read)) > 0; read += n) { }
                // The client's IP as text, later returned by GetRemoteAddress.
                string remote = ((IPEndPoint)client.Client.RemoteEndPoint).Address.ToString();
                byte[] response;
                try
                {
                    response = host.Process(request[0], request[1], headers.ToArray(), body, remote);
                }
                catch (AppDomainUnloadedException)
                {
                    // The site restarted (its bin/ or web.config changed): host it anew.
                    host = (AppHost)ApplicationHost.CreateApplicationHost(typeof(AppHost), "/", root);
                    // Tried only once more; if this call fails as well, the exception leaves
                    // Serve.
                    response = host.Process(request[0], request[1], headers.ToArray(), body, remote);
                }
                // The response says Connection: close and the client is disposed right after this
                // write, so the connection ends here.
                stream.Write(response, 0, response.Length);
            }
        }

        /// <summary>
        /// Reads byte by byte up to '\n' and drops every '\r'; each byte becomes one char, so a
        /// byte above 127 becomes the Latin-1 character of that code. It never reads past the
        /// newline, so the body stays in the stream for Serve.
        /// </summary>
        static string ReadLine(Stream stream)
        {
            StringBuilder line = new StringBuilder();
            for (int b = stream.ReadByte(); b >= 0 && b != '\n'; b = stream.ReadByte())
                if (b != '\r') line.Append((char)b);
            return line.ToString();
        }
    }

    /// <summary>
    /// Lives in the site's application domain and runs one request there.
    /// </summary>
    public class AppHost : MarshalByRefObject
    {
        /// <summary>
        /// Null gives the proxy no lease, so the object in the site's domain is not collected while
        /// idle between requests.
        /// </summary>
        public override object InitializeLifetimeService()
        {
            return null;
        }

        /// <summary>
        /// HttpRuntime.ProcessRequest may finish the request on another thread, so Process blocks
        /// on Done, which EndOfRequest sets, before building the response.
        /// </summary>
        public byte[] Process(string verb, string url, string[] headers, byte[] body, string remote)
        {
            WorkerRequest wr = new WorkerRequest(verb, url, headers, body, remote);
            HttpRuntime.ProcessRequest(wr);
            wr.Done.WaitOne();
            return wr.GetResponse();
        }
    }

    /// <summary>
    /// Feeds one parsed request to HttpRuntime and collects status, response headers and body in
    /// memory until GetResponse joins them.
    /// </summary>
    class WorkerRequest : SimpleWorkerRequest
    {
        readonly string verb, remote;
        readonly string[] headers;
        readonly byte[] body;
        /// <summary>
        /// Response header lines, each ending in CRLF; the body goes to output.
        /// </summary>
        readonly StringBuilder head = new StringBuilder();
        readonly MemoryStream output = new MemoryStream();
        /// <summary>
        /// Used as is when the runtime never calls SendStatus.
        /// </summary>
        int status = 200;
        string statusText = "OK";
        /// <summary>
        /// Set once the runtime sends its own Content-Length, so GetResponse does not add a second.
        /// </summary>
        bool hasLength;
        public readonly ManualResetEvent Done = new ManualResetEvent(false);

        /// <summary>
        /// The base gets the path without its leading '/' and the query after the first '?':
        /// "/a/b.aspx?x=1" gives "a/b.aspx" and "x=1", and a URL without '?' gives "". Its writer
        /// is null because all output goes through the overrides below.
        /// </summary>
        public WorkerRequest(string verb, string url, string[] headers, byte[] body, string remote)
            : base(url.Split('?')[0].TrimStart('/'), url.IndexOf('?') < 0 ? "" : url.Substring(url.IndexOf('?') + 1), null)
        {
            this.verb = verb;
            this.headers = headers;
            this.body = body;
            this.remote = remote;
        }

        public override string GetHttpVerbName() { return verb; }
        /// <summary>
        /// Always HTTP/1.0, whatever the client sent, matching the status line GetResponse writes.
        /// </summary>
        public override string GetHttpVersion() { return "HTTP/1.0"; }
        public override string GetRemoteAddress() { return remote; }
        public override byte[] GetPreloadedEntityBody() { return body; }
        /// <summary>
        /// The whole body is handed over through GetPreloadedEntityBody, so the runtime asks for no
        /// more of it.
        /// </summary>
        public override bool IsEntireEntityBodyIsPreloaded() { return true; }

        public override string GetKnownRequestHeader(int index)
        {
            // A known header is looked up by its standard name in the same list, so known and
            // unknown lookups read the same pairs.
            return GetUnknownRequestHeader(GetKnownRequestHeaderName(index));
        }

        public override string GetUnknownRequestHeader(string name)
        {
            // Case-insensitive linear scan; when a header came twice the first value wins, and a
            // missing one gives null.
            for (int i = 0; i < headers.Length; i += 2)
                if (string.Equals(headers[i], name, StringComparison.OrdinalIgnoreCase)) return headers[i + 1];
            return null;
        }

        public override string[][] GetUnknownRequestHeaders()
        {
            List<string[]> list = new List<string[]>();
            // Only names without a known-header index are listed; known ones reach the runtime
            // through GetKnownRequestHeader.
            for (int i = 0; i < headers.Length; i += 2)
                if (GetKnownRequestHeaderIndex(headers[i]) < 0) list.Add(new string[] { headers[i], headers[i + 1] });
            return list.ToArray();
        }

        public override void SendStatus(int statusCode, string statusDescription)
        {
            status = statusCode;
            statusText = statusDescription;
        }

        public override void SendKnownResponseHeader(int index, string value)
        {
            SendUnknownResponseHeader(GetKnownResponseHeaderName(index), value);
        }

        public override void SendUnknownResponseHeader(string name, string value)
        {
            // A case-sensitive match; a known Content-Length header arrives under that exact name
            // from GetKnownResponseHeaderName.
            hasLength |= name == "Content-Length";
            head.Append(name).Append(": ").Append(value).Append("\r\n");
        }

        public override void SendResponseFromMemory(byte[] data, int length)
        {
            // The whole body is buffered; nothing reaches the client before GetResponse.
            output.Write(data, 0, length);
        }

        public override void SendResponseFromFile(string filename, long offset, long length)
        {
            using (FileStream fs = File.OpenRead(filename))
            {
                fs.Seek(offset, SeekOrigin.Begin);
                // A negative length means up to the end of the file: a 1000-byte file at offset
                // 200 gives 800 bytes.
                byte[] data = new byte[length < 0 ? fs.Length - offset : length];
                fs.Read(data, 0, data.Length);
                output.Write(data, 0, data.Length);
            }
        }

        /// <summary>
        /// Nothing is sent early, since the response is written in one piece after EndOfRequest.
        /// </summary>
        public override void FlushResponse(bool finalFlush) { }

        public override void EndOfRequest()
        {
            // Releases the Process call waiting on Done.
            Done.Set();
        }

        /// <summary>
        /// Joins the status line, the collected headers, a Content-Length when the runtime sent
        /// none, Connection: close and a blank line, then the body; the header part is encoded as
        /// UTF-8.
        /// </summary>
        public byte[] GetResponse()
        {
            // A 512-byte body with no header from the runtime adds "Content-Length: 512".
            if (!hasLength) head.Append("Content-Length: ").Append(output.Length).Append("\r\n");
            byte[] start = Encoding.UTF8.GetBytes(string.Format("HTTP/1.0 {0} {1}\r\n{2}Connection: close\r\n\r\n", status, statusText, head));
            byte[] all = new byte[start.Length + output.Length];
            start.CopyTo(all, 0);
            output.ToArray().CopyTo(all, start.Length);
            return all;
        }
    }
}
