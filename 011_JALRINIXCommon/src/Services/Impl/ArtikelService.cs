/*
 * Looks up ERP article details by PZN through a service client and classifies articles by their
 * Rezeptzeichen. Each lookup runs inside a policy chain whose outermost fallback turns any
 * exception into a null result and logs an error. That fallback wraps the configured
 * CacheWithBreakerWithRetry policy. Callers therefore get null both for a missing PZN and for a
 * failed lookup.
 */
using JALRINIX.Clients.SyncService;
using JALRINIX.Common.Model.Poco;
using JALRINIX.Contracts.ERP.Data;
using Microsoft.Extensions.Logging;
using Polly;
using Polly.Wrap;
using System;
using System.Collections.Generic;
using System.Linq;

namespace JALRINIX.Common.Services.Impl
{
    public class ArtikelService : IArtikelService
    {
        private readonly ILogger _logger;
        private readonly Func<IArtikelServiceClient> _artikelServiceFactory;
        private readonly PolicyConfig<ArtikelDtoV1> _artikelPolicyConfig;
        private readonly PolicyWrap<ArtikelDtoV1> _policyNullFallbackWithCaching;


        public ArtikelService(
            ILogger logger,
            Func<IArtikelServiceClient> artikelServiceFactory,
            PolicyConfig<ArtikelDtoV1> artikelPolicyConfig)
        {
            this._logger = logger ?? throw new ArgumentNullException(nameof(logger));
            this._artikelServiceFactory = artikelServiceFactory ?? throw new ArgumentNullException(nameof(artikelServiceFactory));
            this._artikelPolicyConfig = artikelPolicyConfig ?? throw new ArgumentNullException(nameof(artikelPolicyConfig));

            // This fallback is the outer policy in the Wrap below, so exceptions that escape the
            // retries and breaker end here. It logs through the config's Logger, not through
            // _logger.
            var nullFallback
                = Policy<ArtikelDtoV1>.Handle<Exception>().Fallback(
                    fallbackValue: (ArtikelDtoV1)null,
                    onFallback: result =>
                    {
                        _artikelPolicyConfig.Logger.LogError("Fallback Value für den Artikel (NULL) wird verwendet.");
                    });

            _policyNullFallbackWithCaching = Policy.Wrap(nullFallback, this._artikelPolicyConfig.CacheWithBreakerWithRetry);
        }

        /// <summary>
        /// Detail-Artikel-Infos für eine PZN suchen
        /// 
        /// Bei Problemen wird NULL zurückgegeben und im Log eine Fehlermeldung erstellt
        /// </summary>
        public ArtikelDtoV1 FindOneErpInfoByKeyNullOnFailures(AlphascheinPositionPoco artikel)
        {
            // A null position or a null PZN returns null without calling the service.
            if (artikel?.PZN == null)
            {
                return null;
            }

            return FindOneErpInfoByKeyNullOnFailures(artikel.PZN.Value);
        }

        /// <summary>
        /// Detail-Artikel-Infos für eine PZN suchen
        /// 
        /// Bei Problemen wird NULL zurückgegeben und im Log eine Fehlermeldung erstellt
        /// </summary>
        public ArtikelDtoV1 FindOneErpInfoByKeyNullOnFailures(int pzn)
        {
            // The PZN string is the Context operation key, so 1234567 becomes "1234567" for the
            // wrapped policies. A client is created and disposed inside the delegate, so each
            // execution of it gets a fresh one.
            return _policyNullFallbackWithCaching.Execute((context) =>
            {
                using (var artikelServiceClient = _artikelServiceFactory.Invoke())
                {
                    return artikelServiceClient.FindOneErpInfoByKey(pzn);
                }
            }, new Context(pzn.ToString()));
        }

        public bool IsSuchtgiftPos(AlphascheinPositionPoco alphaPos)
        {
            var artikelInfo = FindOneErpInfoByKeyNullOnFailures(alphaPos);
            return IsSuchtgift(artikelInfo);
        }

        public bool IsSuchtgift(ArtikelDtoV1 artikel)
        {
            // A null article or Rezeptzeichen yields "", which matches no sign, so a failed lookup
            // counts as false. For example, " s1 " becomes "S1" and returns true.
            var rezeptzeichen = artikel?.Rezeptzeichen?.Trim()?.ToUpper() ?? "";
            var suchtGiftenSigns = new List<string>()
            {
                 "SG",
                 "S1",
                 "S5",
                 "PV",
                 "P1",
                 "P5",
            };

            return suchtGiftenSigns.Any(x => x == rezeptzeichen);
        }
    }
}
