using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Linq;
using System.Runtime.InteropServices;
using JALRINIX.Common.Model.Poco;
using QUAVABEX.Collections;
using Obleza.DB;
using Obleza.DB.DAO;

namespace JALRINIX.Common.Model.DAO.MsSQL
{
    /// <summary>
    /// Dao of table [Kontrakt].
    /// </summary>
    public sealed class KontraktDao : DaoBaseRange<KontraktPoco, KontraktDao.ColumnOrdinals>, IKontraktDao
    {
        #region table and qualifier details

        /// <summary>
        /// Also written literally in the Insert, Update and Delete statements, so a rename must
        /// change those texts too.
        /// </summary>
        private const string _table = "[Kontrakt]";

        /// <summary>
        /// The table.
        /// </summary>
        public override string Table { get { return _table; } }

        private readonly string _tableQualifier;

        /// <summary>
        /// The qualifier to use for table alias.
        /// </summary>
        public override string TableQualifier { get { return _tableQualifier; } }

        private readonly string _joinedSelectTables;


        /// <summary>
        /// The tables referenced in JOINED queries (with alias).
        /// </summary>
        public override string JoinedSelectTables { get { return _joinedSelectTables; } }

        #endregion

        #region Column details

        /// <summary>
        /// The column order here fixes the reader indexes in _defaultSelectColumnsOrdinals.
        /// [EinkaufRabatt ] keeps its trailing space inside the brackets, and every name is
        /// bracketed, which the joined column list depends on.
        /// </summary>
        private const string _defaultSelectColumns = "[Id], [ZuAktionenSession_Id], [SAPId], [Bezeichnung], [GueltigVon], [GueltigBis], [Periode], [AbruferMaximaldauer], [AbruferEinschreibungBis], [AbruferWiederholungen], [AbruferZielmengenBerechnung], [Mindestwert], [Ueberweiser], [Auszahlung], [Ueberschneidung], [Text], [NaechsteEndabrechnung], [EinkaufWert], [EinkaufRabatt ], [EinkaufWertUeberweiser], [EinkaufWertOhneUeberweiser]";

        /// <summary>
        /// The columns referenced in DEFAULT select statement.
        /// </summary>
        public override string DefaultSelectColumns { get { return _defaultSelectColumns; } }

        private readonly string _joinedSelectColumns;

        /// <summary>
        /// The columns referenced in DEFAULT JOINED select statement.
        /// </summary>
        public override string JoinedSelectColumns { get { return _joinedSelectColumns; } }



        /// <summary>
        /// Creates and adds a parameter to the given parameter collection.
        /// </summary>
        /// <param name="dbParams">The parameter collection to add parameter to.</param>
        /// <param name="paramName">OPTIONAL parameter name; if ommitted, the default name is used.</param>
        /// <returns>The created and added parameter.</returns>
        internal static OleDbParameter AddId(OleDbParameterCollection dbParams, string paramName = null)
        {
            // The default name only labels the parameter; OLE DB binds by position, so callers
            // must add it in placeholder order.
            return dbParams.Add(paramName ?? "[Id]", OleDbType.Integer);
        }

        /// <summary>
        /// Creates and adds a parameter to the given parameter collection.
        /// </summary>
        /// <param name="dbParams">The parameter collection to add parameter to.</param>
        /// <param name="paramName">OPTIONAL parameter name; if ommitted, the default name is used.</param>
        /// <returns>The created and added parameter.</returns>
        internal static OleDbParameter AddZuAktionenSession_Id(OleDbParameterCollection dbParams, string paramName = null)
        {
            return dbParams.Add(paramName ?? "[ZuAktionenSession_Id]", OleDbType.Integer);
        }

        /// <summary>
        /// Creates and adds a parameter to the given parameter collection.
        /// </summary>
        /// <param name="dbParams">The parameter collection to add parameter to.</param>
        /// <param name="paramName">OPTIONAL parameter name; if ommitted, the default name is used.</param>
        /// <returns>The created and added parameter.</returns>
        internal static OleDbParameter AddSAPId(OleDbParameterCollection dbParams, string paramName = null)
        {
            // Length 10 matches the SAPId binding in Insert and Update.
            return dbParams.Add(paramName ?? "[SAPId]", OleDbType.VarWChar, 10);
        }

        /// <summary>
        /// Creates and adds a parameter to the given parameter collection.
        /// </summary>
        /// <param name="dbParams">The parameter collection to add parameter to.</param>
        /// <param name="paramName">OPTIONAL parameter name; if ommitted, the default name is used.</param>
        /// <returns>The created and added parameter.</returns>
        internal static OleDbParameter AddBezeichnung(OleDbParameterCollection dbParams, string paramName = null)
        {
            // Length 100 matches the Bezeichnung binding in Insert and Update.
            return dbParams.Add(paramName ?? "[Bezeichnung]", OleDbType.VarWChar, 100);
        }

        /// <summary>
        /// Creates and adds a parameter to the given parameter collection.
        /// </summary>
        /// <param name="dbParams">The parameter collection to add parameter to.</param>
        /// <param name="paramName">OPTIONAL parameter name; if ommitted, the default name is used.</param>
        /// <returns>The created and added parameter.</returns>
        internal static OleDbParameter AddGueltigVon(OleDbParameterCollection dbParams, string paramName = null)
        {
            // DBDate is used for all date columns here, matching how the reader reads them.
            return dbParams.Add(paramName ?? "[GueltigVon]", OleDbType.DBDate);
        }

        /// <summary>
        /// Creates and adds a parameter to the given parameter collection.
        /// </summary>
        /// <param name="dbParams">The parameter collection to add parameter to.</param>
        /// <param name="paramName">OPTIONAL parameter name; if ommitted, the default name is used.</param>
        /// <returns>The created and added parameter.</returns>
        internal static OleDbParameter AddGueltigBis(OleDbParameterCollection dbParams, string paramName = null)
        {
            return dbParams.Add(paramName ?? "[GueltigBis]", OleDbType.DBDate);
        }

        /// <summary>
        /// Creates and adds a parameter to the given parameter collection.
        /// </summary>
        /// <param name="dbParams">The parameter collection to add parameter to.</param>
        /// <param name="paramName">OPTIONAL parameter name; if ommitted, the default name is used.</param>
        /// <returns>The created and added parameter.</returns>
        internal static OleDbParameter AddPeriode(OleDbParameterCollection dbParams, string paramName = null)
        {
            return dbParams.Add(paramName ?? "[Periode]", OleDbType.Integer);
        }

        /// <summary>
        /// Creates and adds a parameter to the given parameter collection.
        /// </summary>
        /// <param name="dbParams">The parameter collection to add parameter to.</param>
        /// <param name="paramName">OPTIONAL parameter name; if ommitted, the default name is used.</param>
        /// <returns>The created and added parameter.</returns>
        internal static OleDbParameter AddAbruferMaximaldauer(OleDbParameterCollection dbParams, string paramName = null)
        {
            return dbParams.Add(paramName ?? "[AbruferMaximaldauer]", OleDbType.Integer);
        }

