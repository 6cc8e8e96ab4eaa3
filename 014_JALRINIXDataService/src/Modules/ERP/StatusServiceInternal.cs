/*
 * Works out which status-contract and ERP-contract versions both this side and the server support.
 * ConnectToServer asks each status client in list order for its status-contract versions, and
 * walks the list a second time only if no client answered in the first round. The first client
 * that answers is then asked for the ERP-contract versions. Each server list is intersected with
 * the inclusive Min..Max range given to the constructor, and an empty intersection throws
 * NoSupportedVersionException. The two Supported...Versions properties stay null until
 * ConnectToServer fills them, so the intersection helpers depend on that call order.
 */
using JALRINIX.Clients.ERP.Exceptions;
using JALRINIX.Contracts.ERP.StatusService.v1;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using ExtensionsLogging = Microsoft.Extensions.Logging.LoggerExtensions;

#nullable enable
namespace JALRINIX.DataService.Modules.ERP
{
    internal class StatusServiceInternal
    {
        private readonly ILogger _logger;

        protected readonly (int Min, int Max) _erpStatusVersion;
        protected readonly (int Min, int Max) _erpContractVersion;
        /// <summary>
        /// Clients in the order given to the constructor; that order decides which client is tried
        /// first in each round.
        /// </summary>
        protected readonly IList<IStatusService> _statusServiceClients;

        private readonly TimeSpan ConnectionRetryTimeout = TimeSpan.FromSeconds(5);

        public StatusServiceInternal(ILogger logger, (int Min, int Max) erpStatusVersion, (int Min, int Max) erpContractVersion, params IStatusService[] versions)
        {
            _logger = logger;
            _statusServiceClients = new List<IStatusService>(versions);
            _erpStatusVersion = erpStatusVersion;
            _erpContractVersion = erpContractVersion;
        }

        private IReadOnlyList<int> SupportedStatusLightVersions { get; set; } = null!;
        private IReadOnlyList<int> SupportedContractLightVersions { get; set; } = null!;

        public (ISet<int> StatusContractVersions, ISet<int> ErpContractVersions) ConnectToServer()
        {
            ReadOnlyCollection<int> supportedVersions = null;
            Exception? lastConnectionFault = null;

            IStatusService? usedClient = null;
            // At most two rounds over all clients: the second runs only if nobody answered in the
            // first, and in the second round a lost connection is rethrown instead of skipped.
            for (int i = 0; i <= 1; i++)
            {
                // 1. Treffer == Fehler, dann versuchen wir es mindestens noch einmal, um bei Verbindungsabbruch die Fehler in den Treffer vorzu"ziehen"
                // 2. Treffer == kein Fehler, dann können wir direkt abbrechen.
                var isFirstTryRound = i == 0;

                foreach (var client in _statusServiceClients)
                {
                    try
                    {
                        supportedVersions = client.GetSupportedStatusContractVersions();
                        usedClient = client;
                        break;
                    }
                    catch (LostWCFRemoteException ex)
                    {
                        if (isFirstTryRound)
                        {
                            _logger.LogError(ex, "Verbindungsfehler beim Abfragen der StatusLightService-Versionen vom Server. Probiere es in {timeout} nocheinmal.", ConnectionRetryTimeout);
                            lastConnectionFault = ex;
                            continue;
                        }
                        throw;
                    }
                    catch (ErpDataServiceConfigurationException ex)
                    {
                        // Configuration errors are skipped in both rounds, so on their own they
                        // never end the loop early.
                        _logger.LogWarning(ex, $"Teilweise erwarteter Fehler beim Abfragen der StatusLightService-Versionen vom Server.");
                        lastConnectionFault = ex;
                        continue;
                    }
                    catch (Exception ex)
                    {
                        _logger.LogError(ex, $"Unerwarteter Fehler beim Abfragen der StatusLightService-Versionen vom Server.");
                        // Unexpected errors are wrapped as LostWCFRemoteException, so if every
                        // client fails, the thrown fault reads as a connection loss.
                        lastConnectionFault = new LostWCFRemoteException("Fehler", ex);
                        continue;
                    }
                }

                if (supportedVersions != null)
                {
                    break;
                }
            }

            // No client answered in either round, so the fault recorded for the last failing
            // client is thrown.
            if (supportedVersions == null) { throw lastConnectionFault!; }
            SupportedStatusLightVersions = supportedVersions;
            // The status intersection is checked first, so an unsupported status version throws
            // before the ERP-contract versions are requested.
            var statusContractVersionsSupportedByClient = GetSupportetByBothStatusVersions();

            ReadOnlyCollection<int>? supportedContractVersions = null;
            try
            {
                // Asks the same client that answered the status query.
                supportedContractVersions = usedClient.GetSupportedContractVersions();
            }
            catch (LostWCFRemoteException)
            {
                // Connection and configuration exceptions pass through unchanged; anything else is
                // reported as LostWCFRemoteException.
                throw;
            }
            catch (ErpDataServiceConfigurationException)
            {
                throw;
            }
            catch (Exception ex)
            {
                // Ggf. ist der verwendet Standardimplementierung von IStatusService nicht auf dem Server nachimplementiert:
                throw new LostWCFRemoteException("Fehler", ex);
            }

            SupportedContractLightVersions = supportedContractVersions;
            var contractVersionsSupportedByApp = GetSupportetByBothErpVersions();

            return (statusContractVersionsSupportedByClient, contractVersionsSupportedByApp);
        }

        /// <summary>
        /// Keeps the server's ERP-contract versions that lie in the inclusive constructor range.
        /// Example: the server reports 3, 4, 5 and 7 and the range is (4, 6); Enumerable.Range(4,
        /// 3) yields 4, 5 and 6, leaving {4, 5}. If Max is below Min - 1, Enumerable.Range throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        private HashSet<int> GetSupportetByBothErpVersions()
        {
            HashSet<int> versions = new HashSet<int>(SupportedContractLightVersions);
            versions.IntersectWith(Enumerable.Range(_erpContractVersion.Min, _erpContractVersion.Max - _erpContractVersion.Min + 1));

            if (!versions.Any())
            {
                throw new NoSupportedVersionException($"Für den ERP-Contract wird eine Version im Bereich [{_erpContractVersion.Min}, {_erpContractVersion.Max}] benötigt, der Server unterstützt aber nur folgende Versionen: {string.Join(", ", SupportedContractLightVersions)}");
            }
            return versions;
        }

        /// <summary>
        /// Same intersection for the status contract against _erpStatusVersion; an empty result
        /// throws NoSupportedVersionException listing the server's versions.
        /// </summary>
        private HashSet<int> GetSupportetByBothStatusVersions()
        {
            HashSet<int> versions = new HashSet<int>(SupportedStatusLightVersions);
            versions.IntersectWith(Enumerable.Range(_erpStatusVersion.Min, _erpStatusVersion.Max - _erpStatusVersion.Min + 1));

            if (!versions.Any())
            {
                throw new NoSupportedVersionException($"Für den ERP-Status-Contract wird eine Version im Bereich [{_erpStatusVersion.Min}, {_erpStatusVersion.Max}] benötigt, der Server unterstützt aber nur folgende Versionen: {string.Join(", ", SupportedStatusLightVersions)}");
            }
            return versions;
        }
    }
}
