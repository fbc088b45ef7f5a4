/*
 * Shows one picture at a time from the folder list held by Navigator, along with the film strip,
 * toolbar, status line, context menu and an OCR redaction panel. Opening or navigating goes
 * through ShowAsync, which cancels the previous load, then takes a preloaded task or shows a quick
 * first frame, awaits the LoadedImage, displays it and preloads the neighbours. _path and _image
 * describe the current picture, and every menu action and redaction step reads them. Several
 * timers drive the message line, frame animation, slideshow, bar fading and vector re-rendering.
 * Each kind of background work has its own cancellation source, so a stale result is dropped. The
 * hosting window handles TitleChanged and the fullscreen events, and calls HandleKey and
 * SetFullscreenMode.
 */
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using Rectangle = System.Windows.Shapes.Rectangle;
using System.Windows.Threading;
using ElroTro.Dialogs;
using ElroTro.Services;
using Microsoft.Win32;

namespace ElroTro.Views;

/// <summary>
/// Hauptansicht: Bildfläche, Vorschauleiste, Werkzeugleiste, Statuszeile und Menü.
/// </summary>
public partial class ViewerView : UserControl
{
    /// <summary>
    /// Holds the sorted file list and current index; its ListChanged event feeds OnListChanged, and
    /// the film strip mirrors its Files.
    /// </summary>
    public FolderNavigator Navigator { get; } = new();
    /// <summary>
    /// Receives the file name of each picture as it starts loading, and an empty string when the
    /// view is cleared.
    /// </summary>
    public event Action<string>? TitleChanged;
    /// <summary>
    /// The view only asks the host to change fullscreen; its own backdrop changes when
    /// SetFullscreenMode is called back.
    /// </summary>
    public event Action? FullscreenToggleRequested;
    public event Action? FullscreenExitRequested;

    /// <summary>Above this long side a vector is not rendered again (memory).</summary>
    private const int MaxVectorSide = 8192;

    /// <summary>
    /// Null while a picture is loading, after a load error and when nothing is open; Display sets
    /// it.
    /// </summary>
    private LoadedImage? _image;
    /// <summary>
    /// Set as soon as a load starts, before the image arrives, so status, menu and redaction
    /// already refer to the new file; null means the empty view.
    /// </summary>
    private string? _path;
    /// <summary>
    /// Each ShowAsync replaces and cancels this, but compares against its own local copy so a late
    /// load never overwrites a newer one.
    /// </summary>
    private CancellationTokenSource? _loadCts;
    private bool _fullscreen;
    /// <summary>
    /// One-shot: after six seconds the tick stops the timer and empties the message line.
    /// </summary>
    private readonly DispatcherTimer _messageTimer = new() { Interval = TimeSpan.FromSeconds(6) };

    // Animation
    private readonly DispatcherTimer _animTimer = new();
    /// <summary>
    /// _frame indexes the shown animation frame; _loops counts completed passes, compared against
    /// LoopCount.
    /// </summary>
    private int _frame, _loops;

    /// <summary>
    /// Interval is taken from SlideshowSeconds in ApplySettings.
    /// </summary>
    private readonly DispatcherTimer _slideTimer = new();
    /// <summary>
    /// One-shot: hides the bars after FadeDelayMs without mouse movement.
    /// </summary>
    private readonly DispatcherTimer _fadeTimer = new();
    /// <summary>
    /// Tracks the bar state so repeated mouse moves don't restart the opacity animation.
    /// </summary>
    private bool _barsVisible = true;

    // Vorladen: Pfad → laufender Ladevorgang
    private readonly Dictionary<string, (Task<LoadedImage> task, CancellationTokenSource cts)> _preload =
        new(StringComparer.OrdinalIgnoreCase);

    // Vektoren: Nachrendern, sobald der Zoom zur Ruhe kommt
    private readonly DispatcherTimer _vectorTimer = new() { Interval = TimeSpan.FromMilliseconds(400) };
    /// <summary>
    /// Cancels a running vector re-render when a new picture is shown or a newer re-render starts.
    /// </summary>
    private CancellationTokenSource? _vectorCts;

    // Vorschauleiste
    private readonly ObservableCollection<FilmItem> _film = new();
    /// <summary>
    /// Folder and thumbnail size the strip was built for; together with the file list they decide
    /// whether RebuildFilm must rebuild.
    /// </summary>
    private string? _filmDir;
    private int _filmSize;
    /// <summary>
    /// True while code changes the strip, so OnFilmSelection does not treat that as a user click
    /// and navigate.
    /// </summary>
    private bool _syncingFilm;
    /// <summary>
    /// Replaced on every rebuild; cancelling it stops thumbnail loads for items that are no longer
    /// in the strip.
    /// </summary>
    private CancellationTokenSource _thumbCts = new();

    public ViewerView()
    {
        InitializeComponent();
        Loc.Apply(this);
        // The strip is bound once; later rebuilds change the collection's contents, not the
        // binding.
        Film.ItemsSource = _film;
        Canvas.ZoomChanged += OnZoomChanged;
        // A right click opens the same menu as the toolbar button, placed at the mouse.
        Canvas.MouseRightButtonUp += (_, e) => { OpenMenu(Canvas, PlacementMode.MousePoint); e.Handled = true; };
        // Overlay drags only arrive while drawing mode is on; they create manual redaction
        // rectangles.
        Canvas.OverlayDragStarted += OnDrawStarted;
        Canvas.OverlayDragMoved += OnDrawMoved;
        Canvas.OverlayDragEnded += OnDrawEnded;
        Navigator.ListChanged += OnListChanged;
        _messageTimer.Tick += (_, _) => { _messageTimer.Stop(); LblMessage.Text = ""; };
        _animTimer.Tick += OnAnimTick;
        _slideTimer.Tick += OnSlideTick;
        _fadeTimer.Tick += (_, _) => { _fadeTimer.Stop(); ShowBars(false); };
        _vectorTimer.Tick += OnVectorTick;
        // Any mouse movement shows the bars again and restarts the fade delay.
        MouseMove += (_, _) => OnActivity();
        Drop += OnDrop;
        // _filmSize starts at 0, so ApplySettings builds the strip here unless the configured
        // thumbnail size is 0.
        ApplySettings();
        // Sets the initial window backdrop and upscale mode.
        SetFullscreenMode(false);
    }

    // ------------------------------------------------------------------ Öffnen & Anzeigen

