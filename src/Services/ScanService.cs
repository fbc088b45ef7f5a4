using System.IO;
using System.Runtime.InteropServices;

namespace ElroTro.Services;

/// <summary>
/// Scannt über WIA (Windows Image Acquisition) direkt aus ElroTro heraus.
/// Funktioniert mit jedem Scanner oder Multifunktionsgerät, das einen WIA-Treiber hat.
/// </summary>
public static class ScanService
{
    private const int ScannerDeviceType = 1;
    private const int ColorIntent = 1;
    /// <summary>Höchste Scanqualität, entspricht "Qualität maximieren" im WIA-Dialog.</summary>
    private const int MaximizeQuality = 128 * 1024;
    private const string FormatPng = "{B96B3CAF-0728-11D3-9D7B-0000F81EF32E}";

    /// <returns>Pfad der gescannten Datei, oder null bei Abbruch.</returns>
    public static string? Acquire()
    {
        Type wia = Type.GetTypeFromProgID("WIA.CommonDialog")
            ?? throw new InvalidOperationException(Loc.T("Windows Image Acquisition (WIA) ist nicht verfügbar."));

        // den WIA-Scandialog von Windows anzeigen
        dynamic dialog = Activator.CreateInstance(wia)!;
        dynamic? image;
        try
        {
            image = dialog.ShowAcquireImage(
                ScannerDeviceType,
                ColorIntent,
                MaximizeQuality,
                FormatPng,
                false,
                true,
                false);
        }
        catch (COMException ex) when (ex.HResult == -2145320939)
        {
            // This HRESULT is what the WIA dialog reports when no scanner device is present; other
            // COM errors propagate unchanged.
            throw new InvalidOperationException(Loc.T("Es wurde kein Scanner gefunden."));
        }

        // The dialog returns null when the user cancels.
        if (image == null) return null;

        string dir = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyPictures),
                                  "ElroTro Scans");
        Directory.CreateDirectory(dir);

        // Second-resolution timestamp; two scans saved within one second would produce the same
        // name.
        string path = Path.Combine(dir, $"Scan_{System.DateTime.Now:yyyyMMdd_HHmmss}.png");
        // The transfer format was requested as PNG, so the .png extension matches the file
        // content.
        image.SaveFile(path);
        return path;
    }
}
