using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace ElroTro.Views;

/// <summary>
/// Manual pan/zoom image surface. Owns a transform stack on fixed content pixel geometry (W×H):
/// center (translate) ∘ rotate ∘ scale ∘ pos.
/// pos.X/Y is the viewport point the content center maps to.
/// Fit mode (default) always contains the image; manual zoom allows panning with edge clamping.
/// The DPI factor converts device-independence to physical-pixel zoom (Zoom == 1.0 → 1 image
/// pixel = 1 physical pixel).
/// </summary>
public sealed class ImageCanvas : Grid
{
    /// <summary>
    /// Anchored top-left so that the render transform alone decides where the content appears, with
    /// no layout offset from the grid.
    /// </summary>
    private readonly Grid _host = new()
    {
        HorizontalAlignment = HorizontalAlignment.Left,
        VerticalAlignment = VerticalAlignment.Top,
        SnapsToDevicePixels = false,
    };
    private readonly Image _img = new() { Stretch = System.Windows.Media.Stretch.Fill };
    // MediaElement-based video player shown inside this same zoomable/pannable host.
    private System.Windows.Controls.MediaElement? _video;
    private readonly ScaleTransform _scale = new(1, 1);
    // Clockwise view rotation in multiples of 90°, applied around the content center.
    private readonly RotateTransform _rotate = new(0);
    private readonly TranslateTransform _centerShift = new();
    private readonly TranslateTransform _pos = new();
    private double _contentW, _contentH; // pixel w/h of the currently displayed image
    private double _dipZoom = 1.0;       // device-independent zoom (× Dpi = image px per physical px)
    private Point _center;               // viewport point mapped from the displayed image center
    private bool _fit = true;            // true: auto-fit; manual zoom switches it off
    private int _rotation;              // view rotation in degrees clockwise
    private bool _dragging;
    private Point _dragStart, _centerStart;

    public Canvas Overlay { get; } = new() { IsHitTestVisible = true, Background = null };

    public bool HasContent => _contentW > 0 && _contentH > 0;
    /// <summary>When true, auto-fit scales images up to the viewport (manual annotator only).</summary>
    public bool AllowUpscaleToFit { get; set; }
    /// <summary>Current display rotation in degrees clockwise (0/90/180/270), metadata only.</summary>
    public int ViewRotation => _rotation;
    /// <summary>Pixel size of the image currently shown (0 when empty).</summary>
    public double ContentPixelWidth => _contentW;
    public double ContentPixelHeight => _contentH;
    /// <summary>Zoom as fraction of physical pixels: image px per screen px (1.0 = 100%).</summary>
    public double Zoom => _dipZoom * Dpi;
    public bool IsFit => _fit;
    /// <summary>Fires after every zoom/pan/layout change (for status bar etc.).</summary>
    public event Action? ZoomChanged;
    /// <summary>Fires when the content surface is double-clicked (not while overlay tools are active).</summary>
    public event Action? DoubleClickedContent;

    /// <summary>
    /// True while the annotator tools are active: left-drag moves the top overlay
    /// element instead of panning, double-click leaves fit/100% untouched.
    /// </summary>
    public bool OverlayInteractive { get; set; }
    /// <summary>Overlay gesture callbacks; points are image pixels (origin at the image top-left).</summary>
    public event Action<Point>? OverlayDragStarted;
    public event Action<Point>? OverlayDragMoved;
    public event Action<Point>? OverlayDragEnded;

    /// <summary>
    /// Pan/zoom transform is device-INDEPENDENT; DPI only enters the
    /// zoom read-out so Zoom == 1.0 corresponds to 1 image pixel = 1 physical pixel.
    /// </summary>
    private double Dpi => VisualTreeHelper.GetDpi(this).DpiScaleX;

