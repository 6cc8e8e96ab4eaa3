using JALRINIX.Common.Model;
using JALRINIX.Common.Model.Poco;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Threading.Tasks;
using JALRINIX.Contracts.SyncService.Data;

namespace JALRINIX.Common.Services
{
    /// <summary>
    /// Backorder contract: sessions per Reko supplier, cancel/undo per SAP and WaWi position, and
    /// export of the resulting agendas.
    /// </summary>
    public interface IRueckstandService
    {
        /// <summary>
        /// Matches backorders against Alphascheine; takes no arguments and returns nothing.
        /// </summary>
        void PerformAlphascheinMatching();
        /// <summary>
        /// Batch form of the single-poco overload below.
        /// </summary>
        void UpdateRueckstaendeWaWi(IEnumerable<RueckstandWaWiPoco> rueckstandWaWi);
        void UpdateRueckstaendeWaWi(RueckstandWaWiPoco rueckstandWaWi);
        /// <summary>
        /// Returns the header pocos belonging to one session.
        /// </summary>
        List<RueckstandKopfPoco> GetRueckstandKopfPocos(RueckstandSessionPoco rueckstandSessionPoco);
        /// <summary>
        /// Reloads a header using the passed instance as key.
        /// </summary>
        RueckstandKopfPoco GetRueckstandKopfPoco(RueckstandKopfPoco rueckstandKopfPoco);
        /// <summary>
        /// Calls a suggestion method, returns object, which has AgendaAktion set.
        /// </summary>
        RueckstandKopfPoco Suggestions(RueckstandKopfPoco rueckstandKopfPoco, RueckstandStornierenArt rueckstandSuggestion);

        /// <summary>
        /// Persists header changes, including any agenda action set by Suggestions.
        /// </summary>
        void UpdateRueckstand(RueckstandKopfPoco rueckstandKopfPoco);
        /// <summary>
        /// Absagen and AbsagenAufheben exist per source (SAP, WaWi) and return the affected header
        /// so the caller can refresh it.
        /// </summary>
        RueckstandKopfPoco Absagen(RueckstandSAPPoco poco);
        RueckstandKopfPoco AbsagenAufheben(RueckstandSAPPoco poco);
        RueckstandKopfPoco Absagen(RueckstandWaWiPoco poco);
        RueckstandKopfPoco AbsagenAufheben(RueckstandWaWiPoco poco);

        /// <returns>The newly created Session, ErrorMessage</returns>
        Task<(RueckstandSessionPoco, SyncActionSupportEnum? error)> StartNewWithFreshData(
            ArchiveNodePoco rekoLieferant);

        /// <summary>
        /// Schreibt alle Änderungen an den <see cref="RueckstandWaWiPoco"/> (nachlieferung, stornoart) und
        /// alle <see cref="RueckstandSAPPoco"/> (State) der Session in die Datenbank.
        /// Muss innerhalb des der RückstandStornieren-Seite vor Navigation weg aufgerufen werden.
        /// Zudem werden Operationen real gestartet.
        /// </summary>
        Task<List<AgendaPoco>> EnterSessionData(RueckstandSessionPoco activeSession);

        /// <summary>
        /// Active session of the given supplier; after SetSessionAbgelaufen that session no longer
        /// counts as selected.
        /// </summary>
        RueckstandSessionPoco GetActiveSession(ArchiveNodePoco rekoLieferant);

        /// <summary>
        /// Passt lediglich die Zuordnungen an der SessionId an, fügt neue Sessions im WawiImport sowie RueckstandAbwicklung hinzu.
        /// - Löscht RückstandAusfallgründe nicht.
        /// - Löscht Session im WawiImport nicht.
        /// </summary>
        void DeleteSessionCascading(
            // in
            RueckstandSessionPoco activeSession);

        /// <summary>
        /// The three exports below return the agendas they exported, with error messages where one
        /// failed, analogous to the Retoure exports.
        /// </summary>
        Task<ImmutableList<AgendaPoco>> RueckstandAbsagenSAP(IEnumerable<AgendaPoco> rueckstandSAPPositionen, UserPoco userToSetErledigtVon);

        Task<ImmutableList<AgendaPoco>> RueckstandAnpassenERP(IEnumerable<AgendaPoco> rueckstandWaWiPositionen, UserPoco userToSetErledigtVon);

        Task<ImmutableList<AgendaPoco>> RueckstandNachbestellen(
            IEnumerable<AgendaPoco> rueckstandNachbestellungPositionen, UserPoco userToSetErledigtVon);

        /// <summary>
        /// Takes the ERP agenda out of automatic handling, so FindToAutoExport no longer returns
        /// it.
        /// </summary>
        void AgendaErpChangeToManual(AgendaPoco agenda);

        /// <summary>
        /// Returns a list of Agenda objects, which should be auto-exported.
        /// </summary>
        IRueckstandServiceData.ToAutoExport FindToAutoExport();

        /// <summary>
        /// Setzt den Status der jeweiligen Session und der Positionen, wenn diese Status unfertig sind (d.h. == siehe
        /// <see cref="RueckstandKopfPoco.StatusIsUnfertig()"/>). d.h. die Session wird als nicht die ausgewählte Session gekennzeichnet, 
        /// schreibt Änderungen in Datenbank.
        /// Diese Methode setzt dabei im Aufruf immer Status auf <see cref="RueckstandSessionStatusEnum.ABGELAUFEN"/>.
        /// </summary>
        void SetSessionAbgelaufen(
            // in
            RueckstandSessionPoco sessionPoco);
    }


}
