/*
 * Borderless topmost window that covers the whole monitor its owner is on. The monitor rectangle
 * is read in physical pixels, converted to DIPs for the WPF position and size, and reapplied
 * unscaled through SetWindowPos once the handle exists. Closing it is redirected to the owner
 * until AllowClose has been called.
 */
using System.Windows;
using System.Windows.Interop;
using ElroTro.Services;

namespace ElroTro;

// Eigenständige TOPMOST-Vollbild-Schicht: reines WPF, ohne WinForms.
// SetWindowPos wird nur hier deklariert, nicht im Services-Projekt.
public partial class FullscreenWindow : Window
{
    private static readonly IntPtr HWND_TOPMOST = new(-1);
    private const uint SWP_NOACTIVATE = 0x0010;

    [System.Runtime.InteropServices.DllImport("user32.dll")]
    private static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter,
        int x, int y, int cx, int cy, uint flags);

    private readonly Native.RECT _monitorPx;
    private bool _allowClose;

    public FullscreenWindow(Window owner)
    {
        InitializeComponent();
        Loc.Apply(this);

        // The nearest monitor is used if the owner straddles or lies off all screens.
        var hMon = Native.MonitorFromWindow(new WindowInteropHelper(owner).Handle,
            Native.MONITOR_DEFAULTTONEAREST);
        var mi = new Native.MONITORINFO { cbSize = System.Runtime.InteropServices.Marshal.SizeOf<Native.MONITORINFO>() };
        Native.GetMonitorInfo(hMon, ref mi);
        _monitorPx = mi.rcMonitor;

        // The owner's DPI scale turns pixels into DIPs: a monitor 3840 px wide at DpiScaleX 1.5
        // gives Width 2560.
        var dpi = System.Windows.Media.VisualTreeHelper.GetDpi(owner);
        Left   = _monitorPx.Left / dpi.DpiScaleX;
        Top    = _monitorPx.Top  / dpi.DpiScaleY;
        Width  = (_monitorPx.Right  - _monitorPx.Left) / dpi.DpiScaleX;
        Height = (_monitorPx.Bottom - _monitorPx.Top)  / dpi.DpiScaleY;

        // Needs the HWND, so it waits for SourceInitialized. It makes the window topmost without
        // activating it.
        SourceInitialized += (_, _) =>
            SetWindowPos(new WindowInteropHelper(this).Handle, HWND_TOPMOST,
                _monitorPx.Left, _monitorPx.Top,
                _monitorPx.Right - _monitorPx.Left, _monitorPx.Bottom - _monitorPx.Top,
                SWP_NOACTIVATE);

        Closing += (_, e) =>
        {
            // Alt+F4 im Vollbild schließt das Hauptfenster (und damit die App).
            if (_allowClose) return;
            e.Cancel = true;
            owner.Close();
        };
    }

    /// <summary>
    /// Must be called before Close; otherwise the Closing handler cancels and closes the owner
    /// instead.
    /// </summary>
    public void AllowClose() => _allowClose = true;

}
