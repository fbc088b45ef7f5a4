/*
 * Pulls a preview image out of a file's raw bytes instead of decoding the file itself, and writes
 * it into a LoadedImage through Fill, which marks every result as preview-only. TryAffinity scans
 * a read buffer for PNG streams, keeps the one with the most pixels as measured by WalkPng, and
 * otherwise falls back to TryBestJpeg. TryRaw goes straight to TryBestJpeg, handing it the
 * orientation read by TiffOrientation from the container header. TryBestJpeg measures each JPEG
 * start with JpegSize and decodes the largest. TryEps reads either a TIFF block located by a
 * binary header or a hex-encoded grayscale bitmap in the text.
 */
using System.IO;
using System.Text;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace ElroTro.Services;

/// <summary>
/// Extrahiert eingebettete Vorschaubilder:
/// - Affinity-Dateien (.af*, .auf, .afphoto, .afdesign, .afpub): PNG-Thumbnail/Composite.
/// - RAW (.cr2, .arw, .dng, .nef, …): JPEG-Vorschau im RAW-Container.
/// - EPS: DOS-EPS-Container-Vorschau bzw. %%BeginPreview-Block (TIFF/Hex-Bitmap).
/// Ergebnis sind Vorschaubilder, ausdrücklich nicht das volle Dokument/Rohbild.
/// </summary>
internal static class EmbeddedPreview
{
    /// <summary>
    /// Byte sequences searched for with IndexOf to find candidate image starts anywhere in a file;
    /// a match stays only a candidate until WalkPng or JpegSize accepts it.
    /// </summary>
    static readonly byte[] PngSig = { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A };
    static readonly byte[] JpegSig = { 0xFF, 0xD8, 0xFF };

    /// <summary>
    /// Returns true once r has been filled. At most the first 48 MB (48L &lt;&lt; 20 bytes) are
    /// read, so a PNG beyond that point is never found, and the cap also keeps len within int
    /// range.
    /// </summary>
    public static bool TryAffinity(string path, LoadedImage r)
    {
        byte[] buf;
        try
        {
            // The share flags let the file be opened while another process still has it open for
            // writing or deletion.
            using var fs = new FileStream(path, FileMode.Open, FileAccess.Read,
                FileShare.ReadWrite | FileShare.Delete);
            int len = (int)Math.Min(fs.Length, 48L << 20);
            buf = new byte[len];
            int got = 0;
            while (got < len)
            {
                int n = fs.Read(buf, got, len - got);
                // Read may return fewer bytes than asked, so the loop repeats until len bytes
                // arrive or the stream ends; on an early end the tail of buf stays zero.
                if (n <= 0) break;
                got += n;
            }
        }
        catch { return false; }

        int best = -1, bestLen = 0;
        long bestPixels = 0;
        int pos = 0;
        while (pos < buf.Length - 8)
        {
            int idx = buf.AsSpan(pos).IndexOf(PngSig);
            if (idx < 0) break;
            int start = pos + idx;
            int end = WalkPng(buf, start, out int w, out int h);
            if (end > start && w > 0 && h > 0)
            {
                long px = (long)w * h;
                // Largest area wins: a 256×256 thumbnail (65,536 px) is replaced by a later
                // 1024×768 image (786,432 px), while on a tie the earlier one stays because the
                // comparison is strict.
                if (px > bestPixels) { bestPixels = px; best = start; bestLen = end - start; }
                // After a valid PNG the scan resumes past its IEND chunk, so signatures inside its
                // chunk data are skipped; after a rejected candidate it only moves past the 8-byte
                // signature.
                pos = end;
            }
            else pos = start + 8;
        }

        if (best >= 0)
        {
            try
            {
                // The stream covers only the chosen PNG's byte range, from its signature through
                // the end of the IEND chunk.
                var ms = new MemoryStream(buf, best, bestLen);
                var dec = new PngBitmapDecoder(ms, BitmapCreateOptions.PreservePixelFormat,
                                               BitmapCacheOption.OnLoad);
                var frame = dec.Frames[0];
                // Freezing makes the frame usable from threads other than the one that decoded it.
                frame.Freeze();
                Fill(r, frame, Loc.T("Eingebettetes Vorschaubild des Affinity-Dokuments (nicht das volle Dokument)."));
                return true;
            }
            catch { /* weiter mit JPEG-Suche */ }
        }

        // Reached when no PNG was found or the largest one failed to decode.
        return TryBestJpeg(buf, r, Loc.T("Eingebettetes Vorschaubild des Affinity-Dokuments (nicht das volle Dokument)."));
    }

