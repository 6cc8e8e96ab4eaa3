using Obleza.DB.DAO;
using JALRINIX.Common.Model.Poco;
using System;
using System.Collections.Generic;

namespace JALRINIX.Common.Model.DAO
{
    /// <summary>
    /// Each lookup by a foreign key returns the agenda entries linked to that row. The
    /// includeRelations flag decides whether linked objects are filled in as well.
    /// </summary>
    public interface IAgendaDao : IDataAccess<AgendaPoco>
    {
        /// <summary>
        /// Liefert die Agendaeinträge für einen ArchiveNode.
        /// </summary>
        ICollection<AgendaPoco> FindByFKeyArchiveNode(ArchiveNodePoco foreignKey, bool includeRelations);
        /// <summary>
        /// Liefert die Agendaeinträge für einen User.
        /// </summary>
        ICollection<AgendaPoco> FindByFKeyAngelegtVon(UserPoco foreignKey, bool includeRelations);
        /// <summary>
        /// Liefert die Agendaeinträge für einen User.
        /// </summary>
        ICollection<AgendaPoco> FindByFKeyErledigtVon(UserPoco foreignKey, bool includeRelations);
        /// <summary>
        /// Liefert die Agendaeinträge für eine Evidenz.
        /// </summary>
        ICollection<AgendaPoco> FindByFKeyZuEvidenz(EvidenzPoco foreignKey, bool includeRelations = true);
        /// <summary>
        /// Liefert die Agendaeinträge für ein SAP-Rückstand.
        /// </summary>
        ICollection<AgendaPoco> FindByFKeyZuRueckstandSAP(RueckstandSAPPoco foreignKey, bool includeRelations = true);
        /// <summary>
        /// Liefert die Agendaeinträge für ein WaWi-Rückstand.
        /// </summary>
        ICollection<AgendaPoco> FindByFKeyZuRueckstandWaWi(RueckstandWaWiPoco foreignKey, bool includeRelations = true);
        /// <summary>
        /// Liefert die Agendaeinträge für einen nachzubestellenden Rückstand.
        /// </summary>
        ICollection<AgendaPoco> FindByFKeyZuRueckstandNachbestellen(RueckstandKopfPoco foreignKey, bool includeRelations = true);
        /// <summary>
        /// Liefert die Agendaeinträge für eine Retoure.
        /// </summary>
        ICollection<AgendaPoco> FindByFKeyZuRetoure(RetourePoco foreignKey, bool includeRelations);
        /// <summary>
        /// Liefert die Agendaeinträge für einen Rückruf.
        /// </summary>
        ICollection<AgendaPoco> FindByFKeyZuRueckruf(RueckrufPoco foreignKey, bool includeRelations = true);
        /// <summary>
        /// Liefert die Agendaeinträge für einen FibuExport.
        /// </summary>
        ICollection<AgendaPoco> FindByFKeyZuFibuExport(FibuExportPoco foreignKey, bool includeRelations);
        /// <summary>
        /// Liefert die Agendaeinträge für eine Kontraktposition.
        /// </summary>
        ICollection<AgendaPoco> FindByFKeyZuKP(KontraktPositionPoco foreignKey, bool includeRelations);
        /// <summary>
        /// Liefert alle Agendaeinträge, welche einer Aktionsinformations-Session (AIS) zugeordnet sind.
        /// </summary>
        ICollection<AgendaPoco> FindByFKeyZuAktionenSession(AktionenSessionPoco foreignKey, bool includeRelations = true);

        /// <summary>
        ///  Findet alle Agendaeinträge für einen Zeitraum
        /// </summary>
        /// <param name="freigegeben">flag für freigegeben einschränken</param>
        /// <param name="von">kleinstes benötigte Datum als Grenze</param>
        /// <param name="bis">größtes benötigte Datum als Grenze</param>
        /// <returns>alle in diesem Zeitpunkt erfüllenden Datum</returns>
        ICollection<AgendaPoco> FindAgendaEintraege(bool? freigegeben = null,
            DateTime? von = null,
            DateTime? bis = null);

        /// <summary>
        ///  Findet den neusten Eintrag für einem AgendaPoco für eine Evidenz, SAP- oder WaWi-RS, Retoure, FibuExport, Rückruf oder Kontraktposition.
        /// </summary>
        /// <param name="poco">Poco, von dem angehängte Poco-Instanzen holt</param>
        /// <returns>Ergebnis der Abfrage</returns>
        AgendaPoco FindAgendaEintrag(AgendaPoco poco);

        /// <summary>
        ///  Löscht einen AgendaPoco für eine Evidenz sowie alle zugehörigen Einträge
        /// </summary>
        /// <param name="poco">Poco, von dem angehängte Poco-Instanzen holt</param>
        void DeleteByEvidenzId(EvidenzPoco poco);

        /// <summary>
        /// Findet alle erledigten Agendaeinträge zwischen den angegebenen Werten
        /// </summary>
        /// <param name="von">Von dem Datum wird ausgegangen</param>
        /// <param name="bis">Bis zu diesem Datum wird es gültig sein</param>
        /// <returns>AgendaEintrag-Poco</returns>
        ICollection<AgendaPoco> FindAgendaErledigt(DateTime? von = null,
            DateTime? bis = null);
    }
}
