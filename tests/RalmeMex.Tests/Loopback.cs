using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace RalmeMex.Tests
{
    /// <summary>A one-handler HTTP listener on 127.0.0.1 for a test.</summary>
    sealed class Loopback : IDisposable
    {
        readonly HttpListener listener = new HttpListener();
        public readonly string Url;

        public Loopback(Func<HttpListenerRequest, string, Tuple<string, string>> handler)
        {
            // Port 0 has the system pick a free loopback port. The probe is stopped only to
            // release that port for HttpListener to bind.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Url = "http://127.0.0.1:" + port + "/";
            listener.Prefixes.Add(Url);
            listener.Start();
            // A background thread, so a listener that is never disposed does not keep the test
            // process alive.
            new Thread(() =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext ctx;
                    // GetContext throws once Dispose closes the listener, which ends this thread.
                    try { ctx = listener.GetContext(); } catch { return; }
                    string body = new StreamReader(ctx.Request.InputStream, Encoding.UTF8).ReadToEnd();
                    // The handler gets the request and its UTF-8 body, and returns (content type,
                    // reply text).
                    var reply = handler(ctx.Request, body);
                    byte[] bytes = Encoding.UTF8.GetBytes(reply.Item2);
                    ctx.Response.ContentType = reply.Item1;
                    ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    ctx.Response.Close();
                }
            }) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            listener.Close();
        }
    }
}
