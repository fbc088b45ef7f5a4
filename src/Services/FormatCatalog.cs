/*
 * Holds one static table of image extensions and derives everything else from it: a
 * case-insensitive lookup dictionary, a support check and lookup by path, and the open-dialog
 * filter string. Extensions pass through NormalizeExt before lookup, so a path, a dotted extension
 * and a bare extension all reach the same key. Nothing in this class modifies the table after type
 * initialization. A new format needs only one entry here, and the lookup and the filter both pick
 * it up.
 */
using System.IO;
using System.Linq;

namespace ElroTro.Services;

/// <summary>
/// Zentraler Katalog aller unterstützten Formate. Quelle der Wahrheit für
/// "Unterstützte Formate", OpenFileDialog-Filter und So-geht's.
/// </summary>
public static class FormatCatalog
{
    /// <summary>
    /// Each entry gives the extension without a dot and a display label, and optionally a kind and
    /// named flags; omitted arguments take FormatInfo's defaults. Several extensions may share one
    /// label, such as jpg, jpeg, jpe and jfif for JPEG. Extensions must be unique ignoring case,
    /// because ByExt is built from this array.
    /// </summary>
    private static readonly FormatInfo[] All =
    {
        // Standard / WPF-Bordmittel
        new("jpg", "JPEG"), new("jpeg", "JPEG"), new("jpe", "JPEG"), new("jfif", "JPEG"),
        new("png", "PNG", CanBeAnimated: true),
        new("apng", "APNG", FormatKind.Animated, CanBeAnimated: true),
        new("gif", "GIF", FormatKind.Animated, CanBeAnimated: true),
        new("bmp", "BMP"), new("tif", "TIFF"), new("tiff", "TIFF"),
        new("ico", "Icon"), new("cur", "Cursor"), new("dib", "Bitmap (DIB)"),
        new("rle", "Bitmap (RLE)"), new("jxr", "JPEG XR"), new("wdp", "JPEG XR (WDP)"),
        new("hdp", "JPEG XR (HDP)"),

        // Moderne Formate
        new("webp", "WebP", FormatKind.Modern, CanBeAnimated: true),
        new("avif", "AVIF", FormatKind.Modern, CanBeAnimated: true),
        new("heic", "HEIC", FormatKind.Modern), new("heif", "HEIF", FormatKind.Modern),
        new("hif", "HEIF", FormatKind.Modern),
        new("heics", "HEIC (Animation)", FormatKind.Modern),
        new("heifs", "HEIF (Animation)", FormatKind.Modern),
        new("jxl", "JPEG XL", FormatKind.Modern),

        // Vektor / Rendering
        new("svg", "SVG", FormatKind.Vector),
        new("eps", "EPS", FormatKind.Vector),
        new("epsi", "EPS (Vorschau)", FormatKind.Vector),
        new("ai", "Adobe Illustrator", FormatKind.Vector, InAssociations: false),
        new("ps", "PostScript", FormatKind.Vector, InAssociations: false),
        new("pdf", "PDF (erste Seite)", FormatKind.Vector, InAssociations: false),
        new("emf", "EMF", FormatKind.Vector),
        new("wmf", "WMF", FormatKind.Vector),

        // Grafikdesign
        new("psd", "Photoshop (PSD)", FormatKind.Photoshop),
        new("psb", "Photoshop (PSB)", FormatKind.Photoshop),
        new("afphoto", "Affinity Photo", FormatKind.Affinity),
        new("afdesign", "Affinity Designer", FormatKind.Affinity),
        new("afpub", "Affinity Publisher", FormatKind.Affinity),
        new("af", "Affinity (v3)", FormatKind.Affinity),
        new("ao", "AO", FormatKind.Affinity),

        // RAW
        new("orf", "RAW (Olympus ORF)", FormatKind.Raw),
        new("raf", "RAW (Fujifilm RAF)", FormatKind.Raw),
        new("arw", "RAW (Sony ARW)", FormatKind.Raw),
        new("nef", "RAW (Nikon NEF)", FormatKind.Raw),
        new("cr2", "RAW (Canon CR2)", FormatKind.Raw),
        new("cr3", "RAW (Canon CR3)", FormatKind.Raw),
        new("crw", "RAW (Canon CRW)", FormatKind.Raw),
        new("dng", "RAW (Adobe DNG)", FormatKind.Raw),
        new("rw2", "RAW (Panasonic RW2)", FormatKind.Raw),
        new("pef", "RAW (Pentax PEF)", FormatKind.Raw),
        new("x3f", "RAW (Sigma X3F)", FormatKind.Raw),
        new("raw", "RAW", FormatKind.Raw),
        new("3fr", "RAW (Hasselblad 3FR)", FormatKind.Raw),
        new("ari", "RAW (ARRI ARI)", FormatKind.Raw),
        new("bay", "RAW (Casio BAY)", FormatKind.Raw),
        new("cs1", "RAW (Sinar CS1)", FormatKind.Raw),
        new("dcr", "RAW (Kodak DCR)", FormatKind.Raw),
        new("dcs", "RAW (Kodak DCS)", FormatKind.Raw),
        new("drf", "RAW (Kodak DRF)", FormatKind.Raw),
        new("erf", "RAW (Epson ERF)", FormatKind.Raw),
        new("fff", "RAW (Hasselblad FFF)", FormatKind.Raw),
        new("gpr", "RAW (GoPro GPR)", FormatKind.Raw),
        new("iiq", "RAW (Phase One IIQ)", FormatKind.Raw),
        new("k25", "RAW (Kodak K25)", FormatKind.Raw),
        new("kdc", "RAW (Kodak KDC)", FormatKind.Raw),
        new("mdc", "RAW (Minolta MDC)", FormatKind.Raw),
        new("mef", "RAW (Mamiya MEF)", FormatKind.Raw),
        new("mos", "RAW (Leaf MOS)", FormatKind.Raw),
        new("mrw", "RAW (Minolta MRW)", FormatKind.Raw),
        new("nrw", "RAW (Nikon NRW)", FormatKind.Raw),
        new("pxn", "RAW (Logitech PXN)", FormatKind.Raw),
        new("rwl", "RAW (Leica RWL)", FormatKind.Raw),
        new("sr2", "RAW (Sony SR2)", FormatKind.Raw),
        new("srf", "RAW (Sony SRF)", FormatKind.Raw),
        new("srw", "RAW (Samsung SRW)", FormatKind.Raw),

        // Sonstige
        new("tga", "Targa (TGA)", FormatKind.Other),
        new("vda", "Targa (VDA)", FormatKind.Other),
        new("icb", "Targa (ICB)", FormatKind.Other),
        new("vst", "Targa (VST)", FormatKind.Other),
        new("dds", "DirectDraw Surface (DDS)", FormatKind.Other),
        new("exr", "OpenEXR", FormatKind.Other),
        new("hdr", "Radiance HDR", FormatKind.Other),
        new("pfm", "Portable Float Map", FormatKind.Other),
        new("jp2", "JPEG 2000", FormatKind.Other),
        new("j2k", "JPEG 2000 (J2K)", FormatKind.Other),
        new("j2c", "JPEG 2000 (J2C)", FormatKind.Other),
        new("jpc", "JPEG 2000 (JPC)", FormatKind.Other),
        new("pbm", "Portable Bitmap (PBM)", FormatKind.Other),
        new("pgm", "Portable Graymap (PGM)", FormatKind.Other),
        new("ppm", "Portable Pixmap (PPM)", FormatKind.Other),
        new("pnm", "Portable Anymap (PNM)", FormatKind.Other),
        new("pam", "Portable Arbitrary Map (PAM)", FormatKind.Other),
        new("wbmp", "Wireless Bitmap", FormatKind.Other),
        new("xbm", "X11 Bitmap", FormatKind.Other),
        new("xpm", "X11 Pixmap", FormatKind.Other),
        new("xwd", "X11 Window Dump", FormatKind.Other),
        new("pcx", "PCX", FormatKind.Other),
        new("dcx", "DCX", FormatKind.Other),
        new("sgi", "SGI", FormatKind.Other),
        new("sun", "Sun Raster", FormatKind.Other),
        new("ras", "Sun Raster", FormatKind.Other),
        new("pict", "Macintosh PICT", FormatKind.Other),
        new("pct", "Macintosh PICT", FormatKind.Other),
        new("qoi", "QOI", FormatKind.Other),
        new("fits", "FITS", FormatKind.Other),
        new("fts", "FITS", FormatKind.Other),
        new("dcm", "DICOM", FormatKind.Other),
        new("xcf", "GIMP (XCF)", FormatKind.Other),
        new("dpx", "DPX", FormatKind.Other),
        new("cin", "Cineon", FormatKind.Other),
        new("miff", "MIFF", FormatKind.Other),
        new("mtv", "MTV", FormatKind.Other),
        new("otb", "OTB", FormatKind.Other),
        new("palm", "Palm Bitmap", FormatKind.Other),
        new("pgx", "PGX", FormatKind.Other),
        new("webm", "WebM (Video)", FormatKind.Video, CanBeAnimated: true),
    };

