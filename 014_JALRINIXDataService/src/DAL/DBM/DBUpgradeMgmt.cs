/*
 * Creates the schema of the data or the update database from its initial script, then raises it
 * one version at a time to the newest. The data steps are found by reflection as classes named
 * DBVersion plus three digits, each leading from n-1 to n; the update steps are listed by hand.
 * CheckDBAndUpgrade reads the version row under an exclusive table lock, runs the step whose
 * FromVersion matches, commits, and reads the row again until it equals the latest ToVersion. Each
 * step first has its lists filled by InitDBVersion and is then run through UpgradeDB on the shared
 * connection and transaction.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text.RegularExpressions;
using QUAVABEX.Collections;
using JALRINIX.Common;
using JALRINIX.DataService.Modules.Global;
using JALRINIX.DataService.Modules.Legacy;
using Microsoft.Extensions.Logging;

namespace JALRINIX.DataService.DAL.DBM
{
    public static class DBUpgradeMgmt
    {
        public enum DBUpgradeResult
        {
            /// <summary>
            /// Die Datenbank enthaelt noch keine Versionstabelle
            /// </summary>
            DBEmpty = 10,
            /// <summary>
            /// Die Version ist bereits die aktuelle Version
            /// </summary>
            VersionCurrent = 20,
            /// <summary>
            /// Das Datenbankupgrade wurde normal abgearbeitet und ist jetzt fertig
            /// </summary>
            UpdateSuccessful = 30,
            /// <summary>
            /// Das Datenbankupdate ist fehlgeschlagen
            /// </summary>
            UpdateFailed = 40,
            /// <summary>
            /// Die aktuelle Version der Datenbank ist nicht mehr unterstuetzt.
            /// </summary>
            TooHighVersion = 50,
        }

        /// <summary>
        /// Built once when the type loads. For DBVersion004 the number 4 is parsed from the name,
        /// giving FromVersion "3", ToVersion "4" and a new DBVersion004 instance; sorting by that
        /// number keeps the chain ascending. The same instances are reused by every later upgrade
        /// run.
        /// </summary>
        public static List<DBUpgradeInfo> UpgradeInfos = new Func<string, List<DBUpgradeInfo>>(versionPrefix =>
        {
            // Anchored at both ends, so a name such as UPDDBVersion002 does not match; exactly
            // three digits must follow the prefix.
            var dbVersionNameRegex = new Regex($"^{versionPrefix}\\d\\d\\d$");
            // Only types in DBVersion003's namespace or below it are taken, and the parsed number
            // drives both the order and the version strings.
            return typeof(DBVersion003).Assembly.GetTypes()
                .Where(t => dbVersionNameRegex.IsMatch(t.Name) && t.Namespace.StartsWith(typeof(DBVersion003).Namespace))
                .SelectTuple(t => Int32.Parse(t.Name.Substring(versionPrefix.Length)))
                .OrderBy(typeVersion => typeVersion.Item2)
                .Select(typeVersion => new DBUpgradeInfo((typeVersion.Item2 - 1).ToString(), typeVersion.Item2.ToString(), Activator.CreateInstance(typeVersion.Item1) as DBVersionBase))
                .ToList();
        })(nameof(DBVersion));

        /// <summary>
        /// Must stay below UpgradeInfos, because static initializers run in text order and Last()
        /// needs the list already built; it also throws if no step class was found.
        /// </summary>
        private static readonly string LATESTDBVERSION = UpgradeInfos.Last().ToVersion;

        /// <summary>
        /// Steps of the update database, kept by hand, so its newest version is "2".
        /// </summary>
        public static List<DBUpgradeInfo> UpgradeInfosUPD = new List<DBUpgradeInfo>
        {
            new DBUpgradeInfo("1", "2", new UPDDBVersion002.UPDDBVersion002())
        };

        private static readonly string LATESTDBVERSIONUPD = UpgradeInfosUPD.Last().ToVersion;

        /// <summary>
        /// Optional: every call uses ?., so a null logger just skips logging, while the event-log
        /// entries are still written.
        /// </summary>
        public static ILogger Logger { get; set; }

        /// <summary>
        /// Picks the script that builds the schema from scratch; any value other than the two DBTyp
        /// members gives a NotSupportedException.
        /// </summary>
        private static DBVersionBase GetInitialUpdate(int iDB)
        {
            if(iDB == (int) DBTyp.Data)
            {
                return new DBVersion001.DBVersion001();
            }

            if(iDB == (int) DBTyp.Update)
            {
                return new UPDDBVersion001.UPDDBVersion001();
            }

            throw new NotSupportedException($"DB Typ {iDB} ist unbekannt.");
        }

        public static DBUpgradeResult CheckDBExists_CreateDBUpgradeDBForData()
        {
            return CheckDBExists_CreateDBUpgradeDB((int) DBTyp.Data);
        }

        public static DBUpgradeResult CheckDBExists_CreateDBUpgradeDBForUpdate()
        {
            return CheckDBExists_CreateDBUpgradeDB((int)DBTyp.Update);
        }

        /// <summary>
        /// Creates the schema only when no DBVersion table exists, in a transaction that is
        /// committed before the upgrade opens its own connection. The check and the creation use
        /// the connection string as returned by Fixwerte, without the user switch from
        /// PrepareConnectionstring.
        /// </summary>
        private static DBUpgradeResult CheckDBExists_CreateDBUpgradeDB(int iDB)
        {
            using(var cn = new SqlConnection(Fixwerte.GetConnString(iDB, true)))
            {
                cn.Open();
                using(var st = cn.BeginTransaction())
                {
                    // Yields 0 or 1 for the table name; the int cast matches the type that
                    // COUNT(*) returns.
                    using(var checkTable = new SqlCommand("SELECT COUNT(*) FROM sys.tables where name = 'DBVersion'"))
                    {
                        checkTable.Connection = cn;
                        checkTable.Transaction = st;
                        var result = (int) checkTable.ExecuteScalar();
                        if(result == 0)
                        {
                            // Runs the initial script inside st, so if it throws, st is disposed
                            // uncommitted and nothing is kept.
                            CreateDB(iDB, cn, st);
                        }
                    }
                    st.Commit();
                }
            }

            // Runs after the commit in every case, so a freshly created database is raised from
            // whatever version its initial script wrote.
            return CheckDBAndUpgrade(Fixwerte.GetConnString(iDB, true), iDB);
        }

        public static DBUpgradeResult CheckDBAndUpgradeForData()
        {
            return CheckDBAndUpgrade(Fixwerte.GetConnString((int)DBTyp.Data, true), (int)DBTyp.Data);
        }

        public static DBUpgradeResult CheckDBAndUpgradeForUpdate()
        {
            return CheckDBAndUpgrade(Fixwerte.GetConnString((int)DBTyp.Update, true), (int)DBTyp.Update);
        }

        /// <summary>
        /// Returns DBEmpty when the version row cannot be read; UpdateFailed when it holds no
        /// string, a step reports false or anything throws; TooHighVersion when no step starts at
        /// the current version; and UpdateSuccessful otherwise. Example: a data database at "3"
        /// with steps up to "5" runs DBVersion004, commits, rereads "4", runs DBVersion005,
        /// commits, rereads "5" and stops.
        /// </summary>
        private static DBUpgradeResult CheckDBAndUpgrade(string connectionstring, int iDB)
        {
            // All reads and steps run as the user set by PrepareConnectionstring, not the one in
            // the given string.
            var sCnst = PrepareConnectionstring(connectionstring);

            var dbUpgradeInfos = UpgradeInfos;
            var latestdbVersion = LATESTDBVERSION;
            // Any iDB other than Update falls back to the data steps.
            if(iDB == (int)DBTyp.Update)
            {
                dbUpgradeInfos = UpgradeInfosUPD;
                latestdbVersion = LATESTDBVERSIONUPD;
            }

            // The database name becomes the logging scope for every message in this run.
            using (Logger?.BeginScope(Fixwerte.GetDBName((iDB))))
            using (var cn = new SqlConnection(sCnst.ToString()))
            {
                Logger?.LogDebug("Prüfe ob es neue DB-Versionen gibt.");

                cn.Open();

                SqlTransaction st = null;
                try
                {
                    st = cn.BeginTransaction();

                    // TABLOCKX with HOLDLOCK keeps an exclusive lock on DBVersion until the
                    // transaction ends, so a second process running this method waits here until
                    // the first has committed its step.
                    using (var dbVersionSelect = new SqlCommand("SELECT Versionsnummer FROM DBVersion with(tablockx, holdlock)"))
                    {
                        dbVersionSelect.Connection = cn;
                        dbVersionSelect.Transaction = st;

                        bool isDBEmpty = false;
                        string dbVersionCurrent = null;

                        try
                        {
                            dbVersionCurrent = dbVersionSelect.ExecuteScalar() as string;
                        }
                        catch
                        {
                            // Any failure of the select, such as a missing DBVersion table, counts
                            // as DBEmpty; the uncommitted transaction is then disposed in the
                            // outer finally.
                            isDBEmpty = true;
                        }

                        if (isDBEmpty)
                        {
                            return DBUpgradeResult.DBEmpty;
                        }

                        // No row, a NULL value or a non-string column all end up as null through
                        // the as cast.
                        if (dbVersionCurrent == null)
                        {
                            return DBUpgradeResult.UpdateFailed;
                        }

                        bool initialLogFlag = true;
                        try
                        {
                            // Versions are compared as text, so the stored value must equal the
                            // ToVersion exactly, e.g. "4", not "004".
                            while (dbVersionCurrent != latestdbVersion)
                            {
                                using (Logger?.BeginScope($"DBVersion: {dbVersionCurrent}"))
                                {
                                    // The start event is written once per run and only when at
                                    // least one step is attempted.
                                    if(initialLogFlag)
                                    {
                                        initialLogFlag = false;

                                        QUAVABEXEventlog.WriteInfo(
                                            (int)Events.UpdateDBStart,
                                            "Starte Datenbankupdate für " + Fixwerte.GetDBName(iDB) + " mit aktueller Version " + dbVersionCurrent + " und Zielversion " +
                                            latestdbVersion);
                                    }

                                    var iCount = 0;
                                    // Linear search for the step that starts at the current
                                    // version: with FromVersion values "2", "3", "4", a current
                                    // "3" stops at index 1, while a current "9" runs past the end.
                                    while (iCount < dbUpgradeInfos.Count && dbUpgradeInfos[iCount].FromVersion != dbVersionCurrent)
                                    {
                                        iCount += 1;
                                    }

                                    if (iCount < dbUpgradeInfos.Count)
                                    {
                                        string upgradeToVersion = dbUpgradeInfos[iCount].ToVersion;
                                        Logger?.LogInformation("Versuche Upgrade auf Datenbankversion {ToVersion}.", upgradeToVersion);

                                        // true makes the step fill its lists through InitUpgrade
                                        // rather than InitTables.
                                        InitDBVersion(dbUpgradeInfos[iCount].Upgradeskript, true);

                                        // A false result returns at once; st is then disposed
                                        // without a commit, so only this step is undone while
                                        // earlier steps stay committed.
                                        if (!UpgradeDBImpl(dbUpgradeInfos[iCount].Upgradeskript, cn, st))
                                        {
                                            Logger?.LogError("Upgrade von {FromVersion} zu {ToVersion} hatte beim Einspielen einen Fehler.", dbVersionCurrent, upgradeToVersion);
                                            return DBUpgradeResult.UpdateFailed;
                                        }

                                        // Each step is committed on its own, which also releases
                                        // the table lock between steps.
                                        st.Commit();
                                        Logger?.LogInformation("Datenbankversion {ToVersion} erfolgreich eingespielt und commited.", upgradeToVersion);
                                        st.Dispose();

                                        // Re-reads the version under the table lock in the new
                                        // transaction, so steps committed meanwhile by another process are not repeated.
                                        dbVersionCurrent = upgradeToVersion;
                                        // The next select takes the lock again in the new
                                        // transaction; the command is rebound because a command
                                        // must use the connection's active transaction.
                                        st = cn.BeginTransaction();
                                        dbVersionSelect.Transaction = st;
                                        dbVersionCurrent = dbVersionSelect.ExecuteScalar() as string;
                                    }
                                    else
                                    {
                                        // Reached for any current version that no step starts
                                        // from, whether it lies above or below the known chain.
                                        return DBUpgradeResult.TooHighVersion;
                                    }
                                }
                            }
                        }
                        finally
                        {
                            if(!initialLogFlag)
                            {
                                // Der initialLogFlag liefert den Wert "false", wenn tatsächlich einige Upgrade-Schritte ausgeführt wurden.
                                QUAVABEXEventlog.WriteInfo(
                                    (int)Events.UpdateDBEnd,
                                    "Datenbankupdate beendet für " + Fixwerte.GetDBName(iDB) + " mit aktueller Version " + dbVersionCurrent + " und Zielversion " + latestdbVersion);
                            }
                        }
                    }

                    // Ends the last transaction, which only held the lock after the final reread;
                    // when the version was already current, this commits the first transaction
                    // untouched.
                    st.Commit();
                }
                catch (Exception e)
                {
                    // Exceptions from the steps, the commits or the reread end up here, after the
                    // inner finally has written the end event.
                    QUAVABEXEventlog.LogError((int)Events.UpgradeDBError, e, "Datenbankupdate fehlgeschlagen.");
                    return DBUpgradeResult.UpdateFailed;
                }
                finally
                {
                    // st is null only if the first BeginTransaction threw; disposing an
                    // uncommitted transaction rolls it back.
                    if (st != null)
                    {
                        st.Dispose();
                    }
                }
            }

            // Also returned when the database was already at the latest version and no step ran.
            return DBUpgradeResult.UpdateSuccessful;
        }

        /// <summary>
        /// Runs the initial script without checking for existing tables, then upgrades;
        /// CheckDBExists_CreateDBUpgradeDBForData checks first.
        /// </summary>
        public static DBUpgradeResult CreateAndUpdateTablesForData()
        {
            CreateTablesForData();
            return CheckDBAndUpgradeForData();
        }
        public static DBUpgradeResult CreateAndUpdateTablesForUpdate()
        {
            CreateTablesForUpdate();
            return CheckDBAndUpgradeForUpdate();
        }

        public static void CreateTablesForData()
        {
            CreateDB((int)DBTyp.Data);
        }

        public static void CreateTablesForUpdate()
        {
            CreateDB((int)DBTyp.Update);
        }

        private static void CreateDB(int iDB)
        {
            CreateDB(GetInitialUpdate(iDB), Fixwerte.GetConnString(iDB, true), Fixwerte.GetDBName(iDB));
        }

        /// <summary>
        /// Builds the initial schema in its own connection and transaction as the user from
        /// PrepareConnectionstring; if UpgradeDB throws, st stays uncommitted and the using block
        /// rolls it back.
        /// </summary>
        private static void CreateDB(DBVersionBase dbversion, string connectionstring, string Datenbankname)
        {
            QUAVABEXEventlog.WriteInfo((int)Events.UpdateDBStart, "Starte Datenbankupdate {" + Datenbankname + ", " + dbversion.GetType() + "} ...");

            InitDBVersion(dbversion, false);
            using (var cn = new SqlConnection(PrepareConnectionstring(connectionstring).ToString()))
            {
                cn.Open();

                using (var st = cn.BeginTransaction())
                {
                    dbversion.UpgradeDB(cn, st);
                    st.Commit();
                    QUAVABEXEventlog.WriteInfo((int)Events.UpdateDBEnd, "Datenbankupdate beendet {" + Datenbankname + ", " + dbversion.GetType() + "}");
                }
            }
        }

        /// <summary>
        /// Variant for a caller's open transaction: it neither commits nor disposes st, leaving
        /// both to CheckDBExists_CreateDBUpgradeDB.
        /// </summary>
        private static void CreateDB(int iDB, SqlConnection cn, SqlTransaction st)
        {
            var dbversion = GetInitialUpdate(iDB);
            var Datenbankname = Fixwerte.GetDBName(iDB);
            QUAVABEXEventlog.WriteInfo((int)Events.CreateDBStart, "Starte Datenbankanlage {" + Datenbankname + ", " + dbversion.GetType() + "} ...");

            InitDBVersion(dbversion, false);
            dbversion.UpgradeDB(cn, st);

            QUAVABEXEventlog.WriteInfo((int)Events.CreateDBEnd, "Datenbankanlage beendet {" + Datenbankname + ", " + dbversion.GetType() + "}");
        }

        /// <summary>
        /// The casts to IDBVersionInit throw InvalidCastException for a step type without that
        /// interface. InitUpgrade appends to the step's lists on every call, and the instances in
        /// UpgradeInfos are reused across runs, so ClearLists comes first.
        /// </summary>
        private static void InitDBVersion(DBVersionBase dbversion, bool bUpgrade)
        {
            dbversion.ClearLists();
            if(bUpgrade)
            {
                ((IDBVersionInit) dbversion).InitUpgrade();
            }
            else
            {
                ((IDBVersionInit) dbversion).InitTables();
            }
            ((IDBVersionInit) dbversion).InitTriggers();
            ((IDBVersionInit) dbversion).InitViews();
            ((IDBVersionInit) dbversion).InitProcs();
        }

        /// <summary>
        /// Returns UpgradeDB's result unchanged; false makes CheckDBAndUpgrade stop with
        /// UpdateFailed.
        /// </summary>
        private static bool UpgradeDBImpl(DBVersionBase dbversion, SqlConnection cn, SqlTransaction st)
        {
            return dbversion.UpgradeDB(cn, st);
        }

        /// <summary>
        /// SqlConnectionStringBuilder throws ArgumentException on a malformed string; callers turn
        /// the returned builder into text with ToString.
        /// </summary>
        private static SqlConnectionStringBuilder PrepareConnectionstring(string connectionstring)
        {
            // Alle Scripte laufen mit dem Benutzer "ProgAdminHD".
            // Damit an anderer Stelle (Archivcopy) eine Uebereinstimmung mit der DB gewaehrleistet werden kann, wird hier die Connectionstring auf den Benutzer 'ProgAdminHD' umgestellt.
            var theConnectionString = new SqlConnectionStringBuilder(connectionstring);
            // LocalDB keeps its own credentials, as in Fixwerte.GetConnString.
            if (Fixwerte.IsInMemory) return theConnectionString;
            // Replaces any user and password from the incoming string; the password is decoded
            // again on each call.
            theConnectionString.UserID = "ProgAdminHD";
            theConnectionString.Password = MiniCrypt.DecodeString("ENCODED_PASSWORD_PLACEHOLDER");
            return theConnectionString;
        }
    }
}
