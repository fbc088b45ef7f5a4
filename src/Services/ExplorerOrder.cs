/*
 * Asks the Shell Windows COM object for each open shell window and, for the first whose folder
 * view shows the given directory and yields at least one path, returns the full paths of its items
 * in the view's own order. Each view's folder is fetched via IPersistFolder2, turned into a path
 * by PidlToPath and compared case-insensitively with directory, ignoring a trailing separator.
 * Item ID lists are joined to the folder's with ILCombine before conversion, and each ID list and
 * string received from the shell is freed after use. Any COM failure leads to null.
 */
using System.IO;
using System.Runtime.InteropServices;

namespace ElroTro.Services;

/// <summary>
/// Sortierung/Filterung "wie der Explorer aktuell zeigt": liest über die Shell die aktive
/// Explorer-Ansicht des Ordners (IFolderView::GetFolder nach IPersistFolder2) und enumeriert
/// die Ansicht – bereits vom Explorer sortiert/gefiltert.
/// </summary>
internal static class ExplorerOrder
{
    const uint SVGIO_ALLVIEW = 2;
    const uint SIGDN_FILESYSPATH = 0x80058000;

    static readonly Guid IID_IPersistFolder2 =
        new("1AC3D9F0-175C-11D1-95BE-00609797EA4F");
    static readonly Guid CLSID_ShellWindows =
        new("9BA05972-F6A8-11CF-A442-00A0C90A8F39");

    /// <summary>
    /// Liefert die Pfade der Dateien im Ordner so, wie der Explorer sie aktuell anzeigt
    /// (Sortierung und eventuelle Namensfilter aus der aktiven Ansicht). Null, wenn keine
    /// Explorer-Ansicht zum Ordner offen ist.
    /// </summary>
    public static System.Collections.Generic.List<string>? TryGetOrder(string directory)
    {
        try
        {
            Type? shellWindows = Type.GetTypeFromCLSID(CLSID_ShellWindows);
            if (shellWindows == null) return null;
            // Late binding through dynamic reaches Count, Item and Document on the collection
            // without interop types.
            dynamic windows = Activator.CreateInstance(shellWindows)!;
            if (windows == null) return null;
            int n = windows.Count;
            for (int i = 0; i < n; i++)
            {
                try
                {
                    dynamic item = windows.Item(i);
                    if (item == null) continue;
                    if (item.Document is not IFolderView fv) continue;

                    Guid iid = IID_IPersistFolder2;
                    // A nonzero HRESULT or a returned object without IPersistFolder2 skips this
                    // window.
                    if (fv.GetFolder(ref iid, out object pfObj) != 0 || pfObj is not IPersistFolder2 pf)
                        continue;
                    if (pf.GetCurFolder(out nint folderPidl) != 0 || folderPidl == 0) continue;

                    try
                    {
                        string? curPath = PidlToPath(folderPidl);
                        if (curPath == null || !string.Equals(
                                Path.TrimEndingDirectorySeparator(curPath),
                                Path.TrimEndingDirectorySeparator(directory),
                                StringComparison.OrdinalIgnoreCase))
                            continue;

                        // SVGIO_ALLVIEW counts all items in the view, not only the selection.
                        if (fv.ItemCount(SVGIO_ALLVIEW, out int count) != 0) continue;
                        var result = new System.Collections.Generic.List<string>(count);
                        for (int k = 0; k < count; k++)
                        {
                            // Items that fail are skipped, so the remaining paths keep their view
                            // order.
                            if (fv.Item(k, out nint itemPidl) != 0 || itemPidl == 0) continue;
                            nint full = Native.ILCombine(folderPidl, itemPidl);
                            try
                            {
                                string? path = PidlToPath(full);
                                if (path != null) result.Add(path);
                            }
                            finally
                            {
                                // ILCombine allocates a new list, freed with ILFree, while the
                                // item list from Item is freed with FreeCoTaskMem.
                                if (full != 0) Native.ILFree(full);
                                Marshal.FreeCoTaskMem(itemPidl);
                            }
                        }
                        // An empty result moves on to the next window instead of returning.
                        if (result.Count > 0) return result;
                    }
                    finally
                    {
                        Marshal.FreeCoTaskMem(folderPidl);
                    }
                }
                catch { /* nächste offene Explorer-Ansicht versuchen */ }
            }
        }
        catch { /* COM nicht verfügbar: Fallback */ }
        return null;
    }

    static string? PidlToPath(nint pidl)
    {
        // Items without a file-system path give a nonzero result or no string, and null is
        // returned; otherwise the string is copied and the shell's buffer freed.
        if (Native.SHGetNameFromIDList(pidl, SIGDN_FILESYSPATH, out nint psz) != 0 || psz == 0)
            return null;
        try { return Marshal.PtrToStringUni(psz); }
        finally { Marshal.FreeCoTaskMem(psz); }
    }
}
