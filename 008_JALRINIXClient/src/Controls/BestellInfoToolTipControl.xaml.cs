/*
 * Tooltip control that takes an order-info content object and derives two true/false flags from
 * it. Setting BestellInfoContent runs a static change callback, which recomputes
 * BestellInfoContentVorhanden and AlternativenContentVorhanden on the same instance. The flags
 * therefore follow the most recently assigned content, unless a caller sets them directly through
 * their public setters.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace JALRINIX.Client.Controls
{
  /// <summary>
  /// Interaction logic for BestellInfoToolTipControl.xaml
  /// </summary>
  public partial class BestellInfoToolTipControl : UserControl, INotifyPropertyChanged
  {
    public BestellInfoToolTipControl()
    {
      // Loads the content defined in the partner XAML file for this control.
      InitializeComponent();
    }

    #region INotifyPropertyChanged implementation

    public event PropertyChangedEventHandler PropertyChanged;

    #endregion

    #region contents

    #region BestellInfoContent-Dependency Property

    // Using a DependencyProperty as the backing store for BestellInfoContent.  This enables animation, styling, binding, etc...
    public static readonly DependencyProperty BestellInfoContentProperty =
        DependencyProperty.Register( nameof( BestellInfoContent ), typeof( BestellInfoTooltipContent ), typeof( BestellInfoToolTipControl ), new PropertyMetadata( OnBestellInfoContentPropertyChanged ) );
    public BestellInfoTooltipContent BestellInfoContent
    {
      get { return (BestellInfoTooltipContent)GetValue( BestellInfoContentProperty ); }
      set { SetValue( BestellInfoContentProperty, value ); }
    }

    /// <summary>
    /// Fires only when the content property receives a different value, so changes made later to
    /// the entry lists of an already assigned object do not recompute the flags.
    /// </summary>
    private static void OnBestellInfoContentPropertyChanged( DependencyObject source, DependencyPropertyChangedEventArgs e ) {
      if (source is BestellInfoToolTipControl control) {
        // A null content, a null list or an empty list each give false, while a list with one or
        // more entries gives true.
        control.BestellInfoContentVorhanden = (e.NewValue is BestellInfoTooltipContent bestellInfoContent) && (bestellInfoContent.TooltipEntries?.Count ?? 0) > 0;
        // Needs more than one alternative: a list with exactly one entry gives false and two
        // entries give true, while null behaves as on the line above.
        control.AlternativenContentVorhanden = ( e.NewValue is BestellInfoTooltipContent alternativenContent ) && ( alternativenContent.AlternativenInfoTooltipEntries?.Count ?? 0 ) > 1;
      }
    }//OnBestellInfoContentPropertyChanged
    #endregion

    #region BestellInfoContentVorhanden-Dependency Property

    // Using a DependencyProperty as the backing store for BestellInfoContentVorhanden.  This enables animation, styling, binding, etc...
    public static readonly DependencyProperty BestellInfoContentVorhandenProperty =
        DependencyProperty.Register( nameof( BestellInfoContentVorhanden ), typeof( bool ), typeof( BestellInfoToolTipControl ), new PropertyMetadata( null ) );
    /// <summary>
    /// Normally written by the content change callback; a value assigned here directly stays until
    /// the next content change overwrites it.
    /// </summary>
    public bool BestellInfoContentVorhanden
    {
      get { return (bool)GetValue( BestellInfoContentVorhandenProperty ); }
      set { SetValue( BestellInfoContentVorhandenProperty, value ); }
    }

    #endregion

    #region AlternativenContentVorhanden-Dependency Property

    // Using a DependencyProperty as the backing store for AlternativenContentVorhanden.  This enables animation, styling, binding, etc...
    public static readonly DependencyProperty AlternativenContentVorhandenProperty =
        DependencyProperty.Register( nameof( AlternativenContentVorhanden ), typeof( bool ), typeof( BestellInfoToolTipControl ), new PropertyMetadata( null ) );
    /// <summary>
    /// Written by the same callback from the alternatives count, and it is overwritten in the same
    /// way on each content change.
    /// </summary>
    public bool AlternativenContentVorhanden
    {
      get { return (bool)GetValue( AlternativenContentVorhandenProperty ); }
      set { SetValue( AlternativenContentVorhandenProperty, value ); }
    }

    #endregion

    #endregion
  }//class BestellInfoToolTipControl
}//space JALRINIX.Client.Controls