        /// <summary>
        /// Creates and adds a parameter to the given parameter collection.
        /// </summary>
        /// <param name="dbParams">The parameter collection to add parameter to.</param>
        /// <param name="paramName">OPTIONAL parameter name; if ommitted, the default name is used.</param>
        /// <returns>The created and added parameter.</returns>
        internal static OleDbParameter AddAbruferEinschreibungBis(OleDbParameterCollection dbParams, string paramName = null)
        {
            return dbParams.Add(paramName ?? "[AbruferEinschreibungBis]", OleDbType.DBDate);
        }

        /// <summary>
        /// Creates and adds a parameter to the given parameter collection.
        /// </summary>
        /// <param name="dbParams">The parameter collection to add parameter to.</param>
        /// <param name="paramName">OPTIONAL parameter name; if ommitted, the default name is used.</param>
        /// <returns>The created and added parameter.</returns>
        internal static OleDbParameter AddAbruferWiederholungen(OleDbParameterCollection dbParams, string paramName = null)
        {
            return dbParams.Add(paramName ?? "[AbruferWiederholungen]", OleDbType.Integer);
        }

        /// <summary>
        /// Creates and adds a parameter to the given parameter collection.
        /// </summary>
        /// <param name="dbParams">The parameter collection to add parameter to.</param>
        /// <param name="paramName">OPTIONAL parameter name; if ommitted, the default name is used.</param>
        /// <returns>The created and added parameter.</returns>
        internal static OleDbParameter AddAbruferZielmengenBerechnung(OleDbParameterCollection dbParams, string paramName = null)
        {
            return dbParams.Add(paramName ?? "[AbruferZielmengenBerechnung]", OleDbType.Integer);
        }

        /// <summary>
        /// Creates and adds a parameter to the given parameter collection.
        /// </summary>
        /// <param name="dbParams">The parameter collection to add parameter to.</param>
        /// <param name="paramName">OPTIONAL parameter name; if ommitted, the default name is used.</param>
        /// <returns>The created and added parameter.</returns>
        internal static OleDbParameter AddMindestwert(OleDbParameterCollection dbParams, string paramName = null)
        {
            // Precision 15 and scale 2 match the decimal binding used in Insert and Update, giving
            // values with two decimal places.
            return dbParams.Add(new OleDbParameter(paramName ?? "[Mindestwert]", OleDbType.Decimal, 15) { Precision = 15, Scale = 2 });
        }

        /// <summary>
        /// Creates and adds a parameter to the given parameter collection.
        /// </summary>
        /// <param name="dbParams">The parameter collection to add parameter to.</param>
        /// <param name="paramName">OPTIONAL parameter name; if ommitted, the default name is used.</param>
        /// <returns>The created and added parameter.</returns>
        internal static OleDbParameter AddUeberweiser(OleDbParameterCollection dbParams, string paramName = null)
        {
            return dbParams.Add(paramName ?? "[Ueberweiser]", OleDbType.Integer);
        }

        /// <summary>
        /// Creates and adds a parameter to the given parameter collection.
        /// </summary>
        /// <param name="dbParams">The parameter collection to add parameter to.</param>
        /// <param name="paramName">OPTIONAL parameter name; if ommitted, the default name is used.</param>
        /// <returns>The created and added parameter.</returns>
        internal static OleDbParameter AddAuszahlung(OleDbParameterCollection dbParams, string paramName = null)
        {
            return dbParams.Add(paramName ?? "[Auszahlung]", OleDbType.Integer);
        }

        /// <summary>
        /// Creates and adds a parameter to the given parameter collection.
        /// </summary>
        /// <param name="dbParams">The parameter collection to add parameter to.</param>
        /// <param name="paramName">OPTIONAL parameter name; if ommitted, the default name is used.</param>
        /// <returns>The created and added parameter.</returns>
        internal static OleDbParameter AddUeberschneidung(OleDbParameterCollection dbParams, string paramName = null)
        {
            return dbParams.Add(paramName ?? "[Ueberschneidung]", OleDbType.Integer);
        }

        /// <summary>
        /// Creates and adds a parameter to the given parameter collection.
        /// </summary>
        /// <param name="dbParams">The parameter collection to add parameter to.</param>
        /// <param name="paramName">OPTIONAL parameter name; if ommitted, the default name is used.</param>
        /// <returns>The created and added parameter.</returns>
        internal static OleDbParameter AddText(OleDbParameterCollection dbParams, string paramName = null)
        {
            // Uses the same 12000 size as the Text parameter in Insert and Update.
            return dbParams.Add(paramName ?? "[Text]", OleDbType.VarWChar, 12000);
        }

        /// <summary>
        /// Creates and adds a parameter to the given parameter collection.
        /// </summary>
        /// <param name="dbParams">The parameter collection to add parameter to.</param>
        /// <param name="paramName">OPTIONAL parameter name; if ommitted, the default name is used.</param>
        /// <returns>The created and added parameter.</returns>
        internal static OleDbParameter AddNaechsteEndabrechnung(OleDbParameterCollection dbParams, string paramName = null)
        {
            return dbParams.Add(paramName ?? "[NaechsteEndabrechnung]", OleDbType.DBDate);
        }

        /// <summary>
        /// Creates and adds a parameter to the given parameter collection.
        /// </summary>
        /// <param name="dbParams">The parameter collection to add parameter to.</param>
        /// <param name="paramName">OPTIONAL parameter name; if ommitted, the default name is used.</param>
        /// <returns>The created and added parameter.</returns>
        internal static OleDbParameter AddEinkaufWert(OleDbParameterCollection dbParams, string paramName = null)
        {
            return dbParams.Add(new OleDbParameter(paramName ?? "[EinkaufWert]", OleDbType.Decimal, 15) { Precision = 15, Scale = 2 });
        }

        /// <summary>
        /// Creates and adds a parameter to the given parameter collection.
        /// </summary>
        /// <param name="dbParams">The parameter collection to add parameter to.</param>
        /// <param name="paramName">OPTIONAL parameter name; if ommitted, the default name is used.</param>
        /// <returns>The created and added parameter.</returns>
        internal static OleDbParameter AddEinkaufRabatt(OleDbParameterCollection dbParams, string paramName = null)
        {
            // The default name keeps the trailing space inside the brackets, so it matches the
            // names used in Insert and Update.
            return dbParams.Add(new OleDbParameter(paramName ?? "[EinkaufRabatt ]", OleDbType.Decimal, 15) { Precision = 15, Scale = 2 });
        }

        /// <summary>
        /// Creates and adds a parameter to the given parameter collection.
        /// </summary>
        /// <param name="dbParams">The parameter collection to add parameter to.</param>
        /// <param name="paramName">OPTIONAL parameter name; if ommitted, the default name is used.</param>
        /// <returns>The created and added parameter.</returns>
        internal static OleDbParameter AddEinkaufWertUeberweiser(OleDbParameterCollection dbParams, string paramName = null)
        {
            return dbParams.Add(new OleDbParameter(paramName ?? "[EinkaufWertUeberweiser]", OleDbType.Decimal, 15) { Precision = 15, Scale = 2 });
        }

