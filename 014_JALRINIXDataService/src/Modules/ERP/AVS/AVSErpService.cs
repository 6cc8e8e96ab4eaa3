/*
 * Serves the IErpService operations for the AVS WaWi by running SQL text over an ODBC connection
 * that is kept in a static field and opened on first use by GetConnection. Each query is assembled
 * from the string pieces of the partial class and bound with positional ? parameters: the mandant
 * id from GetMandantId first, then any date limits, then the batch of PZN values that goes into
 * the literal {0} list. The DR_ row mappers turn each reader row into a DTO or POCO, and the
 * public methods group, merge or pivot those results. Instead of writing order lines over ODBC,
 * the order methods turn them into a CSV file and store it as a document on a new agenda entry
 * inside a local transaction.
 */
using System;
using System.Collections.Generic;
using System.Data.Odbc;
using System.Linq;
using System.Text;
using Microsoft.Extensions.Logging;
using JALRINIX.Common.DB;
using System.Collections.Immutable;
using JALRINIX.Common.Model.DAO;
using JALRINIX.Common.Model;
using System.Reflection;
using QUAVABEX.Collections;
using System.Data;
using JALRINIX.Contracts.ERP.Data;
using JALRINIX.Common.Model.Poco;
using JALRINIX.DataService.Modules.ERP.Converter;
using JALRINIX.Common;
using System.Data.Common;
using Unity;
using Unity.Resolution;
using JALRINIX.Common.Services;
using Obleza.DB;

namespace JALRINIX.DataService.Modules.ERP.AVS
{
    /// <summary>
    /// Herbas direkte Oracle-Anbindung (ohne Rest/Restlet-Service), die vor AVSRestService benutzt wurde.
    /// Sie greift über einen ODBC-Treiber auf die AVS WaWi zu.
    /// </summary>
    [Obsolete("Die alte Variante um auf die AVS WaWi zuzugreifen, bevor es die Rest-Schnittstelle gabe, siehe auch AVSRestService")]
    public partial class AVSErpService : IErpService
    {
        /// <summary>
        /// Instance fields like this one are built when the service is constructed, from static
        /// pieces that are already initialized by then. The text holds the mandant ? from
        /// SQL_Mandant followed by the literal {0} list for the PZN batch, so callers add the
        /// mandant parameter before the batch values; the active-article filter adds no parameter.
        /// </summary>
        private readonly string SQL_ArtikelstammQuery = string.Join(" \n",
            string.Join($",\n",
                SQL_Select_ArtikelstammBase,
                SQL_Select_Pzn(_pznColumnDict["Artikel"]),
                SQL_Select_Lagerstand,
                SQL_Select_ArtikelstammMenge(_artikelstammMengeColumnDict["Artikel"]),
                SQL_Select_ArtikelstammEinheit(_artikelstammEinheitColumnDict["Artikel"])),
            SQL_FromBase_Artikelstamm(),
            string.Join("\n", SQL_Where_Base,
                SQL_Mandant("Artikel"),
                SQL_Where_AktiveArtikel(_activeColumnDict["Artikel"]),
                SQL_Where_PznIn(_pznColumnDict["Artikel"])));

        /// <summary>
        /// Same column list and parameter order as SQL_ArtikelstammQuery, but read from Arzneitaxe
        /// rows joined to Prod rows with FLAG_TABLE 2, so DR_GetArtikelstamm can map the rows of
        /// both queries.
        /// </summary>
        private readonly string SQL_EinwiegerQuery = string.Join(" \n",
            string.Join($",\n",
                SQL_Select_EinwiegerBase,
                SQL_Select_Pzn(_pznColumnDict["Arzneitaxe"]),
                SQL_Select_Lagerstand,
                SQL_Select_ArtikelstammMenge(_artikelstammMengeColumnDict["Arzneitaxe"]),
                SQL_Select_ArtikelstammEinheit(_artikelstammEinheitColumnDict["Arzneitaxe"])),
            SQL_FromBase_Einw_Artikelstamm(),
            string.Join("\n", SQL_Where_Base,
                SQL_Mandant("Arzneitaxe"),
                SQL_Where_AktiveArtikel(_activeColumnDict["Arzneitaxe"]),
                SQL_Where_PznIn(_pznColumnDict["Arzneitaxe"])));

        /// <summary>
        /// Wraps SQL_AbsatzstatistikSubQuery, which yields one row per PZN, year and month, and
        /// pivots it with SQL_Select_StatistikBase and SQL_Group_Statistik into one row per PZN and
        /// year with twelve month columns. All positional parameters sit inside the sub-query:
        /// mandant, start date, end date, then the PZN list.
        /// </summary>
        private readonly string SQL_AbsatzstatistikQuery = string.Join(" \n",
            string.Join($",\n",
                SQL_Select_StatistikBase),
            string.Join(" ",
                "FROM", "(", SQL_AbsatzstatistikSubQuery, ")"),
            SQL_Group_Statistik);

        /// <summary>
        /// Takes from the sub-query only rows with seqnum 1, the newest order row for each product
        /// and GS1 code; the sub-query's markers are the mandant ? followed by the regex that goes
        /// into {0}.
        /// </summary>
        private readonly string SQL_ChargenBestellungQuery = string.Join(" \n",
            string.Join($",\n",
                SQL_Select_RueckrufBase),
            string.Join(" ",
                "FROM",
                "(", SQL_ChargenBestellungSubQuery, ") t"),
            string.Join("\n", SQL_Where_Base,
                SQL_Where_SeqNum));

        /// <summary>
        /// Counterpart over the document tables AVS_BEL_K and AVS_BEL_P, again keeping the newest
        /// row per product and GS1 code; it has no supplier join and no head status filter.
        /// </summary>
        private readonly string SQL_ChargenBelegeQuery = string.Join(" \n",
            string.Join($",\n",
                SQL_Select_RueckrufBase),
            string.Join(" ",
                "FROM",
                "(", SQL_ChargenBelegeSubQuery, ") t"),
            string.Join("\n", SQL_Where_Base,
                SQL_Where_SeqNum));

        /// <summary>
        /// Ranks rows per product id alone, so seqnum 1 is the newest order row of each product
        /// whatever its batch, and filters with a plain PZN IN list instead of a regex.
        /// </summary>
        private readonly string SQL_ProduktRueckrufBestellungQuery = string.Join(" \n",
            string.Join($",\n",
                SQL_Select_RueckrufBase),
            string.Join(" ",
                "FROM",
                "(", SQL_ProduktRueckrufBestellungSubQuery, ") t"),
            string.Join("\n", SQL_Where_Base,
                SQL_Where_SeqNum));

        /// <summary>
        /// Document counterpart of SQL_ProduktRueckrufBestellungQuery with the same parameter
        /// order: mandant, then the PZN list.
        /// </summary>
        private readonly string SQL_ProduktRueckrufBelegeQuery = string.Join(" \n",
            string.Join($",\n",
                SQL_Select_RueckrufBase),
            string.Join(" ",
                "FROM",
                "(", SQL_ProduktRueckrufBelegeSubQuery, ") t"),
            string.Join("\n", SQL_Where_Base,
                SQL_Where_SeqNum));

