using System.Net;

namespace QUAVABEX.Http {

    /// <summary>
    ///   Diese Schnittstelle wird von den HTTP Reqest Handlern implementiert,
    ///   die Reqests von http://localhost empfangen.
    /// </summary>
    public interface IHttpReqHandler {

        /// <summary>
        ///   Prüft (schnell), ob der Reqest von dem Handler korrekt behandelt werden kann.
        /// </summary>
        /// <param name = "request">Request</param>
        /// <returns>Gibt true zurück wenn der Handler in der Lage ist die Anfrage zu verarbeiten.</returns>
        bool ClaimsHandling (HttpListenerRequest request);

        void Handle (HttpListenerRequest request, HttpListenerResponse response);
    }
}
