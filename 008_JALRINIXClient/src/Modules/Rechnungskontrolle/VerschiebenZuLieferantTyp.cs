/*
 * Declares two explicit values, Wareneingang = 1 and Beleg = 2, so the default value zero matches
 * neither member.
 */
using System.Windows;
using System.Windows.Controls;
using JALRINIX.Client.Modules.Aktionen;
using JALRINIX.Client.Modules.Common;
using JALRINIX.Common.Model.Poco;
using JALRINIX.Common.Services;
using Prism.Commands;
using Unity;


namespace JALRINIX.Client.Modules.Rechnungskontrolle
{
    public enum VerschiebenZuLieferantTyp
    {
        Wareneingang = 1,
        Beleg = 2,
    }

}
