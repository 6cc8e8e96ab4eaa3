/*
 * Code-behind for a user control that only loads its XAML-defined components.
 */
using QUAVABEX.UI.Base.Views;

namespace JALRINIX.Client.Modules.OffeneLieferungen
{
  public partial class ArtikelNachfrageView : BaseUserControl
  {
    public ArtikelNachfrageView()
    {
      InitializeComponent();
    }
  }
}
