using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using Obleza.DB;
using Obleza.DB.DAO;
using JALRINIX.Contracts.ERP;
using JALRINIX.Common.Model.Poco;
using System.Linq;
using QUAVABEX.Collections;
using IDbCommand = Obleza.DB.IDbCommand;

#pragma warning disable 1591 // CS1591: no XML Comment

namespace JALRINIX.Common.Model.DAO.MsSQL
{
    public sealed class EvidenzDao : DaoBaseRange<Poco.EvidenzPoco, EvidenzDao.ColumnOrdinals>, IEvidenzDao
    {
        #region Dependency Injection Constructor ############################################################
        public EvidenzDao(IOleDbCommandFactorySingleDS oleDbCmdFactory,
          IUserDao userDao, IGutschriftDao gutschriftDao, IRechnungDao rechnungDao,
          ITageslieferscheinDao tageslieferscheinDao, IAlphascheinDao alphascheinDao, IAlphascheinPositionDao alphascheinPositionDao, IRetoureDao retoureDao)
        {
            _cmdFactory = oleDbCmdFactory ?? throw new ArgumentNullException(nameof(oleDbCmdFactory));
            _userDao = (UserDao)userDao;
            _gutschriftDao = (GutschriftDao)gutschriftDao;
            _rechnungDao = (RechnungDao)rechnungDao;
            _tageslieferscheinDao = (TageslieferscheinDao)tageslieferscheinDao;
            _alphascheinDao = (AlphascheinDao)alphascheinDao;
            _alphascheinPositionDao = (AlphascheinPositionDao)alphascheinPositionDao;
            _retoureDao = (RetoureDao)retoureDao;

            _tableQualifier = string.Intern("rc");

            _joinedSelectTables = string.Intern(this.Table + " " + this.TableQualifier + @"
    left join [User] angelegtVon on " + this.TableQualifier + ".AngelegtVon_Id = angelegtVon.Id" + @"
    left join [User] erledigtVon on " + this.TableQualifier + ".ErledigtVon_Id = erledigtVon.Id" + @"
    left join [AlphascheinPosition] apUeber on " + this.TableQualifier + ".ZuUeberlieferung_Id = apUeber.Id" + @"
    left join [AlphascheinPosition] ap on " + this.TableQualifier + ".ZuPosition_Id = ap.Id" + @"
    left join [Alphaschein] a on ap.Kopf_Id = a.Id" + @"
    ");

            string joinedColsPrefix = _defaultSelectColumns.Replace("[", this.TableQualifier + ".[");
            string userColsPrefix = _userDao.DefaultSelectColumns.Replace("[", "angelegtVon.[");
            string userColsPrefix2 = _userDao.DefaultSelectColumns.Replace("[", "erledigtVon.[");
            string alphaposColsPrefix = _alphascheinPositionDao.DefaultSelectColumns.Replace("[", "apUeber.[");
            string alphaposColsPrefix2 = _alphascheinPositionDao.DefaultSelectColumns.Replace("[", "ap.[");
            string alphaColsPrefix = _alphascheinDao.DefaultSelectColumns.Replace("[", "a.[");

            _joinedSelectColumns = string.Intern(joinedColsPrefix + ",\r\n    " +
                userColsPrefix + ",\r\n    " + userColsPrefix2 + ",\r\n    " +
                alphaposColsPrefix + ",\r\n    " + alphaposColsPrefix2 + ",\r\n    " +
                alphaColsPrefix + @"
    ");

            DefaultJoinedSelectOtherOrdinals = GetJoinedOrdinals(true, DefaultSelectOrdinals, out _defaultJoinedSelectMaxOrdinal)!.Value;
            this.JoinedSelectReading = (reader, evidenz, otherOrdinals) =>
            {
                evidenz.AngelegtVon = _userDao.ReaderToPocoCheckNull(reader, false, otherOrdinals.angelegtVon);
                evidenz.ErledigtVon = _userDao.ReaderToPocoCheckNull(reader, false, otherOrdinals.erledigtVon);
                evidenz.ZuUeberlieferung = _alphascheinPositionDao.ReaderToPocoCheckNull(reader, false, otherOrdinals.zuUeberlieferung);

                evidenz.ZuPosition = _alphascheinPositionDao.ReaderToPocoCheckNull(reader, false, otherOrdinals.zuPosition);
                if (evidenz.ZuPosition != null)
                {
                    evidenz.ZuPosition.Kopf = _alphascheinDao.ReaderToPocoCheckNull(reader, false, otherOrdinals.zuPositionKopf);
                }
            };

        }
        #endregion

        #region Private fields ##############################################################################
        private readonly AlphascheinDao _alphascheinDao;
        private readonly TageslieferscheinDao _tageslieferscheinDao;
        private readonly GutschriftDao _gutschriftDao;
        private readonly RechnungDao _rechnungDao;
        private readonly RetoureDao _retoureDao;
        private readonly AlphascheinPositionDao _alphascheinPositionDao;
        private readonly UserDao _userDao;
        private const int _findByKeyBatchSize = 500;
        #endregion

        #region Public properties ###########################################################################
        private const string _table = @"[Evidenz]";
        public override string Table => _table;

        private readonly string _tableQualifier;
        public override string TableQualifier => _tableQualifier;

        private readonly string _joinedSelectTables;
        public override string JoinedSelectTables => _joinedSelectTables;

        private const string _defaultSelectColumns = @"[Id], [Datum], [Termin], [Art], [Menge], [Betrag], [Bemerkung], [Reklamationsgrund], [AngelegtVon_Id], [ErledigtVon_Id], [ErledigtDurch_Id], [ErledigtDurchEvidenz_Id], [ErledigtAm], [ZuPosition_Id], [ZuUeberlieferung_Id], [ZuAlphaschein_Id], [ZuTageslieferschein_Id], [ZuGutschrift_Id], [ZuRetoure_Id], [ZuEvidenz_Id], [Vertriebsweg_Id], [IstFolgeevidenz], [ZuschlagTyp], [RekoLieferant_Id]";
        public override string DefaultSelectColumns => _defaultSelectColumns;

        private readonly string _joinedSelectColumns;
        public override string JoinedSelectColumns => _joinedSelectColumns;

        internal static OleDbParameter AddId(OleDbParameterCollection dbParams, string paramName = null) => dbParams.Add(paramName ?? "[Id]", OleDbType.Integer);

        internal static OleDbParameter AddDatum(OleDbParameterCollection dbParams, string paramName = null) => dbParams.Add(paramName ?? "[Datum]", OleDbType.Date);

        internal static OleDbParameter AddTermin(OleDbParameterCollection dbParams, string paramName = null) => dbParams.Add(paramName ?? "[Termin]", OleDbType.Date);

        internal static OleDbParameter AddArt(OleDbParameterCollection dbParams, string paramName = null) => dbParams.Add(paramName ?? "[Art]", OleDbType.Integer);

        internal static OleDbParameter AddMenge(OleDbParameterCollection dbParams, string paramName = null) => dbParams.Add(new OleDbParameter(paramName ?? "[Menge]", OleDbType.Decimal, 15) { Precision = 15, Scale = 2 });

        internal static OleDbParameter AddBetrag(OleDbParameterCollection dbParams, string paramName = null) => dbParams.Add(new OleDbParameter(paramName ?? "[Betrag]", OleDbType.Decimal, 15) { Precision = 15, Scale = 2 });

        internal static OleDbParameter AddBemerkung(OleDbParameterCollection dbParams, string paramName = null) => dbParams.Add(paramName ?? "[Bemerkung]", OleDbType.VarWChar, 1000);

        internal static OleDbParameter AddReklamationsgrund(OleDbParameterCollection dbParams, string paramName = null) => dbParams.Add(paramName ?? "[Reklamationsgrund]", OleDbType.VarWChar, 50);

        internal static OleDbParameter AddAngelegtVon_Id(OleDbParameterCollection dbParams, string paramName = null) => dbParams.Add(paramName ?? "[AngelegtVon_Id]", OleDbType.Integer);

        internal static OleDbParameter AddErledigtVon_Id(OleDbParameterCollection dbParams, string paramName = null) => dbParams.Add(paramName ?? "[ErledigtVon_Id]", OleDbType.Integer);

        internal static OleDbParameter AddErledigtDurch_Id(OleDbParameterCollection dbParams, string paramName = null) => dbParams.Add(paramName ?? "[ErledigtDurch_Id]", OleDbType.Integer);

        internal static OleDbParameter AddErledigtDurchEvidenz_Id(OleDbParameterCollection dbParams, string paramName = null) => dbParams.Add(paramName ?? "[ErledigtDurchEvidenz_Id]", OleDbType.Integer);

        internal static OleDbParameter AddErledigtAm(OleDbParameterCollection dbParams, string paramName = null) => dbParams.Add(paramName ?? "[ErledigtAm]", OleDbType.Date);

        internal static OleDbParameter AddZuPosition_Id(OleDbParameterCollection dbParams, string paramName = null) => dbParams.Add(paramName ?? "[ZuPosition_Id]", OleDbType.Integer);

        internal static OleDbParameter AddZuUeberlieferung_Id(OleDbParameterCollection dbParams, string paramName = null) => dbParams.Add(paramName ?? "[ZuUeberlieferung_Id]", OleDbType.Integer);

        internal static OleDbParameter AddZuAlphaschein_Id(OleDbParameterCollection dbParams, string paramName = null) => dbParams.Add(paramName ?? "[ZuAlphaschein_Id]", OleDbType.Integer);

        internal static OleDbParameter AddZuTageslieferschein_Id(OleDbParameterCollection dbParams, string paramName = null) => dbParams.Add(paramName ?? "[ZuTageslieferschein_Id]", OleDbType.Integer);

        internal static OleDbParameter AddZuGutschrift_Id(OleDbParameterCollection dbParams, string paramName = null) => dbParams.Add(paramName ?? "[ZuGutschrift_Id]", OleDbType.Integer);

        internal static OleDbParameter AddZuRetoure_Id(OleDbParameterCollection dbParams, string paramName = null) => dbParams.Add(paramName ?? "[ZuRetoure_Id]", OleDbType.Integer);

        internal static OleDbParameter AddZuEvidenz_Id(OleDbParameterCollection dbParams, string paramName = null) => dbParams.Add(paramName ?? "[ZuEvidenz_Id]", OleDbType.Integer);

        internal static OleDbParameter AddVertriebsweg_Id(OleDbParameterCollection dbParams, string paramName = null) => dbParams.Add(paramName ?? "[Vertriebsweg_Id]", OleDbType.Integer);

        internal static OleDbParameter AddIstFolgeevidenz(OleDbParameterCollection dbParams, string paramName = null) => dbParams.Add(paramName ?? "[IstFolgeevidenz]", OleDbType.Boolean);

        internal static OleDbParameter AddZuschlagTyp(OleDbParameterCollection dbParams, string paramName = null) => dbParams.Add(paramName ?? "[ZuschlagTyp]", OleDbType.Integer);

        internal static OleDbParameter AddRekoLieferant_Id(OleDbParameterCollection dbParams, string paramName = null) => dbParams.Add(paramName ?? "[RekoLieferant_Id]", OleDbType.Integer);
        public override ColumnOrdinals DefaultSelectOrdinals => _defaultSelectColumnsOrdinals;

        public override int DefaultSelectMaxOrdinal => _defaultSelectColumnsOrdinals.MaxOrdinal;

        public override int DefaultJoinedSelectMaxOrdinal => _defaultJoinedSelectMaxOrdinal;

        public Action<OleDbDataReader, Poco.EvidenzPoco, JoinedTableOrdinals> JoinedSelectReading { get; }

        #endregion

        #region Public methods ##############################################################################

        #region Create+Get+Query+Update+Delete ##############################################################

        protected readonly IOleDbCommandFactorySingleDS _cmdFactory;

        protected readonly ColumnOrdinals _defaultSelectColumnsOrdinals = new ColumnOrdinals
        {
            Id = 0, Datum = 1, Termin = 2, Art = 3, Menge = 4, Betrag = 5, Bemerkung = 6, Reklamationsgrund = 7, AngelegtVon_Id = 8, ErledigtVon_Id = 9, ErledigtDurch_Id = 10, ErledigtDurchEvidenz_Id = 11, ErledigtAm = 12, ZuPosition_Id = 13, ZuUeberlieferung_Id = 14, ZuAlphaschein_Id = 15, ZuTageslieferschein_Id = 16, ZuGutschrift_Id = 17, ZuRetoure_Id = 18, ZuEvidenz_Id = 19, Vertriebsweg_Id = 20, IstFolgeevidenz = 21, ZuschlagTyp = 22, RekoLieferant_Id = 23
        };

        private readonly int _defaultJoinedSelectMaxOrdinal;
        private readonly JoinedTableOrdinals DefaultJoinedSelectOtherOrdinals;

        public override Poco.EvidenzPoco FindOneByKey(Poco.EvidenzPoco poco, bool includeRelations = true)
        {
            string cmdStr = $@"Select {SelectColumns(includeRelations)} From {SelectTables(includeRelations)}
 Where {TableQualifier}.[Id]=?";

            using (IDbCommand cmd = _cmdFactory.CreateOleDbCommand(cmdStr))
            {

                cmd.Parameters.Add("[Id]", OleDbType.Integer).Value = poco.Id;

                return ReadAllFromCmd(cmd, includeRelations).SingleOrDefault();
            }
        }

        protected override ICollection<Poco.EvidenzPoco> DoReadAll(bool includeRelations)
        {
            string cmdStr = $@"Select {SelectColumns(includeRelations)} From {SelectTables(includeRelations)}";

            using (IDbCommand cmd = _cmdFactory.CreateOleDbCommand(cmdStr))
            {
                return ReadAllFromCmd(cmd, includeRelations).ToList();
            }
        }

        protected override ICollection<Poco.EvidenzPoco> DoFindByKey(IEnumerable<Poco.EvidenzPoco> primaryKeys, bool includeRelations)
        {
            List<Poco.EvidenzPoco> result = new List<Poco.EvidenzPoco>();
            foreach (IEnumerable<Poco.EvidenzPoco> pocos in primaryKeys.Batch(_findByKeyBatchSize))
                foreach (Poco.EvidenzPoco poco in pocos)
                    result.Add(FindOneByKey(poco, includeRelations));

            return result;
        }

        public ICollection<Poco.EvidenzPoco> FindByFKeyAngelegtVon(Poco.UserPoco foreignKey, bool includeRelations)
        {
            Poco.EvidenzPoco stub = new Poco.EvidenzPoco();
            stub.AngelegtVon = foreignKey;

            string cmdStr = $@"Select {SelectColumns(includeRelations)} From {SelectTables(includeRelations)}
 Where {TableQualifier}.[AngelegtVon_Id]=?";

            using (IDbCommand cmd = _cmdFactory.CreateOleDbCommand(cmdStr))
            {

                cmd.Parameters.Add("[AngelegtVon_Id]", OleDbType.Integer).Value = (object?)stub.AngelegtVon?.Id ?? DBNull.Value;

                return ReadAllFromCmd(cmd, includeRelations).ToList();
            }
        }

        public ICollection<Poco.EvidenzPoco> FindByFKeyErledigtVon(Poco.UserPoco foreignKey, bool includeRelations)
        {
            Poco.EvidenzPoco stub = new Poco.EvidenzPoco();
            stub.ErledigtVon = foreignKey;

            string cmdStr = $@"Select {SelectColumns(includeRelations)} From {SelectTables(includeRelations)}
 Where {TableQualifier}.[ErledigtVon_Id]=?";

            using (IDbCommand cmd = _cmdFactory.CreateOleDbCommand(cmdStr))
            {

                cmd.Parameters.Add("[ErledigtVon_Id]", OleDbType.Integer).Value = (object?)stub.ErledigtVon?.Id ?? DBNull.Value;

                return ReadAllFromCmd(cmd, includeRelations).ToList();
            }
        }

        public ICollection<Poco.EvidenzPoco> FindByFKeyErledigtDurch(Poco.AlphascheinPositionPoco foreignKey, bool includeRelations)
        {
            Poco.EvidenzPoco stub = new Poco.EvidenzPoco();
            stub.ErledigtDurch = foreignKey;

            string cmdStr = $@"Select {SelectColumns(includeRelations)} From {SelectTables(includeRelations)}
 Where {TableQualifier}.[ErledigtDurch_Id]=?";

            using (IDbCommand cmd = _cmdFactory.CreateOleDbCommand(cmdStr))
            {

                cmd.Parameters.Add("[ErledigtDurch_Id]", OleDbType.Integer).Value = (object?)stub.ErledigtDurch?.Id ?? DBNull.Value;

                return ReadAllFromCmd(cmd, includeRelations).ToList();
            }
        }

        public ICollection<Poco.EvidenzPoco> FindByFKeyErledigtDurchEvidenz(Poco.EvidenzPoco foreignKey, bool includeRelations)
        {
            Poco.EvidenzPoco stub = new Poco.EvidenzPoco();
            stub.ErledigtDurchEvidenz = foreignKey;

            string cmdStr = $@"Select {SelectColumns(includeRelations)} From {SelectTables(includeRelations)}
 Where {TableQualifier}.[ErledigtDurchEvidenz_Id]=?";

            using (IDbCommand cmd = _cmdFactory.CreateOleDbCommand(cmdStr))
            {

                cmd.Parameters.Add("[ErledigtDurchEvidenz_Id]", OleDbType.Integer).Value = (object?)stub.ErledigtDurchEvidenz?.Id ?? DBNull.Value;

                return ReadAllFromCmd(cmd, includeRelations).ToList();
            }
        }

        public ICollection<Poco.EvidenzPoco> FindByFKeyZuPosition(Poco.AlphascheinPositionPoco foreignKey, bool includeRelations)
        {
            Poco.EvidenzPoco stub = new Poco.EvidenzPoco();
            stub.ZuPosition = foreignKey;

            string cmdStr = $@"Select {SelectColumns(includeRelations)} From {SelectTables(includeRelations)}
 Where {TableQualifier}.[ZuPosition_Id]=?";

            using (IDbCommand cmd = _cmdFactory.CreateOleDbCommand(cmdStr))
            {

                cmd.Parameters.Add("[ZuPosition_Id]", OleDbType.Integer).Value = (object?)stub.ZuPosition?.Id ?? DBNull.Value;

                return ReadAllFromCmd(cmd, includeRelations).ToList();
            }
        }

        public ICollection<Poco.EvidenzPoco> FindByFKeyZuUeberlieferung(Poco.AlphascheinPositionPoco foreignKey, bool includeRelations)
        {
            Poco.EvidenzPoco stub = new Poco.EvidenzPoco();
            stub.ZuUeberlieferung = foreignKey;

            string cmdStr = $@"Select {SelectColumns(includeRelations)} From {SelectTables(includeRelations)}
 Where {TableQualifier}.[ZuUeberlieferung_Id]=?";

            using (IDbCommand cmd = _cmdFactory.CreateOleDbCommand(cmdStr))
            {

                cmd.Parameters.Add("[ZuUeberlieferung_Id]", OleDbType.Integer).Value = (object?)stub.ZuUeberlieferung?.Id ?? DBNull.Value;

                return ReadAllFromCmd(cmd, includeRelations).ToList();
            }
        }

        public ICollection<Poco.EvidenzPoco> FindByFKeyZuAlphaschein(Poco.AlphascheinPoco foreignKey, bool includeRelations)
        {
            Poco.EvidenzPoco stub = new Poco.EvidenzPoco();
            stub.ZuAlphaschein = foreignKey;

            string cmdStr = $@"Select {SelectColumns(includeRelations)} From {SelectTables(includeRelations)}
 Where {TableQualifier}.[ZuAlphaschein_Id]=?";

            using (IDbCommand cmd = _cmdFactory.CreateOleDbCommand(cmdStr))
            {

                cmd.Parameters.Add("[ZuAlphaschein_Id]", OleDbType.Integer).Value = (object?)stub.ZuAlphaschein?.Id ?? DBNull.Value;

                return ReadAllFromCmd(cmd, includeRelations).ToList();
            }
        }

        public ICollection<Poco.EvidenzPoco> FindByFKeyZuTageslieferschein(Poco.TageslieferscheinPoco foreignKey, bool includeRelations)
        {
            Poco.EvidenzPoco stub = new Poco.EvidenzPoco();
            stub.ZuTageslieferschein = foreignKey;

            string cmdStr = $@"Select {SelectColumns(includeRelations)} From {SelectTables(includeRelations)}
 Where {TableQualifier}.[ZuTageslieferschein_Id]=?";

            using (IDbCommand cmd = _cmdFactory.CreateOleDbCommand(cmdStr))
            {

                cmd.Parameters.Add("[ZuTageslieferschein_Id]", OleDbType.Integer).Value = (object?)stub.ZuTageslieferschein?.Id ?? DBNull.Value;

                return ReadAllFromCmd(cmd, includeRelations).ToList();
            }
        }

        public ICollection<Poco.EvidenzPoco> FindByFKeyZuGutschrift(Poco.GutschriftPoco foreignKey, bool includeRelations)
        {
            Poco.EvidenzPoco stub = new Poco.EvidenzPoco();
            stub.ZuGutschrift = foreignKey;

            string cmdStr = $@"Select {SelectColumns(includeRelations)} From {SelectTables(includeRelations)}
 Where {TableQualifier}.[ZuGutschrift_Id]=?";

            using (IDbCommand cmd = _cmdFactory.CreateOleDbCommand(cmdStr))
            {

                cmd.Parameters.Add("[ZuGutschrift_Id]", OleDbType.Integer).Value = (object?)stub.ZuGutschrift?.Id ?? DBNull.Value;

                return ReadAllFromCmd(cmd, includeRelations).ToList();
            }
        }

        public ICollection<Poco.EvidenzPoco> FindByFKeyZuRetoure(Poco.RetourePoco foreignKey, bool includeRelations)
        {
            Poco.EvidenzPoco stub = new Poco.EvidenzPoco();
            stub.ZuRetoure = foreignKey;

            string cmdStr = $@"Select {SelectColumns(includeRelations)} From {SelectTables(includeRelations)}
 Where {TableQualifier}.[ZuRetoure_Id]=?";

            using (IDbCommand cmd = _cmdFactory.CreateOleDbCommand(cmdStr))
            {

                cmd.Parameters.Add("[ZuRetoure_Id]", OleDbType.Integer).Value = (object?)stub.ZuRetoure?.Id ?? DBNull.Value;

                return ReadAllFromCmd(cmd, includeRelations).ToList();
            }
        }

        public ICollection<Poco.EvidenzPoco> FindByFKeyZuEvidenz(Poco.EvidenzPoco foreignKey, bool includeRelations)
        {
            Poco.EvidenzPoco stub = new Poco.EvidenzPoco();
            stub.ZuEvidenz = foreignKey;

            string cmdStr = $@"Select {SelectColumns(includeRelations)} From {SelectTables(includeRelations)}
 Where {TableQualifier}.[ZuEvidenz_Id]=?";

            using (IDbCommand cmd = _cmdFactory.CreateOleDbCommand(cmdStr))
            {

                cmd.Parameters.Add("[ZuEvidenz_Id]", OleDbType.Integer).Value = (object?)stub.ZuEvidenz?.Id ?? DBNull.Value;

                return ReadAllFromCmd(cmd, includeRelations).ToList();
            }
        }

        public ICollection<Poco.EvidenzPoco> FindByFKeyVertriebsweg(Poco.VertriebswegPoco foreignKey, bool includeRelations)
        {
            Poco.EvidenzPoco stub = new Poco.EvidenzPoco();
            stub.Vertriebsweg = foreignKey;

            string cmdStr = $@"Select {SelectColumns(includeRelations)} From {SelectTables(includeRelations)}
 Where {TableQualifier}.[Vertriebsweg_Id]=?";

            using (IDbCommand cmd = _cmdFactory.CreateOleDbCommand(cmdStr))
            {

                cmd.Parameters.Add("[Vertriebsweg_Id]", OleDbType.Integer).Value = (object?)stub.Vertriebsweg?.Id ?? DBNull.Value;

                return ReadAllFromCmd(cmd, includeRelations).ToList();
            }
        }

        public ICollection<Poco.EvidenzPoco> FindByFKeyRekoLieferant(Poco.ArchiveNodePoco foreignKey, bool includeRelations)
        {
            Poco.EvidenzPoco stub = new Poco.EvidenzPoco();
            stub.RekoLieferant = foreignKey;

            string cmdStr = $@"Select {SelectColumns(includeRelations)} From {SelectTables(includeRelations)}
 Where {TableQualifier}.[RekoLieferant_Id]=?";

            using (IDbCommand cmd = _cmdFactory.CreateOleDbCommand(cmdStr))
            {

                cmd.Parameters.Add("[RekoLieferant_Id]", OleDbType.Integer).Value = (object?)stub.RekoLieferant?.Id ?? DBNull.Value;

                return ReadAllFromCmd(cmd, includeRelations).ToList();
            }
        }



        private Nullable<JoinedTableOrdinals> GetJoinedOrdinals(bool includeRelations, ColumnOrdinals ordinals, out int maxOrdinal)
        {
            if (!includeRelations)
            {
                maxOrdinal = ordinals.MaxOrdinal;
                return null;
            }

            int col = ordinals.MaxOrdinal + 1;
            JoinedTableOrdinals jOrd;

            // Prüfen, ob die Ordinals der Default-Selektion der eigenen Klasse verwendet werden können
            ColumnOrdinals ordinalsOfThis = this.DefaultSelectOrdinals;
            if (ordinalsOfThis.MaxOrdinal + 1 == col && DefaultJoinedSelectOtherOrdinals.angelegtVon.Id != null /* Beliebige Spalte auf NULL prüfen genügt, daher ist letztere hier als Stichprobe ausreichend */)
            {
                maxOrdinal = this.DefaultJoinedSelectMaxOrdinal;
                return DefaultJoinedSelectOtherOrdinals;
            }
            else
            {
                jOrd = new JoinedTableOrdinals()
                {
                    angelegtVon = this._userDao.GetShiftedOrdinals(ref col),
                    erledigtVon = this._userDao.GetShiftedOrdinals(ref col),

                    zuUeberlieferung = this._alphascheinPositionDao.GetShiftedOrdinals(ref col),
                    zuPosition = this._alphascheinPositionDao.GetShiftedOrdinals(ref col),

                    zuPositionKopf = this._alphascheinDao.GetShiftedOrdinals(ref col)
                };
                maxOrdinal = col - 1;
                return jOrd;
            }
        }

        protected override List<Poco.EvidenzPoco> ReadAllFromCmd(IDbCommand cmd, bool includeRelations, ColumnOrdinals ordinals, Action<OleDbDataReader, Poco.EvidenzPoco, int> readCustomColumns = null)
        {
            List<Poco.EvidenzPoco> result = new List<Poco.EvidenzPoco>();

            using (OleDbDataReader reader = cmd.ExecuteReader())
            {
                var otherOrdinals = GetJoinedOrdinals(includeRelations, ordinals, out var maxOrdinal);


                while (reader.Read())
                {
                    Poco.EvidenzPoco resultPoco = this.ReaderToPoco(reader, includeRelations, ordinals);
                    if (resultPoco != null)
                    {
                        if (includeRelations && otherOrdinals.HasValue)
                        {
                            JoinedSelectReading(reader, resultPoco, otherOrdinals.Value);
                        }

                        // --> Add custom columns to result entity
                        if (readCustomColumns != null) readCustomColumns(reader, resultPoco, maxOrdinal);
                        result.Add(resultPoco);
                    }
                }
            }

            return ReadAllFromCmdPostProcessRelations(result, includeRelations);
        }

        protected override Poco.EvidenzPoco ReaderToPoco(OleDbDataReader reader, ColumnOrdinals ordinals)
        {
            Poco.EvidenzPoco resultPoco = new Poco.EvidenzPoco();
            resultPoco.AngelegtVon = new Poco.UserPoco { IsKeyOnly = true };
            resultPoco.ErledigtVon = new Poco.UserPoco { IsKeyOnly = true };
            resultPoco.ErledigtDurch = new Poco.AlphascheinPositionPoco { IsKeyOnly = true };
            resultPoco.ErledigtDurchEvidenz = new Poco.EvidenzPoco { IsKeyOnly = true };
            resultPoco.ZuPosition = new Poco.AlphascheinPositionPoco { IsKeyOnly = true };
            resultPoco.ZuUeberlieferung = new Poco.AlphascheinPositionPoco { IsKeyOnly = true };
            resultPoco.ZuAlphaschein = new Poco.AlphascheinPoco { IsKeyOnly = true };
            resultPoco.ZuTageslieferschein = new Poco.TageslieferscheinPoco { IsKeyOnly = true };
            resultPoco.ZuGutschrift = new Poco.GutschriftPoco { IsKeyOnly = true };
            resultPoco.ZuRetoure = new Poco.RetourePoco { IsKeyOnly = true };
            resultPoco.ZuEvidenz = new Poco.EvidenzPoco { IsKeyOnly = true };
            resultPoco.Vertriebsweg = new Poco.VertriebswegPoco { IsKeyOnly = true };
            resultPoco.RekoLieferant = new Poco.ArchiveNodePoco { IsKeyOnly = true };

            if (ordinals.Id != null)
            {
                resultPoco.Id = reader.GetFieldValue<Int32>(ordinals.Id.Value);
            }
            if (ordinals.Datum != null)
            {
                resultPoco.Datum = reader.GetFieldValue<DateTime>(ordinals.Datum.Value);
            }
            if (ordinals.Termin != null)
            {
                resultPoco.Termin = reader.CheckForDBNull<DateTime?>(ordinals.Termin.Value);
            }
            if (ordinals.Art != null)
            {
                resultPoco.Art = (EvidenzArt)reader.GetFieldValue<Int32>(ordinals.Art.Value);
            }
            if (ordinals.Menge != null)
            {
                resultPoco.Menge = reader.CheckForDBNull<decimal?>(ordinals.Menge.Value);
            }
            if (ordinals.Betrag != null)
            {
                resultPoco.Betrag = reader.CheckForDBNull<decimal?>(ordinals.Betrag.Value);
            }
            if (ordinals.Bemerkung != null)
            {
                resultPoco.Bemerkung = reader.CheckForDBNull<String>(ordinals.Bemerkung.Value);
            }
            if (ordinals.Reklamationsgrund != null)
            {
                resultPoco.Reklamationsgrund = reader.CheckForDBNull<String>(ordinals.Reklamationsgrund.Value);
            }
            if (ordinals.AngelegtVon_Id != null && resultPoco.AngelegtVon != null)
            {
                object _tempForeignKeyId = reader.GetValue(ordinals.AngelegtVon_Id.Value);
                if (_tempForeignKeyId != null && _tempForeignKeyId != DBNull.Value) resultPoco.AngelegtVon.Id = (Int32)_tempForeignKeyId; else resultPoco.AngelegtVon = null;
            }
            if (ordinals.ErledigtVon_Id != null && resultPoco.ErledigtVon != null)
            {
                object _tempForeignKeyId = reader.GetValue(ordinals.ErledigtVon_Id.Value);
                if (_tempForeignKeyId != null && _tempForeignKeyId != DBNull.Value) resultPoco.ErledigtVon.Id = (Int32)_tempForeignKeyId; else resultPoco.ErledigtVon = null;
            }
            if (ordinals.ErledigtDurch_Id != null && resultPoco.ErledigtDurch != null)
            {
                object _tempForeignKeyId = reader.GetValue(ordinals.ErledigtDurch_Id.Value);
                if (_tempForeignKeyId != null && _tempForeignKeyId != DBNull.Value) resultPoco.ErledigtDurch.Id = (Int32)_tempForeignKeyId; else resultPoco.ErledigtDurch = null;
            }
            if (ordinals.ErledigtDurchEvidenz_Id != null && resultPoco.ErledigtDurchEvidenz != null)
            {
                object _tempForeignKeyId = reader.GetValue(ordinals.ErledigtDurchEvidenz_Id.Value);
                if (_tempForeignKeyId != null && _tempForeignKeyId != DBNull.Value) resultPoco.ErledigtDurchEvidenz.Id = (Int32)_tempForeignKeyId; else resultPoco.ErledigtDurchEvidenz = null;
            }
            if (ordinals.ErledigtAm != null)
            {
                resultPoco.ErledigtAm = reader.CheckForDBNull<DateTime?>(ordinals.ErledigtAm.Value);
            }
            if (ordinals.ZuPosition_Id != null && resultPoco.ZuPosition != null)
            {
                object _tempForeignKeyId = reader.GetValue(ordinals.ZuPosition_Id.Value);
                if (_tempForeignKeyId != null && _tempForeignKeyId != DBNull.Value) resultPoco.ZuPosition.Id = (Int32)_tempForeignKeyId; else resultPoco.ZuPosition = null;
            }
            if (ordinals.ZuUeberlieferung_Id != null && resultPoco.ZuUeberlieferung != null)
            {
                object _tempForeignKeyId = reader.GetValue(ordinals.ZuUeberlieferung_Id.Value);
                if (_tempForeignKeyId != null && _tempForeignKeyId != DBNull.Value) resultPoco.ZuUeberlieferung.Id = (Int32)_tempForeignKeyId; else resultPoco.ZuUeberlieferung = null;
            }
            if (ordinals.ZuAlphaschein_Id != null && resultPoco.ZuAlphaschein != null)
            {
                object _tempForeignKeyId = reader.GetValue(ordinals.ZuAlphaschein_Id.Value);
                if (_tempForeignKeyId != null && _tempForeignKeyId != DBNull.Value) resultPoco.ZuAlphaschein.Id = (Int32)_tempForeignKeyId; else resultPoco.ZuAlphaschein = null;
            }
            if (ordinals.ZuTageslieferschein_Id != null && resultPoco.ZuTageslieferschein != null)
            {
                object _tempForeignKeyId = reader.GetValue(ordinals.ZuTageslieferschein_Id.Value);
                if (_tempForeignKeyId != null && _tempForeignKeyId != DBNull.Value) resultPoco.ZuTageslieferschein.Id = (Int32)_tempForeignKeyId; else resultPoco.ZuTageslieferschein = null;
            }
            if (ordinals.ZuGutschrift_Id != null && resultPoco.ZuGutschrift != null)
            {
                object _tempForeignKeyId = reader.GetValue(ordinals.ZuGutschrift_Id.Value);
                if (_tempForeignKeyId != null && _tempForeignKeyId != DBNull.Value) resultPoco.ZuGutschrift.Id = (Int32)_tempForeignKeyId; else resultPoco.ZuGutschrift = null;
            }
            if (ordinals.ZuRetoure_Id != null && resultPoco.ZuRetoure != null)
            {
                object _tempForeignKeyId = reader.GetValue(ordinals.ZuRetoure_Id.Value);
                if (_tempForeignKeyId != null && _tempForeignKeyId != DBNull.Value) resultPoco.ZuRetoure.Id = (Int32)_tempForeignKeyId; else resultPoco.ZuRetoure = null;
            }
            if (ordinals.ZuEvidenz_Id != null && resultPoco.ZuEvidenz != null)
            {
                object _tempForeignKeyId = reader.GetValue(ordinals.ZuEvidenz_Id.Value);
                if (_tempForeignKeyId != null && _tempForeignKeyId != DBNull.Value) resultPoco.ZuEvidenz.Id = (Int32)_tempForeignKeyId; else resultPoco.ZuEvidenz = null;
            }
            if (ordinals.Vertriebsweg_Id != null && resultPoco.Vertriebsweg != null)
            {
                object _tempForeignKeyId = reader.GetValue(ordinals.Vertriebsweg_Id.Value);
                if (_tempForeignKeyId != null && _tempForeignKeyId != DBNull.Value) resultPoco.Vertriebsweg.Id = (Int32)_tempForeignKeyId; else resultPoco.Vertriebsweg = null;
            }
            if (ordinals.IstFolgeevidenz != null)
            {
                resultPoco.IstFolgeevidenz = reader.GetFieldValue<Boolean>(ordinals.IstFolgeevidenz.Value);
            }
            if (ordinals.ZuschlagTyp != null)
            {
                resultPoco.ZuschlagTyp = reader.CheckForDBNull<int?>(ordinals.ZuschlagTyp.Value) is { } _cast_resultPoco_ZuschlagTyp ? (ZuschlagTyp?)_cast_resultPoco_ZuschlagTyp : null;
            }
            if (ordinals.RekoLieferant_Id != null && resultPoco.RekoLieferant != null)
            {
                object _tempForeignKeyId = reader.GetValue(ordinals.RekoLieferant_Id.Value);
                if (_tempForeignKeyId != null && _tempForeignKeyId != DBNull.Value) resultPoco.RekoLieferant.Id = (Int32)_tempForeignKeyId; else resultPoco.RekoLieferant = null;
            }
            return resultPoco;
        }
        public void Insert(Poco.EvidenzPoco poco)
        {
            const string cmdStr = @"Insert into [Evidenz]([Datum], [Termin], [Art], [Menge], [Betrag], [Bemerkung], [Reklamationsgrund], [AngelegtVon_Id], [ErledigtVon_Id], [ErledigtDurch_Id], [ErledigtDurchEvidenz_Id], [ErledigtAm], [ZuPosition_Id], [ZuUeberlieferung_Id], [ZuAlphaschein_Id], [ZuTageslieferschein_Id], [ZuGutschrift_Id], [ZuRetoure_Id], [ZuEvidenz_Id], [Vertriebsweg_Id], [IstFolgeevidenz], [ZuschlagTyp], [RekoLieferant_Id]) OUTPUT INSERTED.[Id] Values (?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?)";

            using (IDbCommand cmd = _cmdFactory.CreateOleDbCommand(cmdStr))
            {

                cmd.Parameters.Add("[Datum]", OleDbType.Date).Value = poco.Datum;
                cmd.Parameters.Add("[Termin]", OleDbType.Date).Value = (object?)poco.Termin ?? DBNull.Value;
                cmd.Parameters.Add("[Art]", OleDbType.Integer).Value = (Int32)poco.Art;
                cmd.Parameters.Add(new OleDbParameter("[Menge]", OleDbType.Decimal, 15) { Precision = 15, Scale = 2, Value = (object?)poco.Menge ?? DBNull.Value });
                cmd.Parameters.Add(new OleDbParameter("[Betrag]", OleDbType.Decimal, 15) { Precision = 15, Scale = 2, Value = (object?)poco.Betrag ?? DBNull.Value });
                cmd.Parameters.Add("[Bemerkung]", OleDbType.VarWChar, 1000).Value = (object?)poco.Bemerkung ?? DBNull.Value;
                cmd.Parameters.Add("[Reklamationsgrund]", OleDbType.VarWChar, 50).Value = (object?)poco.Reklamationsgrund ?? DBNull.Value;
                cmd.Parameters.Add("[AngelegtVon_Id]", OleDbType.Integer).Value = (object?)poco.AngelegtVon?.Id ?? DBNull.Value;
                cmd.Parameters.Add("[ErledigtVon_Id]", OleDbType.Integer).Value = (object?)poco.ErledigtVon?.Id ?? DBNull.Value;
                cmd.Parameters.Add("[ErledigtDurch_Id]", OleDbType.Integer).Value = (object?)poco.ErledigtDurch?.Id ?? DBNull.Value;
                cmd.Parameters.Add("[ErledigtDurchEvidenz_Id]", OleDbType.Integer).Value = (object?)poco.ErledigtDurchEvidenz?.Id ?? DBNull.Value;
                cmd.Parameters.Add("[ErledigtAm]", OleDbType.Date).Value = (object?)poco.ErledigtAm ?? DBNull.Value;
                cmd.Parameters.Add("[ZuPosition_Id]", OleDbType.Integer).Value = (object?)poco.ZuPosition?.Id ?? DBNull.Value;
                cmd.Parameters.Add("[ZuUeberlieferung_Id]", OleDbType.Integer).Value = (object?)poco.ZuUeberlieferung?.Id ?? DBNull.Value;
                cmd.Parameters.Add("[ZuAlphaschein_Id]", OleDbType.Integer).Value = (object?)poco.ZuAlphaschein?.Id ?? DBNull.Value;
                cmd.Parameters.Add("[ZuTageslieferschein_Id]", OleDbType.Integer).Value = (object?)poco.ZuTageslieferschein?.Id ?? DBNull.Value;
                cmd.Parameters.Add("[ZuGutschrift_Id]", OleDbType.Integer).Value = (object?)poco.ZuGutschrift?.Id ?? DBNull.Value;
                cmd.Parameters.Add("[ZuRetoure_Id]", OleDbType.Integer).Value = (object?)poco.ZuRetoure?.Id ?? DBNull.Value;
                cmd.Parameters.Add("[ZuEvidenz_Id]", OleDbType.Integer).Value = (object?)poco.ZuEvidenz?.Id ?? DBNull.Value;
                cmd.Parameters.Add("[Vertriebsweg_Id]", OleDbType.Integer).Value = (object?)poco.Vertriebsweg?.Id ?? DBNull.Value;
                cmd.Parameters.Add("[IstFolgeevidenz]", OleDbType.Boolean).Value = poco.IstFolgeevidenz;
                cmd.Parameters.Add("[ZuschlagTyp]", OleDbType.Integer).Value = (object?)(int?)poco.ZuschlagTyp ?? DBNull.Value;
                cmd.Parameters.Add("[RekoLieferant_Id]", OleDbType.Integer).Value = (object?)poco.RekoLieferant?.Id ?? DBNull.Value;

                cmd.CommandType = CommandType.Text;

                cmd.Prepare();
                using (OleDbDataReader reader = cmd.ExecuteReader())
                {
                    reader.Read();
                    poco.Id = reader.GetInt32(0);
                }
            }
        }

        public int Insert(IEnumerable<Poco.EvidenzPoco> pocos)
        {
            int rowCountSum = 0;

            const string cmdStr = @"Insert into [Evidenz]([Datum], [Termin], [Art], [Menge], [Betrag], [Bemerkung], [Reklamationsgrund], [AngelegtVon_Id], [ErledigtVon_Id], [ErledigtDurch_Id], [ErledigtDurchEvidenz_Id], [ErledigtAm], [ZuPosition_Id], [ZuUeberlieferung_Id], [ZuAlphaschein_Id], [ZuTageslieferschein_Id], [ZuGutschrift_Id], [ZuRetoure_Id], [ZuEvidenz_Id], [Vertriebsweg_Id], [IstFolgeevidenz], [ZuschlagTyp], [RekoLieferant_Id]) OUTPUT INSERTED.[Id] Values (?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?)";
            using (IDbCommand cmd = _cmdFactory.CreateOleDbCommand(cmdStr))
            {

                cmd.Parameters.Add("[Datum]", OleDbType.Date);
                cmd.Parameters.Add("[Termin]", OleDbType.Date);
                cmd.Parameters.Add("[Art]", OleDbType.Integer);
                cmd.Parameters.Add(new OleDbParameter("[Menge]", OleDbType.Decimal, 15) { Precision = 15, Scale = 2 });
                cmd.Parameters.Add(new OleDbParameter("[Betrag]", OleDbType.Decimal, 15) { Precision = 15, Scale = 2 });
                cmd.Parameters.Add("[Bemerkung]", OleDbType.VarWChar, 1000);
                cmd.Parameters.Add("[Reklamationsgrund]", OleDbType.VarWChar, 50);
                cmd.Parameters.Add("[AngelegtVon_Id]", OleDbType.Integer);
                cmd.Parameters.Add("[ErledigtVon_Id]", OleDbType.Integer);
                cmd.Parameters.Add("[ErledigtDurch_Id]", OleDbType.Integer);
                cmd.Parameters.Add("[ErledigtDurchEvidenz_Id]", OleDbType.Integer);
                cmd.Parameters.Add("[ErledigtAm]", OleDbType.Date);
                cmd.Parameters.Add("[ZuPosition_Id]", OleDbType.Integer);
                cmd.Parameters.Add("[ZuUeberlieferung_Id]", OleDbType.Integer);
                cmd.Parameters.Add("[ZuAlphaschein_Id]", OleDbType.Integer);
                cmd.Parameters.Add("[ZuTageslieferschein_Id]", OleDbType.Integer);
                cmd.Parameters.Add("[ZuGutschrift_Id]", OleDbType.Integer);
                cmd.Parameters.Add("[ZuRetoure_Id]", OleDbType.Integer);
                cmd.Parameters.Add("[ZuEvidenz_Id]", OleDbType.Integer);
                cmd.Parameters.Add("[Vertriebsweg_Id]", OleDbType.Integer);
                cmd.Parameters.Add("[IstFolgeevidenz]", OleDbType.Boolean);
                cmd.Parameters.Add("[ZuschlagTyp]", OleDbType.Integer);
                cmd.Parameters.Add("[RekoLieferant_Id]", OleDbType.Integer);

                cmd.CommandType = CommandType.Text;

                cmd.Prepare();
                foreach (Poco.EvidenzPoco poco in pocos)
                {

                    cmd.Parameters["[Datum]"].Value = poco.Datum;
                    cmd.Parameters["[Termin]"].Value = (object?)poco.Termin ?? DBNull.Value;
                    cmd.Parameters["[Art]"].Value = (Int32)poco.Art;
                    cmd.Parameters["[Menge]"].Value = (object?)poco.Menge ?? DBNull.Value;
                    cmd.Parameters["[Betrag]"].Value = (object?)poco.Betrag ?? DBNull.Value;
                    cmd.Parameters["[Bemerkung]"].Value = (object?)poco.Bemerkung ?? DBNull.Value;
                    cmd.Parameters["[Reklamationsgrund]"].Value = (object?)poco.Reklamationsgrund ?? DBNull.Value;
                    cmd.Parameters["[AngelegtVon_Id]"].Value = (object?)poco.AngelegtVon?.Id ?? DBNull.Value;
                    cmd.Parameters["[ErledigtVon_Id]"].Value = (object?)poco.ErledigtVon?.Id ?? DBNull.Value;
                    cmd.Parameters["[ErledigtDurch_Id]"].Value = (object?)poco.ErledigtDurch?.Id ?? DBNull.Value;
                    cmd.Parameters["[ErledigtDurchEvidenz_Id]"].Value = (object?)poco.ErledigtDurchEvidenz?.Id ?? DBNull.Value;
                    cmd.Parameters["[ErledigtAm]"].Value = (object?)poco.ErledigtAm ?? DBNull.Value;
                    cmd.Parameters["[ZuPosition_Id]"].Value = (object?)poco.ZuPosition?.Id ?? DBNull.Value;
                    cmd.Parameters["[ZuUeberlieferung_Id]"].Value = (object?)poco.ZuUeberlieferung?.Id ?? DBNull.Value;
                    cmd.Parameters["[ZuAlphaschein_Id]"].Value = (object?)poco.ZuAlphaschein?.Id ?? DBNull.Value;
                    cmd.Parameters["[ZuTageslieferschein_Id]"].Value = (object?)poco.ZuTageslieferschein?.Id ?? DBNull.Value;
                    cmd.Parameters["[ZuGutschrift_Id]"].Value = (object?)poco.ZuGutschrift?.Id ?? DBNull.Value;
                    cmd.Parameters["[ZuRetoure_Id]"].Value = (object?)poco.ZuRetoure?.Id ?? DBNull.Value;
                    cmd.Parameters["[ZuEvidenz_Id]"].Value = (object?)poco.ZuEvidenz?.Id ?? DBNull.Value;
                    cmd.Parameters["[Vertriebsweg_Id]"].Value = (object?)poco.Vertriebsweg?.Id ?? DBNull.Value;
                    cmd.Parameters["[IstFolgeevidenz]"].Value = poco.IstFolgeevidenz;
                    cmd.Parameters["[ZuschlagTyp]"].Value = (object?)(int?)poco.ZuschlagTyp ?? DBNull.Value;
                    cmd.Parameters["[RekoLieferant_Id]"].Value = (object?)poco.RekoLieferant?.Id ?? DBNull.Value;

                    using (OleDbDataReader reader = cmd.ExecuteReader())
                    {
                        reader.Read();
                        poco.Id = reader.GetInt32(0);
                    }
                    rowCountSum++;
                }
            }

            return rowCountSum;
        }

        public bool Update(Poco.EvidenzPoco poco)
        {
            const string cmdStr = @"Update [Evidenz] Set [Datum]=?, [Termin]=?, [Art]=?, [Menge]=?, [Betrag]=?, [Bemerkung]=?, [Reklamationsgrund]=?, [AngelegtVon_Id]=?, [ErledigtVon_Id]=?, [ErledigtDurch_Id]=?, [ErledigtDurchEvidenz_Id]=?, [ErledigtAm]=?, [ZuPosition_Id]=?, [ZuUeberlieferung_Id]=?, [ZuAlphaschein_Id]=?, [ZuTageslieferschein_Id]=?, [ZuGutschrift_Id]=?, [ZuRetoure_Id]=?, [ZuEvidenz_Id]=?, [Vertriebsweg_Id]=?, [IstFolgeevidenz]=?, [ZuschlagTyp]=?, [RekoLieferant_Id]=?
 Where [Id]=?";

            using (IDbCommand cmd = _cmdFactory.CreateOleDbCommand(cmdStr))
            {

                cmd.Parameters.Add("[Datum]", OleDbType.Date).Value = poco.Datum;
                cmd.Parameters.Add("[Termin]", OleDbType.Date).Value = (object?)poco.Termin ?? DBNull.Value;
                cmd.Parameters.Add("[Art]", OleDbType.Integer).Value = (Int32)poco.Art;
                cmd.Parameters.Add(new OleDbParameter("[Menge]", OleDbType.Decimal, 15) { Precision = 15, Scale = 2, Value = (object?)poco.Menge ?? DBNull.Value });
                cmd.Parameters.Add(new OleDbParameter("[Betrag]", OleDbType.Decimal, 15) { Precision = 15, Scale = 2, Value = (object?)poco.Betrag ?? DBNull.Value });
                cmd.Parameters.Add("[Bemerkung]", OleDbType.VarWChar, 1000).Value = (object?)poco.Bemerkung ?? DBNull.Value;
                cmd.Parameters.Add("[Reklamationsgrund]", OleDbType.VarWChar, 50).Value = (object?)poco.Reklamationsgrund ?? DBNull.Value;
                cmd.Parameters.Add("[AngelegtVon_Id]", OleDbType.Integer).Value = (object?)poco.AngelegtVon?.Id ?? DBNull.Value;
                cmd.Parameters.Add("[ErledigtVon_Id]", OleDbType.Integer).Value = (object?)poco.ErledigtVon?.Id ?? DBNull.Value;
                cmd.Parameters.Add("[ErledigtDurch_Id]", OleDbType.Integer).Value = (object?)poco.ErledigtDurch?.Id ?? DBNull.Value;
                cmd.Parameters.Add("[ErledigtDurchEvidenz_Id]", OleDbType.Integer).Value = (object?)poco.ErledigtDurchEvidenz?.Id ?? DBNull.Value;
                cmd.Parameters.Add("[ErledigtAm]", OleDbType.Date).Value = (object?)poco.ErledigtAm ?? DBNull.Value;
                cmd.Parameters.Add("[ZuPosition_Id]", OleDbType.Integer).Value = (object?)poco.ZuPosition?.Id ?? DBNull.Value;
                cmd.Parameters.Add("[ZuUeberlieferung_Id]", OleDbType.Integer).Value = (object?)poco.ZuUeberlieferung?.Id ?? DBNull.Value;
                cmd.Parameters.Add("[ZuAlphaschein_Id]", OleDbType.Integer).Value = (object?)poco.ZuAlphaschein?.Id ?? DBNull.Value;
                cmd.Parameters.Add("[ZuTageslieferschein_Id]", OleDbType.Integer).Value = (object?)poco.ZuTageslieferschein?.Id ?? DBNull.Value;
                cmd.Parameters.Add("[ZuGutschrift_Id]", OleDbType.Integer).Value = (object?)poco.ZuGutschrift?.Id ?? DBNull.Value;
                cmd.Parameters.Add("[ZuRetoure_Id]", OleDbType.Integer).Value = (object?)poco.ZuRetoure?.Id ?? DBNull.Value;
                cmd.Parameters.Add("[ZuEvidenz_Id]", OleDbType.Integer).Value = (object?)poco.ZuEvidenz?.Id ?? DBNull.Value;
                cmd.Parameters.Add("[Vertriebsweg_Id]", OleDbType.Integer).Value = (object?)poco.Vertriebsweg?.Id ?? DBNull.Value;
                cmd.Parameters.Add("[IstFolgeevidenz]", OleDbType.Boolean).Value = poco.IstFolgeevidenz;
                cmd.Parameters.Add("[ZuschlagTyp]", OleDbType.Integer).Value = (object?)(int?)poco.ZuschlagTyp ?? DBNull.Value;
                cmd.Parameters.Add("[RekoLieferant_Id]", OleDbType.Integer).Value = (object?)poco.RekoLieferant?.Id ?? DBNull.Value;
                cmd.Parameters.Add("[Id]", OleDbType.Integer).Value = (object?)poco.Id ?? DBNull.Value;

                cmd.CommandType = CommandType.Text;

                cmd.Prepare();
                return cmd.ExecuteNonQuery() > 0;
            }
        }

        public int Update(IEnumerable<Poco.EvidenzPoco> pocos)
        {
            int rowCountSum = 0;

            const string cmdStr = @"Update [Evidenz] Set [Datum]=?, [Termin]=?, [Art]=?, [Menge]=?, [Betrag]=?, [Bemerkung]=?, [Reklamationsgrund]=?, [AngelegtVon_Id]=?, [ErledigtVon_Id]=?, [ErledigtDurch_Id]=?, [ErledigtDurchEvidenz_Id]=?, [ErledigtAm]=?, [ZuPosition_Id]=?, [ZuUeberlieferung_Id]=?, [ZuAlphaschein_Id]=?, [ZuTageslieferschein_Id]=?, [ZuGutschrift_Id]=?, [ZuRetoure_Id]=?, [ZuEvidenz_Id]=?, [Vertriebsweg_Id]=?, [IstFolgeevidenz]=?, [ZuschlagTyp]=?, [RekoLieferant_Id]=?
 Where [Id]=?";
            using (IDbCommand cmd = _cmdFactory.CreateOleDbCommand(cmdStr))
            {

                cmd.Parameters.Add("[Datum]", OleDbType.Date);
                cmd.Parameters.Add("[Termin]", OleDbType.Date);
                cmd.Parameters.Add("[Art]", OleDbType.Integer);
                cmd.Parameters.Add(new OleDbParameter("[Menge]", OleDbType.Decimal, 15) { Precision = 15, Scale = 2 });
                cmd.Parameters.Add(new OleDbParameter("[Betrag]", OleDbType.Decimal, 15) { Precision = 15, Scale = 2 });
                cmd.Parameters.Add("[Bemerkung]", OleDbType.VarWChar, 1000);
                cmd.Parameters.Add("[Reklamationsgrund]", OleDbType.VarWChar, 50);
                cmd.Parameters.Add("[AngelegtVon_Id]", OleDbType.Integer);
                cmd.Parameters.Add("[ErledigtVon_Id]", OleDbType.Integer);
                cmd.Parameters.Add("[ErledigtDurch_Id]", OleDbType.Integer);
                cmd.Parameters.Add("[ErledigtDurchEvidenz_Id]", OleDbType.Integer);
                cmd.Parameters.Add("[ErledigtAm]", OleDbType.Date);
                cmd.Parameters.Add("[ZuPosition_Id]", OleDbType.Integer);
                cmd.Parameters.Add("[ZuUeberlieferung_Id]", OleDbType.Integer);
                cmd.Parameters.Add("[ZuAlphaschein_Id]", OleDbType.Integer);
                cmd.Parameters.Add("[ZuTageslieferschein_Id]", OleDbType.Integer);
                cmd.Parameters.Add("[ZuGutschrift_Id]", OleDbType.Integer);
                cmd.Parameters.Add("[ZuRetoure_Id]", OleDbType.Integer);
                cmd.Parameters.Add("[ZuEvidenz_Id]", OleDbType.Integer);
                cmd.Parameters.Add("[Vertriebsweg_Id]", OleDbType.Integer);
                cmd.Parameters.Add("[IstFolgeevidenz]", OleDbType.Boolean);
                cmd.Parameters.Add("[ZuschlagTyp]", OleDbType.Integer);
                cmd.Parameters.Add("[RekoLieferant_Id]", OleDbType.Integer);
                cmd.Parameters.Add("[Id]", OleDbType.Integer);

                cmd.CommandType = CommandType.Text;

                cmd.Prepare();
                foreach (Poco.EvidenzPoco poco in pocos)
                {

                    cmd.Parameters["[Datum]"].Value = poco.Datum;
                    cmd.Parameters["[Termin]"].Value = (object?)poco.Termin ?? DBNull.Value;
                    cmd.Parameters["[Art]"].Value = (Int32)poco.Art;
                    cmd.Parameters["[Menge]"].Value = (object?)poco.Menge ?? DBNull.Value;
                    cmd.Parameters["[Betrag]"].Value = (object?)poco.Betrag ?? DBNull.Value;
                    cmd.Parameters["[Bemerkung]"].Value = (object?)poco.Bemerkung ?? DBNull.Value;
                    cmd.Parameters["[Reklamationsgrund]"].Value = (object?)poco.Reklamationsgrund ?? DBNull.Value;
                    cmd.Parameters["[AngelegtVon_Id]"].Value = (object?)poco.AngelegtVon?.Id ?? DBNull.Value;
                    cmd.Parameters["[ErledigtVon_Id]"].Value = (object?)poco.ErledigtVon?.Id ?? DBNull.Value;
                    cmd.Parameters["[ErledigtDurch_Id]"].Value = (object?)poco.ErledigtDurch?.Id ?? DBNull.Value;
                    cmd.Parameters["[ErledigtDurchEvidenz_Id]"].Value = (object?)poco.ErledigtDurchEvidenz?.Id ?? DBNull.Value;
                    cmd.Parameters["[ErledigtAm]"].Value = (object?)poco.ErledigtAm ?? DBNull.Value;
                    cmd.Parameters["[ZuPosition_Id]"].Value = (object?)poco.ZuPosition?.Id ?? DBNull.Value;
                    cmd.Parameters["[ZuUeberlieferung_Id]"].Value = (object?)poco.ZuUeberlieferung?.Id ?? DBNull.Value;
                    cmd.Parameters["[ZuAlphaschein_Id]"].Value = (object?)poco.ZuAlphaschein?.Id ?? DBNull.Value;
                    cmd.Parameters["[ZuTageslieferschein_Id]"].Value = (object?)poco.ZuTageslieferschein?.Id ?? DBNull.Value;
                    cmd.Parameters["[ZuGutschrift_Id]"].Value = (object?)poco.ZuGutschrift?.Id ?? DBNull.Value;
                    cmd.Parameters["[ZuRetoure_Id]"].Value = (object?)poco.ZuRetoure?.Id ?? DBNull.Value;
                    cmd.Parameters["[ZuEvidenz_Id]"].Value = (object?)poco.ZuEvidenz?.Id ?? DBNull.Value;
                    cmd.Parameters["[Vertriebsweg_Id]"].Value = (object?)poco.Vertriebsweg?.Id ?? DBNull.Value;
                    cmd.Parameters["[IstFolgeevidenz]"].Value = poco.IstFolgeevidenz;
                    cmd.Parameters["[ZuschlagTyp]"].Value = (object?)(int?)poco.ZuschlagTyp ?? DBNull.Value;
                    cmd.Parameters["[RekoLieferant_Id]"].Value = (object?)poco.RekoLieferant?.Id ?? DBNull.Value;
                    cmd.Parameters["[Id]"].Value = (object?)poco.Id ?? DBNull.Value;

                    if (cmd.ExecuteNonQuery() > 0) rowCountSum++;
                }
            }

            return rowCountSum;
        }

        public void Delete(Poco.EvidenzPoco poco)
        {
            const string cmdStr = @"Delete From [Evidenz]
 Where [Id]=?";
            using (IDbCommand cmd = _cmdFactory.CreateOleDbCommand(cmdStr))
            {

                cmd.Parameters.Add("[Id]", OleDbType.Integer).Value = (object?)poco.Id ?? DBNull.Value;

                cmd.CommandType = CommandType.Text;

                cmd.Prepare();
                cmd.ExecuteNonQuery();
            }
        }

        public int Delete(IEnumerable<Poco.EvidenzPoco> pocos)
        {
            int rowCountSum = 0;

            const string cmdStr = @"Delete From [Evidenz]
 Where [Id]=?";
            using (IDbCommand cmd = _cmdFactory.CreateOleDbCommand(cmdStr))
            {
                cmd.Parameters.Add("[Id]", OleDbType.Integer);

                cmd.CommandType = CommandType.Text;

                cmd.Prepare();
                foreach (Poco.EvidenzPoco poco in pocos)
                {
                    cmd.Parameters["[Id]"].Value = (object?)poco.Id ?? DBNull.Value;

                    if (cmd.ExecuteNonQuery() > 0) rowCountSum++;
                }
            }

            return rowCountSum;
        }

        public void DeleteAll()
        {
            const string cmdStr = @"Delete From [Evidenz]";

            using (IDbCommand cmd = _cmdFactory.CreateOleDbCommand(cmdStr))
            {

                cmd.CommandType = CommandType.Text;

                cmd.Prepare();
                cmd.ExecuteNonQuery();
            }
        }
        #endregion

        #region CustomProcedures ############################################################################
        private List<Poco.EvidenzPoco> ReadAllFromCmdPostProcessRelations(List<Poco.EvidenzPoco> result, bool includeRelations)
        {
            return result;
        }



        public ICollection<EvidenzPoco> FindEager(ArchiveNodePoco? rekoLieferant, bool? freigegeben, DateTime? von, DateTime? bis)
        {
            var whereClause = new WhereClause();
            AddBaseCnfClauses(whereClause, rekoLieferant, freigegeben, von, bis);
            return FindEager(whereClause);
        }

        private static void AddBaseCnfClauses(WhereClause @where, ArchiveNodePoco? rekoLieferant, bool? freigegeben, DateTime? von, DateTime? bis)
        {
            if (rekoLieferant != null) @where.AddCNFClause($"e.RekoLieferant_Id = {rekoLieferant.Id}");
            if (freigegeben != null)
            {
                if (freigegeben.Value) @where.AddCNFClause("e.[ErledigtAm] IS NOT NULL");
                else @where.AddCNFClause("e.[ErledigtAm] IS NULL");
            }

            @where.AddCNFClauseDateTimeRangeOverlap("e.[Datum]", false, von, true, bis, true);
        }

        public EvidenzPoco? FindByPkEager(EvidenzPoco position)
        {
            var whereClause = new WhereClause();

            whereClause.AddCNFClause($"e.Id = {position.Id}");


            return FindEager(whereClause).SingleOrDefault();
        }

        private ICollection<EvidenzPoco> FindEager(WhereClause whereClause)
        {
            var rows = DaoHelper.CachedSelect(_cmdFactory,
                new
                {
                    e = DaoHelper.Columns(this, null),
                    ap = DaoHelper.Columns(_alphascheinPositionDao, null),
                    a = DaoHelper.Columns(_alphascheinDao, null),
                    t = DaoHelper.Columns(_tageslieferscheinDao, null),
                    g = DaoHelper.Columns(_gutschriftDao, null),
                    r = DaoHelper.Columns(_rechnungDao, null),
                    ret = DaoHelper.Columns(_retoureDao, null),
                    ape = DaoHelper.Columns(_alphascheinPositionDao, null),
                    ae = DaoHelper.Columns(_alphascheinDao, null),
                    ge = DaoHelper.Columns(_gutschriftDao, null),
                    ee = DaoHelper.Columns(this, null),
                    ua = DaoHelper.Columns(_userDao, null),
                    ue = DaoHelper.Columns(_userDao, null),
                    ezu = DaoHelper.Columns(this, null)
                },
                @"SELECT #columns#, 
          (SELECT COUNT(*) FROM EvidenzMatch em WHERE (em.Evidenz_Id = e.Id OR em.EvidenzRetoure_Id = e.Id) AND em.Status = 0) as KannStreichen,
          (SELECT SUM(ef.Menge) FROM Evidenz ef WHERE e.Id = ef.ZuEvidenz_Id AND ef.IstFolgeevidenz = 1) as StueckFolgeevidenz,
          (SELECT COUNT(*) FROM Dokument INNER JOIN Beleg ON Dokument.Beleg_Id = Beleg.Id WHERE Beleg.Evidenz_Id = e.Id AND Dokument.IstEigen = 1) as EigeneDokumente

          FROM Evidenz e
            LEFT JOIN AlphascheinPosition ap ON e.ZuPosition_Id = ap.Id
            LEFT JOIN Alphaschein a ON e.ZuAlphaschein_Id = a.Id OR ap.Kopf_Id = a.Id
            LEFT JOIN Tageslieferschein t ON e.ZuTageslieferschein_Id = t.Id OR a.Tageslieferschein_Id = t.Id
            LEFT JOIN Gutschrift g ON e.ZuGutschrift_Id = g.Id OR a.Gutschrift_Id = g.Id
            LEFT JOIN Rechnung r ON g.Kopf_Id = r.Id OR t.Kopf_Id = r.Id
            LEFT JOIN Retoure ret on e.ZuRetoure_Id = ret.Id
            LEFT JOIN AlphascheinPosition ape ON e.ErledigtDurch_Id = ape.Id
            LEFT JOIN Alphaschein ae ON ape.Kopf_Id = ae.Id
            LEFT JOIN Gutschrift ge ON ae.Gutschrift_Id = ge.Id
            LEFT JOIN Evidenz ee ON e.ErledigtDurchEvidenz_Id = ee.Id
            LEFT JOIN [User] ua ON e.AngelegtVon_Id = ua.Id
            LEFT JOIN [User] ue ON e.ErledigtVon_Id = ue.Id
            LEFT JOIN Evidenz ezu ON e.ZuEvidenz_Id = ezu.Id
        #where#",
                whereClause,
                (cols, reader, custOrdinal) => new
                {
                    evidenz = cols.e.GetPoco(reader),
                    ap = cols.ap.GetPoco(reader),
                    a = cols.a.GetPoco(reader),
                    t = cols.t.GetPoco(reader),
                    g = cols.g.GetPoco(reader),
                    r = cols.r.GetPoco(reader),
                    ret = cols.ret.GetPoco(reader),
                    ape = cols.ape.GetPoco(reader),
                    ae = cols.ae.GetPoco(reader),
                    ge = cols.ge.GetPoco(reader),
                    ee = cols.ee.GetPoco(reader),
                    ua = cols.ua.GetPoco(reader),
                    ue = cols.ue.GetPoco(reader),
                    kannStreichen = reader.GetFieldValue<int>(custOrdinal),
                    stueckFolgeevidenz = reader.CheckForDBNull<decimal?>(custOrdinal + 1),
                    eigenDokumente = reader.CheckForDBNull<int>(custOrdinal + 2)
                }).ToList();

            List<EvidenzPoco> result = new List<EvidenzPoco>();
            foreach (var group in rows.GroupBy(row => row.evidenz, EvidenzPoco.KeyEqComparer))
            {
                EvidenzPoco evidenz = group.Key;
                evidenz.KannStreichen = group.First().kannStreichen > 0;
                evidenz.StueckFolgeevidenz = group.First().stueckFolgeevidenz.GetValueOrDefault();
                evidenz.EigeneDokumente = group.First().eigenDokumente;

                foreach (var row in group)
                {
                    if (row.ap != null)
                    {
                        evidenz.ZuPosition = row.ap;
                        if (row.a != null)
                        {
                            evidenz.ZuPosition.Kopf = row.a;
                            if (row.g != null)
                            {
                                evidenz.ZuPosition.Kopf.Gutschrift = row.g;
                            }
                        }
                    }
                    else if (row.a != null)
                    {
                        evidenz.ZuAlphaschein = row.a;
                        if (row.t != null)
                        {
                            evidenz.ZuAlphaschein.Tageslieferschein = row.t;
                        }
                    }
                    else if (row.t != null)
                    {
                        evidenz.ZuTageslieferschein = row.t;
                        if (row.r != null)
                        {
                            evidenz.ZuTageslieferschein.Kopf = row.r;
                        }
                    }
                    else if (row.g != null)
                    {
                        evidenz.ZuGutschrift = row.g;
                        if (row.r != null)
                        {
                            evidenz.ZuGutschrift.Kopf = row.r;
                        }
                    }

                    if (row.ret != null)
                    {
                        evidenz.ZuRetoure = row.ret;
                    }

                    evidenz.ErledigtDurch = row.ape;
                    if (row.ae != null)
                    {
                        evidenz.ErledigtDurch.Kopf = row.ae;
                        evidenz.ErledigtDurch.Kopf.Gutschrift = row.ge;
                    }

                    evidenz.ErledigtDurchEvidenz = row.ee;
                    evidenz.AngelegtVon = row.ua;
                    evidenz.ErledigtVon = row.ue;
                }

                result.Add(evidenz);
            }

            return result;
        }

        public IEnumerable<EvidenzPoco> FindEager(
            IEnumerable<Poco.AlphascheinPoco>? alphascheine,
            IEnumerable<Poco.TageslieferscheinPoco>? tageslieferscheine,
            IEnumerable<Poco.GutschriftPoco>? gutschriften,
            IEnumerable<Poco.RechnungPoco>? rechnungen)
        {
            List<string> orConditions = new List<string>();

            if (alphascheine != null)
            {
                foreach (AlphascheinPoco alphaschein in alphascheine)
                {
                    foreach (AlphascheinPositionPoco pos in alphaschein.AlphascheinPositionen)
                    {
                        if (pos.Id != 0)
                        {
                            orConditions.Add($"e.ZuPosition_Id = {pos.Id} OR e.ErledigtDurch_Id = {pos.Id}");
                        }
                    }
                }
            }

            if (tageslieferscheine != null)
            {
                foreach (TageslieferscheinPoco tages in tageslieferscheine)
                {
                    if (tages.TageslieferscheinPositionZuschlag != null)
                    {
                        orConditions.Add($"e.ZuAlphaschein_Id = {tages.TageslieferscheinPositionZuschlag.Position.Id}");
                    }
                    foreach (AlphascheinPoco tapos in tages.TageslieferscheinPositionen)
                    {
                        if (tapos.Id != 0)
                        {
                            orConditions.Add($"e.ZuAlphaschein_Id = {tapos.Id}");
                        }
                        if (tapos.TageslieferscheinPositionZuschlag != null)
                        {
                            orConditions.Add($"e.ZuAlphaschein_Id = {tapos.TageslieferscheinPositionZuschlag.Position.Id}");
                        }
                    }
                }
            }

            if (gutschriften != null)
            {
                foreach (GutschriftPoco gutschrift in gutschriften)
                {
                    foreach (AlphascheinPositionPoco pos in gutschrift.Positionen)
                    {
                        if (pos.Id != 0)
                        {
                            orConditions.Add($"e.ZuPosition_Id = {pos.Id} OR e.ErledigtDurch_Id = {pos.Id}");
                        }
                    }
                }
            }

            if (rechnungen != null)
            {
                foreach (RechnungPoco rechnung in rechnungen)
                {
                    foreach (ISammelRechnungPositionPoco sp in rechnung.RechnungsPositionen)
                    {
                        switch (sp)
                        {
                            case GutschriftPoco gutschrift:
                                if (gutschrift.Id != 0)
                                {
                                    orConditions.Add($"e.ZuGutschrift_Id = {gutschrift.Id}");
                                }

                                break;
                            case TageslieferscheinPoco lieferschein:
                                if (lieferschein.Id != 0)
                                {
                                    orConditions.Add($"e.ZuTageslieferschein_Id = {lieferschein.Id}");
                                }

                                break;
                            case AlphascheinPoco alphaschein:
                                if (alphaschein.Id != 0)
                                {
                                    orConditions.Add($"e.ZuAlphaschein_Id = {alphaschein.Id}");
                                }

                                break;
                            default:
                                throw new NotSupportedException();
                        }
                    }
                }
            }



            var whereClause = new WhereClause();

            if (orConditions.Any())
            {
                whereClause.AddCNFClause(string.Join(" OR ", orConditions));
            }
            else
            {
                return new List<EvidenzPoco>();
            }

            return FindEager(whereClause);
        }

        public ICollection<ValueTuple<ArchiveNodePoco, int>> Count(ArchiveNodePoco? rekoLieferant, bool? freigegeben, DateTime? von, DateTime? bis)
        {
            var whereClause = new WhereClause();
            if (rekoLieferant == null) whereClause.AddCNFClause("e.RekoLieferant_Id IS NOT NULL");
            AddBaseCnfClauses(whereClause, rekoLieferant, freigegeben, von, bis);

            string cmdStr = $@"
SELECT e.RekoLieferant_Id, count(*)
  FROM Evidenz e
  {whereClause.GenerateSQL()}
  GROUP BY e.RekoLieferant_Id
";

            List<ValueTuple<ArchiveNodePoco, int>> result = new List<(ArchiveNodePoco, int)>();
            using (IDbCommand cmd = _cmdFactory.CreateOleDbCommand(cmdStr))
            {
                whereClause.AddParameters(cmd);
                using (OleDbDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        var customer = new ArchiveNodePoco { Id = reader.GetFieldValue<int>(0), IsKeyOnly = true };
                        result.Add((customer, reader.GetFieldValue<int>(1)));
                    }
                }
            }

            // Ergebnis zurückgeben
            return result;
        }
        #endregion
        #endregion

        #region Inner classes ###########################################################################

        public struct ColumnOrdinals
        {
            public int? Id, Datum, Termin, Art, Menge, Betrag, Bemerkung, Reklamationsgrund, AngelegtVon_Id, ErledigtVon_Id, ErledigtDurch_Id, ErledigtDurchEvidenz_Id, ErledigtAm, ZuPosition_Id, ZuUeberlieferung_Id, ZuAlphaschein_Id, ZuTageslieferschein_Id, ZuGutschrift_Id, ZuRetoure_Id, ZuEvidenz_Id, Vertriebsweg_Id, IstFolgeevidenz, ZuschlagTyp, RekoLieferant_Id;
            public int MaxOrdinal
            {
                get
                {
                    return new int?[] { Id, Datum, Termin, Art, Menge, Betrag, Bemerkung, Reklamationsgrund, AngelegtVon_Id, ErledigtVon_Id, ErledigtDurch_Id, ErledigtDurchEvidenz_Id, ErledigtAm, ZuPosition_Id, ZuUeberlieferung_Id, ZuAlphaschein_Id, ZuTageslieferschein_Id, ZuGutschrift_Id, ZuRetoure_Id, ZuEvidenz_Id, Vertriebsweg_Id, IstFolgeevidenz, ZuschlagTyp, RekoLieferant_Id }.Max() ?? -1;
                }
            }
            public int MinOrdinal
            {
                get
                {
                    return new int?[] { Id, Datum, Termin, Art, Menge, Betrag, Bemerkung, Reklamationsgrund, AngelegtVon_Id, ErledigtVon_Id, ErledigtDurch_Id, ErledigtDurchEvidenz_Id, ErledigtAm, ZuPosition_Id, ZuUeberlieferung_Id, ZuAlphaschein_Id, ZuTageslieferschein_Id, ZuGutschrift_Id, ZuRetoure_Id, ZuEvidenz_Id, Vertriebsweg_Id, IstFolgeevidenz, ZuschlagTyp, RekoLieferant_Id }.Min() ?? -1;
                }
            }
        }

        public struct JoinedTableOrdinals
        {
            public AlphascheinPositionDao.ColumnOrdinals zuUeberlieferung, zuPosition;
            public AlphascheinDao.ColumnOrdinals zuPositionKopf;

            public UserDao.ColumnOrdinals angelegtVon, erledigtVon;


        }

        #endregion
    }
}