    /// <summary>
    /// Unlike TryAffinity, the whole file is read with no size cap.
    /// </summary>
    public static bool TryRaw(string path, LoadedImage r)
    {
        byte[] buf;
        try { buf = File.ReadAllBytes(path); }
        catch { return false; }
        // Viele RAW-Container (CR2/NEF/ARW/DNG) sind TIFFs; die Orientation der eingebetteten
        // Vorschau steht dort im IFD, das JPEG selbst meist nicht mehr.
        int containerOrientation = TiffOrientation(buf);
        return TryBestJpeg(buf, r,
            Loc.T("RAW: eingebettete Vorschau (JPEG) wird angezeigt – kein Windows-RAW-Codec gefunden."),
            containerOrientation);
    }

    /// <summary>
    /// EPS-Dateien sind typischerweise PostScript mit eingebetteter Vorschau: entweder ein
    /// DOS-EPS-Container (30-Byte-Header, TIFF-Vorschau) oder ein %%BeginPreview-Block mit
    /// Hex-Bitmap. Skalierbarer Inhalt wird nicht gerendert (dafür bräuchte man Ghostscript).
    /// </summary>
    public static bool TryEps(string path, LoadedImage r)
    {
        try
        {
            using var fs = new FileStream(path, FileMode.Open, FileAccess.Read,
                FileShare.ReadWrite | FileShare.Delete);
            byte[] head = new byte[30];
            // The first 30 bytes are checked against a fixed four-byte signature; on a match,
            // offsets 20 and 24 hold the start and length of the TIFF block, read by BitConverter
            // in the machine's byte order.
            if (fs.Read(head, 0, 30) >= 30 && head[0] == 0xC5 && head[1] == 0xD0
                && head[2] == 0xD3 && head[3] == 0xC6)
            {
                uint off = BitConverter.ToUInt32(head, 20), len = BitConverter.ToUInt32(head, 24);
                // The block must lie wholly inside the file; widening to ulong keeps off + len
                // from wrapping around.
                if (off > 0 && len > 0 && (ulong)off + len <= (ulong)fs.Length)
                {
                    var buf = new byte[(int)len];
                    fs.Position = off;
                    int got = 0;
                    while (got < buf.Length)
                    {
                        int n = fs.Read(buf, got, buf.Length - got);
                        if (n <= 0) break;
                        got += n;
                    }
                    var dec = new TiffBitmapDecoder(new MemoryStream(buf), BitmapCreateOptions.PreservePixelFormat,
                                                    BitmapCacheOption.OnLoad);
                    var frame = dec.Frames[0];
                    frame.Freeze();
                    Fill(r, frame, "EPS: eingebettetes Vorschaubild (Ghostscript nicht gefunden – für die volle Auflösung Ghostscript installieren).");
                    return true;
                }
            }

            // Without a usable binary header the file is rewound and searched as text.
            fs.Position = 0;
            // Vorschaublock liegt am Datei-Anfang; gelesene Struktur aus den ersten ~6 MB suchen.
            var buf2 = new byte[(int)Math.Min(fs.Length, 6L << 20)];
            int read = 0;
            while (read < buf2.Length)
            {
                int n = fs.Read(buf2, read, buf2.Length - read);
                if (n <= 0) break;
                read += n;
            }
            // Latin-1 maps each byte to one char, so string indices equal byte offsets in buf2.
            string txt = Encoding.Latin1.GetString(buf2, 0, read);
            int begin = txt.IndexOf("%%BeginPreview:", StringComparison.Ordinal);
            if (begin < 0) return false;
            int eol = txt.IndexOfAny(new[] { '\r', '\n' }, begin);
            // The numbers after the 15-character tag are split on spaces, and the first three are
            // taken as width, height and bit depth: "%%BeginPreview: 80 24 1 24" gives 80 px, 24
            // lines and 1 bit.
            var hdr = txt.Substring(begin + 15, eol - begin - 15)
                         .Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (hdr.Length < 3) return false;
            int pixels = int.Parse(hdr[0]), lines = int.Parse(hdr[1]), bits = int.Parse(hdr[2]);
            int end = txt.IndexOf("%%EndPreview", eol, StringComparison.Ordinal);
            if (end < 0 || pixels <= 0 || lines <= 0 || bits is not (1 or 2 or 4 or 8)) return false;

            var hex = new StringBuilder();
            // Only lines starting with '%' count; after that first character every hex digit is
            // collected and anything else, such as spaces, is dropped.
            foreach (var raw in txt.Substring(eol, end - eol).Split('\n', '\r'))
            {
                string line = raw.TrimStart();
                if (!line.StartsWith('%')) continue; // Kommentar-Konvention: jede Zeile beginnt mit %
                foreach (char c in line.AsSpan(1))
                    if (Uri.IsHexDigit(c)) hex.Append(c);
            }
            // Rows are padded to whole bytes: 80 px at 1 bit gives (80 + 7) / 8 = 10 bytes, and 10
            // px at 4 bits gives (40 + 7) / 8 = 5 bytes.
            int rowBytes = (pixels * bits + 7) / 8;
            // Two hex digits make one byte; digits beyond rowBytes * lines are ignored.
            if (hex.Length < rowBytes * lines * 2) return false;
            var packed = new byte[rowBytes * lines];
            for (int i = 0; i < packed.Length; i++)
                packed[i] = Convert.ToByte(hex.ToString(i * 2, 2), 16);

            // <8 Bit: dichtgepackt (MSB zuerst) → als 8-Bit-Grau entpacken.
            var gray = new byte[pixels * lines];
            for (int y = 0; y < lines; y++)
                for (int x = 0; x < pixels; x++)
                {
                    // With 2 bits and x = 5: bitPos is 10, so byte 1 of the row, shift 8 - 2 - 2 =
                    // 4 and mask 3; the value 0..3 is then scaled by 255 / 3, so 3 becomes 255 and
                    // 1 becomes 85.
                    int bitPos = x * bits, b8 = packed[y * rowBytes + (bitPos >> 3)];
                    int v = (b8 >> (8 - bits - (bitPos & 7))) & ((1 << bits) - 1);
                    gray[y * pixels + x] = (byte)(v * 255 / ((1 << bits) - 1));
                }
            // Stride equals pixels because Gray8 uses one byte per pixel.
            var bmp = BitmapSource.Create(pixels, lines, 96, 96, PixelFormats.Gray8, null, gray, pixels);
            bmp.Freeze();
            Fill(r, bmp, "EPS: eingebettetes Vorschaubild (Ghostscript nicht gefunden – für die volle Auflösung Ghostscript installieren).");
            return true;
        }
        catch { return false; }
    }

