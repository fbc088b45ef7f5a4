using System.IO;
using System.Text;

namespace ElroTro.Services;

/// Minimaler ISOBMFF-Parser für HEIF/AVIF-Bildfolgen (Live-Photos o.ä.). Animierte
/// Sequenzen nutzen den 'pict'-Handler, Motion-Fotos ('msf1') und .heics-/.heifs-
/// Derivate den 'vide'-Handler — beide werden berücksichtigt. WIC zeigt nur den
/// ersten Durchgang, per Parser lesen wir die Per-Bild-Zeiten aus dem derzeit
/// führenden Handler-Typ im moov und liefern sie an LoadedImage.Delays.
internal static class HeifSequence
{
    // Obergrenze für den einzulesenden moov-Box-Inhalt und die Framezahl, damit
    // eine präparierte Datei mit superlinearer Zeit-zu-Sample-Expansion (z.B.
    // große stts.sample_count aus winzigem stts-Eintrag) keinen Speicher/CPU-DoS
    // erzeugt. 64 MiB deckt lange Sequenzen locker ab; das sample_count-Limit
    // ist der eigentliche harte Riegel.
    private const int MaxMoovBytes = 64 * 1024 * 1024;
    /// <summary>
    /// Hard cap on the total number of returned delays across all stts runs, whatever the declared
    /// counts say.
    /// </summary>
    private const int MaxSamples = 20000;

