using System.Collections.Generic;
using System.Windows.Controls;
using Prism.Interactivity.InteractionRequest;

namespace QUAVABEX.UI.Controls.Dialogs
{
	public enum MessageType
	{
		Info,
		Information,
		Question,
		Warning,
		Error,
		/// <summary>Hinweis, dass etwas für den Vorgang fehlt oder nicht reicht.</summary>
		Insufficient,
		QUESTION = Question
	}

	public enum MessageTextFormat
	{
		Plain,
		Xaml
	}

	public enum MessageBoxStyle
	{
		Default
	}

	public enum MessageBoxButtonIcon
	{
		Preset,
		OK,
		Ok = OK,
		Okay = OK,
		Cancel,
		Positive,
		Negative
	}

	/// <summary>
	/// Eine Schaltfläche der MessageBox. Die vordefinierten Schaltflächen und Sätze sind statisch; verglichen wird per Referenz.
	/// </summary>
	public class MessageBoxButton
	{
		public static readonly MessageBoxButton ButtonOK = new MessageBoxButton("OK", 'O', MessageBoxButtonIcon.OK, "btnOK");
		public static readonly MessageBoxButton ButtonCancel = new MessageBoxButton("Abbrechen", 'A', MessageBoxButtonIcon.Cancel, "btnCancel");
		public static readonly MessageBoxButton ButtonYes = new MessageBoxButton("Ja", 'J', MessageBoxButtonIcon.Positive, "btnYes");
		public static readonly MessageBoxButton ButtonNo = new MessageBoxButton("Nein", 'N', MessageBoxButtonIcon.Negative, "btnNo");

		public static readonly MessageBoxButton OK = ButtonOK;

		public static List<MessageBoxButton> ButtonsOK => new List<MessageBoxButton> { ButtonOK };
		public static List<MessageBoxButton> ButtonsOKCancel => new List<MessageBoxButton> { ButtonOK, ButtonCancel };
		public static List<MessageBoxButton> ButtonsYesNo => new List<MessageBoxButton> { ButtonYes, ButtonNo };
		public static List<MessageBoxButton> ButtonsYesNoCancel => new List<MessageBoxButton> { ButtonYes, ButtonNo, ButtonCancel };

		/// <param name="text">Beschriftung</param>
		/// <param name="accessKey">Zeichen der Tastenkürzel; Werte &lt;= 0 bedeuten kein Kürzel.</param>
		/// <param name="icon">Symbol der Schaltfläche</param>
		/// <param name="AutomationId">Automatisierungs-Id der Schaltfläche (UI-Tests)</param>
		/// <param name="iconKey">Ressourcenschlüssel eines eigenen Symbols</param>
		/// <param name="name">anderer Name der Automatisierungs-Id</param>
		public MessageBoxButton(string text, int accessKey = -1, MessageBoxButtonIcon icon = MessageBoxButtonIcon.Preset, string AutomationId = null, string iconKey = null, string name = null)
		{
			Text = text;
			AccessKey = accessKey > 0 ? (char)accessKey : (char?)null;
			Icon = icon;
			IconKey = iconKey;
			this.AutomationId = AutomationId ?? name;
		}

		public string Text { get; }
		public string AutomationId { get; }
		public char? AccessKey { get; }
		public MessageBoxButtonIcon Icon { get; }
		public string IconKey { get; set; }

		public override string ToString() => Text;
	}

	/// <summary>
	/// Notification der MessageBox; Result enthält nach dem Schließen die gewählte Schaltfläche.
	/// </summary>
	public class MessageBoxNotification : Notification
	{
		public MessageBoxNotification(string content, MessageType messageType = MessageType.Info, string title = null,
			List<MessageBoxButton> buttons = null, MessageBoxButton defaultButton = null, MessageBoxButton cancelButton = null,
			MessageTextFormat format = MessageTextFormat.Plain, MessageBoxStyle style = MessageBoxStyle.Default,
			Orientation buttonPanelOrientation = Orientation.Horizontal, double maxButtonWidth = double.PositiveInfinity, bool disableEnter = false)
		{
			Content = content;
			MessageType = messageType;
			Title = title ?? DefaultTitle(messageType);
			Buttons = buttons ?? MessageBoxButton.ButtonsOK;
			DefaultButton = defaultButton ?? Buttons[0];
			// Without an explicit cancel button, closing the box counts as the last button.
			CancelButton = cancelButton ?? Buttons[Buttons.Count - 1];
			Format = format;
			Style = style;
			ButtonPanelOrientation = buttonPanelOrientation;
			MaxButtonWidth = maxButtonWidth;
			DisableEnter = disableEnter;
			Result = CancelButton;
		}

		public MessageType MessageType { get; }
		public List<MessageBoxButton> Buttons { get; }
		public MessageBoxButton DefaultButton { get; }
		public MessageBoxButton CancelButton { get; }
		public MessageTextFormat Format { get; }
		public MessageBoxStyle Style { get; }
		public Orientation ButtonPanelOrientation { get; }
		public double MaxButtonWidth { get; }
		public bool DisableEnter { get; }

		/// <summary>
		/// Die gewählte Schaltfläche; bis zur Wahl die Abbrechen-Schaltfläche.
		/// </summary>
		public MessageBoxButton Result { get; set; }

		private static string DefaultTitle(MessageType messageType)
		{
			switch (messageType)
			{
				case MessageType.Error: return "Fehler";
				case MessageType.Warning: return "Warnung";
				case MessageType.Question: return "Frage";
				default: return "Information";
			}
		}
	}
}
