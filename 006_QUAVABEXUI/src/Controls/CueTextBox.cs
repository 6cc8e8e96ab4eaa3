/*
 * TextBox that exposes cue banner text and an Enter-as-Tab switch as dependency properties, so
 * both can be bound or styled, and passes every KeyDown to the EmulateTabOnEnterIfConfigured
 * helper.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using QUAVABEX.UI.Controls.InputFields;

namespace QUAVABEX.UI.Controls
{
  public class CueTextBox : TextBox, InputFields.IEmulateTabOnEnterInputField
  {
    public CueTextBox()
    {
      this.KeyDown += this.tbContent_KeyDown;
    }

    public string CueBannerText
    {
      get { return (string)this.GetValue(CueBannerTextProperty); }
      set { this.SetValue(CueBannerTextProperty, value); }
    }

    public bool EmulateTabOnEnter
    {
      get { return (bool)this.GetValue(EmulateTabOnEnterProperty); }
      set { this.SetValue(EmulateTabOnEnterProperty, value); }
    }

    /// <summary>
    /// Defaults to an empty string; this class only stores it and never reads it.
    /// </summary>
    public static readonly DependencyProperty CueBannerTextProperty
      = DependencyProperty.Register(
        nameof(CueBannerText),
        propertyType: typeof(string),
        ownerType: typeof(CueTextBox),
        new PropertyMetadata(""));

    /// <summary>
    /// The default is read from Configuration once, when the static field is initialized, so later
    /// changes there do not alter it.
    /// </summary>
    public static readonly DependencyProperty EmulateTabOnEnterProperty
      = DependencyProperty.Register(
        nameof(EmulateTabOnEnter),
        propertyType: typeof(bool),
        ownerType: typeof(CueTextBox),
        new PropertyMetadata(Configuration.EmulateTabOnEnterDefault));

    private void tbContent_KeyDown(object sender, KeyEventArgs e)
    {
      this.EmulateTabOnEnterIfConfigured(e);
    }

  }
}