    /// Liefert die Per-Frame-Delays oder `null`, wenn keine animierte Sequenz auf
    /// Boxebene erkennbar ist.
    public static List<TimeSpan>? TryReadDelays(string path)
    {
        try
        {
            using var fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete);
            var hasSequenceBrand = false;
            long offset = 0;
            // Walks at most 64 top-level boxes, so a file made of many tiny boxes cannot loop for
            // long.
            for (int top = 0; top < 64 && offset + 8 <= fs.Length; top++)
            {
                fs.Position = offset;
                var hdr = new byte[16];
                int hdrLen = fs.Read(hdr, 0, 16);
                if (hdrLen < 8) return null;
                long boxSize = U32(hdr, 0);
                var type = Encoding.ASCII.GetString(hdr, 4, 4);
                int boxHdrLen = 8;
                // A size of 1 means a 64-bit size follows in the next 8 bytes, making the header
                // 16 bytes.
                if (boxSize == 1L)
                {
                    if (hdrLen < 16) return null;
                    boxSize = (long)U64(hdr, 8);
                    boxHdrLen = 16;
                }
                else if (boxSize == 0L)
                {
                    // A size of 0 means the box runs to the end of the file.
                    boxSize = fs.Length - offset;
                }
                // This rejects sizes smaller than their own header, which would otherwise make
                // offset stop advancing or move backwards.
                if (boxSize < boxHdrLen || offset + boxSize > fs.Length + 1) return null;
                if (type == "ftyp")
                {
                    // Reads at most 256 bytes of brand list, which is 64 four-byte fields.
                    var ft = new byte[Math.Min(boxSize - boxHdrLen, 256L)];
                    fs.Position = offset + boxHdrLen;
                    int ftRead = fs.Read(ft, 0, ft.Length);
                    for (int c = 0; c + 4 <= ftRead; c += 4)
                    {
                        // Field 0 is the major brand and field 1 (offset 4) is the minor version,
                        // which is skipped. All later fields are compatible brands.
                        if (c == 4) continue; // minor_version
                        var brand = Encoding.ASCII.GetString(ft, c, 4);
                        if (brand == "msf1" || brand == "hevc" || brand == "hevx")
                            hasSequenceBrand = true;
                    }
                    // ftyp must come before moov. Otherwise the moov branch below rejects it.
                    if (!hasSequenceBrand) return null; // kein HEIF/AVIF-Familienname
                }
                else if (type == "moov")
                {
                    if (!hasSequenceBrand) return null;
                    long moovContent = boxSize - boxHdrLen;
                    // The size is checked before the allocation, so a forged moov size never
                    // reaches new byte[].
                    if (moovContent > MaxMoovBytes) return null; // superlinear Expansion-Schutz
                    var moov = new byte[moovContent];
                    fs.Position = offset + boxHdrLen;
                    int moovRead = 0;
                    // Stream.Read darf Teilmengen liefern; Schleife bis voll gelesen.
                    while (moovRead < moov.Length)
                    {
                        int n = fs.Read(moov, moovRead, moov.Length - moovRead);
                        if (n <= 0) return null;
                        moovRead += n;
                    }
                    return ParseMoov(moov);
                }
                offset += boxSize;
            }
        }
        catch { }
        return null;
    }

    /// Bevorzugt die pict-Sequenz; ist keine vorhanden, greift die coded 'vide'-Folge
    /// (heics/heifs-Derivate). Per-Spur stts/Zeiten werden gegen die zulässige
    /// Framezahl abgesichert.
    private static List<TimeSpan>? ParseMoov(byte[] b)
    {
        List<TimeSpan>? videoFallback = null;
        // Children of the whole buffer, since the buffer holds the moov content without its
        // header.
        foreach (var (ts, te) in Children(b, 0, b.Length, "trak"))
        {
            var mdia = First(b, ts, te, "mdia");
            if (mdia.start < 0) continue;
            var hdlr = First(b, mdia.start, mdia.end, "hdlr");
            var mdhd = First(b, mdia.start, mdia.end, "mdhd");
            var minf = First(b, mdia.start, mdia.end, "minf");
            if (hdlr.start < 0 || mdhd.start < 0 || minf.start < 0) continue;
            var stbl = First(b, minf.start, minf.end, "stbl");
            if (stbl.start < 0) continue;
            var stts = First(b, stbl.start, stbl.end, "stts");
            if (stts.start < 0) continue;
            // The handler_type field sits at offset 8 in hdlr: 4 bytes version/flags and 4 bytes
            // pre_defined come first.
            if (hdlr.start + 12 > b.Length) continue;
            var handler = Encoding.ASCII.GetString(b, hdlr.start + 8, 4);
            if (handler != "pict" && handler != "vide") continue;

            int ver = b[mdhd.start];
            // The timescale offset depends on the mdhd version: 4 + 8 + 8 bytes for 64-bit times
            // (version 1) or 4 + 4 + 4 bytes for version 0.
            int tsOff = mdhd.start + (ver == 1 ? 20 : 12);
            if (tsOff + 4 > b.Length) continue;
            uint timescale = U32(b, tsOff);
            if (timescale == 0) continue;

            // The entry count is clamped, but the real bound is the stts.end check. Each entry is
            // 8 bytes after 4 bytes of version/flags and 4 bytes of count.
            uint entryCount = Math.Min(U32(b, stts.start + 4), 1_000_000u);
            var result = new List<TimeSpan>();
            for (int r = 0; r < (int)entryCount && result.Count < MaxSamples; r++)
            {
                int p = stts.start + 8 + r * 8;
                if (p + 8 > stts.end) break;
                uint n = U32(b, p);
                uint delta = U32(b, p + 4);
                for (uint k = 0; k < n && result.Count < MaxSamples; k++)
                    result.Add(TimeSpan.FromSeconds((double)delta / timescale));
            }
            // A single frame is not treated as an animation. The first pict track wins at once,
            // and otherwise the first qualifying vide track is kept.
            if (result.Count >= 2)
            {
                if (handler == "pict") return result;
                videoFallback ??= result;
            }
        }
        return videoFallback;
    }

    private static IEnumerable<(int start, int end)> Children(byte[] b, int start, int end, string type)
    {
        int pos = start;
        while (pos + 8 <= end)
        {
            long size = U32(b, pos);
            int hlen = 8;
            if (size == 1)
            {
                if (pos + 16 > end) yield break;
                size = (long)U64(b, pos + 8);
                hlen = 16;
            }
            else if (size == 0)
            {
                size = end - pos;
            }
            // A size that is too small or runs past the parent ends the scan, so pos always
            // advances by at least the header length.
            if (size < hlen || pos + size > end) yield break;
            if (Encoding.ASCII.GetString(b, pos + 4, 4) == type)
                yield return (pos + hlen, (int)(pos + size));
            pos += (int)size;
        }
    }

    private static (int start, int end) First(byte[] b, int start, int end, string type)
    {
        // Only the first match at this level counts. Nested boxes are not searched.
        foreach (var c in Children(b, start, end, type)) return c;
        return (-1, -1);
    }

    private static uint U32(byte[] b, int o) =>
        ((uint)b[o] << 24) | ((uint)b[o + 1] << 16) | ((uint)b[o + 2] << 8) | b[o + 3];

    private static ulong U64(byte[] b, int o) => ((ulong)U32(b, o) << 32) | U32(b, o + 4);
}
