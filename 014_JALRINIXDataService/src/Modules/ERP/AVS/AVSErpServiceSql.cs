/*
 * Holds the SQL fragments the AVSErpService queries are assembled from: constant select lists,
 * join chains and small builder methods that splice column or alias names into text. Every WHERE
 * starts with a constant true condition so that each filter can begin with AND, and filters on
 * values use positional ? markers or a literal {0} for lists. Fragments refer to fixed table
 * aliases such as Prod, Pos, Kopf, Artikel and Lieferant, so a fragment only works together with
 * join chains that define the aliases it names.
 */
using System;
using System.Linq;

namespace JALRINIX.DataService.Modules.ERP.AVS
{
    partial class AVSErpService
    {
        /// <summary>
        /// Constant true condition, so every appended filter such as AND Prod.CSD_MANDT_ID = ? can
        /// start with AND whichever comes first.
        /// </summary>
        private const string SQL_Where_Base = @"WHERE 1=1";

        /// <summary>
        /// isVeterinaer is 1 when the Kassen alias starts with V, and isFMD is the Rezept FLAG_RP
        /// value, NULL when no Rezept row joins.
        /// </summary>
        private const string SQL_Select_ArtikelstammBase = @"SELECT
      Rezept.AVS_RZ_A_ALIAS AS Rezeptzeichen,
      '#!§$' AS Darreichungsform,
      Rezept.AVS_RZ_A_FLAG_RP AS isFMD,
      DECODE(SUBSTR(Kassen.AVS_KAZ_A_ALIAS,1,1), 'V', 1, 0) AS isVeterinaer";

        /// <summary>
        /// Maps the SG aliases P, S and 3 to PV, SG and 3 and uses the Rezept alias only when SG is
        /// NULL; any other SG alias yields NULL. isFMD is always 0 for these rows.
        /// </summary>
        private const string SQL_Select_EinwiegerBase = @"SELECT
      DECODE(SG.AVS_SGK_T_ALIAS, 'P', 'PV'
						 , 'S', 'SG'
						 , '3', '3'
						 , NULL, Rezept.AVS_RPB_T_ALIAS) AS Rezeptzeichen,
      '#!§$' AS Darreichungsform,
      0 AS isFMD,
      Arzneitaxe.AVS_AT_FLAG_HV AS isVeterinaer";

        /// <summary>
        /// Pivot over the sub-query rows: for each PZN and year, MAX(DECODE(Monat, '01', Menge))
        /// picks the quantity of month 01 and stays NULL when that month has no row.
        /// </summary>
        private const string SQL_Select_StatistikBase = @"SELECT
      PZN, Jahr,
      MAX(DECODE(Monat, '01', Menge)) AS Monat01, 
      MAX(DECODE(Monat, '02', Menge)) AS Monat02,
      MAX(DECODE(Monat, '03', Menge)) AS Monat03,
      MAX(DECODE(Monat, '04', Menge)) AS Monat04,
      MAX(DECODE(Monat, '05', Menge)) AS Monat05,
      MAX(DECODE(Monat, '06', Menge)) AS Monat06,
      MAX(DECODE(Monat, '07', Menge)) AS Monat07,
      MAX(DECODE(Monat, '08', Menge)) AS Monat08,
      MAX(DECODE(Monat, '09', Menge)) AS Monat09,
      MAX(DECODE(Monat, '10', Menge)) AS Monat10,
      MAX(DECODE(Monat, '11', Menge)) AS Monat11,
      MAX(DECODE(Monat, '12', Menge)) AS Monat12";

        /// <summary>
        /// Oracle treats SUBSTR from position 0 as from 1, so Jahr is the first four characters of
        /// the period and Monat everything from the fifth; ABS turns negative quantities positive.
        /// </summary>
        private const string SQL_Select_StatistikSubBase = @"SELECT
      SUBSTR(Statistik.AVS_R_WAJO_SUM_PERI_B,0,4) AS Jahr,
      SUBSTR(Statistik.AVS_R_WAJO_SUM_PERI_B,5) AS Monat,
      ABS(Statistik.AVS_R_WAJO_SUM_MENGE) AS Menge";

        /// <summary>
        /// Column names the outer batch and recall queries take from their sub-queries, so each of
        /// those sub-queries must alias exactly these; SQL_Select_Lagerort("Lager") for example
        /// yields Lagerort.
        /// </summary>
        private const string SQL_Select_RueckrufBase = @"SELECT PZN, Datum, LieferantName, Lagerstand, Lagerort, Verkaufort, GS1";