    /// <summary>
    /// Walks the PNG chunk list from start: each chunk is a 4-byte big-endian length, a 4-byte
    /// type, the data and a 4-byte CRC, so the next chunk begins 12 + len bytes on. Returns the
    /// offset just past IEND, or -1 if a chunk overruns the buffer, the first chunk is not IHDR or
    /// the buffer ends first; w and h are the first two big-endian words of the IHDR data.
    /// </summary>
    static int WalkPng(byte[] b, int start, out int w, out int h)
    {
        w = h = 0;
        int p = start + 8;
        bool first = true;
        while (p + 12 <= b.Length)
        {
            int len = (b[p] << 24) | (b[p + 1] << 16) | (b[p + 2] << 8) | b[p + 3];
            // A length with the top bit set turns negative after the shift, and the long sum keeps
            // the bound check from overflowing.
            if (len < 0 || p + 12L + len > b.Length) return -1;
            if (first)
            {
                if (b[p + 4] != 'I' || b[p + 5] != 'H' || b[p + 6] != 'D' || b[p + 7] != 'R') return -1;
                w = (b[p + 8] << 24) | (b[p + 9] << 16) | (b[p + 10] << 8) | b[p + 11];
                h = (b[p + 12] << 24) | (b[p + 13] << 16) | (b[p + 14] << 8) | b[p + 15];
                first = false;
            }
            bool iend = b[p + 4] == 'I' && b[p + 5] == 'E' && b[p + 6] == 'N' && b[p + 7] == 'D';
            p += 12 + len;
            if (iend) return p;
        }
        return -1;
    }

    /// <summary>
    /// Measures every JPEG start in buf with JpegSize and decodes from the one with the largest
    /// area; the stream runs to the end of buf because the JPEG's length is never determined.
    /// Images under 64×64 = 4,096 pixels are rejected.
    /// </summary>
    static bool TryBestJpeg(byte[] buf, LoadedImage r, string note, int containerOrientation = 1)
    {
        int best = -1;
        long bestPixels = 0;
        int pos = 0;
        while (pos < buf.Length - 4)
        {
            int idx = buf.AsSpan(pos).IndexOf(JpegSig);
            if (idx < 0) break;
            int start = pos + idx;
            if (JpegSize(buf, start, out int w, out int h))
            {
                long px = (long)w * h;
                if (px > bestPixels) { bestPixels = px; best = start; }
            }
            // Stepping only 3 bytes, not past the measured image, also finds JPEGs nested inside
            // an earlier one, such as a thumbnail within a larger preview.
            pos = start + 3;
        }
        if (best < 0 || bestPixels < 64 * 64) return false;

        try
        {
            var ms = new MemoryStream(buf, best, buf.Length - best, writable: false);
            var dec = BitmapDecoder.Create(ms, BitmapCreateOptions.PreservePixelFormat,
                                           BitmapCacheOption.OnLoad);
            var frame = dec.Frames[0];

            // Manche Container liefern die Orientation als Frame-Metadaten, andere nur im
            // einbettenden Container-IFD (dann am JPEG vorbei ziehen).
            int orient = ImageLoader.ReadOrientation(dec.Frames[0]);
            // An orientation of 1 or less from the frame defers to the container value, which
            // itself defaults to 1.
            if (orient <= 1) orient = containerOrientation;
            var oriented = ImageOps.ApplyOrientation(frame, orient);
            oriented.Freeze();
            Fill(r, oriented, note);
            return true;
        }
        catch { return false; }
    }

