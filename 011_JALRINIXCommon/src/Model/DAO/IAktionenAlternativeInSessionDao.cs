using System.Collections.Generic;
using Obleza.DB.DAO;
using JALRINIX.Common.Model.Poco;

namespace JALRINIX.Common.Model.DAO
{
	/// <summary>
	/// The alternatives shown here belong to one session.
	/// </summary>
	public interface IAktionenAlternativeInSessionDao
        : IDataAccess<AktionenAlternativeInSessionPoco>
    {
        /// <summary>
        /// Liefert alle Alternativs einer AIS.
        /// </summary>
        ICollection<AktionenAlternativeInSessionPoco> FindByFKeyZuAktionenSession(AktionenSessionPoco foreignKey, bool includeRelations);
        /// <summary>
        /// Alle Alternativs einer AIS löschen.
        /// </summary>
        int DeleteByFKeyZuAktionenSession(AktionenSessionPoco foreignKey);
    }
}
