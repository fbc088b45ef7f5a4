using System.Buffers.Binary;
using System.IO;
using System.Text;
using System.Xml.Linq;
using ImageMagick;

namespace ElroTro.Services;

/// <summary>Ein Metadaten-Eintrag; Sensitive markiert persönliche Angaben.</summary>
public sealed record MetaEntry(string Group, string Name, string Value, bool Sensitive);

public sealed class StripOptions
{
    public StripMode Mode { get; init; }
    public bool KeepColorProfile { get; init; }
    public bool KeepOrientation { get; init; }
    public bool Overwrite { get; init; }
}

/// <summary>
/// Liest und entfernt Metadaten (EXIF, GPS, IPTC, XMP, Kommentare, ICC).
/// JPEG und PNG werden im Modus "Alle" verlustfrei auf Byte-Ebene bereinigt, alles andere über Magick.NET neu kodiert.
/// </summary>
public static class MetadataStripper
{
    private const string GpsGroup = "Standort (GPS)";

    private static readonly HashSet<string> Supported =
        ["jpg", "jpeg", "jpe", "jfif", "png", "tif", "tiff", "webp", "avif", "heic", "heif", "jxl", "bmp", "gif"];

    // Teilwörter für Seriennummern, Besitzer/Autor/Künstler/Copyright und Kommentare; deckt die
    // Magick.NET-Tagnamen (OwnerName, XPAuthor) und die ImageMagick-Attribute (BodySerialNumber,
    // WinXP-Comments, tiff:artist) gleichermaßen ab.
    private static readonly string[] PersonalWords = ["Serial", "Owner", "Artist", "Author", "Copyright", "Comment"];

    public static bool IsSupported(string path) =>
        Supported.Contains(FormatCatalog.NormalizeExt(Path.GetExtension(path)));

    public static IReadOnlyList<MetaEntry> Inspect(string path)
    {
        var list = new List<MetaEntry>();
        // An unreadable file yields the rows collected so far; the dialog then reports that
        // nothing could be read instead of failing.
        try
        {
            using var img = new MagickImage(path);

            var exif = img.GetExifProfile();
            if (exif != null)
            {
                foreach (var v in exif.Values)
                {
                    bool gps = v.Tag.Ifd == ExifIfds.Gps;
                    string name = v.Tag.ToString();
                    list.Add(new(gps ? GpsGroup : "EXIF", name, Describe(v), gps || IsPersonal(name)));
                }
            }
            else
            {
                // TIFF: ImageMagick liefert EXIF/GPS nur als Attribute, nicht als Profil.
                foreach (var a in img.AttributeNames.Where(a => a.StartsWith("exif:") || a is "tiff:artist" or "tiff:copyright"))
                {
                    string name = a[(a.IndexOf(':') + 1)..];
                    bool gps = name.StartsWith("GPS");
                    list.Add(new(gps ? GpsGroup : "EXIF", name, img.GetAttribute(a) ?? "", gps || IsPersonal(name)));
                }
            }

            // Eigene Textfelder der Datei (PNG tEXt/zTXt/iTXt); Attribute mit Präfix (date:, png:, exif:) setzt ImageMagick selbst.
            foreach (var a in img.AttributeNames.Where(a => !a.Contains(':') && a != "comment"))
                list.Add(new("Text", a, img.GetAttribute(a) ?? "", IsPersonal(a)));

            foreach (var v in img.GetIptcProfile()?.Values ?? [])
                list.Add(new("IPTC", v.Tag.ToString(), v.Value, true));

            if (img.GetXmpProfile()?.ToXDocument() is { } xmp)
                foreach (var (name, value) in XmpEntries(xmp))
                    list.Add(new("XMP", name, value, true));

            if (!string.IsNullOrEmpty(img.Comment))
                list.Add(new("Kommentar", "Comment", img.Comment, true));

            var icc = img.GetColorProfile();
            if (icc != null)
                list.Add(new("Farbprofil (ICC)", "Description", icc.Description ?? "", false));
        }
        catch { }
        return list;
    }

    /// <returns>Pfad der geschriebenen Datei.</returns>
    public static Task<string> StripAsync(string path, StripOptions options) =>
        Task.Run(() => Strip(path, options));

