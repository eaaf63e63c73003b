// Stand-in for BrareTro's licence and update server (https://braretro.example/). It never grants a licence:
// every licence request gets HTTP 403 and a one-line reason. A GET whose path names "update" gets the
// version file as it stands, key=value lines the add-in reads (version, display, notes, url).
//
//   LicenceServer.exe --port 8765 [--version-file latest.txt]
//
// Listens on http://127.0.0.1:<port>/ until stopped; writes one line per request to standard output.
using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;

namespace LicenceServer
{
    internal static class Program
    {
        private const string Refusal = "This machine has no licence.";

        private static int Main(string[] args)
        {
            int port = 0;
            string versionFile = null;
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                if (args[i] == "--port") int.TryParse(args[i + 1], NumberStyles.None, CultureInfo.InvariantCulture, out port);
                else if (args[i] == "--version-file") versionFile = Path.GetFullPath(args[i + 1]);
            }
            if (port <= 0 || port > 65535 || args.Length % 2 != 0)
            {
                Console.Error.WriteLine("usage: LicenceServer --port <port> [--version-file <file>]");
                return 2;
            }

            string prefix = "http://127.0.0.1:" + port.ToString(CultureInfo.InvariantCulture) + "/";
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            try { listener.Start(); }
            catch (Exception ex)
            {
                Console.Error.WriteLine("cannot listen on " + prefix + ": " + ex.Message);
                return 1;
            }
            Console.WriteLine("Listening on " + prefix);

            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                try { Answer(context, versionFile); }
                catch (Exception ex) { Console.Error.WriteLine(ex.Message); }
            }
        }

        private static void Answer(HttpListenerContext context, string versionFile)
        {
            HttpListenerRequest request = context.Request;
            string path = request.Url.AbsolutePath;
            int status;
            string body;

            if (request.HttpMethod == "GET" && path.IndexOf("update", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                if (versionFile != null && File.Exists(versionFile))
                {
                    status = 200;
                    body = File.ReadAllText(versionFile, Encoding.UTF8);
                }
                else
                {
                    status = 404;
                    body = "No update information.";
                }
            }
            else
            {
                // Whatever is sent, the answer is a refusal.
                using (StreamReader reader = new StreamReader(request.InputStream, Encoding.UTF8))
                    reader.ReadToEnd();
                status = 403;
                body = Refusal;
            }

            byte[] bytes = new UTF8Encoding(false).GetBytes(body);
            HttpListenerResponse response = context.Response;
            response.StatusCode = status;
            response.ContentType = "text/plain; charset=utf-8";
            response.ContentLength64 = bytes.Length;
            response.OutputStream.Write(bytes, 0, bytes.Length);
            response.Close();
            Console.WriteLine(request.HttpMethod + " " + path + " " + status.ToString(CultureInfo.InvariantCulture));
        }
    }
}
