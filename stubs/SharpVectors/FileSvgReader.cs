// Stand-in for SharpVectors: the SVG is rasterised by Magick.NET and handed back as a drawing.
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using ImageMagick;
using SharpVectors.Renderers.Wpf;

namespace SharpVectors.Converters;

public sealed class FileSvgReader : IDisposable
{
    // Long side of the raster behind the drawing
    private const double RasterSide = 2048;

    private bool _disposed;

    /// <summary>
    /// The settings steer SharpVectors' own WPF renderer; Magick.NET has no counterpart, so the
    /// stand-in takes them only to keep the call shape.
    /// </summary>
    public FileSvgReader(WpfDrawingSettings settings, bool isEmbedded) { }

    /// <summary>
    /// Returns one ImageDrawing whose bounds are the SVG's own size (0,0,w,h); the bitmap inside
    /// has about 2048 px on its long side.
    /// </summary>
    public DrawingGroup Read(string path)
    {
        ObjectDisposedException.ThrowIf(_disposed, this);

        // Eigene Größe bei Standarddichte
        var info = new MagickImageInfo(path);
        double w = info.Width, h = info.Height;
        double baseDensity = info.Density?.X > 0 ? info.Density.X : 96;

        // Example: a 100×50 SVG at 96 dpi is read at 1966 dpi → 2048×1024 px.
        var settings = new MagickReadSettings
        {
            Density = new Density(baseDensity * RasterSide / Math.Max(1, Math.Max(w, h))),
            BackgroundColor = MagickColors.Transparent,
        };
        using var img = new MagickImage(path, settings);

        using var ms = new MemoryStream();
        img.Write(ms, MagickFormat.Png32);
        ms.Position = 0;
        var bmp = BitmapFrame.Create(ms, BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
        bmp.Freeze();

        var group = new DrawingGroup();
        group.Children.Add(new ImageDrawing(bmp, new Rect(0, 0, w, h)));
        group.Freeze();
        return group;
    }

    public void Dispose() => _disposed = true;
}
