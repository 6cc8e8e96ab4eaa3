/*
 * Builds the read-only German texts of an info window for one contract line taken from the typed
 * notification: the action terms, the enrollment terms, the remarks, and two headings with the
 * contract and enrollment SAP ids. Each text property collects paragraphs in a list, joins them
 * with blank lines, and returns an empty string when no line is set. An enum value with no known
 * wording adds a fallback paragraph and is logged through Logger.LogUnhandledValue. Saving only
 * marks the notification as confirmed; the window changes no data.
 */
using QUAVABEX.UI.Base.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using QUAVABEX.Collections;
using JALRINIX.Client.Modules.Common;
using JALRINIX.Common.Model.Poco;
using JALRINIX.Common.Module.Logging;
using JALRINIX.Common.Model;
// ReSharper disable InconsistentNaming

namespace JALRINIX.Client.Modules.Aktionen
{
    public class AktionsInfoViewModel : EditWindowViewModel<AktionsInfoNotification>
    {
        #region Public Properties

        /// <summary>
        /// Read from the notification on every access, so the texts follow the current line; each
        /// text property returns "" when it is null.
        /// </summary>
        public IKontraktZeileVM KontraktZeile => NotificationTyped.KontraktZeile;

        public string AktionText
        {
            get
            {
                if (KontraktZeile == null)
                    return "";

                KontraktVM kontrakt = KontraktZeile.ZuKontrakt;
                var resultLines = new List<string>();
                // This switch adds exactly one paragraph and so does the next one; an unrecognised
                // value still adds its fallback paragraph, so the text never silently gets
                // shorter.
                switch (kontrakt.Ueberweiser)
                {
                    case KontraktUeberweiserEnum.NichtBeruecksichtigten:
                        resultLines.Add("Überweiser werden nicht berücksichtigt.");
                        break;
                    case KontraktUeberweiserEnum.Beruecksichtigen:
                        resultLines.Add(
                            "Überweiser werden bei der Ermittlung der Staffelmenge berücksichtigt, jedoch nicht rabattiert.");
                        break;
                    case KontraktUeberweiserEnum.BeruecksichtigenRabatt:
                        resultLines.Add("Überweiser werden berücksichtigt und rabattiert.");
                        break;
                    default:
                        resultLines.Add(
                            "Die Information zu den Überweisern konnte nicht ausgewertet werden. Bitte kontaktieren Sie Ihre Bridalin-Kundenbetreuer*in!");
                        Logger.LogUnhandledValue("Die Information zu den Überweisern konnte nicht ausgewertet werden.");
                        break;
                }

                switch (kontrakt.Auszahlung)
                {
                    case KontraktAuszahlungEnum.Auftrag:
                        resultLines.Add("Die Rabattgutschrift wird mit jeder Bestellung ausgestellt.");
                        break;
                    case KontraktAuszahlungEnum.Endabrechnung:
                        resultLines.Add(
                            "Die Rabattgutschrift wird mit der nächsten auf die Auslieferung folgenden Endabrechnung ausgestellt.");
                        break;
                    default:
                        resultLines.Add(
                            "Die Information zur Rabattgutschrift konnte nicht ausgewertet werden. Bitte kontaktieren Sie Ihre Bridalin-Kundenbetreuer*in!");
                        Logger.LogUnhandledValue(
                            "Die Information zur Rabattgutschrift konnte nicht ausgewertet werden.");
                        break;
                }

                // Only an Endabrechnung payout appends the contract's own EndabrechnungText as a
                // third paragraph, so the result has two paragraphs for Auftrag and three for
                // Endabrechnung.
                if (kontrakt.Auszahlung == KontraktAuszahlungEnum.Endabrechnung)
                    resultLines.Add(kontrakt.EndabrechnungText);

                return string.Join("\n\n", resultLines);
            }
        }

