/*
 * Serves files from a directory for request paths under a base URL. The part after the base URL is
 * resolved against the directory, checked to stay inside it, and streamed with optional gzip; a
 * path outside the directory or a file that cannot be opened gives 404, and a failed transfer
 * gives 500.
 */
using System;
using System.Net;
using System.IO;
using QUAVABEX.Collections;
using System.IO.Compression;
using Microsoft.Extensions.Logging;

namespace QUAVABEX.Http
{
    public class StaticFileFsReqHandler : IHttpReqHandler
    {
        private readonly string _staticContentBasePath;

        readonly string _absoluteBaseUrl;
        ILogger _logger;

        public StaticFileFsReqHandler(ILogger logger, string absoluteBaseUrl, string staticContentBasePath)
        {
            _logger = logger;
            _absoluteBaseUrl = absoluteBaseUrl;
            _staticContentBasePath = staticContentBasePath;
        }

        public bool ClaimsHandling(HttpListenerRequest request) =>
            request.Url.AbsolutePath.StartsWith(_absoluteBaseUrl);

        public void Handle(System.Net.HttpListenerRequest request, System.Net.HttpListenerResponse response)
        {
            var relativePath = request.Url.AbsolutePath.Substring(_absoluteBaseUrl.Length);

            // GetFullPath resolves ".." segments, so a request for the base URL plus "../secret"
            // lands outside the directory and fails the check below.
            var filePath = Path.GetFullPath(Path.Combine(_staticContentBasePath, relativePath));

            // The base gets exactly one trailing separator so that a sibling such as /srv/www2
            // does not pass as being inside /srv/www; the comparison ignores case.
            var basePath = Path.GetFullPath(_staticContentBasePath).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            if (!filePath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase))
            {
                response.StatusCode = 404;
                return;
            }

            response.ContentType = SimpleHttpServer.MimeTypeFromExtension(Path.GetExtension(filePath).ToLower());

            // The outer catch covers opening the file and the inner one covers the transfer, which
            // is why they set different status codes.
            try
            {
                using (var fileStream = File.OpenRead(filePath))
                {
                    try
                    {
                        SimpleHttpServer.PipeChunkedIfAcceptedWithGzipToOutput(fileStream, response, request);
                    }
                    catch (Exception e)
                    {
                        _logger.LogError(e, "Error while piping stream to http Respone OutputStream.");
                        response.StatusCode = 500;
                    }
                }
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Error openening file {0}.", filePath);
                response.StatusCode = 404;
            }
        }
    }
}