        /// <summary>
        /// Goods receipts: one row per order position whose head has status 3 or 31, FLAG_RS 0 and
        /// a delivery date on or after the last ?, which follows the mandant ?. Menge adds
        /// MENGE_L_R, also returned as NaturalrabattMenge, to MENGE_L, while Wert multiplies only
        /// MENGE_L by the unit price: MENGE_L 10, MENGE_L_R 2 and price 3.00 give Menge 12,
        /// NaturalrabattMenge 2 and Wert 30.00.
        /// </summary>
        private readonly string SQL_WareneingaengeQuery = string.Join(" \n",
            string.Join($",\n",
                SQL_Select_WareneingaengeBase,
                SQL_Select_Lieferant,
                SQL_Select_Pzn(_pznColumnDict["Prod"]),
                SQL_Select_MengeWert("Pos.AVS_BSA_P_MENGE_L + NVL(Pos.AVS_BSA_P_MENGE_L_R,0)", "Pos.AVS_BSA_P_MENGE_L* Pos.AVS_BSA_P_BETR_AEP_L_E"),
                SQL_Select_NRNP("Pos.AVS_BSA_P_MENGE_L_R", "Pos.AVS_BSA_P_BETR_AEP_L_E")),
            SQL_FromBase_Wareneingang(),
            string.Join("\n", SQL_Where_Base,
                SQL_Mandant("Kopf"),
                "AND Kopf.Avs_Bsa_k_Flag_Status IN(3, 31)\r\n            AND Kopf.AVS_BSA_K_FLAG_RS = 0\r\n            AND Kopf.AVS_BSA_K_DATUM_L >= ?"));

        /// <summary>
        /// Backlog lines from AVS_SA_P with status 4; the head columns are constants from
        /// SQL_Select_RueckstaendeBase, NaturalrabattMenge is fixed at 0, and the mandant id is the
        /// only parameter.
        /// </summary>
        private readonly string SQL_RueckstandeQuery = string.Join(" \n",
            string.Join($",\n",
                SQL_Select_RueckstaendeBase,
                SQL_Select_Lieferant,
                SQL_Select_Pzn(_pznColumnDict["Prod"]),
                SQL_Select_MengeWert("Pos.AVS_SA_P_MENGE_B", "Pos.AVS_SA_P_MENGE_B * Pos.AVS_SA_P_BETR_AEP_B_E"),
                SQL_Select_NRNP("0", "AVS_SA_P_BETR_AEP_B_E")),
            SQL_FromBase_Rueckstaende(),
            string.Join("\n", SQL_Where_Base,
                SQL_Mandant("Pos"),
                "AND Pos.AVS_SA_P_FLAG_STATUS = 4"));

        /// <summary>
        /// Pending customer requests: document positions with FLAG_A 1 or 3 and a positive MENGE_B,
        /// bound with the mandant id and then the PZN list. The PZN column is returned as stored
        /// and DR_GetAbholer strips its leading zeros.
        /// </summary>
        private readonly string SQL_AbholerQuery = string.Join(" \n",
            string.Join($",\n",
                SQL_Select_AbholerBase,
                $"{_pznColumnDict["Beleg"]} as PZN"),
            SQL_FromBase_Abholer(),
            string.Join("\n", SQL_Where_Base,
                SQL_Mandant("BelegPos"),
                "AND BelegPos.AVS_BEL_P_FLAG_A IN (1,3)",
                "AND BelegPos.AVS_SA_P_MENGE_B > 0",
                SQL_Where_PznIn(_pznColumnDict["Beleg"])));

        /// <summary>
        /// Return orders: heads with FLAG_RS 1 whose delivery date, or order date when that is
        /// NULL, lies between the two date markers after the mandant ?. Typ is the constant 3, Wert
        /// is 0, and the quantity falls back from delivered to ordered in the same way as the date.
        /// </summary>
        private readonly string SQL_RetoureBestellungQuery = string.Join(" \n",
            string.Join($",\n",
                SQL_Select_BestellungenBase("Kopf.AVS_BSA_K_ID", "Pos.avs_Bsa_P_ID", "3", "NVL(Kopf.AVS_BSA_K_DATUM_L, Kopf.AVS_BSA_K_DATUM_B)"),
                SQL_Select_Lieferant,
                SQL_Select_Pzn(_pznColumnDict["Prod"]),
                SQL_Select_MengeWert("NVL(Pos.AVS_BSA_P_MENGE_L, Pos.AVS_BSA_P_MENGE_B)", "0"),
                "Kopf.UPDATEDATE as WawiBearbeitetAm"),
            SQL_FromBase_Bestellungen(),
            string.Join("\n", SQL_Where_Base,
                SQL_Mandant("Prod"),
                SQL_Where_DateBetween("NVL(Kopf.AVS_BSA_K_DATUM_L, Kopf.AVS_BSA_K_DATUM_B)"),
                "AND Kopf.AVS_BSA_K_FLAG_RS = 1"));   


        /// <summary>
        /// Dependencies are checked for null, but the settings service lands in a static field, so
        /// the last constructed instance, or TestAVS, decides which service all static helpers such
        /// as GetConnection and GetMandantId use.
        /// </summary>
        public AVSErpService(IEinstellungenService einstellungenService,
                                JALRINIX.Common.Services.ILoginService loginService,
                                ITransactionManagerSingleDS txManager,
                                IAgendaDao agendaDao, IUnityContainer container)
        {
            _einstellungenService = einstellungenService ?? throw new ArgumentNullException(nameof(einstellungenService));
            _loginService = loginService ?? throw new ArgumentNullException(nameof(loginService));
            _txManager = txManager ?? throw new ArgumentNullException(nameof(txManager));
            _agendaDao = agendaDao ?? throw new ArgumentNullException(nameof(agendaDao));
            // The document helper is resolved with its typ constructor argument set to
            // ZuordnungsTyp.Agenda; the CSV documents added in CreateOrder go through this helper.
            _documentHelperService = container.Resolve<IDocumentHelperService>(new ParameterOverride("typ", JALRINIX.Common.Services.Impl.DocumentHelperService.ZuordnungsTyp.Agenda));
            _dokumentDBInfoDao = container.Resolve<IDokumentDBInfoDao>();
        }




        /// <summary>
        /// Static so the static connection and mandant helpers can read settings; the constructor
        /// or TestAVS has to set it before GetConnection runs, otherwise the first settings read
        /// fails on null.
        /// </summary>
        private static IEinstellungenService _einstellungenService;
        /// <summary>
        /// Tail of the connection string appended after the TNS name by GetConnectionString; as an
        /// expression-bodied property it decodes both values again on every access.
        /// </summary>
        private static string AVS_CONNECTIONSTRING2 => $";Uid={MiniCrypt.DecodeString(@"X\YZY\")};Pwd={MiniCrypt.DecodeString(@"#\ Z \")};";
        /// <summary>
        /// One connection shared by all instances and calls; null means not opened yet, reset or
        /// failed, and GetConnection fills it again.
        /// </summary>
        private static OdbcConnection _connection = null;
        private static int _angelegtVonThread = 0;
        private readonly ILoginService _loginService;
        private readonly ITransactionManagerSingleDS _txManager;
        private readonly IAgendaDao _agendaDao;
        private readonly IDocumentHelperService _documentHelperService;
        private readonly IDokumentDBInfoDao _dokumentDBInfoDao;
        /// <summary>
        /// Holds the two values written per line of the order CSV.
        /// </summary>
        private class AVSBestellExport
        {
            public int PZN;
            public int Menge;

            public AVSBestellExport()
            {
            }
            public AVSBestellExport(int pzn, int menge)
            {
                PZN = pzn;
                Menge = menge;
            }

            /// <summary>
            /// Reads the PZN and Menge properties by name through reflection on the declared type
            /// T, not the runtime type, so T must expose both as readable properties whose values
            /// unbox to int; otherwise GetProperty yields null or the cast throws.
            /// </summary>
            public static AVSBestellExport Convert<T>(T fromObject)
            {
                PropertyInfo pznProp = typeof(T).GetProperty(nameof(PZN));
                PropertyInfo mengeProp = typeof(T).GetProperty(nameof(Menge));
                return (new AVSBestellExport(pzn: (int)pznProp.GetValue(fromObject), menge: (int)mengeProp.GetValue(fromObject)));
            }

