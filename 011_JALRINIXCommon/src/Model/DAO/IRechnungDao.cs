using System;
using System.Collections.Generic;
using JALRINIX.Common.Model.Poco;
using Obleza.DB.DAO;

namespace JALRINIX.Common.Model.DAO
{
    /// <summary>
    /// <code>IRechnungDao</code> definiert Datenzugriffsmethoden für das Pojo <code>RechnungPoco</code>.<br />
    /// Das Interface wird in der Klasse <see cref="RechnungDao"/>
    /// implementiert.
    /// <para>Internal-Types dürfen nicht im Code der Anwendung verwendet werden!<br />
    /// Diese Schnittstelle ist keine Datenbank-Schnittstelle und dient implizit nur als Unterstützung für die Verwendung der Datenbankobjekte!</para>
    /// </summary>
    public partial interface IRechnungDao : IDataAccess<RechnungPoco>,
        IQueryRangeDataAccess<RechnungPoco>, IQueryDataAccess<RechnungPoco>, IReadDataAccess<RechnungPoco>, IWriteDataAccess<RechnungPoco>, IResetData
    {
        /// <summary>
        /// Sucht nach Primärschlüsseln, die in der FK-Relation <code>FK_Rechnung_zuVertriebsw</code> stehen.
        /// </summary>
        /// <param name="foreignKey">FK.</param>
        /// <param name="includeRelations">Auffüllen von Fremdreferenzen (<code>true</code> - Relationen auffüllen).</param>
        /// <returns>Liste der gefundenen Datensätze.</returns>
        ICollection<RechnungPoco> FindByFKeyVertriebsweg(VertriebswegPoco foreignKey, bool includeRelations);

        /// <summary>
        /// Sucht nach Primärschlüsseln, die in der FK-Relation <code>FK_Rg_user_freigegebenDurch</code> stehen.
        /// </summary>
        /// <param name="foreignKey">FK.</param>
        /// <param name="includeRelations">Auffüllen von Fremdreferenzen (<code>true</code> - Relationen auffüllen).</param>
        /// <returns>Liste der gefundenen Datensätze.</returns>
        ICollection<RechnungPoco> FindByFKeyFreigegebenDurch(UserPoco foreignKey, bool includeRelations);        

        /// <summary>
        /// Sucht nach Primärschlüsseln, die in der FK-Relation <code>FK_Rg_Tl_sind_freigegeben</code> stehen.
        /// </summary>
        /// <param name="foreignKey">FK.</param>
        /// <param name="includeRelations">Auffüllen von Fremdreferenzen (<code>true</code> - Relationen auffüllen).</param>
        /// <returns>Liste der gefundenen Datensätze.</returns>
        ICollection<RechnungPoco> FindByFKeyTageslieferscheinFreigabeAufgehoben(TageslieferscheinPoco foreignKey, bool includeRelations);        

        /// <summary>
        /// Sucht nach Primärschlüsseln, die in der FK-Relation <code>FK_Rg_Gu_sind_freigegeben</code> stehen.
        /// </summary>
        /// <param name="foreignKey">FK.</param>
        /// <param name="includeRelations">Auffüllen von Fremdreferenzen (<code>true</code> - Relationen auffüllen).</param>
        /// <returns>Liste der gefundenen Datensätze.</returns>
        ICollection<RechnungPoco> FindByFKeyGutschriftFreigabeAufgehoben(GutschriftPoco foreignKey, bool includeRelations);        

        /// <summary>
        /// Sucht nach Primärschlüsseln, die in der FK-Relation <code>FK_Rg_Rg_Storno2Rg</code> stehen.
        /// </summary>
        /// <param name="foreignKey">FK.</param>
        /// <param name="includeRelations">Auffüllen von Fremdreferenzen (<code>true</code> - Relationen auffüllen).</param>
        /// <returns>Liste der gefundenen Datensätze.</returns>
        ICollection<RechnungPoco> FindByFKeyStornoVonRechnung(RechnungPoco foreignKey, bool includeRelations);

        /// <summary>
        /// Sucht nach Primärschlüsseln, die in der FK-Relation <code>FK_Rechnung_RekoLieferant</code> stehen.
        /// </summary>
        /// <param name="foreignKey">FK.</param>
        /// <param name="includeRelations">Auffüllen von Fremdreferenzen (<code>true</code> - Relationen auffüllen).</param>
        /// <returns>Liste der gefundenen Datensätze.</returns>
        ICollection<RechnungPoco> FindByFKeyRekoLieferant(ArchiveNodePoco foreignKey, bool includeRelations);

        /// <summary>
        /// Findet Rechnungen eagerly, inkl. Rechnungspositionen.
        /// </summary>
        /// <param name="rekoLieferant">Reko-Lieferant.</param>
        /// <param name="typen">Erlaubte Rechnungstypen.</param>
        /// <param name="freigegeben">Nur freigegebene (<c>true</c>) oder wartende Rechnungen (<c>false</c>); <c>null</c> - freigegebene und wartende.</param>
        /// <param name="von">Von-Datum des Belegdatums (inkl.).</param>
        /// <param name="bis">Bis-Datum des Belegdatums (exkl.).</param>
        /// <param name="nurMitDifferenzen">Nur mit Differenzen (<c>true</c>) oder nur ohne Differenzen (<c>false</c>); <c>null</c> - alle.</param>
        /// <returns>Liste der gefundenen Rechnungen.</returns>
        ICollection<RechnungPoco> FindEager(ArchiveNodePoco rekoLieferant, RechnungTyp[] typen, bool? freigegeben, DateTime? von, DateTime? bis, bool? nurMitDifferenzen);

        /// <summary>
        /// Findet Rechnungen eagerly nach Primärschlüssel, inkl. Rechnungspositionen.
        /// </summary>
        /// <param name="primaryKey">Primärschlüssel-Poco; wird nicht mit einer neueren Instanz ersetzt.</param>
        /// <returns>Rechnungs-Poco mit Abhängigkeiten; <code>null</code>, falls Primärschlüssel nicht passendw Datensatz liefert (z.B. wenn Anwender schnell war und der Datensatz bereits verarbeitet wurde).</returns>
        RechnungPoco FindEager(RechnungPoco primaryKey);

        /// <summary>
        /// Findet Rechnungen eager für eine Menge von Primärschlüsseln.
        /// </summary>
        /// <param name="primaryKeys">Primärschlüssel-Pocos; die Instanzen werden nicht von der Funktion verändert.</param>
        /// <returns>Menge von Rechnungs-Pocos mit Abhängigkeiten.</returns>
        ICollection<RechnungPoco> FindEager(ICollection<RechnungPoco> primaryKeys);

        /// <summary>
        /// Sucht Rechnungen nach der Belegnummer. Belegnummer i.d.R. nur eindeutig innerhalb eines Vertriebswegs.
        /// Durchsucht alle Vertriebswege, falls RG-Parameter <code>null</code> ist.
        /// </summary>
        /// <param name="belegnummer">Belegnummer.</param>
        /// <param name="typen">Erlaubte Rechnungstypen.</param>
        /// <param name="rekoLieferant">Lieferant (optional verwendbar).</param>
        /// <param name="von">Datum von (optional verwendbar).</param>
        /// <param name="bis">Datum bis (optional verwendbar).</param>
        /// <returns>Rechungen.</returns>
        ICollection<RechnungPoco> FindByBelegnummer(string belegnummer, RechnungTyp[] typen, ArchiveNodePoco rekoLieferant = null, DateTime? von = null, DateTime? bis = null);

        /// <summary>
        /// Findet Rechnungen (Primärschlüssel) und freizugebende Nummern (nicht markierte TLs, bzw. zugehörige TL).
        /// </summary>
        /// <param name="primaryKeys">Primärschlüssel.</param>
        /// /// <param name="includeStorno">Bezug wird auf Stornos ausgeweitet (<c>true</c> - mit Stornos als Freigabeobjekt berücksichtigen).</param>
        /// <returns>Freigegebene Belegnummern.</returns>
        (ICollection<RechnungPoco> keys, ICollection<int> freigegebeneNummern) FindKeysSammelfreigabe(ICollection<RechnungPoco> primaryKeys, bool includeStorno = true);

        /// <summary>
        /// Findet Rechnungen für eine Menge von freigegebenen Nummern.
        /// </summary>
        /// <param name="freigegebenNummern">Freigegebene Nummern.</param>
        /// <returns>Rechnungen; nach Belegnummer absteigend.</returns>
        ICollection<RechnungPoco> FindKeysFreigegebenNummern(ICollection<int> freigegebenNummern);

        /// <summary>
        /// Liefert die aktuelle Anzahl der Rechnungen gruppiert nach reko-Lieferant/Typ.
        /// </summary>
        /// <param name="rekoLieferant">Reko-Lieferant.</param>
        /// <param name="typen">Erlaubte Rechnungstypen.</param>
        /// <param name="freigegeben">Nur freigegebene (<c>true</c>) oder wartende Rechnungen (<c>false</c>); <c>null</c> - freigegebene und wartende.</param>
        /// <param name="von">Von-Datum des Belegdatums (inkl.).</param>
        /// <param name="bis">Bis-Datum des Belegdatums (exkl.).</param>
        /// <returns>Anazhl der Rechnungen in der Kombination Reko-Lieferant und Typ.</returns>
        ICollection<(ArchiveNodePoco rekoLieferant, RechnungTyp typ, int anzahl)> Count(ArchiveNodePoco rekoLieferant, RechnungTyp[] typen, bool? freigegeben, DateTime? von = null, DateTime? bis = null);
    }
}