    private static string Strip(string path, StripOptions options)
    {
        string ext = Path.GetExtension(path);
        string dest = options.Overwrite
            ? path
            : Path.Combine(Path.GetDirectoryName(path)!, Path.GetFileNameWithoutExtension(path) + "_bereinigt" + ext);
        // Erst in eine temporäre Datei schreiben, das Ziel wird nur bei Erfolg ersetzt.
        string tmp = dest + ".lv_tmp" + ext;
        try
        {
            string fmt = FormatCatalog.NormalizeExt(ext);
            bool jpeg = fmt is "jpg" or "jpeg" or "jpe" or "jfif";
            int orientation = options.Mode == StripMode.All && (jpeg || fmt == "png") ? ReadOrientation(path) : 1;

            // Lossless only while the picture stays upright without touching pixels: no rotation
            // tag, or a JPEG that keeps it in a minimal EXIF block. PNG re-encoding is lossless anyway.
            if (options.Mode == StripMode.All && orientation <= 1 && (jpeg || fmt == "png"))
            {
                byte[] src = File.ReadAllBytes(path);
                File.WriteAllBytes(tmp, jpeg ? StripJpeg(src, options.KeepColorProfile, null) : StripPng(src, options.KeepColorProfile));
            }
            else if (options.Mode == StripMode.All && jpeg && options.KeepOrientation)
            {
                File.WriteAllBytes(tmp, StripJpeg(File.ReadAllBytes(path), options.KeepColorProfile, OrientationExif(orientation).ToByteArray()));
            }
            else
            {
                Reencode(path, tmp, options);
            }
            File.Move(tmp, dest, overwrite: true);
        }
        finally
        {
            if (File.Exists(tmp))
            {
                try { File.Delete(tmp); } catch { /* ignore */ }
            }
        }
        return dest;
    }

    private static void Reencode(string path, string tmp, StripOptions options)
    {
        // Alle Frames lesen, damit GIF/WebP-Animationen und mehrseitige TIFFs erhalten bleiben.
        using var frames = new MagickImageCollection(path);
        var format = frames[0].Format;
        foreach (var img in frames)
        {
            // Ohne Orientierungsfeld müssen die Pixel selbst aufrecht stehen.
            if (!options.KeepOrientation) img.AutoOrient();
            var orientation = img.Orientation;
            // Der PNG-Schreiber legt Attribute als Textblöcke ab; exif:* (auch GPS) doppelt das Profil,
            // eigene Textfelder (im Modus "Alle" jedes, sonst die persönlichen) werden nicht zurückgeschrieben.
            foreach (var a in img.AttributeNames.Where(a => a.StartsWith("exif:") || a.StartsWith("icc:") || (!a.Contains(':') && (options.Mode == StripMode.All || IsPersonal(a)))).ToList())
                img.RemoveAttribute(a);

            if (options.Mode == StripMode.All)
            {
                var icc = img.GetProfile("icc");
                img.Strip();
                // Strip() schließt für PNG auch iCCP/eXIf vom Schreiben aus; behaltene Blöcke sollen hinein.
                img.RemoveArtifact("png:exclude-chunk");
                // As a raw profile, so no colour conversion happens on re-adding.
                if (options.KeepColorProfile && icc != null) img.SetProfile(icc);
                if (options.KeepOrientation && orientation > OrientationType.TopLeft)
                    img.SetProfile(OrientationExif((int)orientation));
                continue;
            }

            var exif = img.GetExifProfile();
            if (exif != null)
            {
                foreach (var v in exif.Values.ToList())
                    if (v.Tag.Ifd == ExifIfds.Gps || IsPersonal(v.Tag.ToString()))
                        exif.RemoveValue(v.Tag);
                if (!options.KeepOrientation) exif.RemoveValue(ExifTag.Orientation);
                img.SetProfile(exif);
            }
            // IPTC steckt in JPEGs zusätzlich im Photoshop-Block (8BIM).
            img.RemoveProfile("iptc");
            img.RemoveProfile("8bim");
            img.RemoveProfile("xmp");
            if (!options.KeepColorProfile) img.RemoveProfile("icc");
        }
        frames.Write(tmp, format);
    }

    private static int ReadOrientation(string path)
    {
        using var img = new MagickImage();
        img.Ping(path);
        return (int)img.Orientation;
    }

    private static ExifProfile OrientationExif(int orientation)
    {
        var exif = new ExifProfile();
        exif.SetValue(ExifTag.Orientation, (ushort)orientation);
        return exif;
    }

