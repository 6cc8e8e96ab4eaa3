/*
 * Reuses TageslieferscheinVM unchanged and adds only the position and release interfaces plus an
 * always-true marker.
 */
using JALRINIX.Common.Model.Poco;

namespace JALRINIX.Client.Modules.Common
{
    public class TageslieferscheinPositionVM : TageslieferscheinVM, IRechnungPositionVM, IFreigabeVM
    {
        public TageslieferscheinPositionVM(TageslieferscheinPoco poco)
            : base(poco)
        {
        }

        public bool RechnungPositionsMarker { get { return true; } }
    }
}
