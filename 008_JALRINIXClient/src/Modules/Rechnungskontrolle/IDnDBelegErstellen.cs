/*
 * Declares a single read-only ICommand property, BelegErstellenCommand, which WPF views can bind
 * to like any command.
 */
using System.Windows;
using System.Windows.Controls;
using JALRINIX.Client.Modules.Aktionen;
using JALRINIX.Client.Modules.Common;
using Prism.Commands;
using Prism.Events;
using Unity;
using DragDropEffects = System.Windows.DragDropEffects;

namespace JALRINIX.Client.Modules.Rechnungskontrolle
{
    public interface IDnDBelegErstellen
    {

        System.Windows.Input.ICommand BelegErstellenCommand{ get; }

    }

}
