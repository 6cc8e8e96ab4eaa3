using System;
using System.Collections.Generic;
using Obleza.DB;
using Obleza.DB.DAO;
using JALRINIX.Common.Model.Poco;
using JALRINIX.Common.Model.Data;

namespace JALRINIX.Common.Model.DAO
{

	/// <summary>
	/// <para><see langword="interface"/> IArchiveNodeDao</para>
	/// </summary>
	public interface IArchiveNodeDao: IDataAccess<ArchiveNodePoco>, 
		 IQueryRangeDataAccess<ArchiveNodePoco>, 
		 IQueryDataAccess<ArchiveNodePoco>, 
		 IReadDataAccess<ArchiveNodePoco>, 
		 IWriteDataAccess<ArchiveNodePoco>, 
		 IResetData	{

		#region FindByFKey

		/// <summary>
		/// <para><see langword="method"/> FindByFKeyParent</para>
		///	<list type="bullet">
		///		<item><term><b>Relation:</b></term><description>FK_HDM_Archive_Node_HDM_Archive_Node_Parent</description></item>
		/// </list>
		/// </summary>
		///
		/// <param name="foreignKey">(Reference by) entity/abstractnode</param>
		/// <param name="includeRelations"></param>
		///
		/// <returns>ICollection{ArchiveNodePoco}</returns>
		ICollection<ArchiveNodePoco> FindByFKeyParent(ArchiveNodePoco foreignKey, bool includeRelations);


		/// <summary>
		/// <para><see langword="method"/> FindByFKeyRekoLieferantConfig</para>
		///	<list type="bullet">
		///		<item><term><b>Relation:</b></term><description>FK_HDM_Archive_Node_HDM_EPharmGH_Lieferant_Config_Reko_Name</description></item>
		/// </list>
		/// </summary>
		///
		/// <param name="foreignKey">(Reference by) reko konfiguration für lieferanten</param>
		/// <param name="includeRelations"></param>
		///
		/// <returns>ICollection{ArchiveNodePoco}</returns>
		ICollection<ArchiveNodePoco> FindByFKeyRekoLieferantConfig(RekoLieferantConfigPoco foreignKey, bool includeRelations);



		/// <summary>
		/// <para><see langword="method"/> FindBySystemGuid</para>
		///	<list type="bullet">
		///		<item><term><b>Relation:</b></term><description>PK_HDM_Archive_Node</description></item>
		/// </list>
		/// </summary>
		///
		/// <param name="searchGuid"></param>
		ArchiveNodePoco FindBySystemGuid(Guid searchGuid);
		#endregion

		/// <summary>
		/// Load tree root for the archive tab.
		/// Note that this call not only loads the root, but all
		/// nodes in the entire tree.
		/// Children nodes reference their parent node.
		/// </summary>
		/// <returns>archive tree model</returns>
		ArchiveTreeModel LoadArchiveTree();


		/// <summary>
		/// Gibt die Entity-Typen zurück, die den übergebenen Node referenzieren.
		/// Zum Löschen von Knoten, die keine Abhängigkeiten mehr haben.
		/// </summary>
		ICollection<Type> GetEntityTypesReferencingNode(ArchiveNodePoco node);
	}

}
