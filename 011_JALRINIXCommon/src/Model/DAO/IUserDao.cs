using JALRINIX.Common.Model.Poco;
using Obleza.DB.DAO;

namespace JALRINIX.Common.Model.DAO
{
    /// <summary>
    /// <code>IUserDao</code> definiert Datenzugriffsmethoden für das Pojo <code>UserPoco</code>.<br />
    /// Das Interface wird in der Klasse <see cref="UserDao"/>
    /// implementiert.
    /// <para>Internal-Types dürfen nicht im Code der Anwendung verwendet werden!<br />
    /// Diese Schnittstelle ist keine Datenbank-Schnittstelle und dient implizit nur als Unterstützung für die Verwendung der Datenbankobjekte!</para>
    /// </summary>
    public partial interface IUserDao : IDataAccess<UserPoco>,
        IQueryRangeDataAccess<UserPoco>, IQueryDataAccess<UserPoco>, IReadDataAccess<UserPoco>, IWriteDataAccess<UserPoco>, IResetData
    {
        /// <summary>
        /// Findet Anwender <code>UserPoco</code> mit eindeutigem Anmeldenamen.
        /// </summary>
        /// <param name="poco"><code>UserPoco</code>-Instanz mit aufgefülltem Logon-Namen oder einfach nur der Logon-Name.<br />Es wird dabei i Übergabeparameter erwartet.</param> 
        /// <param name="includeRelations">Auffüllen von Fremdreferenzen (<code>true</code> - Relationen auffüllen).</param> 
        /// <returns>Instanz des <code>UserPoco</code>-Transferobjekt, mit dem Anmeldenamen.</returns> 
        UserPoco FindOneByLoginName(UserPoco poco, bool includeRelations = true);
    }
}