    /// <summary>
    /// Entfernt APP1–APP15 und COM vor den Bilddaten; die komprimierten Scans werden unverändert übernommen.
    /// APP0 (JFIF), APP2 (ICC, wenn behalten) und APP14 (Adobe, bestimmt die Farbumrechnung bei CMYK) bleiben.
    /// </summary>
    private static byte[] StripJpeg(byte[] src, bool keepIcc, byte[]? exif)
    {
        using var ms = new MemoryStream(src.Length);
        ms.Write(src, 0, 2);
        int pos = 2;
        while (pos + 4 <= src.Length)
        {
            byte marker = src[pos + 1];
            // Füllbytes vor einem Marker überspringen.
            if (src[pos] == 0xFF && marker == 0xFF) { pos++; continue; }
            if (exif != null && marker != 0xE0)
            {
                // Minimaler EXIF-Block nur mit der Orientierung, direkt nach APP0.
                ms.Write([0xFF, 0xE1, (byte)((exif.Length + 2) >> 8), (byte)(exif.Length + 2)]);
                ms.Write(exif);
                exif = null;
            }
            // Ab SOS/EOI (oder bei unerwarteten Daten) den Rest unverändert übernehmen.
            if (src[pos] != 0xFF || marker is 0xDA or 0xD9) break;

            int end = pos + 2 + BinaryPrimitives.ReadUInt16BigEndian(src.AsSpan(pos + 2));
            bool keep = marker switch
            {
                0xE0 => HasId(src, pos + 4, "JFIF\0"),
                0xE2 => keepIcc && HasId(src, pos + 4, "ICC_PROFILE\0"),
                0xEE => HasId(src, pos + 4, "Adobe"),
                >= 0xE1 and <= 0xEF or 0xFE => false,
                _ => true,
            };
            if (keep) ms.Write(src, pos, end - pos);
            pos = end;
        }
        ms.Write(src, pos, src.Length - pos);
        return ms.ToArray();
    }

    /// <summary>Entfernt die Metadaten-Chunks eines PNG; Bild- und Animationsdaten bleiben unverändert.</summary>
    private static byte[] StripPng(byte[] src, bool keepIcc)
    {
        using var ms = new MemoryStream(src.Length);
        ms.Write(src, 0, 8);
        int pos = 8;
        // Chunk: Länge (4), Typ (4), Daten, CRC (4).
        while (pos + 12 <= src.Length)
        {
            int end = pos + 12 + (int)BinaryPrimitives.ReadUInt32BigEndian(src.AsSpan(pos));
            string type = Encoding.ASCII.GetString(src, pos + 4, 4);
            bool drop = type is "eXIf" or "tEXt" or "zTXt" or "iTXt" or "tIME" || (type == "iCCP" && !keepIcc);
            if (!drop) ms.Write(src, pos, end - pos);
            pos = end;
        }
        return ms.ToArray();
    }

    private static bool HasId(byte[] src, int at, string id) =>
        at + id.Length <= src.Length && Encoding.ASCII.GetString(src, at, id.Length) == id;

    private static bool IsPersonal(string name) =>
        PersonalWords.Any(w => name.Contains(w, StringComparison.OrdinalIgnoreCase));

    private static string Describe(IExifValue v)
    {
        object? value = v.GetValue();
        string name = v.Tag.ToString();
        if (value is byte[] b)
        {
            // XP-Tags sind UTF-16, UserComment hat einen 8-Byte-Zeichensatzkopf.
            if (name.StartsWith("XP")) return Encoding.Unicode.GetString(b).TrimEnd('\0');
            if (v.Tag == ExifTag.UserComment && b.Length >= 8)
            {
                var enc = HasId(b, 0, "UNICODE\0") ? Encoding.Unicode : Encoding.UTF8;
                return enc.GetString(b, 8, b.Length - 8).Trim('\0', ' ');
            }
            return b.Length + " Bytes";
        }
        if (value is Array arr) return string.Join(" ", arr.Cast<object>());
        return v.ToString() ?? "";
    }

    private static IEnumerable<(string Name, string Value)> XmpEntries(XDocument doc)
    {
        XNamespace rdf = "http://www.w3.org/1999/02/22-rdf-syntax-ns#";
        foreach (var d in doc.Descendants(rdf + "Description"))
        {
            foreach (var a in d.Attributes())
                if (!a.IsNamespaceDeclaration && a.Name.Namespace != rdf)
                    yield return (Prefixed(d, a.Name), a.Value);
            // Listen (rdf:Seq/Bag/Alt) werden zu einem Wert zusammengefasst.
            foreach (var c in d.Elements())
                yield return (Prefixed(d, c.Name),
                    string.Join(", ", c.DescendantNodes().OfType<XText>().Select(t => t.Value.Trim()).Where(t => t.Length > 0)));
        }
    }

    private static string Prefixed(XElement scope, XName name) =>
        scope.GetPrefixOfNamespace(name.Namespace) is { } p ? p + ":" + name.LocalName : name.LocalName;
}
