/*
 * Decodes a camera RAW file into a frozen 24-bit RGB bitmap by calling native LibRaw exports.
 * Probe runs once: it looks for libraw.dll in three folders under the application base directory
 * and, if it finds one, registers a DllImport resolver so the "libraw" imports load that exact
 * file. IsAvailable and TryDecode both call Probe first. TryDecode runs init, the option setters,
 * open, unpack, process and make_mem_image in that order, then copies the pixels into managed
 * memory and fills the LoadedImage. Its finally block frees both native handles.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace ElroTro.Services
{
    /// <summary>
    /// RAW-Dekodieren über die LibRaw-Schnittstelle (libraw_*). Die nativen Exports werden direkt
    /// per P/Invoke genutzt.
    /// Ausgabe: 8-Bit RGB mit Standard-Weißabgleich. libraw_dcraw_make_mem_image liefert eine Kopie
    /// (unabhängig vom LibRaw-Buffer).
    /// </summary>
    internal static class LibRawDecoder
    {
        /// <summary>
        /// Guards SetDllImportResolver, which can be registered only once per assembly and throws
        /// if set a second time.
        /// </summary>
        private static bool _resolverSet;
        /// <summary>
        /// Full path of the libraw.dll that was found, or null if no candidate exists; null makes
        /// IsAvailable false and TryDecode return false before any native call.
        /// </summary>
        private static string? _dllPath;
        /// <summary>
        /// Set before the search, so the file system is checked only once per process; a DLL added
        /// later is not seen until restart.
        /// </summary>
        private static bool _probed;
        /// <summary>
        /// Library name used by every import; the resolver matches against it, so both must stay
        /// equal.
        /// </summary>
        private const string Lib = "libraw";
        /// <summary>
        /// Value the image header's type field must have for the result to be accepted.
        /// </summary>
        private const int LibrawImageBitmap = 2;

        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
        private static extern nint libraw_init(uint flags);

        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        private static extern int libraw_open_wfile(nint lr, string file);

        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
        private static extern int libraw_unpack(nint lr);

        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
        private static extern int libraw_dcraw_process(nint lr);

        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
        private static extern nint libraw_dcraw_make_mem_image(nint lr, out int err);

        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
        private static extern void libraw_dcraw_clear_mem(nint img);

        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
        private static extern void libraw_close(nint lr);

        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
        private static extern void libraw_set_output_bps(nint lr, int value);

        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
        private static extern void libraw_set_output_color(nint lr, int value);

        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
        private static extern void libraw_set_no_auto_bright(nint lr, int value);

        /// <summary>
        /// Only probes for the file; the library itself is not loaded here.
        /// </summary>
        public static bool IsAvailable { get { Probe(); return _dllPath != null; } }

        private static void Probe()
        {
            if (_probed) return;
            _probed = true;
            string baseDir = AppContext.BaseDirectory;
            // Tried in this order; the first existing path wins.
            string[] candidates =
            {
                Path.Combine(baseDir, "libraw.dll"),
                Path.Combine(baseDir, "LibRaw", "libraw.dll"),
                Path.Combine(baseDir, "runtimes", "win-x64", "native", "libraw.dll"),
            };
            foreach (var c in candidates)
                if (File.Exists(c)) { _dllPath = c; break; }

            if (_dllPath != null && !_resolverSet)
            {
                _resolverSet = true;
                // Returns IntPtr.Zero for other names or a failed load, which lets the runtime
                // fall back to its default search.
                NativeLibrary.SetDllImportResolver(typeof(LibRawDecoder).Assembly, (name, asm, search) =>
                    name == Lib && NativeLibrary.TryLoad(_dllPath, out var h) ? h : IntPtr.Zero);
            }
        }

        public static bool TryDecode(string path, LoadedImage r, List<string> errors)
        {
            Probe();
            if (_dllPath == null) return false;
            // Both handles start at zero so the finally block frees only what was actually
            // allocated.
            nint lr = IntPtr.Zero, img = IntPtr.Zero;
            try
            {
                lr = libraw_init(0);
                if (lr == IntPtr.Zero) throw new InvalidOperationException("LibRaw konnte nicht initialisiert werden.");
                // Eight bits per sample matches the bits == 8 check below and the Rgb24 pixel
                // format.
                libraw_set_output_bps(lr, 8);
                libraw_set_output_color(lr, 1);
                libraw_set_no_auto_bright(lr, 0);

                // Each nonzero return code becomes an exception naming the step, so the catch can
                // record which stage failed.
                int err = libraw_open_wfile(lr, path);
                if (err != 0) throw new InvalidDataException("LibRaw open: Fehler " + err);
                err = libraw_unpack(lr);
                if (err != 0) throw new InvalidDataException("LibRaw unpack: Fehler " + err);
                err = libraw_dcraw_process(lr);
                if (err != 0) throw new InvalidDataException("LibRaw process: Fehler " + err);

                // Allocates a separate buffer, which must be released with libraw_dcraw_clear_mem
                // in addition to closing the handle.
                img = libraw_dcraw_make_mem_image(lr, out err);
                if (img == IntPtr.Zero || err != 0)
                    throw new InvalidDataException("LibRaw make_mem_image: Fehler " + err);

                // Header layout as read here: int type at 0, then height, width, colors and bits
                // as unsigned 16-bit values at 4 to 10, an int data size at 12, and pixels from
                // offset 16. Casting through ushort keeps values above 32767 positive.
                int type = Marshal.ReadInt32(img, 0);
                int height = (ushort)Marshal.ReadInt16(img, 4);
                int width = (ushort)Marshal.ReadInt16(img, 6);
                int colors = (ushort)Marshal.ReadInt16(img, 8);
                int bits = (ushort)Marshal.ReadInt16(img, 10);
                int dataSize = Marshal.ReadInt32(img, 12);
                if (type != LibrawImageBitmap || bits != 8 || colors != 3 || width <= 0 || height <= 0)
                    throw new InvalidDataException("Unerwartetes LibRaw-Bildformat.");

                // Copying into a managed array lets the bitmap outlive the native buffer freed in
                // finally.
                var bytes = new byte[dataSize];
                Marshal.Copy(img + 16, bytes, 0, dataSize);

                // Stride is three bytes per pixel, so a width of 6000 gives 18000 bytes per row;
                // if the buffer is shorter than height times stride, Create throws and the catch
                // records it.
                var bmp = BitmapSource.Create(width, height, 96, 96, PixelFormats.Rgb24, null, bytes, width * 3);
                // Freezing makes the bitmap immutable, so it can be used from other threads.
                bmp.Freeze();
                // Replaces any frames from an earlier load attempt.
                r.Frames.Clear();
                r.Frames.Add(bmp);
                r.PixelWidth = width; r.PixelHeight = height;
                r.BitsPerChannel = 8; r.BitsPerPixel = 24;
                r.ColorMode = Loc.T("RGB (RAW entwickelt)");
                r.Note = Loc.T("RAW mit LibRaw entwickelt (Standard-Weißabgleich, sRGB).");
                return true;
            }
            catch (Exception ex)
            {
                // Failures are collected instead of rethrown; the caller only sees false.
                errors.Add("LibRaw: " + ex.Message);
                return false;
            }
            finally
            {
                // The image buffer is released before the LibRaw handle is closed.
                if (img != IntPtr.Zero) libraw_dcraw_clear_mem(img);
                if (lr != IntPtr.Zero) libraw_close(lr);
            }
        }
    }
}
