using System.Diagnostics;
using System.Runtime.InteropServices;

namespace ElroTro.Services;

/// <summary>
/// Öffnet das Fenster auf dem Monitor, von dem aus der Benutzer die Datei gestartet hat.
/// </summary>
public static class MonitorHelper
{
    /// <summary>
    /// Monitor of the foreground Explorer window; if the foreground window is not Explorer's,
    /// the monitor under the cursor.
    /// </summary>
    public static IntPtr ExplorerMonitor()
    {
        var fg = Native.GetForegroundWindow();
        if (IsExplorer(fg))
            return Native.MonitorFromWindow(fg, Native.MONITOR_DEFAULTTONEAREST);
        Native.GetCursorPos(out var pt);
        return Native.MonitorFromPoint(pt, Native.MONITOR_DEFAULTTONEAREST);
    }

    /// <summary>
    /// Centres the window in the monitor's work area at its current size; a window already on
    /// that monitor stays where it is.
    /// </summary>
    public static void PlaceOnMonitor(IntPtr hwnd, IntPtr monitor)
    {
        if (Native.MonitorFromWindow(hwnd, Native.MONITOR_DEFAULTTONEAREST) == monitor) return;
        var mi = new Native.MONITORINFO { cbSize = Marshal.SizeOf<Native.MONITORINFO>() };
        if (!Native.GetMonitorInfo(monitor, ref mi) || !Native.GetWindowRect(hwnd, out var r)) return;

        int w = r.Right - r.Left, h = r.Bottom - r.Top;
        var work = mi.rcWork;
        // Zu große Fenster beginnen oben links, damit die Titelleiste erreichbar bleibt
        int x = Math.Max(work.Left, work.Left + (work.Right - work.Left - w) / 2);
        int y = Math.Max(work.Top, work.Top + (work.Bottom - work.Top - h) / 2);
        Native.SetWindowPos(hwnd, IntPtr.Zero, x, y, w, h, Native.SWP_NOZORDER | Native.SWP_NOACTIVATE);
    }

    private static bool IsExplorer(IntPtr hwnd)
    {
        Native.GetWindowThreadProcessId(hwnd, out uint pid);
        try
        {
            using var p = Process.GetProcessById((int)pid);
            return string.Equals(p.ProcessName, "explorer", StringComparison.OrdinalIgnoreCase);
        }
        catch (ArgumentException) { return false; } // Prozess bereits beendet
    }
}