            /// <summary>
            /// Keeps input order with one export entry per element; an empty list gives an empty
            /// result.
            /// </summary>
            public static IList<AVSBestellExport> Convert<T>(IList<T> fromList)
            {
                List<AVSBestellExport> returnList = new List<AVSBestellExport>();
                foreach (T entry in fromList)
                {
                    returnList.Add(Convert<T>(entry));
                }
                return returnList;
            }

        }

        /// <summary>
        /// Once a connection exists it is returned as it is, without a state check; only the first
        /// call, or a call after ResetConnection or a failed open, builds and opens a new one from
        /// the settings.
        /// </summary>
        public static OdbcConnection GetConnection()
        {
            if (_connection != null)
            {
                return _connection;
            }

            var einstellungen = _einstellungenService.GetEinstellungen();
            // An empty AVSTNS setting falls back to the TNS name AVSPROD.WORLD.
            _connection = new OdbcConnection(GetConnectionString(((DALH.IsNullOrEmpty(einstellungen.AVSTNS)) ? "AVSPROD.WORLD" : einstellungen.AVSTNS)));

            _angelegtVonThread = System.Threading.Thread.CurrentThread.ManagedThreadId; // nur für Debug
            try
            {
                _connection.Open();
                // The default is written back only after the connection has actually opened, so a
                // failed attempt leaves AVSTNS empty and the default is tried again on the next
                // call.
                if (_connection.State == ConnectionState.Open && DALH.IsNullOrEmpty(einstellungen.AVSTNS))
                {
                    einstellungen.AVSTNS = "AVSPROD.WORLD";
                    _einstellungenService.Set(einstellungen); //AVSTNS in DB speichern
                }
                return _connection;
            }
            catch (Exception e)
            {
                // Clearing the field makes the next call try again instead of handing out a
                // connection that never opened; the original error stays as inner exception.
                _connection = null;
                throw new System.Exception("Die Verbindung zur AVS-DB steht derzeit nicht zur Verfügung.", e);
            }
        }

        /// <summary>
        /// Schießt die Verbindung zur AVS-DB wenn eine Verbindung aktive ist und dannglöscht die statische Instanz der Verbindung
        /// </summary>
        /// <exception cref="Exception"></exception>
        public void ResetConnection()
        {
            // Close errors are rethrown wrapped, and the finally block clears the field in either
            // case, so the next GetConnection builds a fresh connection.
            try 
            {
                if(_connection != null)
                {
                    _connection.Close();
                }
            }
            catch(Exception e)
            {
                throw new System.Exception("Schließen der Verbindung zur AVS-DB war nicht möglich.", e);
            }
            finally
            {
                _connection = null;
            }
        }

        /// <summary>
        /// Stores the given settings service in the static field and goes through the ordinary
        /// GetConnection path, so a successful test leaves the opened connection cached for later
        /// calls; any failure is logged and reported as false.
        /// </summary>
        public static bool TestAVS(Microsoft.Extensions.Logging.ILogger logger, IEinstellungenService einstellungenService)
        {
            try
            {
                _einstellungenService = einstellungenService;
                GetConnection();
                return true;
            }
            catch (Exception e)
            {
                logger.LogError(e, "Fehler bei der Verbindung mit der AVS-DB => WaWiTyp != AVS");
                return false;
            }
        }

        /// <summary>
        /// Concatenates driver prefix, TNS name and credential part; with the default TNS the
        /// Server entry reads Server=AVSPROD.WORLD, directly followed by the Uid and Pwd entries.
        /// </summary>
        internal static string GetConnectionString(string TNS)
        {
            return AVS_CONNECTIONSTRING1 + TNS + AVS_CONNECTIONSTRING2;
        }

        /// <summary>
        /// Maps a table alias to the column that holds the PZN there; the value carries the alias,
        /// so the query using it must define that alias, for example Prod in every order and
        /// position query.
        /// </summary>
        private readonly static ImmutableDictionary<string, string> _pznColumnDict = ImmutableDictionary<string, string>.Empty
            .Add("Prod", "Prod.AVS_PROD_ALIAS")
            .Add("Artikel", "Artikel.AVS_ART_PHZNR")
            .Add("Arzneitaxe", "Arzneitaxe.AVS_AT_PHZNR")
            .Add("Beleg", "BelegPos.AVS_PROD_ALIAS");

        /// <summary>
        /// Active-flag column per alias, used by SQL_Where_AktiveArtikel to keep rows whose flag
        /// equals 1.
        /// </summary>
        private readonly static ImmutableDictionary<string, string> _activeColumnDict = ImmutableDictionary<string, string>.Empty
            .Add("Prod", "Prod.AVS_PROD_FLAG_A")
            .Add("Artikel", "Artikel.AVS_ART_FLAG_A")
            .Add("Arzneitaxe", "Arzneitaxe.AVS_AT_FLAG_A");

        /// <summary>
        /// Column returned as Menge per article source: the package alias for AVS_ART rows, the AEP
        /// quantity for Arzneitaxe rows.
        /// </summary>
        private readonly static ImmutableDictionary<string, string> _artikelstammMengeColumnDict = ImmutableDictionary<string, string>.Empty
            .Add("Artikel", "Packung.AVS_PG_A_ALIAS")
            .Add("Arzneitaxe", "Arzneitaxe.AVS_AT_MENGE_AEP");

        /// <summary>
        /// Column returned as Einheit per article source, pairing with
        /// _artikelstammMengeColumnDict.
        /// </summary>
        private readonly static ImmutableDictionary<string, string> _artikelstammEinheitColumnDict = ImmutableDictionary<string, string>.Empty
            .Add("Artikel", "Einheit.AVS_ME_PG_A_ALIAS")
            .Add("Arzneitaxe", "Einheit.AVS_ME_T_ALIAS");

        /// <summary>
        /// GS1 code column per position table prefix, used for the batch matching and for the GS1
        /// column of the batch sub-queries.
        /// </summary>
        private readonly static ImmutableDictionary<string, string> _gs1ColumnDict = ImmutableDictionary<string, string>.Empty
            .Add("BSA", "Pos.AVS_BSA_P_GS1_CODE")
            .Add("BEL", "Pos.AVS_BEL_P_GS1_CODE")
            .Add("LS", "Pos.AVS_LS_P_GS1_CODE");

        /// <summary>
        /// Static query pieces below read the static dictionaries above, so they must stay below
        /// them in this file: static initializers run in textual order, and a dictionary declared
        /// later would still be null. The period text is split into year and month and TO_DATE
        /// builds the first day of that month, so a period counts when its first day lies between
        /// start and end.
        /// </summary>
        private static string SQL_AbsatzstatistikSubQuery = string.Join(" \n",
            string.Join($",\n",
                SQL_Select_StatistikSubBase,
                SQL_Select_Pzn(_pznColumnDict["Prod"])),
            SQL_FromBase_AbsatzstatistikSub(),
            string.Join("\n", SQL_Where_Base,
                SQL_Mandant("Prod"),
                @"AND Statistik.AVS_R_WAJO_SUM_EA = 'A'",
                SQL_Where_DateBetween("TO_DATE('01.'||SUBSTR(Statistik.AVS_R_WAJO_SUM_PERI_B,5)||'.'||SUBSTR(Statistik.AVS_R_WAJO_SUM_PERI_B,0,4), 'DD.MM.YYYY')"),
                SQL_Where_PznIn(_pznColumnDict["Prod"])));

