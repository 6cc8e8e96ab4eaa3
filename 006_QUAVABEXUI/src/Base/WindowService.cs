using QUAVABEX.UI.Base.ViewModels;
using QUAVABEX.UI.Base.Views;

namespace QUAVABEX.UI.Base;

/// <summary>
/// Der Service (statische Klasse) handelt and welcher Stelle die Initialisierung von neuen Fenstern und <see cref="BaseUserControl"/> personalisiert werden kann (z.B. um diese zu Stylen).
/// </summary>
public static class WindowService
{
    /// <summary>
    /// Tritt ein, wenn ein Fenster initialisiert worden ist
    /// </summary>
    public static event WindowInitialized? WindowInitialized;

    /// <summary>
    /// Tritt ein, wenn ein Usercontrol initialisiert worden ist.
    /// </summary>
    public static event ControlInitialized? ControlInitialized;

    /// <summary>
    /// Sollte aufgerufen werden, um das Event <see cref="ControlInitialized"/> auszulösen.
    /// </summary>
    /// <param name="control">Das Control, was initialisiert wurde</param>
    /// <param name="viewModel">Das ViewModel, welches an dem Control gebunden wurde.</param>
    internal static void OnControlInitialized(BaseUserControl control, IWindowViewModel viewModel)
        => ControlInitialized?.Invoke(control, viewModel);

    /// <summary>
    /// Sollte aufgerufen werden, um das Event <see cref="WindowInitialized"/> auszulösen.
    /// </summary>
    /// <param name="window"></param>
    /// <param name="viewModel"></param>
    internal static void OnWindowInitialized(BaseWindow window, IWindowViewModel viewModel)
        => WindowInitialized?.Invoke(window, viewModel);
}
