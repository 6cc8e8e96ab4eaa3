/*
 * Holds a zoom factor that starts at 1. Setting a different value stores it, calls
 * BaseWindow.RecalcAllSizes, copies it to ZoomBorder.ZoomFactor and then raises ZoomFactorChanged,
 * so handlers already see the new value.
 */
using System;
using QUAVABEX.UI.Base.ViewModels;
using QUAVABEX.UI.Base.Views;
using QUAVABEX.UI.Controls;

namespace QUAVABEX.UI.Base;

/// <summary>
/// Service für den Zoomfaktor
/// </summary>
public class ZoomService : IZoomService
{
    private double _zoomFactor = 1;

    /// <inheritdoc />
    public double ZoomFactor
    {
        get => _zoomFactor;
        set
        {
            // Exact comparison: assigning the current value does nothing and raises no event.
            if (_zoomFactor != value)
            {
                _zoomFactor = value;
                BaseWindow.RecalcAllSizes();
                ZoomBorder.ZoomFactor = ZoomFactor;
                ZoomFactorChanged?.Invoke(this, EventArgs.Empty);
            }
        }
    }

    /// <inheritdoc />
    public event EventHandler? ZoomFactorChanged;
}
