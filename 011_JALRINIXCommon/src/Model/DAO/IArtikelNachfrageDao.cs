using System.Collections.Generic;
using Obleza.DB;
using Obleza.DB.DAO;
using JALRINIX.Common.Model.Poco;

namespace JALRINIX.Common.Model.DAO
{
	/// <summary>
	/// <para><see langword="interface"/> IArtikelNachfrageDao</para>
	/// </summary>
	public interface IArtikelNachfrageDao: IDataAccess<ArtikelNachfragePoco>, 
		 IQueryRangeDataAccess<ArtikelNachfragePoco>, 
		 IQueryDataAccess<ArtikelNachfragePoco>, 
		 IReadDataAccess<ArtikelNachfragePoco>, 
		 IWriteDataAccess<ArtikelNachfragePoco>, 
		 IResetData	{

		#region FindByFKey
		
		/// <summary>
		/// <para><see langword="method"/> FindByFKeyKopf</para>
		///	<list type="bullet">
		///		<item><term><b>Relation:</b></term><description>FK_HDM_Artikel_Nachfrage_HDM_Rückstands_Kopf</description></item>
		/// </list>
		/// </summary>
		///
		/// <param name="foreignKey">(Reference by) rückstandskopf-Rückstände</param>
		/// <param name="includeRelations"></param>
		///
		/// <returns>ICollection{ArtikelNachfragePoco}</returns>
		ICollection<ArtikelNachfragePoco> FindByFKeyKopf(RueckstandKopfPoco foreignKey, bool includeRelations);
		
		#endregion
	}

}
