using JALRINIX.Common.Model;
using JALRINIX.Common.Model.Poco;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;

namespace JALRINIX.Common.Services.Impl
{
    /// <summary>
    /// Prüfungen für die Warnungen der Aktionen: Mindestwert und Mindestmenge des Kontrakts,
    /// Mindest- und Maximalmenge der Position, und welche Artikel überhaupt einen Rabatt haben.
    /// </summary>
    public partial class AktionenService
    {
        /// <summary>
        /// PZNs der Positionen, für die im Modell ein Rabatt oder Naturalrabatt geplant ist, an der
        /// Position selbst oder an ihrer Mischgruppe.
        /// </summary>
        private static HashSet<int> GetPznsWithRabatt(ImmutableList<KontraktPoco> kontrakte, TempModel rabattModel)
        {
            var result = new HashSet<int>();
            foreach (var kp in kontrakte.SelectMany(k => k.KontraktPositionen))
            {
                var rabatt = rabattModel.Get(kp).rabattGeplant;
                var hatRabatt = rabatt.RabattForKontrakt != 0m || rabatt.RabattNaturalDraufgabe != 0;
                if (!hatRabatt && kp.TeilVonMg != null)
                {
                    var mgRabatt = rabattModel.Get(kp.TeilVonMg).rabattGeplant;
                    hatRabatt = mgRabatt.RabattForKontrakt != 0m || mgRabatt.RabattNaturalDraufgabe != 0;
                }
                if (hatRabatt)
                    result.Add(kp.PZN);
            }
            return result;
        }

        /// <summary>
        /// Ob der Kontrakt seinen Mindestwert (bestellt plus eingekauft) verfehlt und ob eine seiner
        /// Positionen ihre Mindestmenge verfehlt. Ein Mindestwert von 0 gilt als erfüllt.
        /// </summary>
        private static (bool mindestwertUnterschritten, bool mindestmengeUnterschritten) CheckMindestwertMindestmenge(KontraktPoco kontrakt, TempModel rabattModel)
        {
            var wert = 0m;
            var mindestmengeUnterschritten = false;
            foreach (var kp in kontrakt.KontraktPositionen)
            {
                var rabatt = rabattModel.Get(kp).rabattGeplant;
                wert += rabatt.WertBestellung + kp.EinkaufWert;
                if (IsMindestmengeUnterschritten(ref rabatt, kp))
                    mindestmengeUnterschritten = true;
            }
            var mindestwertUnterschritten = kontrakt.Mindestwert > 0m && wert < kontrakt.Mindestwert;
            return (mindestwertUnterschritten, mindestmengeUnterschritten);
        }

        /// <summary>
        /// Die Position hat eine Mindestmenge, und bestellt plus eingekauft bleibt darunter.
        /// </summary>
        private static bool IsMindestmengeUnterschritten(ref RabattGeplant rabatt, KontraktPositionPoco pos)
        {
            return pos.Mindestmenge > 0 && rabatt.MengeBestellung + pos.EinkaufMenge < pos.Mindestmenge;
        }

        /// <summary>
        /// Die Position hat eine Maximalmenge, und bestellt plus eingekauft erreicht sie.
        /// </summary>
        private static bool IsMaximalbestellmengeErreicht(ref RabattGeplant rabatt, KontraktPositionPoco pos)
        {
            return pos.Maximalmenge.HasValue && rabatt.MengeBestellung + pos.EinkaufMenge >= pos.Maximalmenge.Value;
        }
    }
}