    public async Task OpenPathAsync(string path)
    {
        bool folder = Directory.Exists(path);
        // For a folder, the first supported file found only seeds the navigator; First() below
        // then jumps to the first file in the navigator's own sort order.
        string? file = folder
            ? Directory.EnumerateFiles(path).FirstOrDefault(FormatCatalog.IsSupported)
            : File.Exists(path) ? path : null;
        if (file == null)
        {
            ShowMessage(folder ? Loc.T("Keine unterstützten Bilder im Ordner.") : Loc.T("Datei nicht gefunden: ") + path);
            return;
        }
        Navigator.Open(file);
        // A single file stays selected; a folder starts at the beginning of the sorted list.
        if (folder) Navigator.First();
        RebuildFilm();
        // Current can still be null, in which case nothing is shown.
        if (Navigator.Current != null) await ShowAsync(Navigator.Current);
    }

    private async Task ShowAsync(string path)
    {
        // Order matters: the old load is cancelled and a fresh source stored before any state
        // changes, so the earlier ShowAsync sees cancellation when it resumes.
        _loadCts?.Cancel();
        var cts = _loadCts = new CancellationTokenSource();
        StopAnimation();
        // A vector re-render of the previous picture would otherwise land on this one.
        _vectorCts?.Cancel();
        _image = null;
        _path = path;
        TitleChanged?.Invoke(Path.GetFileName(path));
        SelectFilmItem();
        // Marks and OCR lines belong to the previous picture's pixels, so they are discarded.
        if (RedactPanel.Visibility == Visibility.Visible)
            ResetRedaction(Loc.T("Neues Bild – „Text erkennen“ erneut ausführen."));

        Task<LoadedImage> task;
        bool quick = false;
        // Taking the task out of the dictionary keeps the Preload call at the end from cancelling
        // it.
        if (_preload.Remove(path, out var pre)) task = pre.task;
        else
        {
            // A cheap first frame is shown immediately; Display later keeps its zoom and position
            // by passing resetView false.
            var first = ImageLoader.TryQuickFirstFrame(path);
            if (first != null) { Canvas.SetImage(first); quick = true; }
            task = ImageLoader.LoadAsync(path, cts.Token);
        }
        // The loading label only appears when nothing can be shown yet: the task is still running
        // and no quick frame was drawn.
        ShowState(loading: !task.IsCompleted && !quick);
        UpdateStatus();
        try
        {
            var img = await task;
            // A newer ShowAsync has started meanwhile; returning leaves the view to it.
            if (cts.IsCancellationRequested) return;
            Display(img, resetView: !quick);
        }
        catch (Exception ex)
        {
            // Also catches the OperationCanceledException of a cancelled load, which must not show
            // an error panel.
            if (cts.IsCancellationRequested) return;
            Canvas.Clear();
            ShowState(error: ex.Message);
        }
        UpdateStatus();
        // Moves the preload window around the new position, also after a failed load.
        Preload();
    }

    private void Display(LoadedImage img, bool resetView)
    {
        _image = img;
        ShowState();
        // A video goes to a media player on the canvas; everything else is shown from its first
        // frame.
        if (img.VideoUri != null) PlayVideo(img.VideoUri);
        else Canvas.SetImage(img.First, resetView);
        if (img.Frames.Count > 1) StartAnimation();
        // The browser button only shows when the loader recommends it and the runtime for that
        // window exists.
        BtnBrowser.Visibility = img.BrowserRecommended && BrowserPlayerWindow.IsRuntimeAvailable
            ? Visibility.Visible : Visibility.Collapsed;
    }

    private void PlayVideo(Uri uri)
    {
        // Manual behaviours let code restart playback; MediaEnded rewinds so videos loop like
        // animations.
        var player = new MediaElement { LoadedBehavior = MediaState.Manual, UnloadedBehavior = MediaState.Manual };
        // Endlosschleife wie bei animierten Bildern
        player.MediaEnded += (_, _) => { player.Position = TimeSpan.Zero; player.Play(); };
        player.MediaFailed += (_, e) =>
        {
            Canvas.Clear();
            ShowState(error: Loc.T("WebM konnte nicht abgespielt werden") + ": " + e.ErrorException?.Message
                + Loc.T("\n\nUnter Windows 10 wird ggf. die Store-Erweiterung „Webmedien-Erweiterungen“ (VP8/VP9) benötigt."));
        };
        Canvas.SetVideo(uri, player);
    }

    private Task ReloadAsync()
    {
        // Nothing to reload in the empty view.
        if (_path == null) return Task.CompletedTask;
        // The file changed on disk, so a preloaded copy of it is stale; cancelling and removing it
        // makes ShowAsync load afresh.
        if (_preload.Remove(_path, out var pre)) pre.cts.Cancel();
        return ShowAsync(_path);
    }

    private void ShowState(bool loading = false, string? error = null)
    {
        // The default arguments hide the loading label and error panel; the empty label depends
        // only on whether a path is set.
        LblEmpty.Visibility = _path == null ? Visibility.Visible : Visibility.Collapsed;
        LblLoading.Visibility = loading ? Visibility.Visible : Visibility.Collapsed;
        ErrorPanel.Visibility = error != null ? Visibility.Visible : Visibility.Collapsed;
        LblError.Text = error ?? "";
        // An error leaves nothing to play or open in the browser.
        if (error != null) BtnBrowser.Visibility = BtnPlay.Visibility = Visibility.Collapsed;
    }

    private void ClearView()
    {
        // Cancelling stops a pending load from displaying into the cleared view.
        _loadCts?.Cancel();
        StopAnimation();
        _image = null;
        _path = null;
        Canvas.Clear();
        TitleChanged?.Invoke("");
        ShowState();
        UpdateStatus();
    }

    private void OnListChanged()
    {
        // The navigator lost its last file, for example when the folder emptied.
        if (Navigator.Current == null) ClearView();
        else if (!string.Equals(Navigator.Current, _path, StringComparison.OrdinalIgnoreCase))
            _ = ShowAsync(Navigator.Current);
        // The strip and status follow the list even when the shown file stayed the same.
        RebuildFilm();
        UpdateStatus();
    }

    private void Go(string? path)
    {
        // Navigator methods give null when there is no such neighbour; that case leaves the view
        // unchanged.
        if (path != null) _ = ShowAsync(path);
    }

    private void UpdateStatus()
    {
        if (_path == null) { LblStatus.Text = ""; return; }
        // Parts are joined with " · ": name, size, format, bit depth, frame count, note, zoom,
        // position; for example index 2 of 12 ends in "3/12".
        var parts = new List<string> { Path.GetFileName(_path) };
        var img = _image;
        if (img != null)
        {
            // For videos the dimensions come from the canvas player rather than from the loaded
            // image.
            if (img.IsVideo) parts.Add($"{Canvas.VideoPixelWidth} × {Canvas.VideoPixelHeight}");
            else parts.Add($"{img.PixelWidth} × {img.PixelHeight}");
            parts.Add(img.FormatName);
            if (img.BitDepthText.Length > 0) parts.Add(img.BitDepthText);
            if (img.Frames.Count > 1) parts.Add(Loc.F("{0} Einzelbilder", img.Frames.Count));
            if (!string.IsNullOrEmpty(img.Note)) parts.Add(img.Note!);
            // Zoom is a factor: 1.5 is shown as "150 %".
            if (Canvas.HasContent) parts.Add($"{Canvas.Zoom * 100:0} %");
        }
        if (Navigator.Count > 0) parts.Add($"{Navigator.Index + 1}/{Navigator.Count}");
        LblStatus.Text = string.Join("  ·  ", parts);
    }

