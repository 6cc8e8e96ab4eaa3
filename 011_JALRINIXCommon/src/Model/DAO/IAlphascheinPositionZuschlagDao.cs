using System;
using System.Collections.Generic;
using Obleza.DB;
using Obleza.DB.DAO;
using JALRINIX.Common.Model.Poco;

namespace JALRINIX.Common.Model.DAO
{

	/// <summary>
	/// <para><see langword="interface"/> IAlphascheinPositionZuschlagDao</para>
	/// </summary>
	public interface IAlphascheinPositionZuschlagDao: IDataAccess<AlphascheinPositionZuschlagPoco>, 
		 IQueryRangeDataAccess<AlphascheinPositionZuschlagPoco>, 
		 IQueryDataAccess<AlphascheinPositionZuschlagPoco>, 
		 IReadDataAccess<AlphascheinPositionZuschlagPoco>, 
		 IWriteDataAccess<AlphascheinPositionZuschlagPoco>, 
		 IResetData	{

		#region FindByFKey
		
		/// <summary>
		/// <para><see langword="method"/> FindByFKeyPosition</para>
		///	<list type="bullet">
		///		<item><term><b>Relation:</b></term><description>FK_M_AlphaPosZuschlag_AlphaPos</description></item>
		/// </list>
		/// </summary>
		///
		/// <param name="foreignKey">(Reference by) Alphaschein-position</param>
		/// <param name="includeRelations"></param>
		///
		/// <returns>ICollection{AlphascheinPositionZuschlagPoco}</returns>
		ICollection<AlphascheinPositionZuschlagPoco> FindByFKeyPosition(AlphascheinPositionPoco foreignKey, bool includeRelations = true);
		
		
		/// <summary>
		/// <para><see langword="method"/> FindByFKeyFreigegebenDurch</para>
		///	<list type="bullet">
		///		<item><term><b>Relation:</b></term><description>FK_HDM_User_M_AlphaPosZuschlag_Freigegeben</description></item>
		/// </list>
		/// </summary>
		///
		/// <param name="foreignKey">(Reference by) benutzer</param>
		/// <param name="includeRelations"></param>
		///
		/// <returns>ICollection{AlphascheinPositionZuschlagPoco}</returns>
		ICollection<AlphascheinPositionZuschlagPoco> FindByFKeyFreigegebenDurch(UserPoco foreignKey, bool includeRelations);
		
		#endregion
		/// <summary>
		/// <para><see langword="method"/> UpdateFreigabe</para>
		/// </summary>
		///
		/// <param name="alphascheinZuschlagToUpdate"></param>
		/// <param name="freigabeDatum"></param>
		/// <param name="freigegebenDurch"></param>
		///
		void UpdateFreigabe(List<AlphascheinPositionZuschlagPoco> alphascheinZuschlagToUpdate, DateTime? freigabeDatum, UserPoco freigegebenDurch);
		
	}

}