    public ImageCanvas()
    {
        ClipToBounds = true;
        Background = Brushes.Transparent; // hit-test background: panning works anywhere in the panel
        Focusable = false; // keyboard stays with the window

        _host.Children.Add(_img);
        _host.Children.Add(Overlay);
        // Pivoting is handled by _centerShift, so the render origin stays at the host's top-left.
        _host.RenderTransformOrigin = new global::System.Windows.Point(0, 0);
        // Order matters: the center shift moves the content center to the origin, so rotate and
        // scale pivot about it, and pos then places it at _center. Example: a 400×300 image at
        // _dipZoom 0.5 with _center (500,350) maps pixel (200,150) to (0,0) and then to (500,350).
        TransformGroup tg = new();
        tg.Children.Add(_centerShift);
        tg.Children.Add(_rotate);
        tg.Children.Add(_scale);
        tg.Children.Add(_pos);
        _host.RenderTransform = tg;

        // The host sits on a Canvas so its size follows the image pixels rather than being
        // stretched or limited by the grid.
        Canvas frame = new();
        frame.Children.Add(_host);
        Children.Add(frame);

        // In fit mode a resize fits the image again. In manual mode it keeps the zoom and clamps
        // the pan to the new bounds.
        SizeChanged += (_, _) => { if (_fit) FitToWindow(); else { Clamp(); Apply(); } };
        MouseWheel += OnWheel;
        MouseLeftButtonDown += OnDown;
        MouseMove += OnMove;
        MouseLeftButtonUp += OnUp;
        // Capture can be lost without a button-up, for example on a focus change. Clearing both
        // flags stops later moves from panning or from reporting overlay drags.
        LostMouseCapture += (_, _) => { _dragging = false; _overlayDrag = false; };
    }

    /// <summary>
    /// Swap the displayed image. resetView: back to fit + no rotation —
    /// use it on a new file load only. resetView == false keeps the current view mode: fit
    /// retargets the fit, manual zoom keeps the same screen size (pan/zoom maintained).
    /// </summary>
    public void SetImage(BitmapSource? src, bool resetView = true)
    {
        RemoveVideo();
        // Overlay elements are in image-pixel space, so they are cleared whenever the content
        // changes.
        Overlay.Children.Clear(); // annotations belong to the loaded page
        if (src == null)
        {
            _img.Source = null;
            _contentW = _contentH = 0;
            _host.Width = _host.Height = 0;
            return;
        }
        _img.Visibility = Visibility.Visible;
        _img.Source = src;
        // Uses a half-pixel tolerance because the sizes are doubles. A same-size swap counts as
        // unchanged, so the manual pan and zoom stay intact.
        bool resized = System.Math.Abs(_contentW - src.PixelWidth) > 0.5
                    || System.Math.Abs(_contentH - src.PixelHeight) > 0.5;
        // Manual zoom keeps the same screen size: a sharper raster of the same picture gets a
        // correspondingly smaller scale.
        if (resized && !resetView && !_fit && _contentW > 0) _dipZoom *= _contentW / src.PixelWidth;
        _contentW = src.PixelWidth;
        _contentH = src.PixelHeight;
        _host.Width = _contentW;
        _host.Height = _contentH;
        _img.Width = _contentW;
        _img.Height = _contentH;
        Overlay.Width = _contentW;
        Overlay.Height = _contentH;
        if (resetView || resized)
        {
            // A resized image in the same session keeps its rotation. Only resetView returns it to
            // 0 and to fit.
            _rotation = resetView ? 0 : _rotation; // resetView: fresh normal orientation
            _rotate.Angle = _rotation;
            if (resetView) _fit = true; // new file starts at fit
        }
        if (_fit) FitToWindow();
        else { Clamp(); Apply(); }
    }

    /// <summary>
    /// O(1), lightweight frame update for real-time playback: swap the
    /// displayed frame WITHOUT resizing/clearing overlay/rotation state.
    /// </summary>
    public void SetFrame(BitmapSource src)
    {
        // Assumes a frame of the same pixel size. A different size would stretch to the old host
        // dimensions.
        _img.Source = src;
    }

    /// <summary>
    /// Point the given MediaElement at the stream and play. It sits inside the same
    /// zoomable/pannable host as still images, so pan/zoom/overlay/rotation all apply.
    /// </summary>
    public void SetVideo(Uri uri, System.Windows.Controls.MediaElement element)
    {
        RemoveVideo();
        _img.Visibility = Visibility.Collapsed;
        _video = element;
        element.Stretch = System.Windows.Media.Stretch.Fill;
        // Inserted at index 0 so the video draws beneath the overlay, which must stay last to
        // receive and show annotations on top.
        _host.Children.Insert(0, element);
        element.MediaOpened += (_, _) =>
        {
            // Max(1) keeps HasContent true and keeps the fit division away from zero when the
            // stream reports no size.
            _contentW = System.Math.Max(1, element.NaturalVideoWidth);
            _contentH = System.Math.Max(1, element.NaturalVideoHeight);
            _host.Width = element.Width = _contentW;
            _host.Height = element.Height = _contentH;
            Overlay.Width = _contentW;
            Overlay.Height = _contentH;
            _rotation = 0;
            _rotate.Angle = 0;
            _fit = true;
            FitToWindow();
            ZoomChanged?.Invoke();
        };
        element.Source = uri;
        element.Play();
    }