        /// <summary>
        /// Creates and adds a parameter to the given parameter collection.
        /// </summary>
        /// <param name="dbParams">The parameter collection to add parameter to.</param>
        /// <param name="paramName">OPTIONAL parameter name; if ommitted, the default name is used.</param>
        /// <returns>The created and added parameter.</returns>
        internal static OleDbParameter AddEinkaufWertOhneUeberweiser(OleDbParameterCollection dbParams, string paramName = null)
        {
            return dbParams.Add(new OleDbParameter(paramName ?? "[EinkaufWertOhneUeberweiser]", OleDbType.Decimal, 15) { Precision = 15, Scale = 2 });
        }

        /// <summary>
        /// Holds DEFAULT select column ordinals. null means coulumn not in query.
        /// IMPORTANT: Might not cover all columns in queries with _JoinedSelect and _VirtualSelect because of overlapping index names. 
        /// In such cases, no explicit ordinals should be stored, but read them from reader by name.
        /// </summary>
        public struct ColumnOrdinals
        {
            /// <summary>
            /// Each field is the reader column index of that column, or null when the query does
            /// not select it; the reader skips null fields, leaving the poco property at its
            /// default.
            /// </summary>
            public int? Id, ZuAktionenSession_Id, SAPId, Bezeichnung, GueltigVon, GueltigBis, Periode, AbruferMaximaldauer, AbruferEinschreibungBis, AbruferWiederholungen, AbruferZielmengenBerechnung, Mindestwert, Ueberweiser, Auszahlung, Ueberschneidung, Text, NaechsteEndabrechnung, EinkaufWert, EinkaufRabatt, EinkaufWertUeberweiser, EinkaufWertOhneUeberweiser;

            public int MaxOrdinal
            {
                get
                {
                    // Max over the nullable indexes ignores nulls; when every field is null the
                    // result is null and the property returns -1. With the default ordinals, 0 to
                    // 20, this gives 20.
                    return new[] { Id, ZuAktionenSession_Id, SAPId, Bezeichnung, GueltigVon, GueltigBis, Periode, AbruferMaximaldauer, AbruferEinschreibungBis, AbruferWiederholungen, AbruferZielmengenBerechnung, Mindestwert, Ueberweiser, Auszahlung, Ueberschneidung, Text, NaechsteEndabrechnung, EinkaufWert, EinkaufRabatt, EinkaufWertUeberweiser, EinkaufWertOhneUeberweiser }.Max() ?? -1;
                }
            }

            public int MinOrdinal
            {
                get
                {
                    // Min over the nullable indexes ignores nulls and gives -1 when no column is
                    // selected; with the default ordinals this gives 0.
                    return new[] { Id, ZuAktionenSession_Id, SAPId, Bezeichnung, GueltigVon, GueltigBis, Periode, AbruferMaximaldauer, AbruferEinschreibungBis, AbruferWiederholungen, AbruferZielmengenBerechnung, Mindestwert, Ueberweiser, Auszahlung, Ueberschneidung, Text, NaechsteEndabrechnung, EinkaufWert, EinkaufRabatt, EinkaufWertUeberweiser, EinkaufWertOhneUeberweiser }.Min() ?? -1;
                }
            }
        }


        public override ColumnOrdinals DefaultSelectOrdinals { get { return _defaultSelectColumnsOrdinals; } }

        public override int DefaultSelectMaxOrdinal { get { return _defaultSelectColumnsOrdinals.MaxOrdinal; } }

        private readonly int _defaultJoinedSelectMaxOrdinal;

        public override int DefaultJoinedSelectMaxOrdinal { get { return _defaultJoinedSelectMaxOrdinal; } }

        /// <summary>
        /// DAO does NOT know about related DAOs! This action is meant to be a custom reading action that does know about related DAOs and can read them accordingly; it is not assigned by default.
        /// Definition: Action(reader, poco, JoinedOrdinals)
        /// </summary>
        public Action<OleDbDataReader, KontraktPoco, IntPtr> JoinedSelectReading
        {
            get;
        }

        /// <summary>
        /// These indexes must follow the order of _defaultSelectColumns exactly: [Id] is 0 and
        /// [EinkaufWertOhneUeberweiser] is 20; adding or moving a column in the select list
        /// requires renumbering here.
        /// </summary>
        protected readonly KontraktDao.ColumnOrdinals _defaultSelectColumnsOrdinals =
            new KontraktDao.ColumnOrdinals
            {
                Id = 0,
                ZuAktionenSession_Id = 1,
                SAPId = 2,
                Bezeichnung = 3,
                GueltigVon = 4,
                GueltigBis = 5,
                Periode = 6,
                AbruferMaximaldauer = 7,
                AbruferEinschreibungBis = 8,
                AbruferWiederholungen = 9,
                AbruferZielmengenBerechnung = 10,
                Mindestwert = 11,
                Ueberweiser = 12,
                Auszahlung = 13,
                Ueberschneidung = 14,
                Text = 15,
                NaechsteEndabrechnung = 16,
                EinkaufWert = 17,
                EinkaufRabatt = 18,
                EinkaufWertUeberweiser = 19,
                EinkaufWertOhneUeberweiser = 20
            };
        #endregion

        protected readonly IOleDbCommandFactorySingleDS _cmdFactory;

        public KontraktDao(IOleDbCommandFactorySingleDS oleDbCmdFactory)
        {
            // The factory is required; every query in this class creates its commands through it.
            this._cmdFactory = oleDbCmdFactory ?? throw new ArgumentNullException("oleDbCmdFactory");
            // The alias "a" is used in the joined table list and in the WHERE clauses of the key
            // and session lookups, so all of them must agree.
            _tableQualifier = string.Intern("a");
            _joinedSelectTables = string.Intern(Table + " " + TableQualifier);

            // Every '[' is prefixed with the alias, so "[Id], [SAPId]" becomes "a.[Id],
            // a.[SAPId]"; this only works while every column name in the default list is written
            // in brackets.
            _joinedSelectColumns = string.Intern(_defaultSelectColumns.Replace("[", TableQualifier + ".["));//assume all in [brackets]

            // Stays null unless a caller assigns it; ReadAllFromCmd only calls it when relations
            // are requested and joined ordinals exist.
            this.JoinedSelectReading = null;
        }

        #region Basic queries

        /// <summary>
        /// Always returns null, so ReadAllFromCmd never invokes JoinedSelectReading; maxOrdinal is
        /// still set for the custom column callback.
        /// </summary>
        private IntPtr? GetJoinedOrdinals(bool includeRelations, KontraktDao.ColumnOrdinals ordinals, out int maxOrdinal)
        {
            maxOrdinal = ordinals.MaxOrdinal;
            return null;
        }

        /// <summary>
        /// Reads ALL objects.
        /// </summary>
        /// <returns>All objects [Kontrakt] in the database as <see cref="ICollection{T}"/>.</returns>
        protected override ICollection<KontraktPoco> DoReadAll(bool includeRelations)
        {
            // Selects every row with no filter; an empty table returns an empty list.
            using (var cmd = _cmdFactory.CreateOleDbCommand("Select " + SelectColumns(includeRelations) + " From " + SelectTables(includeRelations)))
            {
                return ReadAllFromCmd(cmd, includeRelations
                    , null
                    );
            }
        }

