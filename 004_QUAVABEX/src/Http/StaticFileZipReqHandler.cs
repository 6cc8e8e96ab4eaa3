/*
 * Serves files stored in a zip archive for request paths under a base URL. Entry names are read
 * once up front, so unknown paths get 404 without opening the archive. Requests share one
 * reference-counted archive opened on demand, and each request replaces an
 * ExecuteIfLifetimeExceeds that calls UnLoadZipArchive to drop the handler's own reference.
 */
using System;
using System.Net;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using QUAVABEX.Collections;
using System.IO.Compression;
using Microsoft.Extensions.Logging;
using QUAVABEX.Disposable;
using System.Threading;
using QUAVABEX.Threading;

namespace QUAVABEX.Http
{
    public class StaticFileZipReqHandler : IHttpReqHandler
    {
        readonly object _zipArchiveLock = new object();
        readonly string _zipPath;
        readonly string _absoluteBaseUrl;
        readonly HashSet<string> _knownFiles;
        readonly TimeSpan _unloadZipAfterInactivity;

        ILogger _logger;

        ISharedIDisposable<ZipArchive> _zipArchive;
        ExecuteIfLifetimeExceeds _zipArchiveWatchDog;

        public StaticFileZipReqHandler(ILogger logger, string absoluteBaseUrl, string zipPath, TimeSpan unloadZipAfterInactivity)
        {
            _logger = logger;
            _absoluteBaseUrl = absoluteBaseUrl;
            _zipPath = zipPath;
            _unloadZipAfterInactivity = unloadZipAfterInactivity;

            // The archive is closed again right after its names are read; only the name set is
            // kept.
            using (var archive = ZipFile.OpenRead(_zipPath))
            {
                _knownFiles = new HashSet<string>(archive.Entries.Select(e => e.FullName));
            }
        }

        public bool ClaimsHandling(HttpListenerRequest request) =>
            request.Url.AbsolutePath.StartsWith(_absoluteBaseUrl);

        public void Handle(System.Net.HttpListenerRequest request, System.Net.HttpListenerResponse response)
        {
            // Der erste Schrägstrich in der Angeforderten URL wird nicht mit übernommen.
            // urn:zipfile:file.zip/sub/folder/file.txt -> sub/folder/file.txt
            var relativePath = request.Url.AbsolutePath.Substring(_absoluteBaseUrl.Length);

            if(!_knownFiles.Contains(relativePath))
            {
                _logger.LogWarning("File {0} does not exist in zip file {1}.", relativePath, _zipPath);
                response.StatusCode = 404;
                return;
            }

            // Disposing this duplicate at the end of the request releases its count; if the
            // archive was unloaded in the meantime, this is what finally closes the file.
            using (var zipArchiveShared = LoadZipArchive())
            {
                response.ContentType = SimpleHttpServer.MimeTypeFromExtension(Path.GetExtension(relativePath).ToLower());

                try
                {
                    // Single throws when no entry, or more than one entry, has this name, and the
                    // outer catch turns that into a 404.
                    using (var fileStream = zipArchiveShared.RawObject.Entries.Single(f => f.FullName == relativePath).Open())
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
                    _logger.LogError(e, "Error while retrieving file {0} from zip file {1}.", relativePath, _zipPath);
                    response.StatusCode = 404;
                }
            }
        }

        ISharedIDisposable<ZipArchive> LoadZipArchive()
        {
            lock (_zipArchiveLock)
            {
                // Every load disposes the previous ExecuteIfLifetimeExceeds before creating a new
                // one, so only the latest request's instance remains to call UnLoadZipArchive.
                _zipArchiveWatchDog?.Dispose();

                if(_zipArchive is null)
                {
                    _zipArchive = new RefCountedIDisposable<ZipArchive>(ZipFile.OpenRead(_zipPath), _logger);
                }

                _zipArchiveWatchDog = new ExecuteIfLifetimeExceeds(UnLoadZipArchive, _unloadZipAfterInactivity);

                // The handler keeps the archive's first count for itself and gives the caller a
                // duplicate, all under the lock so that an unload cannot interleave.
                return _zipArchive.Duplicate();
            }
        }

        void UnLoadZipArchive(CancellationToken cancellationToken)
        {
            lock (_zipArchiveLock)
            {

                // The token is checked inside the lock, so an unload whose token is already
                // cancelled by then leaves the archive loaded.
                if (!cancellationToken.IsCancellationRequested)
                {
                    // This releases only the handler's own count; requests still streaming keep
                    // the archive open until they finish, and the null field makes the next load
                    // reopen it.
                    _zipArchive?.Dispose();
                    _zipArchive = null;
                    _zipArchiveWatchDog = null;
                }
            }
        }

    }
}
