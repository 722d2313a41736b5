/*
 * A small HttpListener server on a free loopback port, started in the constructor and served by a
 * background loop until Dispose closes the listener. UnusedPort finds a free port by binding a
 * TcpListener to port 0 and releasing it at once; UnusedUrl builds an address on such a port with
 * nothing listening, so connections to it are refused.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace Installer.Tests
{
    /// <summary>
    /// A web server on 127.0.0.1 for the tests: /installer.msi answers with a body of
    /// InstallerLength bytes, POST /form echoes the form it got, anything else is 404.
    /// </summary>
    internal sealed class TestHttpServer : IDisposable
    {
        /// <summary>
        /// The body sent is this many zero bytes; the size tests compare against this constant.
        /// </summary>
        internal const int InstallerLength = 1234;

        private readonly HttpListener _listener = new HttpListener();

        internal string Url { get; }

        internal TestHttpServer()
        {
            // HttpListener prefixes must end in "/", which this URL does.
            Url = "http://127.0.0.1:" + UnusedPort() + "/";
            _listener.Prefixes.Add(Url);
            _listener.Start();
            // Serve runs on the thread pool, and the listener is already started, so requests can
            // be sent as soon as the constructor returns.
            Task.Run(Serve);
        }

        /// <summary>
        /// An address on this machine where nothing listens.
        /// </summary>
        internal static string UnusedUrl()
        {
            return "http://127.0.0.1:" + UnusedPort() + "/catalog.xml";
        }

        private static int UnusedPort()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            // Port 0 lets the system choose a free port, which is read back from the bound
            // endpoint.
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        private async Task Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    // Closing the listener makes this call throw, which ends the loop; that is how
                    // Dispose stops the server.
                    context = await _listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }
                HttpListenerRequest request = context.Request;
                // Any other path, and /form with a method other than POST, gets a 404 with this
                // empty body.
                byte[] body = new byte[0];
                if (request.Url.AbsolutePath == "/installer.msi")
                {
                    body = new byte[InstallerLength];
                }
                else if (request.Url.AbsolutePath == "/form" && request.HttpMethod == "POST")
                {
                    using (StreamReader reader = new StreamReader(request.InputStream))
                    {
                        // The raw form is URL-decoded before it is echoed, so a "+" only comes
                        // back as "+" if the client sent it encoded; otherwise it comes back as a
                        // space.
                        body = Encoding.UTF8.GetBytes("received " + WebUtility.UrlDecode(reader.ReadToEnd()));
                    }
                }
                else
                {
                    context.Response.StatusCode = 404;
                }
                // The length is set for HEAD requests too, so a HEAD on /installer.msi reports
                // 1234 bytes while sending none.
                context.Response.ContentLength64 = body.Length;
                if (request.HttpMethod != "HEAD")
                {
                    context.Response.OutputStream.Write(body, 0, body.Length);
                }
                context.Response.Close();
            }
        }

        public void Dispose()
        {
            _listener.Close();
        }
    }
}
