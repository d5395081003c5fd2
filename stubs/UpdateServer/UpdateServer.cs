// Stands in for the EduTools update server, which can't be had here. It serves the packages that lie in a folder
// as <folder>/<app>/<version>.zip and answers the launcher's questions about them, on 127.0.0.1 only.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;

namespace UpdateServer
{
    public class UpdateServer
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly string _packageFolder;
        private readonly string _baseUri;

        public UpdateServer(int port, string packageFolder)
        {
            _packageFolder = packageFolder;
            _baseUri = "http://127.0.0.1:" + port;
            _listener.Prefixes.Add(_baseUri + "/");
        }

        /// <summary>
        /// Runs the server on its own: UpdateServer &lt;port&gt; &lt;package folder&gt;.
        /// </summary>
        public static void Main(string[] args)
        {
            new UpdateServer(int.Parse(args[0]), args[1]).Start();
            Console.WriteLine("Update server on http://127.0.0.1:" + args[0] + ", packages in " + args[1]);
            Thread.Sleep(Timeout.Infinite);
        }

        public void Start()
        {
            _listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            _listener.Close();
        }

        private void Serve()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (Exception) when (!_listener.IsListening)
                {
                    return;
                }
                Answer(context);
            }
        }

        /// <summary>
        /// GET /apps/&lt;app&gt;/downloaduri?version=&lt;v&gt; answers "current version", "error" or the URI of the
        /// latest package; GET /packages/&lt;app&gt;/&lt;version&gt;.zip answers the package's bytes.
        /// </summary>
        private void Answer(HttpListenerContext context)
        {
            var response = context.Response;
            var segments = context.Request.Url.AbsolutePath.Trim('/').Split('/');
            var package = segments.Length == 3 ? Path.Combine(_packageFolder, segments[1], segments[2]) : null;
            if (segments.Length == 3 && segments[0] == "apps" && segments[2] == "downloaduri")
            {
                var body = Encoding.UTF8.GetBytes(DownloadUri(segments[1], context.Request.QueryString["version"]));
                response.ContentType = "text/plain";
                response.OutputStream.Write(body, 0, body.Length);
            }
            else if (package != null && segments[0] == "packages" && package.EndsWith(".zip") && File.Exists(package))
            {
                var bytes = File.ReadAllBytes(package);
                response.ContentLength64 = bytes.Length;
                response.OutputStream.Write(bytes, 0, bytes.Length);
            }
            else
            {
                response.StatusCode = 404;
            }
            response.Close();
        }

        private string DownloadUri(string app, string version)
        {
            var folder = Path.Combine(_packageFolder, app);
            var latest = Directory.Exists(folder)
                ? Directory.GetFiles(folder, "*.zip").Select(file => ParseVersion(Path.GetFileNameWithoutExtension(file))).Max()
                : null;
            var asked = ParseVersion(version);
            if (latest == null || asked == null)
            {
                return "error";
            }
            return asked.Equals(latest) ? "current version" : _baseUri + "/packages/" + app + "/" + latest + ".zip";
        }

        /// <summary>
        /// Parses a version; a whole number such as the "0" that the launcher sends for "none" counts as one.
        /// </summary>
        private static Version ParseVersion(string text)
        {
            Version version;
            return Version.TryParse(text != null && !text.Contains(".") ? text + ".0" : text, out version) ? version : null;
        }
    }
}
