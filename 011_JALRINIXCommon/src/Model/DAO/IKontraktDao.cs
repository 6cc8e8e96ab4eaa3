using System.Collections.Generic;
using Obleza.DB;
using Obleza.DB.DAO;
using JALRINIX.Common.Model.Poco;

namespace JALRINIX.Common.Model.DAO
{
    /// <summary>
    /// <para><see langword="interface"/> IKontraktDao</para>
    /// </summary>
    public interface IKontraktDao : IDataAccess<KontraktPoco>,
         IQueryRangeDataAccess<KontraktPoco>,
         IQueryDataAccess<KontraktPoco>,
         IReadDataAccess<KontraktPoco>,
         IWriteDataAccess<KontraktPoco>,
         IResetData
    {

        #region FindByFKey

        /// <summary>
        /// <para><see langword="method"/> FindByFKeyZuAktionenSession</para>
        ///	<list type="bullet">
        ///		<item><term><b>Relation:</b></term><description>FK_BDM_Kontrakt_HDM_Aktionen_Session</description></item>
        /// </list>
        /// </summary>
        ///
        /// <param name="foreignKey">(Reference by) aktionen-session</param>
        /// <param name="includeRelations"></param>
        ///
        /// <returns>ICollection{KontraktPoco}</returns>
        ICollection<KontraktPoco> FindByFKeyZuAktionenSession(AktionenSessionPoco foreignKey, bool includeRelations = true);

        #endregion

        #region DeleteByFKey

        /// <summary>
        /// <para><see langword="method"/> DeleteByFKeyZuAktionenSession</para>
        ///	<list type="bullet">
        ///		<item><term><b>Relation:</b></term><description>FK_BDM_Kontrakt_HDM_Aktionen_Session</description></item>
        /// </list>
        /// </summary>
        ///
        /// <param name="foreignKey">(Delete reference by) aktionen-session</param>
        int DeleteByFKeyZuAktionenSession(AktionenSessionPoco foreignKey);

        #endregion
    }
}
