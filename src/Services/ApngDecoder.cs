/*
 * Turns an animated PNG into a list of fully composed 32-bit BGRA frames, each with its own delay.
 * TryDecode reads the whole file and indexes its chunks, then groups each fcTL with the IDAT or
 * fdAT data that follows it. For each frame, BuildPng wraps that data in a standalone PNG with a
 * resized IHDR and the shared colour chunks, so WPF can decode it. The previous frame's dispose
 * mode is applied first, with ClearRect or a saved backup, then Blend draws the decoded pixels
 * onto one canvas, which is copied into the result after every frame. HasAnimationControl is a
 * separate scan that reads only chunk headers.
 */
using System.IO;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace ElroTro.Services;

/// <summary>
/// Minimal APNG frame sequencer. WPF's built-in PNG decoder turns an APNG
/// into its first frame only. We read the chunks ourselves,
/// rebuild each frame as a small standalone PNG (IHDR + palette/transparency chunks
/// + that frame's pixel data) and let WPF decode it. Dispose (keep/restore
/// to background) and Blend (source/over) are handled in 32-bit.
/// </summary>
internal static class ApngDecoder
{
    /// <summary>
    /// Both readers reject a file whose first eight bytes differ from this signature, and BuildPng
    /// writes it at the start of each rebuilt frame.
    /// </summary>
    private static readonly byte[] Sig = [137, 80, 78, 71, 13, 10, 26, 10];

    /// <summary>
    /// Location of one chunk in the file buffer: DataOffset points past the 4-byte length and
    /// 4-byte type, and Length excludes the trailing 4-byte CRC.
    /// </summary>
    private sealed class Chunk
    {
        public string Type = "";
        public int DataOffset, Length;
    }

    /// <summary>Cheap check for whether the file is an APNG at all (no acTL chunk before the IDAT -> plain PNG).</summary>
    public static bool HasAnimationControl(string path)
    {
        try
        {
            using var fs = new FileStream(path, FileMode.Open, FileAccess.Read,
                FileShare.ReadWrite | FileShare.Delete);
            var head = new byte[8];
            // A short read or a different signature means the file is not a PNG, so it cannot be
            // animated.
            if (fs.Read(head, 0, 8) != 8 || !Sig.AsSpan().SequenceEqual(head)) return false;
            var hdr = new byte[8];
            while (fs.Read(hdr, 0, 8) == 8)
            {
                var len = ReadInt(hdr, 0);
                var type = System.Text.Encoding.ASCII.GetString(hdr, 4, 4);
                if (type == "acTL") return true;
                // acTL must come before the image data, so reaching IDAT or IEND first settles
                // that the file is a plain PNG without reading further.
                if (type == "IDAT" || type == "IEND") return false;
                // Skips the chunk data plus its 4-byte CRC to land on the next header; seeking
                // past the end makes the next Read return 0, which ends the loop.
                fs.Seek(len + 4L, SeekOrigin.Current);
            }
        }
        catch { }
        // Running out of chunks and any I/O error both end here with false.
        return false;
    }

