/*
 * Builds the initial archive node tree in one Serializable transaction, and checks that document
 * tables carry a RekoLieferant_Id. InitTestArchiveTree creates the root. Beneath it go group
 * nodes, supplier nodes with their RekoLieferantConfig rows and standard sub-nodes, and fixed
 * system nodes, each identified by one of the static SystemGuids declared here.
 * CreateAndInsertNode and CreateAndInsertRekoLiefNode draw SortIndexRelative from one instance
 * counter, so the order of calls fixes the sort order. The RekoGuid wrapper marks the
 * supplier-node GUIDs, which are matched with == in CreateAndInsertRekoLiefNode.
 */
using Obleza.DB;
using JALRINIX.Common.Model;
using JALRINIX.Common.Model.DAO;
using JALRINIX.Common.Model.Poco;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;

namespace JALRINIX.Common.Services.Impl
{
    public class ArchiveTreeService : IArchiveTreeService
    {
        private readonly ILogger _logger;
        private readonly ITransactionManagerSingleDS _txManager;
        private readonly IOleDbCommandFactorySingleDS _oleDbCmdFactory;
        private readonly IArchiveNodeDao _archiveNodeDao;
        private readonly IRekoLieferantConfigDao _rekoLieferantConfigDao;
        private readonly IFibuParameterDao _fibuParameterDao;

        /// <summary>
        /// The root is looked up and created with this SystemGuid, and InitTestArchiveTree treats a
        /// found node with it as meaning the tree already exists.
        /// </summary>
        public static readonly Guid RootGuid = Guid.Empty;
        public static readonly Guid GhGuid = Guid.Parse("bd9c3d06-1c61-48f5-9d38-858472d0b502");
        public static readonly RekoGuid GhOblezaGuid00 = new RekoGuid(Guid.Parse("f4610c3c-4cf2-4126-a9d4-b8d493b787dc"));
        public static readonly RekoGuid GhOblezaGuid10 = new RekoGuid(Guid.Parse("e2a0b0ea-63c2-44a9-8af0-ee28928f63b0"));
        public static readonly RekoGuid GhOblezaGuid20 = new RekoGuid(Guid.Parse("6569f624-6528-4600-850d-fbb3819d1994"));
        public static readonly RekoGuid GhOblezaGuid30 = new RekoGuid(Guid.Parse("434bc322-d10f-49d2-aea4-78c2233dde25"));
        public static readonly RekoGuid GhJacobyGuid = new RekoGuid(Guid.Parse("411814b0-50fe-4b92-8dca-0aae7191af49"));
        public static readonly RekoGuid GhKwizdaGuid = new RekoGuid(Guid.Parse("534d238f-472e-4dcd-aa28-fe2918b09635"));
        /// <summary>
        /// GhPharmosanGuid appears in neither GhRekoLieferanten nor GHNodeGuidMapping, and
        /// InitTestArchiveTree creates no node for it.
        /// </summary>
        [Obsolete("Pharmosan ist kein vollständiges Mitglied der PHAGO, daher wird es keinen ePharmGH-Abruf geben")]
        public static readonly RekoGuid GhPharmosanGuid = new RekoGuid(Guid.Parse("97d8b21e-8554-4819-8809-263958062049"));
        public static readonly RekoGuid GhPhoenixGuid = new RekoGuid(Guid.Parse("716d2c83-365f-4583-93c1-b2120e669aaf"));
        public static readonly RekoGuid GhRichterGuid = new RekoGuid(Guid.Parse("be655406-bf12-484b-a0ef-fb5f10f09115"));
        public static readonly Guid DirektLiefGuid = Guid.Parse("cc4f47d8-620d-483e-80af-79af6305fe09");
        public static readonly RekoGuid SonstLiefGuid = new RekoGuid(Guid.Parse("f8d187d5-5163-4e53-b1bd-5808b8cbbc36"));
        public static readonly Guid AgendaGuid = Guid.Parse("3c5a1cb4-051d-4c5a-80c4-5d0ec5e33ac0");
        public static readonly Guid FibuExportGuid = Guid.Parse("351a7d8e-00f0-482f-b50d-85c3b855b476");
        public static readonly Guid RueckrufGuid = Guid.Parse("1686bdd4-be9d-4463-a215-2324d1cad5bc");
        public static readonly RekoGuid PapierkorbGuid = new RekoGuid(Guid.Parse("a4bdabcd-805b-475f-bf15-fccf9ecad6c2"));
        public static readonly Guid MigrationsfehlerGuid = Guid.Parse("a4bdde1a-805b-475f-bf15-fccf9ecad6c2");

