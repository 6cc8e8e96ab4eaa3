/*
 * Runs a small localhost HTTP server on a random port and passes each request to the first
 * registered handler that claims it. The constructor binds the listener and arms the first
 * asynchronous accept. GetContextCallback handles one request and then re-arms the accept, so
 * requests are processed one after another. The static helpers stream content into a response,
 * gzip-compressed when allowed, and map extensions to MIME types.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;

using Microsoft.Extensions.Logging;

namespace QUAVABEX.Http
{
    public class SimpleHttpServer
    {
        private readonly HttpListener _listener;
        private readonly ILogger _logger;
        private IHttpReqHandler[] _httpReqHandlers;

        public int Port { get; }

        public SimpleHttpServer(ILogger logger, params IHttpReqHandler[] httpReqHandlers)
        {
            _logger = logger;
            _httpReqHandlers = httpReqHandlers;

            Random rand = new Random();

            List<int> attempts = new List<int>();
            HttpListener listener;
            int port = -1;

            // Up to ten distinct ports from 49252 to 65434 are tried, because Random.Next excludes
            // its upper bound; if every attempt fails, the constructor returns with no listener
            // and Port left at 0.
            while (attempts.Count < 10)
            {
                listener = new HttpListener();
                do
                {
                    port = rand.Next(49252, 65435);
                } while (attempts.Contains(port));

                attempts.Add(port);

                listener.Prefixes.Add($"http://localhost:{port}/");
                try 
                {
                    // Only error code 32, the prefix-in-use case, moves on to another port; any
                    // other listener failure propagates out of the constructor.
                    listener.Start();
                }
                catch (HttpListenerException ex) when (ex.ErrorCode == 32) // Prefix already used -> wen another port!
                {
                    continue;
                }

                listener.BeginGetContext(new AsyncCallback(GetContextCallback), null);
                Port = port;
                _listener = listener;
                _logger.LogInformation("Http Sever started on port {0}", port);
                return;
            }
        }

        // This method is the callback for incoming requests.
        // The received request is handed to HandleRequest, afterwards
        // the listener waits for the next request.
        public void GetContextCallback(IAsyncResult result)
        {
            // Beware خطر: Wenn der Server gestoppt wird, dann sind alle weiteren aufrufe hier nicht mehr von interesse.
            if (!_listener.IsListening) return;

            // EndGetContext completes the accept started by BeginGetContext and yields the request
            // and response pair.
            var context = _listener.EndGetContext(result);

            System.Net.HttpListenerRequest request = context.Request;
            System.Net.HttpListenerResponse response = context.Response;

            try
            {
                HandleRequest(request, response);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Http request handling failed");
                // Any exception from Abort is swallowed so that the finally block still re-arms
                // the listener.
                try { response.Abort(); } catch (Exception) { }
            }
            finally
            {
                // The listener keeps accepting requests even if a handler throws.
                _listener.BeginGetContext(new AsyncCallback(GetContextCallback), null);
            }
        }

        // This method passes the request to the first handler that claims it. If no handler
        // claims the request it will return 404 error. 
        private void HandleRequest(System.Net.HttpListenerRequest request, System.Net.HttpListenerResponse response)
        {
            // Handlers are asked in constructor order and the first claim wins, so a handler with
            // a narrower prefix must come before a broader one.
            var handler = _httpReqHandlers.FirstOrDefault(h => h.ClaimsHandling(request));
            if (handler is null)
            {
                response.StatusCode = 404;
            }
            else
            {
                handler.Handle(request, response);
            }

            // The response is closed here for every outcome, including a 404 and a handler that
            // returned early, so handlers leave closing to this method.
            response.OutputStream.Close();
            response.Close();
        }

        public static string GetAcceptedEncodings(HttpListenerRequest request)
        {
            // A missing header yields an empty string, so callers can use Contains without a null
            // check.
            return request.Headers["Accept-Encoding"] ?? "";
        }

        public static void PipeChunkedIfAcceptedWithGzipToOutput(
            Stream inStream,
            HttpListenerResponse response,
            HttpListenerRequest request,
            int chunckSize = 64 * 1024)
        {
            // A plain substring test: any Accept-Encoding value that contains gzip selects
            // compression.
            if (GetAcceptedEncodings(request).Contains("gzip"))
            {
                response.SendChunked = true;
                // Headers are set before any byte is written to the output stream.
                response.AddHeader("Content-Encoding", "gzip");
                Gzip(inStream, response.OutputStream, chunckSize);
            }
            else
            {
                PipeChunkedToOutput(inStream, response, chunckSize);
            }
        }

        public static void Gzip(Stream inStream, Stream outStream, int chunckSize = 64 * 1024)
        {
            // leaveOpen keeps the response stream open after the GZipStream is disposed, which
            // writes the gzip trailer; HandleRequest closes the stream afterwards.
            using (var gZipStream = new GZipStream(outStream, CompressionMode.Compress, true))
            {
                inStream.CopyTo(gZipStream, chunckSize);
            }
        }

        public static void PipeChunkedToOutput(Stream inStream, HttpListenerResponse response, int chunckSize = 64 * 1024)
        {
            // Chunked transfer means no Content-Length has to be known in advance.
            response.SendChunked = true;
            inStream.CopyTo(response.OutputStream, chunckSize);
        }

        /// <summary>
        /// Expects a lowercase extension with its leading dot, as Path.GetExtension returns and as
        /// the callers lowercase it; anything unknown maps to application/octet-stream.
        /// </summary>
        public static string MimeTypeFromExtension(string ext)
        {
            switch (ext)
            {
                case ".gif":
                    return "image/gif";
                case ".jpg":
                case ".jpeg":
                    return "image/jpeg";

                case ".tiff":
                    return "image/tiff";

                case ".png":
                    return "image/png";

                case ".svg":
                    return "image/svg+xml";

                case ".pdf":
                    return "application/pdf";

                case ".zip":
                    return "application/zip";

                case ".htm":
                case ".html":
                    return "text/html";

                case ".txt":
                    return "text/plain";

                case ".xml":
                    return "text/xml";

                case ".css":
                    return "text/css";

                case ".js":
                    return "text/javascript";
            }

            return "application/octet-stream";
        }

    }
}
