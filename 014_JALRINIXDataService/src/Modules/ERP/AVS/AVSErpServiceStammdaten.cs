/*
 * Reads the store master data and the mandant-wide values the other queries depend on.
 * GetMandantId and GetGlobalIDF keep their results in static fields, so the mandant id is looked
 * up once per process and then bound as the first parameter of the queries. GetApothekenInfo
 * combines the master row with the supplier login that GetOblezaLieferant finds.
 */
using JALRINIX.Common.DB;
using JALRINIX.Contracts.ERP.Data;
using JALRINIX.DataService.Modules.ERP.Converter;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.Odbc;
using System.Linq;
using JALRINIX.Common.Model.Poco;


namespace JALRINIX.DataService.Modules.ERP.AVS
{
    // Stammdaten
    public partial class AVSErpService : IErpService
    {
        /// <summary>
        /// Runs a second query through GetOblezaLieferant for each master row on the same
        /// connection while this row's reader is open; without a matching supplier the three fields
        /// stay null.
        /// </summary>
        private static ApothekenInfoDtoV3 DR_GetApoStammdaten(OdbcDataReader dr)
        {
            var returnObj = new ApothekenInfoDtoV3()
            {
                DatabaseVersion = new Version(dr.GetValue<string>("DatabaseVersion")),
                ERPSystemVersion = new Version(dr.GetValue<string>("ERPSystemVersion")),
                Betriebsnummer = int.Parse(dr.GetValue<string>("Betriebsnummer")),
                ApothekenName = dr.GetValue<string>("ApothekenName"),
                PLZ = dr.GetValue<string>("PLZ"),
                Ort = dr.GetValue<string>("Ort"),
                Strasse = dr.GetValue<string>("Strasse").Trim(' '),
            };
            var oblezaLief = GetOblezaLieferant();
            returnObj.IDF = oblezaLief?.IDF;
            returnObj.SAP_Benutzername = oblezaLief?.SAP_Benutzername;
            returnObj.SAP_PWD = oblezaLief?.SAP_PWD;
            return returnObj;
        }

        /// <summary>
        /// IDF falls back to GetGlobalIDF; SAP_PWD is replaced by the result of
        /// ApothekenInfoDtoV2.Encrypt over user and password, with null inputs passed as empty
        /// strings.
        /// </summary>
        private static ApothekenInfoDtoV3 DR_GetOblezaLieferant(OdbcDataReader dr)
        {
            ApothekenInfoDtoV3 oblezaLiefInfo = new ApothekenInfoDtoV3()
            {
                IDF = dr.GetValue<string>("IDF") ?? GetGlobalIDF(),
                SAP_Benutzername = dr.GetValue<string>("SAP_Benutzername")
            };
            string sapPwd = dr.GetValue<string>("SAP_PWD");
            oblezaLiefInfo.SAP_PWD = ApothekenInfoDtoV2.Encrypt(oblezaLiefInfo.SAP_Benutzername ?? "", sapPwd ?? "");
            return oblezaLiefInfo;
        }


        /// <summary>
        /// Member names double as table aliases: SQL_FromJoin_Lieferant writes the name into the ON
        /// clause, so Kopf and Pos must match the aliases of the join chain.
        /// </summary>
        private enum LieferantenJoinTyp
        {
            Kopf = 0,
            Pos = 1
        }

        /// <summary>
        /// Pos gives ON Pos.CSD_MANDT_ID = Lieferant.CSD_MANDT_ID AND Pos.Avs_Lfr_Id =
        /// Lieferant.Avs_Lfr_Id.
        /// </summary>
        private static String SQL_FromJoin_Lieferant(LieferantenJoinTyp joinBy) =>
            $@"INNER JOIN AVS_LFR Lieferant 
        ON {Enum.GetName(typeof(LieferantenJoinTyp), joinBy)}.CSD_MANDT_ID = Lieferant.CSD_MANDT_ID AND {Enum.GetName(typeof(LieferantenJoinTyp), joinBy)}.Avs_Lfr_Id = Lieferant.Avs_Lfr_Id";
        /// <summary>
        /// Adds one positional ?, to be bound with the mandant id.
        /// </summary>
        private static String SQL_Mandant(String tableAlias) =>
            $@"AND {tableAlias}.CSD_MANDT_ID = ?";

        private static string _globalIDF;

