using System;
using System.Collections.Generic;
using JALRINIX.Common.Model.Poco;
using Obleza.DB.DAO;

namespace JALRINIX.Common.Model.DAO
{
    /// <summary>
    /// <code>IRetoureDao</code> definiert Datenzugriffsmethoden für das Pojo <code>RetourePoco</code>.<br />
    /// Das Interface wird in der Klasse <see cref="RetoureDao"/>
    /// implementiert.
    /// <para>Internal-Types dürfen nicht im Code der Anwendung verwendet werden!<br />
    /// Diese Schnittstelle ist keine Datenbank-Schnittstelle und dient implizit nur als Unterstützung für die Verwendung der Datenbankobjekte!</para>
    /// </summary>
    public partial interface IRetoureDao : IDataAccess<RetourePoco>,
        IQueryRangeDataAccess<RetourePoco>, IQueryDataAccess<RetourePoco>, IReadDataAccess<RetourePoco>, IWriteDataAccess<RetourePoco>, IResetData
    {
        /// <summary>
        /// Sucht nach Primärschlüsseln, die in der FK-Relation <code>FK_Retoure_zu_RekoLieferant</code> stehen.
        /// </summary>
        /// <param name="foreignKey">FK.</param>
        /// <param name="includeRelations">Auffüllen von Fremdreferenzen (<code>true</code> - Relationen auffüllen).</param>
        /// <returns>Liste der gefundenen Datensätze.</returns>
        ICollection<RetourePoco> FindByFKeyRekoLieferant(ArchiveNodePoco foreignKey, bool includeRelations);

        /// <summary>
        /// Findet Wawi-Bearbeitet-Wert des Retoure-Pocos mit dem neuesten Änderungsdatum.
        /// </summary>
        /// <returns>Letztes Änderungsdatum; <c>null</c> - Keine WAR-Schein existieren.</returns>
        DateTime? FindNewestWawiBearbeitetAm();

        /// <summary>
        /// Findet eine Retoure anhand der Vorgangsnummer und der Positionsnummer.
        /// </summary>
        /// <param name="vorgangsnummer">Vorgangsnummer.</param>
        /// <param name="positionsnummer">Positionsnummer.</param>
        /// <returns>I.d.R. ein Datensatz. <c>null</c>, falls kein Datensatz gefunden wurde.</returns>
        RetourePoco FindOneByVorgangsnummerAndPositionsnummer(string vorgangsnummer, int positionsnummer);

        /// <summary>
        /// Fügt in Tx eine Retoure ein, die Positionsnummer wird inkrementiert, falls diese bereits existiert.
        /// </summary>
        /// <param name="newRetoure">WAR-Poco.</param>
        void InsertWithUniquePosNr(RetourePoco newRetoure);
    }
}