        /// <summary>
        /// Holds the plain Guids of the eight GH supplier nodes, unwrapped from RekoGuid.
        /// SonstLiefGuid is not among them, although GHNodeGuidMapping maps "SONSTIGE" to it.
        /// </summary>
        public static readonly ImmutableArray<Guid> GhRekoLieferanten = new RekoGuid[]
        {
            GhOblezaGuid00,
            GhOblezaGuid10,
            GhOblezaGuid20,
            GhOblezaGuid30,
            GhJacobyGuid,
            GhKwizdaGuid,
            GhPhoenixGuid,
            GhRichterGuid,
        }.Select(reko => reko.Guid).ToImmutableArray();

        /// <summary>
        /// Mapping für GH-Kennungen nach RekoLieferant-NodeGuids
        /// </summary>
        public static readonly Dictionary<string, RekoGuid> GHNodeGuidMapping = new Dictionary<string, RekoGuid>
        {
            { "HER80", GhOblezaGuid00 },
            { "HER10", GhOblezaGuid10 },
            { "HER20", GhOblezaGuid20 },
            { "HER30", GhOblezaGuid30 },
            { "JGM80", GhJacobyGuid },
            { "KWI80", GhKwizdaGuid },
            { "PHO80", GhPhoenixGuid },
            { "RIC80", GhRichterGuid },
            { "SONSTIGE", SonstLiefGuid},
        };
        /// <summary>
        /// Throws ArgumentNullException for any null dependency, so every field is set once
        /// construction succeeds.
        /// </summary>
        public ArchiveTreeService(
            ILogger logger,
            ITransactionManagerSingleDS txManager,
            IOleDbCommandFactorySingleDS oleDbCmdFactory,
            IArchiveNodeDao rekoLieferantDao,
            IRekoLieferantConfigDao rekoLieferantConfigDao,
            IFibuParameterDao fibuParameterDao)
        {
            this._logger = logger ?? throw new ArgumentNullException(nameof(logger));
            this._txManager = txManager ?? throw new ArgumentNullException(nameof(txManager));
            this._oleDbCmdFactory = oleDbCmdFactory ?? throw new ArgumentNullException(nameof(oleDbCmdFactory));
            this._archiveNodeDao = rekoLieferantDao ?? throw new ArgumentNullException(nameof(rekoLieferantDao));
            this._rekoLieferantConfigDao = rekoLieferantConfigDao ?? throw new ArgumentNullException(nameof(rekoLieferantConfigDao));
            this._fibuParameterDao = fibuParameterDao ?? throw new ArgumentNullException(nameof(fibuParameterDao));
        }

