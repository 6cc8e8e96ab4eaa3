using System.Windows.Controls;

namespace JALRINIX.Client.Modules.Filter {
  /// <summary>
  /// Interaction logic for FilterView.xaml
  /// </summary>
  public partial class FilterView : QUAVABEX.UI.Base.Views.BaseUserControl {
    /// <summary>
    /// The view has no logic of its own; behaviour lives in FilterViewModel.
    /// </summary>
    public FilterView() {
      InitializeComponent();
    }
  }
}
