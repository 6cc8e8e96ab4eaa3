/*
 * Carries data into and out of the session-closing dialog. The caller fills in the session, the
 * contracts and the totals. The dialog writes back the action to run after it closes, plus a
 * warning flag and a release flag for each group.
 */
using System.Collections.Immutable;
using JALRINIX.Client.Modules.Common;

namespace JALRINIX.Client.Modules.Aktionen
{
    public class SessionAbschlussNotification : Prism.Interactivity.InteractionRequest.Confirmation
    {
        public AktionenSessionVM Session { get; set; }

        public ImmutableList<KontraktVM> Kontrakte { get; set; }

        public decimal? GesamtWarenwert { get; set; }

        public decimal? GesamtRabattWertBestellung { get; set; }

        public decimal? GesamtRabattZusaetzlichFaktor { get; set; }

        public AfterCloseAction DoAfterCloseAction { get; set; }

        public bool SammelHatWarnungen { get; set; }

        public bool AuftragHatWarnungen { get; set; }

        public bool AbruferHatWarnungen { get; set; }

        public bool SammelFreigegeben { get; set; }

        public bool AuftragFreigegeben { get; set; }

        public bool AbruferFreigegeben { get; set; }

    }
}
