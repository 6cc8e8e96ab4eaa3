/*
 * Builds the two order queries that GetBestellInfo runs per batch from the shared SQL pieces. Both
 * bind mandant, start date, end date and then the PZN list in that order, and either can append a
 * FLAG_A filter after the PZN list, where it still belongs to the WHERE clause.
 */
using System;
using System.Data.Odbc;
using JALRINIX.Common.Model;
using JALRINIX.Common.Model.DAO;
using JALRINIX.Common.Services;
using QUAVABEX.Collections;
using System.Linq;
using JALRINIX.Common.DB;
using JALRINIX.Common.Model.Poco;
using JALRINIX.Contracts.ERP.Data;

namespace JALRINIX.DataService.Modules.ERP.AVS
{
    partial class AVSErpService
    {
        /// <summary>
        /// BETWEEN includes both bounds and consumes two positional markers, start first, end
        /// second.
        /// </summary>
        private static String SQL_Where_DateBetween(String dateColumn) => $@"AND {dateColumn} BETWEEN ? AND ?";

        /// <summary>
        /// Order heads with FLAG_RS 0: status 2 or 21 gives Typ 0 and date DATUM_S, status 3 or 31
        /// gives Typ 3 and DATUM_L, and the same date expression filters the range, so heads with
        /// any other status get a NULL date and fall out. Wert uses the delivered quantity and
        /// price when MENGE_L is set, otherwise the ordered ones.
        /// </summary>
        private static String SQL_BestellungQuery(bool isAbholer = false) => string.Join(" \n",
            string.Join(",\n",
                SQL_Select_BestellungenBase("Kopf.AVS_BSA_K_ID", "Pos.avs_Bsa_P_ID", 
                    "DECODE(Kopf.Avs_Bsa_k_Flag_Status, 2, 0\r\n      , 21, 0\r\n      , 3, 3\r\n      , 31, 3)", 
                    "DECODE(Kopf.Avs_Bsa_k_Flag_Status, 2, Kopf.AVS_BSA_K_DATUM_S\r\n      , 21, Kopf.AVS_BSA_K_DATUM_S\r\n      , 3, Kopf.AVS_BSA_K_DATUM_L\r\n      , 31, Kopf.AVS_BSA_K_DATUM_L)"),
                SQL_Select_Lieferant,
                SQL_Select_Pzn(_pznColumnDict["Prod"]),
                SQL_Select_MengeWert("NVL(Pos.AVS_BSA_P_MENGE_L, Pos.AVS_BSA_P_MENGE_B)", "DECODE(Pos.AVS_BSA_P_MENGE_L, NULL, Pos.AVS_BSA_P_MENGE_B* Pos.AVS_BSA_P_BETR_AEP_B_E\r\n      , Pos.AVS_BSA_P_MENGE_L* Pos.AVS_BSA_P_BETR_AEP_L_E)")),
            SQL_FromBase_Bestellungen(),
            string.Join("\n", SQL_Where_Base,
                SQL_Mandant("Prod"),
                $"AND Kopf.AVS_BSA_K_FLAG_RS = 0",
                SQL_Where_DateBetween("DECODE(Kopf.Avs_Bsa_k_Flag_Status, 2, Kopf.AVS_BSA_K_DATUM_S\r\n      , 21, Kopf.AVS_BSA_K_DATUM_S\r\n      , 3, Kopf.AVS_BSA_K_DATUM_L\r\n      , 31, Kopf.AVS_BSA_K_DATUM_L)"),
                SQL_Where_PznIn(_pznColumnDict["Prod"]))) +
                ((isAbholer) ? "\n AND Pos.AVS_BSA_P_FLAG_A = 1" : "");

        /// <summary>
        /// Special-form positions from AVS_SA_P with status 4 or 5, joined to the supplier by
        /// position: status 4 gives Vorgangsnummer WAFO and Typ 2, status 5 SOFORT and Typ 0, both
        /// dated and filtered by DATUM_B.
        /// </summary>
        private static String SQL_SonderformBestellungenQuery(bool isAbholer = false) => string.Join(" \n",
            string.Join(",\n",
                SQL_Select_BestellungenBase("DECODE(Pos.AVS_SA_P_FLAG_STATUS, 4, 'WAFO', 5, 'SOFORT')", 
                    "Pos.AVS_SA_P_ID", "DECODE(Pos.AVS_SA_P_FLAG_STATUS, 4, 2, 5, 0)", 
                    "Pos.AVS_SA_P_DATUM_B"),
                SQL_Select_Lieferant,
                SQL_Select_Pzn(_pznColumnDict["Prod"]),
                SQL_Select_MengeWert("Pos.AVS_SA_P_MENGE_B", "Pos.AVS_SA_P_MENGE_B * Pos.AVS_SA_P_BETR_AEP_B_E")),
            SQL_FromBase_SonderformBestellungen(),
            string.Join("\n", SQL_Where_Base,
                SQL_Mandant("Prod"),
                $"AND Pos.AVS_SA_P_FLAG_STATUS in (4,5)",
                SQL_Where_DateBetween("Pos.AVS_SA_P_DATUM_B"),
                SQL_Where_PznIn(_pznColumnDict["Prod"]))) +
                ((isAbholer) ? "\n AND Pos.AVS_SA_P_FLAG_A = 1" : "");
    }
}