        public void InitTestArchiveTree()
        {
            // This lookup runs before the transaction below begins, so the existence check itself
            // is outside its Serializable isolation.
            var wurzel = _archiveNodeDao.FindBySystemGuid(RootGuid);


            _txManager.BeginTransaction(System.Data.IsolationLevel.Serializable);
            try
            {
                if (wurzel == null)
                {
                    _logger.LogDebug("Kein Wurzelknoten vorhanden, lege Archivbaum neu an");

                    #region Node: Archivwurzel
                    // The root has no parent and takes the next counter value, which is 1 on a
                    // fresh instance.
                    wurzel = new ArchiveNodePoco()
                    {
                        AktivStatus = ArchiveNodeAktivStatus.Aktiv,
                        AktivStatusCoerced = ArchiveNodeAktivStatus.Aktiv,
                        Name = "Archivwurzel",
                        SortIndexRelative = NextSortIndex(),
                        Typ = ArchiveNodeTyp.Node,
                        SystemGuid = RootGuid,
                    };
                    // Only the root sets SortIndexGlobal in this file, equal to its relative
                    // index.
                    wurzel.SortIndexGlobal = wurzel.SortIndexRelative;

                    _archiveNodeDao.Insert(wurzel);
                    #endregion Archivwurzel
                    #region Großhhandel
                    // Each child is created after its parent was inserted and receives the parent
                    // object. On a fresh instance Großhandel gets sort index 2, the GhOblezaGuid00
                    // node 3 and the GhOblezaGuid10 node 4, because sub-nodes do not draw from
                    // NextSortIndex.
                    var gh = CreateAndInsertNode(
                        wurzel,
                        "Großhandel",
                        ArchiveNodeTyp.Node,
                        GhGuid,
                        ArchiveNodeAktivStatus.Aktiv);

                    // The empty name is replaced by the config name "Obleza". The non-empty
                    // identifiers also make CreateRekoSubNodes include the HUG sub-nodes.
                    CreateAndInsertRekoLiefNode(
                        gh,
                        "",
                        GhOblezaGuid00,
                        "HER",
                        ArchiveNodeAktivStatus.Aktiv);

                    // The empty ghKennungen for channels 10, 20 and 30 makes their sub-nodes
                    // receive zusatzAusgeblendet true, unlike channel 00 with "HER".
                    CreateAndInsertRekoLiefNode(
                        gh,
                        "",
                        GhOblezaGuid10,
                        ghKennungen: "",
                        ArchiveNodeAktivStatus.Aktiv);

                    CreateAndInsertRekoLiefNode(
                       gh,
                       "",
                       GhOblezaGuid20,
                       ghKennungen: "",
                       ArchiveNodeAktivStatus.Aktiv);

                    CreateAndInsertRekoLiefNode(
                       gh,
                       "",
                       GhOblezaGuid30,
                       ghKennungen: "",
                       ArchiveNodeAktivStatus.Aktiv);

                    // The semicolon-separated ghKennungen string is stored unchanged in the
                    // config's GHKennungen and is not split here.
                    CreateAndInsertRekoLiefNode(
                        gh,
                        "Jacoby",
                        GhJacobyGuid,
                        "JGM;GMP;HOP;JAC;KOE;BIC",
                        ArchiveNodeAktivStatus.Aktiv);

                    CreateAndInsertRekoLiefNode(
                        gh,
                        "Kwizda",
                        GhKwizdaGuid,
                        "KWI;MAY",
                        ArchiveNodeAktivStatus.Aktiv);

                    CreateAndInsertRekoLiefNode(
                        gh,
                        "Phoenix",
                        GhPhoenixGuid,
                        "PHO;HES",
                        ArchiveNodeAktivStatus.Aktiv);

                    CreateAndInsertRekoLiefNode(
                        gh,
                        "Richter",
                        GhRichterGuid,
                        "RIC",
                        ArchiveNodeAktivStatus.Aktiv);
                    #endregion Großhandel

                    #region Direktlieferanten
                    var dl = CreateAndInsertNode(
                        wurzel,
                        "Direktlieferanten",
                        ArchiveNodeTyp.Node,
                        DirektLiefGuid,
                        ArchiveNodeAktivStatus.Aktiv);

                    // Without ghKennungen the config gets an empty GHKennungen and the sub-nodes
                    // receive zusatzAusgeblendet true. This SystemGuid also sets
                    // WeWertKonditioniert in CreateAndInsertRekoLiefNode.
                    CreateAndInsertRekoLiefNode(
                        dl,
                        "Sonstige",
                        SonstLiefGuid);

                    #endregion Direktlieferanten

                    // These nodes carry their own ArchiveNodeTyp values and have no
                    // RekoLieferantConfig.
                    CreateAndInsertNode(wurzel, "Agenda", ArchiveNodeTyp.Agenda, AgendaGuid, ArchiveNodeAktivStatus.Aktiv);
                    CreateAndInsertNode(wurzel, "Fibu Export", ArchiveNodeTyp.Fibu, FibuExportGuid, ArchiveNodeAktivStatus.Aktiv);

                    #region Rückrufe
                    CreateAndInsertNode(
                        wurzel,
                        "Rückrufe",
                        ArchiveNodeTyp.Rueckruf,
                        RueckrufGuid,
                        ArchiveNodeAktivStatus.Aktiv);
                    #endregion Rückrufe

                    #region Migrationsfehler
                    // Created with status Ausgeblendet, unlike the top-level nodes before it.
                    CreateAndInsertNode(
                        wurzel,
                        "Migrationsfehler",
                        ArchiveNodeTyp.Node,
                        MigrationsfehlerGuid,
                        ArchiveNodeAktivStatus.Ausgeblendet);
                    #endregion Migrationsfehler

                    #region Papierkorb
                    // Papierkorb is created as a RekoLieferantNode, so it also gets a Manual
                    // config and the standard sub-nodes. The null ghKennungen becomes an empty
                    // GHKennungen.
                    CreateAndInsertRekoLiefNode(
                        wurzel,
                        "Papierkorb",
                        PapierkorbGuid,
                        null,
                        ArchiveNodeAktivStatus.Ausgeblendet);

                    #endregion Papierkorb
                }

                // Also reached when the root already existed, committing a transaction in which
                // nothing was written.
                _txManager.CommitTransaction();
            }
            catch (Exception)
            {
                // Any exception, including one from a DAO or from SingleOrDefault, undoes every
                // insert made so far before it is rethrown.
                _txManager.RollbackTransaction();
                throw;
            }
        }

