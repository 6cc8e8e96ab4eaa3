using System;
using System.Collections.Generic;
using System.Linq;
using QUAVABEX.DataModel;
using JALRINIX.Common.Model.Poco;

namespace JALRINIX.Common.Model.DAO.Memory
{
    /// <summary>
    /// Data access members of the in-memory RetoureDao over the shared memory source; reads return
    /// copies, writes change the stored records.
    /// </summary>
    public partial class RetoureDao
    {
        public ICollection<RetourePoco> FindByKey(IEnumerable<RetourePoco> primaryKeys, bool includeRelations = true)
        {
            return primaryKeys.Select(pk => _memRetouren.SingleOrDefault(x => x.EqualsKey(pk))?.Copy()).Where(x => x != null).ToList();
        }

        public ICollection<RetourePoco> ReadAll(bool includeRelations = true)
        {
            return _memRetouren.Select(x => x.Copy()).ToList();
        }

        public void DeleteAll()
        {
            _memRetouren.Clear();
        }

        public ICollection<RetourePoco> FindByFKeyRekoLieferant(ArchiveNodePoco foreignKey, bool includeRelations)
        {
            return _memRetouren.Where(x => x.RekoLieferant != null && x.RekoLieferant.EqualsKey(foreignKey)).Select(x => x.Copy()).ToList();
        }

        public int Update(IEnumerable<RetourePoco> pocos)
        {
            return pocos.Count(Update);
        }

        public DateTime? FindNewestWawiBearbeitetAm()
        {
            return _memRetouren.Any() ? _memRetouren.Max(x => x.WawiBearbeitetAm) : (DateTime?)null;
        }

        public RetourePoco FindOneByVorgangsnummerAndPositionsnummer(string vorgangsnummer, int positionsnummer)
        {
            return _memRetouren.SingleOrDefault(x => x.Vorgangsnummer == vorgangsnummer && x.Positionsnummer == positionsnummer)?.Copy();
        }
    }
}
