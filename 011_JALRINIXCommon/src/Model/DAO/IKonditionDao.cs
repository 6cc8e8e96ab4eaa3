using System.Collections.Generic;
using Obleza.DB;
using Obleza.DB.DAO;
using JALRINIX.Common.Model.Poco;

namespace JALRINIX.Common.Model.DAO
{
    /// <summary>
    /// <para><see langword="interface"/> IKonditionDao</para>
    /// </summary>
    public interface IKonditionDao : IDataAccess<KonditionPoco>,
         IQueryRangeDataAccess<KonditionPoco>,
         IQueryDataAccess<KonditionPoco>,
         IReadDataAccess<KonditionPoco>,
         IWriteDataAccess<KonditionPoco>,
         IResetData
    {

        #region FindByFKey

        /// <summary>
        /// <para><see langword="method"/> FindByFKeyZuKontraktPosition</para>
        ///	<list type="bullet">
        ///		<item><term><b>Relation:</b></term><description>FK_BDM_KondDefinition_HDM_KontraktPosition</description></item>
        /// </list>
        /// </summary>
        ///
        /// <param name="foreignKey">(Reference by) kontrakt-position</param>
        /// <param name="includeRelations"></param>
        ///
        /// <returns>ICollection{KonditionPoco}</returns>
        ICollection<KonditionPoco> FindByFKeyZuKontraktPosition(KontraktPositionPoco foreignKey, bool includeRelations);


        /// <summary>
        /// <para><see langword="method"/> FindByFKeyZuMischgruppe</para>
        ///	<list type="bullet">
        ///		<item><term><b>Relation:</b></term><description>FK_BDM_KondDefinition_HDM_Mischgruppe</description></item>
        /// </list>
        /// </summary>
        ///
        /// <param name="foreignKey">(Reference by) mischgruppe</param>
        /// <param name="includeRelations"></param>
        ///
        /// <returns>ICollection{KonditionPoco}</returns>
        ICollection<KonditionPoco> FindByFKeyZuMischgruppe(MischgruppePoco foreignKey, bool includeRelations);


        /// <summary>
        /// <para><see langword="method"/> FindByFKeyZuAktionenSession</para>
        ///	<list type="bullet">
        ///		<item><term><b>Relation:</b></term><description>FK_BDM_KondDefinition_HDM_Aktionen_Session</description></item>
        /// </list>
        /// </summary>
        ///
        /// <param name="foreignKey">(Reference by) aktionen-session</param>
        /// <param name="includeRelations"></param>
        ///
        /// <returns>ICollection{KonditionPoco}</returns>
        ICollection<KonditionPoco> FindByFKeyZuAktionenSession(AktionenSessionPoco foreignKey, bool includeRelations = true);

        #endregion

        #region DeleteByFKey

        /// <summary>
        /// <para><see langword="method"/> DeleteByFKeyZuAktionenSession</para>
        ///	<list type="bullet">
        ///		<item><term><b>Relation:</b></term><description>FK_BDM_KondDefinition_HDM_Aktionen_Session</description></item>
        /// </list>
        /// </summary>
        ///
        /// <param name="foreignKey">(Delete Reference by) aktionen-session</param>
        int DeleteByFKeyZuAktionenSession(AktionenSessionPoco foreignKey);

        #endregion
    }
}