        public string EinschreibungText
        {
            get
            {
                // Returns "" unless the line is an Abrufer: after the null check, a false
                // IsAbrufer makes the negated value true and returns early, while true carries on.
                if (KontraktZeile == null || !KontraktZeile?.IsAbrufer == true)
                    return "";
                KontraktVM kontrakt = KontraktZeile.ZuKontrakt;
                KonditionPoco kondition = KontraktZeile.CurrentKondition;
                if (kondition == null)
                    return "";

                var resultLines = new List<string>();
                // Only an explicit true ends the enrollment at the target quantity; false or null
                // falls back to the end date, printed as day.month.year without leading zeros.
                if (kondition.EinschreiberEndeBeiZielmenge == true)
                    resultLines.Add("Die Einschreibung wird bei Erreichung der Zielmenge beendet.");
                else
                    resultLines.Add(
                        $"Die Einschreibung wird zum {kondition.EinschreiberBis:d.M.yyyy} beendet.");
                // The factor is printed with the P format, so 0.8 shows as 80 percent with two
                // decimals in the current culture's notation.
                switch (kondition.EinschreiberAufstocken) {
                    case EinschreiberAufstockungEnum.Einkaufsmengen:
                        resultLines.Add($"Die Einschreibung wird zum Ende ab einem Erreichungsgrad von {kondition.EinschreiberAufstockfaktor:P}" +
                                        " automatisch proportional zu Ihren Einkaufsmengen aufgestockt.");
                        break;
                    case EinschreiberAufstockungEnum.Einschreibemenge:
                        resultLines.Add($"Die Einschreibung wird zum Ende ab einem Erreichungsgrad von {kondition.EinschreiberAufstockfaktor:P}" +
                                        " automatisch proportional zu den eingeschriebenen Mengen aufgestockt.");
                        break;
                    default:
                        resultLines.Add("Die Aufstockbasis für den Erreichungsgrad konnte nicht ausgewertet werden." +
                                        " Bitte kontaktieren Sie Ihre Bridalin-Kundenbetreuer*in!");
                        Logger.LogUnhandledValue("Die Aufstockbasis für den Erreichungsgrad konnte nicht ausgewertet werden.");
                        break;
                }

                // Singular "Monat" only for exactly 1; 0 or 6 give "Monate".
                resultLines.Add($"Eine Einschreibung dauert maximal {kontrakt.AbruferMaximaldauer} " +
                                (kontrakt.AbruferMaximaldauer == 1 ? "Monat" : "Monate") + ".");
                // The latest-enrollment paragraph appears only when the contract has no
                // AbruferEinschreibungBis, and it then uses the condition's EinschreiberBis date.
                if (kontrakt.AbruferEinschreibungBis == null)
                    resultLines.Add($"Eine Einschreibung kann spätestens zum {kondition.EinschreiberBis:d.M.yyyy} erfolgen.");

                // Zero repetitions get their own sentence; any other count is worded by
                // FormatZahlXMal, e.g. 2 gives "zweimal" and 12 gives "12mal".
                if (kontrakt.AbruferWiederholungen == 0)
                    resultLines.Add("Eine Einschreibung kann nicht wiederholt werden.");
                else
                    resultLines.Add("Eine Einschreibung kann " + FormatZahlXMal(kontrakt.AbruferWiederholungen) + " wiederholt werden.");

                // GetValueOrDefault treats null as 0, so the minimum-remaining-days paragraph is
                // skipped for both null and 0.
                if (kondition.EinschreiberWiederholungenTage.GetValueOrDefault() != 0) 
                    resultLines.Add($"Die Aktion muss zumindest {kondition.EinschreiberWiederholungenTage} weitere Tage gültig sein, um eine Einschreibung zu wiederholen.");
                // Null or 0 means this is the first enrollment; otherwise the count is the
                // repetition number, e.g. 3 yields "dritte Wiederholung".
                if (kondition.EinschreiberWiederholungenAnz.GetValueOrDefault() == 0)
                    resultLines.Add("Die aktuelle Einschreibung ist die erste Einschreibung.");
                else
                    resultLines.Add("Die aktuelle Einschreibung ist die " + FormatZahlXte(kondition.EinschreiberWiederholungenAnz.GetValueOrDefault()) + " Wiederholung.");

                return string.Join("\n\n", resultLines);
            }
        }

