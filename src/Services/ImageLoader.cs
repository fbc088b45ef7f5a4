/*
 * Turns a file path into a LoadedImage by choosing an ordered chain of decoders from the catalog
 * format kind and the normalized extension: WPF's WIC decoders, ImageMagick, a SharpVectors SVG
 * renderer, and separate APNG, libraw and embedded-preview readers. Each Try method either fills
 * the shared LoadedImage and returns true, or adds a message prefixed with its decoder's name to a
 * shared error list and returns false, so the next decoder in the chain can run. When every
 * attempt fails, the collected messages become a single InvalidDataException. Small header probes
 * first decide whether WebP, AVIF, HEIF or PNG files are animated, which sends them to the
 * frame-by-frame ImageMagick path.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace ElroTro.Services;

/// <summary>
/// Lädt Bilder aller unterstützten Formate. Standardformate und RAW-Dateien werden zuerst über Windows-WIC
/// geladen; moderne Formate wie AVIF oder HEIC und animierte Bilder zuerst über ImageMagick.</summary>
public static class ImageLoader
{
    /// <summary>Gesamtzahl dekodierter Pixel bei animierten Formaten (Speicherbremse).</summary>
    private const long MaxAnimatedPixels = 600_000_000;

    /// <summary>
    /// Runs the synchronous Load on the thread pool. The token is passed to Task.Run and is also
    /// checked inside Load, so cancellation is observed both before and during decoding.
    /// </summary>
    public static Task<LoadedImage> LoadAsync(string path, CancellationToken ct)
        => Task.Run(() => Load(path, ct), ct);

    public static LoadedImage Load(string path, CancellationToken ct)
    {
        // Unknown extensions get a fallback info of kind Standard, so they skip the switch and go
        // through WIC first, then ImageMagick.
        var info  = FormatCatalog.Get(path) ?? new FormatInfo("", "Unbekannt", FormatKind.Standard, false, true);
        string ext = FormatCatalog.NormalizeExt(Path.GetExtension(path));
        var r = new LoadedImage { Path = path, FormatName = info.DisplayName };
        var errors = new List<string>();
        // Cancellation is checked once before any file access. Later checks happen only inside the
        // ImageMagick frame loop.
        ct.ThrowIfCancellationRequested();

        switch (info.Kind)
        {
            case FormatKind.Video:
                // Videos are not decoded here. The URI is enough for embedded playback, and with
                // both bit fields at 0, BitDepthText stays empty.
                r.VideoUri = new Uri(path);
                r.BitsPerChannel = 0;
                return r;

            case FormatKind.Vector when ext == "svg":
                if (TrySvg(path, r, errors)) return r;
                throw DecodeError(errors);

            case FormatKind.Affinity:
                // Ein Affinity-Dokument trägt ein eingebettetes Vollbild – meist exakt in Dokumentgröße.
                // Dieses zu extrahieren ist deutlich treuer als der Versuch, die Ebenen selbst zu rendern.
                if (EmbeddedPreview.TryAffinity(path, r)) return r;
                // If the file has no embedded image, ImageMagick is tried as a fallback. When that
                // also fails, the missing-preview message is appended after ImageMagick's own
                // error.
                if (TryMagick(path, r, animated: false, errors, ct)) return r;
                errors.Add(Loc.T("Kein eingebettetes Vorschaubild im Affinity-Dokument gefunden."));
                throw DecodeError(errors);

            case FormatKind.Raw:
                // For RAW the order is WIC codec, libraw, ImageMagick, and then the embedded
                // preview, which is the only step here that adds no error text when it fails.
                if (TryWic(path, r, errors)) return r;
                if (LibRawDecoder.TryDecode(path, r, errors)) return r;     // natives libraw
                if (TryMagick(path, r, animated: false, errors, ct)) return r;
                if (EmbeddedPreview.TryRaw(path, r)) return r;              // letztes Mittel: RAW-Vorschau aus der Datei
                throw DecodeError(errors);

            case FormatKind.Animated when ext == "apng":
                // The dedicated APNG decoder comes first. WIC is the fallback, in which case only
                // a single still frame results.
                if (ApngDecoder.TryDecode(path, r, ct)) return r;
                if (TryWic(path, r, errors)) return r;
                throw DecodeError(errors);
        }

        // APNG wird vom WIC-Standarddecoder nur als erstes Bild gelesen, PNG-Dateien aber allgemein
        // im Format-Katalog geführt – hier greift der eigene Decoder nach.
        if (ext == "png" && ApngDecoder.HasAnimationControl(path) && ApngDecoder.TryDecode(path, r, ct))
            return r;

        // Standardformate: zuerst der WIC-Decoder; moderne und animierte Formate zuerst über ImageMagick.
        bool heif = ext is "heic" or "heif" or "hif" or "heics" or "heifs";
        // A non-null list of delays is treated as proof of an image sequence, which on its own
        // marks the file as animated below.
        var heifDelays = heif ? HeifSequence.TryReadDelays(path) : null;   // Bildsequenz mit Einzelzeiten
        // Because && binds tighter than ||, a GIF is always treated as animated, while WebP, AVIF
        // and HEIF count as animated only when their probe succeeds. Each probe runs only for its
        // own extension.
        bool animated = ext == "gif" || ext == "webp" && IsAnimatedWebp(path)
                        || ext == "avif" && IsAvifSequence(path) || heifDelays != null;
        // Set before decoding so that FinishAnimatedAvif can clear it once all frames have been
        // decoded.
        if (ext == "avif" && animated) r.BrowserRecommended = true;
        // Raw also appears here, but in practice it is handled by the switch above and returns or
        // throws there, so this branch serves Modern, Photoshop, Other and detected animations.
        if (info.Kind is FormatKind.Modern or FormatKind.Photoshop or FormatKind.Raw or FormatKind.Other || animated)
        {
            // ImageMagick comes first here because it can return every frame. On success, the
            // notes are added.
            if (TryMagick(path, r, animated, errors, ct, heifDelays))
            {
                // FinishAnimatedAvif and FinishNotes never both write Note for the same file,
                // since one acts only on avif and the other only on heif sequences or pdf.
                FinishAnimatedAvif(r, animated, ext); FinishNotes(r, ext, heifDelays != null); return r;
            }
            // WIC is the fallback and yields only the first frame, so for an animated AVIF the
            // browser hint stays set.
            if (TryWic(path, r, errors)) { FinishAnimatedAvif(r, animated, ext); FinishNotes(r, ext, heifDelays != null); return r; }
        }
        else
        {
            // Plain standard formats try WIC first and fall back to a single-image ImageMagick
            // read.
            if (TryWic(path, r, errors)) return r;
            if (TryMagick(path, r, false, errors, ct)) return r;
        }

        // For EPS, a preview embedded in the file is used as a last resort once both decoders have
        // failed.
        if (ext == "eps" && EmbeddedPreview.TryEps(path, r)) return r;

        throw DecodeError(errors);
    }

    /// <summary>
    /// Repeated messages are removed and the rest are put on separate lines. An empty list yields a
    /// generic message instead.
    /// </summary>
    private static InvalidDataException DecodeError(List<string> errors) =>
        new InvalidDataException(errors.Count > 0
            ? string.Join(Environment.NewLine, errors.Distinct())
            : Loc.T("Das Bild konnte nicht dekodiert werden."));

    // ------------------------------------------------------------------ Hinweise

    private static void FinishNotes(LoadedImage r, string ext, bool heifSequence)
    {
        // A HEIF sequence that still ended up with one frame or none gets a note saying only the
        // first image is shown.
        if (heifSequence && r.Frames.Count <= 1)
            r.Note = Loc.T("Animiertes HEIC/HEIF: Der verfügbare Decoder liefert nur das erste Bild.");
        else if (ext == "pdf")
            r.Note = Loc.T("PDF: Es wird die erste Seite angezeigt.");
    }

    // ------------------------------------------------------------------ Vektor

    /// <summary>EPS, PS, PDF und AI werden über Ghostscript gerastert.</summary>
    internal static bool IsGhostscriptVector(string ext) =>
        ext is "eps" or "epsi" or "ps" or "pdf" or "ai";

    /// <summary>Setzt Renderauflösung und Seitenauswahl für Vektorformate.</summary>
    private static void ApplyVectorSettings(ImageMagick.MagickReadSettings settings, string ext, double density)
    {
        // SVG only gets its density. The Ghostscript formats additionally get a page restriction.
        if (ext == "svg")
            settings.Density = new ImageMagick.Density(density);
        else if (IsGhostscriptVector(ext))
        {
            // Density is in dots per inch. TryMagick passes 200; RenderVectorAtAsync passes a
            // value scaled to the requested size.
            settings.Density = new ImageMagick.Density(density);
            // PDF, AI und PS können mehrseitig sein – gerendert wird nur die erste Seite.
            if (ext is "pdf" or "ai" or "ps") { settings.FrameIndex = 0; settings.FrameCount = 1; }
        }
    }

    private static void FinishAnimatedAvif(LoadedImage r, bool animated, string ext)
    {
        // Only an animated AVIF that still came out as a single frame keeps the browser
        // recommendation. Every other result clears it.
        if (ext == "avif" && animated && r.Frames.Count <= 1)
            r.Note = Loc.T("Animiertes AVIF: Der verfügbare Decoder liefert nur das erste Bild. Mit „Im Browser öffnen“ läuft die Animation.");
        else
            // Das Bild ist vollständig dargestellt; der Browser ist nicht nötig.
            r.BrowserRecommended = false;
    }

    private static bool TryWic(string path, LoadedImage r, List<string> errors)
    {
        try
        {
            // The sharing flags let other processes write to or delete the file while it is open.
            // OnLoad caching copies the pixels, so the stream can be disposed when the method
            // exits.
            using var fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete, 65536, FileOptions.SequentialScan);
            var decoder = BitmapDecoder.Create(fs, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.OnLoad);
            // Decoders with no frames are reported as an error, which is added to the list like
            // any other WIC failure.
            if (decoder.Frames.Count == 0) throw new InvalidDataException(Loc.T("Keine Bilddaten."));

            var frame = decoder.Frames[0];
            // Only the first frame is used. Its EXIF orientation is applied here because WIC does
            // not rotate the pixels itself.
            int orientation = ReadOrientation(frame);
            // The pixel format is taken from the decoded frame, so bit depth and color mode
            // reflect the file rather than the transformed bitmap.
            var fmt   = frame.Format;
            BitmapSource img = ImageOps.ApplyOrientation(frame, orientation);
            // The bitmap is frozen so it can leave the thread-pool thread on which Load runs.
            img.Freeze();

            // Any frames left behind by an earlier decoder attempt are dropped before the single
            // result is stored.
            r.Frames.Clear(); r.Delays.Clear();
            r.Frames.Add(img);
            r.PixelWidth     = img.PixelWidth;
            r.PixelHeight    = img.PixelHeight;
            r.BitsPerChannel = ImageOps.ChannelBits(fmt);
            r.BitsPerPixel   = fmt.BitsPerPixel;
            r.ColorMode      = ImageOps.ColorModeOf(fmt);
            return true;
        }
        catch (Exception ex)
        {
            errors.Add("WIC: " + ex.Message);
            return false;
        }
    }

    /// <summary>Liest den EXIF-Orientierungswert (1–8) aus den WIC-Metadaten des BildFrames.</summary>
    public static int ReadOrientation(BitmapFrame frame)
    {
        try
        {
            if (frame.Metadata is BitmapMetadata meta)
            {
                // The queries are tried in order: the JPEG APP1 EXIF block, a bare IFD as in TIFF,
                // and then XMP. The first value between 1 and 8 wins.
                foreach (string q in new[] { "/app1/ifd/{ushort=274}", "/ifd/{ushort=274}", "/xmp/tiff:Orientation" })
                {
                    if (!meta.ContainsQuery(q)) continue;
                    object? v = meta.GetQuery(q);
                    // Metadata can come back in various integer types or as text. Anything that
                    // cannot be read as a number counts as 1.
                    int o = v switch
                    {
                        ushort u => u,
                        short s  => s,
                        int i    => i,
                        uint ui  => (int)ui,
                        byte b   => b,
                        string s => int.TryParse(s, out int p) ? p : 1,
                        _ => 1,
                    };
                    if (o is >= 1 and <= 8) return o;
                }
            }
        }
        catch { }
        // Missing metadata, values out of range and exceptions all end here, and 1 means no
        // transformation.
        return 1;
    }

    // ---------------------------------------------------------- ImageMagick

    private static bool TryMagick(string path, LoadedImage r, bool animated, List<string> errors,
                                  CancellationToken ct, IReadOnlyList<TimeSpan>? heifDelays = null)
    {
        try
        {
            string ext = FormatCatalog.NormalizeExt(Path.GetExtension(path));
            var settings = new ImageMagick.MagickReadSettings();
            // Density 200 only matters for vector formats. ApplyVectorSettings leaves raster
            // formats unchanged.
            ApplyVectorSettings(settings, ext, 200);

            if (animated)
            {
                using var col = new ImageMagick.MagickImageCollection();
                col.Read(path, settings);
                // A collection with a single image falls through to the still-image read below,
                // which reads the file a second time.
                if (col.Count > 1)
                {
                    // Bei optimierten, animierten Formaten (WebP/AVIF u.a.) enthalten die Folgebilder oft nur
                    // die jeweils veränderten Bildbereiche – Verschiebung und Transparenz sind dort beabsichtigt.
                    // Vollbilder entstehen erst durch Überlagern.
                    if (ext is "gif" or "webp" or "avif" or "png") col.Coalesce();
                    // The pixel budget is divided by the size of one frame. For example, 1920×1080
                    // is 2,073,600 pixels, and 600,000,000 / 2,073,600 gives 289 frames at most.
                    long framePixels = Convert.ToInt64(col[0].Width) * Convert.ToInt64(col[0].Height);
                    // The result is capped at the real frame count and kept at least 2, so even
                    // huge frames still animate. Because col.Count > 1, the index never goes past
                    // the collection.
                    int n = (int)Math.Max(2, Math.Min(col.Count, MaxAnimatedPixels / Math.Max(1, framePixels)));

                    r.Frames.Clear(); r.Delays.Clear();
                    for (int i = 0; i < n; i++)
                    {
                        ct.ThrowIfCancellationRequested();
                        var f = col[i];
                        // The delay is in ticks. For example, 10 ticks at 100 ticks per second
                        // gives 0.1 s. The tick rate is raised to at least 1 so the division never
                        // divides by zero.
                        double tps = Math.Max(1, Convert.ToDouble(f.AnimationTicksPerSecond));
                        double d = Convert.ToDouble(f.AnimationDelay) / tps;
                        // HEIF sequences use the times read from the container. When there are
                        // more frames than times, the last time is reused.
                        if (heifDelays != null) d = heifDelays[Math.Min(i, heifDelays.Count - 1)].TotalSeconds;
                        if (d < 0.02) d = 0.1;       // inkl. 0 = zu schnell → wie Browser: 100 ms
                        // Depth, channels and color mode are taken from the first frame only.
                        if (i == 0) FillInfo(r, f);
                        r.Frames.Add(ImageOps.FromMagick(f));
                        r.Delays.Add(TimeSpan.FromSeconds(d));
                    }
                    // The container's iteration count is kept unchanged, so 0 means endless
                    // looping, as in LoadedImage.
                    r.LoopCount = Convert.ToInt32(col[0].AnimationIterations);
                    r.PixelWidth  = r.Frames[0].PixelWidth;
                    r.PixelHeight = r.Frames[0].PixelHeight;
                    return true;
                }
            }

            using var img = new ImageMagick.MagickImage();
            img.Read(path, settings);
            // FillInfo runs before FromMagick, which later lowers the depth to 8. This way the
            // file's real depth is reported.
            FillInfo(r, img);

            // Applies the stored orientation to the pixels, which plays the same role as
            // ReadOrientation on the WIC path.
            img.AutoOrient();
            r.Frames.Clear(); r.Delays.Clear();
            r.Frames.Add(ImageOps.FromMagick(img));
            r.PixelWidth  = r.Frames[0].PixelWidth;
            r.PixelHeight = r.Frames[0].PixelHeight;
            return true;
        }
        catch (OperationCanceledException) { throw; }
        catch (Exception ex)
        {
            string msg = ex.Message;
            string ext = FormatCatalog.NormalizeExt(Path.GetExtension(path));
            // When the message mentions gs for a Ghostscript format, a hint to install Ghostscript
            // is appended.
            if (IsGhostscriptVector(ext) && msg.Contains("gs", StringComparison.OrdinalIgnoreCase))
                msg += ext == "eps"
                    ? Loc.T(" (EPS benötigt Ghostscript – Menü → „Ghostscript installieren“)")
                    : Loc.T(" (PDF, AI und PS benötigen Ghostscript – Menü → „Ghostscript installieren“)");
            errors.Add("ImageMagick: " + msg);
            return false;
        }
    }

    /// <summary>
    /// Example: depth 8 with 4 channels gives 8 bits per channel and 32 bits per pixel. A channel
    /// count of 0 is treated as 1.
    /// </summary>
    private static void FillInfo(LoadedImage r, ImageMagick.IMagickImage<byte> img)
    {
        // Bittiefe = Tiefe je Kanal; Bits/Pixel = Tiefe × Anzahl der Kanäle (RGBA = ×4).
        int bits = Convert.ToInt32(img.Depth);
        int ch = Convert.ToInt32(img.ChannelCount);
        r.BitsPerChannel = bits;
        r.BitsPerPixel   = bits * Math.Max(1, ch);
        r.ColorMode      = img.ColorSpace switch
        {
            ImageMagick.ColorSpace.CMYK => "CMYK",
            ImageMagick.ColorSpace.Gray or ImageMagick.ColorSpace.LinearGray
                                        => Loc.T("Graustufen"),
            _                           => img.HasAlpha ? "RGBA" : "RGB",
        };
    }

    /// <summary>
    /// Schnelle Erstanzeige für animierte Formate: der WIC-Decoder (.NET) holt das erste Bild
    /// in wenigen Millisekunden – die vollständige Bildfolge folgt wenig später aus dem nativen
    /// Decoder und ersetzt es dann ruckelfrei. Für statische Bilder und andere Formate ist
    /// die Erstanzeige ohnehin schon das Endresultat – sie gibt null zurück.
    /// </summary>
    public static BitmapSource? TryQuickFirstFrame(string path)
    {
        string ext = FormatCatalog.NormalizeExt(Path.GetExtension(path));
        // Every other format returns null at once, so the caller keeps its regular loading path.
        if (ext != "gif" && ext != "apng" && ext != "webp") return null;     // WIC: nur Standardformate
        try
        {
            using var fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete);
            // OnLoad caching lets the frame be frozen and used after the stream is closed. Any
            // failure, including an empty decoder, returns null.
            var decoder = BitmapDecoder.Create(fs, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.OnLoad);
            var frame = decoder.Frames[0];
            frame.Freeze();
            return frame;
        }
        catch { return null; }
    }

    /// <summary>
    /// Rendert Vektor-Vorschauen (SVG, PS, EPS, PDF, AI) in frischer Auflösung und physischer Pixelgröße.
    /// </summary>
    public static async Task<BitmapSource?> RenderVectorAtAsync(string path, int targetMaxSide, int currentMaxSide, CancellationToken ct)
    {
        // A return value of null means either an unsupported extension or any exception, including
        // cancellation.
        string ext = FormatCatalog.NormalizeExt(Path.GetExtension(path));
        try
        {
            // SVG rendering builds WPF visuals and therefore runs on the dispatcher thread, with
            // the maximum scale raised to 4096.
            if (ext == "svg")
                return await System.Windows.Application.Current.Dispatcher.InvokeAsync(() =>
                    RenderSvg(path, targetMaxSide, 4096));

            if (IsGhostscriptVector(ext))
            {
                return await Task.Run(() =>
                {
                    ct.ThrowIfCancellationRequested();
                    var settings = new ImageMagick.MagickReadSettings();
                    // The density grows with the zoom ratio, starting from the 200 dpi base. For
                    // example, a target of 4000 at a current size of 1000 gives 800 dpi, while 500
                    // at 2000 gives 50, which is clamped to 72.
                    ApplyVectorSettings(settings, ext, Math.Clamp(200.0 * targetMaxSide / Math.Max(1, currentMaxSide), 72, 1200));
                    using var img = new ImageMagick.MagickImage(path, settings);
                    ct.ThrowIfCancellationRequested();
                    return ImageOps.FromMagick(img);
                }, ct);
            }
        }
        catch { }
        return null;
    }

    // ------------------------------------------------------------------ SVG

    private static bool TrySvg(string path, LoadedImage r, List<string> errors)
    {
        // SVG wird als Vektor dargestellt (für WPF gerastert, mit hochauflösendem Zoom)
        try
        {
            BitmapSource? bmp = null;
            // Load runs on the thread pool, so the synchronous render is marshalled to the
            // dispatcher and waited for.
            System.Windows.Application.Current.Dispatcher.Invoke(() => bmp = RenderSvg(path));
            if (bmp == null) return false;
            // The SVG result is appended as a single frame without a delay.
            r.Frames.Add(bmp);
            r.PixelWidth = bmp.PixelWidth; r.PixelHeight = bmp.PixelHeight;
            r.ColorMode = Loc.T("Vektor");
            r.Note = Loc.T("SVG (Vektor) – dargestellt in ") + bmp.PixelWidth + "×" + bmp.PixelHeight + " px.";
            return true;
        }
        catch (Exception ex)
        {
            errors.Add("SVG: " + ex.Message);
            return false;
        }
    }

    /// <param name="target">Kantenlänge in Pixeln, auf die das Bild rasterisiert wird.</param>
    /// <param name="maxScale">Maximaler Skalierungsfaktor (das Nachrendern des Vektors ist teuer).</param>
    private static BitmapSource? RenderSvg(string path, double target = 2048, double maxScale = 16)
    {
        var settings = new SharpVectors.Renderers.Wpf.WpfDrawingSettings
        {
            IncludeRuntime = false,
            TextAsGeometry = false,
            OptimizePath = true,
            CultureInfo = System.Globalization.CultureInfo.InvariantCulture,
        };
        using var reader = new SharpVectors.Converters.FileSvgReader(settings, false);
        var drawing = reader.Read(path);
        // If the reader returns no drawing, null is returned, which TrySvg turns into a failed
        // attempt.
        if (drawing == null) return null;

        // Leere oder winzige Ausdehnung: Ersatzfläche verwenden
        var bounds = drawing.Bounds;
        // An empty or sub-pixel extent is replaced by a 512×512 area so that the scale stays
        // finite.
        if (bounds.IsEmpty || bounds.Width < 1 || bounds.Height < 1)
            bounds = new Rect(0, 0, 512, 512);

        // The longest edge is fitted to the target, limited by maxScale. For example, bounds of
        // 100×50 with target 2048 give 20.48, which is capped at 16, for a result of 1600×800 px.
        double scale = target / Math.Max(bounds.Width, bounds.Height);
        scale = Math.Min(scale, maxScale);
        int w = Math.Max(1, (int)Math.Ceiling(bounds.Width * scale));
        int h = Math.Max(1, (int)Math.Ceiling(bounds.Height * scale));

        var dv = new DrawingVisual();
        using (var ctx = dv.RenderOpen())
        {
            ctx.PushTransform(new ScaleTransform(scale, scale));
            // Transforms pushed later act first. The drawing is therefore moved so its bounds
            // start at the origin, and then scaled.
            ctx.PushTransform(new TranslateTransform(-bounds.X, -bounds.Y));
            ctx.DrawDrawing(drawing);
            ctx.Pop(); ctx.Pop();
        }
        // At 96 dpi, device-independent units and pixels match, so the bitmap is exactly w×h
        // pixels.
        var rtb = new RenderTargetBitmap(w, h, 96, 96, PixelFormats.Pbgra32);
        rtb.Render(dv);
        rtb.Freeze();
        return rtb;
    }

    // ------------------------------------------------------------------ Formaterkennung

    /// <summary>Prüft, ob eine WebP-Datei animiert ist (VP8X-Flag).</summary>
    public static bool IsAnimatedWebp(string path)
    {
        try
        {
            using var fs = File.OpenRead(path);
            var head = new byte[32];
            // At least 21 bytes are needed to read the VP8X flags byte at offset 20.
            if (fs.Read(head, 0, 32) < 21) return false;
            if (head[0] != 'R' || head[1] != 'I' || head[2] != 'F' || head[3] != 'F') return false;
            // The RIFF magic and the start of the WEBP form type are checked. Only an extended
            // VP8X header can carry the animation flag, so any other chunk means a still image.
            if (head[8] != 'W' || head[9] != 'E') return false;
            if (head[12] == 'V' && head[13] == 'P' && head[14] == '8' && head[15] == 'X')
                return (head[20] & 0x02) != 0;
        }
        catch { }
        return false;
    }

    /// <summary>Ein animiertes AVIF enthält ein avis-Bildsequenz-Brand.</summary>
    public static bool IsAvifSequence(string path)
    {
        try
        {
            using var fs = File.OpenRead(path);
            var buf = new byte[64];
            int n = fs.Read(buf, 0, 64);
            string head = System.Text.Encoding.ASCII.GetString(buf, 0, n);
            // The first 64 bytes, which normally contain the ftyp box and its brand list, are
            // scanned as ASCII text for the image-sequence brand.
            return head.Contains("avis");
        }
        catch { return false; }
    }
}
