using JALRINIX.Common.Model.Poco;

namespace JALRINIX.Client.Modules.Common
{
    /// <summary>
    /// View model of a return (RetourePoco), as referenced by agenda entries and evidences.
    /// </summary>
    public class RetoureVM : BackedViewModel<RetourePoco>
    {
        public RetoureVM() : this(new RetourePoco())
        {
        }

        public RetoureVM(RetourePoco poco) : base(poco)
        {
        }

        public int Id { get => Poco.Id; set { if (!Poco.Id.Equals(value)) { Poco.Id = value; UpdateCalcedFields(); RaisePropertyChanged(nameof(Id)); } } }
        public string Vorgangsnummer { get => Poco.Vorgangsnummer; set { if (!Equals(Poco.Vorgangsnummer, value)) { Poco.Vorgangsnummer = value; UpdateCalcedFields(); RaisePropertyChanged(nameof(Vorgangsnummer)); } } }
        public string ExterneNummer { get => Poco.ExterneNummer; set { if (!Equals(Poco.ExterneNummer, value)) { Poco.ExterneNummer = value; UpdateCalcedFields(); RaisePropertyChanged(nameof(ExterneNummer)); } } }
        public string LieferantenName { get => Poco.LieferantenName; set { if (!Equals(Poco.LieferantenName, value)) { Poco.LieferantenName = value; UpdateCalcedFields(); RaisePropertyChanged(nameof(LieferantenName)); } } }
        public int PZN { get => Poco.PZN; set { if (!Poco.PZN.Equals(value)) { Poco.PZN = value; UpdateCalcedFields(); RaisePropertyChanged(nameof(PZN)); } } }
        public string Bezeichnung { get => Poco.Bezeichnung; set { if (!Equals(Poco.Bezeichnung, value)) { Poco.Bezeichnung = value; UpdateCalcedFields(); RaisePropertyChanged(nameof(Bezeichnung)); } } }
    }
}
