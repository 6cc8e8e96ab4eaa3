using JALRINIX.Common.Model;
using JALRINIX.Common.Model.Poco;

namespace JALRINIX.Client.Modules.Common
{
    /// <summary>
    /// View model of the invoice-check configuration of a supplier node (RekoLieferantConfigPoco).
    /// </summary>
    public class RekoLieferantConfigVM : BackedViewModel<RekoLieferantConfigPoco>
    {
        public RekoLieferantConfigVM() : this(new RekoLieferantConfigPoco())
        {
        }

        public RekoLieferantConfigVM(RekoLieferantConfigPoco poco) : base(poco)
        {
        }

        public RechnungsKontrolleTyp RekoTyp { get => Poco.RekoTyp; set { if (!Poco.RekoTyp.Equals(value)) { Poco.RekoTyp = value; UpdateCalcedFields(); RaisePropertyChanged(nameof(RekoTyp)); } } }
        public string ForderungMailAdresse { get => Poco.ForderungMailAdresse; set { if (!Equals(Poco.ForderungMailAdresse, value)) { Poco.ForderungMailAdresse = value; UpdateCalcedFields(); RaisePropertyChanged(nameof(ForderungMailAdresse)); } } }
    }
}
