using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using ElroTro.Services;

namespace ElroTro.Thumbs;

/// <summary>
/// Explorer-Miniaturen für die Formate aus FileAssociationService.ThumbsExts (PSD, Affinity, EPS,
/// RAW). Explorer übergibt die Datei als Stream und fragt dann GetThumbnail mit der Kantenlänge ab.
/// </summary>
[ComVisible(true)]
[Guid("7B1D4B2E-3C5A-4E0F-9A66-5D2F0E8C1A31")] // FileAssociationService.ThumbsClsid
[ClassInterface(ClassInterfaceType.None)]
public sealed class ThumbnailProvider : IInitializeWithStream, IThumbnailProvider
{
    private IStream? _stream;

    public void Initialize(IStream pstream, uint grfMode) => _stream = pstream;

    public void GetThumbnail(uint cx, out IntPtr phbmp, out WTS_ALPHATYPE pdwAlpha)
    {
        // Die Decoder lesen Dateipfade: der Stream kommt in eine Temp-Datei mit der Endung des
        // Originals, damit FormatCatalog die Art erkennt.
        _stream!.Stat(out var st, 0);
        string tmp = Path.Combine(Path.GetTempPath(),
            Guid.NewGuid().ToString("N") + Path.GetExtension(st.pwcsName));
        try
        {
            CopyToFile(_stream, tmp);
            // cx is the longest side; smaller images stay as they are, Explorer scales them itself.
            var img = ImageOps.Downscale(Decode(tmp).First!, (int)cx);
            phbmp = ToHBitmap(img);
            pdwAlpha = WTS_ALPHATYPE.WTSAT_ARGB;
        }
        finally { File.Delete(tmp); }
    }

    /// <summary>
    /// Die eingebettete Vorschau zuerst (schnell); was sie nicht liefert, und PSD, geht den
    /// Ladeweg des Programms (WIC, LibRaw, ImageMagick).
    /// </summary>
    private static LoadedImage Decode(string path)
    {
        var r = new LoadedImage { Path = path };
        bool found = FormatCatalog.Get(path)?.Kind switch
        {
            FormatKind.Affinity => EmbeddedPreview.TryAffinity(path, r),
            FormatKind.Raw => EmbeddedPreview.TryRaw(path, r),
            _ => FormatCatalog.NormalizeExt(path) == "eps" && EmbeddedPreview.TryEps(path, r),
        };
        return found ? r : ImageLoader.Load(path, CancellationToken.None);
    }

    private static void CopyToFile(IStream stream, string path)
    {
        var buf = new byte[1 << 16];
        IntPtr read = Marshal.AllocCoTaskMem(sizeof(int));
        try
        {
            using var fs = File.Create(path);
            while (true)
            {
                stream.Read(buf, buf.Length, read);
                int n = Marshal.ReadInt32(read);
                if (n <= 0) break;
                fs.Write(buf, 0, n);
            }
        }
        finally
        {
            Marshal.FreeCoTaskMem(read);
            // Sonst bliebe die Originaldatei bis zur nächsten GC geöffnet.
            Marshal.ReleaseComObject(stream);
        }
    }

    /// <summary>32-Bit-DIB-Section, top-down (negative Höhe), BGRA mit Alpha.</summary>
    private static IntPtr ToHBitmap(BitmapSource src)
    {
        var bgra = new FormatConvertedBitmap(src, PixelFormats.Bgra32, null, 0);
        int w = bgra.PixelWidth, h = bgra.PixelHeight, stride = w * 4;
        // Pixels are fetched before the bitmap exists, so a failing decode leaks no GDI handle.
        var pixels = new byte[stride * h];
        bgra.CopyPixels(pixels, stride, 0);
        var bi = new BITMAPINFOHEADER
        {
            biSize = (uint)Marshal.SizeOf<BITMAPINFOHEADER>(),
            biWidth = w,
            biHeight = -h,
            biPlanes = 1,
            biBitCount = 32,
        };
        IntPtr hbmp = Gdi.CreateDIBSection(IntPtr.Zero, ref bi, 0, out IntPtr bits, IntPtr.Zero, 0);
        if (hbmp == IntPtr.Zero) throw new OutOfMemoryException();
        Marshal.Copy(pixels, 0, bits, pixels.Length);
        return hbmp;
    }
}
