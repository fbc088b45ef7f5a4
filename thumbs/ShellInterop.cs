using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace ElroTro.Thumbs;

/// <summary>WTS_ALPHATYPE: ob das zurückgegebene HBITMAP einen Alphakanal trägt.</summary>
public enum WTS_ALPHATYPE
{
    WTSAT_UNKNOWN = 0,
    WTSAT_RGB = 1,
    WTSAT_ARGB = 2,
}

/// <summary>
/// Explorer hands the file over as a stream first; a provider without it would have to opt out of
/// the isolated thumbnail process, which the registration does not do.
/// </summary>
[ComImport, Guid("b824b49d-22ac-4161-ac8a-9916e8fa3f7f"),
 InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
public interface IInitializeWithStream
{
    void Initialize(IStream pstream, uint grfMode);
}

/// <summary>
/// Same GUID as the ShellEx subkey FileAssociationService writes per extension. The HBITMAP goes to
/// the caller, which deletes it.
/// </summary>
[ComImport, Guid("e357fccd-a995-4576-b01f-234630154e96"),
 InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
public interface IThumbnailProvider
{
    void GetThumbnail(uint cx, out IntPtr phbmp, out WTS_ALPHATYPE pdwAlpha);
}

[StructLayout(LayoutKind.Sequential)]
internal struct BITMAPINFOHEADER
{
    public uint biSize;
    public int biWidth, biHeight;
    public ushort biPlanes, biBitCount;
    public uint biCompression, biSizeImage;
    public int biXPelsPerMeter, biYPelsPerMeter;
    public uint biClrUsed, biClrImportant;
}

internal static class Gdi
{
    /// <summary>
    /// A 32-bit BI_RGB bitmap has no colour table, so the header alone serves as the BITMAPINFO.
    /// </summary>
    [DllImport("gdi32.dll")]
    public static extern IntPtr CreateDIBSection(IntPtr hdc, ref BITMAPINFOHEADER pbmi, uint usage,
        out IntPtr ppvBits, IntPtr hSection, uint offset);
}
