/*
 * Extends IRueckstandActivePosVM with the header RueckstandKopfVM, position-kind flags, texts and
 * an order reference. Redeclaring Status with a setter hides the inherited read-only Status; one
 * public property in an implementation satisfies both, and the quantity members are redeclared
 * with identical shapes.
 */
using JALRINIX.Client.Modules.Common;
using JALRINIX.Common.Model.Poco;

namespace JALRINIX.Client.Modules.Common
{
    /// <summary>
    /// Base interface for WawiRueckstandPositionVM, WarenwirtschaftRueckstandPositionVM and SapRueckstandPositionVM.
    /// </summary>
    public interface IRueckstandPositionVM : IRueckstandActivePosVM
    {

        RueckstandKopfVM Kopf { get; }

        bool IsWaWiPos { get; }

        bool IsSAPPos { get; }

        bool IsNachbestellen { get; }

        string Bezeichnung { get; }

        string Suchtext { get; set; }

        string Auftrag { get; }

        RueckstandKopfVM.RueckstandStatus Status { get; set; }

        string IsStornierbarText { get; set; }

        decimal? MengeApo { get; }
        decimal? MengeHC { get; }
        decimal? MengeDiff { get; }
        decimal? MengeBearbeitet { get; set; }
        decimal? RueckstandApo { get; }
        decimal? RueckstandHC { get; }
        string Artikelinfo { get; }
    }

}