        /// <summary>
        /// Instance counter shared by every node this service creates. It is never reset, so
        /// numbering continues across calls on the same instance.
        /// </summary>
        private int _sortIndex;

        private int NextSortIndex()
        {
            // Pre-increment, so the first value returned is 1, not 0.
            return ++_sortIndex;
        }

        /// <summary>
        /// Inserts the node at once and returns it so callers can pass it as parent to later nodes.
        /// No config is attached.
        /// </summary>
        private ArchiveNodePoco CreateAndInsertNode(
            ArchiveNodePoco parent,
            string name,
            ArchiveNodeTyp typ,
            Guid systemGuid,
            ArchiveNodeAktivStatus status = ArchiveNodeAktivStatus.Aktiv)
        {
            var node = new ArchiveNodePoco(
                 parent: parent,
                 name: name,
                 typ: typ,
                 aktivStatus: status,
                 rekoLieferantConfig: null,
                 sortIndexRelative: NextSortIndex(),
                 systemGuid: systemGuid);
            _archiveNodeDao.Insert(node);
            return node;
        }

        /// <summary>
        /// Creates a supplier node with its config and standard sub-nodes. For the four Obleza
        /// GUIDs the name argument is ignored: the fixed config name is used, reconciliation is
        /// SAP, and the FibuParameter comes from the sales channel with the same number (0, 10, 20,
        /// 30). All others use the given name and manual reconciliation.
        /// </summary>
        private void CreateAndInsertRekoLiefNode(
            ArchiveNodePoco parent,
            string name,
            RekoGuid systemGuid,
            string ghKennungen = null,
            ArchiveNodeAktivStatus aktivStatus = ArchiveNodeAktivStatus.Aktiv)
        {
            // The node takes its sort index before any config is built, and the config is attached
            // to it before the node is inserted.
            var rekoLiefNode = new ArchiveNodePoco(
                parent: parent,
                name: name,
                typ: ArchiveNodeTyp.RekoLieferantNode,
                aktivStatus: aktivStatus,
                rekoLieferantConfig: null,
                sortIndexRelative: NextSortIndex(),
                systemGuid: systemGuid.Guid);

            // == on RekoGuid compares the wrapped Guid, so this matches by value.
            if (systemGuid == GhOblezaGuid00)
            {
                var config = new RekoLieferantConfigPoco
                {
                    Name = "Obleza",
                    ForderungMailAdresse = "",

                    GHKennungen = ghKennungen ?? "",
                    OffeneLieferungen = true,
                    RekoTyp = RechnungsKontrolleTyp.SAP,
                };
                // SingleOrDefault yields null when no FibuParameter exists for Vertriebsweg 0,
                // leaving FibuParameter null. It throws when there are several, which rolls back
                // the whole tree build.
                var fibuVtwg00 = _fibuParameterDao.FindByFKeyVertriebsweg(new VertriebswegPoco { Id = 0, IsKeyOnly = true }).SingleOrDefault();
                config.FibuParameter = fibuVtwg00;

                // The config is inserted before the node that references it.
                _rekoLieferantConfigDao.Insert(config);
                rekoLiefNode.RekoLieferantConfig = config;
                // Overwrites the passed name, so the empty string from InitTestArchiveTree is not
                // stored as the node name.
                rekoLiefNode.Name = config.Name;
            }
            else if (systemGuid == GhOblezaGuid10)
            {
                // Differs from channel 00 only in the name, OffeneLieferungen false and the
                // Vertriebsweg Id 10 used for the FibuParameter.
                var config = new RekoLieferantConfigPoco
                {
                    Name = "Obleza Services",
                    ForderungMailAdresse = "",

                    GHKennungen = ghKennungen ?? "",
                    OffeneLieferungen = false,
                    RekoTyp = RechnungsKontrolleTyp.SAP,
                };
                var fibuVtwg10 = _fibuParameterDao.FindByFKeyVertriebsweg(new VertriebswegPoco { Id = 10, IsKeyOnly = true }).SingleOrDefault();
                config.FibuParameter = fibuVtwg10;

                _rekoLieferantConfigDao.Insert(config);
                rekoLiefNode.RekoLieferantConfig = config;
                rekoLiefNode.Name = config.Name;
            }
            else if (systemGuid == GhOblezaGuid20)
            {
                var config = new RekoLieferantConfigPoco
                {
                    Name = "Obleza Vertriebsweg 20",
                    ForderungMailAdresse = "",

                    GHKennungen = ghKennungen ?? "",
                    OffeneLieferungen = false,
                    RekoTyp = RechnungsKontrolleTyp.SAP,
                };
                var fibuVtwg20 = _fibuParameterDao.FindByFKeyVertriebsweg(new VertriebswegPoco { Id = 20, IsKeyOnly = true }).SingleOrDefault();
                config.FibuParameter = fibuVtwg20;

                _rekoLieferantConfigDao.Insert(config);
                rekoLiefNode.RekoLieferantConfig = config;
                rekoLiefNode.Name = config.Name;
            }
            else if (systemGuid == GhOblezaGuid30)
            {
                var config = new RekoLieferantConfigPoco
                {
                    Name = "Obleza Vertriebsweg 30",
                    ForderungMailAdresse = "",

                    GHKennungen = ghKennungen ?? "",
                    OffeneLieferungen = false,
                    RekoTyp = RechnungsKontrolleTyp.SAP,
                };
                var fibuVtwg30 = _fibuParameterDao.FindByFKeyVertriebsweg(new VertriebswegPoco { Id = 30, IsKeyOnly = true }).SingleOrDefault();
                config.FibuParameter = fibuVtwg30;

                _rekoLieferantConfigDao.Insert(config);
                rekoLiefNode.RekoLieferantConfig = config;
                rekoLiefNode.Name = config.Name;
            }
            else
            {
                // Every SystemGuid not matched above, Papierkorb included, gets a Manual config
                // named by the argument. The node keeps the passed name as well.
                var config = new RekoLieferantConfigPoco
                {
                    Name = name,
                    ForderungMailAdresse = "",

                    GHKennungen = ghKennungen ?? "",
                    OffeneLieferungen = false,
                    RekoTyp = RechnungsKontrolleTyp.Manual,
                };
                // Only the SonstLiefGuid supplier sets WeWertKonditioniert.
                if (systemGuid == SonstLiefGuid)
                {
                    config.WeWertKonditioniert = true;
                }
                _rekoLieferantConfigDao.Insert(config);
                rekoLiefNode.RekoLieferantConfig = config;
            }

            // The parent node is inserted before its sub-nodes are created and inserted.
            _archiveNodeDao.Insert(rekoLiefNode);

            // True for all four Obleza channels. Only channel 10 also sets the first flag of
            // CreateRekoSubNodes.
            var usePhagePHOExt01 = systemGuid == GhOblezaGuid00 || systemGuid == GhOblezaGuid10 || systemGuid == GhOblezaGuid20 || systemGuid == GhOblezaGuid30;

            // For example, GhOblezaGuid10 with "" passes true, true, false, true, while the Jacoby
            // call with "JGM;GMP;HOP;JAC;KOE;BIC" passes false, false, false, false.
            foreach (var node in rekoLiefNode.CreateRekoSubNodes(systemGuid == GhOblezaGuid10, usePhagePHOExt01, slAusgeblendet: false, zusatzAusgeblendet: string.IsNullOrEmpty(ghKennungen)))
            {
                _archiveNodeDao.Insert(node);
            }
        }

