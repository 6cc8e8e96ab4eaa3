using JALRINIX.Common.Model;
using Prism.Interactivity.InteractionRequest;

namespace JALRINIX.Client.Modules.Rueckrufe
{
    /// <summary>
    /// Print options of the recall check list: all recalls, or only those with a warning.
    /// </summary>
    public class RueckrufePrintOptionsConfimation : Confirmation
    {
        public PrintOption Option { get; set; } = PrintOption.All;
    }
}
