using System;
using System.Globalization;
using System.Windows;
using ElroZo;
using JALRINIX.Common.Model;
using JALRINIX.Common.Model.Poco;
using Microsoft.Win32;

namespace JALRINIX.Client.Services.Impl
{
    /// <summary>
    /// Settings of this workstation and user, kept in the registry under HKCU\REGPATH (the key the
    /// scan tool writes the default scanner to): window position and zoom of the main window,
    /// scanner settings (read into and written from DocumentConsts / ScanConsts) and the
    /// Arbeitsplatz settings. The first launch is the one without a saved zoom.
    /// </summary>
    public class LocalSettingsService : ILocalSettingsService
    {
        public const string REGPATH = "Software\\Obleza Telnovia Apotheker-AG\\Obleza Digital";

        private readonly string _regPath;

        public LocalSettingsService() : this(REGPATH)
        {
        }

        public LocalSettingsService(string regPath)
        {
            _regPath = regPath;
        }

        public bool IsFirstLaunch => Read("Zoom") == null;

        public Rect StartupWindowPosition
        {
            get
            {
                var value = Read("StartupWindowPosition");
                return value == null ? Rect.Empty : Rect.Parse(value);
            }
            set { Write("StartupWindowPosition", value.ToString(CultureInfo.InvariantCulture)); }
        }

        public bool LaunchMaximized
        {
            get { return ReadInt("LaunchMaximized", 0) != 0; }
            set { Write("LaunchMaximized", value ? "1" : "0"); }
        }

        public double Zoom
        {
            get
            {
                var value = Read("Zoom");
                return value != null && double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out var zoom) ? zoom : 1d;
            }
            set { Write("Zoom", value.ToString("R", CultureInfo.InvariantCulture)); }
        }

        public void LoadScannerSettings(bool onlyValuesForDefaultScanner = false)
        {
            DocumentConsts.DefaultScanner     = Read("DefaultScanner") ?? string.Empty;
            DocumentConsts.DefaultScannerName = Read("DefaultScannerName") ?? string.Empty;

            if (onlyValuesForDefaultScanner)
                return;

            DocumentConsts.Rotate              = (DocumentConsts.DocumentRotateAuswahl)ReadInt("Rotate", (int)DocumentConsts.DocumentRotateAuswahl.AlleDokumente);
            DocumentConsts.DokumentenEinzug    = ReadInt("DokumentenEinzug", 0);
            ScanConsts.HelligkeitOffset        = ReadInt("HelligkeitOffset", ScanConsts.DEFAULT_HELLIGKEIT_OFFSET);
            ScanConsts.HelligkeitOffsetLight   = ReadInt("HelligkeitOffsetLight", ScanConsts.DEFAULT_HELLIGKEIT_OFFSET_LIGHT);
            ScanConsts.HelligkeitOffsetDark    = ReadInt("HelligkeitOffsetDark", ScanConsts.DEFAULT_HELLIGKEIT_OFFSET_DARK);
        }

        public void SaveScannerSettings(bool onlyValuesForDefaultScanner = false)
        {
            Write("DefaultScanner", DocumentConsts.DefaultScanner ?? string.Empty);
            Write("DefaultScannerName", DocumentConsts.DefaultScannerName ?? string.Empty);

            if (onlyValuesForDefaultScanner)
                return;

            Write("Rotate", ((int)DocumentConsts.Rotate).ToString(CultureInfo.InvariantCulture));
            Write("DokumentenEinzug", DocumentConsts.DokumentenEinzug.ToString(CultureInfo.InvariantCulture));
            Write("HelligkeitOffset", ScanConsts.HelligkeitOffset.ToString(CultureInfo.InvariantCulture));
            Write("HelligkeitOffsetLight", ScanConsts.HelligkeitOffsetLight.ToString(CultureInfo.InvariantCulture));
            Write("HelligkeitOffsetDark", ScanConsts.HelligkeitOffsetDark.ToString(CultureInfo.InvariantCulture));
        }

        public void SaveArbeitsplatzEinstellungen(EinstellungenLokalPoco poco)
        {
            Write("RechnungskontrolleTheme", ((int)poco.RechnungskontrolleTheme).ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Without a saved or with an unknown theme the light theme applies.
        /// </summary>
        public EinstellungenLokalPoco LoadArbeitsplatzEinstellungen()
        {
            var theme = (GuiThemeEnum)ReadInt("RechnungskontrolleTheme", (int)GuiThemeEnum.Light);
            if (!Enum.IsDefined(typeof(GuiThemeEnum), theme))
                theme = GuiThemeEnum.Light;

            return new EinstellungenLokalPoco { RechnungskontrolleTheme = theme };
        }

        private string Read(string name)
        {
            using (var key = Registry.CurrentUser.OpenSubKey(_regPath, false))
                return key?.GetValue(name)?.ToString();
        }

        private int ReadInt(string name, int defaultValue)
        {
            var value = Read(name);
            return value != null && int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var i) ? i : defaultValue;
        }

        private void Write(string name, string value)
        {
            using (var key = Registry.CurrentUser.CreateSubKey(_regPath))
                key.SetValue(name, value, RegistryValueKind.String);
        }
    }
}
