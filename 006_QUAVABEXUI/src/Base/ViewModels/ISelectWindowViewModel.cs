using System.Threading.Tasks;
using System.Windows.Input;
using QUAVABEX.UI.Base.Interactions;
using Prism.Commands;
using Prism.Interactivity.InteractionRequest;

namespace QUAVABEX.UI.Base.ViewModels
{
	/// <summary>
	/// ViewModel mit Bestätigen/Abbrechen.
	/// </summary>
	public interface ISelectWindowViewModel : IWindowViewModel
	{
		DelegateCommand CancelCommand { get; }

		void Confirm();

		Task Cancel();
	}

	/// <summary>
	/// ViewModel, dessen View aus der Region in ein eigenes Fenster gelöst werden kann.
	/// </summary>
	public interface IUndockableWindowViewModel : IWindowViewModel
	{
		ICommand OpenViewInOwnWindowCommand { get; set; }

		DialogInteractionRequest<IConfirmation> UndockWindowViewRequest { get; set; }

		bool IsUndockAllowed { get; }
	}
}
