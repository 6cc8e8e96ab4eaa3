using System;
using JALRINIX.Common.Model.Poco;

namespace JALRINIX.Client.Modules.Common
{
    /// <summary>
    /// View model of a batch of a recall (RueckrufChargePoco), shown as a row below its recall.
    /// Kopf is the recall the batch belongs to; Suchtext is the recall's search text, so a
    /// search finds the batches of a found recall.
    /// </summary>
    public class RueckrufChargeVM : BackedViewModel<RueckrufChargePoco>
    {
        private RueckrufVM _kopf;
        private string _suchtext;

        public RueckrufChargeVM() : this(new RueckrufChargePoco())
        {
        }

        public RueckrufChargeVM(RueckrufChargePoco poco) : base(poco)
        {
        }

        public int Id { get => Poco.Id; set { if (!Poco.Id.Equals(value)) { Poco.Id = value; UpdateCalcedFields(); RaisePropertyChanged(nameof(Id)); } } }
        public string Grund { get => Poco.Grund; set { if (!Equals(Poco.Grund, value)) { Poco.Grund = value; UpdateCalcedFields(); RaisePropertyChanged(nameof(Grund)); } } }
        public string Bezeichnung { get => Poco.Bezeichnung; set { if (!Equals(Poco.Bezeichnung, value)) { Poco.Bezeichnung = value; UpdateCalcedFields(); RaisePropertyChanged(nameof(Bezeichnung)); } } }

        /// <summary>
        /// The recall of the batch, wrapped on first use.
        /// </summary>
        public RueckrufVM Kopf
        {
            get => _kopf ?? (Poco.Kopf != null ? _kopf = new RueckrufVM(Poco.Kopf) : null);
            set => SetProperty(ref _kopf, value);
        }

        /// <summary>
        /// An unset expiry date (the default date) shows empty.
        /// </summary>
        public DateTime? VerfalldatumDisplay => Poco.Verfalldatum == default(DateTime) ? (DateTime?)null : Poco.Verfalldatum;

        public string Suchtext
        {
            get => _suchtext;
            set => SetProperty(ref _suchtext, value);
        }
    }
}
