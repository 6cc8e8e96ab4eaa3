/*
 * Adds hand-written queries and a bulk approval update to the AlphascheinPosition data access
 * class. Each read method builds SQL text, runs it through the command factory and maps the rows
 * with ReadAllFromCmd. Relations are read only where the caller passes includeRelations.
 * UpdateFreigabe writes the approver and date in one statement, then copies them onto the passed
 * objects.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Data;
using System.Data.OleDb;
using System.Linq;
using Obleza.DB;
using JALRINIX.Common.Model.Poco;
using Obleza.DB.DAO;

namespace JALRINIX.Common.Model.DAO.MsSQL
{
    partial class AlphascheinPositionDao : IAlphascheinPositionDao
    {
        public ICollection<AlphascheinPositionPoco> FindOffene()
        {
            // Prefixes every column with the alias, so "[Id], [Kopf_Id]" becomes "ap.[Id],
            // ap.[Kopf_Id]". Without it, Id and FreigegebenAm would be ambiguous, since both
            // joined tables have them.
            var defaultSelectColumns = _defaultSelectColumns.Replace("[", "ap.[");
            // The inner join drops positions without a matching head, and the result keeps only
            // rows where both position and head are unapproved.
            using (var cmd = _cmdFactory.CreateOleDbCommand
            (
                "Select " + defaultSelectColumns + " FROM " +
                "AlphascheinPosition ap INNER JOIN Alphaschein a ON ap.Kopf_Id = a.Id " +
                "WHERE ap.FreigegebenAm IS NULL AND a.FreigegebenAm IS NULL"
            ))

            {
                return ReadAllFromCmd(cmd, false);
            }
        }

        /// <summary>
        ///     Updates <see cref="FreigegebenAm" /> and <see cref="FreigegebenDurch" /> for a list of Alphascheinpositionen.
        /// </summary>
        public void UpdateFreigabe(List<AlphascheinPositionPoco> alphascheinPositionenToUpdate,
            DateTime? freigabeDatum, UserPoco freigegebenDurch)
        {
            // With an empty list nothing runs and no object changes; this also avoids emitting the
            // invalid "IN ()".
            if (alphascheinPositionenToUpdate.Any())
            {
                // Ids 4, 7 and 9 become "4,7,9" in the IN list; only approver and date are bound
                // as parameters.
                var paramList = string.Join(",",
                    alphascheinPositionenToUpdate.Select(a => a.Id.ToString()));

                using (var cmd =
                       _cmdFactory.CreateOleDbCommand(
                           $"Update {Table} Set [FreigegebenDurch_Id]=?, [FreigegebenAm]=? Where [Id] IN ({paramList})"))
                {
                    // OleDb binds "?" placeholders by position, so the approver must be added
                    // before the date, as in the Set clause.
                    cmd.Parameters.Add("[FreigegebenDurch_Id]", OleDbType.Integer);
                    cmd.Parameters.Add("[FreigegebenAm]", OleDbType.Date);

                    // A null user or date writes NULL, so calling with nulls clears an approval.
                    cmd.Parameters["[FreigegebenDurch_Id]"].Value = freigegebenDurch?.Id ?? (object)DBNull.Value;
                    cmd.Parameters["[FreigegebenAm]"].Value = freigabeDatum ?? (object)DBNull.Value;

                    cmd.CommandType = CommandType.Text;
                    cmd.Prepare();
                    cmd.ExecuteNonQuery();
                }

                // Objects change only after ExecuteNonQuery returns; if it throws, they keep their
                // old values.
                foreach (var pocos in alphascheinPositionenToUpdate)
                {
                    pocos.FreigegebenAm = freigabeDatum;
                    pocos.FreigegebenDurch = freigegebenDurch;
                }
            }
        }

        /// <summary>
        /// Unlike DoFindByKey, which runs one query per key, this runs a single IN query; ids not
        /// found are simply absent, and row order comes from the database.
        /// </summary>
        public ICollection<AlphascheinPositionPoco> FindByKeyFast(IEnumerable<AlphascheinPositionPoco> primaryKeys,
            bool includeRelations)
        {
            if (primaryKeys.Any())
            {
                var paramList = string.Join(",", primaryKeys.Select(a => a.Id));

                using (var cmd = _cmdFactory.CreateOleDbCommand
                       (
                           "Select [Id], [Kopf_Id], [PosNrSAP], [PosNr], [PZN], [Bezeichnung], [BestellDatum], [BestellNummer], [NettoPreis], [NettoWert], [MWSt], [UStInland], [UStAusland], [AVP], [AVPAusland], [ImportService], [Menge], [MengeApi], [MengeEffektivApi], [Typ], [Kiste], [Charge], [Code], [IstManuelleEvidenzPosition], [FreigegebenDurch_Id], [FreigegebenAm], [FreigabeBemerkung], [IstBeigabe], [IstDifferenz], [IstErwarteteAlphaPos], [Rabatt], [ExcludeFromMatching], [IstDifferenzBuchungsdaten]"
                           + " From [AlphascheinPosition]" +
                           " Where Id IN (" + paramList + ")"
                       ))
                {
                    return ReadAllFromCmd(cmd, includeRelations);
                }
            }

            return new List<AlphascheinPositionPoco>();
        }

        public ICollection<AlphascheinPositionPoco> FindOffeneNichtBerechnetePositionen()
        {
            // The alias is still needed because the column list is prefixed; unlike FindOffene,
            // the head's approval is not checked.
            var defaultSelectColumns = _defaultSelectColumns.Replace("[", "ap.[");
            using (var cmd = _cmdFactory.CreateOleDbCommand
            (
                $"Select {defaultSelectColumns}" +
                " FROM AlphascheinPosition ap WHERE ap.FreigegebenAm IS NULL AND ap.Typ = 'NB'"
            ))

            {
                return ReadAllFromCmd(cmd, false);
            }
        }
    }
}
