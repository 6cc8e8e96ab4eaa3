using System.Windows;
using QUAVABEX.Logging;
using QUAVABEX.UI.Base.Views;
using JALRINIX.Client.Controls;
using JALRINIX.Client.Data;

namespace JALRINIX.Client.Modules.Archive
{
	/// <summary>
	/// Static part of the Belegarchiv
	/// </summary>
	public partial class ArchiveView : BaseUserControl
	{
		/// <summary>
		/// Parameterless contructor for XAML initialization
		/// </summary>
		public ArchiveView()
		{
			Name = "Root";
			InitializeComponent();

			// initialize docAndQueue control, needed for normal (non-async) scan
			HDDocumentManagerService documentMgr = new HDDocumentManagerService();
			// This must run after InitializeComponent, which creates docAndQueue.
			docAndQueue.InitControl(documentMgr);

			Loaded += ThisLoaded;
			Unloaded += ThisUnloaded;

			ViewModelChangedAdd((ArchiveViewModel vm) =>
			{
				docAndQueue.pvLB.Dokumente.SetBinding(System.Windows.Controls.ItemsControl.ItemsSourceProperty,
					new System.Windows.Data.Binding("Dokumente") { Source = vm });
			});
		}

		/// <summary>
		/// Typed access to ViewModel
		/// </summary>
		private ArchiveViewModel ViewModelTyped => ViewModel as ArchiveViewModel;

		private bool _initialLoad = true;

		private void ThisLoaded(object sender, RoutedEventArgs e)
		{
			// Only the first load binds the list to DataContext. Later view model changes rebind
			// through the callback registered in the constructor.
			if (_initialLoad)
			{
				docAndQueue.pvLB.Dokumente.SetBinding(System.Windows.Controls.ItemsControl.ItemsSourceProperty,
					new System.Windows.Data.Binding("Dokumente") { Source = DataContext });
			}

			// remove existing eventHandler, because we shouldn't have more than one registered
			ViewModelTyped.DocumentLoad -= docAndQueue.DoLoadDocumentFromFile;
			// Unsubscribing first keeps each handler registered only once, because Loaded fires
			// again whenever the view is re-added to the visual tree. Subscribing twice would run
			// one load or scan twice.
			ViewModelTyped.DocumentLoad += docAndQueue.DoLoadDocumentFromFile;
			ViewModelTyped.DocumentScan -= docAndQueue.DoScan;
			ViewModelTyped.DocumentScan += docAndQueue.DoScan;
			ViewModelTyped.GetQueueSelectedItem -= docAndQueue.GetQueueSelectedItem;
			ViewModelTyped.GetQueueSelectedItem += docAndQueue.GetQueueSelectedItem;

			// Cleared only after the handlers are attached, so later loads skip the DataContext
			// binding.
			_initialLoad = false;

			// set focus on datagrid
			ViewModelTyped.IsDataGridFocused = true;
		}

		/// <summary>
		/// Unloaded can fire without the view being discarded, so ThisLoaded has to restore these
		/// subscriptions.
		/// </summary>
		private void ThisUnloaded(object sender, RoutedEventArgs e)
		{
			// remove eventHandler so we don't get funny side-effects
			ViewModelTyped.DocumentLoad -= docAndQueue.DoLoadDocumentFromFile;
			ViewModelTyped.DocumentScan -= docAndQueue.DoScan;
			ViewModelTyped.GetQueueSelectedItem -= docAndQueue.GetQueueSelectedItem;
		}
	}
}
