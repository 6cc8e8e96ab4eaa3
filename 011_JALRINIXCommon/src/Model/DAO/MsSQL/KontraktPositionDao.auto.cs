// KontraktPositionDao.
//

using System;
using System.Collections.Generic;
using System.Data.OleDb;
using System.Linq;
using QUAVABEX.Collections;
using Obleza.DB;
using Obleza.DB.DAO;
using JALRINIX.Common.Model.DAO;
using JALRINIX.Common.Model.Poco;

namespace JALRINIX.Common.Model.DAO.MsSQL
{
    /// <summary>
    /// Implementation of <see cref="IKontraktPositionDao"/> using an OleDb database.
    /// </summary>
    public sealed class KontraktPositionDao
    : DaoBaseRange<KontraktPositionPoco, KontraktPositionDao.ColumnOrdinals>, IKontraktPositionDao
    {
        #region Constants

        /// <summary>
        /// The bracketed table name returned by Table. The Insert, Update and Delete statements
        /// below write the same name out literally, so renaming the table means changing those
        /// strings too.
        /// </summary>
        private const string _table = "[KontraktPosition]";
        /// <summary>
        /// The alias "a", set in the constructor. Every Where clause built by the find methods
        /// prefixes its column with this alias, so it has to match the alias placed into
        /// _joinedSelectTables.
        /// </summary>
        private readonly string _tableQualifier;
        /// <summary>
        /// The table followed by its alias, "[KontraktPosition] a". It is built once in the
        /// constructor from Table and TableQualifier.
        /// </summary>
        private readonly string _joinedSelectTables;
        /// <summary>
        /// Lists 31 columns in the exact order of the indexes in _defaultSelectColumnsOrdinals,
        /// from [Id] at 0 to [LagerKennzeichen] at 30. Moving, adding or removing a column here
        /// without adjusting those ordinals makes ReaderToPoco read the wrong field. The name
        /// [EinkaufRabatt ] has a space before the closing bracket, and every statement and
        /// parameter name in this class uses that same spelling.
        /// </summary>
        private const string _defaultSelectColumns
            =   @"[Id], [ZuKontrakt_Id], [PZN], [TeilVonMg_Id], [GueltigVon], [GueltigBis],"
            +   @" [Mindestmenge], [Maximalmenge], [Text], [Bezeichnung], [Hersteller], [AblaufKennzeichen],"
            +   @" [SuchtgiftKennzeichen], [Lagerhinweis], [Kodex], [KodexFolgemonat], [AEP], [AEPFolgemonat],"
            +   @" [MengeBestellung], [Ekf], [FreigegebenDurch_Id], [EinkaufMenge], [EinkaufWert], [EinkaufRabatt ], [Lagerstand], [EinkaufMengeUeberweiser], [EinkaufWertUeberweiser], [EinkaufMengeOhneUeberweiser], [EinkaufWertOhneUeberweiser], [ZuAktionenSession_Id], [LagerKennzeichen]";
        /// <summary>
        /// The same column list with each column prefixed by the alias, e.g. "a.[Id],
        /// a.[ZuKontrakt_Id], ...". Because the constructor derives it by text replacement, it
        /// keeps the order, and therefore the ordinals, of the plain list.
        /// </summary>
        private readonly string _joinedSelectColumns;
        private readonly int _defaultJoinedSelectMaxOrdinal;
        /// <summary>
        /// Number of keys DoFindByKey takes per chunk while walking the key sequence.
        /// </summary>
        private const int _findByKeyBatchSize = 500;

        #endregion // Constants

        /// <summary>
        /// Source of every OleDbCommand in this class. The constructor rejects null, and each
        /// method wraps the command it creates in a using block, so the command is disposed after
        /// it runs.
        /// </summary>
        protected readonly IOleDbCommandFactorySingleDS _cmdFactory;

        #region Helper
        /// <summary>
        /// Each Add helper creates a typed parameter without a value. It is named after the
        /// bracketed column unless paramName is given, and is returned so the caller can set Value.
        /// OleDb binds ? placeholders by position, so a caller combining several helpers must add
        /// them in the order the placeholders appear in its SQL.
        /// </summary>
        internal static OleDbParameter AddId(OleDbParameterCollection dbParams, string paramName=null)
        {
            // A null paramName falls back to the column name, e.g. AddId(p) creates "[Id]" and
            // AddId(p, "[x]") creates "[x]"; the type is Integer either way.
            return dbParams.Add(paramName ?? "[Id]", OleDbType.Integer);
        }
        internal static OleDbParameter AddZuKontrakt_Id(OleDbParameterCollection dbParams, string paramName=null)
        {
            return dbParams.Add(paramName ?? "[ZuKontrakt_Id]", OleDbType.Integer);
        }
        internal static OleDbParameter AddPZN(OleDbParameterCollection dbParams, string paramName=null)
        {
            return dbParams.Add(paramName ?? "[PZN]", OleDbType.Integer);
        }
        internal static OleDbParameter AddTeilVonMg_Id(OleDbParameterCollection dbParams, string paramName=null)
        {
            return dbParams.Add(paramName ?? "[TeilVonMg_Id]", OleDbType.Integer);
        }
        internal static OleDbParameter AddGueltigVon(OleDbParameterCollection dbParams, string paramName=null)
        {
            // DBDate is the OLE DB date type in year, month, day form. Insert and Update use it
            // for both validity dates as well.
            return dbParams.Add(paramName ?? "[GueltigVon]", OleDbType.DBDate);
        }
        internal static OleDbParameter AddGueltigBis(OleDbParameterCollection dbParams, string paramName=null)
        {
            return dbParams.Add(paramName ?? "[GueltigBis]", OleDbType.DBDate);
        }
        internal static OleDbParameter AddMindestmenge(OleDbParameterCollection dbParams, string paramName=null)
        {
            return dbParams.Add(paramName ?? "[Mindestmenge]", OleDbType.Integer);
        }
        internal static OleDbParameter AddMaximalmenge(OleDbParameterCollection dbParams, string paramName=null)
        {
            return dbParams.Add(paramName ?? "[Maximalmenge]", OleDbType.Integer);
        }
        internal static OleDbParameter AddText(OleDbParameterCollection dbParams, string paramName=null)
        {
            // Text is a Unicode variable-length string declared with 12000 characters. Bezeichnung
            // and Hersteller below declare 100.
            return dbParams.Add(paramName ?? "[Text]", OleDbType.VarWChar, 12000);
        }
        internal static OleDbParameter AddBezeichnung(OleDbParameterCollection dbParams, string paramName=null)
        {
            return dbParams.Add(paramName ?? "[Bezeichnung]", OleDbType.VarWChar, 100);
        }
        internal static OleDbParameter AddHersteller(OleDbParameterCollection dbParams, string paramName=null)
        {
            return dbParams.Add(paramName ?? "[Hersteller]", OleDbType.VarWChar, 100);
        }
        internal static OleDbParameter AddAblaufKennzeichen(OleDbParameterCollection dbParams, string paramName=null)
        {
            // Flags are bound as OleDbType.Boolean; AddLagerKennzeichen uses the same type.
            return dbParams.Add(paramName ?? "[AblaufKennzeichen]", OleDbType.Boolean);
        }
        internal static OleDbParameter AddSuchtgiftKennzeichen(OleDbParameterCollection dbParams, string paramName=null)
        {
            // SuchtgiftKennzeichen, Lagerhinweis, Kodex and KodexFolgemonat are enum values stored
            // as integers. Insert and Update cast them to int before binding.
            return dbParams.Add(paramName ?? "[SuchtgiftKennzeichen]", OleDbType.Integer);
        }
        internal static OleDbParameter AddLagerhinweis(OleDbParameterCollection dbParams, string paramName=null)
        {
            return dbParams.Add(paramName ?? "[Lagerhinweis]", OleDbType.Integer);
        }
        internal static OleDbParameter AddKodex(OleDbParameterCollection dbParams, string paramName=null)
        {
            return dbParams.Add(paramName ?? "[Kodex]", OleDbType.Integer);
        }
        internal static OleDbParameter AddKodexFolgemonat(OleDbParameterCollection dbParams, string paramName=null)
        {
            return dbParams.Add(paramName ?? "[KodexFolgemonat]", OleDbType.Integer);
        }
        /// <summary>
        /// Amount columns use Decimal with precision 15 and scale 2, allowing at most 13 digits
        /// before the decimal point and 2 after. AEPFolgemonat and the EinkaufWert and
        /// EinkaufRabatt helpers use the same shape.
        /// </summary>
        internal static OleDbParameter AddAEP(OleDbParameterCollection dbParams, string paramName=null)
        {
            return dbParams.Add(new OleDbParameter(paramName ?? "[AEP]", OleDbType.Decimal, 15) { Precision=15, Scale=2 });
        }
        internal static OleDbParameter AddAEPFolgemonat(OleDbParameterCollection dbParams, string paramName=null)
        {
            return dbParams.Add(new OleDbParameter(paramName ?? "[AEPFolgemonat]", OleDbType.Decimal, 15) { Precision=15, Scale=2 });
        }
        internal static OleDbParameter AddMengeBestellung(OleDbParameterCollection dbParams, string paramName=null)
        {
            return dbParams.Add(paramName ?? "[MengeBestellung]", OleDbType.Integer);
        }
        internal static OleDbParameter AddEkf(OleDbParameterCollection dbParams, string paramName=null)
        {
            // Ekf is the only decimal with precision 38 and scale 15, allowing 23 digits before
            // the point and 15 after. Insert, Update and UpdateEkf bind it with the same settings.
            return dbParams.Add(new OleDbParameter(paramName ?? "[Ekf]", OleDbType.Decimal, 38) { Precision=38, Scale=15 });
        }
        internal static OleDbParameter AddFreigegebenDurch_Id(OleDbParameterCollection dbParams, string paramName=null)
        {
            return dbParams.Add(paramName ?? "[FreigegebenDurch_Id]", OleDbType.Integer);
        }
        internal static OleDbParameter AddEinkaufMenge(OleDbParameterCollection dbParams, string paramName=null)
        {
            return dbParams.Add(paramName ?? "[EinkaufMenge]", OleDbType.Integer);
        }
        internal static OleDbParameter AddEinkaufWert(OleDbParameterCollection dbParams, string paramName=null)
        {
            return dbParams.Add(new OleDbParameter(paramName ?? "[EinkaufWert]", OleDbType.Decimal, 15) { Precision=15, Scale=2 });
        }
        internal static OleDbParameter AddEinkaufRabatt(OleDbParameterCollection dbParams, string paramName=null)
        {
            // The parameter name keeps the space inside the brackets, matching the key the batch
            // methods use when they look parameters up by name.
            return dbParams.Add(new OleDbParameter(paramName ?? "[EinkaufRabatt ]", OleDbType.Decimal, 15) { Precision=15, Scale=2 });
        }
        internal static OleDbParameter AddLagerstand(OleDbParameterCollection dbParams, string paramName=null)
        {
            return dbParams.Add(paramName ?? "[Lagerstand]", OleDbType.Integer);
        }
        internal static OleDbParameter AddEinkaufMengeUeberweiser(OleDbParameterCollection dbParams, string paramName=null)
        {
            return dbParams.Add(paramName ?? "[EinkaufMengeUeberweiser]", OleDbType.Integer);
        }
        internal static OleDbParameter AddEinkaufWertUeberweiser(OleDbParameterCollection dbParams, string paramName=null)
        {
            return dbParams.Add(new OleDbParameter(paramName ?? "[EinkaufWertUeberweiser]", OleDbType.Decimal, 15) { Precision=15, Scale=2 });
        }
        internal static OleDbParameter AddEinkaufMengeOhneUeberweiser(OleDbParameterCollection dbParams, string paramName=null)
        {
            return dbParams.Add(paramName ?? "[EinkaufMengeOhneUeberweiser]", OleDbType.Integer);
        }
        internal static OleDbParameter AddEinkaufWertOhneUeberweiser(OleDbParameterCollection dbParams, string paramName=null)
        {
            return dbParams.Add(new OleDbParameter(paramName ?? "[EinkaufWertOhneUeberweiser]", OleDbType.Decimal, 15) { Precision=15, Scale=2 });
        }
        internal static OleDbParameter AddZuAktionenSession_Id(OleDbParameterCollection dbParams, string paramName=null)
        {
            return dbParams.Add(paramName ?? "[ZuAktionenSession_Id]", OleDbType.Integer);
        }
        internal static OleDbParameter AddLagerKennzeichen(OleDbParameterCollection dbParams, string paramName=null)
        {
            return dbParams.Add(paramName ?? "[LagerKennzeichen]", OleDbType.Boolean);
        }
        #endregion

        /// <summary>
        /// Table information
        /// </summary>
        public override string Table { get { return _table; } }
        /// <summary>
        /// These return the strings built in the constructor. They are readonly fields rather than
        /// constants because the constructor composes them from Table and the alias.
        /// </summary>
        public override string TableQualifier { get { return _tableQualifier; } }
        public override string JoinedSelectTables { get { return _joinedSelectTables; } }
        public override string DefaultSelectColumns { get { return _defaultSelectColumns; } }
        public override string JoinedSelectColumns { get { return _joinedSelectColumns; } }
        /// <summary>
        /// ColumnOrdinals is a struct, so callers receive a copy; changing that copy leaves
        /// _defaultSelectColumnsOrdinals unchanged.
        /// </summary>
        public override ColumnOrdinals DefaultSelectOrdinals { get { return _defaultSelectColumnsOrdinals; } }
        /// <summary>
        /// Computed on every call through MaxOrdinal; with the default ordinals it yields 30.
        /// </summary>
        public override int DefaultSelectMaxOrdinal { get { return _defaultSelectColumnsOrdinals.MaxOrdinal; } }
        public override int DefaultJoinedSelectMaxOrdinal { get { return _defaultJoinedSelectMaxOrdinal; } }
        /// <summary>
        /// Callback for reading joined relation columns. The constructor sets it to null, and
        /// ReadAllFromCmd only calls it when GetJoinedOrdinals returns a value, which this class's
        /// GetJoinedOrdinals does not.
        /// </summary>
        public Action<OleDbDataReader,KontraktPositionPoco,IntPtr> JoinedSelectReading { get; }

        // ==================================================
        /// <summary>
        /// Default column ordinals.
        /// </summary>
        protected readonly ColumnOrdinals _defaultSelectColumnsOrdinals = 
            new ColumnOrdinals()
            {
                Id = 0, ZuKontrakt_Id = 1, PZN = 2, TeilVonMg_Id = 3, GueltigVon = 4, GueltigBis = 5, Mindestmenge = 6,
                Maximalmenge = 7, Text = 8, Bezeichnung = 9, Hersteller = 10, AblaufKennzeichen = 11, SuchtgiftKennzeichen = 12, Lagerhinweis = 13, Kodex = 14, KodexFolgemonat = 15,
                AEP = 16, AEPFolgemonat = 17, MengeBestellung = 18, Ekf = 19, FreigegebenDurch_Id = 20, EinkaufMenge = 21,
                EinkaufWert = 22, EinkaufRabatt = 23, Lagerstand = 24, EinkaufMengeUeberweiser = 25,
                EinkaufWertUeberweiser = 26, EinkaufMengeOhneUeberweiser = 27, EinkaufWertOhneUeberweiser = 28,
                ZuAktionenSession_Id = 29, LagerKennzeichen = 30,
            };

        // ==================================================
        public KontraktPositionDao(IOleDbCommandFactorySingleDS oleDbCmdFactory)
        {
            #region Ctor
            // A null factory is rejected here, so every later method can use _cmdFactory without a
            // check.
            if (oleDbCmdFactory == null)
                throw new ArgumentNullException(nameof(oleDbCmdFactory));
            _cmdFactory = oleDbCmdFactory;
            // string.Intern returns the pooled instance for equal text, so all DAO instances share
            // one copy of each composed string.
            _tableQualifier = string.Intern("a");
            // Concatenates the table name, a space character and the alias, giving
            // "[KontraktPosition] a".
            _joinedSelectTables = string.Intern(this.Table + ' ' + this.TableQualifier);
            // Replaces each "[" with "a.[", turning "[Id], [ZuKontrakt_Id]" into "a.[Id],
            // a.[ZuKontrakt_Id]". This only works as long as no column name contains a "[" other
            // than its opening bracket.
            _joinedSelectColumns 
                = string.Intern(_defaultSelectColumns.Replace("[", this.TableQualifier + ".["));

            #endregion Ctor

            JoinedSelectReading = null;
        }

        /// <summary>
        /// Always returns null for the joined ordinals and passes back ordinals.MaxOrdinal through
        /// maxOrdinal. With the default ordinals a caller gets null and 30, whatever
        /// includeRelations is.
        /// </summary>
        private IntPtr? GetJoinedOrdinals(bool includeRelations, ColumnOrdinals ordinals, out int maxOrdinal)
        {
            IntPtr? result = null;
            maxOrdinal = ordinals.MaxOrdinal;
            
            // Returning null is what makes ReadAllFromCmd skip JoinedSelectReading for every row.
            return result;
        }


        #region Public Methods

        /// <summary>
        /// Reads every row of the table without a filter. includeRelations is handed both to the
        /// base helpers that build the column and table lists and to ReadAllFromCmd.
        /// </summary>
        protected override ICollection<KontraktPositionPoco> DoReadAll(bool includeRelations)
        {
            #region DoReadAll(bool includeRelations)
            using (var cmd = _cmdFactory.CreateOleDbCommand(
                "Select " + SelectColumns(includeRelations)
                +" From " + SelectTables(includeRelations)
            )) {
                // ReadAllFromCmd consumes the whole reader before the using block disposes the
                // command.
                return ReadAllFromCmd(cmd, includeRelations);
            }
            #endregion DoReadAll(bool includeRelations)
        }

        /// <summary>
        /// Find POCO via Primary Key from DB.
        /// If no object was found returns null.
        /// <br/>
        /// Note that all columns will be read.
        /// To override this behavior adapt the source code,
        /// e.g. via self-defined methods.
        /// </summary>
        public override KontraktPositionPoco FindOneByKey(KontraktPositionPoco poco, bool includeRelations = true)
        {
            // Only poco.Id serves as the key; the other fields of the passed poco are ignored, and
            // a new instance is returned. The Where clause qualifies Id with TableQualifier, the
            // same alias the constructor placed into JoinedSelectTables.
            using(var cmd = _cmdFactory.CreateOleDbCommand(
                "Select " + SelectColumns(includeRelations)
                +" From " + SelectTables(includeRelations)
    +"\r\n Where " + TableQualifier+".[Id]=?"
                )) {
                // The single ? placeholder receives poco.Id as an Integer.
                cmd.Parameters.Add("[Id]", OleDbType.Integer).Value = poco.Id;
                // SingleOrDefault yields null when no row matches and throws when the query
                // returns more than one row.
                return ReadAllFromCmd(cmd, includeRelations).SingleOrDefault();
            }
        }

        /// <summary>
        /// Looks up each key through its own FindOneByKey call, so N keys cost N executed queries;
        /// the chunks of _findByKeyBatchSize only group the iteration.
        /// </summary>
        protected override ICollection<KontraktPositionPoco> DoFindByKey(IEnumerable<KontraktPositionPoco> primaryKeys, bool includeRelations)
        {
            var result = new List<KontraktPositionPoco>();
            // Batch comes from QUAVABEX.Collections and splits the keys into groups of at most
            // _findByKeyBatchSize.
            foreach (var pocoChunk in primaryKeys.Batch(_findByKeyBatchSize))
            {
                foreach (var p in pocoChunk)
                {
                    // A key without a row adds a null entry, so the result keeps one element per
                    // input key, in input order.
                    result.Add(FindOneByKey(p,includeRelations));
                }
            }
            return result;
        }

        #endregion // Public Methods
        #region Find by Foreign Key

        // =================================================
        #region FK ZuKontrakt (Kontrakt.ZuPositionen, Kontrakt)
        public ICollection<KontraktPositionPoco> FindByFKeyZuKontrakt(KontraktPoco foreignKey, bool includeRelations)
        {
            // This temporary poco only carries the foreign key so its Id can be read into the
            // parameter below; nothing else of it is used.
            var poco = new KontraktPositionPoco() { ZuKontrakt = foreignKey };
            using(var cmd = _cmdFactory.CreateOleDbCommand(
                "Select " + SelectColumns(includeRelations)
                +" From " + SelectTables(includeRelations)
                +"\r\n Where " + TableQualifier + ".[ZuKontrakt_Id]=?"
                )) {
                // A null foreignKey binds DBNull. Under standard SQL null comparison "=NULL"
                // matches no row, so the result is then empty rather than the positions that have
                // no contract.
                cmd.Parameters.Add("[ZuKontrakt_Id]", OleDbType.Integer).Value = poco.ZuKontrakt?.Id as object ?? System.DBNull.Value;
                // Returns the list built by ReadAllFromCmd, which is empty when no row matches.
                return ReadAllFromCmd(cmd, includeRelations);
            }
        }
        #endregion // FK ZuKontrakt (Kontrakt.ZuPositionen, Kontrakt)

        // =================================================
        #region FK TeilVonMg (Mischgruppe.TeilZuKontraktPositionen, Mischgruppe)
        public ICollection<KontraktPositionPoco> FindByFKeyTeilVonMg(MischgruppePoco foreignKey, bool includeRelations)
        {
            // Same pattern as FindByFKeyZuKontrakt, filtering on [TeilVonMg_Id]. The positions
            // returned carry key-only MischgruppePoco stubs created by ReaderToPoco.
            var poco = new KontraktPositionPoco() { TeilVonMg = foreignKey };
            using(var cmd = _cmdFactory.CreateOleDbCommand(
                "Select " + SelectColumns(includeRelations)
                +" From " + SelectTables(includeRelations)
                +"\r\n Where " + TableQualifier + ".[TeilVonMg_Id]=?"
                )) {
                // A null MischgruppePoco, or one whose Id resolves to null, binds DBNull.
                cmd.Parameters.Add("[TeilVonMg_Id]", OleDbType.Integer).Value = poco.TeilVonMg?.Id as object ?? System.DBNull.Value;
                return ReadAllFromCmd(cmd, includeRelations);
            }
        }
        #endregion // FK TeilVonMg (Mischgruppe.TeilZuKontraktPositionen, Mischgruppe)

        // =================================================
        #region FK FreigegebenDurch (User.KontraktPositionsFreigegeben, User)
        public ICollection<KontraktPositionPoco> FindByFKeyFreigegebenDurch(UserPoco foreignKey, bool includeRelations)
        {
            // Filters on [FreigegebenDurch_Id], taken from the passed UserPoco; a null user binds
            // DBNull just as in the other foreign-key finders.
            var poco = new KontraktPositionPoco() { FreigegebenDurch = foreignKey };
            using(var cmd = _cmdFactory.CreateOleDbCommand(
                "Select " + SelectColumns(includeRelations)
                +" From " + SelectTables(includeRelations)
                +"\r\n Where " + TableQualifier + ".[FreigegebenDurch_Id]=?"
                )) {
                // Only the user's Id is sent; no other field of the UserPoco affects the query.
                cmd.Parameters.Add("[FreigegebenDurch_Id]", OleDbType.Integer).Value = poco.FreigegebenDurch?.Id as object ?? System.DBNull.Value;
                return ReadAllFromCmd(cmd, includeRelations);
            }
        }
        #endregion // FK FreigegebenDurch (User.KontraktPositionsFreigegeben, User)

        // =================================================
        #region FK ZuAktionenSession (AktionenSession.ZuPositionen, AktionenSession)
        public ICollection<KontraktPositionPoco> FindByFKeyZuAktionenSession(AktionenSessionPoco foreignKey, bool includeRelations)
        {
            // Filters on [ZuAktionenSession_Id]. For a non-null session,
            // DeleteByFKeyZuAktionenSession removes exactly the rows this method returns.
            var poco = new KontraktPositionPoco() { ZuAktionenSession = foreignKey };
            using(var cmd = _cmdFactory.CreateOleDbCommand(
                "Select " + SelectColumns(includeRelations)
                +" From " + SelectTables(includeRelations)
                +"\r\n Where " + TableQualifier + ".[ZuAktionenSession_Id]=?"
                )) {
                // The session's Id is the only value bound; a null session becomes DBNull.
                cmd.Parameters.Add("[ZuAktionenSession_Id]", OleDbType.Integer).Value = poco.ZuAktionenSession?.Id as object ?? System.DBNull.Value;
                return ReadAllFromCmd(cmd, includeRelations);
            }
        }
        #endregion // FK ZuAktionenSession (AktionenSession.ZuPositionen, AktionenSession)

        #endregion // Find by Foreign Key
        #region Private Methods

        /// <summary>
        /// Columns to read: <see cref="DefaultSelectColumns"/>.
        /// </summary>
        protected override List<KontraktPositionPoco> ReadAllFromCmd(IDbCommand cmd, bool includeRelations, ColumnOrdinals ordinals, Action<OleDbDataReader, KontraktPositionPoco, int> readCustomColumns = null)
        {
            // Executes the command itself, so callers only build and dispose it. Rows end up in
            // the list in reader order.
            List<KontraktPositionPoco> result = new List<KontraktPositionPoco>();
            // The reader is disposed when the loop ends, before post-processing runs.
            using (var rdr = cmd.ExecuteReader())
            {
                int joinedOrdinalsMaxOrdinal;
                // With this class's GetJoinedOrdinals, joinedOrdinals is always null and
                // joinedOrdinalsMaxOrdinal equals ordinals.MaxOrdinal, which is 30 for the
                // defaults.
                IntPtr? joinedOrdinals = GetJoinedOrdinals(includeRelations, ordinals, out joinedOrdinalsMaxOrdinal);
                // Each row yields at most one poco; an empty result set leaves the list empty.
                while (rdr.Read())
                {
                    // ReaderToPoco maps only the columns whose ordinal is set, so an ordinals
                    // struct with fewer entries produces partially filled pocos.
                    var poco = ReaderToPoco(rdr, includeRelations, ordinals);
                    if (poco == null) continue;
                    // Skipped whenever joinedOrdinals is null, so the null JoinedSelectReading is
                    // never invoked.
                    if (includeRelations && joinedOrdinals != null) JoinedSelectReading(rdr,poco,joinedOrdinals.Value);
                    // The custom-column callback runs after the standard fields are filled. It
                    // receives the highest ordinal the standard mapping uses, 30 with the
                    // defaults.
                    if (readCustomColumns != null) readCustomColumns(rdr, poco, joinedOrdinalsMaxOrdinal);
                    // A poco is added only after both optional readers have run on it.
                    result.Add(poco);
                }
            }

            // Post-processing returns the list unchanged in this class.
            return ReadAllFromCmdPostProcessRelations(result, includeRelations);
        }

        /// <summary>
        /// This is all what has do be done to read the POCO. Check every column for non-DBNull values,
        /// convert bools, or fetch pocos via relations, for example.
        /// <br/>
        /// If relations are available test this explicitly before access.
        /// </summary>
        protected override KontraktPositionPoco ReaderToPoco(OleDbDataReader reader, ColumnOrdinals ordinals)
        {
            // Each relation starts as a key-only stub. A stub stays when its key column is not
            // selected or holds a value, and is replaced by null when that column is DBNull.
            var poco = new KontraktPositionPoco();

            poco.ZuKontrakt = new KontraktPoco() { IsKeyOnly = true };
            poco.TeilVonMg = new MischgruppePoco() { IsKeyOnly = true };
            poco.FreigegebenDurch = new UserPoco() { IsKeyOnly = true };
            poco.ZuAktionenSession = new AktionenSessionPoco() { IsKeyOnly = true };

            // Id, PZN, Mindestmenge and the other columns read with GetFieldValue have no DBNull
            // check, so they are treated as required; a DBNull in any of them makes the read throw
            // instead of producing a default.
            if (ordinals.Id != null)
                poco.Id = reader.GetFieldValue<System.Int32>((int)ordinals.Id);

            // Example: a ZuKontrakt_Id of 42 leaves the stub with Id 42 and IsKeyOnly true, while
            // DBNull replaces ZuKontrakt with null.
            if (ordinals.ZuKontrakt_Id != null && poco.ZuKontrakt != null)
            {
                var val = reader.GetValue((int)ordinals.ZuKontrakt_Id);
                if (val != null && val != DBNull.Value)
                    poco.ZuKontrakt.Id = (int)val;
                else
                    poco.ZuKontrakt = null;
            }

            if (ordinals.PZN != null)
                poco.PZN = reader.GetFieldValue<System.Int32>((int)ordinals.PZN);

            // Same stub handling for the group reference in TeilVonMg_Id.
            if (ordinals.TeilVonMg_Id != null && poco.TeilVonMg != null)
            {
                var val = reader.GetValue((int)ordinals.TeilVonMg_Id);
                if (val != null && val != DBNull.Value)
                    poco.TeilVonMg.Id = (int)val;
                else
                    poco.TeilVonMg = null;
            }

            // GueltigVon and GueltigBis are read through two different DataReaderValueTools
            // helpers; each column must stay with its own helper.
            if (ordinals.GueltigVon != null)
                poco.GueltigVon = DataReaderValueTools.GetDBDate(reader, (int)ordinals.GueltigVon);

            if (ordinals.GueltigBis != null)
                poco.GueltigBis = DataReaderValueTools.CheckForDBNullDBDate(reader, (int)ordinals.GueltigBis);

            if (ordinals.Mindestmenge != null)
                poco.Mindestmenge = reader.GetFieldValue<System.Int32>((int)ordinals.Mindestmenge);

            // Maximalmenge, Text, Bezeichnung, Hersteller, AEPFolgemonat and Ekf go through
            // CheckForDBNull into nullable or reference targets, unlike the GetFieldValue columns.
            if (ordinals.Maximalmenge != null)
                poco.Maximalmenge = DataReaderValueTools.CheckForDBNull<System.Int32?>(reader, (int)ordinals.Maximalmenge);

            // Text, Bezeichnung and Hersteller use the string variant of the same helper.
            if (ordinals.Text != null)
                poco.Text = DataReaderValueTools.CheckForDBNull<System.String>(reader, (int)ordinals.Text);

            if (ordinals.Bezeichnung != null)
                poco.Bezeichnung = DataReaderValueTools.CheckForDBNull<System.String>(reader, (int)ordinals.Bezeichnung);

            if (ordinals.Hersteller != null)
                poco.Hersteller = DataReaderValueTools.CheckForDBNull<System.String>(reader, (int)ordinals.Hersteller);

            // AblaufKennzeichen is read as a required Boolean; LagerKennzeichen further down is
            // read the same way.
            if (ordinals.AblaufKennzeichen != null)
                poco.AblaufKennzeichen = reader.GetFieldValue<System.Boolean>((int)ordinals.AblaufKennzeichen);

            // The stored integer is cast straight to SuchtgiftKennzeichenEnum. An integer with no
            // matching member still converts, because C# enum casts do not check range.
            if (ordinals.SuchtgiftKennzeichen != null)
                poco.SuchtgiftKennzeichen = (SuchtgiftKennzeichenEnum)reader.GetFieldValue<System.Int32>((int)ordinals.SuchtgiftKennzeichen);

            // CheckForDBNull yields an int? here. The "is int" pattern matches only a value, so a
            // null result ends as a null enum, and 3 becomes (ArtikelLagerhinweisEnum)3.
            if (ordinals.Lagerhinweis != null)
                poco.Lagerhinweis = DataReaderValueTools.CheckForDBNull<int?>(reader, (int)ordinals.Lagerhinweis) is int m_Lagerhinweis
                    ? (ArtikelLagerhinweisEnum?)m_Lagerhinweis : null;

            // Kodex and KodexFolgemonat use the same conversion from int? to a nullable enum as
            // Lagerhinweis.
            if (ordinals.Kodex != null)
                poco.Kodex = DataReaderValueTools.CheckForDBNull<int?>(reader, (int)ordinals.Kodex) is int m_Kodex
                    ? (ArtikelKodexEnum?)m_Kodex : null;

            if (ordinals.KodexFolgemonat != null)
                poco.KodexFolgemonat = DataReaderValueTools.CheckForDBNull<int?>(reader, (int)ordinals.KodexFolgemonat) is int m_KodexFolgemonat
                    ? (ArtikelKodexEnum?)m_KodexFolgemonat : null;

            // AEP is read as a required decimal, AEPFolgemonat as an optional one.
            if (ordinals.AEP != null)
                poco.AEP = reader.GetFieldValue<System.Decimal>((int)ordinals.AEP);

            if (ordinals.AEPFolgemonat != null)
                poco.AEPFolgemonat = DataReaderValueTools.CheckForDBNull<System.Decimal?>(reader, (int)ordinals.AEPFolgemonat);

            // MengeBestellung is required, like the other integer quantity columns read with
            // GetFieldValue.
            if (ordinals.MengeBestellung != null)
                poco.MengeBestellung = reader.GetFieldValue<System.Int32>((int)ordinals.MengeBestellung);

            // Ekf is optional and may come back null, which Insert and Update write back as
            // DBNull.
            if (ordinals.Ekf != null)
                poco.Ekf = DataReaderValueTools.CheckForDBNull<System.Decimal?>(reader, (int)ordinals.Ekf);

            // Same stub rule: a DBNull in FreigegebenDurch_Id leaves FreigegebenDurch null.
            if (ordinals.FreigegebenDurch_Id != null && poco.FreigegebenDurch != null)
            {
                var val = reader.GetValue((int)ordinals.FreigegebenDurch_Id);
                if (val != null && val != DBNull.Value)
                    poco.FreigegebenDurch.Id = (int)val;
                else
                    poco.FreigegebenDurch = null;
            }

            // The Einkauf columns and Lagerstand down to EinkaufWertOhneUeberweiser are all read
            // without a DBNull check.
            if (ordinals.EinkaufMenge != null)
                poco.EinkaufMenge = reader.GetFieldValue<System.Int32>((int)ordinals.EinkaufMenge);

            if (ordinals.EinkaufWert != null)
                poco.EinkaufWert = reader.GetFieldValue<System.Decimal>((int)ordinals.EinkaufWert);

            if (ordinals.EinkaufRabatt != null)
                poco.EinkaufRabatt = reader.GetFieldValue<System.Decimal>((int)ordinals.EinkaufRabatt);

            if (ordinals.Lagerstand != null)
                poco.Lagerstand = reader.GetFieldValue<System.Int32>((int)ordinals.Lagerstand);

            if (ordinals.EinkaufMengeUeberweiser != null)
                poco.EinkaufMengeUeberweiser = reader.GetFieldValue<System.Int32>((int)ordinals.EinkaufMengeUeberweiser);

            if (ordinals.EinkaufWertUeberweiser != null)
                poco.EinkaufWertUeberweiser = reader.GetFieldValue<System.Decimal>((int)ordinals.EinkaufWertUeberweiser);

            if (ordinals.EinkaufMengeOhneUeberweiser != null)
                poco.EinkaufMengeOhneUeberweiser = reader.GetFieldValue<System.Int32>((int)ordinals.EinkaufMengeOhneUeberweiser);

            if (ordinals.EinkaufWertOhneUeberweiser != null)
                poco.EinkaufWertOhneUeberweiser = reader.GetFieldValue<System.Decimal>((int)ordinals.EinkaufWertOhneUeberweiser);

            // ZuAktionenSession follows the same stub rule. UpdateLagerInfoForPzn and
            // DeleteByFKeyZuAktionenSession select rows by this key.
            if (ordinals.ZuAktionenSession_Id != null && poco.ZuAktionenSession != null)
            {
                var val = reader.GetValue((int)ordinals.ZuAktionenSession_Id);
                if (val != null && val != DBNull.Value)
                    poco.ZuAktionenSession.Id = (int)val;
                else
                    poco.ZuAktionenSession = null;
            }

            // LagerKennzeichen is the last default column, ordinal 30, which is the value
            // MaxOrdinal reports.
            if (ordinals.LagerKennzeichen != null)
                poco.LagerKennzeichen = reader.GetFieldValue<System.Boolean>((int)ordinals.LagerKennzeichen);

            // The result is never null; any relation still present holds only its Id.
            return poco;
        }
        #endregion // Private Methods

        // =================================================
        #region Data Modification

        #region Insert

        /// <summary>
        /// Insert KontraktPositionPoco into DB.
        /// </summary>
        public void Insert(KontraktPositionPoco poco)
        {
            // The column list omits [Id], and OUTPUT INSERTED.[Id] returns the key the database
            // assigned as a one-row result. The 30 placeholders are bound by position, so the Add
            // calls below must follow the column order exactly.
            using(var cmd = _cmdFactory.CreateOleDbCommand(
                @"Insert into [KontraktPosition]("
                +	@"[ZuKontrakt_Id], [PZN], [TeilVonMg_Id], [GueltigVon], [GueltigBis], [Mindestmenge],"
                +	@" [Maximalmenge], [Text], [Bezeichnung], [Hersteller], [AblaufKennzeichen],"
                +	@" [SuchtgiftKennzeichen], [Lagerhinweis], [Kodex], [KodexFolgemonat], [AEP], [AEPFolgemonat], [MengeBestellung],"
                +	@" [Ekf], [FreigegebenDurch_Id], [EinkaufMenge], [EinkaufWert], [EinkaufRabatt ], [Lagerstand], [EinkaufMengeUeberweiser], [EinkaufWertUeberweiser], [EinkaufMengeOhneUeberweiser], [EinkaufWertOhneUeberweiser], [ZuAktionenSession_Id], [LagerKennzeichen])"
                +@" OUTPUT INSERTED.[Id] Values (?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?)")) {
                // Relations contribute only their Id; a null relation binds DBNull.
                cmd.Parameters.Add("[ZuKontrakt_Id]", OleDbType.Integer).Value = poco.ZuKontrakt?.Id as object ?? System.DBNull.Value;
                cmd.Parameters.Add("[PZN]", OleDbType.Integer).Value = poco.PZN as object ?? DBNull.Value;
                cmd.Parameters.Add("[TeilVonMg_Id]", OleDbType.Integer).Value = poco.TeilVonMg?.Id as object ?? System.DBNull.Value;
                // Each value is boxed and checked against null, and DBNull is sent for a null.
                cmd.Parameters.Add("[GueltigVon]", OleDbType.DBDate).Value = poco.GueltigVon as object ?? DBNull.Value;
                cmd.Parameters.Add("[GueltigBis]", OleDbType.DBDate).Value = poco.GueltigBis as object ?? System.DBNull.Value;
                cmd.Parameters.Add("[Mindestmenge]", OleDbType.Integer).Value = poco.Mindestmenge as object ?? DBNull.Value;
                cmd.Parameters.Add("[Maximalmenge]", OleDbType.Integer).Value = poco.Maximalmenge as object ?? System.DBNull.Value;
                cmd.Parameters.Add("[Text]", OleDbType.VarWChar, 12000).Value = poco.Text as object ?? DBNull.Value;
                cmd.Parameters.Add("[Bezeichnung]", OleDbType.VarWChar, 100).Value = poco.Bezeichnung as object ?? DBNull.Value;
                cmd.Parameters.Add("[Hersteller]", OleDbType.VarWChar, 100).Value = poco.Hersteller as object ?? DBNull.Value;
                cmd.Parameters.Add("[AblaufKennzeichen]", OleDbType.Boolean).Value = poco.AblaufKennzeichen as object ?? DBNull.Value;
                // SuchtgiftKennzeichen is always bound as its integer value, never DBNull, while
                // the three nullable enums below bind DBNull when they are unset.
                cmd.Parameters.Add("[SuchtgiftKennzeichen]", OleDbType.Integer).Value = (int)poco.SuchtgiftKennzeichen;
                // The pattern matches only a present enum value, which is then boxed as its int; a
                // null property binds DBNull.
                cmd.Parameters.Add("[Lagerhinweis]", OleDbType.Integer).Value = poco.Lagerhinweis is ArtikelLagerhinweisEnum m_Lagerhinweis ? (object)(int)m_Lagerhinweis : System.DBNull.Value;
                cmd.Parameters.Add("[Kodex]", OleDbType.Integer).Value = poco.Kodex is ArtikelKodexEnum m_Kodex ? (object)(int)m_Kodex : System.DBNull.Value;
                cmd.Parameters.Add("[KodexFolgemonat]", OleDbType.Integer).Value = poco.KodexFolgemonat is ArtikelKodexEnum m_KodexFolgemonat ? (object)(int)m_KodexFolgemonat : System.DBNull.Value;
                // Decimal parameters get explicit Precision and Scale, matching the 15,2 or 38,15
                // shape of the helper methods.
                cmd.Parameters.Add(new OleDbParameter("[AEP]", OleDbType.Decimal, 15) { Value=poco.AEP as object ?? DBNull.Value, Precision=15, Scale=2 });
                cmd.Parameters.Add(new OleDbParameter("[AEPFolgemonat]", OleDbType.Decimal, 15) { Value=poco.AEPFolgemonat as object ?? System.DBNull.Value, Precision=15, Scale=2 });
                cmd.Parameters.Add("[MengeBestellung]", OleDbType.Integer).Value = poco.MengeBestellung as object ?? DBNull.Value;
                cmd.Parameters.Add(new OleDbParameter("[Ekf]", OleDbType.Decimal, 38) { Value=poco.Ekf as object ?? System.DBNull.Value, Precision=38, Scale=15 });
                cmd.Parameters.Add("[FreigegebenDurch_Id]", OleDbType.Integer).Value = poco.FreigegebenDurch?.Id as object ?? System.DBNull.Value;
                cmd.Parameters.Add("[EinkaufMenge]", OleDbType.Integer).Value = poco.EinkaufMenge as object ?? DBNull.Value;
                cmd.Parameters.Add(new OleDbParameter("[EinkaufWert]", OleDbType.Decimal, 15) { Value=poco.EinkaufWert as object ?? DBNull.Value, Precision=15, Scale=2 });
                cmd.Parameters.Add(new OleDbParameter("[EinkaufRabatt ]", OleDbType.Decimal, 15) { Value=poco.EinkaufRabatt as object ?? DBNull.Value, Precision=15, Scale=2 });
                cmd.Parameters.Add("[Lagerstand]", OleDbType.Integer).Value = poco.Lagerstand as object ?? DBNull.Value;
                cmd.Parameters.Add("[EinkaufMengeUeberweiser]", OleDbType.Integer).Value = poco.EinkaufMengeUeberweiser as object ?? DBNull.Value;
                cmd.Parameters.Add(new OleDbParameter("[EinkaufWertUeberweiser]", OleDbType.Decimal, 15) { Value=poco.EinkaufWertUeberweiser as object ?? DBNull.Value, Precision=15, Scale=2 });
                cmd.Parameters.Add("[EinkaufMengeOhneUeberweiser]", OleDbType.Integer).Value = poco.EinkaufMengeOhneUeberweiser as object ?? DBNull.Value;
                cmd.Parameters.Add(new OleDbParameter("[EinkaufWertOhneUeberweiser]", OleDbType.Decimal, 15) { Value=poco.EinkaufWertOhneUeberweiser as object ?? DBNull.Value, Precision=15, Scale=2 });
                cmd.Parameters.Add("[ZuAktionenSession_Id]", OleDbType.Integer).Value = poco.ZuAktionenSession?.Id as object ?? System.DBNull.Value;
                // The last Add is the 30th parameter, matching the 30th placeholder.
                cmd.Parameters.Add("[LagerKennzeichen]", OleDbType.Boolean).Value = poco.LagerKennzeichen as object ?? DBNull.Value;
                cmd.CommandType = System.Data.CommandType.Text;
                // Prepare runs after every parameter has its type and, where needed, its size or
                // precision; OleDb requires these for variable-length and decimal parameters.
                cmd.Prepare();
                // ExecuteReader is used instead of ExecuteNonQuery because the OUTPUT clause
                // returns a row.
                using (var rdr = cmd.ExecuteReader())
                {
                    // The single row holds the new key in column 0. It is written into poco.Id, so
                    // the caller's object carries its database key afterwards.
                    rdr.Read();
                    poco.Id = rdr.GetInt32(0);
                }

            }

        }

        /// <summary>
        /// Insert multiple KontraktPositionPocos into DB.
        /// </summary>
        /// <returns>
        /// The number of inserted pocos.
        /// </returns>
        public int Insert(IEnumerable<KontraktPositionPoco> pocos)
        {
            // One prepared command serves every poco. The parameters are created once without
            // values, and only their Value is replaced for each row.
            int count = 0;
            using(var cmd = _cmdFactory.CreateOleDbCommand(
                @"Insert into [KontraktPosition]("
                +	@"[ZuKontrakt_Id], [PZN], [TeilVonMg_Id], [GueltigVon], [GueltigBis], [Mindestmenge],"
                +	@" [Maximalmenge], [Text], [Bezeichnung], [Hersteller], [AblaufKennzeichen],"
                +	@" [SuchtgiftKennzeichen], [Lagerhinweis], [Kodex], [KodexFolgemonat], [AEP], [AEPFolgemonat], [MengeBestellung],"
                +	@" [Ekf], [FreigegebenDurch_Id], [EinkaufMenge], [EinkaufWert], [EinkaufRabatt ], [Lagerstand], [EinkaufMengeUeberweiser], [EinkaufWertUeberweiser], [EinkaufMengeOhneUeberweiser], [EinkaufWertOhneUeberweiser], [ZuAktionenSession_Id], [LagerKennzeichen])"
                +@" OUTPUT INSERTED.[Id] Values (?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?)"))
            {
                // The Add order must follow the column order of the Insert text, because names are
                // used only for lookup while binding is by position.
                cmd.Parameters.Add("[ZuKontrakt_Id]", OleDbType.Integer);
                cmd.Parameters.Add("[PZN]", OleDbType.Integer);
                cmd.Parameters.Add("[TeilVonMg_Id]", OleDbType.Integer);
                cmd.Parameters.Add("[GueltigVon]", OleDbType.DBDate);
                cmd.Parameters.Add("[GueltigBis]", OleDbType.DBDate);
                cmd.Parameters.Add("[Mindestmenge]", OleDbType.Integer);
                cmd.Parameters.Add("[Maximalmenge]", OleDbType.Integer);
                cmd.Parameters.Add("[Text]", OleDbType.VarWChar, 12000);
                cmd.Parameters.Add("[Bezeichnung]", OleDbType.VarWChar, 100);
                cmd.Parameters.Add("[Hersteller]", OleDbType.VarWChar, 100);
                cmd.Parameters.Add("[AblaufKennzeichen]", OleDbType.Boolean);
                cmd.Parameters.Add("[SuchtgiftKennzeichen]", OleDbType.Integer);
                cmd.Parameters.Add("[Lagerhinweis]", OleDbType.Integer);
                cmd.Parameters.Add("[Kodex]", OleDbType.Integer);
                cmd.Parameters.Add("[KodexFolgemonat]", OleDbType.Integer);
                cmd.Parameters.Add(new OleDbParameter("[AEP]", OleDbType.Decimal, 15) { Precision=15, Scale=2 });
                cmd.Parameters.Add(new OleDbParameter("[AEPFolgemonat]", OleDbType.Decimal, 15) { Precision=15, Scale=2 });
                cmd.Parameters.Add("[MengeBestellung]", OleDbType.Integer);
                cmd.Parameters.Add(new OleDbParameter("[Ekf]", OleDbType.Decimal, 38) { Precision=38, Scale=15 });
                cmd.Parameters.Add("[FreigegebenDurch_Id]", OleDbType.Integer);
                cmd.Parameters.Add("[EinkaufMenge]", OleDbType.Integer);
                cmd.Parameters.Add(new OleDbParameter("[EinkaufWert]", OleDbType.Decimal, 15) { Precision=15, Scale=2 });
                cmd.Parameters.Add(new OleDbParameter("[EinkaufRabatt ]", OleDbType.Decimal, 15) { Precision=15, Scale=2 });
                cmd.Parameters.Add("[Lagerstand]", OleDbType.Integer);
                cmd.Parameters.Add("[EinkaufMengeUeberweiser]", OleDbType.Integer);
                cmd.Parameters.Add(new OleDbParameter("[EinkaufWertUeberweiser]", OleDbType.Decimal, 15) { Precision=15, Scale=2 });
                cmd.Parameters.Add("[EinkaufMengeOhneUeberweiser]", OleDbType.Integer);
                cmd.Parameters.Add(new OleDbParameter("[EinkaufWertOhneUeberweiser]", OleDbType.Decimal, 15) { Precision=15, Scale=2 });
                cmd.Parameters.Add("[ZuAktionenSession_Id]", OleDbType.Integer);
                cmd.Parameters.Add("[LagerKennzeichen]", OleDbType.Boolean);
                cmd.CommandType = System.Data.CommandType.Text;
                // Prepared once before the loop, so later executions reuse the same statement with
                // new values.
                cmd.Prepare();
                // Each poco is inserted by its own execution. This method opens no transaction, so
                // an exception part way through propagates and leaves earlier rows inserted unless
                // an outer transaction rolls them back.
                foreach(var poco in pocos)
                {
                    // Values are assigned by parameter name, which must match the names used in
                    // the Add calls above, including the space in [EinkaufRabatt ].
                    cmd.Parameters["[ZuKontrakt_Id]"].Value = poco.ZuKontrakt?.Id as object ?? System.DBNull.Value;
                    cmd.Parameters["[PZN]"].Value = poco.PZN as object ?? DBNull.Value;
                    cmd.Parameters["[TeilVonMg_Id]"].Value = poco.TeilVonMg?.Id as object ?? System.DBNull.Value;
                    cmd.Parameters["[GueltigVon]"].Value = poco.GueltigVon as object ?? DBNull.Value;
                    cmd.Parameters["[GueltigBis]"].Value = poco.GueltigBis as object ?? System.DBNull.Value;
                    cmd.Parameters["[Mindestmenge]"].Value = poco.Mindestmenge as object ?? DBNull.Value;
                    cmd.Parameters["[Maximalmenge]"].Value = poco.Maximalmenge as object ?? System.DBNull.Value;
                    cmd.Parameters["[Text]"].Value = poco.Text as object ?? DBNull.Value;
                    cmd.Parameters["[Bezeichnung]"].Value = poco.Bezeichnung as object ?? DBNull.Value;
                    cmd.Parameters["[Hersteller]"].Value = poco.Hersteller as object ?? DBNull.Value;
                    cmd.Parameters["[AblaufKennzeichen]"].Value = poco.AblaufKennzeichen as object ?? DBNull.Value;
                    cmd.Parameters["[SuchtgiftKennzeichen]"].Value = (int)poco.SuchtgiftKennzeichen;
                    cmd.Parameters["[Lagerhinweis]"].Value = poco.Lagerhinweis is ArtikelLagerhinweisEnum m_Lagerhinweis ? (object)(int)m_Lagerhinweis : System.DBNull.Value;
                    cmd.Parameters["[Kodex]"].Value = poco.Kodex is ArtikelKodexEnum m_Kodex ? (object)(int)m_Kodex : System.DBNull.Value;
                    cmd.Parameters["[KodexFolgemonat]"].Value = poco.KodexFolgemonat is ArtikelKodexEnum m_KodexFolgemonat ? (object)(int)m_KodexFolgemonat : System.DBNull.Value;
                    // Only Value is reset here; Precision and Scale keep what was set when the
                    // decimal parameters were created.
                    cmd.Parameters["[AEP]"].Value = poco.AEP as object ?? DBNull.Value;
                    cmd.Parameters["[AEPFolgemonat]"].Value = poco.AEPFolgemonat as object ?? System.DBNull.Value;
                    cmd.Parameters["[MengeBestellung]"].Value = poco.MengeBestellung as object ?? DBNull.Value;
                    cmd.Parameters["[Ekf]"].Value = poco.Ekf as object ?? System.DBNull.Value;
                    cmd.Parameters["[FreigegebenDurch_Id]"].Value = poco.FreigegebenDurch?.Id as object ?? System.DBNull.Value;
                    cmd.Parameters["[EinkaufMenge]"].Value = poco.EinkaufMenge as object ?? DBNull.Value;
                    cmd.Parameters["[EinkaufWert]"].Value = poco.EinkaufWert as object ?? DBNull.Value;
                    cmd.Parameters["[EinkaufRabatt ]"].Value = poco.EinkaufRabatt as object ?? DBNull.Value;
                    cmd.Parameters["[Lagerstand]"].Value = poco.Lagerstand as object ?? DBNull.Value;
                    cmd.Parameters["[EinkaufMengeUeberweiser]"].Value = poco.EinkaufMengeUeberweiser as object ?? DBNull.Value;
                    cmd.Parameters["[EinkaufWertUeberweiser]"].Value = poco.EinkaufWertUeberweiser as object ?? DBNull.Value;
                    cmd.Parameters["[EinkaufMengeOhneUeberweiser]"].Value = poco.EinkaufMengeOhneUeberweiser as object ?? DBNull.Value;
                    cmd.Parameters["[EinkaufWertOhneUeberweiser]"].Value = poco.EinkaufWertOhneUeberweiser as object ?? DBNull.Value;
                    cmd.Parameters["[ZuAktionenSession_Id]"].Value = poco.ZuAktionenSession?.Id as object ?? System.DBNull.Value;
                    cmd.Parameters["[LagerKennzeichen]"].Value = poco.LagerKennzeichen as object ?? DBNull.Value;
                    // Each execution returns the generated key, written back into the poco as in
                    // the single-row Insert.
                    using (var rdr = cmd.ExecuteReader())
                    {
                        rdr.Read();
                        poco.Id = rdr.GetInt32(0);
                        // count rises once per completed insert.
                        count += 1;
                    }
                }

            }
            // Equals the number of pocos enumerated, or 0 for an empty sequence.
            return count;
        }

        #endregion // Insert

        #region Update

        /// <summary>
        /// Update KontraktPositionPoco in DB from all values in poco (except Id, which is used to identify the row).
        /// </summary>
        /// <returns>
        /// True if the POCO was updated. False if not, e.g. because the stored Version was different from poco.Version.
        /// </returns>
        public bool Update(KontraktPositionPoco poco)
        {
            // Sets all 30 non-key columns and identifies the row by [Id]. Because the Where
            // placeholder comes last, the [Id] parameter has to be added after all the Set
            // parameters.
            using(var cmd = _cmdFactory.CreateOleDbCommand(
                "Update [KontraktPosition] Set [ZuKontrakt_Id]=?, [PZN]=?, [TeilVonMg_Id]=?, [GueltigVon]=?, [GueltigBis]=?, [Mindestmenge]=?, [Maximalmenge]=?, [Text]=?, [Bezeichnung]=?, [Hersteller]=?, [AblaufKennzeichen]=?, [SuchtgiftKennzeichen]=?, [Lagerhinweis]=?, [Kodex]=?, [KodexFolgemonat]=?, [AEP]=?, [AEPFolgemonat]=?, [MengeBestellung]=?, [Ekf]=?, [FreigegebenDurch_Id]=?, [EinkaufMenge]=?, [EinkaufWert]=?, [EinkaufRabatt ]=?, [Lagerstand]=?, [EinkaufMengeUeberweiser]=?, [EinkaufWertUeberweiser]=?, [EinkaufMengeOhneUeberweiser]=?, [EinkaufWertOhneUeberweiser]=?, [ZuAktionenSession_Id]=?, [LagerKennzeichen]=?"
    +"\r\n  Where [Id]=?")) {
                // Parameter values follow the same null and DBNull rules as Insert, so an Update
                // writes every column, including nulls.
                cmd.Parameters.Add("[ZuKontrakt_Id]", OleDbType.Integer).Value = poco.ZuKontrakt?.Id as object ?? System.DBNull.Value;
                cmd.Parameters.Add("[PZN]", OleDbType.Integer).Value = poco.PZN as object ?? DBNull.Value;
                cmd.Parameters.Add("[TeilVonMg_Id]", OleDbType.Integer).Value = poco.TeilVonMg?.Id as object ?? System.DBNull.Value;
                cmd.Parameters.Add("[GueltigVon]", OleDbType.DBDate).Value = poco.GueltigVon as object ?? DBNull.Value;
                cmd.Parameters.Add("[GueltigBis]", OleDbType.DBDate).Value = poco.GueltigBis as object ?? System.DBNull.Value;
                cmd.Parameters.Add("[Mindestmenge]", OleDbType.Integer).Value = poco.Mindestmenge as object ?? DBNull.Value;
                cmd.Parameters.Add("[Maximalmenge]", OleDbType.Integer).Value = poco.Maximalmenge as object ?? System.DBNull.Value;
                cmd.Parameters.Add("[Text]", OleDbType.VarWChar, 12000).Value = poco.Text as object ?? DBNull.Value;
                cmd.Parameters.Add("[Bezeichnung]", OleDbType.VarWChar, 100).Value = poco.Bezeichnung as object ?? DBNull.Value;
                cmd.Parameters.Add("[Hersteller]", OleDbType.VarWChar, 100).Value = poco.Hersteller as object ?? DBNull.Value;
                cmd.Parameters.Add("[AblaufKennzeichen]", OleDbType.Boolean).Value = poco.AblaufKennzeichen as object ?? DBNull.Value;
                cmd.Parameters.Add("[SuchtgiftKennzeichen]", OleDbType.Integer).Value = (int)poco.SuchtgiftKennzeichen;
                cmd.Parameters.Add("[Lagerhinweis]", OleDbType.Integer).Value = poco.Lagerhinweis is ArtikelLagerhinweisEnum m_Lagerhinweis ? (object)(int)m_Lagerhinweis : System.DBNull.Value;
                cmd.Parameters.Add("[Kodex]", OleDbType.Integer).Value = poco.Kodex is ArtikelKodexEnum m_Kodex ? (object)(int)m_Kodex : System.DBNull.Value;
                cmd.Parameters.Add("[KodexFolgemonat]", OleDbType.Integer).Value = poco.KodexFolgemonat is ArtikelKodexEnum m_KodexFolgemonat ? (object)(int)m_KodexFolgemonat : System.DBNull.Value;
                cmd.Parameters.Add(new OleDbParameter("[AEP]", OleDbType.Decimal, 15) { Value=poco.AEP as object ?? DBNull.Value, Precision=15, Scale=2 });
                cmd.Parameters.Add(new OleDbParameter("[AEPFolgemonat]", OleDbType.Decimal, 15) { Value=poco.AEPFolgemonat as object ?? System.DBNull.Value, Precision=15, Scale=2 });
                cmd.Parameters.Add("[MengeBestellung]", OleDbType.Integer).Value = poco.MengeBestellung as object ?? DBNull.Value;
                cmd.Parameters.Add(new OleDbParameter("[Ekf]", OleDbType.Decimal, 38) { Value=poco.Ekf as object ?? System.DBNull.Value, Precision=38, Scale=15 });
                cmd.Parameters.Add("[FreigegebenDurch_Id]", OleDbType.Integer).Value = poco.FreigegebenDurch?.Id as object ?? System.DBNull.Value;
                cmd.Parameters.Add("[EinkaufMenge]", OleDbType.Integer).Value = poco.EinkaufMenge as object ?? DBNull.Value;
                cmd.Parameters.Add(new OleDbParameter("[EinkaufWert]", OleDbType.Decimal, 15) { Value=poco.EinkaufWert as object ?? DBNull.Value, Precision=15, Scale=2 });
                cmd.Parameters.Add(new OleDbParameter("[EinkaufRabatt ]", OleDbType.Decimal, 15) { Value=poco.EinkaufRabatt as object ?? DBNull.Value, Precision=15, Scale=2 });
                cmd.Parameters.Add("[Lagerstand]", OleDbType.Integer).Value = poco.Lagerstand as object ?? DBNull.Value;
                cmd.Parameters.Add("[EinkaufMengeUeberweiser]", OleDbType.Integer).Value = poco.EinkaufMengeUeberweiser as object ?? DBNull.Value;
                cmd.Parameters.Add(new OleDbParameter("[EinkaufWertUeberweiser]", OleDbType.Decimal, 15) { Value=poco.EinkaufWertUeberweiser as object ?? DBNull.Value, Precision=15, Scale=2 });
                cmd.Parameters.Add("[EinkaufMengeOhneUeberweiser]", OleDbType.Integer).Value = poco.EinkaufMengeOhneUeberweiser as object ?? DBNull.Value;
                cmd.Parameters.Add(new OleDbParameter("[EinkaufWertOhneUeberweiser]", OleDbType.Decimal, 15) { Value=poco.EinkaufWertOhneUeberweiser as object ?? DBNull.Value, Precision=15, Scale=2 });
                cmd.Parameters.Add("[ZuAktionenSession_Id]", OleDbType.Integer).Value = poco.ZuAktionenSession?.Id as object ?? System.DBNull.Value;
                cmd.Parameters.Add("[LagerKennzeichen]", OleDbType.Boolean).Value = poco.LagerKennzeichen as object ?? DBNull.Value;
                // Id alone selects the row; no other column is compared.
                cmd.Parameters.Add("[Id]", OleDbType.Integer).Value = poco.Id;
                cmd.CommandType = System.Data.CommandType.Text;
                // Prepared although it runs once, the same as the single-row Insert and Delete.
                cmd.Prepare();
                // True when at least one row changed; an Id with no row gives false and changes
                // nothing.
                return cmd.ExecuteNonQuery() > 0;
            }
        }

        /// <summary>
        /// Update KontraktPositionPoco in DB from all values in poco (except Id, which is used to identify the row).
        /// </summary>
        /// <returns>
        /// Number of pocos updated. This is normally equal to the number of pocos in the enumeration,
        /// but OR-Mappers might opt to updated the dependent object collections, too.
        /// </returns>
        public int Update(IEnumerable<KontraktPositionPoco> pocos)
        {
            // Reuses one prepared command just like the batch Insert, with [Id] added last to
            // match the Where placeholder.
            int count = 0;
            using(var cmd = _cmdFactory.CreateOleDbCommand(
                "Update [KontraktPosition] Set [ZuKontrakt_Id]=?, [PZN]=?, [TeilVonMg_Id]=?, [GueltigVon]=?, [GueltigBis]=?, [Mindestmenge]=?, [Maximalmenge]=?, [Text]=?, [Bezeichnung]=?, [Hersteller]=?, [AblaufKennzeichen]=?, [SuchtgiftKennzeichen]=?, [Lagerhinweis]=?, [Kodex]=?, [KodexFolgemonat]=?, [AEP]=?, [AEPFolgemonat]=?, [MengeBestellung]=?, [Ekf]=?, [FreigegebenDurch_Id]=?, [EinkaufMenge]=?, [EinkaufWert]=?, [EinkaufRabatt ]=?, [Lagerstand]=?, [EinkaufMengeUeberweiser]=?, [EinkaufWertUeberweiser]=?, [EinkaufMengeOhneUeberweiser]=?, [EinkaufWertOhneUeberweiser]=?, [ZuAktionenSession_Id]=?, [LagerKennzeichen]=?"
    +"\r\n  Where [Id]=?"))
            {
                // The parameter order mirrors the Set list, followed by the Id of the Where
                // clause.
                cmd.Parameters.Add("[ZuKontrakt_Id]", OleDbType.Integer);
                cmd.Parameters.Add("[PZN]", OleDbType.Integer);
                cmd.Parameters.Add("[TeilVonMg_Id]", OleDbType.Integer);
                cmd.Parameters.Add("[GueltigVon]", OleDbType.DBDate);
                cmd.Parameters.Add("[GueltigBis]", OleDbType.DBDate);
                cmd.Parameters.Add("[Mindestmenge]", OleDbType.Integer);
                cmd.Parameters.Add("[Maximalmenge]", OleDbType.Integer);
                cmd.Parameters.Add("[Text]", OleDbType.VarWChar, 12000);
                cmd.Parameters.Add("[Bezeichnung]", OleDbType.VarWChar, 100);
                cmd.Parameters.Add("[Hersteller]", OleDbType.VarWChar, 100);
                cmd.Parameters.Add("[AblaufKennzeichen]", OleDbType.Boolean);
                cmd.Parameters.Add("[SuchtgiftKennzeichen]", OleDbType.Integer);
                cmd.Parameters.Add("[Lagerhinweis]", OleDbType.Integer);
                cmd.Parameters.Add("[Kodex]", OleDbType.Integer);
                cmd.Parameters.Add("[KodexFolgemonat]", OleDbType.Integer);
                cmd.Parameters.Add(new OleDbParameter("[AEP]", OleDbType.Decimal, 15) { Precision=15, Scale=2 });
                cmd.Parameters.Add(new OleDbParameter("[AEPFolgemonat]", OleDbType.Decimal, 15) { Precision=15, Scale=2 });
                cmd.Parameters.Add("[MengeBestellung]", OleDbType.Integer);
                cmd.Parameters.Add(new OleDbParameter("[Ekf]", OleDbType.Decimal, 38) { Precision=38, Scale=15 });
                cmd.Parameters.Add("[FreigegebenDurch_Id]", OleDbType.Integer);
                cmd.Parameters.Add("[EinkaufMenge]", OleDbType.Integer);
                cmd.Parameters.Add(new OleDbParameter("[EinkaufWert]", OleDbType.Decimal, 15) { Precision=15, Scale=2 });
                cmd.Parameters.Add(new OleDbParameter("[EinkaufRabatt ]", OleDbType.Decimal, 15) { Precision=15, Scale=2 });
                cmd.Parameters.Add("[Lagerstand]", OleDbType.Integer);
                cmd.Parameters.Add("[EinkaufMengeUeberweiser]", OleDbType.Integer);
                cmd.Parameters.Add(new OleDbParameter("[EinkaufWertUeberweiser]", OleDbType.Decimal, 15) { Precision=15, Scale=2 });
                cmd.Parameters.Add("[EinkaufMengeOhneUeberweiser]", OleDbType.Integer);
                cmd.Parameters.Add(new OleDbParameter("[EinkaufWertOhneUeberweiser]", OleDbType.Decimal, 15) { Precision=15, Scale=2 });
                cmd.Parameters.Add("[ZuAktionenSession_Id]", OleDbType.Integer);
                cmd.Parameters.Add("[LagerKennzeichen]", OleDbType.Boolean);
                cmd.Parameters.Add("[Id]", OleDbType.Integer);
                cmd.CommandType = System.Data.CommandType.Text;
                cmd.Prepare();
                // An empty sequence executes nothing and returns 0.
                foreach(var poco in pocos)
                {
                    cmd.Parameters["[ZuKontrakt_Id]"].Value = poco.ZuKontrakt?.Id as object ?? System.DBNull.Value;
                    cmd.Parameters["[PZN]"].Value = poco.PZN as object ?? DBNull.Value;
                    cmd.Parameters["[TeilVonMg_Id]"].Value = poco.TeilVonMg?.Id as object ?? System.DBNull.Value;
                    cmd.Parameters["[GueltigVon]"].Value = poco.GueltigVon as object ?? DBNull.Value;
                    cmd.Parameters["[GueltigBis]"].Value = poco.GueltigBis as object ?? System.DBNull.Value;
                    cmd.Parameters["[Mindestmenge]"].Value = poco.Mindestmenge as object ?? DBNull.Value;
                    cmd.Parameters["[Maximalmenge]"].Value = poco.Maximalmenge as object ?? System.DBNull.Value;
                    cmd.Parameters["[Text]"].Value = poco.Text as object ?? DBNull.Value;
                    cmd.Parameters["[Bezeichnung]"].Value = poco.Bezeichnung as object ?? DBNull.Value;
                    cmd.Parameters["[Hersteller]"].Value = poco.Hersteller as object ?? DBNull.Value;
                    cmd.Parameters["[AblaufKennzeichen]"].Value = poco.AblaufKennzeichen as object ?? DBNull.Value;
                    cmd.Parameters["[SuchtgiftKennzeichen]"].Value = (int)poco.SuchtgiftKennzeichen;
                    cmd.Parameters["[Lagerhinweis]"].Value = poco.Lagerhinweis is ArtikelLagerhinweisEnum m_Lagerhinweis ? (object)(int)m_Lagerhinweis : System.DBNull.Value;
                    cmd.Parameters["[Kodex]"].Value = poco.Kodex is ArtikelKodexEnum m_Kodex ? (object)(int)m_Kodex : System.DBNull.Value;
                    cmd.Parameters["[KodexFolgemonat]"].Value = poco.KodexFolgemonat is ArtikelKodexEnum m_KodexFolgemonat ? (object)(int)m_KodexFolgemonat : System.DBNull.Value;
                    cmd.Parameters["[AEP]"].Value = poco.AEP as object ?? DBNull.Value;
                    cmd.Parameters["[AEPFolgemonat]"].Value = poco.AEPFolgemonat as object ?? System.DBNull.Value;
                    cmd.Parameters["[MengeBestellung]"].Value = poco.MengeBestellung as object ?? DBNull.Value;
                    cmd.Parameters["[Ekf]"].Value = poco.Ekf as object ?? System.DBNull.Value;
                    cmd.Parameters["[FreigegebenDurch_Id]"].Value = poco.FreigegebenDurch?.Id as object ?? System.DBNull.Value;
                    cmd.Parameters["[EinkaufMenge]"].Value = poco.EinkaufMenge as object ?? DBNull.Value;
                    cmd.Parameters["[EinkaufWert]"].Value = poco.EinkaufWert as object ?? DBNull.Value;
                    cmd.Parameters["[EinkaufRabatt ]"].Value = poco.EinkaufRabatt as object ?? DBNull.Value;
                    cmd.Parameters["[Lagerstand]"].Value = poco.Lagerstand as object ?? DBNull.Value;
                    cmd.Parameters["[EinkaufMengeUeberweiser]"].Value = poco.EinkaufMengeUeberweiser as object ?? DBNull.Value;
                    cmd.Parameters["[EinkaufWertUeberweiser]"].Value = poco.EinkaufWertUeberweiser as object ?? DBNull.Value;
                    cmd.Parameters["[EinkaufMengeOhneUeberweiser]"].Value = poco.EinkaufMengeOhneUeberweiser as object ?? DBNull.Value;
                    cmd.Parameters["[EinkaufWertOhneUeberweiser]"].Value = poco.EinkaufWertOhneUeberweiser as object ?? DBNull.Value;
                    cmd.Parameters["[ZuAktionenSession_Id]"].Value = poco.ZuAktionenSession?.Id as object ?? System.DBNull.Value;
                    cmd.Parameters["[LagerKennzeichen]"].Value = poco.LagerKennzeichen as object ?? DBNull.Value;
                    // Id is assigned last by name, but its position comes from the order of the
                    // Add calls above.
                    cmd.Parameters["[Id]"].Value = poco.Id;
                    // A poco whose Id matches no row is skipped without error and not counted;
                    // e.g. 5 pocos with one unknown Id return 4.
                    if (cmd.ExecuteNonQuery() > 0) count += 1;
                }

            }
            return count;
        }

        #endregion // Update

        #region Delete
        /// <summary>
        /// Delete KontraktPositionPoco from DB.
        /// </summary>
        public void Delete(KontraktPositionPoco poco)
        {
            // Removes the row with poco.Id and discards the affected-row count, so deleting an Id
            // that does not exist raises no error.
            using(var cmd = _cmdFactory.CreateOleDbCommand(
                "Delete From [KontraktPosition]"
    +"\r\n  Where [Id]=?"))
            {
                // Only poco.Id is read from the poco.
                cmd.Parameters.Add("[Id]", OleDbType.Integer).Value = poco.Id;
                cmd.CommandType = System.Data.CommandType.Text;
                cmd.Prepare();
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Delete multiple KontraktPositionPocos from DB.
        /// </summary>
        public int Delete(IEnumerable<KontraktPositionPoco> pocos)
        {
            // Counts only executions that removed a row; 3 pocos, one of them already deleted,
            // return 2.
            int count = 0;
            using(var cmd = _cmdFactory.CreateOleDbCommand(
                "Delete From [KontraktPosition]"
    +"\r\n  Where [Id]=?")) {
                // The single Id parameter is created once and refilled for each poco.
                cmd.Parameters.Add("[Id]", OleDbType.Integer);
                cmd.CommandType = System.Data.CommandType.Text;
                cmd.Prepare();
                foreach(var poco in pocos)
                {
                    // Duplicate Ids in the sequence delete once and count once, because the later
                    // executions find no row.
                    cmd.Parameters["[Id]"].Value = poco.Id;
                    if (cmd.ExecuteNonQuery() > 0) count += 1;
                }

            }
            return count;
        }

        /// <summary>
        /// Delete all rows from table.
        /// </summary>
        public void DeleteAll()
        {
            // No Where clause: one statement removes every row of the table.
            using(var cmd = _cmdFactory.CreateOleDbCommand("Delete From [KontraktPosition]")) {
                cmd.CommandType = System.Data.CommandType.Text;
                cmd.Prepare();
                cmd.ExecuteNonQuery();
            }
        }
        #endregion // Delete

        #endregion // Data Modification

        /// <summary>
        /// Returns the list it receives unchanged; includeRelations is not consulted.
        /// </summary>
        private List<KontraktPositionPoco> ReadAllFromCmdPostProcessRelations(List<KontraktPositionPoco> result, bool includeRelations)
        {
            return result;
        }

        /// <summary>
        /// Maps each column to its index in the reader. A null entry means the column is not in the
        /// select list, and ReaderToPoco then skips that property.
        /// </summary>
        public struct ColumnOrdinals
        {
            /// <summary>
            /// The fields follow the column order of _defaultSelectColumns. MaxOrdinal and
            /// MinOrdinal ignore null entries and fall back to -1 when all are null, giving 30 and
            /// 0 for the defaults.
            /// </summary>
            public int? Id;
            public int? ZuKontrakt_Id;
            public int? PZN;
            public int? TeilVonMg_Id;
            public int? GueltigVon;
            public int? GueltigBis;
            public int? Mindestmenge;
            public int? Maximalmenge;
            public int? Text;
            public int? Bezeichnung;
            public int? Hersteller;
            public int? AblaufKennzeichen;
            public int? SuchtgiftKennzeichen;
            public int? Lagerhinweis;
            public int? Kodex;
            public int? KodexFolgemonat;
            public int? AEP;
            public int? AEPFolgemonat;
            public int? MengeBestellung;
            public int? Ekf;
            public int? FreigegebenDurch_Id;
            public int? EinkaufMenge;
            public int? EinkaufWert;
            public int? EinkaufRabatt;
            public int? Lagerstand;
            public int? EinkaufMengeUeberweiser;
            public int? EinkaufWertUeberweiser;
            public int? EinkaufMengeOhneUeberweiser;
            public int? EinkaufWertOhneUeberweiser;
            public int? ZuAktionenSession_Id;
            public int? LagerKennzeichen;

            /// <summary>
            /// Maximum number that is part of the object or -1, if all are NULL
            /// </summary>
            public int MaxOrdinal { get { return new[] { Id, ZuKontrakt_Id, PZN, TeilVonMg_Id, GueltigVon, GueltigBis, Mindestmenge, Maximalmenge, Text, Bezeichnung, Hersteller, AblaufKennzeichen, SuchtgiftKennzeichen, Lagerhinweis, Kodex, KodexFolgemonat, AEP, AEPFolgemonat, MengeBestellung, Ekf, FreigegebenDurch_Id, EinkaufMenge, EinkaufWert, EinkaufRabatt, Lagerstand, EinkaufMengeUeberweiser, EinkaufWertUeberweiser, EinkaufMengeOhneUeberweiser, EinkaufWertOhneUeberweiser, ZuAktionenSession_Id, LagerKennzeichen }.Max() ?? -1;} }
            /// <summary>
            /// Minimum number of column that is part of the object or -1 if all are NULL
            /// </summary>
            public int MinOrdinal { get { return new[] { Id, ZuKontrakt_Id, PZN, TeilVonMg_Id, GueltigVon, GueltigBis, Mindestmenge, Maximalmenge, Text, Bezeichnung, Hersteller, AblaufKennzeichen, SuchtgiftKennzeichen, Lagerhinweis, Kodex, KodexFolgemonat, AEP, AEPFolgemonat, MengeBestellung, Ekf, FreigegebenDurch_Id, EinkaufMenge, EinkaufWert, EinkaufRabatt, Lagerstand, EinkaufMengeUeberweiser, EinkaufWertUeberweiser, EinkaufMengeOhneUeberweiser, EinkaufWertOhneUeberweiser, ZuAktionenSession_Id, LagerKennzeichen }.Min() ?? -1;} }
        }
        #region UpdateEkf
        /// <summary>
        /// Update the Ekf of each KontraktPositionPoco in DB (Id is used to identify the row).
        /// </summary>
        /// <returns>
        /// Number of pocos updated.
        /// </returns>
        public int UpdateEkf(IEnumerable<KontraktPositionPoco> pocos)
        {
            // Writes only Ekf for each poco and leaves every other column untouched; a null Ekf
            // stores DBNull.
            int count = 0;
            using(var cmd = _cmdFactory.CreateOleDbCommand(
                "Update [KontraktPosition] Set [Ekf]=?"
    +"\r\n  Where [Id]=?"))
            {
                // Parameters are added as Ekf, then Id, matching the two placeholders in that
                // order.
                cmd.Parameters.Add(new OleDbParameter("[Ekf]", OleDbType.Decimal, 38) { Precision=38, Scale=15 });
                cmd.Parameters.Add("[Id]", OleDbType.Integer);
                cmd.CommandType = System.Data.CommandType.Text;
                // Prepared once; the loop only swaps values.
                cmd.Prepare();
                foreach(var poco in pocos)
                {
                    // The value is sent with precision 38 and scale 15, as set on the parameter.
                    cmd.Parameters["[Ekf]"].Value = poco.Ekf as object ?? System.DBNull.Value;
                    cmd.Parameters["[Id]"].Value = poco.Id;
                    // Rows whose Id is not found are not counted.
                    if (cmd.ExecuteNonQuery() > 0) count += 1;
                }
            }
            return count;
        }

        /// <summary>
        /// Sets Lagerstand and LagerKennzeichen on every row of the given session whose PZN
        /// matches, which may be several rows or none, and returns how many changed. session must
        /// be non-null because its Id is read directly.
        /// </summary>
        public int UpdateLagerInfoForPzn(AktionenSessionPoco session, int pzn, int lagerstand, bool lagerKennzeichen)
        {
            using (var cmd = _cmdFactory.CreateOleDbCommand(
                    "Update [KontraktPosition] \r\nSet [Lagerstand]=?, [LagerKennzeichen]=?\r\nWhere [pzn]=? and [ZuAktionenSession_Id]=?"))
            {
                // The Add order is Lagerstand, LagerKennzeichen, pzn, session Id, mirroring the
                // placeholder order in the statement.
                cmd.Parameters.Add("[Lagerstand]", OleDbType.Integer).Value = lagerstand;
                cmd.Parameters.Add("[LagerKennzeichen]", OleDbType.Boolean).Value = lagerKennzeichen;
                cmd.Parameters.Add("[pzn]", OleDbType.Integer).Value = pzn;
                cmd.Parameters.Add("[ZuAktionenSession_Id]", OleDbType.Integer).Value = session.Id;
                cmd.CommandType = System.Data.CommandType.Text;
                cmd.Prepare();
                // Returns the raw affected-row count; 0 means no position of that session has this
                // PZN.
                return cmd.ExecuteNonQuery();
            }
        }
        #endregion // UpdateEkf
        /// <summary>
        /// Deletes all positions of one session in a single statement and returns the number of
        /// rows removed, 0 if the session had none. foreignKey must be non-null.
        /// </summary>
        public int DeleteByFKeyZuAktionenSession(AktionenSessionPoco foreignKey)
{
    var result = 0;
            using(var cmd = _cmdFactory.CreateOleDbCommand(
                "Delete From [KontraktPosition]"
+"\r\n  Where [ZuAktionenSession_Id]=?"))
        {
// AddWithValue lets OleDb infer the parameter type from the Id value. Unlike the other statements,
// this method calls no Prepare.
cmd.Parameters.AddWithValue("[ZuAktionenSession_Id]", foreignKey.Id);
                cmd.CommandType = System.Data.CommandType.Text;
        // The affected-row count is returned as is; this method wraps the delete in no transaction
        // of its own.
        result = cmd.ExecuteNonQuery();
        }
    return result;
}

    }
}