        /// <summary>
        /// Finds and returns object by primary key, or <value>null</value> if not found.
        /// </summary>
        public override KontraktPoco FindOneByKey(KontraktPoco poco, bool includeRelations = true)
        {
            // The key filter uses the table alias, so it stays valid whether or not the joined
            // table list is selected.
            using (var cmd = _cmdFactory.CreateOleDbCommand("Select " + SelectColumns(includeRelations) + " From " + SelectTables(includeRelations) +
               @"
 Where " + TableQualifier + ".[Id]=?"))
            {
                // Only poco.Id is used from the argument; the rest of the poco is ignored.
                cmd.Parameters.Add("[Id]", OleDbType.Integer).Value = poco.Id;
                // SingleOrDefault gives null when no row matches and would throw if more than one
                // row had the same [Id].
                return ReadAllFromCmd(cmd, includeRelations, null).SingleOrDefault();
            }
        }


        private const int _findByKeyBatchSize = 500;

        /// <summary>
        /// Finds objects by primary keys collection, or <value>null</value> if not found.
        /// </summary>
        protected override ICollection<KontraktPoco> DoFindByKey(IEnumerable<KontraktPoco> primaryKeys, bool includeRelations)
        {
            var retval = new List<KontraktPoco>();
            // Keys are grouped in batches of 500, but each key within a batch is still looked up
            // with its own query.
            foreach (var segment in primaryKeys.Batch(_findByKeyBatchSize))
            {
                foreach (var poco in segment)
                {
                    // A key with no matching row adds a null entry, so the result has one entry
                    // per requested key, in the same order.
                    retval.Add(this.FindOneByKey(poco, includeRelations));
                }
            }

            return retval;
        }
        #endregion
        #region Foreign Key Queries
        /// <summary>
        /// FindBy FK Query on columnname=ZuAktionenSession_Id
        /// </summary>
        public ICollection<KontraktPoco> FindByFKeyZuAktionenSession(AktionenSessionPoco foreignKey, bool includeRelations
            )
        {
            // The poco only carries the foreign key into the parameter value below.
            var poco = new KontraktPoco { ZuAktionenSession = foreignKey
             };
            using (var cmd = _cmdFactory.CreateOleDbCommand("Select " + SelectColumns(includeRelations) + " From " + SelectTables(includeRelations) +
               @"
 Where " + TableQualifier + ".[ZuAktionenSession_Id]=?"))
            {
                {
                    // A null session, or a session without an Id, binds DBNull; "= NULL" in SQL
                    // matches no rows, so such a call returns an empty list.
                    cmd.Parameters.Add("[ZuAktionenSession_Id]", OleDbType.Integer).Value = poco.ZuAktionenSession?.Id is int sessionId ? (object)sessionId : DBNull.Value;
                }
                return ReadAllFromCmd(cmd, includeRelations, null
                );
            }
        }
        #endregion
        #region ReadFromDataReader Methods

        protected override List<KontraktPoco> ReadAllFromCmd(Obleza.DB.IDbCommand cmd, bool includeRelations, KontraktDao.ColumnOrdinals ordinals, Action<OleDbDataReader, KontraktPoco, int> readCustomColumns = null)
        {
            var retval = new List<KontraktPoco>();
            using (OleDbDataReader reader = cmd.ExecuteReader())
            {
                // maxOrdinal is the highest selected column index, passed to readCustomColumns so
                // extra columns can be read from the index after it.
                var joinedOrdinals = this.GetJoinedOrdinals(includeRelations, ordinals, out var maxOrdinal);

                while (reader.Read())
                {
                    // Each row is mapped through the given ordinals; columns whose ordinal is null
                    // are left at the poco's default.
                    KontraktPoco poco = this.ReaderToPoco(reader, includeRelations, ordinals);
                    if (poco != null)
                    {
                        if (includeRelations && joinedOrdinals != null)
                        {
                            JoinedSelectReading(reader, poco, joinedOrdinals.Value);
                        }

                        if (readCustomColumns != null)
                        {
                            // Runs after the standard columns are mapped, so the callback can read
                            // or overwrite values on the already filled poco.
                            readCustomColumns(reader, poco, maxOrdinal);
                        }

                        retval.Add(poco);
                    }
                }
            }

            // The post-processing step returns the list unchanged; an empty result gives an empty
            // list, never null.
            return this.ReadAllFromCmdPostProcessRelations(retval, includeRelations);
        }


        protected override KontraktPoco ReaderToPoco(OleDbDataReader reader, KontraktDao.ColumnOrdinals ordinals)
        {
            var p = new KontraktPoco();
            // A key-only session placeholder is created first so the session id can be filled in;
            // it is replaced by null when the column is DBNull.
            p.ZuAktionenSession = new AktionenSessionPoco { IsKeyOnly = true };
            if (ordinals.Id != null)
            {
                p.Id = reader.GetFieldValue<int>(ordinals.Id.Value);
            }

            if (ordinals.ZuAktionenSession_Id != null && p.ZuAktionenSession != null)
            {
                var val = reader.GetValue(ordinals.ZuAktionenSession_Id.Value);
                // A DBNull session id clears the reference entirely instead of keeping a
                // placeholder with no key.
                if (val != null && !object.ReferenceEquals(val, DBNull.Value))
                {
                    // The direct cast assumes the provider returns the column as Int32; any other
                    // numeric type would throw here.
                    p.ZuAktionenSession.Id = (Int32)val;
                }
                else
                {
                    p.ZuAktionenSession = null;
                }
            }

            if (ordinals.SAPId != null)
            {
                p.SAPId = reader.CheckForDBNull<string>(ordinals.SAPId.Value);
            }

            if (ordinals.Bezeichnung != null)
            {
                p.Bezeichnung = reader.CheckForDBNull<string>(ordinals.Bezeichnung.Value);
            }

            if (ordinals.GueltigVon != null)
            {
                // GueltigVon is read without a DBNull check, so a NULL in this column throws;
                // GueltigBis just below accepts NULL.
                p.GueltigVon = reader.GetDBDate(ordinals.GueltigVon.Value);
            }

            if (ordinals.GueltigBis != null)
            {
                p.GueltigBis = reader.CheckForDBNullDBDate(ordinals.GueltigBis.Value);
            }

            if (ordinals.Periode != null)
            {
                // Stored as an integer and cast to the enum without validation, so an unknown
                // stored number becomes an undefined enum value.
                p.Periode = (KontraktPeriodeEnum)reader.GetFieldValue<int>(ordinals.Periode.Value);
            }

            if (ordinals.AbruferMaximaldauer != null)
            {
                p.AbruferMaximaldauer = reader.GetFieldValue<int>(ordinals.AbruferMaximaldauer.Value);
            }

            if (ordinals.AbruferEinschreibungBis != null)
            {
                p.AbruferEinschreibungBis = reader.CheckForDBNullDBDate(ordinals.AbruferEinschreibungBis.Value);
            }

            if (ordinals.AbruferWiederholungen != null)
            {
                p.AbruferWiederholungen = reader.GetFieldValue<int>(ordinals.AbruferWiederholungen.Value);
            }

            if (ordinals.AbruferZielmengenBerechnung != null)
            {
                // NULL maps to a null enum; any stored integer is cast without range validation.
                p.AbruferZielmengenBerechnung = reader.CheckForDBNull<int?>(ordinals.AbruferZielmengenBerechnung.Value) is int berechnung ? new AbruferZielmengenBerechnungEnum?((AbruferZielmengenBerechnungEnum)berechnung) : null;
            }

            if (ordinals.Mindestwert != null)
            {
                // Decimal columns are read without a DBNull check, so a NULL value throws here.
                p.Mindestwert = reader.GetFieldValue<decimal>(ordinals.Mindestwert.Value);
            }

            if (ordinals.Ueberweiser != null)
            {
                p.Ueberweiser = (KontraktUeberweiserEnum)reader.GetFieldValue<int>(ordinals.Ueberweiser.Value);
            }

            if (ordinals.Auszahlung != null)
            {
                p.Auszahlung = (KontraktAuszahlungEnum)reader.GetFieldValue<int>(ordinals.Auszahlung.Value);
            }

            if (ordinals.Ueberschneidung != null)
            {
                p.Ueberschneidung = (KontraktUeberschneidungEnum)reader.GetFieldValue<int>(ordinals.Ueberschneidung.Value);
            }

            if (ordinals.Text != null)
            {
                p.Text = reader.CheckForDBNull<string>(ordinals.Text.Value);
            }

            if (ordinals.NaechsteEndabrechnung != null)
            {
                // Read without a DBNull check, so a NULL in this column throws, unlike GueltigBis
                // and AbruferEinschreibungBis.
                p.NaechsteEndabrechnung = reader.GetDBDate(ordinals.NaechsteEndabrechnung.Value);
            }

            if (ordinals.EinkaufWert != null)
            {
                p.EinkaufWert = reader.GetFieldValue<decimal>(ordinals.EinkaufWert.Value);
            }

            if (ordinals.EinkaufRabatt != null)
            {
                p.EinkaufRabatt = reader.GetFieldValue<decimal>(ordinals.EinkaufRabatt.Value);
            }

            if (ordinals.EinkaufWertUeberweiser != null)
            {
                p.EinkaufWertUeberweiser = reader.GetFieldValue<decimal>(ordinals.EinkaufWertUeberweiser.Value);
            }

            if (ordinals.EinkaufWertOhneUeberweiser != null)
            {
                p.EinkaufWertOhneUeberweiser = reader.GetFieldValue<decimal>(ordinals.EinkaufWertOhneUeberweiser.Value);
            }


            return p;
        }
        #endregion
        #region Insert

        /// <summary>
        /// Inserts given object into the database, sets poco primary key if generated by database.
        /// </summary>
        public void Insert(KontraktPoco poco)
        {
            // OLE DB binds '?' placeholders by position, not by name, so the parameters below must
            // be added in exactly the order of the column list; the OUTPUT clause returns the
            // generated [Id] as a one-row result set, which is why this runs as a reader.
            using (var cmd = _cmdFactory.CreateOleDbCommand(@"Insert into [Kontrakt]([ZuAktionenSession_Id], [SAPId], [Bezeichnung], [GueltigVon], [GueltigBis], [Periode], [AbruferMaximaldauer], [AbruferEinschreibungBis], [AbruferWiederholungen], [AbruferZielmengenBerechnung], [Mindestwert], [Ueberweiser], [Auszahlung], [Ueberschneidung], [Text], [NaechsteEndabrechnung], [EinkaufWert], [EinkaufRabatt ], [EinkaufWertUeberweiser], [EinkaufWertOhneUeberweiser]) OUTPUT INSERTED.[Id] Values (?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?)"))
            {
                {
                    // A missing session, or one without an Id, is stored as NULL.
                    cmd.Parameters.Add("[ZuAktionenSession_Id]", OleDbType.Integer).Value = poco.ZuAktionenSession?.Id is int sessionId ? (object)sessionId : DBNull.Value;
                }
                cmd.Parameters.Add("[SAPId]", OleDbType.VarWChar, 10).Value = (object)poco.SAPId ?? DBNull.Value;
                cmd.Parameters.Add("[Bezeichnung]", OleDbType.VarWChar, 100).Value = (object)poco.Bezeichnung ?? DBNull.Value;
                // GueltigVon is bound directly without a DBNull fallback, matching the reader,
                // which also expects a value here.
                cmd.Parameters.Add("[GueltigVon]", OleDbType.DBDate).Value = poco.GueltigVon;
                cmd.Parameters.Add("[GueltigBis]", OleDbType.DBDate).Value = (object)poco.GueltigBis ?? DBNull.Value;
                cmd.Parameters.Add("[Periode]", OleDbType.Integer).Value = (int)poco.Periode;
                cmd.Parameters.Add("[AbruferMaximaldauer]", OleDbType.Integer).Value = poco.AbruferMaximaldauer;
                cmd.Parameters.Add("[AbruferEinschreibungBis]", OleDbType.DBDate).Value = (object)poco.AbruferEinschreibungBis ?? DBNull.Value;
                cmd.Parameters.Add("[AbruferWiederholungen]", OleDbType.Integer).Value = poco.AbruferWiederholungen;
                {
                    // A null enum is stored as NULL; otherwise its integer value is stored.
                    cmd.Parameters.Add("[AbruferZielmengenBerechnung]", OleDbType.Integer).Value = poco.AbruferZielmengenBerechnung is AbruferZielmengenBerechnungEnum berechnung ? (int)berechnung : (object)DBNull.Value;
                }
                // Precision 15 and scale 2 bind the value with two decimal places, so 1234.567 is
                // sent with scale 2; the same settings are used for all decimal columns.
                cmd.Parameters.Add(new OleDbParameter("[Mindestwert]", OleDbType.Decimal, 15) { Value = poco.Mindestwert, Precision = 15, Scale = 2 });
                cmd.Parameters.Add("[Ueberweiser]", OleDbType.Integer).Value = (int)poco.Ueberweiser;
                cmd.Parameters.Add("[Auszahlung]", OleDbType.Integer).Value = (int)poco.Auszahlung;
                cmd.Parameters.Add("[Ueberschneidung]", OleDbType.Integer).Value = (int)poco.Ueberschneidung;
                // The 12000 size sets the bound length; strings longer than that are not accepted
                // at this size.
                cmd.Parameters.Add("[Text]", OleDbType.VarWChar, 12000).Value = (object)poco.Text ?? DBNull.Value;
                cmd.Parameters.Add("[NaechsteEndabrechnung]", OleDbType.DBDate).Value = poco.NaechsteEndabrechnung;
                cmd.Parameters.Add(new OleDbParameter("[EinkaufWert]", OleDbType.Decimal, 15) { Value = poco.EinkaufWert, Precision = 15, Scale = 2 });
                cmd.Parameters.Add(new OleDbParameter("[EinkaufRabatt ]", OleDbType.Decimal, 15) { Value = poco.EinkaufRabatt, Precision = 15, Scale = 2 });
                cmd.Parameters.Add(new OleDbParameter("[EinkaufWertUeberweiser]", OleDbType.Decimal, 15) { Value = poco.EinkaufWertUeberweiser, Precision = 15, Scale = 2 });
                cmd.Parameters.Add(new OleDbParameter("[EinkaufWertOhneUeberweiser]", OleDbType.Decimal, 15) { Value = poco.EinkaufWertOhneUeberweiser, Precision = 15, Scale = 2 });
                cmd.CommandType = CommandType.Text;
                // Prepare needs the sizes, precision and scale set above on variable-length and
                // decimal parameters.
                cmd.Prepare();
                using (OleDbDataReader reader = cmd.ExecuteReader())
                {
                    // Read() is not checked because an INSERT with OUTPUT INSERTED yields exactly
                    // one row when it succeeds; a failed insert throws from ExecuteReader before
                    // this line.
                    reader.Read();
                    // The identity comes back in column 0 of the single OUTPUT row and is written
                    // into the poco, so after Insert the caller's object carries its database key.
                    poco.Id = reader.GetInt32(0);
                }
            }
        }

        /// <summary>
        /// Inserts given object collection into the database.
        /// </summary>
        public int Insert(IEnumerable<KontraktPoco> pocos)
        {
            int result = 0;
            // The command is prepared once and reused for every poco, with only the parameter
            // values changing, so the statement text and parameter set must stay identical for the
            // whole loop.
            using (var cmd = _cmdFactory.CreateOleDbCommand(@"Insert into [Kontrakt]([ZuAktionenSession_Id], [SAPId], [Bezeichnung], [GueltigVon], [GueltigBis], [Periode], [AbruferMaximaldauer], [AbruferEinschreibungBis], [AbruferWiederholungen], [AbruferZielmengenBerechnung], [Mindestwert], [Ueberweiser], [Auszahlung], [Ueberschneidung], [Text], [NaechsteEndabrechnung], [EinkaufWert], [EinkaufRabatt ], [EinkaufWertUeberweiser], [EinkaufWertOhneUeberweiser]) OUTPUT INSERTED.[Id] Values (?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?)"))
            {
                // Parameters are added once, without values, in the same order as the '?'
                // placeholders; the loop then sets values by name, so each name here must match
                // the indexer lookups below character for character.
                cmd.Parameters.Add("[ZuAktionenSession_Id]", OleDbType.Integer);
                cmd.Parameters.Add("[SAPId]", OleDbType.VarWChar, 10);
                cmd.Parameters.Add("[Bezeichnung]", OleDbType.VarWChar, 100);
                cmd.Parameters.Add("[GueltigVon]", OleDbType.DBDate);
                cmd.Parameters.Add("[GueltigBis]", OleDbType.DBDate);
                cmd.Parameters.Add("[Periode]", OleDbType.Integer);
                cmd.Parameters.Add("[AbruferMaximaldauer]", OleDbType.Integer);
                cmd.Parameters.Add("[AbruferEinschreibungBis]", OleDbType.DBDate);
                cmd.Parameters.Add("[AbruferWiederholungen]", OleDbType.Integer);
                cmd.Parameters.Add("[AbruferZielmengenBerechnung]", OleDbType.Integer);
                cmd.Parameters.Add(new OleDbParameter("[Mindestwert]", OleDbType.Decimal, 15) { Precision = 15, Scale = 2 });
                cmd.Parameters.Add("[Ueberweiser]", OleDbType.Integer);
                cmd.Parameters.Add("[Auszahlung]", OleDbType.Integer);
                cmd.Parameters.Add("[Ueberschneidung]", OleDbType.Integer);
                cmd.Parameters.Add("[Text]", OleDbType.VarWChar, 12000);
                cmd.Parameters.Add("[NaechsteEndabrechnung]", OleDbType.DBDate);
                cmd.Parameters.Add(new OleDbParameter("[EinkaufWert]", OleDbType.Decimal, 15) { Precision = 15, Scale = 2 });
                // The name keeps the trailing space inside the brackets, as in the column list;
                // the indexer lookup below uses the same spelled name, so both must change
                // together.
                cmd.Parameters.Add(new OleDbParameter("[EinkaufRabatt ]", OleDbType.Decimal, 15) { Precision = 15, Scale = 2 });
                cmd.Parameters.Add(new OleDbParameter("[EinkaufWertUeberweiser]", OleDbType.Decimal, 15) { Precision = 15, Scale = 2 });
                cmd.Parameters.Add(new OleDbParameter("[EinkaufWertOhneUeberweiser]", OleDbType.Decimal, 15) { Precision = 15, Scale = 2 });
                cmd.CommandType = CommandType.Text;
                cmd.Prepare();
                // Pocos are written one statement at a time with no transaction here, so a failure
                // partway leaves the earlier rows inserted with their Ids already set.
                foreach (var poco in pocos)
                {
                    {
                        cmd.Parameters["[ZuAktionenSession_Id]"].Value = poco.ZuAktionenSession?.Id is int sessionId ? (object)sessionId : DBNull.Value;
                    }
                    cmd.Parameters["[SAPId]"].Value = (object)poco.SAPId ?? DBNull.Value;
                    cmd.Parameters["[Bezeichnung]"].Value = (object)poco.Bezeichnung ?? DBNull.Value;
                    cmd.Parameters["[GueltigVon]"].Value = poco.GueltigVon;
                    cmd.Parameters["[GueltigBis]"].Value = (object)poco.GueltigBis ?? DBNull.Value;
                    cmd.Parameters["[Periode]"].Value = (int)poco.Periode;
                    cmd.Parameters["[AbruferMaximaldauer]"].Value = poco.AbruferMaximaldauer;
                    cmd.Parameters["[AbruferEinschreibungBis]"].Value = (object)poco.AbruferEinschreibungBis ?? DBNull.Value;
                    cmd.Parameters["[AbruferWiederholungen]"].Value = poco.AbruferWiederholungen;
                    {
                        cmd.Parameters["[AbruferZielmengenBerechnung]"].Value = poco.AbruferZielmengenBerechnung is AbruferZielmengenBerechnungEnum berechnung ? (int)berechnung : (object)DBNull.Value;
                    }
                    cmd.Parameters["[Mindestwert]"].Value = poco.Mindestwert;
                    cmd.Parameters["[Ueberweiser]"].Value = (int)poco.Ueberweiser;
                    cmd.Parameters["[Auszahlung]"].Value = (int)poco.Auszahlung;
                    cmd.Parameters["[Ueberschneidung]"].Value = (int)poco.Ueberschneidung;
                    cmd.Parameters["[Text]"].Value = (object)poco.Text ?? DBNull.Value;
                    cmd.Parameters["[NaechsteEndabrechnung]"].Value = poco.NaechsteEndabrechnung;
                    cmd.Parameters["[EinkaufWert]"].Value = poco.EinkaufWert;
                    cmd.Parameters["[EinkaufRabatt ]"].Value = poco.EinkaufRabatt;
                    cmd.Parameters["[EinkaufWertUeberweiser]"].Value = poco.EinkaufWertUeberweiser;
                    cmd.Parameters["[EinkaufWertOhneUeberweiser]"].Value = poco.EinkaufWertOhneUeberweiser;
                    // Each row is inserted and its identity read back one at a time; the reader
                    // must be disposed before the next ExecuteReader on the same command.
                    using (OleDbDataReader reader = cmd.ExecuteReader())
                    {
                        reader.Read();
                        poco.Id = reader.GetInt32(0);
                    }

                    // Counts pocos whose insert returned an identity; an empty sequence leaves the
                    // result at 0 without touching the database.
                    result++;
                }
            }

            return result;
        }
        #endregion
        #region Update

        /// <summary>
        /// Updates given object in the database.
        /// </summary>
        public bool Update(KontraktPoco poco)
        {
            // The twenty SET placeholders come first and the key comes last, so the [Id] parameter
            // must be the final one added.
            using (var cmd = _cmdFactory.CreateOleDbCommand(@"Update [Kontrakt] Set [ZuAktionenSession_Id]=?, [SAPId]=?, [Bezeichnung]=?, [GueltigVon]=?, [GueltigBis]=?, [Periode]=?, [AbruferMaximaldauer]=?, [AbruferEinschreibungBis]=?, [AbruferWiederholungen]=?, [AbruferZielmengenBerechnung]=?, [Mindestwert]=?, [Ueberweiser]=?, [Auszahlung]=?, [Ueberschneidung]=?, [Text]=?, [NaechsteEndabrechnung]=?, [EinkaufWert]=?, [EinkaufRabatt ]=?, [EinkaufWertUeberweiser]=?, [EinkaufWertOhneUeberweiser]=?
  Where [Id]=?"))
            {
                {
                    cmd.Parameters.Add("[ZuAktionenSession_Id]", OleDbType.Integer).Value = poco.ZuAktionenSession?.Id is int sessionId ? (object)sessionId : DBNull.Value;
                }
                cmd.Parameters.Add("[SAPId]", OleDbType.VarWChar, 10).Value = (object)poco.SAPId ?? DBNull.Value;
                cmd.Parameters.Add("[Bezeichnung]", OleDbType.VarWChar, 100).Value = (object)poco.Bezeichnung ?? DBNull.Value;
                cmd.Parameters.Add("[GueltigVon]", OleDbType.DBDate).Value = poco.GueltigVon;
                cmd.Parameters.Add("[GueltigBis]", OleDbType.DBDate).Value = (object)poco.GueltigBis ?? DBNull.Value;
                cmd.Parameters.Add("[Periode]", OleDbType.Integer).Value = (int)poco.Periode;
                cmd.Parameters.Add("[AbruferMaximaldauer]", OleDbType.Integer).Value = poco.AbruferMaximaldauer;
                cmd.Parameters.Add("[AbruferEinschreibungBis]", OleDbType.DBDate).Value = (object)poco.AbruferEinschreibungBis ?? DBNull.Value;
                cmd.Parameters.Add("[AbruferWiederholungen]", OleDbType.Integer).Value = poco.AbruferWiederholungen;
                {
                    cmd.Parameters.Add("[AbruferZielmengenBerechnung]", OleDbType.Integer).Value = poco.AbruferZielmengenBerechnung is AbruferZielmengenBerechnungEnum berechnung ? (int)berechnung : (object)DBNull.Value;
                }
                cmd.Parameters.Add(new OleDbParameter("[Mindestwert]", OleDbType.Decimal, 15) { Value = poco.Mindestwert, Precision = 15, Scale = 2 });
                cmd.Parameters.Add("[Ueberweiser]", OleDbType.Integer).Value = (int)poco.Ueberweiser;
                cmd.Parameters.Add("[Auszahlung]", OleDbType.Integer).Value = (int)poco.Auszahlung;
                cmd.Parameters.Add("[Ueberschneidung]", OleDbType.Integer).Value = (int)poco.Ueberschneidung;
                cmd.Parameters.Add("[Text]", OleDbType.VarWChar, 12000).Value = (object)poco.Text ?? DBNull.Value;
                cmd.Parameters.Add("[NaechsteEndabrechnung]", OleDbType.DBDate).Value = poco.NaechsteEndabrechnung;
                cmd.Parameters.Add(new OleDbParameter("[EinkaufWert]", OleDbType.Decimal, 15) { Value = poco.EinkaufWert, Precision = 15, Scale = 2 });
                cmd.Parameters.Add(new OleDbParameter("[EinkaufRabatt ]", OleDbType.Decimal, 15) { Value = poco.EinkaufRabatt, Precision = 15, Scale = 2 });
                cmd.Parameters.Add(new OleDbParameter("[EinkaufWertUeberweiser]", OleDbType.Decimal, 15) { Value = poco.EinkaufWertUeberweiser, Precision = 15, Scale = 2 });
                cmd.Parameters.Add(new OleDbParameter("[EinkaufWertOhneUeberweiser]", OleDbType.Decimal, 15) { Value = poco.EinkaufWertOhneUeberweiser, Precision = 15, Scale = 2 });
                // Added after every SET value to match the position of the WHERE placeholder;
                // moving it up would shift every value one column over.
                cmd.Parameters.Add("[Id]", OleDbType.Integer).Value = poco.Id;
                cmd.CommandType = CommandType.Text;
                cmd.Prepare();
                // Returns false when no row has the given [Id], so a missing record is reported,
                // not thrown.
                return (cmd.ExecuteNonQuery() > 0);
            }
        }

        /// <summary>
        /// Updates given objects in the database.
        /// </summary>
        public int Update(IEnumerable<KontraktPoco> pocos)
        {
            int result = 0;
            // One prepared command serves every poco; the result counts only rows actually
            // changed, so pocos whose [Id] is absent are not counted.
            using (var cmd = _cmdFactory.CreateOleDbCommand(@"Update [Kontrakt] Set [ZuAktionenSession_Id]=?, [SAPId]=?, [Bezeichnung]=?, [GueltigVon]=?, [GueltigBis]=?, [Periode]=?, [AbruferMaximaldauer]=?, [AbruferEinschreibungBis]=?, [AbruferWiederholungen]=?, [AbruferZielmengenBerechnung]=?, [Mindestwert]=?, [Ueberweiser]=?, [Auszahlung]=?, [Ueberschneidung]=?, [Text]=?, [NaechsteEndabrechnung]=?, [EinkaufWert]=?, [EinkaufRabatt ]=?, [EinkaufWertUeberweiser]=?, [EinkaufWertOhneUeberweiser]=?
  Where [Id]=?"))
            {
                cmd.Parameters.Add("[ZuAktionenSession_Id]", OleDbType.Integer);
                cmd.Parameters.Add("[SAPId]", OleDbType.VarWChar, 10);
                cmd.Parameters.Add("[Bezeichnung]", OleDbType.VarWChar, 100);
                cmd.Parameters.Add("[GueltigVon]", OleDbType.DBDate);
                cmd.Parameters.Add("[GueltigBis]", OleDbType.DBDate);
                cmd.Parameters.Add("[Periode]", OleDbType.Integer);
                cmd.Parameters.Add("[AbruferMaximaldauer]", OleDbType.Integer);
                cmd.Parameters.Add("[AbruferEinschreibungBis]", OleDbType.DBDate);
                cmd.Parameters.Add("[AbruferWiederholungen]", OleDbType.Integer);
                cmd.Parameters.Add("[AbruferZielmengenBerechnung]", OleDbType.Integer);
                cmd.Parameters.Add(new OleDbParameter("[Mindestwert]", OleDbType.Decimal, 15) { Precision = 15, Scale = 2 });
                cmd.Parameters.Add("[Ueberweiser]", OleDbType.Integer);
                cmd.Parameters.Add("[Auszahlung]", OleDbType.Integer);
                cmd.Parameters.Add("[Ueberschneidung]", OleDbType.Integer);
                cmd.Parameters.Add("[Text]", OleDbType.VarWChar, 12000);
                cmd.Parameters.Add("[NaechsteEndabrechnung]", OleDbType.DBDate);
                cmd.Parameters.Add(new OleDbParameter("[EinkaufWert]", OleDbType.Decimal, 15) { Precision = 15, Scale = 2 });
                cmd.Parameters.Add(new OleDbParameter("[EinkaufRabatt ]", OleDbType.Decimal, 15) { Precision = 15, Scale = 2 });
                cmd.Parameters.Add(new OleDbParameter("[EinkaufWertUeberweiser]", OleDbType.Decimal, 15) { Precision = 15, Scale = 2 });
                cmd.Parameters.Add(new OleDbParameter("[EinkaufWertOhneUeberweiser]", OleDbType.Decimal, 15) { Precision = 15, Scale = 2 });
                // Last in the list because the WHERE placeholder follows all SET placeholders.
                cmd.Parameters.Add("[Id]", OleDbType.Integer);
                cmd.CommandType = CommandType.Text;
                cmd.Prepare();
                // Updates are applied one at a time; a failure partway keeps the rows already
                // updated.
                foreach (var poco in pocos)
                {
                    {
                        cmd.Parameters["[ZuAktionenSession_Id]"].Value = poco.ZuAktionenSession?.Id is int sessionId ? (object)sessionId : DBNull.Value;
                    }
                    cmd.Parameters["[SAPId]"].Value = (object)poco.SAPId ?? DBNull.Value;
                    cmd.Parameters["[Bezeichnung]"].Value = (object)poco.Bezeichnung ?? DBNull.Value;
                    cmd.Parameters["[GueltigVon]"].Value = poco.GueltigVon;
                    cmd.Parameters["[GueltigBis]"].Value = (object)poco.GueltigBis ?? DBNull.Value;
                    cmd.Parameters["[Periode]"].Value = (int)poco.Periode;
                    cmd.Parameters["[AbruferMaximaldauer]"].Value = poco.AbruferMaximaldauer;
                    cmd.Parameters["[AbruferEinschreibungBis]"].Value = (object)poco.AbruferEinschreibungBis ?? DBNull.Value;
                    cmd.Parameters["[AbruferWiederholungen]"].Value = poco.AbruferWiederholungen;
                    {
                        cmd.Parameters["[AbruferZielmengenBerechnung]"].Value = poco.AbruferZielmengenBerechnung is AbruferZielmengenBerechnungEnum berechnung ? (int)berechnung : (object)DBNull.Value;
                    }
                    cmd.Parameters["[Mindestwert]"].Value = poco.Mindestwert;
                    cmd.Parameters["[Ueberweiser]"].Value = (int)poco.Ueberweiser;
                    cmd.Parameters["[Auszahlung]"].Value = (int)poco.Auszahlung;
                    cmd.Parameters["[Ueberschneidung]"].Value = (int)poco.Ueberschneidung;
                    cmd.Parameters["[Text]"].Value = (object)poco.Text ?? DBNull.Value;
                    cmd.Parameters["[NaechsteEndabrechnung]"].Value = poco.NaechsteEndabrechnung;
                    cmd.Parameters["[EinkaufWert]"].Value = poco.EinkaufWert;
                    cmd.Parameters["[EinkaufRabatt ]"].Value = poco.EinkaufRabatt;
                    cmd.Parameters["[EinkaufWertUeberweiser]"].Value = poco.EinkaufWertUeberweiser;
                    cmd.Parameters["[EinkaufWertOhneUeberweiser]"].Value = poco.EinkaufWertOhneUeberweiser;
                    cmd.Parameters["[Id]"].Value = poco.Id;
                    // A poco that matches no row is skipped silently and only lowers the returned
                    // count.
                    if (cmd.ExecuteNonQuery() > 0)
                    {
                        result++;
                    }
                }
            }

            return result;
        }
        #endregion
        #region Delete

        /// <summary>
        /// Deletes given object from database.
        /// </summary>
        public void Delete(KontraktPoco poco)
        {
            using (var cmd = _cmdFactory.CreateOleDbCommand(@"Delete From [Kontrakt]
  Where [Id]=?"))
            {
                cmd.Parameters.Add("[Id]", OleDbType.Integer).Value = poco.Id;
                cmd.CommandType = CommandType.Text;
                // The result is ignored, so deleting a key that does not exist completes without
                // any signal.
                cmd.Prepare();
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Delete given object collection from database.
        /// </summary>
        public int Delete(IEnumerable<KontraktPoco> pocos)
        {
            int result = 0;
            // Prepared once and re-executed per poco with a new [Id]; the returned count excludes
            // keys that matched no row.
            using (var cmd = _cmdFactory.CreateOleDbCommand(@"Delete From [Kontrakt]
  Where [Id]=?"))
            {
                cmd.Parameters.Add("[Id]", OleDbType.Integer);
                cmd.CommandType = CommandType.Text;
                cmd.Prepare();
                foreach (var poco in pocos)
                {
                    // Only the Id of each poco is used; the other fields do not affect which row
                    // is deleted.
                    cmd.Parameters["[Id]"].Value = poco.Id;
                    if (cmd.ExecuteNonQuery() > 0)
                    {
                        result++;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Deletes all objects in the table.
        /// </summary>
        public void DeleteAll()
        {
            // Removes every row of the table in one statement, with no filter and no parameter.
            using (var cmd = _cmdFactory.CreateOleDbCommand("Delete From [Kontrakt]"))
            {
                cmd.CommandType = CommandType.Text;
                cmd.Prepare();
                cmd.ExecuteNonQuery();
            }
        }
        #endregion
        #region Custom Code
        private List<KontraktPoco> ReadAllFromCmdPostProcessRelations(List<KontraktPoco> result, bool includeRelations)
        {
            return result;
        }
        #endregion
        #region FKey methods

        /// <summary>
        /// Deletes every contract linked to the given session and returns the number of rows
        /// removed, 0 when none matched.
        /// </summary>
        public int DeleteByFKeyZuAktionenSession(AktionenSessionPoco foreignKey)
        {
            var retval = 0;
            using (var cmd = _cmdFactory.CreateOleDbCommand(@"Delete From [Kontrakt]
  Where [ZuAktionenSession_Id]=?"))
            {
                // AddWithValue infers the OLE DB type from foreignKey.Id; foreignKey must not be
                // null, since its Id is read directly.
                cmd.Parameters.AddWithValue("[ZuAktionenSession_Id]", foreignKey.Id);
                cmd.CommandType = CommandType.Text;
                retval = cmd.ExecuteNonQuery();
            }

            return retval;
        }
        #endregion
    }
}
