using System;
using Obleza.DB;
using Obleza.DB.DAO;
using JALRINIX.Common.Model.Poco;

namespace JALRINIX.Common.Model.DAO
{
    /// <summary>
    /// <para><see langword="interface"/> IDokumentDBInfoDao</para>
    /// </summary>
    public interface IDokumentDBInfoDao : IDataAccess<DokumentDBInfoPoco>,
         IQueryRangeDataAccess<DokumentDBInfoPoco>,
         IQueryDataAccess<DokumentDBInfoPoco>,
         IReadDataAccess<DokumentDBInfoPoco>,
         IWriteDataAccess<DokumentDBInfoPoco>,
         IResetData
    {

        /// <summary>
        /// <para><see langword="method"/> FindOneByName</para>
        ///	<list type="bullet">
        ///		<item><term><b>Relation:</b></term><description>DokumentDBInfoIX</description></item>
        /// </list>
        /// </summary>
        ///
        /// <param name="name"></param>
        DokumentDBInfoPoco FindOneByName(String name);
    }
}
