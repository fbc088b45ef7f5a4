/*
 * Interop declarations for the Windows shell, GDI, user32, DWM and Simple MAPI. The structs use
 * sequential layout to match their native counterparts, and the COM interfaces list their methods
 * in vtable order after IUnknown. PreserveSig makes every COM method return its HRESULT as an int
 * instead of throwing, so callers must check that value.
 */
using System.Runtime.InteropServices;

namespace ElroTro.Services;

/// <summary>
/// Point type for IFolderView, separate from Native.POINT, with the same two int fields.
/// </summary>
[StructLayout(LayoutKind.Sequential)] internal struct NPOINT { public int X, Y; }
/// <summary>
/// Passed by value to IShellItemImageFactory.GetImage; the constructor sets width and height.
/// </summary>
[StructLayout(LayoutKind.Sequential)] internal struct SIZE { public int cx, cy; public SIZE(int w, int h) { cx = w; cy = h; } }

/// <summary>
/// The methods must stay in vtable order; a missing or reordered declaration would make calls land
/// on the wrong slot.
/// </summary>
[ComImport, Guid("cde725b0-ccc9-4519-917e-325d72fab4ce"),
 InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
internal interface IFolderView
{
    [PreserveSig] int GetCurrentViewMode(out uint pViewMode);
    [PreserveSig] int SetCurrentViewMode(uint viewMode);
    [PreserveSig] int GetFolder(ref Guid riid, [MarshalAs(UnmanagedType.IUnknown, IidParameterIndex = 0)] out object ppv);
    /// <summary>
    /// The shell returns an item ID list relative to the folder; ILCombine with the folder's
    /// absolute list from GetCurFolder gives an absolute one.
    /// </summary>
    [PreserveSig] int Item(int iItemIndex, out IntPtr ppidl);
    [PreserveSig] int ItemCount(uint uFlags, out int pcItems);
    [PreserveSig] int Items(uint uFlags, ref Guid riid, out IntPtr ppv);
    [PreserveSig] int GetSelectionMarkedItem(out int piItem);
    [PreserveSig] int GetFocusedItem(out int piItem);
    [PreserveSig] int GetItemPosition(IntPtr pidl, out NPOINT ppt);
    [PreserveSig] int GetSpacing(out NPOINT ppt);
    [PreserveSig] int GetDefaultSpacing(out NPOINT ppt);
    [PreserveSig] int GetAutoArrange();
    [PreserveSig] int SelectItem(int iItem, uint dwFlags);
    [PreserveSig] int SelectAndPositionItems(uint cidl, IntPtr apidl, IntPtr apt, uint dwFlags);
}

/// <summary>
/// GetClassID and Initialize come from the base interfaces IPersist and IPersistFolder, so they are
/// declared first to keep the slot order.
/// </summary>
[ComImport, Guid("1AC3D9F0-175C-11D1-95BE-00609797EA4F"),
 InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
internal interface IPersistFolder2
{
    [PreserveSig] int GetClassID(out Guid pClassID);
    [PreserveSig] int Initialize(IntPtr pidl);
    [PreserveSig] int GetCurFolder(out IntPtr ppidl);
}

[ComImport, Guid("bcc18b79-ba16-442f-80c4-8a59c30c463b"),
 InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
internal interface IShellItemImageFactory
{
    /// <summary>
    /// The returned HBITMAP is a GDI object that the caller must release with DeleteObject.
    /// </summary>
    [PreserveSig] int GetImage(SIZE size, int flags, out IntPtr phbm);
}

internal static class Native
{
    /// <summary>
    /// Asks SHGetNameFromIDList for a file-system path; the returned string is allocated with
    /// CoTaskMemAlloc and must be freed by the caller.
    /// </summary>
    public const uint SIGDN_FILESYSPATH = 0x80058000;

    public const uint MONITOR_DEFAULTTONEAREST = 0x00000002;
    public const uint SWP_NOZORDER = 0x0004, SWP_NOACTIVATE = 0x0010;
    /// <summary>
    /// IDs of window attributes for DwmSetWindowAttribute, which takes the value by ref along with
    /// its size in bytes (4 for an int).
    /// </summary>
    public const int DWMWA_USE_IMMERSIVE_DARK_MODE = 20, DWMWA_WINDOW_CORNER_PREFERENCE = 33;

    /// <summary>
    /// Flags for MAPISendMail: MAPI_LOGON_UI allows a logon prompt and MAPI_DIALOG shows the mail
    /// client's compose window.
    /// </summary>
    public const int MAPI_LOGON_UI = 0x1;
    public const int MAPI_DIALOG = 0x8;

    [StructLayout(LayoutKind.Sequential)]
    public struct RECT { public int Left, Top, Right, Bottom; }
    [StructLayout(LayoutKind.Sequential)] public struct POINT { public int X, Y; }
    /// <summary>
    /// cbSize must be set to the size of this struct before GetMonitorInfo is called, or the call
    /// fails.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    public struct MONITORINFO
    {
        public int cbSize;
        public RECT rcMonitor;
        public RECT rcWork;
        public int dwFlags;
    }

    /// <summary>
    /// Without a CharSet setting the strings marshal as ANSI, matching MAPISendMail. recips and
    /// files point to unmanaged arrays whose lengths must equal recipCount and fileCount.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct MapiMessage
    {
        public int reserved;
        public string? subject;
        public string? noteText;
        public string? messageType;
        public string? dateReceived;
        public string? conversationID;
        public int flags;
        public IntPtr originator;
        public int recipCount;
        public IntPtr recips;
        public int fileCount;
        public IntPtr files;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct MapiFileDesc
    {
        public int reserved;
        public int flags;
        public int position;
        public string? pathName;
        public string? fileName;
        public IntPtr fileType;
    }

    /// <summary>
    /// The out parameter has the IShellItemImageFactory type, so riid must hold that interface's
    /// GUID; the HRESULT result must be checked before using ppv.
    /// </summary>
    [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
    public static extern int SHCreateItemFromParsingName(
        [MarshalAs(UnmanagedType.LPWStr)] string path, IntPtr pbc, ref Guid riid,
        [MarshalAs(UnmanagedType.Interface)] out IShellItemImageFactory ppv);

    [DllImport("shell32.dll")]
    public static extern int SHGetNameFromIDList(IntPtr pidl, uint sigdnName, out IntPtr ppszName);

    /// <summary>
    /// ILCombine allocates a new ID list, and the caller must release it with ILFree.
    /// </summary>
    [DllImport("shell32.dll")] public static extern IntPtr ILCombine(IntPtr pidl1, IntPtr pidl2);
    [DllImport("shell32.dll")] public static extern void ILFree(IntPtr pidl);

    [DllImport("gdi32.dll")] public static extern bool DeleteObject(IntPtr hObject);

    /// <summary>
    /// Compares strings with digit runs treated as numbers, so "img2" sorts before "img10".
    /// </summary>
    [DllImport("shlwapi.dll", CharSet = CharSet.Unicode)]
    public static extern int StrCmpLogicalW(string x, string y);

    [DllImport("user32.dll")]
    public static extern IntPtr MonitorFromWindow(IntPtr hwnd, uint flags);

    [DllImport("user32.dll", CharSet = CharSet.Auto)]
    public static extern bool GetMonitorInfo(IntPtr hMonitor, ref MONITORINFO lpmi);

    [DllImport("user32.dll")] public static extern IntPtr GetForegroundWindow();
    /// <summary>
    /// Returns the thread id and writes the owning process id to pid.
    /// </summary>
    [DllImport("user32.dll")] public static extern uint GetWindowThreadProcessId(IntPtr hwnd, out uint pid);
    [DllImport("user32.dll")] public static extern bool GetCursorPos(out POINT pt);
    [DllImport("user32.dll")] public static extern IntPtr MonitorFromPoint(POINT pt, uint flags);
    [DllImport("user32.dll")] public static extern bool GetWindowRect(IntPtr hwnd, out RECT r);
    /// <summary>
    /// With SWP_NOZORDER and SWP_NOACTIVATE the window moves or resizes without changing its
    /// z-order or taking activation.
    /// </summary>
    [DllImport("user32.dll")]
    public static extern bool SetWindowPos(IntPtr hwnd, IntPtr after, int x, int y, int cx, int cy, uint flags);
    [DllImport("dwmapi.dll")]
    public static extern int DwmSetWindowAttribute(IntPtr hwnd, int attr, ref int value, int size);

    /// <summary>
    /// ANSI entry point of Simple MAPI; it returns 0 on success and a MAPI error code otherwise.
    /// </summary>
    [DllImport("MAPI32.DLL", CharSet = CharSet.Ansi)]
    public static extern int MAPISendMail(IntPtr session, IntPtr uiParam, ref MapiMessage message, int flags, int reserved);
}