    private void ShowMessage(string text)
    {
        LblMessage.Text = text;
        // Stop then Start restarts the countdown, so every message stays a full six seconds.
        _messageTimer.Stop();
        _messageTimer.Start();
    }

    /// <summary>
    /// Null when the view is not inside a window; dialogs then open without an owner.
    /// </summary>
    private Window? Owner => Window.GetWindow(this);

    // ------------------------------------------------------------------ Tastatur & Maus

    /// <summary>Handles the viewer's shortcuts; true when the key was used.</summary>
    public bool HandleKey(KeyEventArgs e)
    {
        // Eingaben in Textfeldern (eigene Begriffe) nicht abfangen
        if (Keyboard.FocusedElement is TextBox) return false;
        // Returning false for unhandled keys lets the host window process them.
        bool ctrl = Keyboard.Modifiers.HasFlag(ModifierKeys.Control);
        bool shift = Keyboard.Modifiers.HasFlag(ModifierKeys.Shift);
        switch (e.Key)
        {
            case Key.O when ctrl: OpenDialog(); break;
            case Key.L when ctrl: CopyPath(); break;
            case Key.P when ctrl: Print(); break;
            case Key.C when ctrl: CopyImage(); break;
            case Key.E when ctrl: OpenEditor(); break;
            case Key.Left: Go(Navigator.Previous()); break;
            case Key.Right: Go(Navigator.Next()); break;
            case Key.Home: Go(Navigator.First()); break;
            case Key.End: Go(Navigator.Last()); break;
            // R turns clockwise, Shift+R counter-clockwise, in 90° steps of the view only.
            case Key.R: Canvas.RotateBy(shift ? -90 : 90); break;
            // Zoom steps are 1.25 and its inverse 0.8, so one step in and one out return to the
            // same zoom.
            case Key.Add or Key.OemPlus: Canvas.ZoomBy(1.25); break;
            case Key.Subtract or Key.OemMinus: Canvas.ZoomBy(1 / 1.25); break;
            case Key.Space or Key.F5: ToggleSlideshow(); break;
            case Key.F11: FullscreenToggleRequested?.Invoke(); break;
            // Escape ends both the slideshow and fullscreen in one press.
            case Key.Escape:
                StopSlideshow();
                FullscreenExitRequested?.Invoke();
                break;
            default: return false;
        }
        return true;
    }

    private void OnDrop(object sender, DragEventArgs e)
    {
        // Only the first dropped path is opened; it may be a file or a folder.
        if (e.Data.GetData(DataFormats.FileDrop) is string[] { Length: > 0 } paths)
            _ = OpenPathAsync(paths[0]);
    }

    private void OnZoomChanged()
    {
        // The status line shows the zoom percentage, so it follows every change.
        UpdateStatus();
        // Ist das Raster gröber als der Bildschirm, wird der Vektor nach kurzer Ruhe neu gerendert.
        _vectorTimer.Stop();
        // Re-renders only when the picture is vector, enlarged beyond 105 %, the redaction panel
        // is closed and the raster is still below the size limit; otherwise the timer stays
        // stopped.
        if (IsVector && Canvas.Zoom > 1.05 && RedactPanel.Visibility != Visibility.Visible
            && Math.Max(Canvas.ContentPixelWidth, Canvas.ContentPixelHeight) < MaxVectorSide)
            _vectorTimer.Start();
    }

    /// <summary>
    /// Only true once an image has loaded, and only for SVG or an extension the Ghostscript loader
    /// handles as vector.
    /// </summary>
    private bool IsVector => _image != null && _path != null
        && FormatCatalog.NormalizeExt(Path.GetExtension(_path)) is var ext && (ext == "svg" || ImageLoader.IsGhostscriptVector(ext));

    private async void OnVectorTick(object? sender, EventArgs e)
    {
        // One-shot debounce: the timer fires 400 ms after the last zoom change.
        _vectorTimer.Stop();
        if (!IsVector) return;
        string path = _path!;
        int current = (int)Math.Max(Canvas.ContentPixelWidth, Canvas.ContentPixelHeight);
        // The target long side is the current raster times the zoom, capped: 2000 px at zoom 2.5
        // gives 5000, at zoom 6 the cap of 8192.
        int target = (int)Math.Min(MaxVectorSide, current * Canvas.Zoom);
        _vectorCts?.Cancel();
        var cts = _vectorCts = new CancellationTokenSource();
        var bmp = await ImageLoader.RenderVectorAtAsync(path, target, current, cts.Token);
        // The result is dropped when cancelled or when another picture has been shown meanwhile;
        // resetView false keeps the visible area.
        if (bmp != null && !cts.IsCancellationRequested && path == _path)
            Canvas.SetImage(bmp, resetView: false);
    }

    // ------------------------------------------------------------------ Werkzeugleiste

    private void OnPrevious(object sender, RoutedEventArgs e) => Go(Navigator.Previous());
    private void OnNext(object sender, RoutedEventArgs e) => Go(Navigator.Next());
    private void OnRotateLeft(object sender, RoutedEventArgs e) => Canvas.RotateBy(-90);
    private void OnRotateRight(object sender, RoutedEventArgs e) => Canvas.RotateBy(90);
    private void OnZoomOut(object sender, RoutedEventArgs e) => Canvas.ZoomBy(1 / 1.25);
    private void OnZoomIn(object sender, RoutedEventArgs e) => Canvas.ZoomBy(1.25);
    private void OnFitActual(object sender, RoutedEventArgs e) => Canvas.ToggleFitActual();
    private void OnFullscreen(object sender, RoutedEventArgs e) => FullscreenToggleRequested?.Invoke();
    private void OnSlideshow(object sender, RoutedEventArgs e) => ToggleSlideshow();
    private void OnEditor(object sender, RoutedEventArgs e) => OpenEditor();
    private void OnMenu(object sender, RoutedEventArgs e) => OpenMenu(BtnMenu, PlacementMode.Top);

    private void OnOpenDefault(object sender, RoutedEventArgs e)
    {
        // Hands the file to the shell, which opens it with the associated program.
        if (_path != null) Process.Start(new ProcessStartInfo(_path) { UseShellExecute = true });
    }

    private void OnBrowser(object sender, RoutedEventArgs e)
    {
        // The browser window is modeless, so viewing here continues.
        if (_path != null) new BrowserPlayerWindow(_path) { Owner = Owner }.Show();
    }