    /// <summary>
    /// Decodes all frames into <paramref name="result"/>. Throws OperationCanceledException if requested, returns false on any other error
    /// (the caller then falls back to the first frame).
    /// </summary>
    public static bool TryDecode(string path, LoadedImage result, CancellationToken ct)
    {
        try
        {
            // The whole file is held in memory so that chunk offsets index straight into src.
            var src = File.ReadAllBytes(path);
            if (src.Length < 8 || !Sig.AsSpan().SequenceEqual(src.AsSpan(0, 8))) return false;

            // Collect chunks
            var chunks = new List<Chunk>();
            int off = 8;
            while (off + 12 <= src.Length)
            {
                int len = ReadInt(src, off);
                // The sum is computed as long so that a length near int.MaxValue cannot wrap
                // around and pass the bound check; a bad length stops the scan but keeps the
                // chunks already found.
                if (len < 0 || off + 12 + (long)len > src.Length) break;
                chunks.Add(new Chunk { Type = System.Text.Encoding.ASCII.GetString(src, off + 4, 4), DataOffset = off + 8, Length = len });
                // Example: the first chunk at offset 8 with a length of 13 moves the scan to 8 +
                // 12 + 13 = 33.
                off += 12 + len;
            }
            var ihdr = chunks.FirstOrDefault(c => c.Type == "IHDR");
            if (ihdr == null) return false;
            int width = ReadInt(src, ihdr.DataOffset);
            int height = ReadInt(src, ihdr.DataOffset + 4);
            int bitDepth = src[ihdr.DataOffset + 8];
            int colorType = src[ihdr.DataOffset + 9];
            // Rejects empty sizes and anything above 120 million pixels before the canvas is
            // allocated.
            if (width <= 0 || height <= 0 || (long)width * height > 120_000_000) return false;
            var actl = chunks.FirstOrDefault(c => c.Type == "acTL");
            if (actl == null) return false;
            // acTL holds the frame count followed by the loop count; only the loop count is read,
            // because frames are counted from the fcTL chunks actually present.
            int loopCount = ReadInt(src, actl.DataOffset + 4);

            // Shared chunks = everything before the first IDAT/fcTL (PLTE, tRNS, ...), with the exception of the frame-specific fcTL/fdAT
            var shared = new List<Chunk>();
            foreach (var c in chunks)
            {
                // Stopping at the first frame chunk keeps chunks that appear later in the file out
                // of every rebuilt PNG.
                if (c.Type is "IDAT" or "fcTL" or "fdAT") break;
                if (c.Type is "PLTE" or "tRNS" or "gAMA" or "cHRM" or "sRGB" or "iCCP" or "sBIT" or "pHYs")
                    shared.Add(c);
            }

            // Group frames: fcTL + the following IDAT/fdAT chunks
            var frames = new List<FrameInfo>();
            FrameInfo? cur = null;
            // An IDAT is added only while the first fcTL is current, so the default image becomes
            // frame one only when an fcTL precedes it; an IDAT before any fcTL is skipped.
            foreach (var c in chunks)
            {
                if (c.Type == "fcTL")
                {
                    // fcTL starts with a 4-byte sequence number, which is skipped; then come size,
                    // offset, two 16-bit delay parts, and the dispose and blend bytes.
                    cur = new FrameInfo
                    {
                        W = ReadInt(src, c.DataOffset + 4), H = ReadInt(src, c.DataOffset + 8),
                        X = ReadInt(src, c.DataOffset + 12), Y = ReadInt(src, c.DataOffset + 16),
                        DelayNum = (src[c.DataOffset + 20] << 8) | src[c.DataOffset + 21],
                        DelayDen = (src[c.DataOffset + 22] << 8) | src[c.DataOffset + 23],
                        Dispose = src[c.DataOffset + 24], Blend = src[c.DataOffset + 25],
                    };
                    frames.Add(cur);
                }
                else if (c.Type == "IDAT" && cur != null && frames.Count == 1)
                    cur.Data.Write(src, c.DataOffset, c.Length); // default image
                else if (c.Type == "fdAT" && cur != null && c.Length > 4)
                    cur.Data.Write(src, c.DataOffset + 4, c.Length - 4);
            }
            // Fewer than two frames leaves nothing to animate, so this is reported as a failure.
            if (frames.Count < 2) return false;

            // Resolve: canvas in 32-bit BGRA
            var canvas = new byte[width * height * 4];
            int stride = width * 4;
            byte[]? backup = null;
            FrameInfo? prev = null;
            int produced = 0;
            foreach (var f in frames)
            {
                ct.ThrowIfCancellationRequested();
                // The previous frame is disposed before the current one is drawn: dispose 1 clears
                // only its rectangle, and dispose 2 restores the canvas saved before it was drawn.
                if (prev != null)
                {
                    if (prev.Dispose == 1)        // Overwrite with background
                        ClearRect(canvas, stride, prev.X, prev.Y, prev.W, prev.H, width, height);
                    else if (prev.Dispose == 2 && backup != null) // Restore to previous state
                        Array.Copy(backup, canvas, canvas.Length);
                }
                // The backup must be taken before this frame is blended so that restoring undoes
                // exactly this frame.
                if (f.Dispose == 2) backup = (byte[])canvas.Clone();

                // Render the frame's individual PNG with WPF and blend it onto the canvas.
                var pngBytes = BuildPng(src, ihdr, shared, f, bitDepth, colorType);
                using var ms = new MemoryStream(pngBytes);
                // OnLoad decodes at once so the stream can be disposed; the frame comes out at
                // f.W×f.H because BuildPng wrote those values into its IHDR.
                var sub = new PngBitmapDecoder(ms, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.OnLoad).Frames[0];
                // Converting to Bgra32 lets Blend handle every colour type and bit depth the same
                // way.
                var bgra = new FormatConvertedBitmap(sub, PixelFormats.Bgra32, null, 0);
                var buf = new byte[f.W * f.H * 4];
                bgra.CopyPixels(buf, f.W * 4, 0);
                Blend(canvas, stride, buf, f, width, height);

                var frame = BitmapSource.Create(width, height, 96, 96, PixelFormats.Bgra32, null,
                    (byte[])canvas.Clone(), stride);
                frame.Freeze();
                result.Frames.Add(frame);
                // Example: 1/0 gives 0.01 s, and 3/50 gives 0.06 s.
                double d = f.DelayDen == 0 ? f.DelayNum / 100.0 : (double)f.DelayNum / f.DelayDen; // spec: den 0 => 1/100 s
                // Any delay under 20 ms, including the 0.01 s above, becomes 100 ms.
                if (d < 0.02) d = 0.1; // Browser convention for very fast/zero frames
                result.Delays.Add(TimeSpan.FromSeconds(d));
                prev = f;
                // produced is checked after the frame is added, so at most 2001 frames are kept.
                if (++produced > 2000) break; // some broken APNGs claim huge frame counts; set a hard limit
            }

            result.LoopCount = loopCount;
            result.PixelWidth = width; result.PixelHeight = height;
            result.BitsPerChannel = bitDepth;
            int channels = colorType switch { 0 => 1, 2 => 3, 3 => 1, 4 => 2, 6 => 4, _ => 4 };
            // A palette pixel is one index, so its size is just the bit depth; for example, colour
            // type 2 at 8 bits gives 24, and type 6 at 16 bits gives 64.
            result.BitsPerPixel = colorType == 3 ? bitDepth : bitDepth * channels;
            result.ColorMode = colorType switch { 0 => Loc.T("Graustufen"), 2 => "RGB", 3 => Loc.T("Palette"), 4 => Loc.T("Graustufen+Alpha"), _ => "RGBA" };
            return true;
        }
        catch (OperationCanceledException) { throw; }
        catch { result.Frames.Clear(); result.Delays.Clear(); return false; }
    }

