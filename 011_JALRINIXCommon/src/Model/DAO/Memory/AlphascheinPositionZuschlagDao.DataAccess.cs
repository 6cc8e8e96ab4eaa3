using System;
using System.Collections.Generic;
using System.Linq;
using QUAVABEX.DataModel;
using JALRINIX.Common.Model.Poco;

namespace JALRINIX.Common.Model.DAO.Memory
{
    /// <summary>
    /// Data access members of the in-memory AlphascheinPositionZuschlagDao over the shared memory source; reads return
    /// copies, writes change the stored records.
    /// </summary>
    public partial class AlphascheinPositionZuschlagDao
    {
        public ICollection<AlphascheinPositionZuschlagPoco> FindByFKeyFreigegebenDurch(UserPoco foreignKey, bool includeRelations)
        {
            return _memorySource.AlphascheinPositionZuschlagPocos.Where(x => x.FreigegebenDurch != null && x.FreigegebenDurch.EqualsKey(foreignKey)).Select(x => x.Copy()).ToList();
        }

        public ICollection<AlphascheinPositionZuschlagPoco> FindByFKeyPosition(AlphascheinPositionPoco foreignKey, bool includeRelations)
        {
            return _memorySource.AlphascheinPositionZuschlagPocos.Where(x => x.Position != null && x.Position.EqualsKey(foreignKey)).Select(x => x.Copy()).ToList();
        }

        public AlphascheinPositionZuschlagPoco FindOneByKey(AlphascheinPositionZuschlagPoco poco, bool includeRelations = true)
        {
            return _memorySource.AlphascheinPositionZuschlagPocos.SingleOrDefault(x => x.EqualsKey(poco))?.Copy();
        }

        public ICollection<AlphascheinPositionZuschlagPoco> FindByKey(IEnumerable<AlphascheinPositionZuschlagPoco> primaryKeys, bool includeRelations = true)
        {
            return primaryKeys.Select(pk => _memorySource.AlphascheinPositionZuschlagPocos.SingleOrDefault(x => x.EqualsKey(pk))?.Copy()).Where(x => x != null).ToList();
        }

        public ICollection<AlphascheinPositionZuschlagPoco> ReadAll(bool includeRelations = true)
        {
            return _memorySource.AlphascheinPositionZuschlagPocos.Select(x => x.Copy()).ToList();
        }

        public void DeleteAll()
        {
            _memorySource.AlphascheinPositionZuschlagPocos.Clear();
        }

        public void Insert(AlphascheinPositionZuschlagPoco poco)
        {
            // Next id is one past the highest stored id, starting at 1.
            poco.Id = (_memorySource.AlphascheinPositionZuschlagPocos.Any() ? _memorySource.AlphascheinPositionZuschlagPocos.Max(x => x.Id) : 0) + 1;
            _memorySource.AlphascheinPositionZuschlagPocos.Add(poco);
        }

        public bool Update(AlphascheinPositionZuschlagPoco poco)
        {
            var origPoco = _memorySource.AlphascheinPositionZuschlagPocos.FirstOrDefault(p => p.EqualsKey(poco));
            if (origPoco == null)
                return false;
            poco.CopyIntoInternal(origPoco);
            return true;
        }

        public void UpdateFreigabe(List<AlphascheinPositionZuschlagPoco> alphascheinZuschlagToUpdate, DateTime? freigabeDatum, UserPoco freigegebenDurch)
        {
            foreach (var zuschlag in alphascheinZuschlagToUpdate)
            {
                zuschlag.FreigegebenAm = freigabeDatum;
                zuschlag.FreigegebenDurch = freigegebenDurch;
            }

            Update(alphascheinZuschlagToUpdate);
        }
    }
}
