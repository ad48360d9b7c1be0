// Test helper for the launcher (wPRIBELIO), not part of the suite.
//   LauncherHelper serve <folder> <port>   serves <folder> on http://127.0.0.1:<port>/ : GET returns a file,
//                                          POST .../Upload.php stores the multipart field "file" in <folder>/Upload/.
//   LauncherHelper <file> /v                stands in for EPI.exe: exits with FAKE_EPI_EXIT (default 242);
//                                          on 243 it first appends a line to <file>, as a changed visit would.
//   Any other start with FAKE_EPI_LOG set appends its arguments to that file (the installer's starts of EPI.exe).
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace EPI.Tests
{
    public static class LauncherHelper
    {
        public static int Main(string[] args)
        {
            if (args.Length == 3 && args[0] == "serve")
            {
                Serve(args[1], int.Parse(args[2]));
                Thread.Sleep(Timeout.Infinite);
            }
            string log = Environment.GetEnvironmentVariable("FAKE_EPI_LOG");
            if (log != null)
                File.AppendAllText(log, string.Join(" ", args) + Environment.NewLine);
            int code = int.Parse(Environment.GetEnvironmentVariable("FAKE_EPI_EXIT") ?? "242");
            if (code == 243)
                File.AppendAllText(args[0], "Changed,1" + Environment.NewLine);
            return code;
        }

        public static HttpListener Serve(string folder, int port)
        {
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            new Thread(() =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext ctx;
                    try { ctx = listener.GetContext(); } catch (Exception) { return; }
                    Handle(folder, ctx);
                }
            }) { IsBackground = true }.Start();
            return listener;
        }

        private static void Handle(string folder, HttpListenerContext ctx)
        {
            string local = Path.Combine(folder, Uri.UnescapeDataString(ctx.Request.Url.AbsolutePath).TrimStart('/'));
            byte[] reply = new byte[0];
            ctx.Response.StatusCode = 404;
            if (ctx.Request.HttpMethod == "GET" && File.Exists(local))
            {
                reply = File.ReadAllBytes(local);
                ctx.Response.StatusCode = 200;
            }
            else if (ctx.Request.HttpMethod == "POST" && local.EndsWith("Upload.php"))
            {
                MemoryStream body = new MemoryStream();
                ctx.Request.InputStream.CopyTo(body);
                SaveUpload(body.ToArray(), Path.GetDirectoryName(local));
                ctx.Response.StatusCode = 200;
            }
            ctx.Response.OutputStream.Write(reply, 0, reply.Length);
            ctx.Response.Close();
        }

        // Takes the first part of a multipart/form-data body: its filename and its content.
        private static void SaveUpload(byte[] body, string folder)
        {
            string text = Encoding.GetEncoding("ISO-8859-1").GetString(body);
            string boundary = text.Substring(0, text.IndexOf("\r\n"));
            int nameAt = text.IndexOf("filename=\"") + 10;
            string name = Path.GetFileName(text.Substring(nameAt, text.IndexOf('"', nameAt) - nameAt));
            int start = text.IndexOf("\r\n\r\n") + 4;
            int end = text.IndexOf("\r\n" + boundary, start);
            Directory.CreateDirectory(folder);
            using (FileStream fs = File.Create(Path.Combine(folder, name)))
                fs.Write(body, start, end - start);
        }
    }
}
