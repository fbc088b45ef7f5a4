/*
 * Main window hosting a single ViewerView that is moved into a FullscreenWindow and back when
 * fullscreen is toggled, while this window hides. At startup it applies the saved bounds and
 * optional transparency, moves to the Explorer's monitor when a path was passed, and opens that
 * path once loaded. Later paths arrive through OpenExternalAsync. On close the normal-state bounds
 * are saved and the viewer's navigator is disposed.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Shell;
using ElroTro.Services;

namespace ElroTro;

public partial class MainWindow : Window
{
    /// <summary>
    /// The one viewer instance; it is parented either by ViewerHost or by _fs, never both.
    /// </summary>
    public Views.ViewerView Viewer { get; } = new();
    /// <summary>
    /// Non-null exactly while fullscreen is active.
    /// </summary>
    private FullscreenWindow? _fs;
    private readonly string? _startPath;
    private readonly IntPtr _startMonitor;

    public MainWindow(string? startPath)
    {
        InitializeComponent();
        Loc.Apply(this); // statische XAML-Texte (Buttons, Tooltips, Titel, Statuszeile)
        ApplyTransparency();
        _startPath = startPath;
        // Zero means no monitor placement in SourceInitialized.
        _startMonitor = startPath != null ? MonitorHelper.ExplorerMonitor() : IntPtr.Zero;
        ViewerHost.Content = Viewer;
        ApplySavedBounds();

        Viewer.TitleChanged += name =>
        {
            // "a.jpg" gives "a.jpg – ElroTro"; an empty or null name gives just "ElroTro". The
            // fullscreen window's title is kept in step.
            TitleText.Text = string.IsNullOrEmpty(name) ? "ElroTro" : name + " – ElroTro";
            Title = TitleText.Text;
            if (_fs != null) _fs.Title = Title;
        };
        Viewer.FullscreenToggleRequested += ToggleFullscreen;
        Viewer.FullscreenExitRequested += ExitFullscreen;

        PreviewKeyDown += (_, e) =>
        {
            // Keys go to the viewer first and are swallowed only if it reports handling them.
            if (Viewer.HandleKey(e)) e.Handled = true;
        };
        StateChanged += (_, _) => UpdateMaximizeState();
        SourceInitialized += (_, _) =>
        {
            EnableDarkFrame();
            if (_startMonitor != IntPtr.Zero)
                MonitorHelper.PlaceOnMonitor(new WindowInteropHelper(this).Handle, _startMonitor);
        };
        Loaded += async (_, _) =>
        {
            Viewer.Focus();
            if (_startPath != null) await Viewer.OpenPathAsync(_startPath);
        };
        Closing += OnClosing;
    }

    // Hintergrund komplett durchsichtig nur als Container (Borderless);
    // die Titelleiste bekommt die Deckkraft aus der Einstellung
    private void ApplyTransparency()
    {
        // Runs in the constructor because WPF accepts AllowsTransparency, which needs
        // WindowStyle.None, only before the window is shown.
        var s = SettingsStore.Current;
        if (!s.WindowTransparency) return;
        // The opacity is clamped to 0.30 to 1.0 and scaled to a byte: 0.1 becomes 0.30, times 255
        // gives 76.5, truncated to 76.
        byte alpha = (byte)(System.Math.Clamp(s.WindowBackdropOpacity, 0.30, 1.0) * 255);
        WindowStyle = WindowStyle.None; AllowsTransparency = true;
        Background = System.Windows.Media.Brushes.Transparent;
        var chrome = WindowChrome.GetWindowChrome(this);
        if (chrome != null) chrome.GlassFrameThickness = new Thickness(0);
        TitleBar.Background = new System.Windows.Media.SolidColorBrush(
            System.Windows.Media.Color.FromArgb(alpha, 0x1D, 0x1F, 0x26));
        RootGrid.Clip = null;
    }

    // Alle Datei-Öffnungen (Argument, Doppelstart-Übergabe):
    // Vollbild mitnehmen, Fenster nach vorn
    public async Task OpenExternalAsync(string? path)
    {
        // Taken before the path is opened, and only outside fullscreen, so a topmost fullscreen
        // window is never moved.
        var target = !string.IsNullOrEmpty(path) && _fs == null
            ? MonitorHelper.ExplorerMonitor() : IntPtr.Zero;
        if (!string.IsNullOrEmpty(path)) await Viewer.OpenPathAsync(path!);
        var win = (Window?)_fs ?? this;
        if (win.WindowState == WindowState.Minimized) win.WindowState = WindowState.Normal;
        if (target != IntPtr.Zero)
        {
            // A maximized window is restored first so placement can move it, then maximized again
            // on the new monitor.
            bool wasMax = WindowState == WindowState.Maximized;
            if (wasMax) WindowState = WindowState.Normal;
            MonitorHelper.PlaceOnMonitor(new WindowInteropHelper(this).Handle, target);
            if (wasMax) WindowState = WindowState.Maximized;
        }
        win.Show();
        // Setting Topmost and resetting it pushes the window to the front; it stays topmost only
        // for the fullscreen window.
        win.Activate(); win.Topmost = true; win.Topmost = _fs != null;
        win.Focus(); Viewer.Focus();
    }

    public void ToggleFullscreen() { if (_fs == null) EnterFullscreen(); else ExitFullscreen(); }

    private void EnterFullscreen()
    {
        if (_fs != null) return;
        _fs = new FullscreenWindow(this) { Title = Title };
        _fs.PreviewKeyDown += (_, e) => { if (Viewer.HandleKey(e)) e.Handled = true; };

        // The viewer is detached from ViewerHost before it becomes the fullscreen content, since a
        // WPF element has only one parent.
        ViewerHost.Content = null;
        _fs.Content = Viewer;
        Viewer.SetFullscreenMode(true);
        _fs.Show();
        Hide();
        _fs.Activate();
        Viewer.Focus();
    }

    private void ExitFullscreen()
    {
        if (_fs == null) return;
        // _fs is cleared first, so ToggleFullscreen and EnterFullscreen already see the normal
        // state.
        var fs = _fs;
        _fs = null;
        Viewer.SetFullscreenMode(false);
        fs.Content = null;
        ViewerHost.Content = Viewer;
        // Without this the fullscreen window's Closing handler would cancel and close this window
        // instead.
        fs.AllowClose();
        fs.Close();
        Show();
        Activate();
        Viewer.Focus();
    }

    // --- Titelleiste ---
    private void OnMinimize(object sender, RoutedEventArgs e) => WindowState = WindowState.Minimized;

    private void OnMaximize(object sender, RoutedEventArgs e)
        => WindowState = WindowState == WindowState.Maximized ? WindowState.Normal : WindowState.Maximized;

    private void OnClose(object sender, RoutedEventArgs e) => Close();

    /// <summary>
    /// Driven by StateChanged; swaps the button glyph and adds a margin equal to the resize border
    /// while maximized.
    /// </summary>
    private void UpdateMaximizeState()
    {
        bool max = WindowState == WindowState.Maximized;
        BtnMax.Content = max ? "\uE923" : "\uE922"; // Wiederherstellen / Maximieren
        // Maximiert überragt das Fenster genau um den Sizing-Rand den Monitor —
        // der Rahmen wird zum unsichtbaren Margin
        RootGrid.Margin = max ? SystemParameters.WindowResizeBorderThickness : new Thickness(0);
    }

    /// <summary>
    /// Asks DWM for a dark frame; it needs the HWND, so it runs from SourceInitialized, and any
    /// failure is ignored.
    /// </summary>
    private void EnableDarkFrame()
    {
        try
        {
            IntPtr hwnd = new WindowInteropHelper(this).Handle;
            int on = 1;
            Native.DwmSetWindowAttribute(hwnd, Native.DWMWA_USE_IMMERSIVE_DARK_MODE, ref on, sizeof(int));
        }
        catch { /* ältere Windows-Versionen — kein Problem */ }
    }

    private void ApplySavedBounds()
    {
        var s = SettingsStore.Current;
        // The saved position counts only if it lies at least partly inside the virtual screen.
        // With a left edge of 0 and a width of 1920, Left must be above -50 and below 1820.
        if (!s.RememberWindow) return;
        // gespeicherte Position liegt außerhalb aller Monitore (z. B. Monitor
        // abgesteckt) → Position nicht übernehmen
        bool validPos = !double.IsNaN(s.WindowLeft) && !double.IsNaN(s.WindowTop)
            && s.WindowLeft > SystemParameters.VirtualScreenLeft - 50
            && s.WindowTop > SystemParameters.VirtualScreenTop - 10
            && s.WindowLeft < SystemParameters.VirtualScreenLeft + SystemParameters.VirtualScreenWidth - 100
            && s.WindowTop < SystemParameters.VirtualScreenTop + SystemParameters.VirtualScreenHeight - 100;
        if (validPos)
        {
            WindowStartupLocation = WindowStartupLocation.Manual;
            Left = s.WindowLeft; Top = s.WindowTop;
        }
        // Size is restored even when the position is rejected, but never below the minimums.
        Width = Math.Max(MinWidth, s.WindowWidth);
        Height = Math.Max(MinHeight, s.WindowHeight);
        if (s.WindowMaximized) WindowState = WindowState.Maximized;
    }

    private void OnClosing(object? sender, CancelEventArgs e)
    {
        // Lets the fullscreen window close with the application instead of cancelling.
        _fs?.AllowClose();
        var s = SettingsStore.Current;
        if (s.RememberWindow)
        {
            // Größe der Normalfenster-Form (nicht der maximierten merken)
            s.WindowMaximized = WindowState == WindowState.Maximized;
            // RestoreBounds holds the normal-state rectangle, so a maximized window stores its
            // restored size and position.
            var rb = RestoreBounds;
            s.WindowLeft = rb.Left; s.WindowTop = rb.Top;
            s.WindowWidth = rb.Width; s.WindowHeight = rb.Height;
        }
        SettingsStore.Save();
        // Settings are saved first, so a failure while disposing does not lose them.
        Viewer.Navigator.Dispose();
    }
}
