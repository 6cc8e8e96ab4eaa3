/*
 * Keeps return records in the list owned by a memory source, assigning ids from a counter that
 * starts one past the largest stored id, at least 1. Finders and updates match on Id and hand out
 * copies or write into the stored entry, while deletes match with EqualsKey.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JALRINIX.Common.Model.DAO.Memory;
using JALRINIX.Common.Model.DAO.Memory.Sources;
using QUAVABEX.DataModel;
using JALRINIX.Common.Model.Poco;
using Obleza.DB.DAO;

namespace JALRINIX.Common.Model.DAO.Memory
{
    public partial class RetoureDao : IRetoureDao
    {
        private IMemorySource _memSource;
        /// <summary>
        /// Reads through to the source on every access, so each member works on the source's
        /// current list.
        /// </summary>
        private List<RetourePoco> _memRetouren
        {
            get { return _memSource.RetourenPocos; }
        }

        private int _currentId;

        public RetoureDao(ExcelSource memSource)
        {
            _memSource = memSource;
            if (_memRetouren.Any())
            {
                _currentId = _memRetouren.Max(m => m.Id) + 1;
            }
            // Covers an empty list and ids of zero or less; a largest id of -5 gives -4, which is
            // raised to 1.
            if (_currentId < 1)
            {
                _currentId = 1;
            }
        }

        public void Delete(RetourePoco poco)
        {
            Delete(new[] { poco });
        }

        public int Delete(IEnumerable<RetourePoco> pocos)
        {
            // Adds up the RemoveAll counts per given record, so one record matching several stored
            // entries counts each removal.
            return pocos.Sum(p => _memRetouren.RemoveAll(r => r.EqualsKey(p)));
        }

        public RetourePoco FindOneByKey(RetourePoco poco, bool includeRelations = true)
        {
            RetourePoco retoure = _memRetouren.FirstOrDefault(m => m.Id == poco.Id);
            if (retoure == null)
            {
                return null;
            }

            return retoure.Copy();
        }

        public void Insert(RetourePoco poco)
        {
            poco.Id = _currentId++;
            _memRetouren.Add(poco);
        }

        public int Insert(IEnumerable<RetourePoco> pocos)
        {
            foreach (RetourePoco poco in pocos)
            {
                this.Insert(poco);
            }

            return pocos.Count();
        }

        public void InsertWithUniquePosNr(RetourePoco newRetoure)
        {
            // Max over int? yields null when the Vorgangsnummer has no records, null + 1 stays
            // null and ?? gives 1; stored positions 1 and 3 give 4.
            newRetoure.Positionsnummer = (_memRetouren.Where(r => r.Vorgangsnummer == newRetoure.Vorgangsnummer)
                                                      .Max(x => (int?)x.Positionsnummer) + 1) ?? 1;
            this.Insert(newRetoure);
        }

        public bool Update(RetourePoco poco)
        {
            RetourePoco retoure = _memRetouren.FirstOrDefault(m => m.Id == poco.Id);
            if (retoure == null)
            {
                return false;
            }
            poco.CopyIntoInternal(retoure);
            return true;
        }
    }
}
