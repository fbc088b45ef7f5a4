/*
 * Returns thumbnails keyed by path, last write time and requested size, first from an in-memory
 * cache. On a miss, at most three lookups run at once. Each asks the Windows shell for a cached
 * thumbnail on the thread pool and otherwise decodes the image and shrinks it to twice the
 * requested size. Successful results are cached, and the whole cache is emptied once it exceeds
 * 600 entries. Failures, unreadable timestamps and videos give null, while cancellation propagates
 * as an exception.
 */
using System.Collections.Concurrent;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Media.Imaging;

namespace ElroTro.Services;

/// <summary>
/// Liest Vorschaubilder über die Windows-Shell aus, also aus demselben Cache, den auch der
/// Explorer verwendet. Liefert die Shell nichts, wird das Bild selbst dekodiert und verkleinert.
/// </summary>
public static class ThumbnailService
{
    private static readonly ConcurrentDictionary<string, BitmapSource> Cache = new();
    private static readonly SemaphoreSlim Gate = new(3); // begrenzt gleichzeitige COM-Aufrufe

    private const int SIIGBF_BIGGERSIZEOK = 0x00000001;
    private const int SIIGBF_THUMBNAILONLY = 0x00000008;

    public static async Task<BitmapSource?> GetAsync(string path, int size, CancellationToken ct = default)
    {
        string key;
        // The write time makes an edited file produce a new key instead of a stale hit. Exceptions
        // from reading it return null.
        try { key = path + "|" + File.GetLastWriteTimeUtc(path).Ticks + "|" + size; }
        catch { return null; }

        if (Cache.TryGetValue(key, out var hit)) return hit;

        // The wait sits outside the try, so a cancelled wait does not release a slot it never
        // acquired.
        await Gate.WaitAsync(ct).ConfigureAwait(false);
        try
        {
            ct.ThrowIfCancellationRequested();
            var bmp = await Task.Run(() => FromShell(path, size), ct).ConfigureAwait(false);

            if (bmp == null)
            {
                // Fallback: eigenes Dekodieren, gleich auf Thumbnailgröße verkleinert
                try
                {
                    var img = await ImageLoader.LoadAsync(path, ct).ConfigureAwait(false);
                    // Downscales the first frame to twice the size, e.g. 84 becomes 168, to match
                    // the shell request.
                    if (img.First != null)
                        bmp = ImageOps.Downscale(img.First, size * 2);
                    else if (img.IsVideo)
                        bmp = null; // Video: kein Vorschaubild
                }
                catch (OperationCanceledException) { throw; }
                catch { bmp = null; }
            }

            if (bmp != null)
            {
                // Clears everything instead of evicting single entries: the insert after 600
                // entries starts from empty.
                if (Cache.Count > 600) Cache.Clear(); // einfache Deckelung
                Cache[key] = bmp;
            }
            return bmp;
        }
        finally { Gate.Release(); }
    }

    private static BitmapSource? FromShell(string path, int size)
    {
        IntPtr hbitmap = IntPtr.Zero;
        try
        {
            var iid = new Guid("bcc18b79-ba16-442f-80c4-8a59c30c463b"); // IShellItemImageFactory
            int hr = Native.SHCreateItemFromParsingName(path, IntPtr.Zero, ref iid, out var factory);
            if (hr != 0 || factory == null) return null;

            // The thumbnail-only flag makes files without a real thumbnail fail here, so they
            // reach the decode fallback instead of getting an icon.
            hr = factory.GetImage(new SIZE(size * 2, size * 2),
                                  SIIGBF_BIGGERSIZEOK | SIIGBF_THUMBNAILONLY, out hbitmap);
            Marshal.ReleaseComObject(factory);
            if (hr != 0 || hbitmap == IntPtr.Zero) return null;

            var src = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(
                hbitmap, IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
            // Freezing lets the bitmap, created on a pool thread, be used on the UI thread.
            src.Freeze();
            return src;
        }
        catch { return null; }
        finally
        {
            // The GDI bitmap is freed on every path, including after its conversion.
            if (hbitmap != IntPtr.Zero) Native.DeleteObject(hbitmap);
        }
    }
}
