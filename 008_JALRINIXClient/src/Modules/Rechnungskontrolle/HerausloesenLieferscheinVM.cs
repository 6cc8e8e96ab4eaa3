/*
 * Holds a source and a target Alphaschein together with an edited supplier node and value for the
 * target. The constructor seeds the edited supplier from the target, and the value only for a
 * target with a nonzero Id. Property changes inside the current target are re-raised as a change
 * of Ziel. A static handler built from the DataDependency attributes raises IstAktiv whenever
 * ZielLieferant, ZielWert or Ziel changes. GetZielPoco combines the target's poco with the edited
 * values.
 */
using QUAVABEX.DataModel;
using JALRINIX.Client.Modules.Common;
using JALRINIX.Common.Model.Poco;
using Prism.Mvvm;
using System.ComponentModel;

namespace JALRINIX.Client.Modules.Rechnungskontrolle
{
    public class HerausloesenLieferscheinVM : BindableBase
    {
        private AlphascheinVM _quelle;
        private AlphascheinVM _ziel;
        private ArchiveNodeVM _zielLieferant;
        private decimal? _zielWert;

        public AlphascheinVM Quelle
        {
            get { return _quelle; }
            set { SetProperty(ref _quelle, value); }
        }

        public AlphascheinVM Ziel
        {
            get { return _ziel; }
            set
            {
                // Detach from the outgoing target first, so a replaced object no longer forwards
                // its changes into this view model.
                if (_ziel != null)
                    _ziel.PropertyChanged -= ZielOnPropertyChanged;

                // Attach only when SetProperty reports an actual change, so the new target's own
                // property changes surface as a Ziel change.
                if (SetProperty(ref _ziel, value))
                    _ziel.PropertyChanged += ZielOnPropertyChanged;
            }
        }

        private void ZielOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // use base because we want to observe only Ziel.PropertyChanged
            // and not accidentally overridden implementation
            base.RaisePropertyChanged(nameof(Ziel));
        }

        public ArchiveNodeVM ZielLieferant
        {
            get { return _zielLieferant; }
            set { SetProperty(ref _zielLieferant, value); }
        }

        public decimal? ZielWert
        {
            get { return _zielWert; }
            set { SetProperty(ref _zielWert, value); }
        }

        [DataDependency(nameof(ZielLieferant)), DataDependency(nameof(ZielWert)), DataDependency(nameof(Ziel))]
        public bool IstAktiv => ZielLieferant != null || ZielWert != null
                                ? true
                                : Ziel.HerausgeloestReduziertAusgangswert;

        public AlphascheinPoco GetZielPoco()
        {
            // Starts from CopyableTrait.Copy of the target's poco, then overwrites the supplier
            // and both value fields with the edited values.
            var poco = CopyableTrait.Copy<AlphascheinPoco>(Ziel.Poco);
            poco.RekoLieferant = ZielLieferant.Poco;
            // A null ZielWert is written as 0 into both Wert and WertRechnung.
            poco.Wert = ZielWert.GetValueOrDefault();
            poco.WertRechnung = ZielWert.GetValueOrDefault();
            return poco;
        }

        public HerausloesenLieferscheinVM(AlphascheinVM quelle, AlphascheinVM ziel)
        {
            Quelle = quelle;
            Ziel = ziel;

            ZielLieferant = ziel.RekoLieferant;
            // A target with Id 0 contributes no value, so ZielWert stays null and IstAktiv then
            // depends on the supplier or on Ziel.
            if (ziel.Id != 0)
            {
                ZielWert = ziel.Wert;
            }

            // Attached after the initial assignments, so those assignments do not trigger the
            // dependency notifications.
            PropertyChanged += PropertyChangedHandler;
        }

        /// <summary>
        /// Built once in the static constructor and shared by every instance, because collecting
        /// the dependencies uses reflection.
        /// </summary>
        private static readonly PropertyChangedEventHandler PropertyChangedHandler;

        static HerausloesenLieferscheinVM()
        {
            // this is a very time consuming because we use reflection to extract all dependencies,
            // so this has to be cache for all herausloesenVM instances
            PropertyChangedHandler = DataDependencyTools
                .PropertyChangedFromDependenciesForRaisePropertyChangedMethod<HerausloesenLieferscheinVM>(
                    DataDependencyTools
                        .CollectDependencies<HerausloesenLieferscheinVM>());
        }
    }
}