        /// <summary>
        /// Checks six tables in this order. The first table with offending rows throws, and the
        /// tables after it are not checked.
        /// </summary>
        public void CheckTransferVertriebswegToRekoLiefNodes()
        {
            CheckTransferVertriebswegToRekoLiefNode("Alphaschein");
            CheckTransferVertriebswegToRekoLiefNode("Evidenz");
            CheckTransferVertriebswegToRekoLiefNode("Gutschrift");
            CheckTransferVertriebswegToRekoLiefNode("Rechnung");
            CheckTransferVertriebswegToRekoLiefNode("Tageslieferschein");
            CheckTransferVertriebswegToRekoLiefNode("RueckstandSession");
        }


        private void CheckTransferVertriebswegToRekoLiefNode(string table)
        {
            var resultIdList = new List<int>();

            // The table name is concatenated into the SQL. The only caller passes the fixed names
            // listed in CheckTransferVertriebswegToRekoLiefNodes.
            var queryAlpha = "SELECT Id from " + table + " WHERE RekoLieferant_Id IS NULL AND Vertriebsweg_Id IS NOT NULL";

            // Every Id is read and the reader is closed before anything is thrown, so the message
            // lists all offending rows.
            using (var cmd = _oleDbCmdFactory.CreateOleDbCommand(queryAlpha))
            using (var reader = cmd.ExecuteReader())
            {
                while (reader.Read())
                {
                    // Column 0 must be readable as a 32-bit integer, since GetInt32 does not
                    // convert other column types.
                    var id = reader.GetInt32(0);
                    resultIdList.Add(id);
                }
            }
            // No rows means the check passes and the method returns without effect. Otherwise the
            // message reads, for example, "...der Tabelle Rechnung wurde keine RekoLieferant_Id
            // gesetzt: 4, 7".
            if (resultIdList.Any())
            {
                throw new Exception("Bei folgenden Ids der Tabelle " + table + " wurde keine RekoLieferant_Id gesetzt: " + string.Join(", ", resultIdList));
            }
        }

