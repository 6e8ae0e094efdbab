// Stand-in for the update server AutoUpdateService reads: the version.json manifest (on GitHub in
// the product) and the setup package it points to. It serves the version and package it is given:
// /version.json is built from the arguments (latestVersion, releaseNotes, the package's address on
// this server and its SHA-256), and /<package file name> serves the package file's bytes.
// Run: UpdateServer.exe <version> <package file> [port] [release notes]   (default port 5078),
// then set WORDPRIRENIA0_UPDATE_MANIFEST_URL=http://127.0.0.1:5078/version.json
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Web.Script.Serialization;

namespace UpdateStub
{
    public class UpdateServer
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly string _version, _packagePath, _notes, _baseUrl;
        public string ManifestUrl { get { return _baseUrl + "version.json"; } }

        public static void Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.WriteLine("UpdateServer.exe <version> <package file> [port] [release notes]");
                return;
            }
            var server = new UpdateServer(args[0], args[1], args.Length > 2 ? int.Parse(args[2]) : 5078, args.Length > 3 ? args[3] : null);
            Console.WriteLine("UpdateServer đang chạy, manifest: " + server.ManifestUrl);
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>Port 0 takes a free port.</summary>
        public UpdateServer(string version, string packagePath, int port = 0, string releaseNotes = null)
        {
            _version = version;
            _packagePath = Path.GetFullPath(packagePath);
            _notes = releaseNotes ?? "";
            if (port == 0)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            _baseUrl = "http://127.0.0.1:" + port + "/";
            _listener.Prefixes.Add(_baseUrl);
            _listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public void Stop() { _listener.Close(); }

        private void Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = _listener.GetContext(); } catch { return; }
                string name = ctx.Request.Url.AbsolutePath.TrimStart('/');
                byte[] body;
                if (name == "version.json")
                {
                    byte[] package = File.ReadAllBytes(_packagePath);
                    var sb = new StringBuilder();
                    using (var sha = SHA256.Create())
                        foreach (byte b in sha.ComputeHash(package)) sb.Append(b.ToString("X2"));
                    body = Encoding.UTF8.GetBytes(new JavaScriptSerializer().Serialize(new
                    {
                        latestVersion = _version,
                        downloadUrl = _baseUrl + Uri.EscapeDataString(Path.GetFileName(_packagePath)),
                        sha256 = sb.ToString(),
                        releaseNotes = _notes,
                        mandatory = false
                    }));
                    ctx.Response.ContentType = "application/json; charset=utf-8";
                }
                else if (Uri.UnescapeDataString(name) == Path.GetFileName(_packagePath))
                {
                    body = File.ReadAllBytes(_packagePath);
                    ctx.Response.ContentType = "application/octet-stream";
                }
                else
                {
                    ctx.Response.StatusCode = 404;
                    body = new byte[0];
                }
                ctx.Response.OutputStream.Write(body, 0, body.Length);
                ctx.Response.Close();
            }
        }
    }
}
