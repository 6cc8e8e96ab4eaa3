// Stand-in for the outside HTTP servers that the data service (014) calls: ePharmGH REST, AVS REST and the
// update servers. One small HTTP host on this machine; each server answers from its own subfolder of the data
// folder (epharmgh/, avs/, hd/) and checks credentials as the real one does; the classes describe their data files.
using System;
using System.Configuration;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace HttpServersStandIn
{
    /// <summary>
    /// The answer to one request: HTTP status, content type and body.
    /// </summary>
    public sealed class Reply
    {
        public int Status = 200;
        public string ContentType = "application/octet-stream";
        public byte[] Body = new byte[0];
        public DateTime? LastModified;

        public static Reply Text(int status, string contentType, string text) =>
            new Reply { Status = status, ContentType = contentType + "; charset=utf-8", Body = Encoding.UTF8.GetBytes(text) };

        public static Reply NotFound() => Text(404, "text/plain", "Not Found");
    }

    public static class Program
    {
        /// <summary>
        /// Arguments: [port [data folder]]; without them the appSettings Port and DataFolder of
        /// HttpServers.exe.config. Runs until the process is ended.
        /// </summary>
        public static int Main(string[] args)
        {
            var port = args.Length > 0 ? args[0] : ConfigurationManager.AppSettings["Port"];
            var data = args.Length > 1 ? args[1] : ConfigurationManager.AppSettings["DataFolder"];
            data = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, data));
            var servers = new Func<HttpListenerRequest, Reply>[]
            {
                new EPharmGh(Path.Combine(data, "epharmgh")).Handle,
                new AvsRest(Path.Combine(data, "avs")).Handle,
                new UpdateFiles(Path.Combine(data, "hd")).Handle,
            };

            var listener = new HttpListener();
            listener.Prefixes.Add("http://*:" + port + "/");
            listener.Start();
            Console.WriteLine("HttpServers: listening on http://localhost:" + port + "/, data " + data);
            while (true)
            {
                var context = listener.GetContext();
                ThreadPool.QueueUserWorkItem(_ => Answer(context, servers));
            }
        }

        private static void Answer(HttpListenerContext context, Func<HttpListenerRequest, Reply>[] servers)
        {
            Reply reply = null;
            try
            {
                foreach (var server in servers)
                {
                    reply = reply ?? server(context.Request);
                }
                reply = reply ?? Reply.NotFound();
            }
            catch (Exception ex)
            {
                reply = Reply.Text(400, "text/plain", ex.Message);
            }
            Console.WriteLine($"{context.Request.HttpMethod} {context.Request.Url.AbsolutePath} -> {reply.Status}");
            var response = context.Response;
            try
            {
                response.StatusCode = reply.Status;
                response.ContentType = reply.ContentType;
                if (reply.LastModified.HasValue)
                {
                    response.Headers["Last-Modified"] = reply.LastModified.Value.ToUniversalTime().ToString("R");
                }
                if (reply.Status == 401)
                {
                    response.AddHeader("WWW-Authenticate", "Basic realm=\"ePharmGH\"");
                }
                response.ContentLength64 = reply.Body.Length;
                if (context.Request.HttpMethod != "HEAD")
                {
                    response.OutputStream.Write(reply.Body, 0, reply.Body.Length);
                }
                response.Close();
            }
            catch (Exception ex)
            {
                Console.WriteLine("HttpServers: " + ex.Message);
            }
        }
    }

    /// <summary>
    /// The update servers: the update zips and the Datendienst file, as they lie under hd/, for
    /// GET and HEAD (Content-Length and Last-Modified from the file). They ask for no credentials.
    /// </summary>
    public sealed class UpdateFiles
    {
        private readonly string _folder;

        public UpdateFiles(string folder) => _folder = folder;

        public Reply Handle(HttpListenerRequest request)
        {
            var path = request.Url.AbsolutePath;
            if (!path.StartsWith("/hd/") || (request.HttpMethod != "GET" && request.HttpMethod != "HEAD"))
            {
                return null;
            }
            var file = Path.GetFullPath(Path.Combine(_folder, Uri.UnescapeDataString(path.Substring(4))));
            if (!file.StartsWith(_folder + Path.DirectorySeparatorChar) || !File.Exists(file))
            {
                return Reply.NotFound();
            }
            return new Reply { Body = File.ReadAllBytes(file), LastModified = File.GetLastWriteTimeUtc(file) };
        }
    }
}
