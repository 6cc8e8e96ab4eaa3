/*
 * Reads return orders of the mandant from the AVS order tables, maps each row to a RetourePoco and
 * keeps only those with a GHKennung; the other return operations report themselves as unsupported.
 */
using JALRINIX.Common.DB;
using JALRINIX.Common.Model.Poco;
using JALRINIX.DataService.Modules.ERP;
using System;
using System.Collections.Generic;
using System.Data.Odbc;

namespace JALRINIX.DataService.Modules.ERP.AVS
{
    partial class AVSErpService
    {
        /// <summary>
        /// Reads the columns produced by SQL_Select_BestellungenBase and the shared supplier and
        /// PZN pieces; Vorgangsnummer is read by runtime type, so a NULL leaves it unset.
        /// </summary>
        private static RetourePoco DR_GetRetoureBestellung(OdbcDataReader dr)
        {
            RetourePoco returnRetoure = new RetourePoco();

            var vorgangsNrtype = dr["Vorgangsnummer"].GetType();
            if (vorgangsNrtype.Equals(typeof(decimal)))
                returnRetoure.Vorgangsnummer = dr.GetValue<decimal>("Vorgangsnummer").ToString();
            else if (vorgangsNrtype.Equals(typeof(string)))
                returnRetoure.Vorgangsnummer = dr.GetValue<string>("Vorgangsnummer");

            returnRetoure.Positionsnummer = (int)dr.GetValue<decimal>("VorgangsPosNr");
            returnRetoure.DatumErstellt = dr.GetValue<DateTime>("BestellZeitpunkt");
            returnRetoure.WawiBearbeitetAm = dr.GetValue<DateTime>("WawiBearbeitetAm");
            returnRetoure.IDF = dr.GetValue<string>("IDF") ?? GetGlobalIDF();
            // GHKennung is trimmed and upper-cased, so " ab " becomes "AB", and a NULL becomes an
            // empty string.
            returnRetoure.GHKennung = dr.GetValue<string>("GHKennung")?.Trim().ToUpperInvariant() ?? "";
            returnRetoure.PZN = int.Parse(dr.GetValue<string>("PZN"));
            returnRetoure.Bezeichnung = dr.GetValue<string>("Bezeichnung");
            returnRetoure.Menge = (int)dr.GetValue<decimal>("Menge");

            return returnRetoure;
        }

        /// <summary>
        /// Binds mandant, the since day and the current time to the three markers of
        /// SQL_RetoureBestellungQuery in that order, so returns dated any time from the start of
        /// the since day up to now are read.
        /// </summary>
        public List<RetourePoco> GetRetourenModifiedSince(DateTime since)
        {
            var returnList = new List<RetourePoco>();
            using (OdbcCommand cmd = new OdbcCommand())
            {
                cmd.Connection = GetConnection();
                cmd.Parameters.Add("@mandantID", OdbcType.Int).Value = GetMandantId();
                cmd.Parameters.Add("@startDate", OdbcType.DateTime).Value = since.Date;
                cmd.Parameters.Add("@endDate", OdbcType.DateTime).Value = DateTime.Now;

                cmd.CMD_ChangeCommandTextAndExecute(SQL_RetoureBestellungQuery, DR_GetRetoureBestellung, returnList);
            }

            // Returns with an empty GHKennung, including those read as NULL, are left out.
            return returnList.FindAll(x => !x.GHKennung.IsNullOrEmpty());
        }

        public OperationSupportedEnum CreateLieferantenRetoureOhneEntgelt_IsSupported() => OperationSupportedEnum.No_NotByThisKind;

        public OperationSupportedEnum CreateLieferantenRetoureRueckruf_IsSupported() => OperationSupportedEnum.No_NotByThisKind;

        public OperationSupportedEnum SetRetourenPositionAsGutgeschrieben_IsSupported() => OperationSupportedEnum.No_NoOpInThisErpType;
    }
}
