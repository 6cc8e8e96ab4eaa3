using System.Collections.Generic;
using JALRINIX.Common.Model.Poco;

namespace JALRINIX.Client.Modules.Common
{
    /// <summary>
    /// View model of a tier (KonditionStaffelPoco) of a contract position or mixed group. Its
    /// conditions come from the maps passed in, so all tiers pointing to the same condition (by
    /// key) share one KonditionVM; a condition not in the map yet is added to it.
    /// </summary>
    public class KonditionStaffelVM : BackedViewModel<KonditionStaffelPoco>
    {
        /// <summary>
        /// Tier of a mixed group: only a group condition.
        /// </summary>
        public KonditionStaffelVM(KonditionStaffelPoco poco, MischgruppeVM mischgruppe, Dictionary<KonditionPoco, KonditionVM> mgKondPoco2Vm)
            : this(poco, mischgruppe, mgKondPoco2Vm, null)
        {
        }

        /// <summary>
        /// Tier of a contract position: its position condition, and the group condition when the
        /// position belongs to a mixed group.
        /// </summary>
        public KonditionStaffelVM(KonditionStaffelPoco poco, KontraktPositionVM kontraktPosition, Dictionary<KonditionPoco, KonditionVM> mgKondPoco2Vm, Dictionary<KonditionPoco, KonditionVM> kpKondPoco2Vm)
            : this(poco, (IKontraktZeileVM)kontraktPosition, mgKondPoco2Vm, kpKondPoco2Vm)
        {
        }

        private KonditionStaffelVM(KonditionStaffelPoco poco, IKontraktZeileVM kontraktZeile, Dictionary<KonditionPoco, KonditionVM> mgKondPoco2Vm, Dictionary<KonditionPoco, KonditionVM> kpKondPoco2Vm)
            : base(poco)
        {
            KontraktZeile = kontraktZeile;
            ZuMGKondition = Lookup(poco.ZuMGKondition, mgKondPoco2Vm);
            ZuKPKondition = Lookup(poco.ZuKPKondition, kpKondPoco2Vm);
        }

        private static KonditionVM Lookup(KonditionPoco kondition, Dictionary<KonditionPoco, KonditionVM> map)
        {
            if (kondition == null)
                return null;
            if (map == null)
                return new KonditionVM(kondition);
            if (!map.TryGetValue(kondition, out var vm))
                map.Add(kondition, vm = new KonditionVM(kondition));
            return vm;
        }

        public IKontraktZeileVM KontraktZeile { get; }

        public KonditionVM ZuKPKondition { get; }

        public KonditionVM ZuMGKondition { get; }

        /// <summary>The group condition, else the position condition.</summary>
        public KonditionVM MgThenKpKondition => ZuMGKondition ?? ZuKPKondition;

        /// <summary>The position condition, else the group condition.</summary>
        public KonditionVM KpThenMgKondition => ZuKPKondition ?? ZuMGKondition;

        /// <summary>
        /// Enrolled when both the position and the group view of the tier's condition have an
        /// enrolment period; the forecasts read those dates.
        /// </summary>
        public bool IsEingeschrieben => (MgThenKpKondition?.HatEinschreibung ?? false) && (KpThenMgKondition?.HatEinschreibung ?? false);

        public bool IsMgStaffel => Poco.IsMgStaffel;

        public int? Staffelmenge { get => Poco.Staffelmenge; set { if (!Poco.Staffelmenge.Equals(value)) { Poco.Staffelmenge = value; UpdateCalcedFields(); RaisePropertyChanged(nameof(Staffelmenge)); } } }
        public decimal? Staffelwert { get => Poco.Staffelwert; set { if (!Poco.Staffelwert.Equals(value)) { Poco.Staffelwert = value; UpdateCalcedFields(); RaisePropertyChanged(nameof(Staffelwert)); } } }
        public decimal? FaktorRabatt { get => Poco.FaktorRabatt; set { if (!Poco.FaktorRabatt.Equals(value)) { Poco.FaktorRabatt = value; UpdateCalcedFields(); RaisePropertyChanged(nameof(FaktorRabatt)); } } }
        public decimal? FixPreis { get => Poco.FixPreis; set { if (!Poco.FixPreis.Equals(value)) { Poco.FixPreis = value; UpdateCalcedFields(); RaisePropertyChanged(nameof(FixPreis)); } } }
        public decimal? PreisZuschuss { get => Poco.PreisZuschuss; set { if (!Poco.PreisZuschuss.Equals(value)) { Poco.PreisZuschuss = value; UpdateCalcedFields(); RaisePropertyChanged(nameof(PreisZuschuss)); } } }
        public int? NaturalrabattMenge { get => Poco.NaturalrabattMenge; set { if (!Poco.NaturalrabattMenge.Equals(value)) { Poco.NaturalrabattMenge = value; UpdateCalcedFields(); RaisePropertyChanged(nameof(NaturalrabattMenge)); } } }
        public bool OnlyForSession { get => Poco.OnlyForSession; set { if (!Poco.OnlyForSession.Equals(value)) { Poco.OnlyForSession = value; UpdateCalcedFields(); RaisePropertyChanged(nameof(OnlyForSession)); } } }

        /// <summary>
        /// Discount planned in the session for this tier; its change is what the position and
        /// the mixed group listen to.
        /// </summary>
        public RabattGeplant? SessionRabatt { get => Poco.SessionRabatt; set => SessionRabatt_SetPoco(value); }

        public void SessionRabatt_SetPoco(RabattGeplant? value)
        {
            if (!Equals(Poco.SessionRabatt, value))
            {
                Poco.SessionRabatt = value;
                UpdateCalcedFields();
                RaisePropertyChanged(nameof(SessionRabatt));
            }
        }
    }
}
