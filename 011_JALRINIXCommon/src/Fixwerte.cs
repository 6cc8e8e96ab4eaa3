using Microsoft.Extensions.Logging;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Sql;
using System.Data.SqlClient;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace JALRINIX.Common
{
    /// <summary>
    /// Enthält alle Fixwerte für Hi.Spirit
    /// </summary>
    public static class Fixwerte
    {
        /// <summary>
        /// Kennung für die Programmdatenbank
        /// </summary>
        public const int NORM = 1;

        /// <summary>
        /// Kennung für die Updatedatenbank
        /// </summary>
        public const int UPD = 3;

        /// <summary>
        /// Kennung für die MasterToolDB
        /// </summary>
        public const int MASTER = 4;

        /// <summary>
        /// Standardbenutzer für HiSpirit
        /// </summary>
        private const String PROG = "ProgHD";

        /// <summary>
        /// zugehöriges Passwort, codiert
        /// </summary>
        private const String PROGPWD = "ENCODED_PROG_PASSWORD";

        /// <summary>
        /// Standardbenutzer für Hi.Spirit - nur für Admin-Arbeiten wie Datenbankkopie anlegen, löschen etc.
        /// </summary>
        public const String PROGADMIN = "ProgAdminHD";

        /// <summary>
        /// zugehöriges Passwort , codiert
        /// </summary>
        public const String PROGADMINPWD = "ENCODED_PROGADMIN_PASSWORD";


        /// <summary>
        /// Sonstige Fixwerte
        /// </summary>
        public const String AVSUSER = "ENCODED_AVS_USER";
        public const String AVSPWD = "ENCODED_AVS_PASSWORD";
        public const int WEB_TIMEOUT = 20 * 1000;



        /// <summary>
        /// Set only by SetConnStr; false until it is called.
        /// </summary>
        private static bool _inMemory = false;

        private static String _connStr = null;

        /// <summary>
        /// Setz die Verbindungszeichenfolge auf den gewünschten Wert
        /// </summary>
        /// <param name="connStr"></param>
        public static void SetConnStr(String connStr)
        {
            _connStr = connStr;
            // Derived once when the string is set. The prefix test ignores case, so any casing of
            // a "(localdb)\" data source counts as LocalDB. A malformed connection string
            // throws here before _connStr is used anywhere.
            _inMemory = new SqlConnectionStringBuilder(connStr).DataSource.StartsWith(@"(localdb)\", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Liefert, ob die Verbindung auf eine LocalDB-Instanz zeigt
        /// </summary>
        public static bool IsInMemory
        {
            get
            {
                return _inMemory;
            }
        }

        #region Exitcodes

        /// <summary>
        /// Keinen SQL Server gefunden!
        /// </summary>
        public const int EXITCODE_NOSQLSERVERFOUND = 1400;

        /// <summary>
        /// Exitcode Datenbank nicht gefunden
        /// </summary>
        public const int EXITCODE_NODBFOUND = 1500;

        /// <summary>
        /// Exitcode Keine Konfigurationsdatei gefunden
        /// </summary>
        public const int EXITCODE_NOCONFIG = 1501;

        /// <summary>
        /// Exitcode Konfigurationsdatei nicht korrekt erstellt (SQL Server läuft nicht)
        /// </summary>
        public const int EXITCODE_ERRORCONFIG = 1502;

        /// <summary>
        /// Exitcode Datenbank kann nicht upgedatet werden (Nach einem Update muss zwingend ein direkter Update gestartet werden !!)
        /// </summary>
        public const int EXITCODE_ERRORDBUPGRADE1 = 1531;

        /// <summary>
        /// Exitcode Datenaufbau für Update kann nicht gestartet werden 
        /// </summary>
        public const int EXITCODE_ERRORDBUPGRADE2 = 1532;

        /// <summary>
        /// Exitcode UpdateDatenbank fehlt
        /// </summary>
        public const int EXITCODE_ERRORDBUPGRADE_UPD1 = 1533;


        /// <summary>
        /// Exitcode Unbekannter Fehler bei Datenbankaufbau
        /// </summary>
        public const int EXITCODE_UNKNOWNINITERROR = 1550;

        /// <summary>
        /// Exitcode Fehlercode DB Initialisierung
        /// </summary>
        public const int EXITCODE_ERRORDB = 1450;
        #endregion

        #region Eventlog

        /// <summary>
        /// Eventlog Upgrade Database
        /// </summary>
        public const int EVTL_UPGRADE1 = 1801;

        /// <summary>
        /// Eventlog Aufbau der Datenbank für das Upgrade
        /// </summary>
        public const int EVTL_UPGRADE2 = 1802;

        /// <summary>
        /// Eventlog Upgrade Database Konvertierung
        /// </summary>
        public const int EVTL_UPGRADE3 = 1803;

        #region Update

        /// <summary>
        /// Eventlog Update gestartet
        /// </summary>
        public const int EVTL_START_UPDATE = 1820;

        /// <summary>
        /// Eventlog Update gestartet 
        /// </summary>
        public const int EVTL_CONFIG1 = 1901;

        /// <summary>
        /// Eventlog Browser-Dienst konnte gestartet werden
        /// Nur wenn der Dienst temporär gestartet wurde, wird dieser Eintrag geschrieben!
        /// </summary>
        public const int EVTL_CONFIG_SQL_BROWSER_1 = 1902;

        #endregion

        #region Datenbankupdate
        /// <summary>
        /// Eventlog Datenbankupdate gestartet
        /// </summary>
        public const int EVTL_DB_UPDATE_1 = 2001;

        /// <summary>
        /// Eventlog Datenbankupdate konnte nicht gestartet werden
        /// </summary>
        public const int EVTL_DB_UPDATE_2 = 2002;
        #endregion

        #region Datenbankupdate
        /// <summary>
        /// Eventlog Datenbank wird erstellt
        /// </summary>
        public const int EVTL_DB_CREATE_1 = 2101;

        /// <summary>
        /// Es wurde keine Datenbank gefunden. Es wird eine neue Datenbank angelegt
        /// </summary>
        public const int EVTL_DB_CREATE_2 = 2102;
        #endregion
        #endregion

        /// <summary>
        /// Fehlertexte
        /// </summary>
        public const String ERROR_NOSQLSERVERFOUND = "Keinen SQL Server gefunden!";
        public const String ERROR_NOCONFIGFILEFOUND = "Fehler beim Setzen der Konfig-Datei";

        public const String CONFIGFILE = "Config-File";

        public const string BUILDTYPE = "BRIDALIN";

        public static String HILFEZIP = "Example Suite Handbuch.zip";

        public static String ALTERNATIVEN_TEMPLATE = "Alternativen_Template.xlsx";
        public static String FAVORITEN_TEMPLATE = "Favoriten_Template.xlsx";
        public static string HD_DATENDIENST_TEMPLATE = "HD_Datendienst_Template.xlsx";
        public static string HD_DATENDIENST_EXPORT = "HD_Datendienst_v2.hdt";

        #region Programm usw

        public static String DATASERVICE = "JALRINIX.DataService";
        /// <summary>
        /// Gives "JALRINIX.DataService.DB.config".
        /// </summary>
        public static String DATASERVICE_DB_CONFIG = DATASERVICE + ".DB.config";
        public static String DATASERVICE_DB_DEFAULT_CONFIG = DATASERVICE + ".DB.default.config";

        public static String MAIN = "JALRINIX.Client";
        public static String MAIN_EXE = MAIN + ".exe";

        public static String SCAN = "JALRINIX.Scan";
        public static String SCAN_EXE = SCAN + ".exe";

        public static String SETUP = "HDSetup";
        public static String SETUP_MSI = "JALRINIX.msi";
        public static String SETUP_CAB = "HD1.cab";


        #endregion

        #region Aktionen


        /// <summary>
        /// Same file name as HD_DATENDIENST_EXPORT, but a separate field, so changing one does not
        /// change the other.
        /// </summary>
        public static string DATENDIENST_HDT = "HD_Datendienst_v2.hdt";

        public static string DATENDIENST_XLSX = "HD_Datendienst.xlsx";

        public static String GetDownloadURLFavoriten()
        {
            // The file name in the download address follows DATENDIENST_HDT.
            return GetUpdateServer(@"https://service.example") + "/hd/datendienst/" + DATENDIENST_HDT;
        }

        /// <summary>
        /// Scheme and host of an update server: the appSetting UpdateServerUrl of the program's .config
        /// (e.g. http://localhost:8323 for a server on this machine) when present, else the given fixed one.
        /// </summary>
        public static String GetUpdateServer(String fixedServer)
        {
            var server = System.Configuration.ConfigurationManager.AppSettings["UpdateServerUrl"];
            return string.IsNullOrEmpty(server) ? fixedServer : server.TrimEnd('/');
        }
        #endregion

        public static String SQL_INSTANCE = "JALRINIX";

        #region Datenbanken

        /// <summary>
        /// Liefert für einen Datenbankindex den Namen der Datenbank
        /// </summary>
        /// <param name="iDB">zu ermittelnder Datenbankindex</param>
        /// <returns>gefundener Datenbankname</returns>
        public static String GetDBName(int iDB)
        {
            // These literals must stay in sync with NORM, UPD and MASTER.
            if (iDB == 1)
                return "Programmdatenbank";
            if (iDB == 3)
                return "Updatedatenbank";
            if (iDB == 4)
                return "Master-Datenbank";
            return "Unbekannte Datenbank";
        }
        #endregion

        /// <summary>
        /// Information dass im Updatedatenbankname dieses Suffix eingebunden werden muss
        /// </summary>
        public static String UPD_SUFFIX = "_Upd";

        /// <summary>
        /// Connection-String der Datenbank iDB für den normalen Programm-Benutzer.
        /// </summary>
        public static String GetConnString(int iDB) => GetConnString(iDB, false);

        /// <summary>
        /// Connection-String der Programm-Datenbank (NORM) für den normalen Programm-Benutzer.
        /// </summary>
        public static String GetConnString() => GetConnString(NORM, false);

        /// <summary>
        /// Liefert eine von der Datenbank unabhängige Connection-String für die PROG-Datenbank
        /// </summary>
        /// <returns>Verbindungsstring</returns>
        public static String GetConnString(int iDB, bool bAdmin)
        {
            // Null until SetConnStr has been called.
            if (_connStr == null)
                return null;

            // Works on a copy parsed from _connStr, so the stored string is never modified here.
            SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder(_connStr);

            // NORM keeps the catalog as stored. An unknown iDB also falls through with the catalog
            // unchanged.
            if (iDB == Fixwerte.NORM)
            {


            }
            else if (iDB == Fixwerte.UPD)
            {
                // Example: catalog "Apo" becomes "Apo_Upd".
                builder.InitialCatalog = builder.InitialCatalog + UPD_SUFFIX;
            }
            else if (iDB == Fixwerte.MASTER)
            {
                builder.InitialCatalog = "master";
            }

            // For LocalDB the stored credentials and authentication mode are kept unchanged. Only
            // the catalog may have been adjusted.
            if (_inMemory)
            {
                return builder.ToString();
            }
            else
            {
                if (bAdmin)
                {
                    builder.UserID = PROGADMIN;
                    builder.Password = MiniCrypt.DecodeString(PROGADMINPWD);
                }
                else
                {
                    builder.UserID = PROG;
                    builder.Password = MiniCrypt.DecodeString(PROGPWD);
                }

                // Turns off integrated security so the user and password set above take effect,
                // even when the stored string asked for Windows authentication.
                builder.IntegratedSecurity = false;

                return builder.ToString();
            }
        }

        /// <summary>
        /// Liefert das Verzeichnis der Anwendung
        /// </summary>
        /// <returns></returns>
        public static String GetAssemblyPath()
        {
            return Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
        }

        #region Zugriff auf Registry

        public static String UPDATE_DIR = "upd";

        // obwohl  nicht mehr verwenden, soll der Ordner für Fremddateien
        // weiter verfüg
        public static String UPDATE_REINSTALL_DIR = "upddir";


        public static String DEMODATEN_DIR = @"C:\ProgramData\Example Vendor\Example Suite\Demodaten";
        public static String DEMODATEN_ZIP = "Demodaten.zip";
        public static String DEMODATEN_VERSION_FILE = "Version.txt";


        /// <summary>
        /// Liefert den Registry-Einstieg in den Programmeintrag für den LocalMachine-Bereich
        /// ACHTUNG: Wenn auf dem 64Bit-Rechner 64-Bit-Einträge abgefragt werden sollen, müssen hier .WriteSubKey!!
        /// </summary>
        /// <returns>Registry-Key</returns>
        public static RegistryKey GetOblezaDigitalKey()
        {
            // Uses the 32-bit registry view, so a 64-bit process reads the same keys as a 32-bit
            // one. The caller owns and must dispose the returned subkey. The result is null when
            // the key does not exist.
            using (var localMachine = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
            {
                return localMachine?.OpenSubKey(@"Software\Example Vendor\Example Suite");
            }
        }

        /// <summary>
        /// Liefert den Registry-Einstieg in den Programmeintrag für den LocalMachine-Bereich
        /// ACHTUNG: Wenn auf dem 64Bit-Rechner 64-Bit-Einträge abgefragt werden sollen, müssen hier .WriteSubKey!!
        /// <returns>Registry-Key</returns>
        /// </summary>
        public static RegistryKey GetOblezaDigitalKeyWriteable()
        {
            using (var localMachine = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
            {
                // Same view and ownership rules as GetOblezaDigitalKey, but the subkey is opened
                // for writing.
                return localMachine?.OpenSubKey(@"Software\Example Vendor\Example Suite", true);
            }
        }

        private static bool GetBoolValue(RegistryKey registryKey, String valueName)
        {
            // A missing key or missing value counts as "0", which is false. Any other text counts
            // as true, including "1", "2" or "false".
            return (registryKey?.GetValue(valueName)?.ToString() ?? "0") != "0";
        }

        public static int MSIExecPId
        {
            get
            {
                using (var subKey = GetOblezaDigitalKey())
                {
                    // A missing key, missing value or non-numeric text all yield -1.
                    var strVl = subKey?.GetValue("MSIExecPId")?.ToString() ?? "-1";

                    int iVal;
                    if (int.TryParse(strVl, out iVal))
                        return iVal;
                    return -1;
                }
            }
            set
            {
                // CreateSubKey creates the key in the 32-bit view if needed; the int is stored as a DWORD.
                using (var localMachine = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
                using (var subKey = localMachine.CreateSubKey(@"Software\Example Vendor\Example Suite"))
                {
                    subKey.SetValue("MSIExecPId", value, RegistryValueKind.DWord);
                }
            }
        }

        public static bool DisableGetUpdate
        {
            get
            {
                using (RegistryKey tmp = GetOblezaDigitalKey())
                {
                    return GetBoolValue(tmp, Consts.REG_VALUE_DISABLEGETUPDATE);
                }
            }
        }

        public static bool DisableDoUpdate
        {
            get
            {
                using (RegistryKey tmp = GetOblezaDigitalKey())
                {
                    return GetBoolValue(tmp, Consts.REG_VALUE_DISABLEDOUPDATE);
                }
            }
        }
        /// <summary>
        /// Liefert im Registry, ob es sich bei diesem Computer um den Update-Server oder -Client handelt
        /// </summary>
        /// <returns>true, wenn Server-Modus</returns>
        public static bool IsServerMode()
        {
            // True for a server or a single-PC installation. A pure client installation gives
            // false.
            return IsServerInstallation() || IsEPInstallation();
        }

        /// <summary>
        /// Each installation flag is read from the registry once per process, on first access.
        /// Later registry changes are not seen unless OverrideInstallationType replaces the Lazy.
        /// </summary>
        private static System.Lazy<bool> IsEPInstallationLazy = new System.Lazy<bool>(() =>
        {
            using (var registryKey = GetOblezaDigitalKey())
            {
                return GetBoolValue(registryKey, "SetupTypeSingle");
            }
        }, System.Threading.LazyThreadSafetyMode.ExecutionAndPublication);
        private static System.Lazy<bool> IsClientInstallationLazy = new System.Lazy<bool>(() =>
        {
            using (var registryKey = GetOblezaDigitalKey())
            {
                return GetBoolValue(registryKey, "SetupTypeClient");
            }
        }, System.Threading.LazyThreadSafetyMode.ExecutionAndPublication);
        private static System.Lazy<bool> IsServerInstallationLazy = new System.Lazy<bool>(() =>
        {
            using (var registryKey = GetOblezaDigitalKey())
            {
                return GetBoolValue(registryKey, "SetupTypeServer");
            }
        }, System.Threading.LazyThreadSafetyMode.ExecutionAndPublication);

        /// <summary>
        /// Liefert im Registry, ob es sich bei diesem Computer um ein Einzelplatz-System handelt
        /// </summary>
        /// <returns>true, wenn Einzelplatz-Modus</returns>
        public static bool IsEPInstallation()
        {
            return IsEPInstallationLazy.Value;
        }

        /// <summary>
        /// Liefert im Registry, ob es sich bei diesem Computer um ein Server-System handelt
        /// </summary>
        /// <returns>true, wenn Server-Modus</returns>
        public static bool IsServerInstallation()
        {
            return IsServerInstallationLazy.Value;
        }

        /// <summary>
        /// Liefert im Registry, ob es sich bei diesem Computer um ein Client-System handelt
        /// </summary>
        /// <returns>true, wenn Client-Modus</returns>
        public static bool IsClientInstallation()
        {
            return IsClientInstallationLazy.Value;
        }

        /// <summary>
        /// Setzt den Installationstyp während der Laufzeit. 
        /// Es darf nur einer der auf true sein!
        /// </summary>
        /// <param name="isSinglePc"></param>
        /// <param name="isClient"></param>
        /// <param name="isServer"></param>
        public static void OverrideInstallationType(bool isSinglePc = false, bool isClient = false, bool isServer = false)
        {
            var values = new bool[] { isSinglePc, isClient, isServer };
            // Exactly one flag must be true. The default call with all three false throws.
            if (values.Count(x => x) != 1)
                throw new ArgumentException("Exactly one installation type must be true!");

            // Validation happens before any field is replaced, so a rejected call leaves the
            // previous values in place.
            IsEPInstallationLazy = new Lazy<bool>(() => isSinglePc, LazyThreadSafetyMode.PublicationOnly);
            IsServerInstallationLazy = new Lazy<bool>(() => isServer, LazyThreadSafetyMode.PublicationOnly);
            IsClientInstallationLazy = new Lazy<bool>(() => isClient, LazyThreadSafetyMode.PublicationOnly);
        }

        /// <summary>
        /// Liefert im Registry den eingestellten Release-Channel
        /// </summary>
        /// <returns>Release-Channel oder null, wenn ungültig</returns>
        public static String GetReleaseChannelFromRegistry()
        {
            using (RegistryKey key = GetOblezaDigitalKey())
            {
                String value = key?.GetValue("ReleaseChannel")?.ToString();

                // Values not contained in Consts.ALL_CHANNELS are reported as null.
                if (Consts.ALL_CHANNELS.Contains(value))
                {
                    return value;
                }
                return null;
            }
        }

        public static void SetReleaseChannelToRegistry(String channel)
        {
            using (RegistryKey key = GetOblezaDigitalKeyWriteable())
            {
                // The channel is validated before the write, so an invalid value never reaches the
                // registry.
                if (!Consts.ALL_CHANNELS.Contains(channel))
                {
                    throw new Exception($@"Release-Channel {channel} ist kein gültiger Wert!");
                }

                key.SetValue("ReleaseChannel", channel);
            }
        }


        /// <summary>
        /// Liefert im Registry den Pfad der Installation
        /// </summary>
        /// <returns>Pfad der Installation</returns>
        public static String GetInstallationFolder()
        {
            using (var key = GetOblezaDigitalKey())
            {
                return key?.GetValue("InstallationFolder")?.ToString();
            }
        }

        /// <summary>
        /// Liefert im Registry den Pfad der Datenbankdateien (mdf, ldf)
        /// </summary>
        /// <returns>Pfad der Datenbankdateien</returns>
        public static String GetDatabaseFolder()
        {
            using (var key = GetOblezaDigitalKey())
            {
                // Returns an empty string when unset, whereas GetInstallationFolder returns null.
                return key?.GetValue("DatabaseFolder")?.ToString() ?? "";
            }
        }

        /// <summary>
        /// Liefert aus der ConnectionString den Servernamen
        /// </summary>
        public static String GetServerDNSName()
        {

            // Always uses the program database with the non-admin credentials.
            SqlConnectionStringBuilder connString = new SqlConnectionStringBuilder(GetConnString(1, false));

            // Named-pipe and LocalDB data sources both resolve to "localhost".
            if (connString.DataSource.StartsWith(@"np:\\") ||
                connString.DataSource.StartsWith(@"(localdb)\", StringComparison.OrdinalIgnoreCase))
                return "localhost";
            else
                return connString.DataSource.TakeWhile(x => x != '\\').Aggregate("", (s, c) => s + c.ToString());
        }


        /// <summary>
        /// Liefert den Port des Datendienstes am Server
        /// </summary>
        public static UInt16 GetServerDataServicePort()
        {
            // Fixed value, not read from the registry or configuration.
            return 323;
        }



        /// <summary>
        /// Liefert im Registry das aktuell festgelegte Abrufdatum für Aktionen
        /// </summary>
        /// <returns>Aktuelles Abrufdatum</returns>
        public static DateTime? GetAktionenAbrufDatumFromReg()
        {
            using (var key = GetOblezaDigitalKey())
            {
                DateTime dtResult;

                // Only the exact pattern dd.MM.yyyy parses. A missing value or any other format
                // gives null.
                if (DateTime.TryParseExact(key?.GetValue("AktionenAbrufdatum")?.ToString(), @"dd.MM.yyyy", null,
                    DateTimeStyles.None, out dtResult))
                {
                    return dtResult;
                }

                return null;
            }
        }


        /// <summary>
        /// Ermittelt ob für Aktionen das Abrufdatum auf einen höheren Wert gesetzt wurde
        /// </summary>
        public static bool KeinAktionenSessionAblauf()
        {
            using (RegistryKey key = GetOblezaDigitalKey())
            {
                // Only the exact value "1" counts here. GetBoolValue, by contrast, treats every
                // value other than "0" as true.
                if (key?.GetValue("AktionenKeinSessionAblauf")?.ToString() == "1")
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Ermittelt ob Testdaten zurueckgesetzt werden duerfen
        /// </summary>
        public static bool CanResetTestdata()
        {
            using (RegistryKey key = GetOblezaDigitalKey())
            {
                // Only the exact value "1" enables the reset; any other value or a missing key
                // gives false.
                if (key?.GetValue("TestdatenZuruecksetzen")?.ToString() == "1")
                {
                    return true;
                }
            }

            return false;
        }

        #endregion



    }

    //
    // Dekodieren / Kodieren von OnlineVersion-Daten
    //
    public class MiniCrypt
    {
        /// <summary>
        /// codiert einen String
        /// </summary>
        /// <param name="encode"></param>
        /// <returns></returns>
        static public String EncodeString(String encode)
        {
            String decodeagain = "";

            for (int i = 0; i < encode.Length; i++)
            {
                // Because + binds tighter than ^, the key is ((i % 128) + 128) ^ 116. It stays in
                // the range 128..255 and repeats every 128 characters: i = 0 gives 128 ^ 116 =
                // 244, and i = 1 gives 129 ^ 116 = 245.
                char key = (char)((i % 128) + 128 ^ 116);

                // Characters above 255 would give more than two hex digits and break the fixed
                // two-character pairs. The message reports the position i, not the character.
                if (encode[i] > 255)
                    throw new Exception(String.Format("Keine Unicodezeichen für Minicrypt verwenden (Zeichen: {0}!", i));

                // A character of at most 255 XORed with a key of at most 255 stays within 0..255,
                // so "X2" always yields exactly two hex digits. The output is therefore twice the
                // input length. Example: 'A' (65) at i = 0 gives 65 ^ 244 = 181, which is "B5".
                String cr = ((int)(encode[i] ^ key)).ToString("X2");

                // Each hex digit is masked again, the first with 97 and the second with 105.
                // DecodeString undoes this with the same two values in the same order, so they
                // must change together. Example: "B5" becomes '#' and '\'.
                decodeagain += ((char)((int)cr[0] ^ 97)).ToString();
                decodeagain += ((char)((int)cr[1] ^ 105)).ToString();
            }

            return decodeagain;
        }

        /// <summary>
        /// Throws unless both directions hold: encoded decodes to original, and original encodes to
        /// exactly encoded. Null for either also throws. A malformed encoded string can throw
        /// FormatException from DecodeString before the custom exception is reached.
        /// </summary>
        static public void TestString(String hint, String encoded, String original)
        {

            if (encoded == null ||
                original == null ||
                !DecodeString(encoded).Equals(original) ||
                !encoded.Equals(EncodeString(original))
                )
            {
                throw new System.Exception(String.Format("Für den Wert {0} passt der kodierte String '{1}' nicht zur Vorlage '{2}'! Der korrekt kodierte String müsste '{3}' lauten",
                    hint,
                    encoded,
                    original,
                    EncodeString(original)
                    ));
            }
        }

        /// <summary>
        /// dekodiert einen String
        /// </summary>   
        /// <param name="decode"></param>
        /// <returns></returns>
        static public String DecodeString(String decode)
        {


            String decodeagain = "";

            // Input is read in pairs. An odd trailing character is ignored, and empty input
            // returns an empty string.
            for (int i = 0; i < decode.Length - 1; i += 2)
            {
                // i advances by 2 per encoded character, so i / 2 is the character index. That
                // yields the same key sequence EncodeString used.
                char key = (char)((i / 2 % 128) + 128 ^ 116);

                String laReverseCrypt = ((char)((int)decode[i] ^ 97)).ToString() + ((char)((int)decode[i + 1] ^ 105)).ToString();

                // A pair that does not unmask to two hex digits makes int.Parse throw
                // FormatException.
                int decoded = int.Parse(laReverseCrypt, NumberStyles.HexNumber) ^ (int)key;

                if (decoded > 255)
                {
                    return null;
                }

                decodeagain += ((char)decoded).ToString();
            }

            return decodeagain;
        }
    }

    public class SQLUtils
    {
        public class SQLInstance
        {
            public String ServerName
            {
                get;
                set;
            }

            public String InstanceName
            {
                get;
                set;
            }

            public String Clustering
            {
                get;
                set;
            }

            public String Version
            {
                get;
                set;
            }
        }

        /// <summary>
        /// Liefert alle SQL-Server die auf dem Rechner im Netzwerk erkannt wurden
        /// </summary>
        /// <returns></returns>
        public static List<SQLInstance> GetInstances(Microsoft.Extensions.Logging.ILogger logger)
        {
            var lRes = new List<SQLInstance>();

            var stopwatch = new System.Diagnostics.Stopwatch();
            stopwatch.Start();
            // Relies on the SQL Server Browser answering a network broadcast, which can take
            // several seconds. The elapsed time is kept for the log.
            DataTable dtBrowser = SqlDataSourceEnumerator.Instance.GetDataSources();
            stopwatch.Stop();

            // SqlServerInfo.Seek is tried only when the enumerator returns no rows at all.
            if (dtBrowser.Rows.Count == 0)
            {
                logger.LogError("SQLUtils.GetInstances Lieferte nach " + stopwatch.ElapsedMilliseconds + " ms keine Zeilen zurück. Versuche Eigenimplementierung der Ermittlung.");

                stopwatch.Restart();
                var sqlServerInstances = SqlServerInfo.Seek();
                stopwatch.Stop();

                logger.LogError("SQLUtils.GetInstances Eigenimplementierung lieferte nach " + stopwatch.ElapsedMilliseconds + " ms "+ sqlServerInstances.Length + " Zeilen zurück.");


                // Clustering here holds the bool as "True" or "False".
                return sqlServerInstances.Select(n => new SQLInstance()
                {
                    Clustering = n.IsClustered.ToString(),
                    InstanceName = n.InstanceName,
                    ServerName = n.ServerName,
                    Version = n.Version
                }).ToList();
            }

            foreach (DataRow row in dtBrowser.Rows)
            {
                SQLInstance si = new SQLInstance();

                // Columns are matched by name. A missing column leaves its property null.
                foreach (DataColumn col in dtBrowser.Columns)
                {
                    if (col.ColumnName == @"ServerName")
                        si.ServerName = row[col].ToString();
                    else if (col.ColumnName == @"InstanceName")
                        si.InstanceName = row[col].ToString();
                    else if (col.ColumnName == @"Clustering")
                        si.Clustering = row[col].ToString();
                    else if (col.ColumnName == @"Version")
                        si.Version = row[col].ToString();
                }

                lRes.Add(si);
            }


            return lRes;
        }

        public static String GetDropFK(String table, String fk)
        {
            // The fk text is built into the variable names so that several of these scripts can
            // share one batch, which means fk must consist of identifier characters. LIKE fk%
            // matches any key whose name starts with fk, and top 1 picks one of them. If nothing
            // matches, the query becomes NULL and exec runs nothing.
            return @"declare @constraint" + fk + " varchar(256);" +
                  @"
      declare @query" + fk + @" varchar(256);
      Begin
             Select top 1 @constraint" + fk + " = name from sys.foreign_keys a where a.name LIKE '" + fk + @"%'
             set @query" + fk + " = 'ALTER TABLE [" + table + "] DROP CONSTRAINT ' + @constraint" + fk + @";
      exec(@query" + fk + @")
      end
";
        }


        public static String GetDropPK(String table)
        {
            // The PK is found by table name alone, across all schemas. The table name is part of
            // the variable names, so it must be a valid identifier fragment.
            return @"
declare @constraint" + table + @" varchar(256);
declare @query" + table + @" varchar(256);
Begin
    Select top 1 @constraint" + table + @" = name from sys.key_constraints c where [type]='PK' and exists (select * from sys.tables t where name = '" + table + @"' and t.[object_id] = c.parent_object_id)
    set @query" + table + @" = 'ALTER TABLE [" + table + @"] DROP CONSTRAINT ' + @constraint" + table + @";
    exec(@query" + table + @")
end
";
        }


        public static String GetDropDefaultConstraint(String table, String column)
        {
            // The query variable is named after the table. Two calls for the same table in one
            // batch therefore declare it twice, which SQL Server rejects.
            return @"
declare @constraint" + column + @" varchar(256);
declare @query" + table + @" varchar(256);
Begin
    Select top 1 @constraint" + column + @" = name from sys.default_constraints dc where object_id in (select c.default_object_id from sys.columns c where c.Name = '" + column + @"' and c.object_id in (select object_id from sys.tables where Name = '" + table + @"'))
    set @query" + table + @" = 'ALTER TABLE [" + table + @"] DROP CONSTRAINT ' + @constraint" + column + @";
    exec(@query" + table + @")
end
";
        }


        public static String GetRenameDefaultConstraint(String table, String column, String newConstraintName)
        {
            // If no default constraint is found, sp_rename receives NULL as the object name.
            return @"
declare @constraint" + column + @" varchar(256);
declare @query" + table + @" varchar(256);
Begin
    Select top 1 @constraint" + column + @" = name from sys.default_constraints dc where object_id in (select c.default_object_id from sys.columns c where c.Name = '" + column + @"' and c.object_id in (select object_id from sys.tables where Name = '" + table + @"'))
    
    exec sp_rename @constraint" + column + ", '" + newConstraintName + @"'
end
";
        }


    }
}
