using System;

namespace JALRINIX.Common.Model
{
    /// <summary>
    /// Bit flags; 0x2 is not assigned, and values may be combined.
    /// </summary>
    [Flags]
    public enum AgendaStatus
    {

        /// <summary>
        /// Alle diese Daten sind nicht mehr relevant und das Dokument wurde nicht wirklich gelöscht, ohne am Agendastatus was zu ändern.
        /// </summary>
        Closed = 0x00000001,

        IsDeleted = 0x00000004,

        /// <summary>
        /// Die Aktion kann ohne Benutzerinteraktion durchgeführt werden.
        /// </summary>
        CanBeAutoProcessed = 0x00000008,

        /// <summary>
        /// Die Aktion wurde ohne Benutzerinteraktion durchgeführt werden.
        /// </summary>
        AutoProcessed = 0x00000010,

        /// <summary>
        /// Die Aktion kann fundamental durchgeführt werden (Soll: sie wird evtl. mit Warnung durchgeführt).
        /// </summary>
        CanGenerallyExecuteAction = 0x00000020,

        /// <summary>
        /// Die Aktion kann sofort durchgeführt werden.
        /// </summary>
        CanExecuteAction = 0x00000040,

        /// <summary>
        /// Die Aktion wurde durchgeführt.
        /// </summary>
        ActionExecuted = 0x00000080,
        ISMANUALCREATED = 0x100,
    }
}
