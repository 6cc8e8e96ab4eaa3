using System;
using System.Collections.Generic;
using System.Linq;
using QUAVABEX.DataModel;
using JALRINIX.Common.Model.Poco;

namespace JALRINIX.Common.Model.DAO.Memory
{
    /// <summary>
    /// Data access members of the in-memory BelegDao over the shared memory source; reads return
    /// copies, writes change the stored records.
    /// </summary>
    public partial class BelegDao
    {
        public ICollection<BelegPoco> FindByFKeyAgenda(AgendaPoco foreignKey, bool includeRelations)
        {
            return MemorySource.BelegPocos.Where(x => x.Agenda != null && x.Agenda.EqualsKey(foreignKey)).Select(x => x.Copy()).ToList();
        }

        public ICollection<BelegPoco> FindByFKeyAlphaschein(AlphascheinPoco foreignKey, bool includeRelations)
        {
            return MemorySource.BelegPocos.Where(x => x.Alphaschein != null && x.Alphaschein.EqualsKey(foreignKey)).Select(x => x.Copy()).ToList();
        }

        public ICollection<BelegPoco> FindByFKeyArchiveNode(ArchiveNodePoco foreignKey, bool includeRelations)
        {
            return MemorySource.BelegPocos.Where(x => x.ArchiveNode != null && x.ArchiveNode.EqualsKey(foreignKey)).Select(x => x.Copy()).ToList();
        }

        public ICollection<BelegPoco> FindByFKeyEvidenz(EvidenzPoco foreignKey, bool includeRelations)
        {
            return MemorySource.BelegPocos.Where(x => x.Evidenz != null && x.Evidenz.EqualsKey(foreignKey)).Select(x => x.Copy()).ToList();
        }

        public ICollection<BelegPoco> FindByFKeyFibuExport(FibuExportPoco foreignKey, bool includeRelations)
        {
            return MemorySource.BelegPocos.Where(x => x.FibuExport != null && x.FibuExport.EqualsKey(foreignKey)).Select(x => x.Copy()).ToList();
        }

        public ICollection<BelegPoco> FindByFKeyGutschrift(GutschriftPoco foreignKey, bool includeRelations)
        {
            return MemorySource.BelegPocos.Where(x => x.Gutschrift != null && x.Gutschrift.EqualsKey(foreignKey)).Select(x => x.Copy()).ToList();
        }

        public ICollection<BelegPoco> FindByFKeyRechnung(RechnungPoco foreignKey, bool includeRelations)
        {
            return MemorySource.BelegPocos.Where(x => x.Rechnung != null && x.Rechnung.EqualsKey(foreignKey)).Select(x => x.Copy()).ToList();
        }

        public ICollection<BelegPoco> FindByFKeyRueckruf(RueckrufPoco foreignKey, bool includeRelations)
        {
            return MemorySource.BelegPocos.Where(x => x.Rueckruf != null && x.Rueckruf.EqualsKey(foreignKey)).Select(x => x.Copy()).ToList();
        }

        public ICollection<BelegPoco> FindByFKeyTageslieferschein(TageslieferscheinPoco foreignKey, bool includeRelations)
        {
            return MemorySource.BelegPocos.Where(x => x.Tageslieferschein != null && x.Tageslieferschein.EqualsKey(foreignKey)).Select(x => x.Copy()).ToList();
        }

        public ICollection<BelegPoco> FindByBezeichnungPeriodNode(string bezeichnung, DateTime von, DateTime bis, ArchiveNodePoco node)
        {
            return MemorySource.BelegPocos
                .Where(x => x.Bezeichnung == bezeichnung && x.Belegdatum >= von && x.Belegdatum <= bis && x.ArchiveNode != null && x.ArchiveNode.EqualsKey(node))
                .Select(x => x.Copy()).ToList();
        }

        public ICollection<BelegPoco> ReadAllEager()
        {
            return MemorySource.BelegPocos.Select(x => x.Copy()).ToList();
        }
    }
}
