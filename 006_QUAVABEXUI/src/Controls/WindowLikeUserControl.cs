using QUAVABEX.UI.Base.Views;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace QUAVABEX.UI.Controls
{
	/// <summary>
	/// Klasa stara się emulować okno <see cref="BaseWindow"/> - szczególnie w odniesieniu do okien użytkownika, które otwarto jako DialogShow.
	/// Dzięki temu możliwe jest <b>zamykanie okna po wciśnięciu klawisza Escape</b>.
	/// </summary>
	public class WindowLikeUserControl : UserControl
	{
		BaseWindow _parentWindow;

		public WindowLikeUserControl()
		{
			this.Loaded += WindowLikeUserControl_Loaded;
		}

		private void WindowLikeUserControl_Loaded(object sender, RoutedEventArgs e)
		{
			// Stays null when the host window is not a BaseWindow; Escape is then consumed without
			// closing anything.
			_parentWindow = Window.GetWindow(this) as BaseWindow;
		}

		/// <summary>
		/// Preview runs before focused child controls receive the key, so Escape closes the window
		/// before they can act on it.
		/// </summary>
		protected override void OnPreviewKeyDown(KeyEventArgs e)
		{
			if (e.Key == Key.Escape)
			{
				if (CanCloseWithEscape())
				{
					if (_parentWindow != null)
					{
						if (_parentWindow.IsShowingAsDialog())
						{
							// Setting DialogResult on a window shown with ShowDialog closes it and
							// returns false to the caller.
							_parentWindow.DialogResult = false;
						}
						else
						{
							_parentWindow.Close();
						}
					}
					e.Handled = true;
				}
				else
				{
					// When closing is vetoed, the derived panel decides whether Escape is
					// consumed.
					e.Handled = EscapePressed();
				}
			}
		}

		/// <summary>
		/// Powinna zwracać true, jeśli chcesz zamknąć od z wciśnięciu Escape.
		/// Domyślnie też zwraca true - zatem okno zostanie zamknięte od razu po wciśnieciu Escape.
		/// </summary>
		public virtual bool CanCloseWithEscape() => true;

		/// <summary>
		/// Może być nadpisany przez klasę dziedziczącą, jeśli to konieczne.
		/// </summary>
		public virtual bool EscapePressed() => false;
	}
}
