/*
 * Uses MemoryBaseDao for the generic handling of the WareneingangPoco list in an IMemorySource and
 * adds lookups by supplier, by process number and by newest WaWi processing time. The lookups by
 * supplier and by process number return Copy results of the stored entries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QUAVABEX.DataModel;
using JALRINIX.Common.Model.Poco;

namespace JALRINIX.Common.Model.DAO.Memory
{
    public class WareneingangDao : MemoryBaseDao<WareneingangPoco>, IWareneingangDao
    {
        public WareneingangDao(IMemorySource memorySource) : base(memorySource)
        {
        }

        protected override int GetId(WareneingangPoco obj) => obj.Id;

        protected override void SetId(WareneingangPoco obj, int id) => obj.Id = id;

        protected override List<WareneingangPoco> GetMemTable() => MemorySource.WareneingangPocos;

        public ICollection<WareneingangPoco> FindByFKeyRekoLieferant(ArchiveNodePoco foreignKey, bool includeRelations)
        {
            // Suppliers are matched by key through EqualsKey, not by reference.
            return MemorySource.WareneingangPocos.Where(w => w.RekoLieferant.EqualsKey(foreignKey)).Select(x => x.Copy()).ToList();
        }

        public WareneingangPoco FindOneByVorgangsnummer(string vorgangsnummer)
        {
            // With several entries sharing a number, only the first in list order is returned.
            var wareneingang = MemorySource.WareneingangPocos.FirstOrDefault(w => w.Vorgangsnummer == vorgangsnummer);
            if (wareneingang is null)
                return null;

            return wareneingang.Copy();
        }

        public DateTime? FindNewestWawiBearbeitetAm()
        {
            // An empty list returns null before Max is reached.
            if (!MemorySource.WareneingangPocos.Any())
                return null;

            return MemorySource.WareneingangPocos.Max(w => w.WawiBearbeitetAm);
        }
    }
}