        private const string SQL_Select_Lagerstand = "Prod.AVS_PROD_MENGE_LS AS Lagerstand";

        /// <summary>
        /// Starts at Prod joined to Artikel, then package, unit, prescription and Kassen rows; the
        /// last two are LEFT joins, so articles without them remain.
        /// </summary>
        private static string SQL_FromBase_Artikelstamm() => $"FROM {SQL_FromJoin_ArtProd} {SQL_FromJoin_Packung} {SQL_FromJoin_Einheit} {SQL_FromJoin_Rezept} {SQL_FromJoin_Kassen}";
        private static string SQL_FromBase_Einw_Artikelstamm() => $"FROM {SQL_FromJoin_Einw_TaxeProd} {SQL_FromJoin_Einw_Einheit} {SQL_FromJoin_Einw_Rezept} {SQL_FromJoin_Einw_Sg}";

        /// <summary>
        /// Prod rows with FLAG_TABLE 1 or 5 point to AVS_ART through AVS_PROD_TABLE_ID;
        /// SQL_FromJoin_Art below is the same join without the leading Prod table, for chains that
        /// already start with Prod.
        /// </summary>
        private const string SQL_FromJoin_ArtProd =
            @"AVS_PROD Prod INNER JOIN AVS_ART Artikel
      ON Artikel.CSD_MANDT_ID = Prod.CSD_MANDT_ID AND Artikel.AVS_ART_ID = Prod.AVS_PROD_TABLE_ID AND Prod.AVS_PROD_FLAG_TABLE IN (1,5)";

        private const string SQL_FromJoin_Art =
            @"INNER JOIN AVS_ART Artikel
      ON Artikel.CSD_MANDT_ID = Prod.CSD_MANDT_ID AND Artikel.AVS_ART_ID = Prod.AVS_PROD_TABLE_ID AND Prod.AVS_PROD_FLAG_TABLE IN (1,5)";
        private const string SQL_FromJoin_Packung =
            @"INNER JOIN AVS_PG_A Packung 
      ON Artikel.CSD_MANDT_ID = Packung.CSD_MANDT_ID AND Artikel.AVS_PG_A_ID = Packung.AVS_PG_A_ID";

        private const string SQL_FromJoin_Einheit =
            @"INNER JOIN AVS_ME_PG_A Einheit 
      ON Artikel.CSD_MANDT_ID = Einheit.CSD_MANDT_ID AND Artikel.AVS_ME_PG_A_ID = Einheit.AVS_ME_PG_A_ID";

        private const string SQL_FromJoin_Rezept =
            @"LEFT JOIN AVS_RZ_A Rezept 
      ON Artikel.CSD_MANDT_ID = Rezept.CSD_MANDT_ID AND Artikel.AVS_RZ_A_ID = Rezept.AVS_RZ_A_ID";

        private const string SQL_FromJoin_Kassen =
            @"LEFT JOIN AVS_KAZ_A Kassen 
      ON Artikel.CSD_MANDT_ID = Kassen.CSD_MANDT_ID AND Artikel.AVS_KAZ_A_ID = Kassen.AVS_KAZ_A_ID";

        /// <summary>
        /// Prod rows with FLAG_TABLE 2 point to Arzneitaxe; the unit, prescription and SG joins
        /// after it are LEFT joins.
        /// </summary>
        private const string SQL_FromJoin_Einw_TaxeProd =
            @"AVS_AT Arzneitaxe INNER JOIN AVS_PROD Prod 
      ON Arzneitaxe.CSD_MANDT_ID = Prod.CSD_MANDT_ID AND Arzneitaxe.AVS_AT_ID = Prod.AVS_PROD_TABLE_ID AND Prod.AVS_PROD_FLAG_TABLE = 2";

        private const string SQL_FromJoin_Einw_Einheit =
            @"LEFT JOIN AVS_ME_T Einheit 
      ON Arzneitaxe.CSD_MANDT_ID = Einheit.CSD_MANDT_ID AND Arzneitaxe.AVS_ME_T_ID_AEP = Einheit.AVS_ME_T_ID";

        private const string SQL_FromJoin_Einw_Rezept =
            @"LEFT JOIN AVS_RPB_T Rezept 
      ON Arzneitaxe.CSD_MANDT_ID = Rezept.CSD_MANDT_ID AND Arzneitaxe.AVS_RPB_T_ID = Rezept.AVS_RPB_T_ID";