    /// <summary>
    /// Replaces any previous frames with this single frame and copies its size and format details;
    /// IsPreviewOnly is set on every call.
    /// </summary>
    internal static void Fill(LoadedImage r, BitmapSource f, string note)
    {
        r.Frames.Clear();
        r.Frames.Add(f);
        r.PixelWidth = f.PixelWidth;
        r.PixelHeight = f.PixelHeight;
        r.BitsPerChannel = ImageOps.ChannelBits(f.Format);
        r.BitsPerPixel = f.Format.BitsPerPixel;
        r.ColorMode = ImageOps.ColorModeOf(f.Format);
        r.IsPreviewOnly = true;
        r.Note = note;
    }

    /// <summary>
    /// Walks marker segments from just after the start marker until a frame header gives the size;
    /// bytes p+5..p+8 are big-endian height and width, following the 2-byte length and 1-byte
    /// precision. Returns false on a byte that is not a marker, at a scan start or at the buffer
    /// end.
    /// </summary>
    static bool JpegSize(byte[] b, int start, out int w, out int h)
    {
        w = h = 0;
        int p = start + 2;
        while (p + 4 < b.Length)
        {
            if (b[p] != 0xFF) return false;
            byte marker = b[p + 1];
            // Fill bytes of 0xFF before a marker are skipped one at a time.
            if (marker == 0xFF) { p++; continue; }
            // These markers carry no length field, so only their two bytes are skipped.
            if (marker == 0xD8 || (marker >= 0xD0 && marker <= 0xD7) || marker == 0x01)
            {
                p += 2;
                continue;
            }
            int segLen = (b[p + 2] << 8) | b[p + 3];
            // The three codes excluded from this range are stepped over by their length like any
            // other segment.
            if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
            {
                if (p + 9 >= b.Length) return false;
                h = (b[p + 5] << 8) | b[p + 6];
                w = (b[p + 7] << 8) | b[p + 8];
                return w > 0 && h > 0;
            }
            if (marker == 0xDA) return false; // Scan-Start ohne SOF: keine Größe gefunden
            p += 2 + segLen;
        }
        return false;
    }

    /// <summary>
    /// Liest den Orientation-Tag (274) aus dem ersten IFD eines TIFF-Containers.
    /// Liefert 1, wenn kein TIFF vorliegt oder der Tag fehlt bzw. ungültig ist.
    /// </summary>
    public static int TiffOrientation(byte[] b)
    {
        try
        {
            if (b.Length < 16) return 1;
            bool le;
            if (b[0] == 'I' && b[1] == 'I') le = true;
            else if (b[0] == 'M' && b[1] == 'M') le = false;
            else return 1;

            // The II or MM mark sets the byte order, and both readers follow it.
            ushort U16(int o) => le
                ? (ushort)(b[o] | (b[o + 1] << 8))
                : (ushort)((b[o] << 8) | b[o + 1]);
            uint U32(int o) => le
                ? b[o] | ((uint)b[o + 1] << 8) | ((uint)b[o + 2] << 16) | ((uint)b[o + 3] << 24)
                : ((uint)b[o] << 24) | ((uint)b[o + 1] << 16) | ((uint)b[o + 2] << 8) | b[o + 3];

            // Offset 4 holds the first IFD offset; a value below 8 would point into the header.
            long ifd = U32(4);
            if (ifd < 8 || ifd + 2 > b.Length) return 1;
            int entries = U16((int)ifd);
            for (int k = 0; k < entries; k++)
            {
                // Entries are 12 bytes each after the 2-byte count; a SHORT value sits in the
                // first two bytes of the value field at entry + 8.
                int entry = (int)ifd + 2 + k * 12;
                if (entry + 12 > b.Length) break;
                if (U16(entry) == 274)
                {
                    int v = U16(entry + 8);
                    // Values outside 1..8 fall back to 1, no rotation.
                    return v >= 1 && v <= 8 ? v : 1;
                }
            }
        }
        catch { /* defekter Header: Standard-Orientation */ }
        return 1;
    }
}
