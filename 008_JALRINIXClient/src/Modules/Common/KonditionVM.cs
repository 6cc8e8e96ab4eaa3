using System;
using JALRINIX.Common.Model;
using JALRINIX.Common.Model.Poco;

namespace JALRINIX.Client.Modules.Common
{
    /// <summary>
    /// View model of a condition (KonditionPoco): validity, discount form, enrolment and the
    /// purchases of the period. The tiers of a position or mixed group share one instance per
    /// condition, so conditions are compared by reference.
    /// </summary>
    public class KonditionVM : BackedViewModel<KonditionPoco>
    {
        public KonditionVM() : this(new KonditionPoco())
        {
        }

        public KonditionVM(KonditionPoco poco) : base(poco)
        {
        }

        public int Id { get => Poco.Id; set { if (!Poco.Id.Equals(value)) { Poco.Id = value; UpdateCalcedFields(); RaisePropertyChanged(nameof(Id)); } } }
        public DateTime GueltigVon { get => Poco.GueltigVon; set { if (!Poco.GueltigVon.Equals(value)) { Poco.GueltigVon = value; UpdateCalcedFields(); RaisePropertyChanged(nameof(GueltigVon)); } } }
        public DateTime? GueltigBis { get => Poco.GueltigBis; set { if (!Poco.GueltigBis.Equals(value)) { Poco.GueltigBis = value; UpdateCalcedFields(); RaisePropertyChanged(nameof(GueltigBis)); } } }
        public RabattformEnum Rabattform { get => Poco.Rabattform; set { if (!Poco.Rabattform.Equals(value)) { Poco.Rabattform = value; UpdateCalcedFields(); RaisePropertyChanged(nameof(Rabattform)); } } }
        public DateTime? EinschreiberVon { get => Poco.EinschreiberVon; set { if (!Poco.EinschreiberVon.Equals(value)) { Poco.EinschreiberVon = value; UpdateCalcedFields(); RaisePropertyChanged(nameof(EinschreiberVon)); } } }
        public DateTime? EinschreiberBis { get => Poco.EinschreiberBis; set { if (!Poco.EinschreiberBis.Equals(value)) { Poco.EinschreiberBis = value; UpdateCalcedFields(); RaisePropertyChanged(nameof(EinschreiberBis)); } } }
        public int? EinschreiberZielmenge { get => Poco.EinschreiberZielmenge; set { if (!Poco.EinschreiberZielmenge.Equals(value)) { Poco.EinschreiberZielmenge = value; UpdateCalcedFields(); RaisePropertyChanged(nameof(EinschreiberZielmenge)); } } }
        public int EinkaufMenge { get => Poco.EinkaufMenge; set { if (!Poco.EinkaufMenge.Equals(value)) { Poco.EinkaufMenge = value; UpdateCalcedFields(); RaisePropertyChanged(nameof(EinkaufMenge)); } } }
        public decimal EinkaufWert { get => Poco.EinkaufWert; set { if (!Poco.EinkaufWert.Equals(value)) { Poco.EinkaufWert = value; UpdateCalcedFields(); RaisePropertyChanged(nameof(EinkaufWert)); } } }
        public decimal EinkaufRabatt { get => Poco.EinkaufRabatt; set { if (!Poco.EinkaufRabatt.Equals(value)) { Poco.EinkaufRabatt = value; UpdateCalcedFields(); RaisePropertyChanged(nameof(EinkaufRabatt)); } } }

        /// <summary>
        /// Enrolled when the condition has an enrolment period.
        /// </summary>
        public bool HatEinschreibung => EinschreiberVon != null && EinschreiberBis != null;
    }
}
