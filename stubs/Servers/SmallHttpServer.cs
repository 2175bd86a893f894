// Replacement servers (stand-ins for the product's feedback and update services, which can't be had):
// a small HTTP/1.x server on 127.0.0.1 that also takes requests in proxy form (absolute URLs in the
// request line), so a client whose proxy settings point at it reaches it for any address.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Stubs.Servers
{
    public class SmallHttpRequest
    {
        public string Method;
        public Uri Url;
        public Dictionary<string, string> Headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        public byte[] Body = new byte[0];
    }

    public class SmallHttpResponse
    {
        public int Status = 200;
        public string ContentType = "text/plain";
        public byte[] Body = new byte[0];

        public static SmallHttpResponse Text(int status, string text)
        {
            return new SmallHttpResponse { Status = status, Body = Encoding.UTF8.GetBytes(text) };
        }
    }

    public abstract class SmallHttpServer
    {
        private readonly TcpListener _listener;

        protected SmallHttpServer(int port)
        {
            _listener = new TcpListener(IPAddress.Loopback, port);
        }

        public int Port { get { return ((IPEndPoint)_listener.LocalEndpoint).Port; } }

        /// <summary>Answers one request.</summary>
        protected abstract SmallHttpResponse Handle(SmallHttpRequest request);

        /// <summary>Starts listening and serves requests on background threads until Stop.</summary>
        public void Start()
        {
            _listener.Start();
            new Thread(AcceptLoop) { IsBackground = true, Name = GetType().Name }.Start();
        }

        public void Stop()
        {
            _listener.Stop();
        }

        private void AcceptLoop()
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = _listener.AcceptTcpClient();
                }
                catch (Exception)
                {
                    return;
                }
                ThreadPool.QueueUserWorkItem(delegate { Serve(client); });
            }
        }

        private void Serve(TcpClient client)
        {
            using (client)
            using (NetworkStream stream = client.GetStream())
            {
                SmallHttpResponse response;
                try
                {
                    SmallHttpRequest request = Read(stream);
                    if (request == null)
                        return;
                    response = Handle(request);
                    Console.WriteLine("{0} {1} -> {2}", request.Method, request.Url, response.Status);
                }
                catch (Exception ex)
                {
                    Console.WriteLine("error: " + ex.Message);
                    response = SmallHttpResponse.Text(500, ex.Message);
                }
                // Each response goes out as HTTP/1.0 with Connection: close, and the socket closes
                // after it, so a client gets one request per connection and no keep-alive, unlike
                // a persistent HTTP/1.1 server.
                string head = string.Format("HTTP/1.0 {0} {1}\r\nContent-Type: {2}\r\nContent-Length: {3}\r\nConnection: close\r\n\r\n",
                    response.Status, ((HttpStatusCode)response.Status).ToString(), response.ContentType, response.Body.Length);
                // The reason phrase is the HttpStatusCode name, so 404 reads "NotFound" rather
                // than the spaced standard phrase, and a code absent from the enum shows as its
                // number.
                byte[] headBytes = Encoding.ASCII.GetBytes(head);
                stream.Write(headBytes, 0, headBytes.Length);
                stream.Write(response.Body, 0, response.Body.Length);
            }
        }

        private static string ReadLine(Stream stream)
        {
            var sb = new StringBuilder();
            int b;
            while ((b = stream.ReadByte()) >= 0 && b != '\n')
            {
                if (b != '\r') sb.Append((char)b);
            }
            return b < 0 && sb.Length == 0 ? null : sb.ToString();
        }

        private SmallHttpRequest Read(NetworkStream stream)
        {
            string line = ReadLine(stream);
            if (string.IsNullOrEmpty(line))
                return null;
            string[] parts = line.Split(' ');
            var request = new SmallHttpRequest { Method = parts[0] };
            while (!string.IsNullOrEmpty(line = ReadLine(stream)))
            {
                int colon = line.IndexOf(':');
                if (colon > 0) request.Headers[line.Substring(0, colon).Trim()] = line.Substring(colon + 1).Trim();
            }
            // A proxy request names the whole address; a direct one only the path.
            string host;
            request.Headers.TryGetValue("Host", out host);
            request.Url = parts[1].StartsWith("/") ? new Uri("http://" + (host ?? "127.0.0.1:" + Port) + parts[1]) : new Uri(parts[1]);

            string expect;
            if (request.Headers.TryGetValue("Expect", out expect) && expect.Equals("100-continue", StringComparison.OrdinalIgnoreCase))
            {
                byte[] cont = Encoding.ASCII.GetBytes("HTTP/1.1 100 Continue\r\n\r\n");
                stream.Write(cont, 0, cont.Length);
            }
            string length;
            // Only a Content-Length body is read, so a request sent with chunked
            // Transfer-Encoding, which HTTP/1.1 allows, keeps an empty Body.
            if (request.Headers.TryGetValue("Content-Length", out length))
            {
                request.Body = new byte[int.Parse(length)];
                int read = 0;
                while (read < request.Body.Length)
                {
                    int n = stream.Read(request.Body, read, request.Body.Length - read);
                    if (n <= 0) break;
                    read += n;
                }
            }
            return request;
        }
    }
}
