using System;
using System.Threading.Tasks;
using System.Windows.Threading;
using QUAVABEX.UI.Base.CloseStrategies;
using QUAVABEX.UI.Base.Interactions;
using QUAVABEX.UI.Base.Regions;
using QUAVABEX.UI.Controls.Dialogs;
using Prism;
using Prism.Interactivity.InteractionRequest;
using Prism.Regions;

namespace QUAVABEX.UI.Base.ViewModels
{
	/// <summary>
	/// ViewModel einer View in einer Region oder in einem eigenen Fenster (siehe WindowViewModel).
	/// </summary>
	public interface IWindowViewModel : IInteractionRequestAware, IParentViewModelAware, IActiveAware, IConfirmNavigationRequest
	{
		new INotification Notification { get; }
		Dispatcher CurrentDispatcher { get; }
		bool IsOwnWindow { get; set; }
		bool IsModal { get; set; }
		bool IsSaveRequired { get; }
		bool IsContentLoaded { get; }
		bool IsContentShown { get; }
		ICloseStrategy CloseStrategy { get; set; }
		object ParentViewModel { get; }
		object RequestsHandledBy { get; set; }
		DialogInteractionRequest<MessageBoxNotification> MessageBoxRequest { get; }
		DialogInteractionRequest<WaitViewNotification> WaitDialogRequest { get; }
		DialogInteractionRequest<WaitViewNotification> WaitDialogSeparateUIThreadRequest { get; }
		event EventHandler NotificationChanged;
		void Initialize();
		void Deinitialize();
		[Obsolete("Was renamed to deinitialize")]
		void Dispose();
		Task LoadContent();
		Task ShowContent();
		Task UnloadContent();
		Task<bool> CloseContent(CloseContentReason reason);
		Task CloseView();
		Task<bool> CloseView(CloseContentReason action);
		Task<bool> TrySetNotification(INotification notification);
		void RegisterChild(IWindowViewModel child);
		void UnregisterChild(IWindowViewModel child);
	}
}
