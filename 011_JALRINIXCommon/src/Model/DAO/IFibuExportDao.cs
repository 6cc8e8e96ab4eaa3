using System;
using System.Collections.Generic;
using Obleza.DB;
using Obleza.DB.DAO;
using JALRINIX.Common.Model.Poco;

namespace JALRINIX.Common.Model.DAO
{

	/// <summary>
	/// <para><see langword="interface"/> IFibuExportDao</para>
	/// </summary>
	public interface IFibuExportDao: IDataAccess<FibuExportPoco>, 
		 IQueryRangeDataAccess<FibuExportPoco>, 
		 IQueryDataAccess<FibuExportPoco>, 
		 IReadDataAccess<FibuExportPoco>, 
		 IWriteDataAccess<FibuExportPoco>, 
		 IResetData	{

		#region FindByFKey
		
		/// <summary>
		/// <para><see langword="method"/> FindByFKeyExportiertDurch</para>
		///	<list type="bullet">
		///		<item><term><b>Relation:</b></term><description>FK_HDM_FibuExport_HDM_User_Exportiert</description></item>
		/// </list>
		/// </summary>
		///
		/// <param name="foreignKey">(Reference by) exportiert von (user)</param>
		/// <param name="includeRelations"></param>
		///
		/// <returns>ICollection{FibuExportPoco}</returns>
		ICollection<FibuExportPoco> FindByFKeyExportiertDurch(UserPoco foreignKey, bool includeRelations);
		
		
		/// <summary>
		/// <para><see langword="method"/> FindByFKeyAufgehobenDurch</para>
		///	<list type="bullet">
		///		<item><term><b>Relation:</b></term><description>FK_HDM_FibuExport_HDM_User_Aufgehoben</description></item>
		/// </list>
		/// </summary>
		///
		/// <param name="foreignKey">(Reference by) aufgehoben von (user)</param>
		/// <param name="includeRelations"></param>
		///
		/// <returns>ICollection{FibuExportPoco}</returns>
		ICollection<FibuExportPoco> FindByFKeyAufgehobenDurch(UserPoco foreignKey, bool includeRelations);
		#endregion
		/// <summary>
		/// <para><see langword="method"/> FindEager</para>
		/// </summary>
		///
		/// <param name="primaryKey"></param>
		///
		/// <returns>FibuExportPoco</returns>
		FibuExportPoco FindEager(FibuExportPoco primaryKey);
		
		
		/// <summary>
		/// <para><see langword="method"/> FindAll</para>
		/// </summary>
		///
		/// <returns>List{FibuExportPoco}</returns>
		List<FibuExportPoco> FindAll();
		

		/// <summary>
		/// Diese Methode wird für die Erzeugung der Chronologischen Liste der FIBU-Daten genutzt.
		/// </summary>
		/// <param name="open"></param>
		/// <param name="von"></param>
		/// <param name="bis"></param>
		/// <returns></returns>
		List<FibuExportPoco> FindEagerWithClosedBelegeForExpectedExport(bool? open, DateTime? von, DateTime? bis);

		/// <summary>
		/// Liefert die aktuell höchste Übergabenummer.
		/// </summary>
		/// <returns></returns>
		int GetMaxNummer();
	}

}
