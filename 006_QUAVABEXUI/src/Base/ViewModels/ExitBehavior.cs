using System;

namespace QUAVABEX.UI.Base.ViewModels
{
	/// <summary>
	/// Wie sich ein EditWindowViewModel beim Verlassen verhält (Prompt fragt, Save speichert, Cancel verwirft).
	/// Werte, die EditWindowViewModel.Exit nicht kennt, lassen das Schließen ohne weiteres zu.
	/// </summary>
	[Flags]
	public enum ExitBehavior
	{
		Prompt = 0,
		Cancel = 1,
		Save = 2,
		AskForVeto = 4,
		DisableWithChildren = 8,
		DoNotAskToSave = 16,
		OKCancel = 32,
		SaveOrCancel = 64,
		SaveChanges = 128,
		DontSave = 256,
		Close = 512,
		ExitOnClose = 1024
	}
}