        /// <summary>
        /// Wraps a Guid so supplier-node constants are typed apart from plain Guids.
        /// CreateAndInsertRekoLiefNode takes one and unwraps it through the Guid field.
        /// </summary>
        public struct RekoGuid : IComparable, IComparable<RekoGuid>, IEquatable<RekoGuid>, IFormattable
        {
            public readonly Guid Guid;

            public RekoGuid(Guid guid) => Guid = guid;

            /// <summary>
            /// Null sorts before every RekoGuid, because Guid.CompareTo returns 1 for null. Any
            /// other type, including a plain Guid, throws ArgumentException.
            /// </summary>
            public int CompareTo(object value)
            {
                if (value == null)
                {
                    return this.Guid.CompareTo(null);
                }
                else if (value is RekoGuid other)
                {
                    return this.Guid.CompareTo(other.Guid);
                }
                throw new ArgumentException("Argument must be a RekoGuid.");
            }

            public int CompareTo(RekoGuid other) => this.Guid.CompareTo(other.Guid);

            public override bool Equals(object other)
            {
                if (other == null)
                {
                    return this.Guid.Equals(null);
                }
                else if (other is RekoGuid someGuid)
                {
                    return this.Guid.Equals(someGuid.Guid);
                }
                throw new ArgumentException("Argument must be a RekoGuid.");
            }

            public bool Equals(RekoGuid other) => this.Guid.Equals(other.Guid);

            /// <summary>
            /// The hash is that of the wrapped Guid, consistent with Equals(RekoGuid) and ==.
            /// </summary>
            public override int GetHashCode() => Guid.GetHashCode();

            public byte[] ToByteArray() => Guid.ToByteArray();

            public string ToString(string format) => Guid.ToString(format);

            public override string ToString() => Guid.ToString();

            public string ToString(string format, IFormatProvider formatProvider) => Guid.ToString(format, formatProvider);

            /// <summary>
            /// Compares the wrapped Guids by value. The channel checks in
            /// CreateAndInsertRekoLiefNode depend on this.
            /// </summary>
            public static bool operator ==(RekoGuid a, RekoGuid b) => a.Guid == b.Guid;

            public static bool operator !=(RekoGuid a, RekoGuid b) => a.Guid != b.Guid;
        }
    }
}
