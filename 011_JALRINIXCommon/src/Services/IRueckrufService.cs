using JALRINIX.Common.Model.Poco;
using System;
using System.Collections.Generic;

namespace JALRINIX.Common.Services
{
    /// <summary>
    /// Recall contract: finding open recalls, completing or lifting them, and creating returns from
    /// a recall quantity.
    /// </summary>
    public interface IRueckrufService
    {
        /// <summary>
        /// Finds aktuell GültigB. listeType.Aktuell and setzt die Vervollständigung auf Vervollständigt, wenn alle Warenbegleitscheine zugeordnet sind, ansonsten Lässt die standardmäßige Vervollständigung
        /// </summary>
        List<RueckrufPoco> FindAktuelle();

        /// <summary>
        /// Gibt alle aktuellen / offenen Rückrufe (=Rückrufe mit gültigB == false) aus der Datenbank zurück,
        /// die diese Bedingung, bzw. (OR) die Bedingung dass die Aktion (RueckrufArt in Datenbank) "IN_PROGRESS"
        /// ist, erfüllen.
        /// Zusätzlich wird die Evidenz-Info in den statistics im RueckrufPoco gesetzt.
        /// Sortiert wird nicht (wurde in EPharm auch nicht gsaortiert)
        /// </summary>
        List<RueckrufPoco> FindAktuelleUnionFiltered(DateTime? von, DateTime? bis);

        /// <summary>
        /// Both bounds are optional; null leaves that side of the date range open.
        /// </summary>
        List<RueckrufPoco> FindFiltered(DateTime? von, DateTime? bis);

        /// <summary>
        /// Änderungen an RueckrufPositionen werden NICHT in die Datenbank übernommen!
        /// Vorbedingung: Rueckrufeposition muss in der Datenbank existieren.
        /// </summary>
        /// <param name="rueckrufe">zu erledigende Rueckrufe,
        /// manuelle Änderungen an Felder in RueckrufPoccos werden nicht mit in DB übernommen</param>
        void RueckrufErledigen(IEnumerable<RueckrufPoco> rueckrufe, DateTime? now, UserPoco user);

        /// <summary>
        /// Counterpart to RueckrufErledigen for the given recalls.
        /// </summary>
        void RueckrufAufheben(IEnumerable<RueckrufPoco> rueckrufe);

        /// <summary>
        /// Writes the passed poco; contrast with RueckrufErledigen, which ignores manual field
        /// edits.
        /// </summary>
        void UpdateRueckruf(RueckrufPoco poco);
        /// <summary>
        /// Nuance wegen datenbankgenerierter BELEGNR  
        /// </summary>
        void RetoureFor(RueckrufPoco rueckruf, /* in */ int menge, LieferantPoco lieferant, UserPoco angelegtDurch);
    }
}
