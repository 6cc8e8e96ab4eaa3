/*
 * Attaches an entity to an exception for logging. The SetToStringAsData overloads store the poco's
 * ToString text in Exception.Data, and the SetKeyAsData overloads store its key from KeyToString.
 * KeyToString maps each listed poco type to its identifying value, mostly Id, joins composite keys
 * with ';', and returns '?' for types without a key and an empty string for any type not listed.
 * Both setters return the same exception, so several pocos can be attached in one chain before it
 * is thrown.
 */
using JALRINIX.Common.Model.Poco;
using System;

namespace JALRINIX.Common.Model
{
    public static class PocoLoggingExtensions
    {
        /// <summary>
        /// Speichert den Text des Pocos im Exception als Info in thiz.Data[key]
        /// Falls der Key 'null' ist, wird der Klassenname des Pocos als Key verwendet.
        /// </summary>
        /// <param name="thiz">this exception</param>
        /// <param name="poco">das zu speichernde Poco</param>
        /// <returns>den Exceptiorn, erlaubt so eine Methodenkette</returns>
        public static Exception SetToStringAsData(this Exception thiz, BasePoco poco)
            => SetToStringAsData(thiz, null, poco);
        public static Exception SetToStringAsData(this Exception thiz, string? key, BasePoco poco)
        {
            // A null poco adds nothing and the exception is returned as it is, so callers can pass
            // optional entities without checking them first.
            if (poco is not null)
            {
                // The default key is the runtime class name, so a derived poco is stored under its
                // own name, and two pocos of the same type passed without explicit keys share one
                // key.
                key = key ?? poco.GetType().Name;
                // The indexer overwrites any earlier entry with the same key, so attaching a
                // second poco of that type replaces the first.
                thiz.Data[key] = poco.ToString();
            }
            // Returning thiz allows a chain such as throw new
            // InvalidOperationException().SetKeyAsData(agenda).SetToStringAsData("Beleg", beleg).
            return thiz;
        }

        /// <summary>
        /// Speichert den KeyToString des Pocos im Exception als Info in thiz.Data[key]
        /// Falls der Key 'null' ist, wird der Klassenname des Pocos als Key verwendet.
        /// </summary>
        /// <param name="thiz">this exception</param>
        /// <param name="poco">das zu speichernde Poco</param>
        /// <returns>den Exceptiorn, erlaubt so eine Methodenkette</returns>
        public static Exception SetKeyAsData(this Exception thiz, BasePoco poco)
            => SetKeyAsData(thiz, null, poco);
        /// <summary>
        /// Uses the same null check and key rule as SetToStringAsData but stores the value from
        /// KeyToString. For example, an AgendaPoco with Id 42 is stored under "AgendaPoco" as "42",
        /// and a LieferantPoco is stored as its IDF and GHKennung joined by ';'.
        /// </summary>
        public static Exception SetKeyAsData(this Exception thiz, string? key, BasePoco poco)
        {
            if (poco is not null)
            {
                key = key ?? poco.GetType().Name;
                // Unlisted poco types are stored as an empty string and types such as
                // ChangedPropertyPoco as '?', so an entry is still written when no identifier is
                // available.
                thiz.Data[key] = poco.KeyToString();
            }
            return thiz;
        }


        /// <summary>
        /// Gibt den Schlüssel des Pocos als String zurueck.
        /// </summary>
        /// <param name="poco">das Poco</param>
        /// <returns>der Schlüssel als String</returns>
        public static string KeyToString(this BasePoco poco) => poco switch
        {
            AbsatzstatistikPoco p => p.Id.ToString(),
            AgendaPoco p => p.Id.ToString(),
            AktionenAlternativeInSessionPoco p => p.Id.ToString(),
            AktionenAlternativePoco p => p.Id.ToString(),
            AktionenAuftragPoco p => p.Id.ToString(),
            AktionenAuftragRabattPoco p => p.Id.ToString(),
            AktionenBestellInfoPoco p => p.Id.ToString(),
            AktionenProduktVerknuepfungPoco p => p.Id.ToString(),
            AktionenSessionPoco p => p.Id.ToString(),
            AlphascheinBestellungPoco p => p.Id.ToString(),
            AlphascheinMatchPoco p => p.Id.ToString(),
            AlphascheinPoco p => p.Id.ToString(),
            AlphascheinPositionPoco p => p.Id.ToString(),
            AlphascheinPositionZuschlagPoco p => p.Id.ToString(),
            ArchiveNodePoco p => p.Id.ToString(),
            ArtikelNachfragePoco p => p.Id.ToString(),
            BelegPoco p => p.Id.ToString(),
            BelegSummenPoco p => p.Id.ToString(),
            ChangedPropertyPoco p => "?",
            DokumentDBInfoPoco p => p.DokumentDBInfoNr.ToString(),
            DokumentPoco p => p.DokumentNr.ToString(),
            EinstellungenAktionenPoco p => p.Id.ToString(),
            EinstellungenPoco p => p.Id.ToString(),
            EinstellungenScannerPoco p => "?",
            EvidenzMatchPoco p => p.Id.ToString(),
            EvidenzPoco p => p.Id.ToString(),
            FavoritenPoco p => p.Id.ToString(),
            FibuExportBelegPoco p => p.Id.ToString(),
            FibuExportPoco p => p.Id.ToString(),
            FibuParameterPoco p => p.Id.ToString(),
            FilterPoco p => p.VonDatum.ToString() + ";" + p.BisDatum.ToString(),
            FilterPresetPoco p => "?",
            GutschriftPoco p => p.Id.ToString(),
            OblezaDokumentPoco p => p.Id.ToString(),
            OblezaSyncStatePoco p => p.Id.ToString(),
            KonditionPoco p => p.Id.ToString(),
            KonditionStaffelPoco p => p.Id.ToString(),
            KontraktPoco p => p.Id.ToString(),
            KontraktPositionPoco p => p.Id.ToString(),
            LieferantPoco p => p.IDF + ";" + p.GHKennung,
            MischgruppePoco p => p.Id.ToString(),
            RechnungMatchPoco p => p.Id.ToString(),
            RechnungPoco p => p.Id.ToString(),
            RekoLieferantConfigNamePoco p => p.Id.ToString(),
            RekoLieferantConfigPoco p => p.Id.ToString(),
            RetourePoco p => p.Id.ToString(),
            RueckrufChargePoco p => p.Id.ToString(),
            RueckrufPoco p => p.Id.ToString(),
            RueckstandKopfPoco p => p.Id.ToString(),
            RueckstandNachbestellenPoco p => p.Id.ToString(),
            RueckstandSAPInfoPoco p => p.Id.ToString(),
            RueckstandSAPPoco p => p.Id.ToString(),
            RueckstandSessionPoco p => p.Id.ToString(),
            RueckstandWaWiPoco p => p.Id.ToString(),
            SyncStatePoco p => p.Typ.ToString(),
            TageslieferscheinMatchPoco p => p.Id.ToString(),
            TageslieferscheinPoco p => p.Id.ToString(),
            TageslieferscheinPositionZuschlagPoco p => p.Id.ToString(),
            UserPoco p => p.Id.ToString(),
            VertriebswegPoco p => p.Id.ToString(),
            WareneingangPoco p => p.Id.ToString(),
            WareneingangPositionPoco p => p.Id.ToString(),
            _ => ""
        };
    }
}
