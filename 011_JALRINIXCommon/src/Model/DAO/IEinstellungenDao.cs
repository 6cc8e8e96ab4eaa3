using Obleza.DB;
using Obleza.DB.DAO;
using JALRINIX.Common.Model.Poco;

namespace JALRINIX.Common.Model.DAO
{
	/// <summary>
	/// <para><see langword="interface"/> IEinstellungenDao</para>
	/// </summary>
	public interface IEinstellungenDao: IDataAccess<EinstellungenPoco>, 
		 IQueryRangeDataAccess<EinstellungenPoco>, 
		 IQueryDataAccess<EinstellungenPoco>, 
		 IReadDataAccess<EinstellungenPoco>, 
		 IWriteDataAccess<EinstellungenPoco>, 
		 IResetData	{

		
		/// <summary>
		/// Liefert den ersten Einstellungen-Datensatz.
		/// </summary>
		EinstellungenPoco GetFirst();

		/// <summary>
		/// Liefert den ersten Einstellungen-Datensatz für die Wiederherstellung.
		/// </summary>
		EinstellungenPoco GetFirstRestore();
	}

}