    /// <summary>
    /// In fullscreen the backdrop is black at the chosen opacity; in the window it takes the
    /// window colour, translucent only with window transparency.
    /// </summary>
    public void SetFullscreenMode(bool on)
    {
        _fullscreen = on;
        var s = SettingsStore.Current;
        // Fullscreen opacity 0.8 gives alpha 204; a window opacity of 0.1 is clamped to 0.30 and
        // gives 76; without window transparency alpha is 255.
        byte alpha = on ? (byte)(Math.Clamp(s.FullscreenBackdropOpacity, 0, 1) * 255)
            : s.WindowTransparency ? (byte)(Math.Clamp(s.WindowBackdropOpacity, 0.30, 1.0) * 255) : (byte)255;
        Root.Background = new SolidColorBrush(on ? Color.FromArgb(alpha, 0, 0, 0) : Color.FromArgb(alpha, 0x1D, 0x1F, 0x26));
        BtnFullscreen.ToolTip = Loc.T(on ? "Vollbild beenden (Esc)" : "Vollbild (F11)");
        BtnFullscreen.Content = on ? "\uE73F" : "\uE740";
        // Fullscreen changes whether small pictures are upscaled, so the fit is recomputed.
        ApplyUpscale();
    }

    private void ApplyUpscale()
    {
        // With the redaction panel open pictures always fill the window; otherwise upscaling
        // follows the setting and applies only outside fullscreen.
        Canvas.AllowUpscaleToFit = RedactPanel.Visibility == Visibility.Visible || SettingsStore.Current.UpscaleInWindow && !_fullscreen;
        // Only a view in fit mode is refitted; a manual zoom stays.
        if (Canvas.IsFit) Canvas.FitToWindow();
    }

    /// <summary>Settings that the viewer reads while running; called at start and after the settings dialog.</summary>
    private void ApplySettings()
    {
        var s = SettingsStore.Current;
        // A changed thumbnail size needs new items; other setting changes keep the strip.
        if (s.ThumbnailSize != _filmSize) RebuildFilm();
        _fadeTimer.Interval = TimeSpan.FromMilliseconds(s.FadeDelayMs);
        // Restarts the fade with the new delay, or keeps the bars visible if auto-fade was
        // switched off.
        OnActivity();
        ApplyUpscale();
        // A changed PreloadCount starts or cancels neighbour loads right away.
        Preload();
        _slideTimer.Interval = TimeSpan.FromSeconds(s.SlideshowSeconds);
        // The editor button and Ctrl+E only make sense when an editor was found.
        BtnEditor.Visibility = EditorLocator.HasEditor ? Visibility.Visible : Visibility.Collapsed;
        BtnEditor.ToolTip = Loc.F("In {0} bearbeiten (Strg+E)", s.EditorName);
    }

    // ------------------------------------------------------------------ Ausblenden

    private void OnActivity()
    {
        _fadeTimer.Stop();
        ShowBars(true);
        // Without auto-fade the timer is never started, so the bars stay visible.
        if (SettingsStore.Current.FilmstripAutoFade) _fadeTimer.Start();
    }

    private void ShowBars(bool show)
    {
        if (show == _barsVisible) return;
        _barsVisible = show;
        // Fading in takes 150 ms, fading out 600 ms.
        Bars.BeginAnimation(OpacityProperty, new DoubleAnimation(show ? 1 : 0, TimeSpan.FromMilliseconds(show ? 150 : 600)));
    }

    // ------------------------------------------------------------------ Animation

    private void StartAnimation()
    {
        // Every newly displayed animation starts at its first frame with a fresh loop count.
        _frame = 0;
        _loops = 0;
        BtnPlay.Visibility = Visibility.Visible;
        NextFrameAfterDelay();
    }

    private void StopAnimation()
    {
        // Stopping the timer ends the frame chain, since each tick schedules the next one itself.
        _animTimer.Stop();
        BtnPlay.Visibility = Visibility.Collapsed;
    }

    private void NextFrameAfterDelay()
    {
        var delays = _image!.Delays;
        // Uses the current frame's own delay; frames beyond the delay list get 100 ms.
        _animTimer.Interval = _frame < delays.Count ? delays[_frame] : TimeSpan.FromMilliseconds(100);
        _animTimer.Start();
    }

    private void OnAnimTick(object? sender, EventArgs e)
    {
        // One-shot: the timer is restarted at the end with the delay of the new frame.
        _animTimer.Stop();
        var img = _image;
        if (img == null || img.Frames.Count < 2) return;
        // A pass ends when stepping past the last frame; with LoopCount 2 and three frames the
        // sequence 0,1,2,0,1,2 plays and frame 2 remains.
        if (_frame + 1 >= img.Frames.Count)
        {
            // LoopCount 0 = endlos; sonst bleibt das letzte Bild nach dem letzten Durchlauf stehen.
            _loops++;
            if (img.LoopCount > 0 && _loops >= img.LoopCount) return;
        }
        // The modulo wraps from the last frame back to frame 0.
        _frame = (_frame + 1) % img.Frames.Count;
        Canvas.SetFrame(img.Frames[_frame]);
        NextFrameAfterDelay();
    }

    private void OnPlay(object sender, RoutedEventArgs e)
    {
        if (_image == null || _image.Frames.Count < 2) return;
        // A running animation pauses on its current frame.
        if (_animTimer.IsEnabled) { _animTimer.Stop(); return; }
        // Resuming resets the pass count, so a finished animation plays its full LoopCount again
        // from the frame it stopped on.
        _loops = 0;
        NextFrameAfterDelay();
    }

    /// <summary>
    /// The frame on screen, clamped to the list; null while loading, after an error and when there
    /// are no frames, which disables the frame-based menu entries.
    /// </summary>
    private BitmapSource? ShownFrame => _image == null || _image.Frames.Count == 0 ? null
        : _image.Frames[Math.Min(_frame, _image.Frames.Count - 1)];

    // ------------------------------------------------------------------ Diashow

    private void ToggleSlideshow()
    {
        if (_slideTimer.IsEnabled) { StopSlideshow(); return; }
        // With fewer than two files there would be nothing to advance to.
        if (Navigator.Count < 2)
        {
            ShowMessage(Loc.T("Für eine Diashow werden mindestens zwei Bilder benötigt."));
            return;
        }
        ShowMessage(Loc.T("Diashow gestartet – Esc oder Leertaste beendet sie"));
        // Asks for fullscreen only when the setting wants it and the view is not already in it.
        if (SettingsStore.Current.SlideshowStartsFullscreen && !_fullscreen) FullscreenToggleRequested?.Invoke();
        _slideTimer.Start();
    }

