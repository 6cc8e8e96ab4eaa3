using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace QUAVABEX.UI.Controls
{
  /// <summary>
  /// Menu button with an icon above its text. The visible button is an inner Button of the template
  /// (callers colour it via FindVisualChild&lt;Button&gt;); its click bubbles up as this button's Click,
  /// and runs Command and ButtonCommand (with ButtonCommandParameter).
  /// </summary>
  public class MenuButton2 : Button
  {
    public static readonly DependencyProperty IconProperty
      = DependencyProperty.Register(nameof(Icon), typeof(object), typeof(MenuButton2));

    public static readonly DependencyProperty ButtonCommandProperty
      = DependencyProperty.Register(nameof(ButtonCommand), typeof(ICommand), typeof(MenuButton2));

    public static readonly DependencyProperty ButtonCommandParameterProperty
      = DependencyProperty.Register(nameof(ButtonCommandParameter), typeof(object), typeof(MenuButton2));

    public MenuButton2()
    {
      Template = MenuButtonTemplate.Create(typeof(MenuButton2), typeof(Button));
      Focusable = false;
      AddHandler(ClickEvent, new RoutedEventHandler(InnerButton_Click));
    }

    public object Icon
    {
      get { return GetValue(IconProperty); }
      set { SetValue(IconProperty, value); }
    }

    public ICommand ButtonCommand
    {
      get { return (ICommand)GetValue(ButtonCommandProperty); }
      set { SetValue(ButtonCommandProperty, value); }
    }

    public object ButtonCommandParameter
    {
      get { return GetValue(ButtonCommandParameterProperty); }
      set { SetValue(ButtonCommandParameterProperty, value); }
    }

    /// <summary>
    /// A click of the inner button is this button's click: its Command runs as on a plain Button.
    /// </summary>
    private void InnerButton_Click(object sender, RoutedEventArgs e)
    {
      if (ReferenceEquals(e.OriginalSource, this))
        return;
      if (Command != null && Command.CanExecute(CommandParameter))
        Command.Execute(CommandParameter);
      ExecuteButtonCommand();
    }

    protected override void OnClick()
    {
      base.OnClick();
      ExecuteButtonCommand();
    }

    private void ExecuteButtonCommand()
    {
      if (ButtonCommand != null && ButtonCommand.CanExecute(ButtonCommandParameter))
        ButtonCommand.Execute(ButtonCommandParameter);
    }
  }

  /// <summary>
  /// Template of the menu buttons: the icon above the content, inside an inner Button (MenuButton2)
  /// or a Border (MenuToggleButton3, which toggles itself).
  /// </summary>
  internal static class MenuButtonTemplate
  {
    public static ControlTemplate Create(System.Type owner, System.Type innerType)
    {
      var inner = new FrameworkElementFactory(innerType);
      if (innerType == typeof(Border))
      {
        inner.SetValue(Border.BackgroundProperty, new TemplateBindingExtension(Control.BackgroundProperty));
        inner.SetValue(Border.BorderBrushProperty, new TemplateBindingExtension(Control.BorderBrushProperty));
        inner.SetValue(Border.BorderThicknessProperty, new TemplateBindingExtension(Control.BorderThicknessProperty));
        inner.SetValue(Border.PaddingProperty, new TemplateBindingExtension(Control.PaddingProperty));
      }
      else
      {
        inner.SetValue(Control.BackgroundProperty, new TemplateBindingExtension(Control.BackgroundProperty));
        inner.SetValue(Control.ForegroundProperty, new TemplateBindingExtension(Control.ForegroundProperty));
        inner.SetValue(Control.PaddingProperty, new TemplateBindingExtension(Control.PaddingProperty));
      }

      var panel = new FrameworkElementFactory(typeof(StackPanel));
      var icon = new FrameworkElementFactory(typeof(ContentPresenter));
      icon.SetValue(ContentPresenter.ContentProperty, new TemplateBindingExtension(owner == typeof(MenuButton2) ? MenuButton2.IconProperty : MenuToggleButton3.IconProperty));
      icon.SetValue(FrameworkElement.HorizontalAlignmentProperty, HorizontalAlignment.Center);
      var content = new FrameworkElementFactory(typeof(ContentPresenter));
      content.SetValue(ContentPresenter.ContentProperty, new TemplateBindingExtension(ContentControl.ContentProperty));
      content.SetValue(ContentPresenter.ContentTemplateProperty, new TemplateBindingExtension(ContentControl.ContentTemplateProperty));
      content.SetValue(FrameworkElement.HorizontalAlignmentProperty, HorizontalAlignment.Center);
      panel.AppendChild(icon);
      panel.AppendChild(content);
      inner.AppendChild(panel);

      return new ControlTemplate(owner) { VisualTree = inner };
    }
  }
}
