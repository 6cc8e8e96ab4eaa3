using System.Collections.Generic;
using Obleza.DB;
using Obleza.DB.DAO;
using JALRINIX.Common.Model.Poco;

namespace JALRINIX.Common.Model.DAO
{
	/// <summary>
	/// <para><see langword="interface"/> IBelegSummenDao</para>
	/// </summary>
	public interface IBelegSummenDao: IDataAccess<BelegSummenPoco>, 
		 IQueryRangeDataAccess<BelegSummenPoco>, 
		 IQueryDataAccess<BelegSummenPoco>, 
		 IReadDataAccess<BelegSummenPoco>, 
		 IWriteDataAccess<BelegSummenPoco>, 
		 IResetData	{

		#region FindByFKey
		
		/// <summary>
		/// <para><see langword="method"/> FindByFKeyTageslieferschein</para>
		///	<list type="bullet">
		///		<item><term><b>Relation:</b></term><description>FK_BDM_BelegSummen_BDM_BelegSummen_Tageslieferschein</description></item>
		/// </list>
		/// </summary>
		///
		/// <param name="foreignKey">(Reference by) tageslieferschein</param>
		/// <param name="includeRelations"></param>
		///
		/// <returns>ICollection{BelegSummenPoco}</returns>
		ICollection<BelegSummenPoco> FindByFKeyTageslieferschein(TageslieferscheinPoco foreignKey, bool includeRelations);
		
		
		/// <summary>
		/// <para><see langword="method"/> FindByFKeyGutschrift</para>
		///	<list type="bullet">
		///		<item><term><b>Relation:</b></term><description>FK_BDM_BelegSummen_HDM_Guthbelas</description></item>
		/// </list>
		/// </summary>
		///
		/// <param name="foreignKey">(Reference by) gutbelas</param>
		/// <param name="includeRelations"></param>
		///
		/// <returns>ICollection{BelegSummenPoco}</returns>
		ICollection<BelegSummenPoco> FindByFKeyGutschrift(GutschriftPoco foreignKey, bool includeRelations);
		
		
		/// <summary>
		/// <para><see langword="method"/> FindByFKeyRechnung</para>
		///	<list type="bullet">
		///		<item><term><b>Relation:</b></term><description>FK_BDM_BelegSummen_HDM_Rechnung</description></item>
		/// </list>
		/// </summary>
		///
		/// <param name="foreignKey">(Reference by) rechnung</param>
		/// <param name="includeRelations"></param>
		///
		/// <returns>ICollection{BelegSummenPoco}</returns>
		ICollection<BelegSummenPoco> FindByFKeyRechnung(RechnungPoco foreignKey, bool includeRelations);
		
		#endregion
	}

}