        /// <summary>
        /// The result is cached for the life of the process once it is not empty. An empty result
        /// is read again on every call. When there are no rows, null is returned.
        /// </summary>
        private static String GetGlobalIDF()
        {
            if (!_globalIDF.IsNullOrEmpty()) return _globalIDF;

            using (OdbcCommand cmd = new OdbcCommand(_globalIDFQuery))
            {
                cmd.Connection = GetConnection();
                cmd.Parameters.Add("@mandantID", OdbcType.Int).Value = GetMandantId();
                cmd.Prepare();
                using (OdbcDataReader dr = cmd.ExecuteReader())
                {
                    if (!dr.Read()) return null;
                    _globalIDF = dr.GetValue<string>("IDF");
                    return _globalIDF;
                }
            }
        }

        /// <summary>
        /// Null until GetMandantId first succeeds; after that the setting is not read again in this
        /// process.
        /// </summary>
        private static int? _mandantId = null;

        private static int GetMandantId()
        {
            if (_mandantId != null) return (int)_mandantId;

            _mandantId = TryGetMandantId();
            return (int)_mandantId;
        }

        /// <summary>
        /// Uses AVSMandantId from the settings; when that is empty and the WaWi holds exactly one
        /// mandant, that id is taken and saved to the settings, so later runs find it there. With
        /// zero or several mandants it throws ArgumentNullException naming AVSMandantId.
        /// </summary>
        private static int TryGetMandantId()
        {
            var einstellungen = _einstellungenService.GetEinstellungen();
            int? mandantId = einstellungen.AVSMandantId;
            if (mandantId == null)
            {
                List<int> mandantIdList = GetMandantIds();
                if (mandantIdList.Count == 1)
                {
                    // try fix and store generated id
                    mandantId = mandantIdList.SingleOrDefault();
                    var settings = _einstellungenService.GetEinstellungen();
                    settings.AVSMandantId = mandantId;
                    _einstellungenService.Set(settings);
                }
                else
                {
                    // manual fix needed
                    throw new ArgumentNullException("AVSMandantId");
                }
            }
            return (int)mandantId;
        }

        /// <summary>
        /// Reads every mandant id through the shared connection, converting the decimal column to
        /// int.
        /// </summary>
        private static List<int> GetMandantIds()
        {
            var mandantID = new List<int>();
            using (OdbcCommand cmd = new OdbcCommand(_mandantQuery))
            {
                cmd.Connection = GetConnection();
                using (OdbcDataReader dr = cmd.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        mandantID.Add((int)dr.GetValue<decimal>("MandantId"));
                    }
                }
            }
            return mandantID;
        }

        /// <summary>
        /// Returns the first row, which the ORDER BY makes a supplier with a password when one
        /// exists, or null when no supplier matches.
        /// </summary>
        private static ApothekenInfoDtoV3 GetOblezaLieferant()
        {
            var listOblezaLiefInfo = new List<ApothekenInfoDtoV3>();
            using (OdbcCommand cmd = new OdbcCommand())
            {
                cmd.Connection = GetConnection();
                cmd.Parameters.Add("@mandantID", OdbcType.Int).Value = GetMandantId();
                cmd.CMD_ChangeCommandTextAndExecute(SQL_OblezaLiefQuery, DR_GetOblezaLieferant, listOblezaLiefInfo);
            }
            return listOblezaLiefInfo.FirstOrDefault();
        }

        /// <summary>
        /// SingleOrDefault returns null when the mandant has no master row and throws when the
        /// joins return more than one; the row is converted to the current DTO version by
        /// ApothekenInfoConverter.ConvertToCurrent.
        /// </summary>
        public ApothekenInfoDtoV4 GetApothekenInfo()
        {
            var listApoStamm = new List<ApothekenInfoDtoV3>();
            using (OdbcCommand cmd = new OdbcCommand())
            {
                cmd.Connection = GetConnection();
                cmd.Parameters.Add("@mandantID", OdbcType.Int).Value = GetMandantId();
                cmd.CMD_ChangeCommandTextAndExecute(SQL_ApoStammQuery, DR_GetApoStammdaten, listApoStamm);
            }
            return listApoStamm.Select(JALRINIX.DataService.Modules.ERP.Converter.ApothekenInfoConverter.ConvertToCurrent).SingleOrDefault();
        }

        public OperationSupportedEnum GetAllGrosshandelsLieferanten_IsSupported() => OperationSupportedEnum.No_NotByThisKind;
    }
}