        private const string SQL_FromJoin_Einw_Sg =
            @"LEFT JOIN AVS_SGK_T SG 
      ON Arzneitaxe.CSD_MANDT_ID = SG.CSD_MANDT_ID AND Arzneitaxe.AVS_SGK_T_ID = SG.AVS_SGK_T_ID";

        private static string SQL_FromBase_AbsatzstatistikSub() => $"FROM {SQL_FromJoin_ProdStatistik}";

        private const string SQL_FromJoin_ProdStatistik =
            @"AVS_R_WAJO_SUM Statistik INNER JOIN AVS_PROD Prod 
      ON Statistik.CSD_MANDT_ID = Prod.CSD_MANDT_ID AND Prod.AVS_PROD_ID=Statistik.AVS_PROD_ID";

        /// <summary>
        /// Keeps the first row of each ROW_NUMBER partition built by SQL_Select_SeqNum.
        /// </summary>
        private const string SQL_Where_SeqNum = @"AND seqnum = 1";

        /// <summary>
        /// Groups the pivot per PZN and year and lists the newest year first within each PZN.
        /// </summary>
        private const string SQL_Group_Statistik =
            @"GROUP BY PZN, JAHR
      ORDER BY PZN, JAHR DESC";

        /// <summary>
        /// Order positions with head, supplier by head, article and both locations; the article
        /// join is needed because the location ids sit on Artikel.
        /// </summary>
        private static string SQL_FromBase_ChargeBestellung() => string.Join(" \n", "FROM", SQL_FromJoin_PosProd("AVS_BSA_P"), SQL_FromJoin_Kopf("AVS_BSA_K", "Avs_Bsa_k_Id"), SQL_FromJoin_Lieferant(LieferantenJoinTyp.Kopf), SQL_FromJoin_Art, SQL_FromJoin_Lagerort("AVS_LO_A_ID_L", "Lager"), SQL_FromJoin_Lagerort("AVS_LO_A_ID_V", "Verkauf"));

        private static string SQL_FromBase_ChargeBelege() => string.Join(" \n", "FROM", SQL_FromJoin_PosProd("AVS_BEL_P"), SQL_FromJoin_Kopf("AVS_BEL_K", "Avs_Bel_k_Id"), SQL_FromJoin_Art, SQL_FromJoin_Lagerort("AVS_LO_A_ID_L", "Lager"), SQL_FromJoin_Lagerort("AVS_LO_A_ID_V", "Verkauf"));

        /// <summary>
        /// LEFT join of the location table under the given alias, keyed by the given article
        /// column, so a missing location gives a NULL name that the mappers drop.
        /// </summary>
        private static string SQL_FromJoin_Lagerort(string lagerortIDColumn, string tableAlias) =>
            $@"LEFT JOIN AVS_LO_A {tableAlias} 
      ON {tableAlias}.CSD_MANDT_ID = Artikel.CSD_MANDT_ID AND Artikel.{lagerortIDColumn} = {tableAlias}.AVS_LO_A_ID";

        /// <summary>
        /// GetConnectionString appends the TNS name directly after Server=.
        /// </summary>
        private static readonly String AVS_CONNECTIONSTRING1 = "Driver={Microsoft ODBC for Oracle};Server=";

        private static string SQL_Select_ChargeBase(string gs1Column) => $"SELECT {gs1Column} as GS1";

        /// <summary>
        /// With partition Pos.AVS_PROD_ID and order column Kopf.AVS_BSA_K_DATUM_L it numbers each
        /// product's rows from the newest date down, so seqnum 1 is the latest; rows with equal
        /// dates are numbered in no fixed order.
        /// </summary>
        private static string SQL_Select_SeqNum(string partitionByColumn, string orderByColumn) => $"ROW_NUMBER() OVER (PARTITION BY {partitionByColumn} ORDER BY {orderByColumn} desc) AS seqnum";

        /// <summary>
        /// Every use also selects Prod.avs_prod_text as Bezeichnung, so the query must define the
        /// Prod alias.
        /// </summary>
        private static string SQL_Select_Pzn(String column) => $@"{column} as PZN,
      Prod.avs_prod_text as Bezeichnung";

        /// <summary>
        /// Alias Lager gives the column Lagerort and alias Verkauf gives Verkaufort, the names the
        /// mappers read.
        /// </summary>
        private static string SQL_Select_Lagerort(string tableAlias) => $"{tableAlias}.AVS_LO_A_ALIAS AS {tableAlias}ort";

