using System;
using System.Collections.Concurrent;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace VELVITO.Library.Tests
{
    /// <summary>One request as the local server received it.</summary>
    public sealed class LocalRequest
    {
        public string Method { get; set; }
        public Uri Url { get; set; }
        public NameValueCollection Query { get; set; }
        public string Body { get; set; }
    }

    /// <summary>
    /// A small HTTP server on 127.0.0.1 at a free port, standing for an outside server in a test: it records each
    /// request and answers it with the given function (which sets status and headers and returns the body).
    /// Dispose stops it.
    /// </summary>
    public sealed class LocalHttpServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly Func<LocalRequest, HttpListenerResponse, byte[]> _answer;
        private readonly Task _loop;

        public LocalHttpServer(Func<LocalRequest, HttpListenerResponse, byte[]> answer)
        {
            _answer = answer;
            BaseUri = new Uri($"http://127.0.0.1:{FreePort()}/");
            _listener.Prefixes.Add(BaseUri.ToString());
            _listener.Start();
            _loop = Task.Run(Serve);
        }

        public Uri BaseUri { get; }

        public ConcurrentQueue<LocalRequest> Requests { get; } = new ConcurrentQueue<LocalRequest>();

        /// <summary>A port on 127.0.0.1 that nothing listens on now.</summary>
        public static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        /// <summary>Answers every request with the given status, content type and text.</summary>
        public static LocalHttpServer Answering(string contentType, string text, int status = 200)
        {
            return new LocalHttpServer((request, response) =>
            {
                response.StatusCode = status;
                response.ContentType = contentType;
                return Encoding.UTF8.GetBytes(text);
            });
        }

        private void Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (Exception ex) when (ex is HttpListenerException || ex is ObjectDisposedException || ex is InvalidOperationException)
                {
                    return;
                }
                string body;
                using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                {
                    body = reader.ReadToEnd();
                }
                var request = new LocalRequest { Method = context.Request.HttpMethod, Url = context.Request.Url, Query = context.Request.QueryString, Body = body };
                Requests.Enqueue(request);
                byte[] answer = _answer(request, context.Response);
                context.Response.ContentLength64 = answer.Length;
                context.Response.OutputStream.Write(answer, 0, answer.Length);
                context.Response.Close();
            }
        }

        public void Dispose()
        {
            _listener.Stop();
            _listener.Close();
            _loop.Wait(TimeSpan.FromSeconds(5));
        }
    }
}
