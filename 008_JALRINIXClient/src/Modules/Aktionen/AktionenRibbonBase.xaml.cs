/*
 * User control for the ribbon. It exposes Bezeichnung as a dependency property with a default set
 * in its metadata, so the value can be bound or styled from XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace JALRINIX.Client.Modules.Aktionen
{
	public partial class AktionenRibbonBase : UserControl
	{
		public AktionenRibbonBase()
		{
			InitializeComponent();
		}

		public static readonly DependencyProperty BezeichnungProperty = DependencyProperty.Register(nameof(Bezeichnung), typeof(string), typeof(AktionenRibbonBase), new PropertyMetadata(""));

		public string Bezeichnung
		{
			get => (string)GetValue(BezeichnungProperty);
			set => SetValue(BezeichnungProperty, value);
		}
	}
}
