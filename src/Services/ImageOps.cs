/*
 * Static helpers around WPF bitmaps, used by the loader and by other callers. They cover EXIF
 * orientation and rotation, downscaling, deriving bit depth and color mode from a WPF pixel
 * format, converting Magick.NET images, and painting black rectangles over an image. Every helper
 * that creates a new bitmap freezes it, so results can cross threads.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using ImageMagick;

namespace ElroTro.Services;

/// <summary>Bildoperationen: Orientierung/Rotation, Verkleinerung, Magick.NET-Konvertierung, Schwärzen von Bereichen.</summary>
public static class ImageOps
{
    /// <summary>Wendet einen EXIF-Orientierungswert (1–8) auf das Bild an.</summary>
    public static BitmapSource ApplyOrientation(BitmapSource src, int orientation)
    {
        // Values 1 or outside 1–8 return the source unchanged, without creating a new bitmap.
        if (orientation <= 1 || orientation > 8) return src;
        var g = new TransformGroup();
        switch (orientation)
        {
            // Each case pairs a mirror with a rotation. For example, 6 is a 90° clockwise turn,
            // and 5 mirrors horizontally and then rotates by 270°.
            case 2: g.Children.Add(new ScaleTransform(-1, 1)); break;
            case 3: g.Children.Add(new RotateTransform(180)); break;
            case 4: g.Children.Add(new ScaleTransform(1, -1)); break;
            case 5: g.Children.Add(new ScaleTransform(-1, 1)); g.Children.Add(new RotateTransform(270)); break;
            case 6: g.Children.Add(new RotateTransform(90)); break;
            case 7: g.Children.Add(new ScaleTransform(-1, 1)); g.Children.Add(new RotateTransform(90)); break;
            case 8: g.Children.Add(new RotateTransform(270)); break;
        }
        var tb = new TransformedBitmap(src, g);
        tb.Freeze();
        return tb;
    }

    /// <summary>Dreht das Bild um 90°-Schritte.</summary>
    public static BitmapSource Rotate(BitmapSource src, int degreesCw)
    {
        // Normalizes any angle to 0–359. For example, -90 becomes 270 and 450 becomes 90.
        degreesCw = ((degreesCw % 360) + 360) % 360;
        if (degreesCw == 0) return src;
        var tb = new TransformedBitmap(src, new RotateTransform(degreesCw));
        tb.Freeze();
        return tb;
    }

    /// <summary>Verkleinert ein Bild auf höchstens maxDim Pixel an der längsten Kante.</summary>
    public static BitmapSource Downscale(BitmapSource src, int maxDim)
    {
        int max = Math.Max(src.PixelWidth, src.PixelHeight);
        // An image that already fits is returned as is, and frozen only if it can be frozen.
        if (max <= maxDim)
        {
            if (!src.IsFrozen && src.CanFreeze) src.Freeze();
            return src;
        }
        // Example: 4000×3000 with maxDim 1000 gives k = 0.25 and a result of 1000×750.
        double k = maxDim / (double)max;
        var tb = new TransformedBitmap(src, new ScaleTransform(k, k));
        tb.Freeze();
        return tb;
    }

    // ------------------------------------------------------------------ Pixelformate

    /// <summary>Bittiefe je Kanal aus einem WIC-Pixelformat.</summary>
    public static int ChannelBits(System.Windows.Media.PixelFormat f)
    {
        // Indexed and gray formats report the width of their single channel, and the packed 16-bit
        // formats report 5 and 6.
        if (f == PixelFormats.BlackWhite || f == PixelFormats.Indexed1) return 1;
        if (f == PixelFormats.Indexed2 || f == PixelFormats.Gray2) return 2;
        if (f == PixelFormats.Indexed4 || f == PixelFormats.Gray4) return 4;
        if (f == PixelFormats.Indexed8 || f == PixelFormats.Gray8) return 8;
        if (f == PixelFormats.Gray16) return 16;
        if (f == PixelFormats.Gray32Float) return 32;
        if (f == PixelFormats.Bgr555) return 5;
        if (f == PixelFormats.Bgr565) return 6;
        if (f == PixelFormats.Bgr101010) return 10;
        if (f == PixelFormats.Rgb48 || f == PixelFormats.Rgba64 || f == PixelFormats.Prgba64) return 16;
        if (f == PixelFormats.Rgba128Float || f == PixelFormats.Prgba128Float || f == PixelFormats.Rgb128Float) return 32;
        // Every format not listed, such as Bgr24 or Bgra32, counts as 8 bits.
        return 8;
    }

    /// <summary>Farbmodell (RGB/Graustufen/CMYK …) aus einem WIC-Pixelformat.</summary>
    public static string ColorModeOf(System.Windows.Media.PixelFormat f)
    {
        // The checks run from the most specific to the least, and any format not listed counts as
        // RGB.
        if (f == PixelFormats.BlackWhite) return "S/W";
        if (f == PixelFormats.Cmyk32) return "CMYK";
        if (f == PixelFormats.Gray2 || f == PixelFormats.Gray4 || f == PixelFormats.Gray8
            || f == PixelFormats.Gray16 || f == PixelFormats.Gray32Float) return Loc.T("Graustufen");
        if (f == PixelFormats.Indexed1 || f == PixelFormats.Indexed2 || f == PixelFormats.Indexed4
            || f == PixelFormats.Indexed8) return Loc.T("Palette");
        if (f == PixelFormats.Bgra32 || f == PixelFormats.Pbgra32 || f == PixelFormats.Rgba64
            || f == PixelFormats.Prgba64 || f == PixelFormats.Rgba128Float || f == PixelFormats.Prgba128Float) return "RGBA";
        return "RGB";
    }

    /// <summary>
    /// Wandelt ein MagickImage in ein gefrorenes WPF-BitmapSource (auf 8 Bit je Kanal reduziert),
    /// über einen schwach komprimierten PNG-Zwischenstream.
    /// </summary>
    public static BitmapSource FromMagick(IMagickImage<byte> img)
    {
        // This mutates the image passed in, so callers should not expect it to keep its original
        // depth or settings.
        img.Depth = 8;
        // Geringe PNG-Kompression beschleunigt große Bilder.
        img.Settings.SetDefine(MagickFormat.Png, "compression-level", "1");
        using var ms = new System.IO.MemoryStream();
        img.Write(ms, MagickFormat.Png);
        ms.Position = 0;
        // With OnLoad caching, the decoded pixels outlive the MemoryStream once it is disposed.
        var dec = new PngBitmapDecoder(ms, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.OnLoad);
        BitmapSource s = dec.Frames[0];
        s.Freeze();
        return s;
    }

    /// <summary>
    /// „Schwärzungsmaske“: übermalt die angegebenen Bereiche deckend mit Schwarz und liefert ein neues Pbgra32-Bild.
    /// </summary>
    public static BitmapSource BurnRectangles(BitmapSource src, IEnumerable<Rect> rects)
    {
        var dv = new DrawingVisual();
        using (var dc = dv.RenderOpen())
        {
            // The source is drawn at its pixel size, so the rectangles are interpreted in pixel
            // coordinates whatever the source dpi.
            dc.DrawImage(src, new Rect(0, 0, src.PixelWidth, src.PixelHeight));
            foreach (var r in rects) dc.DrawRectangle(Brushes.Black, null, r);
        }
        var rtb = new RenderTargetBitmap(src.PixelWidth, src.PixelHeight, 96, 96, PixelFormats.Pbgra32);
        rtb.Render(dv);
        rtb.Freeze();
        return rtb;
    }

    public static BitmapSource EnsureFrozen(BitmapSource b)
    {
        // Bitmaps that cannot be frozen are returned unchanged.
        if (!b.IsFrozen && b.CanFreeze) b.Freeze();
        return b;
    }
}
