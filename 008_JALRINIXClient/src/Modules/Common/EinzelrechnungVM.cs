/*
 * Presents a Tageslieferschein as an invoice by exposing its Alphascheine as invoice positions in
 * lazily built grid lists. It withholds the visible-position list for some document types and
 * wraps the Storno source document in a new view model.
 */
using JALRINIX.Common.Model;
using JALRINIX.Common.Model.Poco;
using Infragistics.Windows.DataPresenter;
using System.Linq;
using Unity;

namespace JALRINIX.Client.Modules.Common
{
    public class EinzelrechnungVM : TageslieferscheinVM, IRechnungVM, IFreigabeVM, IPinableVM
    {
        public EinzelrechnungVM(TageslieferscheinPoco poco) : base(poco)
        {
        }

        public IRechnungPoco PocoIRechnung { get { return this.Poco; } }

        private DataGridPositionList<IRechnungPositionVM, AlphascheinVM> _positionen;

        public DataGridPositionList<IRechnungPositionVM, AlphascheinVM> Positionen
        {
            get
            {
                // Cached after the first read where Alphascheine is non-null; until then each read
                // returns null and retries.
                if (_positionen == null && Alphascheine != null)
                {
                    _positionen = new DataGridPositionList<IRechnungPositionVM, AlphascheinVM>(Alphascheine.Select(a => (IRechnungPositionVM)a));
                }
                return _positionen;
            }
        }

        private DataGridPositionList<IRechnungPositionVM, AlphascheinVM> _sichtbarePositionen;

        public DataGridPositionList<IRechnungPositionVM, AlphascheinVM> SichtbarePositionen
        {
            get
            {
                if (_sichtbarePositionen == null && Alphascheine != null)
                {
                    // These three types return null without caching, so the check reruns on every
                    // read.
                    if ((this.Typ == TageslieferscheinTyp.Gutschrift) 
                        || (this.Typ == TageslieferscheinTyp.FremdLieferschein) 
                        || (this.Typ == TageslieferscheinTyp.FremdGutschrift))
                    {
                        return null;
                    }

                    // Built from Positionen, which forces that list to be created first.
                    _sichtbarePositionen = new DataGridPositionList<IRechnungPositionVM, AlphascheinVM>(Positionen);
                }
                return _sichtbarePositionen;
            }
        }

        public IRechnungVM StornoVonIRechnungVM
        {
            get
            {
                if (this.StornoVonTageslieferschein != null)
                {
                    // A fresh EinzelrechnungVM is built on each read, so repeated reads give
                    // different objects.
                    return new EinzelrechnungVM(this.StornoVonTageslieferschein.Poco);
                }
                return null;
            }
        }
        public bool IsKopf_Rechnung { get { return true; } }
    }
}