    private void StopSlideshow() => _slideTimer.Stop();

    private void OnSlideTick(object? sender, EventArgs e)
    {
        // With looping off, Next returns null at the end of the list and the slideshow stops
        // there.
        var next = Navigator.Next(wrap: SettingsStore.Current.SlideshowLoop);
        if (next == null) StopSlideshow();
        else _ = ShowAsync(next);
    }

    // ------------------------------------------------------------------ Vorladen

    /// <summary>Loads PreloadCount neighbours on each side; entries that left that range are dropped.</summary>
    private void Preload()
    {
        // With n 2 at position 5, the offsets −2, −1, +1 and +2 are requested from the navigator.
        int n = SettingsStore.Current.PreloadCount;
        var wanted = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        if (_path != null)
            for (int d = 1; d <= n; d++)
            {
                if (Navigator.PeekNeighbor(d) is { } a) wanted.Add(a);
                if (Navigator.PeekNeighbor(-d) is { } b) wanted.Add(b);
            }
        // The current file never stays in the dictionary, even if a neighbour lookup returned it.
        wanted.Remove(_path ?? "");
        // Loads for files that left the neighbour range are cancelled and forgotten.
        foreach (var old in _preload.Keys.Where(k => !wanted.Contains(k)).ToList())
        {
            _preload[old].cts.Cancel();
            _preload.Remove(old);
        }
        foreach (var p in wanted.Where(p => !_preload.ContainsKey(p)))
        {
            var cts = new CancellationTokenSource();
            // Each load has its own source, so it can be cancelled alone when it leaves the range.
            var task = ImageLoader.LoadAsync(p, cts.Token);
            // Fehler zeigt erst das eigentliche Öffnen
            task.ContinueWith(t => _ = t.Exception, TaskContinuationOptions.OnlyOnFaulted);
            // Marking the exception as observed keeps a failed preload silent; ShowAsync shows the
            // error when it awaits the same task.
            _preload[p] = (task, cts);
        }
    }

    // ------------------------------------------------------------------ Vorschauleiste

    private void RebuildFilm()
    {
        int size = SettingsStore.Current.ThumbnailSize;
        // Rebuilding is skipped when folder, size and file order are unchanged, so loaded
        // thumbnails survive.
        bool same = _filmDir == Navigator.Directory && _filmSize == size
            && _film.Select(f => f.Path).SequenceEqual(Navigator.Files);
        if (!same)
        {
            _thumbCts.Cancel();
            _thumbCts = new CancellationTokenSource();
            _filmDir = Navigator.Directory;
            _filmSize = size;
            // Clearing and refilling changes the selection; the flag keeps those changes from
            // navigating.
            _syncingFilm = true;
            _film.Clear();
            foreach (var f in Navigator.Files) _film.Add(new FilmItem(f, size));
            _syncingFilm = false;
        }
        // The selection is updated in either case, because the current index may have changed.
        SelectFilmItem();
    }

    private void SelectFilmItem()
    {
        // An index outside the strip (such as −1 for no file) leaves the selection alone.
        if (Navigator.Index < 0 || Navigator.Index >= _film.Count) return;
        _syncingFilm = true;
        Film.SelectedIndex = Navigator.Index;
        Film.ScrollIntoView(_film[Navigator.Index]);
        _syncingFilm = false;
    }

    private async void OnFilmItemLoaded(object sender, RoutedEventArgs e)
    {
        // Thumbnails load lazily when an item's element is created; ThumbRequested stops a second
        // request when the element is recreated.
        if (sender is not FrameworkElement { DataContext: FilmItem item } || item.ThumbRequested) return;
        item.ThumbRequested = true;
        // The token of the strip at request time is used, so a rebuild cancels it and the
        // exception is ignored.
        try { item.Thumb = await ThumbnailService.GetAsync(item.Path, item.Size, _thumbCts.Token); }
        catch (OperationCanceledException) { }
    }

    private void OnFilmSelection(object sender, SelectionChangedEventArgs e)
    {
        // Only user clicks that pick a different file navigate.
        if (_syncingFilm || Film.SelectedIndex < 0 || Film.SelectedIndex == Navigator.Index) return;
        Go(Navigator.GoTo(Film.SelectedIndex));
    }

    // ------------------------------------------------------------------ Menü

    private void OpenMenu(UIElement target, PlacementMode placement)
    {
        // The menu is built anew on every opening, so enabled states and checks reflect the
        // current file, frame and settings.
        var s = SettingsStore.Current;
        // Entries that act on the file need only a path; those that act on pixels need a shown
        // frame.
        bool file = _path != null;
        bool image = ShownFrame != null;
        var m = new ContextMenu { PlacementTarget = target, Placement = placement };
        m.Items.Add(Item("Öffnen …", OpenDialog, keys: "Strg+O"));
        m.Items.Add(Item("Dateipfad öffnen (im Explorer zeigen)", ShowInExplorer, file));
        m.Items.Add(Item("Dateipfad kopieren", CopyPath, file, "Strg+L"));
        m.Items.Add(new Separator());
        m.Items.Add(Item("Drucken …", Print, image, "Strg+P"));
        m.Items.Add(Item("Mehrere Bilder drucken …", PrintSeveral, file));
        m.Items.Add(Item("Scannen …", Scan));
        m.Items.Add(new Separator());
        m.Items.Add(Item("Per E-Mail senden …", Mail, file));
        m.Items.Add(Item("In Ordner / Cloud hochladen oder kopieren …", Upload, file));
        var defaultTarget = s.UploadTargets.FirstOrDefault(t => t.Id == s.DefaultUploadTargetId);
        if (defaultTarget != null)
        {
            var quick = Item("Schnell: nach „{0}“ kopieren", () => QuickUpload(defaultTarget), file);
            // Item localises the pattern, then the header is replaced with the pattern filled with
            // the target's name.
            quick.Header = Loc.F("Schnell: nach „{0}“ kopieren", defaultTarget.Name);
            m.Items.Add(quick);
        }
        m.Items.Add(new Separator());
        m.Items.Add(Item("Persönliche Informationen (Metadaten) entfernen …", StripMetadata, file));
        m.Items.Add(Item("Text erkennen (OCR) & schwärzen …", OpenRedaction, image));
        m.Items.Add(Item("Drehung in Datei speichern", SaveRotation, image));
        m.Items.Add(Item("Bild in Zwischenablage kopieren", CopyImage, image, "Strg+C"));
        m.Items.Add(new Separator());
        var sort = new MenuItem { Header = Loc.T("Sortierung (Vor/Zurück)") };
        foreach (var (mode, text) in new[]
        {
            (SortMode.Explorer, "Wie im Explorer-Fenster (falls geöffnet)"), (SortMode.Name, "Name"),
            (SortMode.Modified, "Änderungsdatum"), (SortMode.Created, "Erstelldatum"),
            (SortMode.Size, "Größe"), (SortMode.Type, "Typ"),
        })
        {
            // Choosing a sort key keeps the current direction.
            var it = Item(text, () => SetSort(mode, s.SortDescending, text));
            it.IsChecked = s.SortMode == mode;
            sort.Items.Add(it);
        }
        sort.Items.Add(new Separator());
        // Flips the direction and keeps the key; the null text means only Explorer order gets a
        // message.
        var desc = Item("Absteigend", () => SetSort(s.SortMode, !s.SortDescending, null));
        desc.IsChecked = s.SortDescending;
        sort.Items.Add(desc);
        m.Items.Add(sort);
        m.Items.Add(new Separator());
        m.Items.Add(Item("Dateizuordnungen …", () => new AssociationsWindow { Owner = Owner }.ShowDialog()));
        m.Items.Add(Item("Einstellungen …", OpenSettings));
        m.Items.Add(Item("Über ElroTro", () => new AboutWindow { Owner = Owner }.ShowDialog()));
        // Offered only while Ghostscript is missing.
        if (!GhostscriptService.IsInstalled())
            m.Items.Add(Item("Ghostscript installieren (für EPS in voller Auflösung) …", InstallGhostscript));
        m.IsOpen = true;
    }