        /// <summary>
        /// Order positions of heads with status 3 or 31 and FLAG_RS 0 whose zero-trimmed PZN
        /// followed by the GS1 code matches the regex in {0}; seqnum ranks the rows of each product
        /// and GS1 code by delivery date, newest first. Stock and both location names come from the
        /// product and article rows.
        /// </summary>
        private static string SQL_ChargenBestellungSubQuery = string.Join(" \n",
            string.Join($",\n",
                SQL_Select_ChargeBase(_gs1ColumnDict["BSA"]),
                "Kopf.AVS_BSA_K_DATUM_L AS Datum",
                SQL_Select_Lieferant,
                SQL_Select_Pzn(_pznColumnDict["Prod"]),
                "Prod.AVS_PROD_MENGE_LS AS Lagerstand",
                SQL_Select_Lagerort("Lager"),
                SQL_Select_Lagerort("Verkauf"),
                SQL_Select_SeqNum("Pos.AVS_PROD_ID || Pos.AVS_BSA_P_GS1_CODE", "Kopf.AVS_BSA_K_DATUM_L")),
            SQL_FromBase_ChargeBestellung(),
            string.Join("\n", SQL_Where_Base,
                SQL_Mandant("Prod"),
                "AND Kopf.Avs_Bsa_k_Flag_Status IN(3, 31)\r\n            AND Kopf.AVS_BSA_K_FLAG_RS = 0",
                SQL_Where_PznChargeLike(_pznColumnDict["Prod"], _gs1ColumnDict["BSA"])));

        /// <summary>
        /// Same shape for documents: Datum comes from the document head, LieferantName is NULL so
        /// the outer SQL_Select_RueckrufBase still finds the column, and there is no status filter.
        /// </summary>
        private static string SQL_ChargenBelegeSubQuery = string.Join(" \n",
            string.Join($",\n",
                SQL_Select_ChargeBase(_gs1ColumnDict["BEL"]),
                "Kopf.AVS_BEL_K_DATUM AS Datum",
                SQL_Select_Pzn(_pznColumnDict["Prod"]),
                "Prod.AVS_PROD_MENGE_LS AS Lagerstand",
                SQL_Select_Lagerort("Lager"),
                SQL_Select_Lagerort("Verkauf"),
                "NULL as LieferantName",
                SQL_Select_SeqNum("Pos.AVS_PROD_ID || Pos.AVS_BEL_P_GS1_CODE", "Kopf.AVS_BEL_K_DATUM")),
            SQL_FromBase_ChargeBelege(),
            string.Join("\n", SQL_Where_Base,
                SQL_Mandant("Prod"),
                SQL_Where_PznChargeLike(_pznColumnDict["Prod"], _gs1ColumnDict["BEL"])));

        /// <summary>
        /// Batch-free variant: GS1 is NULL, rows are ranked per product id only, and the PZN IN
        /// list replaces the regex; SQL_ProduktRueckrufBelegeSubQuery below does the same over
        /// documents.
        /// </summary>
        private static string SQL_ProduktRueckrufBestellungSubQuery = string.Join(" \n",
            string.Join($",\n",
                SQL_Select_ChargeBase("NULL"),
                "Kopf.AVS_BSA_K_DATUM_L AS Datum",
                SQL_Select_Lieferant,
                SQL_Select_Pzn(_pznColumnDict["Prod"]),
                "Prod.AVS_PROD_MENGE_LS AS Lagerstand",
                SQL_Select_Lagerort("Lager"),
                SQL_Select_Lagerort("Verkauf"),
                SQL_Select_SeqNum("Pos.AVS_PROD_ID", "Kopf.AVS_BSA_K_DATUM_L")),
            SQL_FromBase_ChargeBestellung(),
            string.Join("\n", SQL_Where_Base,
                SQL_Mandant("Prod"),
                "AND Kopf.Avs_Bsa_k_Flag_Status IN(3, 31)\r\n            AND Kopf.AVS_BSA_K_FLAG_RS = 0",
                SQL_Where_PznIn(_pznColumnDict["Prod"])));

        private static string SQL_ProduktRueckrufBelegeSubQuery = string.Join(" \n",
            string.Join($",\n",
                SQL_Select_ChargeBase("NULL"),
                "Kopf.AVS_BEL_K_DATUM AS Datum",
                SQL_Select_Pzn(_pznColumnDict["Prod"]),
                "Prod.AVS_PROD_MENGE_LS AS Lagerstand",
                SQL_Select_Lagerort("Lager"),
                SQL_Select_Lagerort("Verkauf"),
                "NULL as LieferantName",
                SQL_Select_SeqNum("Pos.AVS_PROD_ID", "Kopf.AVS_BEL_K_DATUM")),
            SQL_FromBase_ChargeBelege(),
            string.Join("\n", SQL_Where_Base,
                SQL_Mandant("Prod"),
                SQL_Where_PznIn(_pznColumnDict["Prod"])));

        /// <summary>
        /// Runs the article query and then the Arzneitaxe query for each batch of up to 400 PZNs
        /// and appends all rows to one list, so a PZN found in both tables appears twice and one
        /// found in neither is simply missing. An empty input runs no query but still opens the
        /// connection and resolves the mandant id.
        /// </summary>
        public List<JALRINIX.Contracts.ERP.Data.ArtikelDtoV2> FindArtikelByKey(List<JALRINIX.Contracts.ERP.Data.ArtikelKeyDtoV1> artikel)
        {
            var returnList = new List<JALRINIX.Contracts.ERP.Data.ArtikelDtoV2>();

            using (OdbcCommand cmd = new OdbcCommand())
            {
                cmd.Connection = GetConnection();
                // Added once and kept first, matching the mandant ? that precedes the {0} list in
                // each query; the batch values follow it.
                cmd.Parameters.Add("@mandantID", OdbcType.Int).Value = GetMandantId();

                foreach (var batch in artikel.Batch(400).ToList())
                {
                    var commandText = cmd.CMD_AddDynamicParameter(SQL_ArtikelstammQuery, batch.Select(x => x.PZN.ToString()).ToList(), OdbcType.NVarChar);
                    cmd.CMD_ChangeCommandTextAndExecute(commandText, DR_GetArtikelstamm, returnList);

                    commandText = cmd.CMD_AddDynamicParameter(SQL_EinwiegerQuery, batch.Select(x => x.PZN.ToString()).ToList(), OdbcType.NVarChar);
                    cmd.CMD_ChangeCommandTextAndExecute(commandText, DR_GetArtikelstamm, returnList);
                }
            }

            return returnList;
        }

        /// <summary>
        /// PZN arrives as text and int.Parse also drops its leading zeros; the numeric flags arrive
        /// as decimal.
        /// </summary>
        private static ArtikelDtoV2 DR_GetArtikelstamm(OdbcDataReader dr)
        {
            var returnObj = new ArtikelDtoV2()
            {
                PZN = int.Parse(dr.GetValue<string>("PZN")),
                Menge = dr.GetValue<string>("Menge"),
                Einheit = dr.GetValue<string>("Einheit"),
                Darreichungsform = dr.GetValue<string>("Darreichungsform"),
                Bezeichnung = dr.GetValue<string>("Bezeichnung"),
                Rezeptzeichen = dr.GetValue<string>("Rezeptzeichen")
            };

            // IsSG is set only when a Rezeptzeichen exists and otherwise keeps the DTO default;
            // the Arzneitaxe query produces SG from the SG alias S.
            if (!returnObj.Rezeptzeichen.IsNullOrEmpty())
            {
                returnObj.IsSG = returnObj.Rezeptzeichen.Equals("SG");
            }
            returnObj.Lagerstand = (int?)dr.GetValue<decimal?>("Lagerstand");
            // A NULL isFMD compares unequal to 1 and gives false; isVeterinaer is read as a
            // non-nullable decimal.
            returnObj.IsFMD = (dr.GetValue<decimal?>("isFMD") == 1);
            returnObj.IsVeterinaer = (dr.GetValue<decimal>("isVeterinaer") == 1);

            return returnObj;
        }

        public OperationSupportedEnum FindArtikelByKey_IsSupported() => OperationSupportedEnum.Yes;