    /// <summary>Native pixel width/height of the source currently loaded in the
    /// embedded player (0 when no MediaElement is active). Used by the status
    /// label so video shows its real resolution, not a stale prior still image.</summary>
    public int VideoPixelWidth => _video?.NaturalVideoWidth ?? 0;
    public int VideoPixelHeight => _video?.NaturalVideoHeight ?? 0;

    /// <summary>
    /// Tear down the embedded MediaElement player (for still-image display / Clear).
    /// </summary>
    private void RemoveVideo()
    {
        if (_video == null) return;
        // Stop and Close failures are swallowed so that the player is still detached and the
        // reference cleared.
        try
        {
            _video.Stop();
            _video.Close();
        }
        catch { }
        _host.Children.Remove(_video);
        _video = null;
    }

    public void Clear() { SetImage(null); }

    /// <summary>Rotated content extents (rotation is clockwise multiples of 90°).</summary>
    private double RotatedWidth => (_rotation % 180 != 0) ? _contentH : _contentW;
    private double RotatedHeight => (_rotation % 180 != 0) ? _contentW : _contentH;

    /// <summary>Fit-to-window: contain the image at or below 1:1 (never upscale past 100%
    /// unless AllowUpscaleToFit is set).</summary>
    public void FitToWindow()
    {
        // Does nothing before the first layout or with no content. SizeChanged runs the fit again
        // once a size exists.
        if (!HasContent || ActualWidth < 1 || ActualHeight < 1) return;
        _fit = true;
        double fit = Math.Min(ActualWidth / RotatedWidth, ActualHeight / RotatedHeight);
        // Without upscaling, the fit stops at 1 image pixel per physical pixel. Example: at 150%
        // DPI the cap is 0.667, which gives Zoom 1.0.
        double cap = AllowUpscaleToFit ? double.MaxValue : 1.0 / Dpi;
        _dipZoom = Math.Min(fit, cap);
        _center = new Point(ActualWidth / 2, ActualHeight / 2);
        Apply();
    }

    /// <summary>Actual size (Zoom == 1.0 physical px/px, anchored at center) — user-initiated.</summary>
    public void ActualSize()
    {
        if (!HasContent) return;
        _fit = false;
        SetZoomAround(1.0 / Dpi, new Point(ActualWidth / 2, ActualHeight / 2));
    }

    public void ToggleFitActual(Point? anchor = null)
    {
        if (!HasContent) return;
        if (!_fit && Math.Abs(Zoom - 1.0) < 0.01) { FitToWindow(); return; }
        if (_fit && Math.Abs(Zoom - 1.0) < 0.01) { FitToWindow(); return; }
        SetZoomAround(1.0 / Dpi, anchor ?? new Point(ActualWidth / 2, ActualHeight / 2));
    }

    public void SetZoomAround(double newDipZoom, Point anchor)
    {
        if (!HasContent) return;
        // 2%..6400% image px per physical px, expressed as device-independent scale.
        double min = 0.02 / Dpi, max = 64.0 / Dpi;
        newDipZoom = Math.Clamp(newDipZoom, min, max);
        double ratio = newDipZoom / _dipZoom;
        // Scales the center's offset from the anchor by the same ratio, so the image point under
        // the anchor stays put. Example: anchor 100, center 300, ratio 2 gives a new center of
        // 500.
        _center = new Point(anchor.X + (_center.X - anchor.X) * ratio,
                            anchor.Y + (_center.Y - anchor.Y) * ratio);
        _dipZoom = newDipZoom;
        _fit = false;
        Clamp();
        Apply();
    }

    public void ZoomBy(double factor, Point? anchor = null)
        => SetZoomAround(_dipZoom * factor, anchor ?? new Point(ActualWidth / 2, ActualHeight / 2));

    /// <summary>Zoom to an absolute percentage of physical pixels (1.0 = 100%), anchored at center.</summary>
    public void SetZoomPercent(double percent)
        => SetZoomAround(percent / 100.0 / Dpi, new Point(ActualWidth / 2, ActualHeight / 2));

    /// <summary>Rotate the view clockwise by the given degrees. No pixel data changes.</summary>
    public void RotateBy(int degreesCw)
    {
        if (!HasContent) return;
        // The double modulo keeps the angle in 0..359 for negative steps. Example: 0 + (−90) gives
        // 270, not −90.
        _rotation = ((_rotation + degreesCw) % 360 + 360) % 360;
        _rotate.Angle = _rotation;
        if (_fit) FitToWindow();
        else { Clamp(); Apply(); }
    }

