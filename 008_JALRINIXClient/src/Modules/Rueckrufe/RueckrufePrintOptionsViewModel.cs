using JALRINIX.Client.Modules.Common;
using JALRINIX.Common.Model;

namespace JALRINIX.Client.Modules.Rueckrufe
{
    /// <summary>
    /// Print options of the recall check list: all products or only the poison and alcohol ones.
    /// </summary>
    public class RueckrufePrintOptionsViewModel : NotificationDialogViewModel<RueckrufePrintOptionsConfimation>
    {
        public bool IsAll
        {
            get => Data?.Option == PrintOption.All;
            set { if (value) Data.Option = PrintOption.All; }
        }

        public bool IsNotAll
        {
            get => Data?.Option == PrintOption.NotAll;
            set { if (value) Data.Option = PrintOption.NotAll; }
        }
    }
}