    /// <summary>Builds a minimal single-frame PNG from an APNG frame.</summary>
    private static byte[] BuildPng(byte[] src, Chunk ihdr, List<Chunk> shared, FrameInfo f, int bitDepth, int colorType)
    {
        using var ms = new MemoryStream();
        ms.Write(Sig, 0, 8);
        var ihdrData = new byte[13];
        WriteInt(ihdrData, 0, f.W);
        WriteInt(ihdrData, 4, f.H);
        // The five bytes after width and height are copied unchanged, so the frame decodes with
        // the original pixel format and the shared palette.
        Array.Copy(src, ihdr.DataOffset + 8, ihdrData, 8, 5); // bit depth, color type, flags
        WriteChunk(ms, "IHDR", ihdrData, 0, 13);
        foreach (var c in shared) WriteChunk(ms, c.Type, src, c.DataOffset, c.Length);
        var data = f.Data.ToArray();
        // All data pieces of a frame go into one IDAT, since the compressed stream continues
        // across chunks.
        WriteChunk(ms, "IDAT", data, 0, data.Length);
        WriteChunk(ms, "IEND", Array.Empty<byte>(), 0, 0);
        return ms.ToArray();
    }

    /// <summary>APNG blend modes against the BGRA canvas.</summary>
    private static void Blend(byte[] canvas, int stride, byte[] px, FrameInfo f, int cw, int ch)
    {
        // Pixels that fall outside the canvas are skipped, so a frame that overhangs the canvas is
        // clipped.
        for (int y = 0; y < f.H; y++)
        {
            int cy = f.Y + y; if (cy < 0 || cy >= ch) continue;
            for (int x = 0; x < f.W; x++)
            {
                int cx = f.X + x; if (cx < 0 || cx >= cw) continue;
                int s = (y * f.W + x) * 4;   // source BGRA
                int d = cy * stride + cx * 4; // target BGRA
                byte sb = px[s], sg = px[s + 1], sr = px[s + 2], sa = px[s + 3];
                // Source mode, or an opaque pixel in over mode, replaces the canvas pixel
                // including its alpha.
                if (f.Blend == 0 || sa == 255) // source
                { canvas[d] = sb; canvas[d + 1] = sg; canvas[d + 2] = sr; canvas[d + 3] = sa; continue; }
                if (sa == 0) continue;          // over + fully transparent: leave unchanged
                int ba = canvas[d + 3];
                // Over mode on non-premultiplied colours, with alpha scaled by 255; for example,
                // sa=128 and ba=255 give oa=65025, so alpha becomes 255 and each colour becomes
                // (s·128 + c·127)/255.
                int oa = sa * 255 + ba * (255 - sa);
                if (oa == 0) continue;
                canvas[d]     = (byte)((sb * sa * 255 + canvas[d]     * ba * (255 - sa)) / oa);
                canvas[d + 1] = (byte)((sg * sa * 255 + canvas[d + 1] * ba * (255 - sa)) / oa);
                canvas[d + 2] = (byte)((sr * sa * 255 + canvas[d + 2] * ba * (255 - sa)) / oa);
                canvas[d + 3] = (byte)(oa / 255);
            }
        }
    }

