/*
 * Extends IFreigabeVM with an invoice header contract: the underlying IRechnungPoco, its
 * RekoLieferant node, two DataGridPositionList collections for all and visible positions, values,
 * status, Freigabe and storno fields linking to another IRechnungVM. UpdateCalcedFields is the
 * only method declared. PropertyChanged is declared directly rather than by inheriting
 * INotifyPropertyChanged, so callers can subscribe through this interface.
 */
using System;
using System.ComponentModel;
using JALRINIX.Common.Model.Poco;
using JALRINIX.Client.Modules.Rechnungskontrolle;

using JALRINIX.Common;
using JALRINIX.Common.Model;
using JALRINIX.Client.Controls;
using Microsoft.Extensions.Logging;
using Prism.Mvvm;

namespace JALRINIX.Client.Modules.Common
{
    public interface IRechnungVM : IFreigabeVM
    {

        IRechnungPoco PocoIRechnung { get; }
        ArchiveNodeVM RekoLieferant { get; }

        event PropertyChangedEventHandler PropertyChanged;

        void UpdateCalcedFields();

        string Suchtext { get; set; }

        bool Status_NochEtwasZuErledigen { get; }

        bool EditedWhileFilterActive { get; set; }

        bool IsKopf_Rechnung { get; }

        /// <summary>
        /// Both lists share the same element types; SichtbarePositionen is a second list rather
        /// than a filtered view declared here.
        /// </summary>
        DataGridPositionList<IRechnungPositionVM, AlphascheinVM> Positionen { get; }

        DataGridPositionList<IRechnungPositionVM, AlphascheinVM> SichtbarePositionen { get; }

        string BelegnummerText { get; }

        long Belegnummer_Sort { get; }

        RechnungskontrolleCommon.BelegStatus Status { get; set; }
        DateTime Belegdatum { get; set; }
        decimal Wert { get; set; }
        decimal? Expected_Wert { get; }
        decimal? Matches_Wert { get; set; }
        decimal? Diff_Wert { get; }
        string BemerkungBeide { get; }

        RechnungskontrolleCommon.FreigabeStatus Freigabe { get; set; }


        bool IsStorno { get; }

        DateTime? StorniertAm { get; }

        IRechnungVM StornoVonIRechnungVM { get; }

        bool ShowDokumentStatusSymbol { get; }
    }

}
