using System;
using System.Collections.Generic;
using JALRINIX.Common.Model.Poco;
using Obleza.DB.DAO;

namespace JALRINIX.Common.Model.DAO
{
    /// <summary>
    /// <code>ITageslieferscheinDao</code> definiert Datenzugriffsmethoden für das Pojo <code>TageslieferscheinPoco</code>.<br />
    /// Das Interface wird in der Klasse <see cref="TageslieferscheinDao"/>
    /// implementiert.
    /// <para>Internal-Types dürfen nicht im Code der Anwendung verwendet werden!<br />
    /// Diese Schnittstelle ist keine Datenbank-Schnittstelle und dient implizit nur als Unterstützung für die Verwendung der Datenbankobjekte!</para>
    /// </summary>
    public partial interface ITageslieferscheinDao : IDataAccess<TageslieferscheinPoco>,
        IQueryRangeDataAccess<TageslieferscheinPoco>, IQueryDataAccess<TageslieferscheinPoco>, IReadDataAccess<TageslieferscheinPoco>, IWriteDataAccess<TageslieferscheinPoco>, IResetData
    {
        /// <summary>
        /// Sucht nach Primärschlüsseln, die in der FK-Relation <code>FK_Tl_Vertriebsweg</code> stehen.
        /// </summary>
        /// <param name="foreignKey">FK.</param>
        /// <param name="includeRelations">Auffüllen von Fremdreferenzen (<code>true</code> - Relationen auffüllen).</param>
        /// <returns>Liste der gefundenen Datensätze.</returns>
        ICollection<TageslieferscheinPoco> FindByFKeyVertriebsweg(VertriebswegPoco foreignKey, bool includeRelations);

        /// <summary>
        /// Sucht nach Primärschlüsseln, die in der FK-Relation <code>FK_Tl_user_freigegebenDurch</code> stehen.
        /// </summary>
        /// <param name="foreignKey">FK.</param>
        /// <param name="includeRelations">Auffüllen von Fremdreferenzen (<code>true</code> - Relationen auffüllen).</param>
        /// <returns>Liste der gefundenen Datensätze.</returns>
        ICollection<TageslieferscheinPoco> FindByFKeyFreigegebenDurch(UserPoco foreignKey, bool includeRelations);        

        /// <summary>
        /// Sucht nach Primärschlüsseln, die in der FK-Relation <code>FK_Tl_Rg_sindFreigeg</code> stehen.
        /// </summary>
        /// <param name="foreignKey">FK.</param>
        /// <param name="includeRelations">Auffüllen von Fremdreferenzen (<code>true</code> - Relationen auffüllen).</param>
        /// <returns>Liste der gefundenen Datensätze.</returns>
        ICollection<TageslieferscheinPoco> FindByFKeyKopf(RechnungPoco foreignKey, bool includeRelations);

        /// <summary>
        /// Sucht nach Primärschlüsseln, die in der FK-Relation <code>FK_Tl_AS_sindFreigeg</code> stehen.
        /// </summary>
        /// <param name="foreignKey">FK.</param>
        /// <param name="includeRelations">Auffüllen von Fremdreferenzen (<code>true</code> - Relationen auffüllen).</param>
        /// <returns>Liste der gefundenen Datensätze.</returns>
        ICollection<TageslieferscheinPoco> FindByFKeyAlphascheinFreigabeAufgehoben(AlphascheinPoco foreignKey, bool includeRelations);        

        /// <summary>
        /// Sucht nach Primärschlüsseln, die in der FK-Relation <code>FK_Tl_Tl_Storno2Tl</code> stehen.
        /// </summary>
        /// <param name="foreignKey">FK.</param>
        /// <param name="includeRelations">Auffüllen von Fremdreferenzen (<code>true</code> - Relationen auffüllen).</param>
        /// <returns>Liste der gefundenen Datensätze.</returns>
        ICollection<TageslieferscheinPoco> FindByFKeyTageslieferscheinFreigabeAufgehoben(TageslieferscheinPoco foreignKey, bool includeRelations);        

        /// <summary>
        /// Sucht nach Primärschlüsseln, die in der FK-Relation <code>FK_Tl_Tl_Storno2Tl</code> stehen.
        /// </summary>
        /// <param name="foreignKey">FK.</param>
        /// <param name="includeRelations">Auffüllen von Fremdreferenzen (<code>true</code> - Relationen auffüllen).</param>
        /// <returns>Liste der gefundenen Datensätze.</returns>
        ICollection<TageslieferscheinPoco> FindByFKeyStornoVonTageslieferschein(TageslieferscheinPoco foreignKey, bool includeRelations);

        /// <summary>
        /// Sucht nach Primärschlüsseln, die in der FK-Relation <code>FK_Tl_RekoLieferant</code> stehen.
        /// </summary>
        /// <param name="foreignKey">FK.</param>
        /// <param name="includeRelations">Auffüllen von Fremdreferenzen (<code>true</code> - Relationen auffüllen).</param>
        /// <returns>Liste der gefundenen Datensätze.</returns>
        ICollection<TageslieferscheinPoco> FindByFKeyRekoLieferant(ArchiveNodePoco foreignKey, bool includeRelations);

        /// <summary>
        /// Findet Tageslieferscheine eagerly, inkl. Rechnungspositionen.
        /// </summary>
        /// <param name="rekoLieferant">Reko-Lieferant.</param>
        /// <param name="typen">Erlaubte Tageslieferscheintypen.</param>
        /// <param name="freigegeben">Nur freigegebene (<c>true</c>) oder wartende Tageslieferscheine (<c>false</c>); <c>null</c> - freigegebene und wartende.</param>
        /// <param name="von">Von-Datum des Belegdatums (inkl.).</param>
        /// <param name="bis">Bis-Datum des Belegdatums (exkl.).</param>
        /// <param name="nurMitDifferenzen">Nur mit Differenzen (<c>true</c>) oder nur ohne Differenzen (<c>false</c>); <c>null</c> - alle.</param>
        /// <returns>Liste der gefundenen Tageslieferscheine.</returns>
        ICollection<TageslieferscheinPoco> FindEager(ArchiveNodePoco rekoLieferant, TageslieferscheinTyp[] typen, bool? freigegeben, DateTime? von = null, DateTime? bis = null, bool? nurMitDifferenzen = null);

        /// <summary>
        /// Findet Tageslieferscheine eagerly nach Primärschlüssel, inkl. Rechnungspositionen.
        /// </summary>
        /// <param name="primaryKey">Primärschlüssel-Poco; wird nicht mit einer neueren Instanz ersetzt.</param>
        /// <returns>Tageslieferschein-Poco mit Abhängigkeiten; <code>null</code>, falls Primärschlüssel nicht passendw Datensatz liefert (z.B. wenn Anwender schnell war und der Datensatz bereits verarbeitet wurde).</returns>
        TageslieferscheinPoco FindEager(TageslieferscheinPoco primaryKey);

        /// <summary>
        /// Findet Tageslieferscheine eager für eine Menge von Primärschlüsseln.
        /// </summary>
        /// <param name="primaryKeys">Primärschlüssel-Pocos; die Instanzen werden nicht von der Funktion verändert.</param>
        /// <returns>Menge von Tageslieferschein-Pocos mit Abhängigkeiten.</returns>
        ICollection<TageslieferscheinPoco> FindEager(ICollection<TageslieferscheinPoco> primaryKeys);

        /// <summary>
        /// Sucht Tageslieferscheine nach der Belegnummer. Belegnummer i.d.R. nur eindeutig innerhalb eines Vertriebswegs.
        /// Durchsucht alle Vertriebswege, falls TL-Parameter <code>null</code> ist.
        /// </summary>
        /// <param name="belegnummer">Belegnummer.</param>
        /// <param name="typen">Erlaubte Tageslieferscheintypen.</param>
        /// <param name="rekoLieferant">Lieferant (optional verwendbar).</param>
        /// <param name="von">Datum von (optional verwendbar).</param>
        /// <param name="bis">Datum bis (optional verwendbar).</param>
        /// <returns>Tageslieferscheine.</returns>
        ICollection<TageslieferscheinPoco> FindByBelegnummer(string belegnummer, TageslieferscheinTyp[] typen, ArchiveNodePoco rekoLieferant = null, DateTime? von = null, DateTime? bis = null);

        /// <summary>
        /// Findet Tageslieferscheine (Primärschlüssel) und freizugebende Nummern (nicht markierte TLs, bzw. zugehörige TL).
        /// </summary>
        /// <param name="primaryKeys">Primärschlüssel.</param>
        /// /// <param name="includeStorno">Bezug wird auf Stornos ausgeweitet (<c>true</c> - mit Stornos als Freigabeobjekt berücksichtigen).</param>
        /// <returns>Freigegebene Belegnummern.</returns>
        (ICollection<TageslieferscheinPoco> keys, ICollection<int> freigegebeneNummern) FindKeysSammelfreigabe(ICollection<TageslieferscheinPoco> primaryKeys, bool includeStorno);

        /// <summary>
        /// Findet Tageslieferscheine für eine Menge von freigegebenen Nummern.
        /// </summary>
        /// <param name="freigegebenNummern">Freigegebene Nummern.</param>
        /// <returns>Tageslieferscheine; nach Belegnummer absteigend.</returns>
        ICollection<TageslieferscheinPoco> FindKeysFreigegebenNummern(ICollection<int> freigegebenNummern);

        /// <summary>
        /// Gibt eine Menge von Tageslieferscheinen zur Freigabe frei.
        /// </summary>
        /// <param name="tls">Tageslieferscheine, die zur Freigabe gesetzt werden sollen; kein Rückfluss des Freigabe-Datums.</param>
        /// <param name="freigabeDatum">Freigabe-Datum; <c>null</c> - für eine Aufhebung der Freigabe.</param>
        /// <param name="freigegebenDurch">Freigeber; <c>null</c> - Aufhebung der Freigabe.</param>
        void UpdateFreigabe(IEnumerable<TageslieferscheinPoco> tls, DateTime? freigabeDatum, UserPoco freigegebenDurch);

        /// <summary>
        /// Aktualisiert die Match-Felder eines Tageslieferscheins unabhängig von anderen Feldaktionen (semantisch "optimisticweak") anhand der <code>DifferenzenInfo</code>-Struktur im Datenfeld.
        /// </summary>
        /// <param name="tageslieferschein">Tageslieferschein mit aufgefüllter <code>DifferenzenInfo</code>-Instanz.</param>
        void UpdateRgPosMatchFields(TageslieferscheinPoco tageslieferschein);

        /// <summary>
        /// Liefert die aktuelle Anzahl der Tageslieferscheine gruppiert nach reko-Lieferant/Typ.
        /// </summary>
        /// <param name="rekoLieferant">Reko-Lieferant.</param>
        /// <param name="typen">Erlaubte Tageslieferscheintypen.</param>
        /// <param name="freigegeben">Nur freigegebene (<c>true</c>) oder wartende Tageslieferscheine (<c>false</c>); <c>null</c> - freigegebene und wartende.</param>
        /// <param name="von">Von-Datum des Belegdatums (inkl.).</param>
        /// <param name="bis">Bis-Datum des Belegdatums (exkl.).</param>
        /// <returns>Anzahl der Lieferscheine in der Kombination Reko-Lieferant und Typ.</returns>
        ICollection<(ArchiveNodePoco rekoLieferant, TageslieferscheinTyp typ, int anzahl)> Count(ArchiveNodePoco rekoLieferant, TageslieferscheinTyp[] typen, bool? freigegeben, DateTime? von = null, DateTime? bis = null);
    }
}
