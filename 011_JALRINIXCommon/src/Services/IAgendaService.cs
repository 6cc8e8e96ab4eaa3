/*
 * Agenda entry service offering a find with an optional release filter and date bounds,
 * create-or-update, delete, and plain or eager lookup by key. Finds default to setting the system
 * remark. HandlePushErpNotSupported takes stored agenda entries together with a
 * SyncActionSupportEnum value.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using JALRINIX.Common.Model.DAO;
using JALRINIX.Common.Model.Poco;
using JALRINIX.Contracts.SyncService.Data;

namespace JALRINIX.Common.Services {
   public interface IAgendaService {
      void SetSystembemerkung(AgendaPoco agendaPoco);

      ICollection<AgendaPoco> FindAgendaEintraege(
         bool?     freigegeben     = null,
         DateTime? von             = null,
         DateTime? bis             = null,
         bool      setSystembemerkung = true);

      void CreateUpdateAgendaEintrag(AgendaPoco poco);
      void DeleteAgendaEintrag(AgendaPoco       poco);
      AgendaPoco FindOneByKey(AgendaPoco        poco);
      AgendaPoco FindOneByKeyEager(AgendaPoco   poco, bool setSystembemerkung = true);
      void HandlePushErpNotSupported(ImmutableList<AgendaPoco> dbAgendas, SyncActionSupportEnum retPushCap);
   }
}