        /// <summary>
        /// The doubled braces leave a literal {0} for the value list; LTRIM drops leading zeros, so
        /// a stored 0123456 matches the value 123456 produced by int.ToString.
        /// </summary>
        private static string SQL_Where_PznIn(String column) => $@"AND LTRIM({column},'0') IN ({{0}})";

        /// <summary>
        /// The {0} takes the regex, matched against the zero-trimmed PZN directly followed by the
        /// GS1 code.
        /// </summary>
        private static string SQL_Where_PznChargeLike(string pznColumn, string gs1Column) => $"AND REGEXP_LIKE(LTRIM({pznColumn}, '0') || {gs1Column}, {{0}})";

        private static String SQL_Where_AktiveArtikel(String column) => $@"AND {column} = 1";

        private static String SQL_Select_ArtikelstammMenge(String column) => $@"TRIM({column}) AS Menge";
        private static String SQL_Select_ArtikelstammEinheit(String column) => $@"{column} AS Einheit";

        /// <summary>
        /// Builds the four leading columns of the order queries from column expressions, so plain
        /// columns and DECODE expressions fit alike.
        /// </summary>
        private static string SQL_Select_BestellungenBase(string vorgangsNrColumn, string vorgangsPosNrColumn, string typColumn, string bestellZeitpunktColumn) => string.Join("\n",
            "SELECT",
            $"{vorgangsNrColumn} as Vorgangsnummer,",
            $"{vorgangsPosNrColumn} as VorgangsPosNr,",
            $"{typColumn} as Typ,",
            $"{bestellZeitpunktColumn} as BestellZeitpunkt");

        private static string SQL_Select_MengeWert(string mengeColumn, string wertColumn) => string.Join("\n",
            $"{mengeColumn} as Menge,",
            $"{wertColumn} as Wert");

        private static string SQL_Select_NRNP(string naturalRabattColumn, string nettoPreisColumn) => string.Join("\n",
            $"{naturalRabattColumn} as NaturalrabattMenge,",
            $"{nettoPreisColumn} as NettoPreis");

        private static string SQL_FromJoin_PosProd(string posTable) =>
            $"AVS_PROD Prod INNER JOIN {posTable} Pos \r\n        ON Prod.CSD_MANDT_ID = Pos.CSD_MANDT_ID AND Prod.Avs_Prod_Id = Pos.Avs_Prod_Id";

        private static string SQL_FromJoin_Kopf(string kopfTable, string kopfJoinColumn) =>
            $"INNER JOIN {kopfTable} Kopf \r\n        ON Pos.CSD_MANDT_ID = Kopf.CSD_MANDT_ID AND Pos.{kopfJoinColumn} = Kopf.{kopfJoinColumn}";

        /// <summary>
        /// Reads the IDF entry of the mandant from the ini tables; its only marker is the mandant
        /// id.
        /// </summary>
        private static string _globalIDFQuery = string.Join(" \n",
            @"SELECT
          iniMandt.CSD_R_INI_E_M_VAL AS IDF",
            string.Join(" ",
                "FROM",
                $@"{SQL_FromJoin_IniEMandant}"),
            string.Join("\n", SQL_Where_Base,
                SQL_Mandant("iniMandt"),
                @"AND iniE.CSD_INI_E_ALIAS = 'IDF'"));

        private const string SQL_FromJoin_IniEMandant =
                      @"CSD_INI_E iniE INNER JOIN
      CSD_R_INI_E_M iniMandt ON 
      iniE.CSD_APL_ID = iniMandt.CSD_APL_ID AND 
      iniE.CSD_INI_E_ID = iniMandt.CSD_INI_E_ID AND 
      iniE.CSD_INI_S_ID = iniMandt.CSD_INI_S_ID";

        /// <summary>
        /// Master data of the mandant plus database and application versions, with the mandant id
        /// as its only parameter.
        /// </summary>
        private static string SQL_ApoStammQuery = string.Join(" \n",
            string.Join($",\n",
                SQL_Select_MandantBase,
                SQL_Select_Versions),
            string.Join(" ",
                "FROM",
                SQL_FromJoin_MandantOrt),
            string.Join("\n",
                SQL_Where_Base,
                SQL_Mandant("Mandt")));

        /// <summary>
        /// A missing Betriebsnummer becomes '-1', so int.Parse still gets a number; Strasse joins
        /// two address lines with a space, and Oracle treats a NULL line as empty in the
        /// concatenation.
        /// </summary>
        private const string SQL_Select_MandantBase = @"SELECT
      NVL(Mandt.AVS_R_MANDT_KZ_BN,'-1') as Betriebsnummer,
      Mandt.AVS_R_MANDT_BEZ_1_R AS ApothekenName,
      Ort.AVS_PLZ_ALIAS AS PLZ,
      Ort.AVS_PLZ_TEXT AS Ort,
      Mandt.AVS_R_MANDT_ANS_1_R || ' ' || Mandt.AVS_R_MANDT_ANS_2_R AS Strasse";

