/*
 * Holds the outcome of one load: the decoded frames with their per-frame delays and loop count, or
 * a video URI instead of frames, plus size, bit depth, color mode and display notes. The loader
 * fills it field by field, and the derived properties compute animation state and bit-depth text
 * from those fields.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media.Imaging;

namespace ElroTro.Services;

/// <summary>Ergebnis eines Ladevorgangs: BildFrames, Animationsdaten und Dateiinformationen.</summary>
public sealed class LoadedImage
{
    public string Path { get; set; } = "";
    /// <summary>
    /// A single image leaves Delays empty. The animated path fills Frames and Delays in parallel,
    /// one entry each.
    /// </summary>
    public List<BitmapSource> Frames { get; } = new();
    public List<TimeSpan> Delays { get; } = new();      // je Frame die Anzeigedauer
    public int LoopCount { get; set; }                   // 0 = endlos
    public Uri? VideoUri { get; set; }                   // Videodatei
    public int PixelWidth { get; set; }
    public int PixelHeight { get; set; }
    public int BitsPerChannel { get; set; }
    public int BitsPerPixel { get; set; }
    public string FormatName { get; set; } = "";
    public string ColorMode { get; set; } = "";
    public string? Note { get; set; }
    public bool IsPreviewOnly { get; set; }
    public bool BrowserRecommended { get; set; }          // Animation läuft nur im Browser (AVIF)
    public bool IsVideo => VideoUri != null;
    /// <summary>
    /// True for videos as well, even though they have no frames.
    /// </summary>
    public bool IsAnimated => Frames.Count > 1 || IsVideo;  // Videos werden eingebettet abgespielt
    public BitmapSource? First => Frames.Count > 0 ? Frames[0] : null;

    public string BitDepthText
    {
        get
        {
            // Returns an empty string when neither depth is known, for example for videos.
            if (BitsPerChannel <= 0 && BitsPerPixel <= 0) return "";
            var p = new List<string>();
            if (BitsPerChannel > 0) p.Add(Loc.F("{0} Bit/Kanal", BitsPerChannel));
            if (BitsPerPixel > 0) p.Add(Loc.F("{0} Bit/Pixel", BitsPerPixel));
            // Joins the known parts with a middle dot and adds the color mode in parentheses when
            // one is set.
            return string.Join(" · ", p) + (string.IsNullOrEmpty(ColorMode) ? "" : " (" + Loc.T(ColorMode) + ")");
        }
    }
}
