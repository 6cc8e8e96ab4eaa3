using JALRINIX.Common.Model.Poco;
using Prism.Interactivity.InteractionRequest;

namespace JALRINIX.Client.Modules.StartPage
{
    /// <summary>
    /// Agenda entry dialog: the entry to create or edit; the task text can be changed only with
    /// IsAufgabeEnabled, nothing with IsReadonly.
    /// </summary>
    public class AgendaNotification : Confirmation
    {
        public AgendaPoco AgendaEintrag { get; set; }
        public bool IsAufgabeEnabled { get; set; }
        public bool IsReadonly { get; set; }
    }
}
