using System;
using System.Globalization;
using System.Windows;
using System.Windows.Input;
using Infragistics.Controls.Editors;

namespace QUAVABEX.UI.Controls.InputFields
{
	/// <summary>
	/// Zahlenfeld der Eingabemasken: eine XamNumericInput (Name "XamNumericInput") mit einem Value
	/// vom Zahlentyp T (leer = null), das standardmäßig in beide Richtungen gebunden wird.
	/// </summary>
	public abstract class NumberField<T> : TooltipUserControl where T : struct
	{
		public static readonly DependencyProperty ValueProperty
			= DependencyProperty.Register(
				nameof(Value),
				typeof(T?),
				typeof(NumberField<T>),
				new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValueChanged));

		/// <summary>
		/// Die Vorgabe kommt aus Configuration und gilt ab der ersten Verwendung der Klasse für jedes Feld, das
		/// sie nicht setzt.
		/// </summary>
		public static readonly DependencyProperty ChangeValueOnUpDownProperty
			= DependencyProperty.Register(
				nameof(ChangeValueOnUpDown),
				typeof(bool),
				typeof(NumberField<T>),
				new PropertyMetadata(Configuration.ChangeValueOnUpDownDefault));

		private readonly XamNumericInput _input;
		private bool _updating;

		protected NumberField()
		{
			_input = new XamNumericInput();
			NameScope.SetNameScope(this, new NameScope());
			RegisterName("XamNumericInput", _input);
			System.ComponentModel.DependencyPropertyDescriptor
				.FromProperty(XamNumericInput.ValueProperty, typeof(XamNumericInput))
				.AddValueChanged(_input, Input_ValueChanged);
			Content = _input;
			// Focus() on the field reaches the input; Tab goes straight to the input.
			Focusable = true;
			IsTabStop = false;
		}

		public T? Value
		{
			get { return (T?)GetValue(ValueProperty); }
			set { SetValue(ValueProperty, value); }
		}

		/// <summary>Pfeil auf/ab erhöht bzw. verringert den Wert um eins.</summary>
		public bool ChangeValueOnUpDown
		{
			get { return (bool)GetValue(ChangeValueOnUpDownProperty); }
			set { SetValue(ChangeValueOnUpDownProperty, value); }
		}

		/// <summary>Wandelt die Zahl des Eingabefelds in den Wert des Felds um.</summary>
		protected abstract T Convert(decimal number);

		/// <summary>Ein Klick oder Tab ins Feld setzt den Fokus in die Eingabe.</summary>
		protected override void OnGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
		{
			base.OnGotKeyboardFocus(e);
			if (ReferenceEquals(e.NewFocus, this))
				_input.Focus();
		}

		protected override void OnPreviewKeyDown(KeyEventArgs e)
		{
			base.OnPreviewKeyDown(e);
			if (e.Handled || !ChangeValueOnUpDown || (e.Key != Key.Up && e.Key != Key.Down))
				return;
			decimal current = _input.Value == null ? 0 : System.Convert.ToDecimal(_input.Value, CultureInfo.CurrentCulture);
			_input.Value = current + (e.Key == Key.Up ? 1 : -1);
			e.Handled = true;
		}

		private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var field = (NumberField<T>)d;
			if (field._updating)
				return;
			field._updating = true;
			field._input.Value = e.NewValue;
			field._updating = false;
		}

		private void Input_ValueChanged(object sender, EventArgs e)
		{
			if (_updating)
				return;
			_updating = true;
			Value = _input.Value == null ? (T?)null : Convert(System.Convert.ToDecimal(_input.Value, CultureInfo.CurrentCulture));
			_updating = false;
		}
	}

	/// <summary>
	/// Eingabefeld für ganze Zahlen.
	/// </summary>
	public class IntegerField : NumberField<int>
	{
		protected override int Convert(decimal number)
		{
			return (int)Math.Round(number, MidpointRounding.AwayFromZero);
		}
	}

	/// <summary>
	/// Eingabefeld für Dezimalzahlen.
	/// </summary>
	public class DecimalField : NumberField<decimal>
	{
		protected override decimal Convert(decimal number)
		{
			return number;
		}
	}
}
