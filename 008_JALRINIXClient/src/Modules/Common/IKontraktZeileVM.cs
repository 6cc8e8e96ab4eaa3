/*
 * Declares a read-only view-model contract for one line tied to a KontraktVM, combining
 * property-change notification with IIdentifyVM key comparison. It exposes descriptions, validity
 * dates, the planned discount and its Staffel, the current Kondition, immutable Staffeln and
 * Positionen lists, filter flags, current order figures, sort keys and article display texts.
 * UpdateFilter is the only method beyond the inherited ones, and all declared properties are
 * getters.
 */
using System;
using System.Collections.Immutable;
using JALRINIX.Common.Model.Poco;


namespace JALRINIX.Client.Modules.Common
{
    public interface IKontraktZeileVM : System.ComponentModel.INotifyPropertyChanged, IIdentifyVM
    {
        int Id { get; }

        KontraktVM ZuKontrakt { get; }

        string Bezeichnung { get; }

        string BezeichnungArtikel { get; }

        string BezeichnungMischgruppe { get; }

        string BezeichnungTooltipText { get; }

        DateTime GueltigVon { get; }

        /// <summary>
        /// Nullable, so a line may have no end date; GueltigBisWiderruf is exposed as a separate
        /// flag.
        /// </summary>
        DateTime? GueltigBis { get; }

        decimal? Ekf { get; }

        RabattGeplant SessionRabatt { get; }

        KonditionStaffelPoco SessionRabattStaffel { get; }

        KonditionPoco CurrentKondition { get; }

        /// <summary>
        /// ImmutableList gives consumers a list they cannot modify; changing its content means the
        /// implementation replaces the list.
        /// </summary>
        ImmutableList<KonditionStaffelVM> Staffeln { get; }

        string Suchtext { get; }

        KontraktPositionVM.AktionenStatus Status { get; }

        void UpdateFilter();

        bool FilterIstFreigegeben { get; }

        bool FilterIstNichtFreigegeben { get; }

        bool FilterHatWarnung { get; }
        
        bool FilterMindestmengeUnterschritten { get; }

        string AktionArtikel { get; }

        bool GueltigBisWiderruf { get; }

        int MengeBestellungCurrent { get; }

        decimal BestellWertCurrent { get; }

        decimal RabattGloballyCurrent { get; }

        decimal RabattGloballyCurrentSumPositionen { get; }

        bool IsKontraktPosition { get; }

        bool IsAbrufer { get; }

        string MischgruppeSortText { get; }

        /// <summary>
        /// Non-nullable DateTime used for sorting, unlike the nullable GueltigBis.
        /// </summary>
        DateTime SortAktionsende { get; }

        /// <summary>
        /// Only for kontrakte with more than 1 position (alias SessionRabatt == null in this case). the other is null
        /// </summary>
        ImmutableList<KontraktPositionVM> Positionen { get; }
        string Hersteller { get; }

        decimal AEP { get; }

        string SGmitLagerhinweis { get; }

        string AEPFolgemonatText { get; }

        string KodexText { get; }

        string KodexFolgemonatText { get; }

        string Text { get; }

        int PZN { get; }

        bool HatNachfolger { get; }

        string BereitsAusbezahltAnzeige { get; }

        string AlternativenSuchtext { get; }

    }
}
