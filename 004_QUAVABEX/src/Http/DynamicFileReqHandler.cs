/*
 * Serves in-memory files over HTTP from a small most-recently-used cache. AddFile derives an id
 * from the bytes, stores the file at the front of the list and returns its URL. Handle pulls the
 * id back out of the request URL, moves a hit to the front and streams its bytes, gzip-compressed
 * when the client accepts it.
 */
using System;
using System.Net;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.IO;
using QUAVABEX.Collections;

namespace QUAVABEX.Http
{
    public class DynamicFileReqHandler : IHttpReqHandler
    {
        private readonly int _cacheSize;
        private readonly LinkedList<MemoryFile> _dynamicData;
        private readonly string _absoluteBaseUrl;
        private readonly Regex _urlMatcher;
        private readonly Func<byte[], string> _idGenerator;

        public DynamicFileReqHandler(string absoluteBaseUrl, Func<byte[], string> idGenerator, int cacheSize = 5)
        {
            var placeholderIndex = absoluteBaseUrl.IndexOf("{0}");
            // Searching again three characters past the first hit enforces exactly one
            // placeholder, because the same template is used both for formatting URLs and for
            // matching them.
            if (placeholderIndex == -1 || absoluteBaseUrl.IndexOf("{0}", placeholderIndex + 3) != -1)
                throw new ArgumentException("Der Pfad enthält nicht genau einmal '{0}'.", nameof(absoluteBaseUrl));

            _absoluteBaseUrl = absoluteBaseUrl;
            _idGenerator = idGenerator;
            _cacheSize = cacheSize;
            _dynamicData = new LinkedList<MemoryFile>();

            // The placeholder becomes the pattern's single capture group; for example, "/dyn/{0}"
            // matches "/dyn/ab12" and captures "ab12".
            _urlMatcher = new Regex("^" + absoluteBaseUrl.Replace("{0}", "(.+)") + "$");
        }

        public bool ClaimsHandling(HttpListenerRequest request)
        {
            // The match runs on the path plus the query, so a query string becomes part of the
            // captured id.
            return _urlMatcher.IsMatch(request.Url.PathAndQuery);
        }

        public void Handle(System.Net.HttpListenerRequest request, System.Net.HttpListenerResponse response)
        {
            // Relies on ClaimsHandling having matched first; without a match, indexing the match
            // collection would throw.
            string fileId = _urlMatcher.Matches(request.Url.PathAndQuery)[0].Groups[1].Value;

            var mem = GetFile(fileId);
            if (mem is null)
            {
                response.StatusCode = 404;
                return;
            }

            var file = mem.Value;

            response.ContentType = file.MimeType;

            using (var inStream = new MemoryStream(file.Data))
            {
                SimpleHttpServer.PipeChunkedIfAcceptedWithGzipToOutput(inStream, response, request);
            }
        }

        MemoryFile? GetFile(string fileId)
        {
            var res = _dynamicData.FirstNodeOrDefault(f => f.Id == fileId);

            // A hit moves to the front, which keeps the least recently used entry at the back,
            // ready for eviction.
            if (res is object)
            {
                _dynamicData.Remove(res);
                _dynamicData.AddFirst(res);
            }

            return res?.Value;
        }

        public string AddFile(byte[] data, string mimeType)
        {
            var fileId = _idGenerator(data);

            // Re-adding content that yields the same id replaces the old entry rather than keeping
            // two.
            var existing = _dynamicData.FirstNodeOrDefault(m => m.Id == fileId);
            if (existing is object)
            {
                _dynamicData.Remove(existing);
            }

            // With the default size of 5, adding a sixth distinct file drops the entry at the
            // back; the size must be at least 1 for this removal to find an entry.
            if (_dynamicData.Count >= _cacheSize)
            {
                _dynamicData.RemoveLast();
            }

            _dynamicData.AddFirst(new MemoryFile(fileId, data, mimeType));



            return string.Format(_absoluteBaseUrl, fileId); ;
        }

        struct MemoryFile
        {
            public readonly string Id;
            public readonly byte[] Data;
            public readonly string MimeType;

            public MemoryFile(string id, byte[] data, string mimeType)
            {
                Id = id;
                Data = data;
                MimeType = mimeType;
            }
        }
    }
}
