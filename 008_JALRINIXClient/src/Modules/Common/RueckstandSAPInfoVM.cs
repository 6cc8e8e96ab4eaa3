/*
 * Presents one SAP info entry of a backlog as a bindable view model, passing each property
 * straight through to RueckstandSAPInfoPoco. Every setter writes the POCO only when the value
 * differs, then recalculates derived fields and raises the property change. The head is wrapped in
 * RueckstandSAPVM once at construction, and its private setter keeps the POCO's head reference in
 * step with that wrapper.
 */
using JALRINIX.Common.Model.Poco;

namespace JALRINIX.Client.Modules.Common
{
    public class RueckstandSAPInfoVM : BackedViewModel<RueckstandSAPInfoPoco>
    {
        public RueckstandSAPInfoVM() : this(new RueckstandSAPInfoPoco()) { }

        public RueckstandSAPInfoVM(RueckstandSAPInfoPoco poco) : base(poco)
        {
            // A null head in the POCO stays a null Kopf rather than an empty RueckstandSAPVM.
            _Kopf = Poco.Kopf == null ? null : new RueckstandSAPVM(Poco.Kopf);

            UpdateCalcedFields();
        }

        public int Id
        {
            get { return Poco.Id; }
            set
            {
                // The equality check keeps repeated assignment of the same value from triggering
                // recalculation or change notifications.
                if (Poco.Id != value)
                {
                    Poco.Id = value;
                    UpdateCalcedFields();
                    RaisePropertyChanged(nameof(Id));
                }
            }
        }
        private RueckstandSAPVM _Kopf;
        public RueckstandSAPVM Kopf
        {
            get { return _Kopf; }
            // Writes the wrapper's POCO back into Poco.Kopf, or null when the head is cleared, and
            // then recalculates.
            private set { SetProperty(ref _Kopf, value, () => { Poco.Kopf = _Kopf?.Poco; UpdateCalcedFields(); }, nameof(Kopf)); }
        }

        public int PosNr
        {
            get { return Poco.PosNr; }
            set
            {
                if (Poco.PosNr != value)
                {
                    Poco.PosNr = value;
                    UpdateCalcedFields();
                    RaisePropertyChanged(nameof(PosNr));
                }
            }
        }

        public string Code
        {
            get { return Poco.Code; }
            set
            {
                // String comparison here is by value, so assigning equal text from another
                // instance changes nothing.
                if (Poco.Code != value)
                {
                    Poco.Code = value;
                    UpdateCalcedFields();
                    RaisePropertyChanged(nameof(Code));
                }
            }
        }
        public string Text
        {
            get { return Poco.Text; }
            set
            {
                if (Poco.Text != value)
                {
                    Poco.Text = value;
                    UpdateCalcedFields();
                    RaisePropertyChanged(nameof(Text));
                }
            }
        }
        public string ExternalText1
        {
            get { return Poco.ExternalText1; }
            set
            {
                if (Poco.ExternalText1 != value)
                {
                    Poco.ExternalText1 = value;
                    UpdateCalcedFields();
                    RaisePropertyChanged(nameof(ExternalText1));
                }
            }
        }
        public string ExternalText2
        {
            get { return Poco.ExternalText2; }
            set
            {
                if (Poco.ExternalText2 != value)
                {
                    Poco.ExternalText2 = value;
                    UpdateCalcedFields();
                    RaisePropertyChanged(nameof(ExternalText2));
                }
            }
        }
        public string ExternalText3
        {
            get { return Poco.ExternalText3; }
            set
            {
                if (Poco.ExternalText3 != value)
                {
                    Poco.ExternalText3 = value;
                    UpdateCalcedFields();
                    RaisePropertyChanged(nameof(ExternalText3));
                }
            }
        }
        public string ExternalText4
        {
            get { return Poco.ExternalText4; }
            set
            {
                if (Poco.ExternalText4 != value)
                {
                    Poco.ExternalText4 = value;
                    UpdateCalcedFields();
                    RaisePropertyChanged(nameof(ExternalText4));
                }
            }
        }
    }
}
