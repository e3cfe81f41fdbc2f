using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace VD.Core.Tests.Support
{
    /// <summary>
    /// A web server on 127.0.0.1 that answers with the pages a test gives it. It is also an HTTP
    /// proxy: a request for http://site/path through it is answered from the page given for that
    /// absolute address, so a resolver's own requests to its site reach the test's data when
    /// ApplicationSettings points the proxy here (UseAsProxy). Unknown addresses answer 404.
    /// An https://site/path address is served too: a CONNECT through the proxy is answered with
    /// TLS under a certificate for the site, issued by a test root the process adds to the
    /// current user's Root store (and removes on exit), so Page("https://...") works as well.
    /// </summary>
    public sealed class WebServer : IDisposable
    {
        private readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 0);
        private readonly ConcurrentDictionary<string, Func<Request, Response>> _routes =
            new ConcurrentDictionary<string, Func<Request, Response>>(StringComparer.Ordinal);
        private readonly CancellationTokenSource _stop = new CancellationTokenSource();

        public sealed class Request
        {
            public string Method;
            public string Url;
            public Dictionary<string, string> Headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            public string Body;
        }

        public sealed class Response
        {
            public int Status = 200;
            public byte[] Body = new byte[0];
            public string ContentType = "text/html; charset=utf-8";
            public Dictionary<string, string> Headers = new Dictionary<string, string>();
            // When set, the body stops after its first half until the gate opens.
            public ManualResetEventSlim Gate;
            // With a gate, the connection is dropped when it opens, instead of the rest being sent.
            public bool Drop;
        }

        public ConcurrentQueue<Request> Requests { get; } = new ConcurrentQueue<Request>();

        public WebServer()
        {
            _listener.Start();
            Task.Run(AcceptLoop);
        }

        public int Port => ((IPEndPoint)_listener.LocalEndpoint).Port;

        /// <summary>
        /// The address of path on this server itself, e.g. Url("/a") is http://127.0.0.1:port/a.
        /// </summary>
        public string Url(string path) => "http://127.0.0.1:" + Port + path;

        /// <summary>
        /// Answers requests for url (absolute, with its query) with text.
        /// </summary>
        public WebServer Page(string url, string text, string contentType = "text/html; charset=utf-8")
        {
            return Route(url, _ => new Response { Body = Encoding.UTF8.GetBytes(text), ContentType = contentType });
        }

        /// <summary>
        /// Answers requests for url with the bytes of a file, and the part asked for by a
        /// "Range: bytes=N-" header. With a gate, each answer stops after its first half until
        /// the gate opens. With dropAt, an answer from the start stops after its first half
        /// instead, and its connection is dropped when dropAt opens.
        /// </summary>
        public WebServer File(string url, byte[] data, ManualResetEventSlim gate = null, ManualResetEventSlim dropAt = null)
        {
            return Route(url, request =>
            {
                var response = new Response { Body = data, ContentType = "video/mp4", Gate = gate };
                response.Headers["Accept-Ranges"] = "bytes";
                string range;
                if (request.Headers.TryGetValue("Range", out range))
                {
                    int start = int.Parse(range.Substring("bytes=".Length).Split('-')[0]);
                    response.Status = 206;
                    response.Body = data.Skip(start).ToArray();
                    response.Headers["Content-Range"] = "bytes " + start + "-" + (data.Length - 1) + "/" + data.Length;
                }
                else if (dropAt != null)
                {
                    response.Gate = dropAt;
                    response.Drop = true;
                }
                return response;
            });
        }

        public WebServer Route(string url, Func<Request, Response> answer)
        {
            _routes[url] = answer;
            return this;
        }

        /// <summary>
        /// Points every request of the core's HttpHelper at this server as its proxy.
        /// </summary>
        public void UseAsProxy()
        {
            var settings = VD.Core.Settings.ApplicationSettings.Instance;
            settings.HttpProxyUse = true;
            settings.HttpProxy = "127.0.0.1";
            settings.HttpPort = Port.ToString();
        }

        public void Dispose()
        {
            var settings = VD.Core.Settings.ApplicationSettings.Instance;
            if (settings.HttpPort == Port.ToString())
            {
                settings.HttpProxyUse = false;
                settings.HttpProxy = null;
                settings.HttpPort = null;
            }
            _stop.Cancel();
            _listener.Stop();
        }

        private async Task AcceptLoop()
        {
            while (!_stop.IsCancellationRequested)
            {
                TcpClient client;
                try
                {
                    client = await _listener.AcceptTcpClientAsync();
                }
                catch (Exception)
                {
                    return;
                }
                _ = Task.Run(() => Serve(client));
            }
        }

        private void Serve(TcpClient client)
        {
            using (client)
            using (var stream = client.GetStream())
            {
                try
                {
                    ServeRequests(stream, "http://127.0.0.1:" + Port);
                }
                catch (Exception)
                {
                    // The client went away or the test ended; the connection is simply closed.
                }
            }
        }

        private void ServeRequests(Stream stream, string origin)
        {
            while (true)
            {
                var request = ReadRequest(stream, origin);
                if (request == null)
                {
                    return;
                }
                if (request.Method == "CONNECT")
                {
                    Tunnel(stream, request.Url);
                    return;
                }
                Requests.Enqueue(request);
                Func<Request, Response> answer;
                var response = _routes.TryGetValue(request.Url, out answer)
                    ? answer(request)
                    : new Response { Status = 404, Body = Encoding.UTF8.GetBytes("not found") };
                WriteResponse(stream, request, response);
            }
        }

        private void Tunnel(Stream stream, string target)
        {
            string host = target.Split(':')[0];
            string origin = "https://" + (target.EndsWith(":443", StringComparison.Ordinal) ? host : target);
            var established = Encoding.ASCII.GetBytes("HTTP/1.1 200 Connection Established\r\n\r\n");
            stream.Write(established, 0, established.Length);
            stream.Flush();
            using (var tls = new SslStream(stream, true))
            {
                tls.AuthenticateAsServer(TestCertificates.For(host), false, SslProtocols.None, false);
                ServeRequests(tls, origin);
            }
        }

        private Request ReadRequest(Stream stream, string origin)
        {
            string line = ReadLine(stream);
            if (string.IsNullOrEmpty(line))
            {
                return null;
            }
            var parts = line.Split(' ');
            var request = new Request { Method = parts[0], Url = parts[1] };
            string header;
            while (!string.IsNullOrEmpty(header = ReadLine(stream)))
            {
                int colon = header.IndexOf(':');
                request.Headers[header.Substring(0, colon).Trim()] = header.Substring(colon + 1).Trim();
            }
            if (request.Method != "CONNECT" && !request.Url.StartsWith("http", StringComparison.Ordinal))
            {
                request.Url = origin + request.Url;
            }
            string length;
            if (request.Headers.TryGetValue("Content-Length", out length) && int.Parse(length) > 0)
            {
                var body = new byte[int.Parse(length)];
                int read = 0;
                while (read < body.Length)
                {
                    read += stream.Read(body, read, body.Length - read);
                }
                request.Body = Encoding.UTF8.GetString(body);
            }
            return request;
        }

        private static string ReadLine(Stream stream)
        {
            var bytes = new List<byte>();
            int b;
            while ((b = stream.ReadByte()) != -1)
            {
                if (b == '\n')
                {
                    break;
                }
                if (b != '\r')
                {
                    bytes.Add((byte)b);
                }
            }
            return b == -1 && bytes.Count == 0 ? null : Encoding.ASCII.GetString(bytes.ToArray());
        }

        private static void WriteResponse(Stream stream, Request request, Response response)
        {
            var head = new StringBuilder();
            head.Append("HTTP/1.1 ").Append(response.Status).Append(' ').Append(((HttpStatusCode)response.Status).ToString()).Append("\r\n");
            head.Append("Content-Type: ").Append(response.ContentType).Append("\r\n");
            head.Append("Content-Length: ").Append(response.Body.Length).Append("\r\n");
            foreach (var pair in response.Headers)
            {
                head.Append(pair.Key).Append(": ").Append(pair.Value).Append("\r\n");
            }
            head.Append("\r\n");
            var headBytes = Encoding.ASCII.GetBytes(head.ToString());
            stream.Write(headBytes, 0, headBytes.Length);
            if (request.Method != "HEAD")
            {
                int half = response.Gate == null ? response.Body.Length : response.Body.Length / 2;
                stream.Write(response.Body, 0, half);
                stream.Flush();
                response.Gate?.Wait();
                if (response.Drop)
                {
                    throw new IOException("dropped");
                }
                stream.Write(response.Body, half, response.Body.Length - half);
            }
            stream.Flush();
        }
    }
    /// <summary>
    /// A test root certificate, trusted through the current user's Root store for the life of the
    /// process, and certificates it issues for each host the WebServer serves over TLS.
    /// </summary>
    internal static class TestCertificates
    {
        // The run's process id follows the fixed part, so that a run removes the roots of runs that
        // have ended (a killed run leaves its root behind) and leaves those of runs still going.
        private const string RootName = "VD.Core.Tests WebServer Root";
        private static readonly ConcurrentDictionary<string, X509Certificate2> Issued =
            new ConcurrentDictionary<string, X509Certificate2>(StringComparer.OrdinalIgnoreCase);
        private static readonly Lazy<X509Certificate2> Root = new Lazy<X509Certificate2>(CreateTrustedRoot);

        public static X509Certificate2 For(string host)
        {
            return Issued.GetOrAdd(host, Issue);
        }

        private static X509Certificate2 CreateTrustedRoot()
        {
            var key = RSA.Create(2048);
            var request = new CertificateRequest("CN=" + RootName + " " + Environment.ProcessId, key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            request.CertificateExtensions.Add(new X509BasicConstraintsExtension(true, false, 0, true));
            request.CertificateExtensions.Add(new X509KeyUsageExtension(X509KeyUsageFlags.KeyCertSign | X509KeyUsageFlags.CrlSign, true));
            var root = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddDays(7));
            using (var store = new X509Store(StoreName.Root, StoreLocation.CurrentUser))
            {
                store.Open(OpenFlags.ReadWrite);
                foreach (var old in store.Certificates.Find(X509FindType.FindBySubjectName, RootName, false))
                {
                    int run;
                    if (!int.TryParse(old.GetNameInfo(X509NameType.SimpleName, false).Substring(RootName.Length), out run) || !IsRunning(run))
                    {
                        store.Remove(old);
                    }
                }
                store.Add(X509CertificateLoader.LoadCertificate(root.RawData));
            }
            AppDomain.CurrentDomain.ProcessExit += (sender, args) => RemoveFromStore(root);
            return root;
        }

        private static bool IsRunning(int processId)
        {
            try
            {
                using (System.Diagnostics.Process.GetProcessById(processId))
                {
                    return true;
                }
            }
            catch (ArgumentException)
            {
                return false;
            }
        }

        private static void RemoveFromStore(X509Certificate2 root)
        {
            try
            {
                using (var store = new X509Store(StoreName.Root, StoreLocation.CurrentUser))
                {
                    store.Open(OpenFlags.ReadWrite);
                    store.Remove(root);
                }
            }
            catch (CryptographicException)
            {
            }
        }

        private static X509Certificate2 Issue(string host)
        {
            var key = RSA.Create(2048);
            var request = new CertificateRequest("CN=" + host, key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            var names = new SubjectAlternativeNameBuilder();
            names.AddDnsName(host);
            request.CertificateExtensions.Add(names.Build());
            request.CertificateExtensions.Add(new X509BasicConstraintsExtension(false, false, 0, false));
            request.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension(
                new OidCollection { new Oid("1.3.6.1.5.5.7.3.1") }, false));
            var serial = new byte[8];
            RandomNumberGenerator.Fill(serial);
            using (var issued = request.Create(Root.Value, DateTimeOffset.UtcNow.AddHours(-1), DateTimeOffset.UtcNow.AddDays(6), serial))
            {
                return issued.CopyWithPrivateKey(key);
            }
        }
    }
}