    private static MenuItem Item(string text, Action action, bool enabled = true, string? keys = null)
    {
        // Both the label and the shortcut text are localised.
        var it = new MenuItem { Header = Loc.T(text), IsEnabled = enabled, InputGestureText = keys == null ? "" : Loc.T(keys) };
        it.Click += (_, _) => action();
        return it;
    }

    private async void OpenDialog()
    {
        var dlg = new OpenFileDialog { Filter = FormatCatalog.OpenFileDialogFilter() };
        // The chosen file opens through the same path as a drop or command line.
        if (dlg.ShowDialog(Owner) == true) await OpenPathAsync(dlg.FileName);
    }

    private void ShowInExplorer()
    {
        // The /select switch opens Explorer with the file highlighted; the path is quoted for
        // spaces.
        if (_path != null) Process.Start("explorer.exe", "/select,\"" + _path + "\"");
    }

    private void CopyPath()
    {
        if (_path == null) return;
        Clipboard.SetText(_path);
        ShowMessage(Loc.T("Dateipfad kopiert"));
    }

    private void CopyImage()
    {
        if (ShownFrame is not { } frame) return;
        Clipboard.SetImage(frame);
        ShowMessage(Loc.T("Bild in die Zwischenablage kopiert"));
    }

    private void Print()
    {
        if (ShownFrame is not { } bmp || _path == null) return;
        try
        {
            // The photo-style dialog handles layout itself; otherwise the frame is fitted to the
            // page.
            if (SettingsStore.Current.PrintPhotoStyle)
            {
                new PrintWindow(bmp, Path.GetFileName(_path)) { Owner = Owner }.ShowDialog();
                return;
            }
            var pd = new PrintDialog();
            if (pd.ShowDialog() != true) return;
            // auf die Seite eingepasst, zentriert
            double pw = pd.PrintableAreaWidth, ph = pd.PrintableAreaHeight;
            // Printable area 768 × 1056 and an image 1000 × 500 give k = 0.768, size 768 × 384 and
            // a top offset of 336.
            double k = Math.Min(pw / bmp.Width, ph / bmp.Height);
            var dv = new DrawingVisual();
            using (var dc = dv.RenderOpen())
                dc.DrawImage(bmp, new Rect((pw - bmp.Width * k) / 2, (ph - bmp.Height * k) / 2, bmp.Width * k, bmp.Height * k));
            pd.PrintVisual(dv, Path.GetFileName(_path));
        }
        catch (Exception ex) { ShowMessage(Loc.T("Drucken fehlgeschlagen: ") + ex.Message); }
    }

    private void PrintSeveral()
    {
        // The sheet window receives the whole list with the current file as a starting point.
        if (_path != null) new ContactSheetWindow(Navigator.Files, _path) { Owner = Owner }.ShowDialog();
    }

    private async void Scan()
    {
        try
        {
            // A null file means the user cancelled scanning.
            var file = ScanService.Acquire();
            if (file == null) { ShowMessage(Loc.T("Scan abgebrochen")); return; }
            await OpenPathAsync(file);
            ShowMessage(Loc.T("Scan gespeichert: ") + file);
        }
        catch (Exception ex) { ShowMessage(Loc.T("Scannen nicht möglich:\n") + ex.Message); }
    }

    private async void Mail()
    {
        if (_path == null) return;
        ShowMessage(Loc.T("E-Mail wird vorbereitet …"));
        // MAPI blockiert bis zum Schließen des Entwurfs: erst die Meldung zeichnen lassen
        await Dispatcher.Yield(DispatcherPriority.Background);
        try
        {
            // Failed and any other result fall to the default case, which shows the MAPI code.
            switch (MailService.Send(_path, out int code))
            {
                case MailResult.Opened: ShowMessage(Loc.T("E-Mail-Entwurf mit Anhang geöffnet")); break;
                case MailResult.Aborted: ShowMessage(Loc.T("E-Mail abgebrochen")); break;
                case MailResult.NoClient:
                    // Without a mail client the file goes to the clipboard as a file drop, ready
                    // to paste into a mail.
                    Clipboard.SetFileDropList(new System.Collections.Specialized.StringCollection { _path });
                    ShowMessage(Loc.T("Kein MAPI-Mailprogramm gefunden – Datei liegt in der Zwischenablage (in die neue Mail einfügen: Strg+V)"));
                    break;
                default: ShowMessage(Loc.T("E-Mail-Versand nicht möglich: ") + "MAPI " + code); break;
            }
        }
        catch (Exception ex) { ShowMessage(Loc.T("E-Mail-Versand nicht möglich: ") + ex.Message); }
    }

    private void Upload()
    {
        if (_path != null) new UploadWindow(_path) { Owner = Owner }.ShowDialog();
    }

    private async void QuickUpload(UploadTarget target)
    {
        if (_path == null) return;
        ShowMessage(Loc.F("Übertrage nach „{0}“ …", target.Name));
        try
        {
            // A quick upload has no progress report and cannot be cancelled; only the message line
            // reports the result.
            await TransferService.UploadAsync(target, _path, null, CancellationToken.None);
            ShowMessage(Loc.F("Übertragen nach „{0}“ ✔", target.Name));
        }
        catch (Exception ex) { ShowMessage(Loc.T("Übertragung fehlgeschlagen") + ": " + ex.Message); }
    }

    private async void StripMetadata()
    {
        if (_path == null) return;
        var w = new MetadataWindow(_path) { Owner = Owner };
        w.ShowDialog();
        // Reloads only when the dialog rewrote the file, dropping any preloaded copy.
        if (w.FileChanged) await ReloadAsync();
    }

