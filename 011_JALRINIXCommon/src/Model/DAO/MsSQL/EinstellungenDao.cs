/*
 * Maps rows of the settings table [Einstellungen] to EinstellungenPoco objects over OleDb, and
 * reads, inserts, updates and deletes them with positional '?' parameters. Reads go through
 * ReadAllFromCmd, which runs a command, walks the reader and hands each row to ReaderToPoco
 * together with a ColumnOrdinals value that gives each column's position in the row; a column
 * whose ordinal is null is left at the poco's default. The constructor builds the aliased table
 * and column lists from the plain column list once, and the default ordinals 0 to 55 must stay
 * aligned with that list's order. Each write method gets its command from the injected factory,
 * binds any parameters in placeholder order, prepares the command and runs it; the collection
 * overloads prepare once and rebind values for each poco.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.OleDb;
using System.Collections;
using QUAVABEX.Logging;
using QUAVABEX.Collections;
using Obleza.DB;
using JALRINIX.Common.Model.Poco;
using Obleza.DB.DAO;
using JALRINIX.Common.Model.DAO;

namespace JALRINIX.Common.Model.DAO.MsSQL
{

    /// <summary>
    /// Data Access Object for 'Einstellungen' for table '[Einstellungen]'. OleDb flavour for MS SQL.
    /// </summary>
    public sealed class EinstellungenDao : DaoBaseRange<EinstellungenPoco, EinstellungenDao.ColumnOrdinals>, IEinstellungenDao
    {
        #region Constants and Fields

        /// <summary>
        /// Bracketed table name, returned by the Table property. The Insert, Update, Delete,
        /// DeleteAll and GetFirstRestore statements spell "[Einstellungen]" out literally instead
        /// of reading this constant, so changing the name here alone does not move those statements
        /// to another table.
        /// </summary>
        private const string _table = "[Einstellungen]";
        /// <summary>
        /// Table alias, set to "e" by the constructor. It prefixes every column in
        /// _joinedSelectColumns, and FindOneByKey places it before [Id] in its Where clause.
        /// </summary>
        private readonly string _tableQualifier;
        /// <summary>
        /// Holds "[Einstellungen] e", the table followed by its alias, built once in the
        /// constructor so an aliased From clause never needs to be put together again.
        /// </summary>
        private readonly string _joinedSelectTables;
        /// <summary>
        /// Column list in a fixed order: the n-th column here is read at ordinal n through
        /// _defaultSelectColumnsOrdinals, so [Id] is 0 and [SentryDisabled] is 55. A column added,
        /// removed or moved here has to be mirrored in those ordinals, in ColumnOrdinals, in
        /// ReaderToPoco and in the Insert and Update statements, or rows would be read into the
        /// wrong properties.
        /// </summary>
        private const string _defaultSelectColumns = "[Id], [StartDatum], [EvidenzTage], [AgendaTage], [AktionTage], [EmailDienst], [EmailAbsender], [EmailPasswort], [EmailBenutzer], [OwaExchangeUrl], [AutoPrepMail], [EmailSignatur], [SapKundennummer], [WawiUserId], [StornierenArt], [RechnungskontrolleAktiv], [FibuExportAktiv], [FibuDateiExportAktiv], [FibuExportPath], [SteuerberaterEmail], [FibuExportEntwurf], [FibuExportErwartetBemerkung], [Betriebsnummer], [ApothekenName], [Strasse], [Ort], [WebserviceURL], [WebserviceUser], [WebservicePassword], [WebserviceIDF], [AVSMandantId], [AVSTNS], [WawiTyp], [SicherungsstreckeAktiv], [SicherungsstreckePfad], [SicherungsstreckeBenutzer], [SicherungsstreckeKennwort], [BackupPath], [BackupTime], [BackupGenerations], [SapWebserviceActive], [ErpWebserviceActive], [SapWebserviceDeactivationField], [ErpWebserviceDeactivationField], [Channel], [OblezaPointUser], [OblezaPointPassword], [AktionenPlanungFreigabeArt], [AktionenAbruferWarnungTage], [ExportStandardPfad], [AVSRestUrl], [AVSUser], [AVSPassword], [AktionenAktiv], [AVSTraceEnabled], [SentryDisabled]";
        /// <summary>
        /// The same list with each column prefixed by the alias, made by replacing every "[" with
        /// "e.[": "[Id], [StartDatum]" becomes "e.[Id], e.[StartDatum]". The replacement touches
        /// only opening brackets, so the column order, and with it the default ordinals, stays
        /// valid for this list too.
        /// </summary>
        private readonly string _joinedSelectColumns;
        /// <summary>
        /// Highest ordinal of the aliased select, filled once by the constructor through
        /// GetJoinedOrdinals. That method copies MaxOrdinal of the given layout, so with the
        /// default ordinals the value is 55.
        /// </summary>
        private readonly int _defaultJoinedSelectMaxOrdinal;

        /// <summary>
        /// Batch size handed to Batch in DoFindByKey. Each key inside a batch is still looked up by
        /// its own FindOneByKey query, so this value does not change how many queries run.
        /// </summary>
        private const int _findByKeyBatchSize = 500;


        
        /// <summary>
        /// Source of every command this class runs. The constructor rejects null, so no method here
        /// checks it again before calling CreateOleDbCommand.
        /// </summary>
        protected readonly IOleDbCommandFactorySingleDS _cmdFactory;

        #endregion Constants and Fields


        #region Properties
        /// <summary>
        /// The name overrides below only return const or readonly fields filled in the constructor,
        /// so their values never change after construction.
        /// </summary>
        public override string Table
        {
            get { return _table; }
        }

        /// <summary>
        /// Returns the alias "e". The constructor reads this property to build the aliased table
        /// and column strings, so _tableQualifier has to be set before those lines run.
        /// </summary>
        public override string TableQualifier
        {
            get { return _tableQualifier; }
        }

        /// <summary>
        /// Returns "[Einstellungen] e", a From list that declares the alias used by the qualified
        /// column names.
        /// </summary>
        public override string JoinedSelectTables
        {
            get { return _joinedSelectTables; }
        }

        /// <summary>
        /// Returns the unaliased column list, whose order the default ordinals follow one to one.
        /// </summary>
        public override string DefaultSelectColumns
        {
            get { return _defaultSelectColumns; }
        }

        /// <summary>
        /// Returns the alias-qualified column list. It has the same columns in the same order as
        /// DefaultSelectColumns, so the default ordinals fit a reader over either list.
        /// </summary>
        public override string JoinedSelectColumns
        {
            get { return _joinedSelectColumns; }
        }


        #region Parameter helpers for table Einstellungen
        /// <summary>
        /// Each Add helper appends one parameter with the column's OleDb type, and size where the
        /// type needs one, to the given collection and returns it so the caller can set Value.
        /// paramName replaces the default bracketed column name. OleDb binds '?' placeholders by
        /// position, so the order in which a caller adds parameters decides which placeholder each
        /// one fills; the name only serves lookups such as Parameters["[Id]"]. The types and sizes
        /// are the same as those Insert and Update use inline.
        /// </summary>
        internal static OleDbParameter AddId(OleDbParameterCollection dbParams, string paramName = null)
        {
            return dbParams.Add((paramName ?? "[Id]"), OleDbType.Integer);
        }

        /// <summary>
        /// Date type. ReaderToPoco reads this column with GetFieldValue&lt;DateTime&gt; and the
        /// writers pass poco.StartDatum without a DBNull fallback, so the column is handled as a
        /// required value.
        /// </summary>
        internal static OleDbParameter AddStartDatum(OleDbParameterCollection dbParams, string paramName = null)
        {
            return dbParams.Add((paramName ?? "[StartDatum]"), OleDbType.Date);
        }

        internal static OleDbParameter AddEvidenzTage(OleDbParameterCollection dbParams, string paramName = null)
        {
            // Plain Integer. EvidenzTage, AgendaTage and AktionTage are written straight from the
            // poco and read back with GetFieldValue<Int32>, with no null path.
            return dbParams.Add((paramName ?? "[EvidenzTage]"), OleDbType.Integer);
        }

        internal static OleDbParameter AddAgendaTage(OleDbParameterCollection dbParams, string paramName = null)
        {
            return dbParams.Add((paramName ?? "[AgendaTage]"), OleDbType.Integer);
        }

        internal static OleDbParameter AddAktionTage(OleDbParameterCollection dbParams, string paramName = null)
        {
            return dbParams.Add((paramName ?? "[AktionTage]"), OleDbType.Integer);
        }

        internal static OleDbParameter AddEmailDienst(OleDbParameterCollection dbParams, string paramName = null)
        {
            // Integer that carries an enum: the writers cast poco.EmailDienst to int, and
            // ReaderToPoco casts the stored integer back to ExchangeMode.
            return dbParams.Add((paramName ?? "[EmailDienst]"), OleDbType.Integer);
        }

        internal static OleDbParameter AddEmailAbsender(OleDbParameterCollection dbParams, string paramName = null)
        {
            // Size 100 sets the VarWChar length. OleDbCommand.Prepare needs a non-zero size for
            // variable-length parameters, which is why each text helper, and each inline text
            // parameter in the writers, passes one.
            return dbParams.Add((paramName ?? "[EmailAbsender]"), OleDbType.VarWChar, 100);
        }

        internal static OleDbParameter AddEmailPasswort(OleDbParameterCollection dbParams, string paramName = null)
        {
            return dbParams.Add((paramName ?? "[EmailPasswort]"), OleDbType.VarWChar, 100);
        }

        internal static OleDbParameter AddEmailBenutzer(OleDbParameterCollection dbParams, string paramName = null)
        {
            return dbParams.Add((paramName ?? "[EmailBenutzer]"), OleDbType.VarWChar, 100);
        }

        internal static OleDbParameter AddOwaExchangeUrl(OleDbParameterCollection dbParams, string paramName = null)
        {
            return dbParams.Add((paramName ?? "[OwaExchangeUrl]"), OleDbType.VarWChar, 100);
        }

        internal static OleDbParameter AddAutoPrepMail(OleDbParameterCollection dbParams, string paramName = null)
        {
            // Boolean flags such as AutoPrepMail are written from the poco with no DBNull fallback
            // and read back with GetFieldValue<Boolean>.
            return dbParams.Add((paramName ?? "[AutoPrepMail]"), OleDbType.Boolean);
        }

        internal static OleDbParameter AddEmailSignatur(OleDbParameterCollection dbParams, string paramName = null)
        {
            // 1000 characters, the largest text size in this table, shared with
            // FibuExportErwartetBemerkung.
            return dbParams.Add((paramName ?? "[EmailSignatur]"), OleDbType.VarWChar, 1000);
        }

        internal static OleDbParameter AddSapKundennummer(OleDbParameterCollection dbParams, string paramName = null)
        {
            return dbParams.Add((paramName ?? "[SapKundennummer]"), OleDbType.VarWChar, 50);
        }

        internal static OleDbParameter AddWawiUserId(OleDbParameterCollection dbParams, string paramName = null)
        {
            // Declared with 10 characters, the smallest text size here, the same as Channel.
            return dbParams.Add((paramName ?? "[WawiUserId]"), OleDbType.VarWChar, 10);
        }

        internal static OleDbParameter AddStornierenArt(OleDbParameterCollection dbParams, string paramName = null)
        {
            // Integer for the StornierenArt enum; ReaderToPoco turns it back into
            // RueckstandStornierenArt.
            return dbParams.Add((paramName ?? "[StornierenArt]"), OleDbType.Integer);
        }

        internal static OleDbParameter AddRechnungskontrolleAktiv(OleDbParameterCollection dbParams, string paramName = null)
        {
            return dbParams.Add((paramName ?? "[RechnungskontrolleAktiv]"), OleDbType.Boolean);
        }

        internal static OleDbParameter AddFibuExportAktiv(OleDbParameterCollection dbParams, string paramName = null)
        {
            return dbParams.Add((paramName ?? "[FibuExportAktiv]"), OleDbType.Boolean);
        }

        internal static OleDbParameter AddFibuDateiExportAktiv(OleDbParameterCollection dbParams, string paramName = null)
        {
            return dbParams.Add((paramName ?? "[FibuDateiExportAktiv]"), OleDbType.Boolean);
        }

        internal static OleDbParameter AddFibuExportPath(OleDbParameterCollection dbParams, string paramName = null)
        {
            // 500 characters, the size also used for the web service URL, the Sicherungsstrecke
            // path, user and password, and ExportStandardPfad.
            return dbParams.Add((paramName ?? "[FibuExportPath]"), OleDbType.VarWChar, 500);
        }

        internal static OleDbParameter AddSteuerberaterEmail(OleDbParameterCollection dbParams, string paramName = null)
        {
            return dbParams.Add((paramName ?? "[SteuerberaterEmail]"), OleDbType.VarWChar, 50);
        }

        internal static OleDbParameter AddFibuExportEntwurf(OleDbParameterCollection dbParams, string paramName = null)
        {
            // Integer behind FibuExportEntwurfEnum; the writers cast the enum to int before
            // binding it.
            return dbParams.Add((paramName ?? "[FibuExportEntwurf]"), OleDbType.Integer);
        }

        internal static OleDbParameter AddFibuExportErwartetBemerkung(OleDbParameterCollection dbParams, string paramName = null)
        {
            return dbParams.Add((paramName ?? "[FibuExportErwartetBemerkung]"), OleDbType.VarWChar, 1000);
        }

        internal static OleDbParameter AddBetriebsnummer(OleDbParameterCollection dbParams, string paramName = null)
        {
            // Betriebsnummer is a required integer: it is written as is and read with
            // GetFieldValue<Int32>.
            return dbParams.Add((paramName ?? "[Betriebsnummer]"), OleDbType.Integer);
        }

        internal static OleDbParameter AddApothekenName(OleDbParameterCollection dbParams, string paramName = null)
        {
            // Unlike most text columns, ApothekenName, Strasse and Ort are written without a
            // DBNull substitute and read with GetFieldValue<String> instead of CheckForDBNull, so
            // all three are handled as values the row must hold.
            return dbParams.Add((paramName ?? "[ApothekenName]"), OleDbType.VarWChar, 100);
        }

        internal static OleDbParameter AddStrasse(OleDbParameterCollection dbParams, string paramName = null)
        {
            return dbParams.Add((paramName ?? "[Strasse]"), OleDbType.VarWChar, 60);
        }

        internal static OleDbParameter AddOrt(OleDbParameterCollection dbParams, string paramName = null)
        {
            return dbParams.Add((paramName ?? "[Ort]"), OleDbType.VarWChar, 50);
        }

        internal static OleDbParameter AddWebserviceURL(OleDbParameterCollection dbParams, string paramName = null)
        {
            return dbParams.Add((paramName ?? "[WebserviceURL]"), OleDbType.VarWChar, 500);
        }

        internal static OleDbParameter AddWebserviceUser(OleDbParameterCollection dbParams, string paramName = null)
        {
            return dbParams.Add((paramName ?? "[WebserviceUser]"), OleDbType.VarWChar, 50);
        }

        internal static OleDbParameter AddWebservicePassword(OleDbParameterCollection dbParams, string paramName = null)
        {
            return dbParams.Add((paramName ?? "[WebservicePassword]"), OleDbType.VarWChar, 50);
        }

        internal static OleDbParameter AddWebserviceIDF(OleDbParameterCollection dbParams, string paramName = null)
        {
            return dbParams.Add((paramName ?? "[WebserviceIDF]"), OleDbType.VarWChar, 50);
        }

        internal static OleDbParameter AddAVSMandantId(OleDbParameterCollection dbParams, string paramName = null)
        {
            // Integer column that may be null: the writers send DBNull.Value when
            // poco.AVSMandantId has no value, and ReaderToPoco reads it through
            // CheckForDBNull<Int32?>.
            return dbParams.Add((paramName ?? "[AVSMandantId]"), OleDbType.Integer);
        }

        internal static OleDbParameter AddAVSTNS(OleDbParameterCollection dbParams, string paramName = null)
        {
            return dbParams.Add((paramName ?? "[AVSTNS]"), OleDbType.VarWChar, 50);
        }

        internal static OleDbParameter AddWawiTyp(OleDbParameterCollection dbParams, string paramName = null)
        {
            // Integer behind the WawiTyp enum, cast to int on write and back to WawiTyp on read.
            return dbParams.Add((paramName ?? "[WawiTyp]"), OleDbType.Integer);
        }

        internal static OleDbParameter AddSicherungsstreckeAktiv(OleDbParameterCollection dbParams, string paramName = null)
        {
            return dbParams.Add((paramName ?? "[SicherungsstreckeAktiv]"), OleDbType.Boolean);
        }

        internal static OleDbParameter AddSicherungsstreckePfad(OleDbParameterCollection dbParams, string paramName = null)
        {
            return dbParams.Add((paramName ?? "[SicherungsstreckePfad]"), OleDbType.VarWChar, 500);
        }

        internal static OleDbParameter AddSicherungsstreckeBenutzer(OleDbParameterCollection dbParams, string paramName = null)
        {
            return dbParams.Add((paramName ?? "[SicherungsstreckeBenutzer]"), OleDbType.VarWChar, 500);
        }

        internal static OleDbParameter AddSicherungsstreckeKennwort(OleDbParameterCollection dbParams, string paramName = null)
        {
            return dbParams.Add((paramName ?? "[SicherungsstreckeKennwort]"), OleDbType.VarWChar, 500);
        }

        internal static OleDbParameter AddBackupPath(OleDbParameterCollection dbParams, string paramName = null)
        {
            // 255 characters, a size used only by BackupPath.
            return dbParams.Add((paramName ?? "[BackupPath]"), OleDbType.VarWChar, 255);
        }

        internal static OleDbParameter AddBackupTime(OleDbParameterCollection dbParams, string paramName = null)
        {
            // Date type like StartDatum but optional: a null poco.BackupTime is written as
            // DBNull.Value and read back as DateTime?.
            return dbParams.Add((paramName ?? "[BackupTime]"), OleDbType.Date);
        }

        internal static OleDbParameter AddBackupGenerations(OleDbParameterCollection dbParams, string paramName = null)
        {
            // Optional integer, written as DBNull.Value when poco.BackupGenerations is null and
            // read through CheckForDBNull<Int32?>.
            return dbParams.Add((paramName ?? "[BackupGenerations]"), OleDbType.Integer);
        }

        internal static OleDbParameter AddSapWebserviceActive(OleDbParameterCollection dbParams, string paramName = null)
        {
            return dbParams.Add((paramName ?? "[SapWebserviceActive]"), OleDbType.Boolean);
        }

        internal static OleDbParameter AddErpWebserviceActive(OleDbParameterCollection dbParams, string paramName = null)
        {
            return dbParams.Add((paramName ?? "[ErpWebserviceActive]"), OleDbType.Boolean);
        }

        internal static OleDbParameter AddSapWebserviceDeactivationField(OleDbParameterCollection dbParams, string paramName = null)
        {
            // 200 characters, the size shared by both deactivation fields and AVSRestUrl.
            return dbParams.Add((paramName ?? "[SapWebserviceDeactivationField]"), OleDbType.VarWChar, 200);
        }

        internal static OleDbParameter AddErpWebserviceDeactivationField(OleDbParameterCollection dbParams, string paramName = null)
        {
            return dbParams.Add((paramName ?? "[ErpWebserviceDeactivationField]"), OleDbType.VarWChar, 200);
        }

        internal static OleDbParameter AddChannel(OleDbParameterCollection dbParams, string paramName = null)
        {
            return dbParams.Add((paramName ?? "[Channel]"), OleDbType.VarWChar, 10);
        }

        internal static OleDbParameter AddOblezaPointUser(OleDbParameterCollection dbParams, string paramName = null)
        {
            return dbParams.Add((paramName ?? "[OblezaPointUser]"), OleDbType.VarWChar, 50);
        }

        internal static OleDbParameter AddOblezaPointPassword(OleDbParameterCollection dbParams, string paramName = null)
        {
            return dbParams.Add((paramName ?? "[OblezaPointPassword]"), OleDbType.VarWChar, 50);
        }

        internal static OleDbParameter AddAktionenPlanungFreigabeArt(OleDbParameterCollection dbParams, string paramName = null)
        {
            // Integer behind the AktionenPlanungFreigabeArt enum, which has the same name as the
            // column.
            return dbParams.Add((paramName ?? "[AktionenPlanungFreigabeArt]"), OleDbType.Integer);
        }

        internal static OleDbParameter AddAktionenAbruferWarnungTage(OleDbParameterCollection dbParams, string paramName = null)
        {
            // Plain required integer, read with GetFieldValue<Int32>.
            return dbParams.Add((paramName ?? "[AktionenAbruferWarnungTage]"), OleDbType.Integer);
        }

        internal static OleDbParameter AddExportStandardPfad(OleDbParameterCollection dbParams, string paramName = null)
        {
            return dbParams.Add((paramName ?? "[ExportStandardPfad]"), OleDbType.VarWChar, 500);
        }

        internal static OleDbParameter AddAVSRestUrl(OleDbParameterCollection dbParams, string paramName = null)
        {
            return dbParams.Add((paramName ?? "[AVSRestUrl]"), OleDbType.VarWChar, 200);
        }

        internal static OleDbParameter AddAVSUser(OleDbParameterCollection dbParams, string paramName = null)
        {
            return dbParams.Add((paramName ?? "[AVSUser]"), OleDbType.VarWChar, 50);
        }

        internal static OleDbParameter AddAVSPassword(OleDbParameterCollection dbParams, string paramName = null)
        {
            return dbParams.Add((paramName ?? "[AVSPassword]"), OleDbType.VarWChar, 50);
        }

        internal static OleDbParameter AddAktionenAktiv(OleDbParameterCollection dbParams, string paramName = null)
        {
            return dbParams.Add((paramName ?? "[AktionenAktiv]"), OleDbType.Boolean);
        }

        internal static OleDbParameter AddAVSTraceEnabled(OleDbParameterCollection dbParams, string paramName = null)
        {
            return dbParams.Add((paramName ?? "[AVSTraceEnabled]"), OleDbType.Boolean);
        }

        internal static OleDbParameter AddSentryDisabled(OleDbParameterCollection dbParams, string paramName = null)
        {
            return dbParams.Add((paramName ?? "[SentryDisabled]"), OleDbType.Boolean);
        }
        #endregion Parameter helpers for table Einstellungen

        #region Ordinal helpers for types List<EinstellungenPoco> and EinstellungenPoco
        /// <summary>
        /// Gives each column its position in a reader row. A null entry means the query did not
        /// select that column, and ReaderToPoco then leaves the matching property untouched, which
        /// lets a query such as GetFirstRestore select only a few columns. As a struct it is copied
        /// when passed or returned, so a caller changing its copy does not alter the layout stored
        /// in the DAO.
        /// </summary>
        public struct ColumnOrdinals
        {
            // e.g: string companyName = reader.GetString(ordinals.CompanyName)
            // a given reader is not strictly nessecary
            public int? Id;
            public int? StartDatum;
            public int? EvidenzTage;
            public int? AgendaTage;
            public int? AktionTage;
            public int? EmailDienst;
            public int? EmailAbsender;
            public int? EmailPasswort;
            public int? EmailBenutzer;
            public int? OwaExchangeUrl;
            public int? AutoPrepMail;
            public int? EmailSignatur;
            public int? SapKundennummer;
            public int? WawiUserId;
            public int? StornierenArt;
            public int? RechnungskontrolleAktiv;
            public int? FibuExportAktiv;
            public int? FibuDateiExportAktiv;
            public int? FibuExportPath;
            public int? SteuerberaterEmail;
            public int? FibuExportEntwurf;
            public int? FibuExportErwartetBemerkung;
            public int? Betriebsnummer;
            public int? ApothekenName;
            public int? Strasse;
            public int? Ort;
            public int? WebserviceURL;
            public int? WebserviceUser;
            public int? WebservicePassword;
            public int? WebserviceIDF;
            public int? AVSMandantId;
            public int? AVSTNS;
            public int? WawiTyp;
            public int? SicherungsstreckeAktiv;
            public int? SicherungsstreckePfad;
            public int? SicherungsstreckeBenutzer;
            public int? SicherungsstreckeKennwort;
            public int? BackupPath;
            public int? BackupTime;
            public int? BackupGenerations;
            public int? SapWebserviceActive;
            public int? ErpWebserviceActive;
            public int? SapWebserviceDeactivationField;
            public int? ErpWebserviceDeactivationField;
            public int? Channel;
            public int? OblezaPointUser;
            public int? OblezaPointPassword;
            public int? AktionenPlanungFreigabeArt;
            public int? AktionenAbruferWarnungTage;
            public int? ExportStandardPfad;
            public int? AVSRestUrl;
            public int? AVSUser;
            public int? AVSPassword;
            public int? AktionenAktiv;
            public int? AVSTraceEnabled;
            public int? SentryDisabled;
            /// <summary>
            /// Puts every ordinal into one array. Max over int? skips nulls and yields null when
            /// all entries are null, which ?? turns into -1. With the GetFirstRestore layout
            /// (StartDatum 0 through Channel 8, the rest null) the result is 8; with the default
            /// layout it is 55.
            /// </summary>
            public int MaxOrdinal
            {
                get { return (new int?[] { Id, StartDatum, EvidenzTage, AgendaTage, AktionTage, EmailDienst, EmailAbsender, EmailPasswort, EmailBenutzer, OwaExchangeUrl, AutoPrepMail, EmailSignatur, SapKundennummer, WawiUserId, StornierenArt, RechnungskontrolleAktiv, FibuExportAktiv, FibuDateiExportAktiv, FibuExportPath, SteuerberaterEmail, FibuExportEntwurf, FibuExportErwartetBemerkung, Betriebsnummer, ApothekenName, Strasse, Ort, WebserviceURL, WebserviceUser, WebservicePassword, WebserviceIDF, AVSMandantId, AVSTNS, WawiTyp, SicherungsstreckeAktiv, SicherungsstreckePfad, SicherungsstreckeBenutzer, SicherungsstreckeKennwort, BackupPath, BackupTime, BackupGenerations, SapWebserviceActive, ErpWebserviceActive, SapWebserviceDeactivationField, ErpWebserviceDeactivationField, Channel, OblezaPointUser, OblezaPointPassword, AktionenPlanungFreigabeArt, AktionenAbruferWarnungTage, ExportStandardPfad, AVSRestUrl, AVSUser, AVSPassword, AktionenAktiv, AVSTraceEnabled, SentryDisabled }).Max() ?? -1; }
            }

            /// <summary>
            /// Works like MaxOrdinal but takes the smallest set ordinal, again -1 when none is set.
            /// The default layout gives 0, from Id.
            /// </summary>
            public int MinOrdinal
            {
                get { return (new int?[] { Id, StartDatum, EvidenzTage, AgendaTage, AktionTage, EmailDienst, EmailAbsender, EmailPasswort, EmailBenutzer, OwaExchangeUrl, AutoPrepMail, EmailSignatur, SapKundennummer, WawiUserId, StornierenArt, RechnungskontrolleAktiv, FibuExportAktiv, FibuDateiExportAktiv, FibuExportPath, SteuerberaterEmail, FibuExportEntwurf, FibuExportErwartetBemerkung, Betriebsnummer, ApothekenName, Strasse, Ort, WebserviceURL, WebserviceUser, WebservicePassword, WebserviceIDF, AVSMandantId, AVSTNS, WawiTyp, SicherungsstreckeAktiv, SicherungsstreckePfad, SicherungsstreckeBenutzer, SicherungsstreckeKennwort, BackupPath, BackupTime, BackupGenerations, SapWebserviceActive, ErpWebserviceActive, SapWebserviceDeactivationField, ErpWebserviceDeactivationField, Channel, OblezaPointUser, OblezaPointPassword, AktionenPlanungFreigabeArt, AktionenAbruferWarnungTage, ExportStandardPfad, AVSRestUrl, AVSUser, AVSPassword, AktionenAktiv, AVSTraceEnabled, SentryDisabled }).Min() ?? -1; }
            }
        }
        #endregion ColumnOrdinals

        /// <summary>
        /// Returns the default layout stored in a readonly field; since the struct is returned by
        /// value, callers cannot change the stored ordinals through it.
        /// </summary>
        public override ColumnOrdinals DefaultSelectOrdinals
        {
            get { return _defaultSelectColumnsOrdinals; }
        }

        /// <summary>
        /// Computed on each call from the default layout's MaxOrdinal, which is 55 with the current
        /// column list.
        /// </summary>
        public override int DefaultSelectMaxOrdinal
        {
            get { return _defaultSelectColumnsOrdinals.MaxOrdinal; }
        }

        /// <summary>
        /// Returns the value the constructor stored. GetJoinedOrdinals passes MaxOrdinal through
        /// unchanged, so this equals DefaultSelectMaxOrdinal.
        /// </summary>
        public override int DefaultJoinedSelectMaxOrdinal
        {
            get { return _defaultJoinedSelectMaxOrdinal; }
        }


        #endregion Properties



        /// <summary>
        /// Get-only, so only the constructor can set it, and it sets it to null. ReadAllFromCmd
        /// invokes it only when GetJoinedOrdinals yields a pointer, and GetJoinedOrdinals returns
        /// null, so the null delegate is never called.
        /// </summary>
        public Action<OleDbDataReader, EinstellungenPoco, IntPtr> JoinedSelectReading { get; }


        /// <summary>
        /// Field initializers run before the constructor body, so this layout is ready when the
        /// constructor passes DefaultSelectOrdinals to GetJoinedOrdinals. Each number is the
        /// column's position in _defaultSelectColumns, from Id at 0 to SentryDisabled at 55, and
        /// has to be renumbered if that list changes.
        /// </summary>
        protected readonly ColumnOrdinals _defaultSelectColumnsOrdinals = new ColumnOrdinals
        {
            Id = 0,
            StartDatum = 1,
            EvidenzTage = 2,
            AgendaTage = 3,
            AktionTage = 4,
            EmailDienst = 5,
            EmailAbsender = 6,
            EmailPasswort = 7,
            EmailBenutzer = 8,
            OwaExchangeUrl = 9,
            AutoPrepMail = 10,
            EmailSignatur = 11,
            SapKundennummer = 12,
            WawiUserId = 13,
            StornierenArt = 14,
            RechnungskontrolleAktiv = 15,
            FibuExportAktiv = 16,
            FibuDateiExportAktiv = 17,
            FibuExportPath = 18,
            SteuerberaterEmail = 19,
            FibuExportEntwurf = 20,
            FibuExportErwartetBemerkung = 21,
            Betriebsnummer = 22,
            ApothekenName = 23,
            Strasse = 24,
            Ort = 25,
            WebserviceURL = 26,
            WebserviceUser = 27,
            WebservicePassword = 28,
            WebserviceIDF = 29,
            AVSMandantId = 30,
            AVSTNS = 31,
            WawiTyp = 32,
            SicherungsstreckeAktiv = 33,
            SicherungsstreckePfad = 34,
            SicherungsstreckeBenutzer = 35,
            SicherungsstreckeKennwort = 36,
            BackupPath = 37,
            BackupTime = 38,
            BackupGenerations = 39,
            SapWebserviceActive = 40,
            ErpWebserviceActive = 41,
            SapWebserviceDeactivationField = 42,
            ErpWebserviceDeactivationField = 43,
            Channel = 44,
            OblezaPointUser = 45,
            OblezaPointPassword = 46,
            AktionenPlanungFreigabeArt = 47,
            AktionenAbruferWarnungTage = 48,
            ExportStandardPfad = 49,
            AVSRestUrl = 50,
            AVSUser = 51,
            AVSPassword = 52,
            AktionenAktiv = 53,
            AVSTraceEnabled = 54,
            SentryDisabled = 55,
        };

        /// <summary>
        /// Builds the derived strings once, in an order that matters: _tableQualifier is assigned
        /// before the next two lines read TableQualifier. If it were still null there, the table
        /// string would become "[Einstellungen] " and each column would turn into ".[Id]",
        /// ".[StartDatum]" and so on.
        /// </summary>
        public EinstellungenDao(IOleDbCommandFactorySingleDS oleDbCmdFactory)
        {
            // A null factory throws ArgumentNullException at construction, naming the parameter,
            // instead of failing later at the first query.
            _cmdFactory = oleDbCmdFactory ?? throw new ArgumentNullException("oleDbCmdFactory");
            // String.Intern returns the pooled instance of a string, so every DAO instance shares
            // one copy of each derived string.
            _tableQualifier = String.Intern("e");
            // Table plus a space plus the alias gives "[Einstellungen] e".
            _joinedSelectTables = String.Intern(Table + " " + TableQualifier);
            // Each "[" becomes "e.[", e.g. "[Id], [AVSUser]" becomes "e.[Id], e.[AVSUser]".
            _joinedSelectColumns = String.Intern(_defaultSelectColumns.Replace("[", TableQualifier + ".["));

            // Called only for its out value, which becomes DefaultJoinedSelectMaxOrdinal; the
            // returned pointer is discarded.
            GetJoinedOrdinals(true, DefaultSelectOrdinals, out _defaultJoinedSelectMaxOrdinal);

            // No joined columns are read, so the reading callback stays null.
            JoinedSelectReading = null;
        }


        /// <summary>
        /// Reports the highest ordinal of the given layout through maxOrdinal and returns null
        /// whatever includeRelations says, meaning no joined columns follow the table's own.
        /// ReadAllFromCmd uses the null result to skip JoinedSelectReading and passes maxOrdinal to
        /// readCustomColumns.
        /// </summary>
        private IntPtr? GetJoinedOrdinals(bool includeRelations, ColumnOrdinals ordinals, out int maxOrdinal)
        {
            maxOrdinal = ordinals.MaxOrdinal;
            return null;
        }



        #region Get methods

        /// <summary>
        /// Reads every row with relations included and keeps the first one, or returns null when
        /// the table is empty. The query has no Order By, so if several rows exist the database
        /// decides which one comes first.
        /// </summary>
        public EinstellungenPoco GetFirst()
        {
            return ReadAll(true).FirstOrDefault();
        }

        /// <summary>
        /// Reads only nine columns, bound to ordinals 0 to 8 in the order of this Select list;
        /// every other property, Id included, keeps the value a new EinstellungenPoco starts with.
        /// Relations are off, and FirstOrDefault gives null for an empty table.
        /// </summary>
        public EinstellungenPoco GetFirstRestore()
        {
            using (var cmd = _cmdFactory.CreateOleDbCommand(@"Select [StartDatum], [WebserviceURL], [WebserviceUser], [WebservicePassword], 
                                                               [WebserviceIDF], [WawiTyp], [SapWebserviceActive], [ErpWebserviceActive], [Channel] From [Einstellungen]"))
            {
                // These ordinals must follow the Select list exactly: StartDatum is column 0,
                // WawiTyp 5 and Channel 8. Moving a column in the query without renumbering here
                // would read another column's value into the property or fail the typed read.
                return ReadAllFromCmd(cmd, false, new ColumnOrdinals { StartDatum = 0, WebserviceURL = 1, WebserviceUser = 2, WebservicePassword = 3, WebserviceIDF = 4, WawiTyp = 5, SapWebserviceActive = 6, ErpWebserviceActive = 7, Channel = 8 }).FirstOrDefault();
            }
        }

        #endregion Get methods




        #region Read All

        /// <summary>
        /// Selects all rows, with no Where clause, using the base class's SelectColumns and
        /// SelectTables for the relation flag, and reads them with the two-argument ReadAllFromCmd.
        /// ReadAllFromCmd returns a fully built list, so disposing the command when the using block
        /// ends loses nothing.
        /// </summary>
        protected override ICollection<EinstellungenPoco> DoReadAll(bool includeRelations)
        {
            using (var cmd = _cmdFactory.CreateOleDbCommand("Select " + SelectColumns(includeRelations) + " From " + SelectTables(includeRelations)))
            {
                return ReadAllFromCmd(cmd, includeRelations);
            }
        }

        #endregion Read All


        #region Find by Key



        /// <summary>
        /// Looks up one row by poco.Id only; every other field of the argument is ignored.
        /// SingleOrDefault returns null when no row matches and throws InvalidOperationException
        /// when more than one row has that Id.
        /// </summary>
        public override EinstellungenPoco FindOneByKey(EinstellungenPoco poco, bool includeRelations = true)
        {

            // The Where clause writes the key as "e.[Id]", so the From list that SelectTables
            // returns must declare the alias e, as JoinedSelectTables does.
            using (var cmd = _cmdFactory.CreateOleDbCommand("Select " + SelectColumns(includeRelations) + " From " + SelectTables(includeRelations) + @"
 Where " + TableQualifier + ".[Id]=?"))
            {
                // The single '?' placeholder takes this Integer parameter, filled from the key
                // poco.
                cmd.Parameters.Add("[Id]", OleDbType.Integer).Value = poco.Id;

                return ReadAllFromCmd(cmd, includeRelations).SingleOrDefault();
            }
        }

        /// <summary>
        /// Walks the keys batch by batch as Batch returns them for the size 500, and runs one
        /// FindOneByKey query per key, so n keys cost n queries. Results follow the input order; a
        /// key without a matching row adds a null entry instead of being skipped, and a repeated
        /// key adds its row again.
        /// </summary>
        protected override ICollection<EinstellungenPoco> DoFindByKey(IEnumerable<EinstellungenPoco> primaryKeys, bool includeRelations)
        {
            var results = new List<EinstellungenPoco>();
            var batches = primaryKeys.Batch(_findByKeyBatchSize);
            foreach (var batch in batches)
            {
                foreach (var key in batch)
                {
                    // Relations are passed through, so each lookup reads the same columns a plain
                    // read with that flag would.
                    results.Add(FindOneByKey(key, includeRelations));
                }
            }
            return results;
        }




        #endregion Find by Key



        /// <summary>
        /// Runs the command and turns each row into a poco with ReaderToPoco and the given
        /// ordinals, keeping only non-null results. For each kept poco, JoinedSelectReading runs
        /// first when a joined pointer exists, then readCustomColumns, which gets the reader, the
        /// poco and the layout's highest ordinal. The reader is disposed before post-processing,
        /// and the list is complete when it returns, so callers can dispose the command right away.
        /// </summary>
        protected override List<EinstellungenPoco> ReadAllFromCmd(Obleza.DB.IDbCommand cmd, bool includeRelations, ColumnOrdinals ordinals, Action<OleDbDataReader, EinstellungenPoco, int> readCustomColumns = null)
        {
            var result = new List<EinstellungenPoco>();

            using (var reader = cmd.ExecuteReader())
            {
                // Worked out once per call, before the loop, since it depends only on the layout
                // and not on the row; maxOrdinal is the layout's MaxOrdinal, e.g. 55 for the
                // default columns.
                var joinedOrdinalsPtr = GetJoinedOrdinals(includeRelations, ordinals, out int maxOrdinal);
                while (reader.Read())
                {
                    // One poco per row, filled only for the columns whose ordinal is set.
                    var item = ReaderToPoco(reader, includeRelations, ordinals);
                    // Rows for which no poco comes back are left out of the result instead of
                    // adding a null entry.
                    if (item != null)
                    {
                        // Both conditions are needed: relations must be asked for and
                        // GetJoinedOrdinals must have produced a pointer. With the null pointer it
                        // returns here, the null JoinedSelectReading delegate is never called.
                        if (includeRelations && joinedOrdinalsPtr.HasValue)
                        {
                            JoinedSelectReading(reader, item, joinedOrdinalsPtr.Value);
                        }
                        // The null-conditional call makes a missing callback a no-op.
                        readCustomColumns?.Invoke(reader, item, maxOrdinal);
                        result.Add(item);
                    }
                }
            }

            // Passes the list through the post-processing hook, which returns it unchanged.
            return ReadAllFromCmdPostProcessRelations(result, includeRelations);
        }

        /// <summary>
        /// Starts from a fresh poco and sets only the properties whose ordinal is present, reading
        /// each value at that ordinal. Required ints, booleans and StartDatum use GetFieldValue,
        /// which throws InvalidCastException on DBNull, so those columns need a value in every row
        /// read; optional strings and nullable numbers and dates go through
        /// DataReaderValueTools.CheckForDBNull.
        /// </summary>
        protected override EinstellungenPoco ReaderToPoco(OleDbDataReader reader, ColumnOrdinals ordinals)
        {
            EinstellungenPoco poco = new EinstellungenPoco();

            if (ordinals.Id != null)
            {
                // The key is read as a required Int32.
                poco.Id = reader.GetFieldValue<Int32>(ordinals.Id.Value);
            }

            if (ordinals.StartDatum != null)
            {
                // StartDatum is required: a DBNull here makes GetFieldValue<DateTime> throw.
                poco.StartDatum = reader.GetFieldValue<DateTime>(ordinals.StartDatum.Value);
            }

            if (ordinals.EvidenzTage != null)
            {
                poco.EvidenzTage = reader.GetFieldValue<Int32>(ordinals.EvidenzTage.Value);
            }

            if (ordinals.AgendaTage != null)
            {
                poco.AgendaTage = reader.GetFieldValue<Int32>(ordinals.AgendaTage.Value);
            }

            if (ordinals.AktionTage != null)
            {
                poco.AktionTage = reader.GetFieldValue<Int32>(ordinals.AktionTage.Value);
            }

            if (ordinals.EmailDienst != null)
            {
                // The integer is cast to ExchangeMode without a range check, so a stored number
                // with no matching member is kept as that number in the enum property.
                poco.EmailDienst = (ExchangeMode)reader.GetFieldValue<Int32>(ordinals.EmailDienst.Value);
            }

            if (ordinals.EmailAbsender != null)
            {
                // Optional text goes through CheckForDBNull<String> instead of GetFieldValue,
                // which would throw on DBNull.
                poco.EmailAbsender = DataReaderValueTools.CheckForDBNull<String>(reader, ordinals.EmailAbsender.Value);
            }

            if (ordinals.EmailPasswort != null)
            {
                poco.EmailPasswort = DataReaderValueTools.CheckForDBNull<String>(reader, ordinals.EmailPasswort.Value);
            }

            if (ordinals.EmailBenutzer != null)
            {
                poco.EmailBenutzer = DataReaderValueTools.CheckForDBNull<String>(reader, ordinals.EmailBenutzer.Value);
            }

            if (ordinals.OwaExchangeUrl != null)
            {
                poco.OwaExchangeUrl = DataReaderValueTools.CheckForDBNull<String>(reader, ordinals.OwaExchangeUrl.Value);
            }

            if (ordinals.AutoPrepMail != null)
            {
                poco.AutoPrepMail = reader.GetFieldValue<Boolean>(ordinals.AutoPrepMail.Value);
            }

            if (ordinals.EmailSignatur != null)
            {
                poco.EmailSignatur = DataReaderValueTools.CheckForDBNull<String>(reader, ordinals.EmailSignatur.Value);
            }

            if (ordinals.SapKundennummer != null)
            {
                poco.SapKundennummer = DataReaderValueTools.CheckForDBNull<String>(reader, ordinals.SapKundennummer.Value);
            }

            if (ordinals.WawiUserId != null)
            {
                poco.WawiUserId = DataReaderValueTools.CheckForDBNull<String>(reader, ordinals.WawiUserId.Value);
            }

            if (ordinals.StornierenArt != null)
            {
                // Same unchecked integer-to-enum cast, here to RueckstandStornierenArt.
                poco.StornierenArt = (RueckstandStornierenArt)reader.GetFieldValue<Int32>(ordinals.StornierenArt.Value);
            }

            if (ordinals.RechnungskontrolleAktiv != null)
            {
                poco.RechnungskontrolleAktiv = reader.GetFieldValue<Boolean>(ordinals.RechnungskontrolleAktiv.Value);
            }

            if (ordinals.FibuExportAktiv != null)
            {
                poco.FibuExportAktiv = reader.GetFieldValue<Boolean>(ordinals.FibuExportAktiv.Value);
            }

            if (ordinals.FibuDateiExportAktiv != null)
            {
                poco.FibuDateiExportAktiv = reader.GetFieldValue<Boolean>(ordinals.FibuDateiExportAktiv.Value);
            }

            if (ordinals.FibuExportPath != null)
            {
                poco.FibuExportPath = DataReaderValueTools.CheckForDBNull<String>(reader, ordinals.FibuExportPath.Value);
            }

            if (ordinals.SteuerberaterEmail != null)
            {
                poco.SteuerberaterEmail = DataReaderValueTools.CheckForDBNull<String>(reader, ordinals.SteuerberaterEmail.Value);
            }

            if (ordinals.FibuExportEntwurf != null)
            {
                // Unchecked cast of the stored integer to FibuExportEntwurfEnum.
                poco.FibuExportEntwurf = (FibuExportEntwurfEnum)reader.GetFieldValue<Int32>(ordinals.FibuExportEntwurf.Value);
            }

            if (ordinals.FibuExportErwartetBemerkung != null)
            {
                poco.FibuExportErwartetBemerkung = DataReaderValueTools.CheckForDBNull<String>(reader, ordinals.FibuExportErwartetBemerkung.Value);
            }

            if (ordinals.Betriebsnummer != null)
            {
                poco.Betriebsnummer = reader.GetFieldValue<Int32>(ordinals.Betriebsnummer.Value);
            }

            if (ordinals.ApothekenName != null)
            {
                // ApothekenName, Strasse and Ort are read with GetFieldValue<String>, so a DBNull
                // in any of them throws instead of yielding null.
                poco.ApothekenName = reader.GetFieldValue<String>(ordinals.ApothekenName.Value);
            }

            if (ordinals.Strasse != null)
            {
                poco.Strasse = reader.GetFieldValue<String>(ordinals.Strasse.Value);
            }

            if (ordinals.Ort != null)
            {
                poco.Ort = reader.GetFieldValue<String>(ordinals.Ort.Value);
            }

            if (ordinals.WebserviceURL != null)
            {
                poco.WebserviceURL = DataReaderValueTools.CheckForDBNull<String>(reader, ordinals.WebserviceURL.Value);
            }

            if (ordinals.WebserviceUser != null)
            {
                poco.WebserviceUser = DataReaderValueTools.CheckForDBNull<String>(reader, ordinals.WebserviceUser.Value);
            }

            if (ordinals.WebservicePassword != null)
            {
                poco.WebservicePassword = DataReaderValueTools.CheckForDBNull<String>(reader, ordinals.WebservicePassword.Value);
            }

            if (ordinals.WebserviceIDF != null)
            {
                poco.WebserviceIDF = DataReaderValueTools.CheckForDBNull<String>(reader, ordinals.WebserviceIDF.Value);
            }

            if (ordinals.AVSMandantId != null)
            {
                // Nullable Int32 read, matching the writers, which send DBNull.Value for a null
                // AVSMandantId.
                poco.AVSMandantId = DataReaderValueTools.CheckForDBNull<Int32?>(reader, ordinals.AVSMandantId.Value);
            }

            if (ordinals.AVSTNS != null)
            {
                poco.AVSTNS = DataReaderValueTools.CheckForDBNull<String>(reader, ordinals.AVSTNS.Value);
            }

            if (ordinals.WawiTyp != null)
            {
                // The integer becomes a WawiTyp by a plain cast, again without a range check.
                poco.WawiTyp = (WawiTyp)reader.GetFieldValue<Int32>(ordinals.WawiTyp.Value);
            }

            if (ordinals.SicherungsstreckeAktiv != null)
            {
                poco.SicherungsstreckeAktiv = reader.GetFieldValue<Boolean>(ordinals.SicherungsstreckeAktiv.Value);
            }

            if (ordinals.SicherungsstreckePfad != null)
            {
                poco.SicherungsstreckePfad = DataReaderValueTools.CheckForDBNull<String>(reader, ordinals.SicherungsstreckePfad.Value);
            }

            if (ordinals.SicherungsstreckeBenutzer != null)
            {
                poco.SicherungsstreckeBenutzer = DataReaderValueTools.CheckForDBNull<String>(reader, ordinals.SicherungsstreckeBenutzer.Value);
            }

            if (ordinals.SicherungsstreckeKennwort != null)
            {
                poco.SicherungsstreckeKennwort = DataReaderValueTools.CheckForDBNull<String>(reader, ordinals.SicherungsstreckeKennwort.Value);
            }

            if (ordinals.BackupPath != null)
            {
                poco.BackupPath = DataReaderValueTools.CheckForDBNull<String>(reader, ordinals.BackupPath.Value);
            }

            if (ordinals.BackupTime != null)
            {
                // BackupTime is read as DateTime?, so a DBNull row gives a poco without a backup
                // time instead of an exception.
                poco.BackupTime = DataReaderValueTools.CheckForDBNull<DateTime?>(reader, ordinals.BackupTime.Value);
            }

            if (ordinals.BackupGenerations != null)
            {
                // BackupGenerations is read as Int32?, matching the optional write path.
                poco.BackupGenerations = DataReaderValueTools.CheckForDBNull<Int32?>(reader, ordinals.BackupGenerations.Value);
            }

            if (ordinals.SapWebserviceActive != null)
            {
                poco.SapWebserviceActive = reader.GetFieldValue<Boolean>(ordinals.SapWebserviceActive.Value);
            }

            if (ordinals.ErpWebserviceActive != null)
            {
                poco.ErpWebserviceActive = reader.GetFieldValue<Boolean>(ordinals.ErpWebserviceActive.Value);
            }

            if (ordinals.SapWebserviceDeactivationField != null)
            {
                poco.SapWebserviceDeactivationField = DataReaderValueTools.CheckForDBNull<String>(reader, ordinals.SapWebserviceDeactivationField.Value);
            }

            if (ordinals.ErpWebserviceDeactivationField != null)
            {
                poco.ErpWebserviceDeactivationField = DataReaderValueTools.CheckForDBNull<String>(reader, ordinals.ErpWebserviceDeactivationField.Value);
            }

            if (ordinals.Channel != null)
            {
                poco.Channel = DataReaderValueTools.CheckForDBNull<String>(reader, ordinals.Channel.Value);
            }

            if (ordinals.OblezaPointUser != null)
            {
                poco.OblezaPointUser = DataReaderValueTools.CheckForDBNull<String>(reader, ordinals.OblezaPointUser.Value);
            }

            if (ordinals.OblezaPointPassword != null)
            {
                poco.OblezaPointPassword = DataReaderValueTools.CheckForDBNull<String>(reader, ordinals.OblezaPointPassword.Value);
            }

            if (ordinals.AktionenPlanungFreigabeArt != null)
            {
                // Unchecked cast of the stored integer to the AktionenPlanungFreigabeArt enum.
                poco.AktionenPlanungFreigabeArt = (AktionenPlanungFreigabeArt)reader.GetFieldValue<Int32>(ordinals.AktionenPlanungFreigabeArt.Value);
            }

            if (ordinals.AktionenAbruferWarnungTage != null)
            {
                poco.AktionenAbruferWarnungTage = reader.GetFieldValue<Int32>(ordinals.AktionenAbruferWarnungTage.Value);
            }

            if (ordinals.ExportStandardPfad != null)
            {
                poco.ExportStandardPfad = DataReaderValueTools.CheckForDBNull<String>(reader, ordinals.ExportStandardPfad.Value);
            }

            if (ordinals.AVSRestUrl != null)
            {
                poco.AVSRestUrl = DataReaderValueTools.CheckForDBNull<String>(reader, ordinals.AVSRestUrl.Value);
            }

            if (ordinals.AVSUser != null)
            {
                poco.AVSUser = DataReaderValueTools.CheckForDBNull<String>(reader, ordinals.AVSUser.Value);
            }

            if (ordinals.AVSPassword != null)
            {
                poco.AVSPassword = DataReaderValueTools.CheckForDBNull<String>(reader, ordinals.AVSPassword.Value);
            }

            if (ordinals.AktionenAktiv != null)
            {
                poco.AktionenAktiv = reader.GetFieldValue<Boolean>(ordinals.AktionenAktiv.Value);
            }

            if (ordinals.AVSTraceEnabled != null)
            {
                poco.AVSTraceEnabled = reader.GetFieldValue<Boolean>(ordinals.AVSTraceEnabled.Value);
            }

            if (ordinals.SentryDisabled != null)
            {
                poco.SentryDisabled = reader.GetFieldValue<Boolean>(ordinals.SentryDisabled.Value);
            }

            // A new poco is created for each row, so pocos from different rows never share state.
            return poco;
        }

        #region Write



        #region Insert
        /// <summary>
        /// Inserts the given poco into the database table [Einstellungen]. 
        /// All columns are inserted including any fields that can be null.
        /// </summary>
        public void Insert(EinstellungenPoco poco)
        {
            // Writes every column, including Id taken from the poco, so the caller supplies the
            // key. The parameters below are added in the same order as this column list because
            // OleDb fills '?' placeholders by position, not by name; adding them in another order
            // would put values into the wrong columns or fail on type.
            using (var cmd = _cmdFactory.CreateOleDbCommand("Insert into [Einstellungen]([Id], [StartDatum], [EvidenzTage], [AgendaTage], [AktionTage], [EmailDienst], [EmailAbsender], [EmailPasswort], [EmailBenutzer], [OwaExchangeUrl], [AutoPrepMail], [EmailSignatur], [SapKundennummer], [WawiUserId], [StornierenArt], [RechnungskontrolleAktiv], [FibuExportAktiv], [FibuDateiExportAktiv], [FibuExportPath], [SteuerberaterEmail], [FibuExportEntwurf], [FibuExportErwartetBemerkung], [Betriebsnummer], [ApothekenName], [Strasse], [Ort], [WebserviceURL], [WebserviceUser], [WebservicePassword], [WebserviceIDF], [AVSMandantId], [AVSTNS], [WawiTyp], [SicherungsstreckeAktiv], [SicherungsstreckePfad], [SicherungsstreckeBenutzer], [SicherungsstreckeKennwort], [BackupPath], [BackupTime], [BackupGenerations], [SapWebserviceActive], [ErpWebserviceActive], [SapWebserviceDeactivationField], [ErpWebserviceDeactivationField], [Channel], [OblezaPointUser], [OblezaPointPassword], [AktionenPlanungFreigabeArt], [AktionenAbruferWarnungTage], [ExportStandardPfad], [AVSRestUrl], [AVSUser], [AVSPassword], [AktionenAktiv], [AVSTraceEnabled], [SentryDisabled]) Values (?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?)"))
            {
                cmd.Parameters.Add("[Id]", OleDbType.Integer).Value = poco.Id;
                cmd.Parameters.Add("[StartDatum]", OleDbType.Date).Value = poco.StartDatum;
                cmd.Parameters.Add("[EvidenzTage]", OleDbType.Integer).Value = poco.EvidenzTage;
                cmd.Parameters.Add("[AgendaTage]", OleDbType.Integer).Value = poco.AgendaTage;
                cmd.Parameters.Add("[AktionTage]", OleDbType.Integer).Value = poco.AktionTage;
                // Enums are stored as integers, so each enum property is cast to int before
                // binding.
                cmd.Parameters.Add("[EmailDienst]", OleDbType.Integer).Value = (int)poco.EmailDienst;
                // DBNull.Value is how ADO.NET marks SQL NULL in a parameter; the (object) cast
                // gives both operands of ?? a common type, so a null string becomes DBNull.Value
                // and any other string is sent as it is.
                cmd.Parameters.Add("[EmailAbsender]", OleDbType.VarWChar, 100).Value = (object)poco.EmailAbsender ?? DBNull.Value;
                cmd.Parameters.Add("[EmailPasswort]", OleDbType.VarWChar, 100).Value = (object)poco.EmailPasswort ?? DBNull.Value;
                cmd.Parameters.Add("[EmailBenutzer]", OleDbType.VarWChar, 100).Value = (object)poco.EmailBenutzer ?? DBNull.Value;
                cmd.Parameters.Add("[OwaExchangeUrl]", OleDbType.VarWChar, 100).Value = (object)poco.OwaExchangeUrl ?? DBNull.Value;
                cmd.Parameters.Add("[AutoPrepMail]", OleDbType.Boolean).Value = poco.AutoPrepMail;
                cmd.Parameters.Add("[EmailSignatur]", OleDbType.VarWChar, 1000).Value = (object)poco.EmailSignatur ?? DBNull.Value;
                cmd.Parameters.Add("[SapKundennummer]", OleDbType.VarWChar, 50).Value = (object)poco.SapKundennummer ?? DBNull.Value;
                cmd.Parameters.Add("[WawiUserId]", OleDbType.VarWChar, 10).Value = (object)poco.WawiUserId ?? DBNull.Value;
                cmd.Parameters.Add("[StornierenArt]", OleDbType.Integer).Value = (int)poco.StornierenArt;
                cmd.Parameters.Add("[RechnungskontrolleAktiv]", OleDbType.Boolean).Value = poco.RechnungskontrolleAktiv;
                cmd.Parameters.Add("[FibuExportAktiv]", OleDbType.Boolean).Value = poco.FibuExportAktiv;
                cmd.Parameters.Add("[FibuDateiExportAktiv]", OleDbType.Boolean).Value = poco.FibuDateiExportAktiv;
                cmd.Parameters.Add("[FibuExportPath]", OleDbType.VarWChar, 500).Value = (object)poco.FibuExportPath ?? DBNull.Value;
                cmd.Parameters.Add("[SteuerberaterEmail]", OleDbType.VarWChar, 50).Value = (object)poco.SteuerberaterEmail ?? DBNull.Value;
                cmd.Parameters.Add("[FibuExportEntwurf]", OleDbType.Integer).Value = (int)poco.FibuExportEntwurf;
                cmd.Parameters.Add("[FibuExportErwartetBemerkung]", OleDbType.VarWChar, 1000).Value = (object)poco.FibuExportErwartetBemerkung ?? DBNull.Value;
                cmd.Parameters.Add("[Betriebsnummer]", OleDbType.Integer).Value = poco.Betriebsnummer;
                // These three text values are bound with no DBNull fallback, in line with the
                // required reads of the same columns in ReaderToPoco.
                cmd.Parameters.Add("[ApothekenName]", OleDbType.VarWChar, 100).Value = poco.ApothekenName;
                cmd.Parameters.Add("[Strasse]", OleDbType.VarWChar, 60).Value = poco.Strasse;
                cmd.Parameters.Add("[Ort]", OleDbType.VarWChar, 50).Value = poco.Ort;
                cmd.Parameters.Add("[WebserviceURL]", OleDbType.VarWChar, 500).Value = (object)poco.WebserviceURL ?? DBNull.Value;
                cmd.Parameters.Add("[WebserviceUser]", OleDbType.VarWChar, 50).Value = (object)poco.WebserviceUser ?? DBNull.Value;
                cmd.Parameters.Add("[WebservicePassword]", OleDbType.VarWChar, 50).Value = (object)poco.WebservicePassword ?? DBNull.Value;
                cmd.Parameters.Add("[WebserviceIDF]", OleDbType.VarWChar, 50).Value = (object)poco.WebserviceIDF ?? DBNull.Value;
                // Boxing a nullable int without a value gives null, so ?? picks DBNull.Value; an
                // AVSMandantId of 7 is bound as the boxed integer 7.
                cmd.Parameters.Add("[AVSMandantId]", OleDbType.Integer).Value = (object)poco.AVSMandantId ?? DBNull.Value;
                cmd.Parameters.Add("[AVSTNS]", OleDbType.VarWChar, 50).Value = (object)poco.AVSTNS ?? DBNull.Value;
                cmd.Parameters.Add("[WawiTyp]", OleDbType.Integer).Value = (int)poco.WawiTyp;
                cmd.Parameters.Add("[SicherungsstreckeAktiv]", OleDbType.Boolean).Value = poco.SicherungsstreckeAktiv;
                cmd.Parameters.Add("[SicherungsstreckePfad]", OleDbType.VarWChar, 500).Value = (object)poco.SicherungsstreckePfad ?? DBNull.Value;
                cmd.Parameters.Add("[SicherungsstreckeBenutzer]", OleDbType.VarWChar, 500).Value = (object)poco.SicherungsstreckeBenutzer ?? DBNull.Value;
                cmd.Parameters.Add("[SicherungsstreckeKennwort]", OleDbType.VarWChar, 500).Value = (object)poco.SicherungsstreckeKennwort ?? DBNull.Value;
                cmd.Parameters.Add("[BackupPath]", OleDbType.VarWChar, 255).Value = (object)poco.BackupPath ?? DBNull.Value;
                // Same boxing rule for DateTime?: no value becomes DBNull.Value, any set time is
                // bound as a date.
                cmd.Parameters.Add("[BackupTime]", OleDbType.Date).Value = (object)poco.BackupTime ?? DBNull.Value;
                cmd.Parameters.Add("[BackupGenerations]", OleDbType.Integer).Value = (object)poco.BackupGenerations ?? DBNull.Value;
                cmd.Parameters.Add("[SapWebserviceActive]", OleDbType.Boolean).Value = poco.SapWebserviceActive;
                cmd.Parameters.Add("[ErpWebserviceActive]", OleDbType.Boolean).Value = poco.ErpWebserviceActive;
                cmd.Parameters.Add("[SapWebserviceDeactivationField]", OleDbType.VarWChar, 200).Value = (object)poco.SapWebserviceDeactivationField ?? DBNull.Value;
                cmd.Parameters.Add("[ErpWebserviceDeactivationField]", OleDbType.VarWChar, 200).Value = (object)poco.ErpWebserviceDeactivationField ?? DBNull.Value;
                cmd.Parameters.Add("[Channel]", OleDbType.VarWChar, 10).Value = (object)poco.Channel ?? DBNull.Value;
                cmd.Parameters.Add("[OblezaPointUser]", OleDbType.VarWChar, 50).Value = (object)poco.OblezaPointUser ?? DBNull.Value;
                cmd.Parameters.Add("[OblezaPointPassword]", OleDbType.VarWChar, 50).Value = (object)poco.OblezaPointPassword ?? DBNull.Value;
                cmd.Parameters.Add("[AktionenPlanungFreigabeArt]", OleDbType.Integer).Value = (int)poco.AktionenPlanungFreigabeArt;
                cmd.Parameters.Add("[AktionenAbruferWarnungTage]", OleDbType.Integer).Value = poco.AktionenAbruferWarnungTage;
                cmd.Parameters.Add("[ExportStandardPfad]", OleDbType.VarWChar, 500).Value = (object)poco.ExportStandardPfad ?? DBNull.Value;
                cmd.Parameters.Add("[AVSRestUrl]", OleDbType.VarWChar, 200).Value = (object)poco.AVSRestUrl ?? DBNull.Value;
                cmd.Parameters.Add("[AVSUser]", OleDbType.VarWChar, 50).Value = (object)poco.AVSUser ?? DBNull.Value;
                cmd.Parameters.Add("[AVSPassword]", OleDbType.VarWChar, 50).Value = (object)poco.AVSPassword ?? DBNull.Value;
                cmd.Parameters.Add("[AktionenAktiv]", OleDbType.Boolean).Value = poco.AktionenAktiv;
                cmd.Parameters.Add("[AVSTraceEnabled]", OleDbType.Boolean).Value = poco.AVSTraceEnabled;
                cmd.Parameters.Add("[SentryDisabled]", OleDbType.Boolean).Value = poco.SentryDisabled;
                // Text is the usual command type for a plain SQL string; it is set explicitly
                // before preparing.
                cmd.CommandType = CommandType.Text;
                // Prepare needs each variable-length parameter to have a size, which is why every
                // VarWChar parameter above declares one.
                cmd.Prepare();

                // The affected-row count is not returned; a failing insert, such as one with a
                // duplicate key, surfaces only as the exception ExecuteNonQuery throws.
                cmd.ExecuteNonQuery();

            }
        }

        /// <summary>
        /// Inserts a collection of pocos. Returns number of inserted rows.
        /// </summary>
        public int Insert(IEnumerable<EinstellungenPoco> pocos)
        {
            // Counts the statements that affected at least one row; an empty sequence returns 0
            // without a single insert being run.
            int done = 0;
            // Same statement as the single-row Insert, built and prepared once and reused for
            // every poco.
            using (var cmd = _cmdFactory.CreateOleDbCommand("Insert into [Einstellungen]([Id], [StartDatum], [EvidenzTage], [AgendaTage], [AktionTage], [EmailDienst], [EmailAbsender], [EmailPasswort], [EmailBenutzer], [OwaExchangeUrl], [AutoPrepMail], [EmailSignatur], [SapKundennummer], [WawiUserId], [StornierenArt], [RechnungskontrolleAktiv], [FibuExportAktiv], [FibuDateiExportAktiv], [FibuExportPath], [SteuerberaterEmail], [FibuExportEntwurf], [FibuExportErwartetBemerkung], [Betriebsnummer], [ApothekenName], [Strasse], [Ort], [WebserviceURL], [WebserviceUser], [WebservicePassword], [WebserviceIDF], [AVSMandantId], [AVSTNS], [WawiTyp], [SicherungsstreckeAktiv], [SicherungsstreckePfad], [SicherungsstreckeBenutzer], [SicherungsstreckeKennwort], [BackupPath], [BackupTime], [BackupGenerations], [SapWebserviceActive], [ErpWebserviceActive], [SapWebserviceDeactivationField], [ErpWebserviceDeactivationField], [Channel], [OblezaPointUser], [OblezaPointPassword], [AktionenPlanungFreigabeArt], [AktionenAbruferWarnungTage], [ExportStandardPfad], [AVSRestUrl], [AVSUser], [AVSPassword], [AktionenAktiv], [AVSTraceEnabled], [SentryDisabled]) Values (?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?)"))
            {
                // Parameters are declared without values, in placeholder order, so the command can
                // be prepared once before the loop; the text sizes must already be present at that
                // point for Prepare.
                cmd.Parameters.Add("[Id]", OleDbType.Integer);
                cmd.Parameters.Add("[StartDatum]", OleDbType.Date);
                cmd.Parameters.Add("[EvidenzTage]", OleDbType.Integer);
                cmd.Parameters.Add("[AgendaTage]", OleDbType.Integer);
                cmd.Parameters.Add("[AktionTage]", OleDbType.Integer);
                cmd.Parameters.Add("[EmailDienst]", OleDbType.Integer);
                cmd.Parameters.Add("[EmailAbsender]", OleDbType.VarWChar, 100);
                cmd.Parameters.Add("[EmailPasswort]", OleDbType.VarWChar, 100);
                cmd.Parameters.Add("[EmailBenutzer]", OleDbType.VarWChar, 100);
                cmd.Parameters.Add("[OwaExchangeUrl]", OleDbType.VarWChar, 100);
                cmd.Parameters.Add("[AutoPrepMail]", OleDbType.Boolean);
                cmd.Parameters.Add("[EmailSignatur]", OleDbType.VarWChar, 1000);
                cmd.Parameters.Add("[SapKundennummer]", OleDbType.VarWChar, 50);
                cmd.Parameters.Add("[WawiUserId]", OleDbType.VarWChar, 10);
                cmd.Parameters.Add("[StornierenArt]", OleDbType.Integer);
                cmd.Parameters.Add("[RechnungskontrolleAktiv]", OleDbType.Boolean);
                cmd.Parameters.Add("[FibuExportAktiv]", OleDbType.Boolean);
                cmd.Parameters.Add("[FibuDateiExportAktiv]", OleDbType.Boolean);
                cmd.Parameters.Add("[FibuExportPath]", OleDbType.VarWChar, 500);
                cmd.Parameters.Add("[SteuerberaterEmail]", OleDbType.VarWChar, 50);
                cmd.Parameters.Add("[FibuExportEntwurf]", OleDbType.Integer);
                cmd.Parameters.Add("[FibuExportErwartetBemerkung]", OleDbType.VarWChar, 1000);
                cmd.Parameters.Add("[Betriebsnummer]", OleDbType.Integer);
                cmd.Parameters.Add("[ApothekenName]", OleDbType.VarWChar, 100);
                cmd.Parameters.Add("[Strasse]", OleDbType.VarWChar, 60);
                cmd.Parameters.Add("[Ort]", OleDbType.VarWChar, 50);
                cmd.Parameters.Add("[WebserviceURL]", OleDbType.VarWChar, 500);
                cmd.Parameters.Add("[WebserviceUser]", OleDbType.VarWChar, 50);
                cmd.Parameters.Add("[WebservicePassword]", OleDbType.VarWChar, 50);
                cmd.Parameters.Add("[WebserviceIDF]", OleDbType.VarWChar, 50);
                cmd.Parameters.Add("[AVSMandantId]", OleDbType.Integer);
                cmd.Parameters.Add("[AVSTNS]", OleDbType.VarWChar, 50);
                cmd.Parameters.Add("[WawiTyp]", OleDbType.Integer);
                cmd.Parameters.Add("[SicherungsstreckeAktiv]", OleDbType.Boolean);
                cmd.Parameters.Add("[SicherungsstreckePfad]", OleDbType.VarWChar, 500);
                cmd.Parameters.Add("[SicherungsstreckeBenutzer]", OleDbType.VarWChar, 500);
                cmd.Parameters.Add("[SicherungsstreckeKennwort]", OleDbType.VarWChar, 500);
                cmd.Parameters.Add("[BackupPath]", OleDbType.VarWChar, 255);
                cmd.Parameters.Add("[BackupTime]", OleDbType.Date);
                cmd.Parameters.Add("[BackupGenerations]", OleDbType.Integer);
                cmd.Parameters.Add("[SapWebserviceActive]", OleDbType.Boolean);
                cmd.Parameters.Add("[ErpWebserviceActive]", OleDbType.Boolean);
                cmd.Parameters.Add("[SapWebserviceDeactivationField]", OleDbType.VarWChar, 200);
                cmd.Parameters.Add("[ErpWebserviceDeactivationField]", OleDbType.VarWChar, 200);
                cmd.Parameters.Add("[Channel]", OleDbType.VarWChar, 10);
                cmd.Parameters.Add("[OblezaPointUser]", OleDbType.VarWChar, 50);
                cmd.Parameters.Add("[OblezaPointPassword]", OleDbType.VarWChar, 50);
                cmd.Parameters.Add("[AktionenPlanungFreigabeArt]", OleDbType.Integer);
                cmd.Parameters.Add("[AktionenAbruferWarnungTage]", OleDbType.Integer);
                cmd.Parameters.Add("[ExportStandardPfad]", OleDbType.VarWChar, 500);
                cmd.Parameters.Add("[AVSRestUrl]", OleDbType.VarWChar, 200);
                cmd.Parameters.Add("[AVSUser]", OleDbType.VarWChar, 50);
                cmd.Parameters.Add("[AVSPassword]", OleDbType.VarWChar, 50);
                cmd.Parameters.Add("[AktionenAktiv]", OleDbType.Boolean);
                cmd.Parameters.Add("[AVSTraceEnabled]", OleDbType.Boolean);
                cmd.Parameters.Add("[SentryDisabled]", OleDbType.Boolean);
                cmd.CommandType = CommandType.Text;
                cmd.Prepare();
                // Each iteration assigns every parameter, so no value from the previous poco
                // carries over to the next row.
                foreach (var poco in pocos)
                {
                    // Lookup by name only finds the parameter; its position, fixed when it was
                    // added, decides which placeholder it fills.
                    cmd.Parameters["[Id]"].Value = poco.Id;
                    cmd.Parameters["[StartDatum]"].Value = poco.StartDatum;
                    cmd.Parameters["[EvidenzTage]"].Value = poco.EvidenzTage;
                    cmd.Parameters["[AgendaTage]"].Value = poco.AgendaTage;
                    cmd.Parameters["[AktionTage]"].Value = poco.AktionTage;
                    cmd.Parameters["[EmailDienst]"].Value = (int)poco.EmailDienst;
                    cmd.Parameters["[EmailAbsender]"].Value = (object)poco.EmailAbsender ?? DBNull.Value;
                    cmd.Parameters["[EmailPasswort]"].Value = (object)poco.EmailPasswort ?? DBNull.Value;
                    cmd.Parameters["[EmailBenutzer]"].Value = (object)poco.EmailBenutzer ?? DBNull.Value;
                    cmd.Parameters["[OwaExchangeUrl]"].Value = (object)poco.OwaExchangeUrl ?? DBNull.Value;
                    cmd.Parameters["[AutoPrepMail]"].Value = poco.AutoPrepMail;
                    cmd.Parameters["[EmailSignatur]"].Value = (object)poco.EmailSignatur ?? DBNull.Value;
                    cmd.Parameters["[SapKundennummer]"].Value = (object)poco.SapKundennummer ?? DBNull.Value;
                    cmd.Parameters["[WawiUserId]"].Value = (object)poco.WawiUserId ?? DBNull.Value;
                    cmd.Parameters["[StornierenArt]"].Value = (int)poco.StornierenArt;
                    cmd.Parameters["[RechnungskontrolleAktiv]"].Value = poco.RechnungskontrolleAktiv;
                    cmd.Parameters["[FibuExportAktiv]"].Value = poco.FibuExportAktiv;
                    cmd.Parameters["[FibuDateiExportAktiv]"].Value = poco.FibuDateiExportAktiv;
                    cmd.Parameters["[FibuExportPath]"].Value = (object)poco.FibuExportPath ?? DBNull.Value;
                    cmd.Parameters["[SteuerberaterEmail]"].Value = (object)poco.SteuerberaterEmail ?? DBNull.Value;
                    cmd.Parameters["[FibuExportEntwurf]"].Value = (int)poco.FibuExportEntwurf;
                    cmd.Parameters["[FibuExportErwartetBemerkung]"].Value = (object)poco.FibuExportErwartetBemerkung ?? DBNull.Value;
                    cmd.Parameters["[Betriebsnummer]"].Value = poco.Betriebsnummer;
                    cmd.Parameters["[ApothekenName]"].Value = poco.ApothekenName;
                    cmd.Parameters["[Strasse]"].Value = poco.Strasse;
                    cmd.Parameters["[Ort]"].Value = poco.Ort;
                    cmd.Parameters["[WebserviceURL]"].Value = (object)poco.WebserviceURL ?? DBNull.Value;
                    cmd.Parameters["[WebserviceUser]"].Value = (object)poco.WebserviceUser ?? DBNull.Value;
                    cmd.Parameters["[WebservicePassword]"].Value = (object)poco.WebservicePassword ?? DBNull.Value;
                    cmd.Parameters["[WebserviceIDF]"].Value = (object)poco.WebserviceIDF ?? DBNull.Value;
                    cmd.Parameters["[AVSMandantId]"].Value = (object)poco.AVSMandantId ?? DBNull.Value;
                    cmd.Parameters["[AVSTNS]"].Value = (object)poco.AVSTNS ?? DBNull.Value;
                    cmd.Parameters["[WawiTyp]"].Value = (int)poco.WawiTyp;
                    cmd.Parameters["[SicherungsstreckeAktiv]"].Value = poco.SicherungsstreckeAktiv;
                    cmd.Parameters["[SicherungsstreckePfad]"].Value = (object)poco.SicherungsstreckePfad ?? DBNull.Value;
                    cmd.Parameters["[SicherungsstreckeBenutzer]"].Value = (object)poco.SicherungsstreckeBenutzer ?? DBNull.Value;
                    cmd.Parameters["[SicherungsstreckeKennwort]"].Value = (object)poco.SicherungsstreckeKennwort ?? DBNull.Value;
                    cmd.Parameters["[BackupPath]"].Value = (object)poco.BackupPath ?? DBNull.Value;
                    cmd.Parameters["[BackupTime]"].Value = (object)poco.BackupTime ?? DBNull.Value;
                    cmd.Parameters["[BackupGenerations]"].Value = (object)poco.BackupGenerations ?? DBNull.Value;
                    cmd.Parameters["[SapWebserviceActive]"].Value = poco.SapWebserviceActive;
                    cmd.Parameters["[ErpWebserviceActive]"].Value = poco.ErpWebserviceActive;
                    cmd.Parameters["[SapWebserviceDeactivationField]"].Value = (object)poco.SapWebserviceDeactivationField ?? DBNull.Value;
                    cmd.Parameters["[ErpWebserviceDeactivationField]"].Value = (object)poco.ErpWebserviceDeactivationField ?? DBNull.Value;
                    cmd.Parameters["[Channel]"].Value = (object)poco.Channel ?? DBNull.Value;
                    cmd.Parameters["[OblezaPointUser]"].Value = (object)poco.OblezaPointUser ?? DBNull.Value;
                    cmd.Parameters["[OblezaPointPassword]"].Value = (object)poco.OblezaPointPassword ?? DBNull.Value;
                    cmd.Parameters["[AktionenPlanungFreigabeArt]"].Value = (int)poco.AktionenPlanungFreigabeArt;
                    cmd.Parameters["[AktionenAbruferWarnungTage]"].Value = poco.AktionenAbruferWarnungTage;
                    cmd.Parameters["[ExportStandardPfad]"].Value = (object)poco.ExportStandardPfad ?? DBNull.Value;
                    cmd.Parameters["[AVSRestUrl]"].Value = (object)poco.AVSRestUrl ?? DBNull.Value;
                    cmd.Parameters["[AVSUser]"].Value = (object)poco.AVSUser ?? DBNull.Value;
                    cmd.Parameters["[AVSPassword]"].Value = (object)poco.AVSPassword ?? DBNull.Value;
                    cmd.Parameters["[AktionenAktiv]"].Value = poco.AktionenAktiv;
                    cmd.Parameters["[AVSTraceEnabled]"].Value = poco.AVSTraceEnabled;
                    cmd.Parameters["[SentryDisabled]"].Value = poco.SentryDisabled;
                    // ExecuteNonQuery returns the affected row count; only a positive count adds
                    // to done, so inserting three pocos normally returns 3.
                    if (cmd.ExecuteNonQuery() > 0)
                    {
                        done++;
                    }
                }
            }
            // An exception in the middle of the loop leaves this method before the count is
            // returned.
            return done;
        }
        #endregion Insert


        #region Update
        /// <summary>
        /// Updates the given poco in database table [Einstellungen] based on it's key. 
        /// All columns are updated including any fields that can be null.
        /// This method assumes that all columns are updateable, that the key columns are never updated and are all non-null columns.
        /// </summary>
        public bool Update(EinstellungenPoco poco)
        {
            // Sets every column except Id, in column order, and matches the row with Where [Id]=?
            // at the end. Because OleDb binds by position, the Id parameter has to be added last
            // so that it fills the Where placeholder.
            using (var cmd = _cmdFactory.CreateOleDbCommand(@"Update [Einstellungen] Set [StartDatum]=?, [EvidenzTage]=?, [AgendaTage]=?, [AktionTage]=?, [EmailDienst]=?, [EmailAbsender]=?, [EmailPasswort]=?, [EmailBenutzer]=?, [OwaExchangeUrl]=?, [AutoPrepMail]=?, [EmailSignatur]=?, [SapKundennummer]=?, [WawiUserId]=?, [StornierenArt]=?, [RechnungskontrolleAktiv]=?, [FibuExportAktiv]=?, [FibuDateiExportAktiv]=?, [FibuExportPath]=?, [SteuerberaterEmail]=?, [FibuExportEntwurf]=?, [FibuExportErwartetBemerkung]=?, [Betriebsnummer]=?, [ApothekenName]=?, [Strasse]=?, [Ort]=?, [WebserviceURL]=?, [WebserviceUser]=?, [WebservicePassword]=?, [WebserviceIDF]=?, [AVSMandantId]=?, [AVSTNS]=?, [WawiTyp]=?, [SicherungsstreckeAktiv]=?, [SicherungsstreckePfad]=?, [SicherungsstreckeBenutzer]=?, [SicherungsstreckeKennwort]=?, [BackupPath]=?, [BackupTime]=?, [BackupGenerations]=?, [SapWebserviceActive]=?, [ErpWebserviceActive]=?, [SapWebserviceDeactivationField]=?, [ErpWebserviceDeactivationField]=?, [Channel]=?, [OblezaPointUser]=?, [OblezaPointPassword]=?, [AktionenPlanungFreigabeArt]=?, [AktionenAbruferWarnungTage]=?, [ExportStandardPfad]=?, [AVSRestUrl]=?, [AVSUser]=?, [AVSPassword]=?, [AktionenAktiv]=?, [AVSTraceEnabled]=?, [SentryDisabled]=?
  Where [Id]=?"))
            {
                // Value conversions match Insert: enums cast to int, optional values replaced by
                // DBNull.Value.
                cmd.Parameters.Add("[StartDatum]", OleDbType.Date).Value = poco.StartDatum;
                cmd.Parameters.Add("[EvidenzTage]", OleDbType.Integer).Value = poco.EvidenzTage;
                cmd.Parameters.Add("[AgendaTage]", OleDbType.Integer).Value = poco.AgendaTage;
                cmd.Parameters.Add("[AktionTage]", OleDbType.Integer).Value = poco.AktionTage;
                cmd.Parameters.Add("[EmailDienst]", OleDbType.Integer).Value = (int)poco.EmailDienst;
                cmd.Parameters.Add("[EmailAbsender]", OleDbType.VarWChar, 100).Value = (object)poco.EmailAbsender ?? DBNull.Value;
                cmd.Parameters.Add("[EmailPasswort]", OleDbType.VarWChar, 100).Value = (object)poco.EmailPasswort ?? DBNull.Value;
                cmd.Parameters.Add("[EmailBenutzer]", OleDbType.VarWChar, 100).Value = (object)poco.EmailBenutzer ?? DBNull.Value;
                cmd.Parameters.Add("[OwaExchangeUrl]", OleDbType.VarWChar, 100).Value = (object)poco.OwaExchangeUrl ?? DBNull.Value;
                cmd.Parameters.Add("[AutoPrepMail]", OleDbType.Boolean).Value = poco.AutoPrepMail;
                cmd.Parameters.Add("[EmailSignatur]", OleDbType.VarWChar, 1000).Value = (object)poco.EmailSignatur ?? DBNull.Value;
                cmd.Parameters.Add("[SapKundennummer]", OleDbType.VarWChar, 50).Value = (object)poco.SapKundennummer ?? DBNull.Value;
                cmd.Parameters.Add("[WawiUserId]", OleDbType.VarWChar, 10).Value = (object)poco.WawiUserId ?? DBNull.Value;
                cmd.Parameters.Add("[StornierenArt]", OleDbType.Integer).Value = (int)poco.StornierenArt;
                cmd.Parameters.Add("[RechnungskontrolleAktiv]", OleDbType.Boolean).Value = poco.RechnungskontrolleAktiv;
                cmd.Parameters.Add("[FibuExportAktiv]", OleDbType.Boolean).Value = poco.FibuExportAktiv;
                cmd.Parameters.Add("[FibuDateiExportAktiv]", OleDbType.Boolean).Value = poco.FibuDateiExportAktiv;
                cmd.Parameters.Add("[FibuExportPath]", OleDbType.VarWChar, 500).Value = (object)poco.FibuExportPath ?? DBNull.Value;
                cmd.Parameters.Add("[SteuerberaterEmail]", OleDbType.VarWChar, 50).Value = (object)poco.SteuerberaterEmail ?? DBNull.Value;
                cmd.Parameters.Add("[FibuExportEntwurf]", OleDbType.Integer).Value = (int)poco.FibuExportEntwurf;
                cmd.Parameters.Add("[FibuExportErwartetBemerkung]", OleDbType.VarWChar, 1000).Value = (object)poco.FibuExportErwartetBemerkung ?? DBNull.Value;
                cmd.Parameters.Add("[Betriebsnummer]", OleDbType.Integer).Value = poco.Betriebsnummer;
                cmd.Parameters.Add("[ApothekenName]", OleDbType.VarWChar, 100).Value = poco.ApothekenName;
                cmd.Parameters.Add("[Strasse]", OleDbType.VarWChar, 60).Value = poco.Strasse;
                cmd.Parameters.Add("[Ort]", OleDbType.VarWChar, 50).Value = poco.Ort;
                cmd.Parameters.Add("[WebserviceURL]", OleDbType.VarWChar, 500).Value = (object)poco.WebserviceURL ?? DBNull.Value;
                cmd.Parameters.Add("[WebserviceUser]", OleDbType.VarWChar, 50).Value = (object)poco.WebserviceUser ?? DBNull.Value;
                cmd.Parameters.Add("[WebservicePassword]", OleDbType.VarWChar, 50).Value = (object)poco.WebservicePassword ?? DBNull.Value;
                cmd.Parameters.Add("[WebserviceIDF]", OleDbType.VarWChar, 50).Value = (object)poco.WebserviceIDF ?? DBNull.Value;
                cmd.Parameters.Add("[AVSMandantId]", OleDbType.Integer).Value = (object)poco.AVSMandantId ?? DBNull.Value;
                cmd.Parameters.Add("[AVSTNS]", OleDbType.VarWChar, 50).Value = (object)poco.AVSTNS ?? DBNull.Value;
                cmd.Parameters.Add("[WawiTyp]", OleDbType.Integer).Value = (int)poco.WawiTyp;
                cmd.Parameters.Add("[SicherungsstreckeAktiv]", OleDbType.Boolean).Value = poco.SicherungsstreckeAktiv;
                cmd.Parameters.Add("[SicherungsstreckePfad]", OleDbType.VarWChar, 500).Value = (object)poco.SicherungsstreckePfad ?? DBNull.Value;
                cmd.Parameters.Add("[SicherungsstreckeBenutzer]", OleDbType.VarWChar, 500).Value = (object)poco.SicherungsstreckeBenutzer ?? DBNull.Value;
                cmd.Parameters.Add("[SicherungsstreckeKennwort]", OleDbType.VarWChar, 500).Value = (object)poco.SicherungsstreckeKennwort ?? DBNull.Value;
                cmd.Parameters.Add("[BackupPath]", OleDbType.VarWChar, 255).Value = (object)poco.BackupPath ?? DBNull.Value;
                cmd.Parameters.Add("[BackupTime]", OleDbType.Date).Value = (object)poco.BackupTime ?? DBNull.Value;
                cmd.Parameters.Add("[BackupGenerations]", OleDbType.Integer).Value = (object)poco.BackupGenerations ?? DBNull.Value;
                cmd.Parameters.Add("[SapWebserviceActive]", OleDbType.Boolean).Value = poco.SapWebserviceActive;
                cmd.Parameters.Add("[ErpWebserviceActive]", OleDbType.Boolean).Value = poco.ErpWebserviceActive;
                cmd.Parameters.Add("[SapWebserviceDeactivationField]", OleDbType.VarWChar, 200).Value = (object)poco.SapWebserviceDeactivationField ?? DBNull.Value;
                cmd.Parameters.Add("[ErpWebserviceDeactivationField]", OleDbType.VarWChar, 200).Value = (object)poco.ErpWebserviceDeactivationField ?? DBNull.Value;
                cmd.Parameters.Add("[Channel]", OleDbType.VarWChar, 10).Value = (object)poco.Channel ?? DBNull.Value;
                cmd.Parameters.Add("[OblezaPointUser]", OleDbType.VarWChar, 50).Value = (object)poco.OblezaPointUser ?? DBNull.Value;
                cmd.Parameters.Add("[OblezaPointPassword]", OleDbType.VarWChar, 50).Value = (object)poco.OblezaPointPassword ?? DBNull.Value;
                cmd.Parameters.Add("[AktionenPlanungFreigabeArt]", OleDbType.Integer).Value = (int)poco.AktionenPlanungFreigabeArt;
                cmd.Parameters.Add("[AktionenAbruferWarnungTage]", OleDbType.Integer).Value = poco.AktionenAbruferWarnungTage;
                cmd.Parameters.Add("[ExportStandardPfad]", OleDbType.VarWChar, 500).Value = (object)poco.ExportStandardPfad ?? DBNull.Value;
                cmd.Parameters.Add("[AVSRestUrl]", OleDbType.VarWChar, 200).Value = (object)poco.AVSRestUrl ?? DBNull.Value;
                cmd.Parameters.Add("[AVSUser]", OleDbType.VarWChar, 50).Value = (object)poco.AVSUser ?? DBNull.Value;
                cmd.Parameters.Add("[AVSPassword]", OleDbType.VarWChar, 50).Value = (object)poco.AVSPassword ?? DBNull.Value;
                cmd.Parameters.Add("[AktionenAktiv]", OleDbType.Boolean).Value = poco.AktionenAktiv;
                cmd.Parameters.Add("[AVSTraceEnabled]", OleDbType.Boolean).Value = poco.AVSTraceEnabled;
                cmd.Parameters.Add("[SentryDisabled]", OleDbType.Boolean).Value = poco.SentryDisabled;
                // Added last on purpose: it is the final '?' in the statement, the one in the
                // Where clause.
                cmd.Parameters.Add("[Id]", OleDbType.Integer).Value = poco.Id;
                cmd.CommandType = CommandType.Text;
                cmd.Prepare();

                // True when at least one row was changed, false when no row has this Id; no row is
                // inserted in that case.
                return cmd.ExecuteNonQuery() > 0;

            }
        }

        /// <summary>
        /// Updates a collection of pocos. Returns number of updated rows.
        /// </summary>
        public int Update(IEnumerable<EinstellungenPoco> pocos)
        {
            int done = 0;
            // Same Update statement as the single-row overload, prepared once and reused for each
            // poco.
            using (var cmd = _cmdFactory.CreateOleDbCommand(@"Update [Einstellungen] Set [StartDatum]=?, [EvidenzTage]=?, [AgendaTage]=?, [AktionTage]=?, [EmailDienst]=?, [EmailAbsender]=?, [EmailPasswort]=?, [EmailBenutzer]=?, [OwaExchangeUrl]=?, [AutoPrepMail]=?, [EmailSignatur]=?, [SapKundennummer]=?, [WawiUserId]=?, [StornierenArt]=?, [RechnungskontrolleAktiv]=?, [FibuExportAktiv]=?, [FibuDateiExportAktiv]=?, [FibuExportPath]=?, [SteuerberaterEmail]=?, [FibuExportEntwurf]=?, [FibuExportErwartetBemerkung]=?, [Betriebsnummer]=?, [ApothekenName]=?, [Strasse]=?, [Ort]=?, [WebserviceURL]=?, [WebserviceUser]=?, [WebservicePassword]=?, [WebserviceIDF]=?, [AVSMandantId]=?, [AVSTNS]=?, [WawiTyp]=?, [SicherungsstreckeAktiv]=?, [SicherungsstreckePfad]=?, [SicherungsstreckeBenutzer]=?, [SicherungsstreckeKennwort]=?, [BackupPath]=?, [BackupTime]=?, [BackupGenerations]=?, [SapWebserviceActive]=?, [ErpWebserviceActive]=?, [SapWebserviceDeactivationField]=?, [ErpWebserviceDeactivationField]=?, [Channel]=?, [OblezaPointUser]=?, [OblezaPointPassword]=?, [AktionenPlanungFreigabeArt]=?, [AktionenAbruferWarnungTage]=?, [ExportStandardPfad]=?, [AVSRestUrl]=?, [AVSUser]=?, [AVSPassword]=?, [AktionenAktiv]=?, [AVSTraceEnabled]=?, [SentryDisabled]=?
  Where [Id]=?"))
            {
                // Declared in placeholder order without values, ending with Id for the Where
                // clause, so the command can be prepared before any values are known.
                cmd.Parameters.Add("[StartDatum]", OleDbType.Date);
                cmd.Parameters.Add("[EvidenzTage]", OleDbType.Integer);
                cmd.Parameters.Add("[AgendaTage]", OleDbType.Integer);
                cmd.Parameters.Add("[AktionTage]", OleDbType.Integer);
                cmd.Parameters.Add("[EmailDienst]", OleDbType.Integer);
                cmd.Parameters.Add("[EmailAbsender]", OleDbType.VarWChar, 100);
                cmd.Parameters.Add("[EmailPasswort]", OleDbType.VarWChar, 100);
                cmd.Parameters.Add("[EmailBenutzer]", OleDbType.VarWChar, 100);
                cmd.Parameters.Add("[OwaExchangeUrl]", OleDbType.VarWChar, 100);
                cmd.Parameters.Add("[AutoPrepMail]", OleDbType.Boolean);
                cmd.Parameters.Add("[EmailSignatur]", OleDbType.VarWChar, 1000);
                cmd.Parameters.Add("[SapKundennummer]", OleDbType.VarWChar, 50);
                cmd.Parameters.Add("[WawiUserId]", OleDbType.VarWChar, 10);
                cmd.Parameters.Add("[StornierenArt]", OleDbType.Integer);
                cmd.Parameters.Add("[RechnungskontrolleAktiv]", OleDbType.Boolean);
                cmd.Parameters.Add("[FibuExportAktiv]", OleDbType.Boolean);
                cmd.Parameters.Add("[FibuDateiExportAktiv]", OleDbType.Boolean);
                cmd.Parameters.Add("[FibuExportPath]", OleDbType.VarWChar, 500);
                cmd.Parameters.Add("[SteuerberaterEmail]", OleDbType.VarWChar, 50);
                cmd.Parameters.Add("[FibuExportEntwurf]", OleDbType.Integer);
                cmd.Parameters.Add("[FibuExportErwartetBemerkung]", OleDbType.VarWChar, 1000);
                cmd.Parameters.Add("[Betriebsnummer]", OleDbType.Integer);
                cmd.Parameters.Add("[ApothekenName]", OleDbType.VarWChar, 100);
                cmd.Parameters.Add("[Strasse]", OleDbType.VarWChar, 60);
                cmd.Parameters.Add("[Ort]", OleDbType.VarWChar, 50);
                cmd.Parameters.Add("[WebserviceURL]", OleDbType.VarWChar, 500);
                cmd.Parameters.Add("[WebserviceUser]", OleDbType.VarWChar, 50);
                cmd.Parameters.Add("[WebservicePassword]", OleDbType.VarWChar, 50);
                cmd.Parameters.Add("[WebserviceIDF]", OleDbType.VarWChar, 50);
                cmd.Parameters.Add("[AVSMandantId]", OleDbType.Integer);
                cmd.Parameters.Add("[AVSTNS]", OleDbType.VarWChar, 50);
                cmd.Parameters.Add("[WawiTyp]", OleDbType.Integer);
                cmd.Parameters.Add("[SicherungsstreckeAktiv]", OleDbType.Boolean);
                cmd.Parameters.Add("[SicherungsstreckePfad]", OleDbType.VarWChar, 500);
                cmd.Parameters.Add("[SicherungsstreckeBenutzer]", OleDbType.VarWChar, 500);
                cmd.Parameters.Add("[SicherungsstreckeKennwort]", OleDbType.VarWChar, 500);
                cmd.Parameters.Add("[BackupPath]", OleDbType.VarWChar, 255);
                cmd.Parameters.Add("[BackupTime]", OleDbType.Date);
                cmd.Parameters.Add("[BackupGenerations]", OleDbType.Integer);
                cmd.Parameters.Add("[SapWebserviceActive]", OleDbType.Boolean);
                cmd.Parameters.Add("[ErpWebserviceActive]", OleDbType.Boolean);
                cmd.Parameters.Add("[SapWebserviceDeactivationField]", OleDbType.VarWChar, 200);
                cmd.Parameters.Add("[ErpWebserviceDeactivationField]", OleDbType.VarWChar, 200);
                cmd.Parameters.Add("[Channel]", OleDbType.VarWChar, 10);
                cmd.Parameters.Add("[OblezaPointUser]", OleDbType.VarWChar, 50);
                cmd.Parameters.Add("[OblezaPointPassword]", OleDbType.VarWChar, 50);
                cmd.Parameters.Add("[AktionenPlanungFreigabeArt]", OleDbType.Integer);
                cmd.Parameters.Add("[AktionenAbruferWarnungTage]", OleDbType.Integer);
                cmd.Parameters.Add("[ExportStandardPfad]", OleDbType.VarWChar, 500);
                cmd.Parameters.Add("[AVSRestUrl]", OleDbType.VarWChar, 200);
                cmd.Parameters.Add("[AVSUser]", OleDbType.VarWChar, 50);
                cmd.Parameters.Add("[AVSPassword]", OleDbType.VarWChar, 50);
                cmd.Parameters.Add("[AktionenAktiv]", OleDbType.Boolean);
                cmd.Parameters.Add("[AVSTraceEnabled]", OleDbType.Boolean);
                cmd.Parameters.Add("[SentryDisabled]", OleDbType.Boolean);
                // Id again comes last, matching the Where placeholder.
                cmd.Parameters.Add("[Id]", OleDbType.Integer);
                cmd.CommandType = CommandType.Text;
                cmd.Prepare();
                // Every parameter, the key included, is reassigned per poco, so each execution
                // updates exactly the row this poco's Id names.
                foreach (var poco in pocos)
                {
                    cmd.Parameters["[StartDatum]"].Value = poco.StartDatum;
                    cmd.Parameters["[EvidenzTage]"].Value = poco.EvidenzTage;
                    cmd.Parameters["[AgendaTage]"].Value = poco.AgendaTage;
                    cmd.Parameters["[AktionTage]"].Value = poco.AktionTage;
                    cmd.Parameters["[EmailDienst]"].Value = (int)poco.EmailDienst;
                    cmd.Parameters["[EmailAbsender]"].Value = (object)poco.EmailAbsender ?? DBNull.Value;
                    cmd.Parameters["[EmailPasswort]"].Value = (object)poco.EmailPasswort ?? DBNull.Value;
                    cmd.Parameters["[EmailBenutzer]"].Value = (object)poco.EmailBenutzer ?? DBNull.Value;
                    cmd.Parameters["[OwaExchangeUrl]"].Value = (object)poco.OwaExchangeUrl ?? DBNull.Value;
                    cmd.Parameters["[AutoPrepMail]"].Value = poco.AutoPrepMail;
                    cmd.Parameters["[EmailSignatur]"].Value = (object)poco.EmailSignatur ?? DBNull.Value;
                    cmd.Parameters["[SapKundennummer]"].Value = (object)poco.SapKundennummer ?? DBNull.Value;
                    cmd.Parameters["[WawiUserId]"].Value = (object)poco.WawiUserId ?? DBNull.Value;
                    cmd.Parameters["[StornierenArt]"].Value = (int)poco.StornierenArt;
                    cmd.Parameters["[RechnungskontrolleAktiv]"].Value = poco.RechnungskontrolleAktiv;
                    cmd.Parameters["[FibuExportAktiv]"].Value = poco.FibuExportAktiv;
                    cmd.Parameters["[FibuDateiExportAktiv]"].Value = poco.FibuDateiExportAktiv;
                    cmd.Parameters["[FibuExportPath]"].Value = (object)poco.FibuExportPath ?? DBNull.Value;
                    cmd.Parameters["[SteuerberaterEmail]"].Value = (object)poco.SteuerberaterEmail ?? DBNull.Value;
                    cmd.Parameters["[FibuExportEntwurf]"].Value = (int)poco.FibuExportEntwurf;
                    cmd.Parameters["[FibuExportErwartetBemerkung]"].Value = (object)poco.FibuExportErwartetBemerkung ?? DBNull.Value;
                    cmd.Parameters["[Betriebsnummer]"].Value = poco.Betriebsnummer;
                    cmd.Parameters["[ApothekenName]"].Value = poco.ApothekenName;
                    cmd.Parameters["[Strasse]"].Value = poco.Strasse;
                    cmd.Parameters["[Ort]"].Value = poco.Ort;
                    cmd.Parameters["[WebserviceURL]"].Value = (object)poco.WebserviceURL ?? DBNull.Value;
                    cmd.Parameters["[WebserviceUser]"].Value = (object)poco.WebserviceUser ?? DBNull.Value;
                    cmd.Parameters["[WebservicePassword]"].Value = (object)poco.WebservicePassword ?? DBNull.Value;
                    cmd.Parameters["[WebserviceIDF]"].Value = (object)poco.WebserviceIDF ?? DBNull.Value;
                    cmd.Parameters["[AVSMandantId]"].Value = (object)poco.AVSMandantId ?? DBNull.Value;
                    cmd.Parameters["[AVSTNS]"].Value = (object)poco.AVSTNS ?? DBNull.Value;
                    cmd.Parameters["[WawiTyp]"].Value = (int)poco.WawiTyp;
                    cmd.Parameters["[SicherungsstreckeAktiv]"].Value = poco.SicherungsstreckeAktiv;
                    cmd.Parameters["[SicherungsstreckePfad]"].Value = (object)poco.SicherungsstreckePfad ?? DBNull.Value;
                    cmd.Parameters["[SicherungsstreckeBenutzer]"].Value = (object)poco.SicherungsstreckeBenutzer ?? DBNull.Value;
                    cmd.Parameters["[SicherungsstreckeKennwort]"].Value = (object)poco.SicherungsstreckeKennwort ?? DBNull.Value;
                    cmd.Parameters["[BackupPath]"].Value = (object)poco.BackupPath ?? DBNull.Value;
                    cmd.Parameters["[BackupTime]"].Value = (object)poco.BackupTime ?? DBNull.Value;
                    cmd.Parameters["[BackupGenerations]"].Value = (object)poco.BackupGenerations ?? DBNull.Value;
                    cmd.Parameters["[SapWebserviceActive]"].Value = poco.SapWebserviceActive;
                    cmd.Parameters["[ErpWebserviceActive]"].Value = poco.ErpWebserviceActive;
                    cmd.Parameters["[SapWebserviceDeactivationField]"].Value = (object)poco.SapWebserviceDeactivationField ?? DBNull.Value;
                    cmd.Parameters["[ErpWebserviceDeactivationField]"].Value = (object)poco.ErpWebserviceDeactivationField ?? DBNull.Value;
                    cmd.Parameters["[Channel]"].Value = (object)poco.Channel ?? DBNull.Value;
                    cmd.Parameters["[OblezaPointUser]"].Value = (object)poco.OblezaPointUser ?? DBNull.Value;
                    cmd.Parameters["[OblezaPointPassword]"].Value = (object)poco.OblezaPointPassword ?? DBNull.Value;
                    cmd.Parameters["[AktionenPlanungFreigabeArt]"].Value = (int)poco.AktionenPlanungFreigabeArt;
                    cmd.Parameters["[AktionenAbruferWarnungTage]"].Value = poco.AktionenAbruferWarnungTage;
                    cmd.Parameters["[ExportStandardPfad]"].Value = (object)poco.ExportStandardPfad ?? DBNull.Value;
                    cmd.Parameters["[AVSRestUrl]"].Value = (object)poco.AVSRestUrl ?? DBNull.Value;
                    cmd.Parameters["[AVSUser]"].Value = (object)poco.AVSUser ?? DBNull.Value;
                    cmd.Parameters["[AVSPassword]"].Value = (object)poco.AVSPassword ?? DBNull.Value;
                    cmd.Parameters["[AktionenAktiv]"].Value = poco.AktionenAktiv;
                    cmd.Parameters["[AVSTraceEnabled]"].Value = poco.AVSTraceEnabled;
                    cmd.Parameters["[SentryDisabled]"].Value = poco.SentryDisabled;
                    // The key is set on each pass like any other value; a poco whose Id has no row
                    // changes nothing.
                    cmd.Parameters["[Id]"].Value = poco.Id;
                    // A poco whose Id matches no row affects 0 rows and is not counted; with three
                    // pocos of which one has an unknown Id, the method returns 2.
                    if (cmd.ExecuteNonQuery() > 0)
                    {
                        done++;
                    }
                }
            }
            // The count reflects only the updates that changed at least one row.
            return done;
        }
        #endregion Update


        #region Delete


        /// <summary>
        /// Deletes the given poco from database table [Einstellungen] based on it's primary key. 
        /// </summary>
        public void Delete(EinstellungenPoco poco)
        {
            // Deletes by Id only. The "\r\n" inside the SQL is plain whitespace between the table
            // name and the Where clause.
            using (var cmd = _cmdFactory.CreateOleDbCommand("Delete From [Einstellungen]\r\n  Where [Id]=?"))
            {
                // Only the key is read from the poco.
                cmd.Parameters.Add("[Id]", OleDbType.Integer).Value = poco.Id;
                cmd.CommandType = CommandType.Text;
                cmd.Prepare();

                // The affected-row count is discarded, so deleting an Id that does not exist is
                // silent.
                cmd.ExecuteNonQuery();

            }
        }

        /// <summary>
        /// Batch deletes a collection of pocos. Returns number of rows or entities.
        /// </summary>
        public int Delete(IEnumerable<EinstellungenPoco> pocos)
        {
            // Counts pocos whose delete removed at least one row; an empty sequence returns 0.
            int done = 0;
            // One prepared statement serves every poco in the sequence.
            using (var cmd = _cmdFactory.CreateOleDbCommand("Delete From [Einstellungen]\r\n  Where [Id]=?"))
            {
                // Declared once without a value so the command can be prepared before the loop;
                // each pass then only replaces the value.
                cmd.Parameters.Add("[Id]", OleDbType.Integer);
                cmd.CommandType = CommandType.Text;
                cmd.Prepare();
                foreach (var poco in pocos)
                {
                    cmd.Parameters["[Id]"].Value = poco.Id;
                    // Deleting the same Id twice counts once: the second pass finds no row and
                    // affects 0 rows.
                    if (cmd.ExecuteNonQuery() > 0)
                    {
                        done++;
                    }
                }
            }
            return done;
        }



        /// <summary>
        /// Delete all from the database table [Einstellungen]. 
        /// </summary>
        public void DeleteAll()
        {
            // No Where clause, so every row of the table is removed.
            using (var cmd = _cmdFactory.CreateOleDbCommand("Delete From [Einstellungen]"))
            {
                cmd.CommandType = CommandType.Text;
                // Prepare runs even though the statement has no parameters, the same sequence as
                // in the other write methods.
                cmd.Prepare();

                cmd.ExecuteNonQuery();

            }
        }


        #endregion Delete



        #endregion Write



        #region Methods to possibly override

        /// <summary>
        /// Hook for work on the finished read result; here it returns the same list untouched, so
        /// ReadAllFromCmd's result is exactly the rows that were read.
        /// </summary>
        private List<EinstellungenPoco> ReadAllFromCmdPostProcessRelations(List<EinstellungenPoco> result, bool includeRelations)
        {
            return result;
        }

        #endregion Methods to possibly override
    }
}