    /// <summary>
    /// Hands out the same array through a read-only interface, so callers see entries in table
    /// order.
    /// </summary>
    public static IReadOnlyList<FormatInfo> Formats => All;

    /// <summary>
    /// Must stay below All, because static fields initialize in textual order; placed above it, All
    /// would still be null here. ToDictionary throws on a duplicate key, so a repeated extension,
    /// including one that differs only in case, fails the whole type initializer on first use.
    /// </summary>
    private static readonly Dictionary<string, FormatInfo> ByExt =
        All.ToDictionary(f => f.Ext, StringComparer.OrdinalIgnoreCase);

    // Normalisiert einen Pfad oder eine nackte Endung (ohne Punkt, gemischte
    // Schreibweise) auf die kanonische Katalogform: kleingeschrieben ohne
    // führenden Punkt. Aufrufer, die die Endung direkt in ByExt nachschlagen
    // uns verfehlen sonst den Treffer bei GROSSSCHREIBUNG/Sonderfall ".JPEG".
    public static string NormalizeExt(string pathOrExt)
    {
        // A leading dot marks an extension that is already bare, so it skips the path branch.
        // Input without any dot is taken as a bare extension, so "JPG" yields "jpg".
        var s = pathOrExt;
        // Only input without a leading dot that contains a dot is treated as a path. For example,
        // "Foto.JPEG" becomes ".JPEG", and "a.tar.gz" becomes ".gz" because only the last segment
        // counts.
        if (!s.StartsWith('.') && s.Contains('.')) s = Path.GetExtension(s);
        // Trims every leading dot and lowercases culture-independently, so ".PNG" becomes "png".
        // Empty input returns an empty string, which matches no catalog key.
        return s.TrimStart('.').ToLowerInvariant();
    }

