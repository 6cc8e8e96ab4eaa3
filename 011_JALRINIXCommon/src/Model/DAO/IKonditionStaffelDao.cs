using System.Collections.Generic;
using Obleza.DB;
using Obleza.DB.DAO;
using JALRINIX.Common.Model.Poco;

namespace JALRINIX.Common.Model.DAO
{
    /// <summary>
    /// <para><see langword="interface"/> IKonditionStaffelDao</para>
    /// </summary>
    public interface IKonditionStaffelDao : IDataAccess<KonditionStaffelPoco>,
         IQueryRangeDataAccess<KonditionStaffelPoco>,
         IQueryDataAccess<KonditionStaffelPoco>,
         IReadDataAccess<KonditionStaffelPoco>,
         IWriteDataAccess<KonditionStaffelPoco>,
         IResetData
    {

        #region FindByFKey

        /// <summary>
        /// <para><see langword="method"/> FindByFKeyZuKPKondition</para>
        ///	<list type="bullet">
        ///		<item><term><b>Relation:</b></term><description>FK_BDM_KondStaffel_BDM_KondDefinition_KP</description></item>
        /// </list>
        /// </summary>
        ///
        /// <param name="foreignKey">(Reference by) zu KP-Kondition</param>
        /// <param name="includeRelations"></param>
        ///
        /// <returns>ICollection{KonditionStaffelPoco}</returns>
        ICollection<KonditionStaffelPoco> FindByFKeyZuKPKondition(KonditionPoco foreignKey, bool includeRelations);


        /// <summary>
        /// <para><see langword="method"/> FindByFKeyZuMGKondition</para>
        ///	<list type="bullet">
        ///		<item><term><b>Relation:</b></term><description>FK_BDM_KondStaffel_BDM_KondDefinition_MG</description></item>
        /// </list>
        /// </summary>
        ///
        /// <param name="foreignKey">(Reference by) zu MG-Kondition</param>
        /// <param name="includeRelations"></param>
        ///
        /// <returns>ICollection{KonditionStaffelPoco}</returns>
        ICollection<KonditionStaffelPoco> FindByFKeyZuMGKondition(KonditionPoco foreignKey, bool includeRelations);


        /// <summary>
        /// <para><see langword="method"/> FindByFKeyZuAktionenSession</para>
        ///	<list type="bullet">
        ///		<item><term><b>Relation:</b></term><description>FK_BDM_KondStaffel_HDM_Aktionen_Session</description></item>
        /// </list>
        /// </summary>
        ///
        /// <param name="foreignKey">(Reference by) fk zum aktionsscript</param>
        /// <param name="includeRelations"></param>
        ///
        /// <returns>ICollection{KonditionStaffelPoco}</returns>
        ICollection<KonditionStaffelPoco> FindByFKeyZuAktionenSession(AktionenSessionPoco foreignKey, bool includeRelations = true);

        #endregion

        #region DeleteByFKey

        /// <summary>
        /// <para><see langword="method"/> DeleteByFKeyZuAktionenSession</para>
        /// <list type="bullet">
        ///		<item><term><b>Relation:</b></term><description>FK_BDM_KondStaffel_HDM_Aktionen_Session</description></item>
        /// </list>
        /// </summary>
        ///
        /// <param name="foreignKey">(Delete Reference by) fk zum aktionsscript</param>
        int DeleteByFKeyZuAktionenSession(AktionenSessionPoco foreignKey);
        #endregion
    }
}