    private async void SaveRotation()
    {
        if (_path == null || Owner is not { } owner) return;
        // The canvas view rotation is what gets saved; on success the saved file is reloaded.
        var (ok, message) = await RotationSaver.SaveAsync(_path, Canvas.ViewRotation, owner);
        ShowMessage(message);
        if (ok) await ReloadAsync();
    }

    private void SetSort(SortMode mode, bool descending, string? text)
    {
        Navigator.SetSort(mode, descending);
        // When no matching Explorer window is open, the navigator falls back to sorting by name,
        // which the message reports.
        if (mode == SortMode.Explorer)
            ShowMessage(Loc.T(Navigator.UsedExplorerOrder ? "Sortierung: wie im Explorer-Fenster"
                : "Kein passendes Explorer-Fenster offen – Sortierung nach Name"));
        else if (text != null)
            ShowMessage(Loc.F("Sortierung: {0}", Loc.T(text)) + (descending ? Loc.T(" (absteigend)") : ""));
        // A new order changes the strip, the position shown in the status and which files are
        // neighbours.
        RebuildFilm();
        UpdateStatus();
        Preload();
    }

    private void OpenSettings()
    {
        var s = SettingsStore.Current;
        // Values are captured before the dialog so changes that need a restart can be detected
        // afterwards.
        string lang = s.UiLanguage;
        bool openCl = s.UseOpenCl;
        if (new SettingsWindow { Owner = Owner }.ShowDialog() != true) return;
        ApplySettings();
        // Reapplies backdrop and upscale with the current mode, as the dialog may have changed
        // opacities.
        SetFullscreenMode(_fullscreen);
        var notes = new List<string>();
        if (lang != s.UiLanguage) notes.Add(Loc.T("Änderung der Oberflächensprache wirkt nach einem Neustart."));
        if (openCl != s.UseOpenCl) notes.Add(Loc.T("Änderungen an OpenCL wirken ab dem nächsten Programmstart."));
        if (notes.Count > 0) ShowMessage(string.Join(" ", notes));
    }

