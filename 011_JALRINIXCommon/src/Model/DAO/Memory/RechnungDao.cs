/*
 * Keeps invoice records in a list held by the memory source and answers the invoice queries
 * against it. FindEager filters by supplier, release state, types and date range, then copies each
 * hit and attaches copies of the delivery notes and credit notes whose Kopf has the same key as
 * that invoice. FindByBelegnummer applies the same type, supplier and date filters before matching
 * the document number. Count groups the filtered invoices by supplier id and type and returns one
 * count per group.
 */
namespace JALRINIX.Common.Model.DAO.Memory
{
    using JALRINIX.Common.Model.Poco;

    using System.Collections.Generic;
    using System.Linq;
    using System;
    using QUAVABEX.DataModel;

    public class RechnungDao : MemoryBaseDao<RechnungPoco>, IRechnungDao
    {
        public RechnungDao(IMemorySource memorySource) : base(memorySource) { }

        /// <summary>
        /// GetId, SetId and GetMemTable give the base class the record key and the backing list it
        /// works on.
        /// </summary>
        protected override int GetId(RechnungPoco obj)
        {
            return obj.Id;
        }

        protected override void SetId(RechnungPoco obj, int id)
        {
            obj.Id = id;
        }

        protected override List<RechnungPoco> GetMemTable()
        {
            return this.MemorySource.RechnungPocos;
        }

        public ICollection<RechnungPoco> FindByFKeyFreigegebenDurch(UserPoco foreignKey, bool includeRelations)
        {
            throw new NotImplementedException();
        }

        public ICollection<RechnungPoco> FindByFKeyGutschriftFreigabeAufgehoben(GutschriftPoco foreignKey, bool includeRelations)
        {
            throw new NotImplementedException();
        }

        public ICollection<RechnungPoco> FindByFKeyStornoVonRechnung(RechnungPoco foreignKey, bool includeRelations)
        {
            throw new NotImplementedException();
        }

        public ICollection<RechnungPoco> FindByFKeyRekoLieferant(ArchiveNodePoco foreignKey, bool includeRelations)
        {
            throw new NotImplementedException();
        }

        public ICollection<RechnungPoco> FindByFKeyTageslieferscheinFreigabeAufgehoben(TageslieferscheinPoco foreignKey, bool includeRelations)
        {
            throw new NotImplementedException();
        }

        public ICollection<RechnungPoco> FindByFKeyVertriebsweg(VertriebswegPoco foreignKey, bool includeRelations)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Filters by supplier, release state, types and date range and returns copies, so callers
        /// can change results without touching the stored list. The difference flag is accepted but
        /// not applied here.
        /// </summary>
        public ICollection<RechnungPoco> FindEager(ArchiveNodePoco rekoLieferant, RechnungTyp[] typen, bool? freigegeben,
            DateTime? von, DateTime? bis, bool? nurMitDifferenzen)
        {
            // Materialises a new list, so the reassignments below never operate on the stored list
            // itself.
            var pocos = MemorySource.RechnungPocos.ToList();


            if (rekoLieferant != null)
            {
                // Supplier match compares the Id, so a key-only supplier instance with the same id
                // matches too.
                pocos = pocos.Where(g => g.RekoLieferant != null && g.RekoLieferant.Id == rekoLieferant.Id).ToList();
            }
            if (freigegeben != null)
            {
                // A set FreigegebenAm marks an invoice as released: true keeps those with a date,
                // false keeps those without, and null applies no release filter.
                if (freigegeben.Value)
                {
                    pocos = pocos.Where(p => p.FreigegebenAm != null).ToList();
                }
                else
                {
                    pocos = pocos.Where(p => p.FreigegebenAm == null).ToList();
                }
            }
            // Supplier and release state have already been applied above, so null is passed for
            // both and the helper only applies types and the date range.
            pocos = AddBaseCnfClauses(pocos, null, typen, null, von, bis).ToList();

            // Copying before the loop matters: the RechnungsPositionen assignment below then
            // changes only the returned copies, not the invoices in the memory source.
            pocos = pocos.Select(p => p.Copy()).ToList();

            foreach (RechnungPoco rg in pocos)
            {
                // Positions are the delivery notes first, then the credit notes, each copied; a
                // note with a null Kopf is left out by the "?? false".
                rg.RechnungsPositionen = Enumerable.Empty<ISammelRechnungPositionPoco>()
                .Concat(
                    MemorySource.TageslieferscheinPocos.Where(tl => tl.Kopf?.EqualsKey(rg) ?? false).Select(x => x.Copy())
                )
                .Concat(
                    MemorySource.GutschriftPocos.Where(tl => tl.Kopf?.EqualsKey(rg) ?? false).Select(x => x.Copy())
                )
                .ToList();
            }

            return pocos;
        }


