/*
 * Declares local settings: a first-launch flag, startup window rectangle, maximized flag and zoom,
 * plus load and save of scanner settings and of EinstellungenLokalPoco.
 */
using System.Windows;
using QUAVABEX.Logging;
using QUAVABEX.UI.Win32Api;
using JALRINIX.Common.Model.Poco;
using JALRINIX.Contracts.SyncService;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using Prism.Events;
using Unity.Microsoft.Logging;
using System.Linq.Expressions;

namespace JALRINIX.Client.Services
{
    public interface ILocalSettingsService
    {
        /// <summary>
        /// Read-only; PermanentWindowPositionBehaviour uses it to choose a width-based zoom over
        /// the stored one.
        /// </summary>
        bool IsFirstLaunch { get; }
        Rect StartupWindowPosition { get; set; }        
        bool LaunchMaximized { get; set; }
        double Zoom { get; set; }

        /// <summary>
        /// The optional flag defaults to false in both load and save.
        /// </summary>
        void LoadScannerSettings(bool onlyValuesForDefaultScanner = false);
        void SaveScannerSettings(bool onlyValuesForDefaultScanner = false);

        void SaveArbeitsplatzEinstellungen(EinstellungenLokalPoco poco);
        EinstellungenLokalPoco LoadArbeitsplatzEinstellungen();


    }
}
