/*
 * Bindable row for one alternative article. The PZN, name, check state and visibility raise change
 * notifications. The session record and the list of sales statistics are set once in the
 * constructor. A new row starts collapsed.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using JALRINIX.Client.Modules.Common;
using JALRINIX.Common.Model.Poco;
using Prism.Mvvm;

namespace JALRINIX.Client.Modules.Aktionen
{
	[SuppressMessage("Microsoft.Design", "CA1001")]
	public class AlternativeStatistikVM : BindableBase
	{
		public AlternativeStatistikVM(
			int pzn,
			string bezeichnung,
			bool isChecked,
			System.Collections.Generic.IList<AbsatzstatistikVM> listStatistik,
			AktionenAlternativeInSessionPoco alternative
		)
		{
			Pzn = pzn;
			Bezeichnung = bezeichnung;
			IsChecked = isChecked;
			ListStatistik = listStatistik;
			Alternative = alternative;
			// Every row starts hidden. Only assigning Visibility later shows it.
			Visibility = Visibility.Collapsed;
		}

		private bool _isChecked;

		public bool IsChecked
		{
			get => _isChecked;
			set => SetProperty(ref _isChecked, value);
		}

		private string _bezeichnung;

		public string Bezeichnung
		{
			get => _bezeichnung;
			set => SetProperty(ref _bezeichnung, value);
		}

		private int _pzn;

		public int Pzn
		{
			get => _pzn;
			set => SetProperty(ref _pzn, value);
		}

		private Visibility _visibility;

		public Visibility Visibility
		{
			get => _visibility;
			set => SetProperty(ref _visibility, value);
		}

		public AktionenAlternativeInSessionPoco Alternative { get; }

		public System.Collections.Generic.IList<AbsatzstatistikVM> ListStatistik { get; }

		/// <summary>
		/// Computed on each read. For example, Bezeichnung "Abc" and Pzn 123 give "Abc (PZN: 123)".
		/// No change notification is raised for this property itself.
		/// </summary>
		public string BezeichnungTooltipText => $"{Bezeichnung} (PZN: {Pzn})";
	}
}
