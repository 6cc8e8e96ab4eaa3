/*
 * Implements IDataAccess<T> over a List<T> that each subclass supplies through GetMemTable, with
 * GetId and SetId giving the base class access to ids. Keys are compared with EqualsKey, reads
 * return Copy<T>() results, and writes change the list in place. Protected helpers filter
 * sequences by whether a row's date range overlaps a requested range.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QUAVABEX.DataModel;
using JALRINIX.Common.Model.DAO;
using Obleza.DB.DAO;

namespace JALRINIX.Common.Model.DAO.Memory
{
    public abstract class MemoryBaseDao<T> : IDataAccess<T> where T : class, IEqualityKey, ICopyable
    {
        protected IMemorySource MemorySource;
        protected int CurrentId;

        protected MemoryBaseDao(IMemorySource memorySource)
        {
            MemorySource = memorySource;
            // The counter set here is only a lower bound, because Insert raises it above the
            // current table's highest id before each assignment.
            if (MemorySource.TageslieferscheinMatchPocos.Any())
                CurrentId = MemorySource.TageslieferscheinMatchPocos.Max(m => m.Id) + 1;
            if (CurrentId < 1)
                CurrentId = 1;
        }

        protected abstract int GetId(T obj);
        protected abstract void SetId(T obj, int id);
        protected abstract List<T> GetMemTable();

        public void Delete(T poco)
        {
            // RemoveAll drops every entry with an equal key, so duplicates are removed together.
            GetMemTable().RemoveAll(x => x.EqualsKey(poco));
        }

        public int Delete(IEnumerable<T> pocos)
        {
            var deletedCount = 0;
            foreach (var poco in pocos)
            {
                deletedCount += GetMemTable().RemoveAll(x => x.EqualsKey(poco));
            }

            return deletedCount;
        }

        public void DeleteAll()
        {
            GetMemTable().Clear();
        }

        public virtual T FindOneByKey(T poco, bool includeRelations = true)
        {
            // SingleOrDefault throws InvalidOperationException if two stored entries share the
            // key. With no match the method returns null.
            var e = GetMemTable().SingleOrDefault(x => x.EqualsKey(poco));
            return e?.Copy<T>();
        }

        public ICollection<T> FindByKey(IEnumerable<T> primaryKeys, bool includeRelations = true)
        {
            // Keys with no match are skipped, so the result can be shorter than primaryKeys. Order
            // follows the input.
            return primaryKeys.Select(pk => FindOneByKey(pk, includeRelations)).Where(x => x != null).ToList();
        }

        public void Insert(T poco)
        {
            var table = GetMemTable();
            if (table.Any())
                CurrentId = Math.Max(CurrentId, table.Max(x => GetId(x)) + 1);
            SetId(poco, CurrentId++);
            table.Add(poco);
        }

        public int Insert(IEnumerable<T> pocos)
        {
            var count = 0;
            foreach (var poco in pocos)
            {
                Insert(poco);
                count++;
            }

            return count;
        }

        public virtual ICollection<T> ReadAll(bool includeRelations = true)
        {
            return GetMemTable().Select(x => x.Copy<T>()).ToList();
        }

        public bool Update(T poco)
        {
            var e = GetMemTable().FirstOrDefault(p => p.EqualsKey(poco));
            if (e == null)
                return false;

            ((ICopyIntoAble)poco).CopyIntoInternal(e);
            return true;
        }


        public int Update(IEnumerable<T> pocos)
        {
            // Pocos are updated in order, and only those whose Update returned true are counted.
            return pocos.Count(Update);
        }

        #region HelperFunctions

        protected static IEnumerable<T> AddCNFClauseDateTimeRangeOverlap(IEnumerable<T> pocos, Func<T, DateTime> getFrom, Func<T, DateTime> getTo, DateTime? from, bool fromInclusive, DateTime? to, bool toInclusive)
        {
            return AddCNFClauseDateTimeRangeOverlap(pocos, p => getFrom(p), false, p => getTo(p), false, from, fromInclusive, to, toInclusive);
        }
        
        protected static IEnumerable<T> AddCNFClauseDateTimeRangeOverlap(IEnumerable<T> pocos, Func<T, DateTime?> getFrom, Func<T, DateTime?> getTo, DateTime? from, bool fromInclusive, DateTime? to, bool toInclusive)
        {
            return AddCNFClauseDateTimeRangeOverlap(pocos, getFrom, true, getTo, true, from, fromInclusive, to, toInclusive);
        }

        /// <summary>
        /// Keeps rows whose range [getFrom, getTo] overlaps [from, to]: a row's start may not lie
        /// after to, and its end may not lie before from. A missing bound adds no clause. A row
        /// spanning day 1 to day 10 with from = day 10 is kept when fromInclusive is true and
        /// dropped when it is false.
        /// </summary>
        protected static IEnumerable<T> AddCNFClauseDateTimeRangeOverlap(IEnumerable<T> pocos, Func<T, DateTime?> getFrom, bool fromIsNullableColumn, Func<T, DateTime?> getTo, bool toIsNullableColumn, DateTime? from, bool fromInclusive, DateTime? to, bool toInclusive)
        {
            // This check runs at call time, while the Where filters run only when the result is
            // enumerated.
            if (from.HasValue && to.HasValue && from > to)
                throw new ArgumentException("from darf nicht nach to liegen");

            if (to.HasValue)
            {
                // A null start fails the lifted comparison. It is kept only when
                // fromIsNullableColumn marks it as open-ended; the end column is handled the same
                // way below.
                if (toInclusive)
                    pocos = pocos.Where(p => getFrom(p) <= to || (fromIsNullableColumn && !getFrom(p).HasValue));
                else
                    pocos = pocos.Where(p => getFrom(p) < to || (fromIsNullableColumn && !getFrom(p).HasValue));
            }
            if (from.HasValue)
            {
                if (fromInclusive)
                    pocos = pocos.Where(p => getTo(p) >= from || (toIsNullableColumn && !getTo(p).HasValue));
                else
                    pocos = pocos.Where(p => getTo(p) > from || (toIsNullableColumn && !getTo(p).HasValue));
            }
            return pocos;
        }

        #endregion
    }
}