    private async void InstallGhostscript()
    {
        if (MessageBox.Show(Owner!, Loc.T("Ghostscript (Artifex, AGPL) wird über den Windows-Paketmanager winget installiert; dafür erscheint eine Administrator-Abfrage.\n\nJetzt installieren?"),
                "Ghostscript", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes) return;
        // A null result means success; otherwise it is the error text.
        var error = await GhostscriptService.InstallAsync();
        if (error == null) { ShowMessage(Loc.T("Ghostscript installiert – EPS-Datei neu öffnen.")); return; }
        // After a failed install the download page can be opened instead.
        if (MessageBox.Show(Owner!, error + Loc.T("\n\nDownload-Seite im Browser öffnen?"), "Ghostscript",
                MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
            Process.Start(new ProcessStartInfo(GhostscriptService.DownloadUrl) { UseShellExecute = true });
    }

    private void OpenEditor()
    {
        // Does nothing without a file or when no editor was found.
        if (_path == null || !EditorLocator.HasEditor) return;
        try
        {
            EditorLocator.Open(_path);
            ShowMessage(Loc.F("An {0} übergeben", SettingsStore.Current.EditorName));
        }
        catch (Exception ex) { ShowMessage(Loc.T("Editor konnte nicht gestartet werden: ") + ex.Message); }
    }

    // ------------------------------------------------------------------ Text erkennen & schwärzen

    private sealed record Mark(RedactKind Kind, string Text, Rect Rect, Rectangle Shape);

    /// <summary>
    /// Automatic and drawn marks, each with its rectangle in image pixels and its shape on the
    /// canvas overlay.
    /// </summary>
    private readonly List<Mark> _marks = new();
    /// <summary>
    /// Lines of the last OCR run on the current picture; null until then, so changing kinds only
    /// re-matches once OCR has run.
    /// </summary>
    private List<OcrLine>? _ocrLines;
    private Point _drawStart;
    private Rectangle? _drawing;

    private void OpenRedaction()
    {
        RedactPanel.Visibility = Visibility.Visible;
        // With the panel open, small pictures are upscaled to fill the view for marking.
        ApplyUpscale();
        ResetRedaction(Loc.T("„Text erkennen“ startet die Windows-Texterkennung. Gefundene Telefonnummern, E-Mails und Adressen werden rot markiert."));
    }

    private void OnCloseRedact(object sender, RoutedEventArgs e)
    {
        // Clears marks and OCR text before the panel is hidden.
        ResetRedaction("");
        RedactPanel.Visibility = Visibility.Collapsed;
        // Hiding the panel returns upscaling to the user's setting.
        ApplyUpscale();
    }

    private void ResetRedaction(string status)
    {
        // Drawing mode ends so the overlay no longer captures the mouse.
        SetDrawing(false);
        foreach (var m in _marks) Canvas.Overlay.Children.Remove(m.Shape);
        _marks.Clear();
        _ocrLines = null;
        LblRedact.Text = status;
    }

    private async void OnOcr(object sender, RoutedEventArgs e)
    {
        if (ShownFrame is not { } frame) return;
        // Captured so a result arriving after navigation to another file is discarded.
        string path = _path!;
        LblRedact.Text = Loc.T("Erkenne Text …");
        try
        {
            var lines = await OcrService.RecognizeAsync(frame);
            if (path != _path) return;
            _ocrLines = lines;
            if (lines.Count == 0) { LblRedact.Text = Loc.T("Kein Text erkannt."); return; }
            // The summary counts hits per kind, for example 12 lines with 2 e-mails and 1 phone
            // number.
            var found = MarkFromText();
            LblRedact.Text = Loc.F("{0} Zeilen erkannt ({1}).", lines.Count,
                found.Count == 0 ? "0" : string.Join(", ", found.GroupBy(h => h.Kind).Select(g => g.Count() + "× " + KindName(g.Key))));
        }
        catch (Exception ex) { LblRedact.Text = Loc.T("OCR fehlgeschlagen: ") + ex.Message; }
    }

    private void OnRedactKinds(object sender, RoutedEventArgs e)
    {
        // Changing a kind or the terms re-runs matching on the stored lines without a new OCR
        // pass.
        if (_ocrLines != null) MarkFromText();
    }

    /// <summary>Replaces the automatic marks with the matches of the checked kinds; drawn ones stay.</summary>
    private List<RedactHit> MarkFromText()
    {
        // Only automatic marks are replaced; rectangles drawn by hand stay.
        foreach (var m in _marks.Where(m => m.Kind != RedactKind.Manual).ToList()) RemoveMark(m);
        var kinds = new HashSet<RedactKind>();
        if (ChkEmail.IsChecked == true) kinds.Add(RedactKind.Email);
        if (ChkPhone.IsChecked == true) kinds.Add(RedactKind.Phone);
        if (ChkAddress.IsChecked == true) kinds.Add(RedactKind.Address);
        if (ChkIban.IsChecked == true) kinds.Add(RedactKind.Iban);
        if (ChkUrl.IsChecked == true) kinds.Add(RedactKind.Url);
        // "Name, , Street" yields two terms; empty pieces and spaces are dropped.
        var terms = TxtTerms.Text.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        // Custom terms are searched only when at least one is given.
        if (terms.Length > 0) kinds.Add(RedactKind.Custom);
        var hits = RedactMatcher.Find(_ocrLines!, kinds, terms);
        foreach (var h in hits) AddMark(h.Kind, h.Text, new Rect(h.X, h.Y, h.Width, h.Height));
        return hits;
    }

    /// <summary>
    /// Manual and any other kind are labelled as manual.
    /// </summary>
    private static string KindName(RedactKind kind) => Loc.T(kind switch
    {
        RedactKind.Email => "E-Mail",
        RedactKind.Phone => "Telefon",
        RedactKind.Address => "Adresse",
        RedactKind.Iban => "IBAN",
        RedactKind.Url => "Web",
        RedactKind.Custom => "Begriff",
        _ => "Manuell",
    });

    /// <summary>
    /// Red outline with a translucent red fill, so the text under a mark stays readable before
    /// burning.
    /// </summary>
    private Rectangle NewShape() => new()
    {
        Stroke = Brushes.Red,
        StrokeThickness = 2,
        Fill = new SolidColorBrush(Color.FromArgb(0x55, 0xFF, 0, 0)),
    };

    private void AddMark(RedactKind kind, string text, Rect rect, Rectangle? shape = null)
    {
        // A drawn shape is reused; a new one is created only for automatic hits.
        shape ??= NewShape();
        Place(shape, rect);
        // A drawn shape is already on the overlay and must not be added twice.
        if (shape.Parent == null) Canvas.Overlay.Children.Add(shape);
        shape.ToolTip = KindName(kind) + ": " + text + Loc.T(" – Klick entfernt die Markierung");
        var mark = new Mark(kind, text, rect, shape);
        shape.MouseLeftButtonDown += (_, e) =>
        {
            // In drawing mode clicks belong to drawing, so marks are not removed then.
            if (Canvas.OverlayInteractive) return;
            RemoveMark(mark);
            e.Handled = true;
        };
        _marks.Add(mark);
    }

    private void RemoveMark(Mark m)
    {
        Canvas.Overlay.Children.Remove(m.Shape);
        _marks.Remove(m);
    }

    private static void Place(Rectangle shape, Rect r)
    {
        // Overlay coordinates are image pixels, the same units as the OCR rectangles.
        System.Windows.Controls.Canvas.SetLeft(shape, r.X);
        System.Windows.Controls.Canvas.SetTop(shape, r.Y);
        shape.Width = r.Width;
        shape.Height = r.Height;
    }

    private void OnClearMarks(object sender, RoutedEventArgs e)
    {
        // Removes all marks, drawn ones included; the OCR lines stay.
        foreach (var m in _marks.ToList()) RemoveMark(m);
    }

    private void OnDraw(object sender, RoutedEventArgs e) => SetDrawing(!Canvas.OverlayInteractive);

    private void SetDrawing(bool on)
    {
        // While interactive, the overlay receives the drags that create rectangles.
        Canvas.OverlayInteractive = on;
        BtnDraw.Content = Loc.T(on ? "Zeichnen beenden" : "Rechteck zeichnen");
    }

    private void OnDrawStarted(Point p)
    {
        _drawStart = p;
        _drawing = NewShape();
        // Starts as a zero-size rectangle at the press point.
        Place(_drawing, new Rect(p, p));
        Canvas.Overlay.Children.Add(_drawing);
    }

    private void OnDrawMoved(Point p)
    {
        // Rect from two points normalises the corners, so dragging in any direction works.
        if (_drawing != null) Place(_drawing, new Rect(_drawStart, p));
    }

    private void OnDrawEnded(Point p)
    {
        if (_drawing == null) return;
        // Clips the rectangle to the image; a drag entirely outside gives an empty rectangle.
        var rect = Rect.Intersect(new Rect(_drawStart, p), new Rect(0, 0, Canvas.ContentPixelWidth, Canvas.ContentPixelHeight));
        // Ein bloßer Klick ergibt kein Rechteck
        if (rect.IsEmpty || rect.Width < 3 || rect.Height < 3) Canvas.Overlay.Children.Remove(_drawing);
        else AddMark(RedactKind.Manual, "", rect, _drawing);
        // Cleared so later move events don't resize a finished mark.
        _drawing = null;
    }

    private void OnCopyText(object sender, RoutedEventArgs e)
    {
        if (_ocrLines == null || _ocrLines.Count == 0) { LblRedact.Text = Loc.T("Noch kein Text erkannt."); return; }
        // Copies the recognised lines as text, one per line.
        Clipboard.SetText(string.Join(Environment.NewLine, _ocrLines.Select(l => l.Text)));
        LblRedact.Text = Loc.T("Erkannter Text kopiert");
    }

    private void OnSaveRedacted(object sender, RoutedEventArgs e)
    {
        if (_marks.Count == 0 || ShownFrame is not { } frame) { LblRedact.Text = Loc.T("Keine Markierungen vorhanden."); return; }
        var dlg = new SaveFileDialog
        {
            Title = Loc.T("Geschwärzte Kopie speichern"),
            Filter = Loc.T("PNG (verlustfrei)|*.png|JPEG|*.jpg"),
            FileName = Path.GetFileNameWithoutExtension(_path) + ".png",
        };
        // FilterIndex counts from 1, so 2 is JPEG; the default file name ends in .png.
        if (dlg.ShowDialog(Owner) != true) return;
        try
        {
            // Neu kodiert: die Kopie trägt keine Metadaten des Originals.
            var burned = ImageOps.Rotate(ImageOps.BurnRectangles(frame, _marks.Select(m => m.Rect)), Canvas.ViewRotation);
            // JPEG is written at quality 95, PNG losslessly.
            BitmapEncoder enc = dlg.FilterIndex == 2 ? new JpegBitmapEncoder { QualityLevel = 95 } : new PngBitmapEncoder();
            enc.Frames.Add(BitmapFrame.Create(burned));
            using (var fs = File.Create(dlg.FileName)) enc.Save(fs);
            LblRedact.Text = Loc.T("Geschwärzte Kopie gespeichert");
        }
        catch (Exception ex) { LblRedact.Text = Loc.T("Speichern fehlgeschlagen") + ": " + ex.Message; }
    }
}
