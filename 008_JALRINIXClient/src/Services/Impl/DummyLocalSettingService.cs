using System.Windows;
using JALRINIX.Common.Model;
using JALRINIX.Common.Model.Poco;

namespace JALRINIX.Client.Services.Impl
{
    /// <summary>
    /// Local settings for UI tests (/uitest): kept in memory only, so a test run neither reads nor
    /// changes the settings of the workstation. Every run is a later launch with zoom 1, a
    /// normal window and the light theme; scanner settings keep the values in DocumentConsts /
    /// ScanConsts.
    /// </summary>
    public class DummyLocalSettingService : ILocalSettingsService
    {
        private EinstellungenLokalPoco _arbeitsplatz = new EinstellungenLokalPoco { RechnungskontrolleTheme = GuiThemeEnum.Light };

        public bool IsFirstLaunch => false;

        public Rect StartupWindowPosition { get; set; } = new Rect(0, 0, 1280, 1024);

        public bool LaunchMaximized { get; set; }

        public double Zoom { get; set; } = 1d;

        public void LoadScannerSettings(bool onlyValuesForDefaultScanner = false)
        {
        }

        public void SaveScannerSettings(bool onlyValuesForDefaultScanner = false)
        {
        }

        public void SaveArbeitsplatzEinstellungen(EinstellungenLokalPoco poco)
        {
            _arbeitsplatz = new EinstellungenLokalPoco { RechnungskontrolleTheme = poco.RechnungskontrolleTheme };
        }

        public EinstellungenLokalPoco LoadArbeitsplatzEinstellungen()
        {
            return new EinstellungenLokalPoco { RechnungskontrolleTheme = _arbeitsplatz.RechnungskontrolleTheme };
        }
    }
}