        /// <summary>
        /// Both versions are cut before the fourth dot, so a.b.c.d.e becomes a.b.c.d and
        /// System.Version, which takes at most four parts, can parse it; with fewer than four dots
        /// INSTR returns 0, SUBSTR gets length -1 and returns NULL, and NVL keeps the full text.
        /// The application version is the row with the latest CSD_R_APL_V_DA.
        /// </summary>
        private const string SQL_Select_Versions = @"(SELECT NVL(SUBSTR(VERSION, 0, INSTR(VERSION, '.', 1, 4)-1), VERSION) FROM v$instance) AS DatabaseVersion,
	    (SELECT NVL(SUBSTR((Version.CSD_R_APL_V_NR || '.' || Version.CSD_R_APL_V_NR_EXT), 0, 
			INSTR((Version.CSD_R_APL_V_NR || '.' || Version.CSD_R_APL_V_NR_EXT), '.', 1, 4)-1),
			(Version.CSD_R_APL_V_NR || '.' || Version.CSD_R_APL_V_NR_EXT))
		  FROM CSD_R_APL_V Version 
		  WHERE Version.CSD_APL_ID = Mandt.CSD_APL_ID
		  AND Version.CSD_R_APL_V_DA = (SELECT MAX(maxVersion.CSD_R_APL_V_DA) FROM CSD_R_APL_V maxVersion 
		  WHERE Version.CSD_APL_ID=maxVersion.CSD_APL_ID)) AS ERPSystemVersion";

        private const string SQL_FromJoin_MandantOrt =
            @"AVS_R_MANDT Mandt
      INNER JOIN AVS_PLZ Ort ON Mandt.CSD_MANDT_ID = Ort.CSD_MANDT_ID AND Mandt.AVS_PLZ_ID_R = Ort.AVS_PLZ_ID";

        /// <summary>
        /// Supplier rows of the mandant with GHK HER and a user matching '%_APPUSER', those with a
        /// password first, so the FirstOrDefault in GetOblezaLieferant takes a row with a password
        /// when there is one.
        /// </summary>
        private static string SQL_OblezaLiefQuery = string.Join(" \n",
            string.Join($",\n",
                SQL_Select_OblezaLieferantBase),
            string.Join(" ",
                "FROM",
                $@"AVS_LFR Lief"),
            string.Join("\n", SQL_Where_Base,
                SQL_Mandant("Lief"),
                SQL_Where_OblezaLief),
            string.Join($",\n",
                @"ORDER BY DECODE(Lief.AVS_LFR_IB_PW, NULL, 0, 1) DESC"));

        private const string SQL_Select_OblezaLieferantBase = @"SELECT
      Lief.AVS_LFR_NR_IDF_A AS IDF,
      Lief.AVS_LFR_IB_USR AS SAP_Benutzername,
      Lief.AVS_LFR_IB_PW AS SAP_PWD";

        private const string SQL_Where_OblezaLief =
            @"AND UPPER(Lief.AVS_LFR_IB_GHK)='HER'
      AND UPPER(Lief.AVS_LFR_IB_USR) LIKE '%_APPUSER' ";

        /// <summary>
        /// No mandant filter and no parameter: lists every mandant id, which TryGetMandantId uses
        /// when the setting is empty.
        /// </summary>
        private const string _mandantQuery = @"SELECT
      CSD_MANDT_ID as MandantId
      FROM AVS_R_MANDT";

        /// <summary>
        /// Head columns for goods receipts; GesMenge sums MENGE_L plus MENGE_L_R over all positions
        /// of the same head through a correlated sub-query, so every position row of a head carries
        /// the same total.
        /// </summary>
        private const string SQL_Select_WareneingaengeBase = @"SELECT
      Kopf.AVS_BSA_K_ID AS Vorgangsnummer,
      Kopf.AVS_BSA_K_DATUM_L AS DatumErstellt,
      Kopf.UPDATEDATE AS WawiBearbeitetAm,
      Kopf.AVS_BSA_K_WERT_P AS GesWert,
      (SELECT SUM(Pos.AVS_BSA_P_MENGE_L + NVL(Pos.AVS_BSA_P_MENGE_L_R,0)) FROM AVS_BSA_P Pos WHERE Pos.CSD_MANDT_ID = Kopf.CSD_MANDT_ID AND Pos.Avs_Bsa_k_Id = Kopf.Avs_Bsa_k_Id) AS GesMenge,
      Pos.avs_Bsa_P_ID as PosNr,
      Steuer.AVS_ST_PR AS MWSt";