    /// <summary>
    /// Zeroes a rectangle to transparent black, clipped row by row: rows outside the canvas are
    /// skipped and columns are clamped to 0..cw.
    /// </summary>
    private static void ClearRect(byte[] canvas, int stride, int x, int y, int w, int h, int cw, int ch)
    {
        for (int j = y; j < y + h && j < ch; j++)
        {
            if (j < 0) continue;
            int x0 = Math.Max(0, x), x1 = Math.Min(cw, x + w);
            if (x1 > x0)
                Array.Clear(canvas, j * stride + x0 * 4, (x1 - x0) * 4);
        }
    }

    /// <summary>
    /// Big-endian read; a value with the top bit set comes out negative, which the chunk scan's len
    /// &lt; 0 check catches.
    /// </summary>
    private static int ReadInt(byte[] b, int o) => (b[o] << 24) | (b[o + 1] << 16) | (b[o + 2] << 8) | b[o + 3];

    private static void WriteInt(byte[] b, int o, int v)
    {
        b[o] = (byte)(v >> 24); b[o + 1] = (byte)(v >> 16); b[o + 2] = (byte)(v >> 8); b[o + 3] = (byte)v;
    }

    /// <summary>
    /// Writes length, type, data and CRC; the CRC covers the type and data but not the length, as
    /// PNG requires.
    /// </summary>
    private static void WriteChunk(Stream s, string type, byte[] data, int off, int len)
    {
        var lenBuf = new byte[4]; WriteInt(lenBuf, 0, len); s.Write(lenBuf, 0, 4);
        var typeBuf = System.Text.Encoding.ASCII.GetBytes(type); s.Write(typeBuf, 0, 4);
        if (len > 0) s.Write(data, off, len);
        uint crc = Crc32(typeBuf, data, off, len);
        var crcBuf = new byte[4]; WriteInt(crcBuf, 0, (int)crc); s.Write(crcBuf, 0, 4);
    }

    private static uint[]? _table;
    /// <summary>
    /// Standard CRC-32 with the reflected polynomial PNG uses; its 256-entry table is built on the
    /// first call and then reused.
    /// </summary>
    private static uint Crc32(byte[] type, byte[] data, int off, int len)
    {
        if (_table == null)
        {
            var t = new uint[256];
            for (uint i = 0; i < 256; i++)
            {
                uint c = i;
                for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
                t[i] = c;
            }
            _table = t;
        }
        uint crc = 0xFFFFFFFFu;
        foreach (var b in type) crc = _table[(crc ^ b) & 0xFF] ^ (crc >> 8);
        for (int i = 0; i < len; i++) crc = _table[(crc ^ data[off + i]) & 0xFF] ^ (crc >> 8);
        return crc ^ 0xFFFFFFFFu;
    }

    /// <summary>
    /// Holds the fcTL fields of one frame; Data collects the frame's compressed bytes from IDAT or
    /// fdAT in file order.
    /// </summary>
    private sealed class FrameInfo
    {
        public int W, H, X, Y, DelayNum, DelayDen, Dispose, Blend;
        public MemoryStream Data = new();
    }
}
