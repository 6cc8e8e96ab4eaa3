/*
 * Extends IPinableVM with a settable status and nullable date, a UserVM, a bool and a user-name
 * string.
 */
using System;

namespace JALRINIX.Client.Modules.Common
{
    public interface IFreigabeVM : IPinableVM
    {
        RechnungskontrolleCommon.BelegStatus Status { get; set; }
        UserVM FreigegebenDurch { get; }
        DateTime? FreigegebenAm { get; set; }
        bool Freigegeben { get; }
        string FreigabeBenutzer { get; }
    }
}