        public string AnmerkungText
        {
            get
            {
                if (KontraktZeile == null)
                    return "";
                // The fixed footnote is never blank, so when a line is present the result is never
                // empty.
                string fussnote =
                    "Beachten Sie bitte, dass es sich bei den ausgewiesenen Rabatten um Näherungswerte handelt. Die exakte Berechnung erfolgt im Rahmen der Gutschriftserstellung bei Obleza Telnovia.";

                string vorgaenger = "";
                string nachfolger = "";
                // Predecessor and successor lists exist only on KontraktPositionVM; for other line
                // types both texts stay empty and later drop out.
                if (KontraktZeile is KontraktPositionVM pos)
                {
                    if (pos.Vorgaenger != null)
                    {
                        // Each related article becomes one line indented by two spaces, with its
                        // name followed by its PZN in parentheses.
                        string list = string.Join(Environment.NewLine, pos.Vorgaenger
                            .Select(v => $"  {v.RefBezeichnung} ({v.RefPZN})"));
                        // Count 1 picks the singular wording; any other count of a non-null list,
                        // including 0, uses the plural.
                        if (pos.Vorgaenger.Count == 1)
                            vorgaenger =
                                $"Der Artikel hat einen Vorgänger: {Environment.NewLine}{list}{Environment.NewLine}" +
                                "Die Daten vom Vorgänger wurden dem Artikel hinzugerechnet.";
                        else
                            vorgaenger =
                                $"Der Artikel hat folgende Vorgänger: {Environment.NewLine}{list}{Environment.NewLine}" +
                                "Die Daten der Vorgänger wurden dem Artikel hinzugerechnet.";
                    }
                    if (pos.Nachfolger != null)
                    {
                        string list = string.Join(Environment.NewLine, pos.Nachfolger
                            .Select(n => $"  {n.RefBezeichnung} ({n.RefPZN})"));
                        if (pos.Nachfolger.Count == 1)
                            nachfolger = $"Der Artikel hat einen Nachfolger: {Environment.NewLine}{list}.";
                        else
                            nachfolger = $"Der Artikel hat folgende Nachfolger: {Environment.NewLine}{list}.";
                    }

                }

                // Joins both blocks with a blank line even when one is empty; for two empty blocks
                // this is just two line breaks, which the trimming below reduces to "", so the
                // block is filtered out.
                var verknuepfungen = string.Join(Environment.NewLine + Environment.NewLine, vorgaenger, nachfolger);
                
                // Four blocks in fixed order: related articles, footnote, contract text, line
                // text; null texts become "" so Trim can run on them.
                var anmerkungen = new List<string> {verknuepfungen, fussnote, KontraktZeile.ZuKontrakt.Text ?? "", KontraktZeile.Text ?? ""}
                    .Select(a => 
                    {
                        // Trimming removes leading and trailing blank lines, and splitting on all
                        // three line-ending forms treats CRLF, CR and LF text alike.
                        var lines = a.Trim().Split(new[] {"\r\n", "\r", "\n"}, System.StringSplitOptions.None);

                        // Zip pairs each line with the one after it, and a line is dropped when it
                        // and its follower are both blank, so runs of blank lines shrink to one:
                        // "a", "", "", "b" keeps "a", "", "b".
                        var result = lines.Zip(lines.Skip(1).ConcatSingle(""), (l, nextLine) =>
                            {
                                var empty = string.IsNullOrWhiteSpace(l) && string.IsNullOrWhiteSpace(nextLine);
                                return (l, nextLine, empty);
                            })
                            .Where(x => !x.empty)
                            .Select(x => x.l);

                        // Rejoining with "\n" brings every block to LF line endings.
                        return string.Join("\n", result);
                    });

                // Eintrag nur anzeigen, wenn zumindest ein lesbares Zeichen im Eintrag steht
                return string.Join("\n\n", anmerkungen.Where(s => !string.IsNullOrWhiteSpace(s.ToString())));
            }
        }

        /// <summary>
        /// With no line, the null-conditional yields null and the heading reads "Aktion (Kontrakt
        /// )".
        /// </summary>
        public string AktionUeberschrift => "Aktion (Kontrakt " + KontraktZeile?.ZuKontrakt.SAPId + ")";
        /// <summary>
        /// If CurrentKondition is null the number stays empty, like the text properties, which guard
        /// against it.
        /// </summary>
        public string EinschreibungUeberschrift => "Einschreibung (Kontrakt " + KontraktZeile?.CurrentKondition?.EinschreiberSAPId + ")";
        #endregion

        #region Private Member Functions
        /// <summary>
        /// Spells out 1 to 9 as German adverbs; any other value, such as 10 or a negative, becomes
        /// digits plus "mal". It is only called with non-zero counts.
        /// </summary>
        private string FormatZahlXMal(int eingabe)
        {
            switch (eingabe)
            {
                case 1: return "einmal";
                case 2: return "zweimal";
                case 3: return "dreimal";
                case 4: return "viermal";
                case 5: return "fünfmal";
                case 6: return "sechsmal";
                case 7: return "siebenmal";
                case 8: return "achtmal";
                case 9: return "neunmal";
                default: return $"{eingabe}mal";
            }
        }

        /// <summary>
        /// Ordinal words for 1 to 9; any other value becomes the number followed by a period, e.g.
        /// 12 gives "12.".
        /// </summary>
        private string FormatZahlXte(int eingabe)
        {
            switch (eingabe)
            {
                case 1: return "erste";
                case 2: return "zweite";
                case 3: return "dritte";
                case 4: return "vierte";
                case 5: return "fünfte";
                case 6: return "sechste";
                case 7: return "siebente";
                case 8: return "achte";
                case 9: return "neunte";
                default: return $"{eingabe}.";
            }
        }


        #endregion

        #region Protected Member Functions

        protected override void OnInitialize()
        {
            base.OnInitialize();
        }


        protected override void OnLoadContent(bool initialLoad)
        {
            base.OnLoadContent(initialLoad);
        }

        protected override void OnUnloadContent()
        {
            base.OnUnloadContent();
        }

        protected override Task<ValidationError> OnValidate()
        {
            return null;
        }

        /// <summary>
        /// Saving only sets Confirmed on the notification; nothing else is stored.
        /// </summary>
        protected override void OnSave()
        {
            NotificationTyped.Confirmed = true;
        }

        /// <summary>
        /// Always reports no pending changes, as the window edits nothing.
        /// </summary>
        protected override bool IsSaveRequiredImpl()
        {
            return false;
        }

        /// <summary>
        /// Cancel leaves Confirmed as it was.
        /// </summary>
        protected override void OnCancel()
        {
        }
        #endregion
    }
}
