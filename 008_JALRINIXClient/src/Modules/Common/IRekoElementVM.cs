/*
 * Declares read-only document fields: number, date, Wert, nullable WertBrutto and WertMWSt,
 * supplier node and Id.
 */
using System;

namespace JALRINIX.Client.Modules.Common
{
    public interface IRekoElementVM
    {

        string Belegnummer { get; }

        DateTime Belegdatum { get; }

        decimal Wert { get; }

        decimal? WertBrutto { get; }

        decimal? WertMWSt { get; }

        ArchiveNodeVM RekoLieferant { get; }

        int Id { get; }

    }

}
