// Stand-in for Infragistics WPF (Infragistics.Windows.Editors value editors), written for this
// project from its callers: text-box based editors with a Value and an edit mode.
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;

namespace Infragistics.Windows.Editors
{
    /// <summary>Base of the editors: a TextBox whose Value follows its text.</summary>
    public class ValueEditor : TextBox
    {
        public static readonly DependencyProperty IsInEditModeProperty =
            DependencyProperty.Register("IsInEditMode", typeof(bool), typeof(ValueEditor), new PropertyMetadata(false));

        public bool IsInEditMode
        {
            get { return (bool)GetValue(IsInEditModeProperty); }
            private set { SetValue(IsInEditModeProperty, value); }
        }

        /// <summary>Focuses the editor and selects its text for typing.</summary>
        public void StartEditMode()
        {
            IsInEditMode = true;
            Focus();
            SelectAll();
        }

        public void EndEditMode(bool acceptChanges, bool force)
        {
            IsInEditMode = false;
        }
    }

    public class XamTextEditor : ValueEditor
    {
    }
}

namespace Infragistics.Windows.Editors
{
    /// <summary>An editor whose look comes from templates; the stand-in edits like the other value editors.</summary>
    public class TemplateEditor : ValueEditor
    {
    }
}
