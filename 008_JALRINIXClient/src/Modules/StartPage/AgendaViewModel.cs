using System;
using JALRINIX.Client.Modules.Common;
using JALRINIX.Common.Services;

namespace JALRINIX.Client.Modules.StartPage
{
    /// <summary>
    /// Agenda entry dialog (create and edit): task, due date and remark; OK stores the entry.
    /// </summary>
    public class AgendaViewModel : NotificationDialogViewModel<AgendaNotification>
    {
        private readonly IAgendaService _agendaService;

        public AgendaViewModel(IAgendaService agendaService)
        {
            _agendaService = agendaService;
        }

        protected override void OnConfirmed()
        {
            if (Data.AgendaEintrag.Id == 0)
                Data.AgendaEintrag.Datum = DateTime.Now;
            _agendaService.CreateUpdateAgendaEintrag(Data.AgendaEintrag);
        }
    }
}
