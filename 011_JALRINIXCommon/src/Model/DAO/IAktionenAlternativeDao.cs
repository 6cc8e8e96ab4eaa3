/*
 * Data access for AktionenAlternativePoco records. It adds deleting and finding by
 * AktionenAlternativeTyp, and returns a set of group numbers.
 */
using JALRINIX.Common.Model.Poco;
using Obleza.DB.DAO;
using System.Collections.Generic;
using System.Collections.Immutable;

namespace JALRINIX.Common.Model.DAO
{
    public interface IAktionenAlternativeDao : IDataAccess<AktionenAlternativePoco>
    {
        int DeleteWithTyp(AktionenAlternativeTyp typ);
        List<AktionenAlternativePoco> FindByTyp(AktionenAlternativeTyp typ);
        ImmutableHashSet<int> GetGroups();
    }
}