        /// <summary>
        /// Works in three passes. First, keys with a Charge are matched in batches of 10 against
        /// the newest order row and the newest document row per product and GS1 code. Second, each
        /// PZN found with a charge, plus each requested key without a Charge, is looked up in
        /// batches of 50 without batch filter for stock, locations and latest dates. Third, each
        /// requested key missing from the results gets an entry with an empty location list.
        /// </summary>
        public List<JALRINIX.Contracts.ERP.Data.InventoryInfoDtoV1> InventoryInfoForArtikel(List<ArtikelChargeKeyDtoV1> infosFor)
        {
            var returnList = new List<InventoryInfoDtoV1>();
            var returnBatch = new List<InventoryInfoDtoV1>();

            using (OdbcCommand cmd = new OdbcCommand())
            {
                cmd.Connection = GetConnection();
                cmd.Parameters.Add("@mandantID", OdbcType.Int).Value = GetMandantId();

                // Die Charge ist nur in AVSPROD.AVS_BSA_P und AVS_BEL_P gespeichert. 
                // Charge aus GS1Code extrahieren und PZN zuordnen

                var (nullCharge, hasCharge) = infosFor.SplitBy(x => x.Charge == null);
                // Batches of 10 keep each regex to at most ten alternatives.
                foreach (var batch in hasCharge.Batch(10).ToList())
                {
                    // Each tuple is (PZN text, Charge). Going by the template and separator passed
                    // below, PZN 123 with Charge AB1 becomes ^123.*;AB1;.* and several tuples are
                    // joined with |, so REGEXP_LIKE accepts a row whose zero-trimmed PZN plus GS1
                    // code starts with the PZN and holds the charge between semicolons.
                    var aInfos = batch.SelectTuple(pzn => pzn.PZN.ToString(), charge => charge.Charge).ToList();
                    // da die like Abfrage mit ? in der subquery nicht funktioniert hier das regex aus 1. Parameter || '|' || 2. Parameter.
                    var commandText = cmd.CMD_AddDynamicTupleParameter(SQL_ChargenBestellungQuery, aInfos, OdbcType.NVarChar, OdbcType.NVarChar, "'^'||?||'.*;'||?||';.*'", "||'|'||");
                    cmd.CommandText = commandText;
                    cmd.Prepare();
                    using (OdbcDataReader dr = cmd.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            // The mapper gets all charged keys, not only this batch, and picks
                            // from them every requested charge of the row's PZN.
                            DR_GetInventoryInfo(dr, hasCharge.ToList(), returnBatch);
                        }
                    }
                    if (returnBatch.Count > 0)
                    {
                        // Groups by Artikel and keeps the entry with the newest LetzterBezug of
                        // each group before the document rows are merged in.
                        returnBatch = returnBatch.GroupBy(x => x.Artikel).Select(y => y.OrderByDescending(z => z.LetzterBezug).First()).ToList();
                    }
                    commandText = cmd.CMD_AddDynamicTupleParameter(SQL_ChargenBelegeQuery, aInfos, OdbcType.NVarChar, OdbcType.NVarChar, "'^'||?||'.*;'||?||';.*'", "||'|'||");
                    cmd.CommandText = commandText;
                    cmd.Prepare();
                    using (OdbcDataReader dr = cmd.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            // Document rows only raise LetzteBewegung of an existing entry or add
                            // a new entry without LetzterBezug.
                            DR_GetChargeLetzteBewegung(dr, hasCharge.ToList(), returnBatch);
                        }
                    }
                    if (returnBatch.Count > 0)
                    {
                        // The batch results move to returnList and returnBatch is emptied for the
                        // next batch.
                        returnList.AddRange(returnBatch.GroupBy(x => x.Artikel).Select(y => y.OrderByDescending(z => z.LetzterBezug).First()));
                        returnBatch.Clear();
                    }
                }
                // 2. Produktrückruf
                var newHasCharge = returnList.Where(s => s.Artikel.Charge != null && !returnList.Any(y => y.Artikel.PZN == s.Artikel.PZN && y.Artikel.Charge == null))
                    .GroupBy(x => x.Artikel.PZN).Select(s => new ArtikelChargeKeyDtoV1() { PZN = s.FirstOrDefault().Artikel.PZN }).Concat(nullCharge).ToList();

                // newHasCharge holds one charge-less key per PZN that the first pass found with a
                // charge, followed by the requested keys that had no Charge. Because none of these
                // keys carries a charge, the mappers below book every row under (PZN, null) and
                // fill Lagerstand and Lagerorte, so a PZN requested with a charge ends up with a
                // charged and a charge-less entry.
                foreach (var batch in newHasCharge.Batch(50).ToList())
                {
                    var aInfos = batch.Select(x => x.PZN.ToString()).ToList();
                    var commandText = cmd.CMD_AddDynamicParameter(SQL_ProduktRueckrufBestellungQuery, aInfos, OdbcType.NVarChar);
                    cmd.CommandText = commandText;
                    cmd.Prepare();
                    using (OdbcDataReader dr = cmd.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            DR_GetInventoryInfo(dr, newHasCharge, returnList);
                        }
                    }

