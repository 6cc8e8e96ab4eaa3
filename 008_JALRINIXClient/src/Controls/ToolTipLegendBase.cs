/*
 * A bindable pair of an image element and a description text for a tooltip legend. Both setters
 * raise change notifications through SetProperty.
 */
using System.Windows;
using Prism.Mvvm;

namespace JALRINIX.Client.Controls
{
    public class ToolTipLegendBase : BindableBase
    {
        private FrameworkElement _image;
        private string _beschreibung;

        public ToolTipLegendBase()
        {
        }

        /// <summary>
        /// This constructor writes the fields directly, so no change notification is raised for the
        /// initial values.
        /// </summary>
        public ToolTipLegendBase(FrameworkElement Image, string Beschreibung)
        {
            _image = Image;
            _beschreibung = Beschreibung;
        }

        public FrameworkElement Image
        {
            get => _image;
            set => SetProperty(ref _image, value);
        }

        public string Beschreibung
        {
            get => _beschreibung;
            set => SetProperty(ref _beschreibung, value);
        }
    }
}
