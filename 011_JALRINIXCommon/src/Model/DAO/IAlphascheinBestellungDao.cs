/*
 * Data access for AlphascheinBestellungPoco records. Its one added lookup returns the orders that
 * belong to a given AlphascheinPoco head.
 */
using Obleza.DB.DAO;
using JALRINIX.Common.Model.Poco;
using System.Collections.Generic;

namespace JALRINIX.Common.Model.DAO
{
	public interface IAlphascheinBestellungDao
        : IDataAccess<AlphascheinBestellungPoco>
    {
        /// <summary>
        /// Liefert alle Bestellungen eines Alphascheins(kopf).
        /// </summary>
        ICollection<AlphascheinBestellungPoco> FindByFKeyKopf(AlphascheinPoco foreignKey, bool includeRelations);
    }
}