        private const String SQL_Select_Lieferant =
            @"Lieferant.AVS_LFR_NR_IDF_A as IDF,
      Lieferant.Avs_Lfr_k_Gh as GHKennung,
      Lieferant.AVS_ADR_BEZ_1 as LieferantName,
      Lieferant.AVS_LFR_FLAG_DG as LieferantDirektGross";

        /// <summary>
        /// Backlog rows have no head, so the head columns are constants: Vorgangsnummer WAFO and
        /// zero totals.
        /// </summary>
        private const string SQL_Select_RueckstaendeBase = @"SELECT
      'WAFO' AS Vorgangsnummer,
      Pos.AVS_SA_P_DATUM AS DatumErstellt,
      Pos.UPDATEDATE AS WawiBearbeitetAm,
      0 AS GesWert,
      0 AS GesMenge,
      Pos.AVS_SA_P_ID as PosNr,
      Steuer.AVS_ST_PR AS MWSt";

        /// <summary>
        /// SUBSTR from 0 up to INSTR of the first carriage return keeps the customer text through
        /// that character; without one INSTR gives 0, the zero-length SUBSTR is NULL, and NVL falls
        /// back to the whole text or the customer alias.
        /// </summary>
        private const string SQL_Select_AbholerBase = @"SELECT
      BelegKopf.AVS_BEL_K_DATUM AS Datum,
      BelegPos.AVS_SA_P_MENGE_B AS Menge,
      NVL(SUBSTR(BelegKopf.AVS_BEL_K_KD, 0, INSTR(BelegKopf.AVS_BEL_K_KD, CHR(13))), NVL(BelegKopf.AVS_BEL_K_KD, BelegKopf.AVS_KND_ALIAS)) AS Kunde,
      BelegPos.AVS_BEL_P_TX_A AS Bemerkung";

        private const string SQL_FromJoin_Steuer =
            @"INNER JOIN AVS_ST Steuer 
      ON Prod.CSD_MANDT_ID = Steuer.CSD_MANDT_ID AND Prod.Avs_St_Id = Steuer.Avs_St_Id";
        private const string SQL_FromJoin_BelegPosKopf =
            @"AVS_BEL_P BelegPos INNER JOIN AVS_BEL_K BelegKopf
      ON BelegPos.CSD_MANDT_ID = BelegKopf.CSD_MANDT_ID AND BelegPos.AVS_BEL_K_ID = BelegKopf.AVS_BEL_K_ID";
        private const string SQL_FromJoin_Kunde =
            @"LEFT JOIN AVS_KND Kunde
      ON Kunde.CSD_MANDT_ID = BelegKopf.CSD_MANDT_ID AND Kunde.AVS_KND_ID = BelegKopf.AVS_KND_ID";

        /// <summary>
        /// Receipts and backlogs add the tax join on Prod for the MWSt column.
        /// </summary>
        private static string SQL_FromBase_Wareneingang() => string.Join(" \n", SQL_FromBase_Bestellungen(), SQL_FromJoin_Steuer);
        private static string SQL_FromBase_Rueckstaende() => string.Join(" \n", SQL_FromBase_SonderformBestellungen(), SQL_FromJoin_Steuer);
        private static string SQL_FromBase_Abholer() => string.Join(" \n", "FROM", SQL_FromJoin_BelegPosKopf, SQL_FromJoin_Kunde);
        /// <summary>
        /// Orders reach the supplier through the head, special forms through the position, since
        /// AVS_SA_P is joined without a head table.
        /// </summary>
        private static string SQL_FromBase_Bestellungen() => string.Join(" \n", "FROM", SQL_FromJoin_PosProd("AVS_BSA_P"), SQL_FromJoin_Kopf("AVS_BSA_K", "Avs_Bsa_k_Id"), SQL_FromJoin_Lieferant(LieferantenJoinTyp.Kopf));
        private static string SQL_FromBase_SonderformBestellungen() => string.Join(" \n", "FROM", SQL_FromJoin_PosProd("AVS_SA_P"), SQL_FromJoin_Lieferant(LieferantenJoinTyp.Pos));
    }
}