        /// <summary>
        /// Shared filter helper: each argument that is null adds no condition. A null type array
        /// keeps every type, while an empty array matches nothing, because Contains is then false.
        /// </summary>
        private static IEnumerable<RechnungPoco> AddBaseCnfClauses(IEnumerable<RechnungPoco> pocos,
            ArchiveNodePoco rekoLieferant,
            RechnungTyp[] typen,
            bool? freigegeben,
            DateTime? von, DateTime? bis)
        {
            if (rekoLieferant != null)
            {
                pocos = pocos.Where(g => g.RekoLieferant != null && g.RekoLieferant.Id == rekoLieferant.Id).ToList();
            }
            if (typen != null)
            {
                pocos = pocos.Where(p => typen.Contains(p.Typ));
            }
            if (freigegeben != null)
            {
                if (freigegeben.Value)
                {
                    pocos = pocos.Where(p => p.FreigegebenAm != null).ToList();
                }
                else
                {
                    pocos = pocos.Where(p => p.FreigegebenAm == null).ToList();
                }
            }

            // Each invoice is passed as a range that starts and ends at its Belegdatum, with both
            // the von and bis bounds passed as inclusive.
            pocos = AddCNFClauseDateTimeRangeOverlap(pocos, rg => rg.Belegdatum, rg => rg.Belegdatum, von, true, bis, true);
            return pocos;
        }


        /// <summary>
        /// Document numbers are compared with ==, which is an exact, case-sensitive match; the
        /// release state is not filtered here.
        /// </summary>
        public ICollection<RechnungPoco> FindByBelegnummer(string belegnummer, RechnungTyp[] typen, ArchiveNodePoco rekoLieferant, DateTime? von, DateTime? bis)
        {
            return AddBaseCnfClauses(ReadAll(), rekoLieferant, typen, null, von, bis)
                .Where(tl => tl.Belegnummer == belegnummer).ToList();
        }

        public RechnungPoco FindEager(RechnungPoco primaryKey)
        {
            throw new NotImplementedException();
        }

        public ICollection<RechnungPoco> FindEager(ICollection<RechnungPoco> primaryKeys)
        {
            throw new NotImplementedException();
        }

        public (ICollection<RechnungPoco>, ICollection<int>) FindKeysSammelfreigabe(ICollection<RechnungPoco> primaryKeys, bool includeStorno)
        {
            throw new NotImplementedException();
        }

        public ICollection<RechnungPoco> FindKeysFreigegebenNummern(ICollection<int> freigegebenNummern)
        {
            throw new NotImplementedException();
        }




        /// <summary>
        /// Returns one entry per supplier id and type pair. For example, two invoices of one type
        /// and one of another type for supplier 5 give two entries, with counts 2 and 1.
        /// </summary>
        public ICollection<(ArchiveNodePoco rekoLieferant, RechnungTyp typ, int anzahl)> Count(ArchiveNodePoco rekoLieferant, RechnungTyp[] typen,
            bool? freigegeben, DateTime? von, DateTime? bis)
        {

            // The query reads the stored list directly with no copies, which is enough because
            // only new key objects and counts leave this method.
            var qry = MemorySource.RechnungPocos.Where(t =>
            {
                if (typen == null) return true;
                return typen.Contains(t.Typ);
            });

            if (freigegeben != null)
            {
                // Uses the same release rule as FindEager: a date present means released.
                qry = qry.Where(t => t.FreigegebenAm.HasValue == freigegeben.Value);    
            }

            // Without a supplier, invoices lacking one are dropped so the grouping below can read
            // the supplier id. A given supplier keeps only invoices with that supplier id.
            if (rekoLieferant == null)
            {
                qry = qry.Where(t => t.RekoLieferant != null);
            }
            else
            {
                qry = qry.Where(t => t.RekoLieferant != null && t.RekoLieferant.Id == rekoLieferant.Id);
            }

            if (von != null || bis != null)
            {
                throw new NotImplementedException(); 
            }

            // The supplier in each result is a new key-only node carrying just the grouped Id, not
            // the stored supplier object.
            return qry.GroupBy(a => (a.RekoLieferant.Id, a.Typ)).Select(g =>
                (
                    new ArchiveNodePoco {Id = g.Key.Id, IsKeyOnly = true}, 
                    g.Key.Typ, 
                    g.Count()
                )
            )
                .ToList();
        }
    }
}