    /// <summary>Drop rotation back to the neutral orientation (angle 0).</summary>
    public void ResetRotation()
    {
        _rotation = 0;
        _rotate.Angle = 0;
        if (_fit) FitToWindow();
        else { Clamp(); Apply(); }
    }

    private void Clamp()
    {
        double vw = RotatedWidth * _dipZoom, vh = RotatedHeight * _dipZoom;
        double cx = _center.X, cy = _center.Y;
        if (vw <= ActualWidth) cx = ActualWidth / 2;
        else cx = Math.Clamp(cx, ActualWidth - vw / 2, vw / 2);
        if (vh <= ActualHeight) cy = ActualHeight / 2;
        else cy = Math.Clamp(cy, ActualHeight - vh / 2, vh / 2);
        _center = new Point(cx, cy);
    }

    private void Apply()
    {
        _centerShift.X = -_contentW / 2;
        _centerShift.Y = -_contentH / 2;
        _scale.ScaleX = _scale.ScaleY = _dipZoom;
        _pos.X = _center.X;
        _pos.Y = _center.Y;
        // At 200% and above, nearest neighbour shows individual pixels crisply. Below that, Fant
        // smooths downscaling.
        RenderOptions.SetBitmapScalingMode(_img, Zoom >= 2.0
            ? BitmapScalingMode.NearestNeighbor : BitmapScalingMode.Fant);
        // The one-pixel slack absorbs rounding, so a fitted image does not show the pan cursor.
        Cursor = (RotatedWidth * _dipZoom > ActualWidth + 1 || RotatedHeight * _dipZoom > ActualHeight + 1)
            ? Cursors.SizeAll : Cursors.Arrow;
        ZoomChanged?.Invoke();
    }

    /// <summary>Viewport (control) point → image pixel coordinates (origin upper left of the image).</summary>
    public Point ToImagePoint(Point controlPoint)
    {
        Matrix m = _host.RenderTransform.Value;
        // A non-invertible transform yields the origin (0,0) instead of throwing.
        if (!m.HasInverse) return default;
        m.Invert();
        return m.Transform(controlPoint);
    }

    private bool _overlayDrag;

    private void OnWheel(object sender, MouseWheelEventArgs e)
    {
        if (!HasContent) return;
        // One notch (Delta 120) zooms by 1.18×, two notches by about 1.39×, and negative deltas
        // zoom out by the reciprocal.
        double factor = Math.Pow(1.18, e.Delta / 120.0);
        SetZoomAround(_dipZoom * factor, e.GetPosition(this));
        e.Handled = true;
    }

    private void OnDown(object sender, MouseButtonEventArgs e)
    {
        if (!HasContent) return;
        if (e.ClickCount == 2 && !OverlayInteractive)
        {
            ToggleFitActual(e.GetPosition(this));
            DoubleClickedContent?.Invoke();
            e.Handled = true;
            return;
        }
        if (OverlayInteractive)
        {
            _overlayDrag = true;
            CaptureMouse();
            OverlayDragStarted?.Invoke(ToImagePoint(e.GetPosition(this)));
            e.Handled = true;
            return;
        }
        _dragging = true;
        _dragStart = e.GetPosition(this);
        // Remembered so that each move computes the pan from the state at mouse-down.
        _centerStart = _center;
        CaptureMouse();
        Cursor = Cursors.SizeAll;
    }

    private void OnMove(object sender, MouseEventArgs e)
    {
        // Checked before panning, so an overlay gesture never moves the view.
        if (_overlayDrag) { OverlayDragMoved?.Invoke(ToImagePoint(e.GetPosition(this))); return; }
        if (!_dragging) return;
        Point p = e.GetPosition(this);
        // The offset is taken from the drag start rather than added per move, so repeated clamping
        // cannot make the image drift away from the pointer.
        _center = new Point(_centerStart.X + (p.X - _dragStart.X), _centerStart.Y + (p.Y - _dragStart.Y));
        _fit = false; // manual pan switches off fit
        Clamp();
        Apply();
    }

    private void OnUp(object sender, MouseButtonEventArgs e)
    {
        if (_overlayDrag)
        {
            _overlayDrag = false;
            ReleaseMouseCapture();
            OverlayDragEnded?.Invoke(ToImagePoint(e.GetPosition(this)));
            return;
        }
        if (!_dragging) return;
        _dragging = false;
        ReleaseMouseCapture();
    }
}