    // Schneller Zugriff nach Pfad ohne erneutes Grep des Katalogs.
    public static bool IsSupported(string path)
    {
        // Path.GetExtension returns ".ext", or an empty string for a name without an extension.
        // NormalizeExt then reduces this to the bare lowercase key, and an empty key is simply not
        // found.
        var ext = NormalizeExt(Path.GetExtension(path));
        return ByExt.ContainsKey(ext);
    }

    /// <summary>
    /// Returns the catalog entry for the path's extension, or null when the extension is missing or
    /// unknown.
    /// </summary>
    public static FormatInfo? Get(string path)
    {
        // Uses the same normalization as IsSupported, so the two methods agree on every path.
        var ext = NormalizeExt(Path.GetExtension(path));
        return ByExt.TryGetValue(ext, out var f) ? f : null;
    }

    // Einheitlicher Filter: eine Kategorie mit allen Endungen + "Alle Dateien".
    public static string OpenFileDialogFilter()
    {
        // Builds one semicolon-separated pattern list in table order, for example
        // "*.jpg;*.jpeg;*.jpe". Distinct keeps the first occurrence of any repeated pattern.
        var exts = string.Join(";", All.Select(f => "*." + f.Ext).Distinct());
        // The dialog filter syntax alternates label and pattern with "|", giving two choices. The
        // combined image list comes first, so it is the default choice, and "*.*" follows as the
        // escape hatch.
        return "Alle Bilder und Animationen|" + exts + "|Alle Dateien|*.*";
    }
}