                    commandText = cmd.CMD_AddDynamicParameter(SQL_ProduktRueckrufBelegeQuery, aInfos, OdbcType.NVarChar);
                    cmd.CommandText = commandText;
                    cmd.Prepare();
                    using (OdbcDataReader dr = cmd.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            DR_GetChargeLetzteBewegung(dr, newHasCharge, returnList);
                        }
                    }
                }

                // 3. Alle nicht gefunden
                var returnHashSet = returnList.Select(x => x.Artikel).ToImmutableHashSet();
                // Requested keys not among the result keys, including charged keys with no
                // matching GS1 row, are added with an empty location list and no dates.
                var noChargeFound = infosFor.Where(x => !returnHashSet.Contains(x)).ToList();
                returnList.AddRange(noChargeFound.Select(x => new InventoryInfoDtoV1()
                {
                    Artikel = x,
                    Lagerorte = new List<string>()
                }));
            }
            return returnList;
        }

        /// <summary>
        /// Merges one order row into returnList. When every key in infosFor has a Charge, the row
        /// is booked under each requested charge of its PZN whose text occurs in the GS1 code;
        /// otherwise it is booked once under the PZN without charge.
        /// </summary>
        private static void DR_GetInventoryInfo(OdbcDataReader dr, List<ArtikelChargeKeyDtoV1> infosFor, List<InventoryInfoDtoV1> returnList)
        {
            var pzn = int.Parse(dr.GetValue<string>("PZN"));
            if (infosFor.All(x => x.Charge != null))
            {
                var gs1 = dr.GetValue<string>("GS1");
                // Contains is a substring test: a GS1 code holding AB1 matches both a requested
                // Charge AB1 and a requested Charge AB.
                foreach (var nummern in infosFor.Where(x => x.PZN == pzn && gs1.Contains(x.Charge)).ToList())
                {
                    DR_GetInventoryInfo(pzn, nummern.Charge);
                }
            }
            else
            {
                DR_GetInventoryInfo(pzn, null);
            }

            void DR_GetInventoryInfo(int pznParam, string chargeParam)
            {
                // An existing entry for the key is updated in place; otherwise the filled object
                // is appended at the end.
                var letzteBewegung = dr.GetValue<DateTime>("Datum");
                var current = returnList.Find(x => x.Artikel == new ArtikelChargeKeyDtoV1 { PZN = pznParam, Charge = chargeParam });
                var newInfo = current ?? new InventoryInfoDtoV1();
                newInfo.Artikel = new ArtikelChargeKeyDtoV1 { PZN = pznParam, Charge = chargeParam };
                // Max over nullable DateTime skips nulls, so without an earlier entry the row's
                // date is taken, and otherwise the later of the two wins.
                newInfo.LetzterBezug = new DateTime?[] { letzteBewegung, current?.LetzterBezug }.Max();
                newInfo.LetzterLieferant = dr.GetValue<string>("LieferantName");
                newInfo.LetzteBewegung = new DateTime?[] { letzteBewegung, current?.LetzteBewegung }.Max();
                // Stock and locations come from the product and article rows, not from a batch, so
                // they are filled only for charge-less keys; Lagerort A1 with an empty Verkaufort
                // gives the list [A1].
                if (chargeParam.IsNullOrEmpty())
                {
                    newInfo.Lagerstand = (int?)dr.GetValue<decimal?>("Lagerstand");
                    newInfo.Lagerorte = new List<string>() { dr.GetValue<string>("Lagerort"), dr.GetValue<string>("Verkaufort") }.Where(x => !String.IsNullOrWhiteSpace(x)).ToList();
                }
                if (current == null)
                {
                    returnList.Add(newInfo);
                }
            }
        }

        /// <summary>
        /// Merges one document row like DR_GetInventoryInfo, but only dates change on existing
        /// entries: a new key gets LetzteBewegung, plus stock and locations when it has no charge,
        /// and an existing key has its LetzteBewegung raised to the later date. LetzterBezug and
        /// LetzterLieferant are not set here.
        /// </summary>
        private static void DR_GetChargeLetzteBewegung(OdbcDataReader dr, List<ArtikelChargeKeyDtoV1> infosFor, List<InventoryInfoDtoV1> returnList)
        {
            var pzn = int.Parse(dr.GetValue<string>("PZN"));
            if (infosFor.All(x => x.Charge != null))
            {
                var gs1 = dr.GetValue<string>("GS1");
                foreach (var nummern in infosFor.Where(x => x.PZN == pzn && gs1.Contains(x.Charge)).ToList())
                {
                    DR_GetChargeLetzteBewegung(pzn, nummern.Charge);
                }
            }
            else
            {
                DR_GetChargeLetzteBewegung(pzn, null);
            }

            void DR_GetChargeLetzteBewegung(int pznParam, string chargeParam)
            {
                var current = returnList.Find(x => x.Artikel.PZN == pznParam && x.Artikel.Charge == chargeParam);

                if (current == null)
                {
                    var newInfo = new InventoryInfoDtoV1();
                    newInfo.Artikel = new ArtikelChargeKeyDtoV1 { PZN = pznParam, Charge = chargeParam };
                    newInfo.LetzteBewegung = dr.GetValue<DateTime>("Datum");
                    if (chargeParam.IsNullOrEmpty())
                    {
                        newInfo.Lagerstand = (int?)dr.GetValue<decimal?>("Lagerstand");
                        newInfo.Lagerorte = new List<string>() { dr.GetValue<string>("Lagerort"), dr.GetValue<string>("Verkaufort") }.Where(x => !String.IsNullOrWhiteSpace(x)).ToList();
                    }
                    returnList.Add(newInfo);
                }
                else
                {
                    current.LetzteBewegung = new DateTime?[] { dr.GetValue<DateTime>("Datum"), current.LetzteBewegung }.Max();
                }
            }
        }

        public OperationSupportedEnum InventoryInfoForArtikel_IsSupported() => OperationSupportedEnum.Yes;

        /// <summary>
        /// The three parameters are added in the order their markers occur in the sub-query,
        /// mandant then start and end of the BETWEEN, ahead of each batch's PZN list; ODBC binds by
        /// position, not by the names given here.
        /// </summary>
        public Dictionary<(int ArtikelKey, int Jahr), AbsatzstatistikPoco> GetAbsatzstatistik(List<ArtikelKeyDtoV1> artikel, DateTime startDatum, DateTime endDatum)
        {
            var returnDict = new Dictionary<(int, int), AbsatzstatistikPoco>();

            using (OdbcCommand cmd = new OdbcCommand())
            {
                cmd.Connection = GetConnection();
                cmd.Parameters.Add("@mandantID", OdbcType.Int).Value = GetMandantId();
                cmd.Parameters.Add("@startDate", OdbcType.DateTime).Value = startDatum;
                cmd.Parameters.Add("@endDate", OdbcType.DateTime).Value = endDatum;

                foreach (var batch in artikel.Batch(400).ToList())
                {
                    var commandText = cmd.CMD_AddDynamicParameter(SQL_AbsatzstatistikQuery, batch.Select(x => x.PZN.ToString()).ToList(), OdbcType.NVarChar);
                    cmd.CommandText = commandText;
                    cmd.Prepare();
                    using (OdbcDataReader dr = cmd.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            var absatz = DR_GetAbsatzstatistik(dr);
                            // Dictionary.Add throws on a repeated (PZN, Jahr); the GROUP BY keeps
                            // each pair unique within one query.
                            returnDict.Add((absatz.PZN, absatz.Jahr), absatz);
                        }
                    }
                }
            }
            return returnDict;
        }

        /// <summary>
        /// Months without any row come back NULL from the pivot, and getMonat turns a 0 into null
        /// as well, so both read as no value.
        /// </summary>
        private static AbsatzstatistikPoco DR_GetAbsatzstatistik(OdbcDataReader dr)
        {
            int? getMonat(string key)
            {
                int? monat = (int?)dr.GetValue<decimal?>(key);
                return (monat == 0) ? null : monat;
            }
            return (new AbsatzstatistikPoco()
            {
                PZN = int.Parse(dr.GetValue<string>("PZN")),
                Jahr = int.Parse(dr.GetValue<string>("Jahr")),
                Monat01 = getMonat("Monat01"),
                Monat02 = getMonat("Monat02"),
                Monat03 = getMonat("Monat03"),
                Monat04 = getMonat("Monat04"),
                Monat05 = getMonat("Monat05"),
                Monat06 = getMonat("Monat06"),
                Monat07 = getMonat("Monat07"),
                Monat08 = getMonat("Monat08"),
                Monat09 = getMonat("Monat09"),
                Monat10 = getMonat("Monat10"),
                Monat11 = getMonat("Monat11"),
                Monat12 = getMonat("Monat12")
            });
        }

        /// <summary>
        /// Codes of the LieferantDirektGross column as read by DR_GetWareneingang; only 0 counts as
        /// a direct order.
        /// </summary>
        private enum LieferantKategorie
        {
            Direktlieferant = 0,
            Grosshaendler = 1,
        }

        /// <summary>
        /// Builds a head from a position row, so each position row yields its own head object
        /// carrying the same head values.
        /// </summary>
        private static WareneingangPoco DR_GetWareneingang(OdbcDataReader dr)
        {
            WareneingangPoco returnWareneingang = new WareneingangPoco();
            // Vorgangsnummer is a numeric head id for receipts but the text WAFO for backlog rows,
            // so the runtime type decides how it is read; a NULL arrives as DBNull and leaves the
            // field unset.
            var vorgangsNrtype = dr["Vorgangsnummer"].GetType();
            if(vorgangsNrtype.Equals(typeof(decimal)))
                returnWareneingang.Vorgangsnummer = dr.GetValue<decimal>("Vorgangsnummer").ToString();
            else if(vorgangsNrtype.Equals(typeof(string)))
                returnWareneingang.Vorgangsnummer = dr.GetValue<string>("Vorgangsnummer");

            returnWareneingang.DatumErstellt = dr.GetValue<DateTime>("DatumErstellt");
            returnWareneingang.WawiBearbeitetAm = dr.GetValue<DateTime>("WawiBearbeitetAm");
            // A supplier without IDF falls back to the IDF stored for the mandant, read through
            // GetGlobalIDF.
            returnWareneingang.IDF = dr.GetValue<string>("IDF") ?? GetGlobalIDF();
            returnWareneingang.GHKennung = dr.GetValue<string>("GHKennung");
            returnWareneingang.Menge = (int)dr.GetValue<decimal>("GesMenge");
            returnWareneingang.Wert = dr.GetValue<decimal>("GesWert");
            // The decimal code passes through int to the enum: 0 gives true, 1 gives false.
            returnWareneingang.IstDirektbestellung = ((LieferantKategorie)(int)dr.GetValue<decimal>("LieferantDirektGross")).Equals(LieferantKategorie.Direktlieferant);
            return returnWareneingang;
        }

        /// <summary>
        /// Wraps a position row together with its own head; WertAep and WertKonditioniert both take
        /// the Wert column.
        /// </summary>
        private static WareneingangPositionPoco DR_GetWareneingangsPosition(OdbcDataReader dr)
        {
            WareneingangPositionPoco returnWareneingang = new WareneingangPositionPoco()
            {
                Kopf = DR_GetWareneingang(dr),
                PosNr = (int)dr.GetValue<decimal>("PosNr"),
                PZN = int.Parse(dr.GetValue<string>("PZN")),
                Bezeichnung = dr.GetValue<string>("Bezeichnung"),
                Menge = (int)dr.GetValue<decimal>("Menge"),
                NaturalrabattMenge = (int)dr.GetValue<decimal>("NaturalrabattMenge"),
                Wert = decimal.MinusOne,
                WertAep = dr.GetValue<decimal>("Wert"),
                WertKonditioniert = dr.GetValue<decimal>("Wert"),
                NettoPreis = dr.GetValue<decimal>("NettoPreis"),
                MWSt = (MWStEnum)(int)dr.GetValue<decimal>("MWSt")
            };
            return returnWareneingang;
        }

        /// <summary>
        /// Maps rows of SQL_BestellungQuery and SQL_SonderformBestellungenQuery: Typ comes from
        /// their DECODE columns as 0 or 3 for orders and 2 or 0 for special forms, and
        /// Vorgangsnummer is read by runtime type, numeric for orders and WAFO or SOFORT for
        /// special forms.
        /// </summary>
        private static AktionenBestellInfoPoco DR_GetAktionenBestellInfo(OdbcDataReader dr)
        {
            AktionenBestellInfoPoco returnBestellInfo = new AktionenBestellInfoPoco();
            returnBestellInfo.Typ = (AktionenBestellInfoTyp)(int)dr.GetValue<decimal>("Typ");
            var vorgangsNrtype = dr["Vorgangsnummer"].GetType();
            if (vorgangsNrtype.Equals(typeof(decimal)))
                returnBestellInfo.Vorgangsnummer = dr.GetValue<decimal>("Vorgangsnummer").ToString();
            else if (vorgangsNrtype.Equals(typeof(string)))
                returnBestellInfo.Vorgangsnummer = dr.GetValue<string>("Vorgangsnummer");

            returnBestellInfo.VorgangsPosNr = (int)dr.GetValue<decimal>("VorgangsPosNr");
            returnBestellInfo.BestellZeitpunkt = dr.GetValue<DateTime>("BestellZeitpunkt");
            returnBestellInfo.IDF = dr.GetValue<string>("IDF") ?? GetGlobalIDF();
            returnBestellInfo.GHKennung = dr.GetValue<string>("GHKennung");
            returnBestellInfo.LieferantName = dr.GetValue<string>("LieferantName");
            returnBestellInfo.PZN = int.Parse(dr.GetValue<string>("PZN"));
            returnBestellInfo.Menge = (int)dr.GetValue<decimal>("Menge");
            returnBestellInfo.Wert = dr.GetValue<decimal>("Wert");
            return returnBestellInfo;
        }

        /// <summary>
        /// Kunde arrives either cut right after its first carriage return or whole, so TrimEnd
        /// removes that trailing carriage return: a name followed by a carriage return and a second
        /// line gives just the name. PZN stays a string with leading zeros removed, so 0123456
        /// becomes 123456.
        /// </summary>
        private static ArtikelNachfragePoco DR_GetAbholer(OdbcDataReader dr)
        {
            ArtikelNachfragePoco returnNachfrage = new ArtikelNachfragePoco()
            {
                Datum = dr.GetValue<DateTime>("Datum"),
                Menge = (int)dr.GetValue<decimal>("Menge"),
                Kunde = dr.GetValue<string>("Kunde").TrimEnd('\r'),
                Bemerkung = dr.GetValue<string>("Bemerkung"),
                Kopf = new RueckstandKopfPoco() { PZN = dr.GetValue<string>("PZN").TrimStart('0') }
            };
            return returnNachfrage;
        }

        /// <summary>
        /// Reads all matching positions in one query, then builds heads by grouping on
        /// Vorgangsnummer, IDF and GHKennung and attaches to each head the positions that share
        /// those three values.
        /// </summary>
        public List<WareneingangPoco> GetWareneingaengeModifiedSince(DateTime since)
        {
            var wareneingaenge = new List<WareneingangPoco>();
            var wePositionen = new List<WareneingangPositionPoco>();
            using (OdbcCommand cmd = new OdbcCommand())
            {
                cmd.Connection = GetConnection();
                cmd.Parameters.Add("@mandantID", OdbcType.Int).Value = GetMandantId();
                // Only the date part is bound, so positions delivered at any time on the since day
                // are included.
                cmd.Parameters.Add("@since", OdbcType.DateTime).Value = since.Date;

                cmd.CMD_ChangeCommandTextAndExecute(SQL_WareneingaengeQuery, DR_GetWareneingangsPosition, wePositionen);
                // Each head is the Kopf object of its group's first position; the other positions
                // keep their own Kopf objects with equal values.
                wareneingaenge = wePositionen.GroupBy(x => new { x.Kopf.Vorgangsnummer, x.Kopf.IDF, x.Kopf.GHKennung }).Select(y => y.First().Kopf).ToList();

                foreach (var we in wareneingaenge)
                {
                    // GHKennung is compared with the string == operator, so a NULL code matches
                    // another NULL code.
                    we.Positionen = wePositionen.Where(y => y.Kopf.Vorgangsnummer.Equals(we.Vorgangsnummer) && y.Kopf.IDF.Equals(we.IDF) && y.Kopf.GHKennung == we.GHKennung).ToList();
                }
            }
            return wareneingaenge;
        }

        /// <summary>
        /// Same grouping as GetWareneingaengeModifiedSince, but rows without GHKennung are dropped
        /// first; since every backlog row has the Vorgangsnummer WAFO, one head results per IDF and
        /// GHKennung.
        /// </summary>
        public List<WareneingangPoco> GetRueckstaende()
        {
            var rueckstandeList = new List<WareneingangPoco>();
            var rsPositionen = new List<WareneingangPositionPoco>();
            using (OdbcCommand cmd = new OdbcCommand())
            {
                cmd.Connection = GetConnection();
                cmd.Parameters.Add("@mandantID", OdbcType.Int).Value = GetMandantId();

                cmd.CMD_ChangeCommandTextAndExecute(SQL_RueckstandeQuery, DR_GetWareneingangsPosition, rsPositionen);
                rueckstandeList = rsPositionen.Where(x => !x.Kopf.GHKennung.IsNullOrEmpty()).GroupBy(x => new { x.Kopf.Vorgangsnummer, x.Kopf.IDF, x.Kopf.GHKennung }).Select(y => y.First().Kopf).ToList();

                foreach (var rs in rueckstandeList)
                {
                    rs.Positionen = rsPositionen.Where(y => y.Kopf.Vorgangsnummer.Equals(rs.Vorgangsnummer) && y.Kopf.IDF.Equals(rs.IDF) && !y.Kopf.GHKennung.IsNullOrEmpty() && y.Kopf.GHKennung.Equals(rs.GHKennung)).ToList();
                }
            }
            return rueckstandeList;
        }

        public OperationSupportedEnum GetRueckstaende_IsSupported() => OperationSupportedEnum.Yes;

        public OperationSupportedEnum UpdateRueckstandCreateOrder_IsSupported() => OperationSupportedEnum.Yes;

        public bool CreateOrderForRueckstand_IsBatchModeRequired() => true;

        public bool UpdateRueckstand_IsBatchModeRequired() => true;

        /// <summary>
        /// Turns the backlog entries into a CSV export on a new agenda entry of kind
        /// DirektbestellungBearbeiten.
        /// </summary>
        public void CreateOrderForRueckstand(IList<RueckstandEntryDtoV1> createOrder, IList<AgendaPoco> agendaPositions, string erpUserId)
        {
            CreateOrder(createOrder, agendaPositions, AgendaArt.DirektbestellungBearbeiten);
        }

        /// <summary>
        /// Same export as the overload above, agenda kind DirektbestellungBearbeiten.
        /// </summary>
        public void CreateOrderForRueckstand(IList<RueckstandEntryDtoV1> createOrder, IList<AgendaPoco> agendaPositions, string erpUserId, string positionsNotiz)
        {
            CreateOrder(createOrder, agendaPositions, AgendaArt.DirektbestellungBearbeiten);
        }

        public OperationSupportedEnum UpdateRueckstand_IsSupported() => OperationSupportedEnum.No_NotByThisKind;

        /// <summary>
        /// Appends the pending requests of each 400-PZN batch to one list; the mandant parameter
        /// added first precedes every batch's values.
        /// </summary>
        public List<ArtikelNachfragePoco> OffeneArtikelNachfragenFor(List<ArtikelKeyDtoV1> artikel)
        {
            List<ArtikelNachfragePoco> returnNachfragen = new List<ArtikelNachfragePoco>();
            var einstellungen = _einstellungenService.GetEinstellungen();

            using (OdbcCommand cmd = new OdbcCommand())
            {
                cmd.Connection = GetConnection();
                cmd.Parameters.Add("@mandantID", OdbcType.Int).Value = GetMandantId();

                foreach (var batch in artikel.Batch(400))
                {
                    var commandText = cmd.CMD_AddDynamicParameter(SQL_AbholerQuery, batch.Select(x => x.PZN.ToString()).ToList(), OdbcType.NVarChar);
                    cmd.CMD_ChangeCommandTextAndExecute(commandText, DR_GetAbholer, returnNachfragen);
                }
            }
            return returnNachfragen;
        }

        public OperationSupportedEnum OffeneArtikelNachfragenFor_IsSupported() => OperationSupportedEnum.Yes;

        /// <summary>
        /// Runs, per batch of 400, the order query and then the special-form query with the same
        /// mandant, start and end parameters, so within each batch order rows come before
        /// special-form rows. Passing false leaves out the FLAG_A filters.
        /// </summary>
        public List<AktionenBestellInfoPoco> GetBestellInfo(List<ArtikelKeyDtoV1> artikel, DateTime startDatum, DateTime endDatum)
        {
            var bestellungen = new List<AktionenBestellInfoPoco>();

            using (OdbcCommand cmd = new OdbcCommand())
            {
                cmd.Connection = GetConnection();
                cmd.Parameters.Add("@mandantID", OdbcType.Int).Value = GetMandantId();
                cmd.Parameters.Add("@startDate", OdbcType.DateTime).Value = startDatum;
                cmd.Parameters.Add("@endDate", OdbcType.DateTime).Value = endDatum;

                foreach (var batch in artikel.Batch(400).ToList())
                {
                    var commandText = cmd.CMD_AddDynamicParameter(SQL_BestellungQuery(false), batch.Select(x => x.PZN.ToString()).ToList(), OdbcType.NVarChar);
                    cmd.CMD_ChangeCommandTextAndExecute(commandText, DR_GetAktionenBestellInfo, bestellungen);

                    commandText = cmd.CMD_AddDynamicParameter(SQL_SonderformBestellungenQuery(false), batch.Select(x => x.PZN.ToString()).ToList(), OdbcType.NVarChar);
                    cmd.CMD_ChangeCommandTextAndExecute(commandText, DR_GetAktionenBestellInfo, bestellungen);
                }
            }
            return bestellungen;
        }

        public OperationSupportedEnum AktionsInfos_IsSupported() => OperationSupportedEnum.Yes;

        /// <summary>
        /// Writes a header line and then one line per entry in input order with the PZN padded to
        /// seven digits: PZN 123456 with Menge 5 gives 0123456;5. AppendLine ends each line with
        /// Environment.NewLine.
        /// </summary>
        private string CreateCSVBestellungenExport<T>(IList<T> bestellungen)
        {
            var exportList = AVSBestellExport.Convert<T>(bestellungen);
            StringBuilder exportContent = new StringBuilder();
            exportContent.AppendLine("Pharmazentralnummer;Menge");
            foreach (var bestellung in exportList)
            {
                exportContent.AppendLine(String.Join(";", bestellung.PZN.ToString().PadLeft(7, '0'), bestellung.Menge));
            }
            return exportContent.ToString();
        }

        /// <summary>
        /// Needs at least one agenda position, because the archive node and creating user come from
        /// the last one. The agenda insert and the document attachment run inside the transaction
        /// begun here, which is rolled back and the error rethrown on any failure.
        /// </summary>
        private void CreateOrder<T>(IList<T> bestellungen, IList<AgendaPoco> agendaPositions, AgendaArt agendaArt)
        {
            var einstellungen = _einstellungenService.GetEinstellungen();
            var agendaTage = einstellungen.AgendaTage;
            // This year's document database is made before the transaction: spCreateDokDB and
            // spUpdateDokDB run on connections of their own and would wait for the transaction's
            // locks (it writes the agenda row and reads DokumentDBInfo).
            ElroZo.DocumentStoreConnector.Instance.CreateOrUpdateDokDB(ElroZo.DocumentStoreConnector.Instance, DateTime.Now.Year, _dokumentDBInfoDao);

            try
            {
                _txManager.BeginTransaction(IsolationLevel.RepeatableRead);
                DateTime now = DateTime.Now;
                // The due date is AgendaTage days after now, three days later when AgendaTage is
                // 3.
                DateTime termin = now.AddDays(agendaTage);

                String fileContent = CreateCSVBestellungenExport(bestellungen);
                // ASCII encoding turns characters outside ASCII into question marks; the CSV holds
                // only the ASCII header, digits and semicolons.
                byte[] fileByteArray = new ASCIIEncoding().GetBytes(fileContent);

                // A null AngelegtVon on the last position falls back to the login service's WaWi
                // user below.
                UserPoco user = agendaPositions.Last().AngelegtVon;

                AgendaPoco currentAgenda = new AgendaPoco()
                {
                    ArchiveNode = agendaPositions.Last().ArchiveNode,
                    Datum = now,
                    AngelegtVon = user ?? this._loginService.GetWawiUser(),
                    Art = agendaArt,
                    Termin = termin,
                    Aufgabe = "Dateiexport mit den Bestellungen für Import im WaWi-System erstellen."
                };
                currentAgenda.Status = currentAgenda.Status.ChangeToCanGenerallyExecuteAction().ChangeToCanExecuteAction();
                _agendaDao.Insert(currentAgenda);
                // The CSV bytes are attached to the new agenda entry under the type code BST.
                _documentHelperService.AddDocumentFromMemoryStream(fileByteArray, "BST", currentAgenda, false, null);

                _txManager.CommitTransaction();
            }
            catch
            {
                // Rollback and then a bare throw keep the original exception and stack for the
                // caller.
                _txManager.RollbackTransaction();
                throw;
            }
        }

        /// <summary>
        /// Same export path as the backlog orders with agenda kind DatenexportBestellInfo;
        /// BestellInfoDtoV1 must offer PZN and Menge properties that unbox to int for
        /// AVSBestellExport.Convert.
        /// </summary>
        public void CreateOrderForAktionen(IList<BestellInfoDtoV1> createOrder, IList<AgendaPoco> agendaPositions, string erpUserId, string positionsNotiz)
        {
            CreateOrder(createOrder, agendaPositions, AgendaArt.DatenexportBestellInfo);
        }
        public OperationSupportedEnum CreateOrderForAktionen_IsSupported() => OperationSupportedEnum.Yes;
    }
}
