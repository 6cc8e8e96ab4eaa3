using JALRINIX.Client.Modules.Common;

namespace JALRINIX.Client.Modules.Common
{
    /// <summary>
    /// Has the backing property MengeBearbeitet, so it can be edited
    /// </summary>
    public interface IRueckstandActivePosVM
    {

        RueckstandKopfVM.RueckstandStatus Status { get; }

        decimal? MengeHC { get; }

        decimal? MengeApo { get; }

        decimal? MengeDiff { get; }

        /// <summary>
        /// The only setter in this contract; every other quantity is read-only and nullable.
        /// </summary>
        decimal? MengeBearbeitet { get; set; }

        decimal? RueckstandApo { get; }

        decimal? RueckstandHC { get; }

    }
}
