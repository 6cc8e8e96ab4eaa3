using JALRINIX.Common.Model.Poco;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Threading.Tasks;

namespace JALRINIX.Common.Services
{
    /// <summary>
    /// Retouren lifecycle contract: evidence hooks, agenda creation and ERP export of return and
    /// credit positions; hooks rely on the caller keeping their pre/post order.
    /// </summary>
    public interface IRetoureService
    {
        /// <summary>
        /// Lookup uses the key fields of the passed instance as a probe, not the instance itself.
        /// </summary>
        RetourePoco FindOneByKey(RetourePoco zuRetoure);

        /// <summary>
        /// Validiert, dass zum Hinzufügen der übergebenen Evidenz eine offene Retourepos für den jeweiligen Lieferanten existieren muss.
        /// </summary>
        bool RetourenEvidenzPreCreateHook(EvidenzPoco evidenz);

        /// <summary>
        /// Voraussetzung: Evidenzdaten sind bereits in Datenbank geschrieben. Allerdings wurde der Beleg und die Agenda-RetourePos noch nicht als Änderung erkannt. Agenda-Retourenpos am Evidenz speichern.
        /// Erstellt eine neue Retourenpos (wenn nicht existent) (Aktion: Gutschreiben), falls Summe der Evidenzen != Soll-Menge in der Retourenpos
        /// </summary>
        void RetourenEvidenzCreatedHook(EvidenzPoco evidenz, AgendaPoco agenda);

        /// <summary>
        /// Validiert, dass bereits 0 Evidenzen mit der Retourepos verbunden wurden und der Warenbegleitschein kein Storno ist, löscht zudem die Evidenz.
        /// Voraussetzung: existierende Evidenzen aus Datenbank geladen (wird durch entity framework sichergestellt)
        /// </summary>
        bool RetourenEvidenzDeletedHook(EvidenzPoco evidenz, AgendaPoco agenda);

        /// <summary>
        /// returns exported list of agendas with error messages, if any
        /// </summary>
        Task<ImmutableList<AgendaPoco>> ExportRetoureToErp(IEnumerable<AgendaPoco> retourePositionen, UserPoco userToSetErledigtVon);

        /// <summary>
        /// Each inner sequence is one group of agendas meant to be exported together, so callers
        /// keep the grouping when passing them to ExportRetoureToErp.
        /// </summary>
        IEnumerable<IEnumerable<AgendaPoco>> FindRetourenToAutoExport();

        /// <summary>
        /// Switches the agenda out of automatic handling so the auto export no longer picks it up.
        /// </summary>
        void RetourenAgendaChangeToManual(AgendaPoco agenda);

        /// <summary>
        /// Beim Ändern einer Rueckrufposition (Agenda):
        ///  * bei Aktion Rueckruf: wenn Menge geändert wurde, erzeuge eine neue Retourenagenda für die im Rückruf angepasste Differenz.
        ///  * wenn von der "Retoure" Aktion auf eine andere Aktion geändert wurde, muss die offene Retourenagenda für diesen Verstoß gelöscht werden.
        /// </summary>
        /// <param name="lieferant">Entspricht der Implementierung im RueckstandService</param>
        void RetourenRueckrufCreatedHook(RueckrufPoco rueckruf, AgendaPoco agenda, LieferantPoco lieferant);

        /// <summary>
        /// Beim Ändern einer Rueckrufposition (Agenda):
        ///  * bei Aktion Rueckruf: wenn Menge geändert wurde, erzeuge eine neue Retourenagenda für die im Rückruf angepasste Differenz.
        ///  * wenn von der "Retoure" Aktion auf eine andere Aktion geändert wurde, muss die offene Retourenagenda für diesen Verstoß gelöscht werden.
        /// </summary>
        void RetourenRueckrufCreatedHook(RueckrufPoco rueckruf, AgendaPoco agenda, string lieferant);

        /// <summary>
        /// Builds the credit (Gutschreiben) agenda for one evidence; the given user is recorded as
        /// creator, not as the one who completes it.
        /// </summary>
        AgendaPoco CreateAgendaeintragForRetoureGutschreiben(EvidenzPoco evidenz, UserPoco agendaAngelegtVon);

        /// <summary>
        /// returns exported list of agendas with error messages, if any
        /// </summary>
        Task<ImmutableList<AgendaPoco>> ExportRetoureGutschreibenToErp(IReadOnlyCollection<AgendaPoco> retourePositionen, UserPoco userToSetErledigtVon);
        /// <summary>
        /// Each tuple pairs an agenda with the evidence match that justifies its automatic credit;
        /// the list may be empty.
        /// </summary>
        List<(AgendaPoco agenda, EvidenzMatchPoco evidenzMatch)> FindRetourenToAutoGutschreiben();
    }
}
