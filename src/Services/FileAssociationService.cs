/*
 * Registers and removes ElroTro as a per-user handler for image extensions under HKCU, reports
 * which handler currently owns an extension, and manages the COM thumbnail provider DLL that sits
 * beside the executable. Register writes an application entry, a Capabilities block linked from
 * RegisteredApplications, and one ProgID per extension; Unregister and UnregisterEverything undo
 * these. Thumbnails take two steps: InstallThumbsProvider registers the DLL through an elevated
 * regsvr32, and SetThumbsHandlers points each ThumbsExts extension at its CLSID. The
 * registry-writing methods end with SHChangeNotify, as does a successful InstallThumbsProvider, so
 * Explorer reloads associations.
 */
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;

namespace ElroTro.Services;

public static class FileAssociationService
{
    private const string AppKeyName = "ElroTro";
    /// <summary>
    /// Name of the ShellEx subkey that carries a thumbnail provider; its default value is set to
    /// either ThumbsClsid or WicThumbProvider.
    /// </summary>
    private const string ThumbHandlerKey = "{E357FCCD-A995-4576-B01F-234630154E96}";
    private const string WicThumbProvider = "{C7657C4A-9F68-40fa-A4DF-96BC08EB3551}"; // WindowsImagingThumbnailProvider
    /// <summary>CLSID des COM-Thumbnailproviders (ElroTro.Thumbs).</summary>
    public const string ThumbsClsid = "{7B1D4B2E-3C5A-4E0F-9A66-5D2F0E8C1A31}";
    /// <summary>
    /// Event ID passed to SHChangeNotify after every registry change.
    /// </summary>
    private const int SHCNE_ASSOCCHANGED = 0x08000000;

    [System.Runtime.InteropServices.DllImport("shell32.dll")]
    private static extern void SHChangeNotify(int wEventId, uint uFlags, nint dwItem1, nint dwItem2);

    /// <summary>Pfad der COM-Provider-DLL neben der Anwendung (das COM-Host-Shim).</summary>
    public static string ThumbsDllPath =>
        System.IO.Path.Combine(AppContext.BaseDirectory, "ElroTro.Thumbs.comhost.dll");

    public static bool ThumbsDllAvailable => File.Exists(ThumbsDllPath);

    /// <summary>
    /// Probes HKCR for the CLSID key, and any access error counts as not installed. Register relies
    /// on this check to pick a provider.
    /// </summary>
    public static bool ThumbsProviderInstalled()
    {
        try
        {
            using var k = Registry.ClassesRoot.OpenSubKey($@"CLSID\{ThumbsClsid}");
            return k != null;
        }
        catch { return false; }
    }

    /// <summary>Startet regsvr32 als Admin, um den Thumbnail-Provider zu registrieren bzw. zu entfernen.</summary>
    public static string? InstallThumbsProvider(bool install)
    {
        // A null return means success; every failure path returns a message instead.
        if (!ThumbsDllAvailable)
            return Loc.T("ElroTro.Thumbs.comhost.dll wurde neben der Anwendung nicht gefunden (Projekt ElroTro.Thumbs mitbauen).");
        try
        {
            // /s suppresses regsvr32's dialogs and /u unregisters, while the quotes keep a path
            // with spaces intact. The runas verb, which needs UseShellExecute, raises the UAC
            // prompt; declining it makes Process.Start throw, and the catch returns that message.
            var psi = new ProcessStartInfo("regsvr32.exe",
                (install ? "/s " : "/s /u ") + "\"" + ThumbsDllPath + "\"")
            { UseShellExecute = true, Verb = "runas" };
            using var p = Process.Start(psi);
            // Waits at most 30 seconds; if regsvr32 is still running by then, reading ExitCode
            // throws and the catch returns that exception's message.
            p?.WaitForExit(30_000);
            if (p != null && p.ExitCode != 0) return $"regsvr32 meldete Fehlercode {p.ExitCode}.";
            SHChangeNotify(SHCNE_ASSOCCHANGED, 0, 0, 0);
            return null;
        }
        catch (Exception ex) { return ex.Message; }
    }

    /// <summary>HKCU: für alle Formate aus <see cref="ThumbsExts"/> die ElroTro-DLL als Handler eintragen bzw. entfernen.</summary>
    public static void SetThumbsHandlers(bool enable)
    {
        foreach (var ext in ThumbsExts)
        {
            var key = $@"Software\Classes\SystemFileAssociations\.{ext}\ShellEx\{ThumbHandlerKey}";
            try
            {
                if (enable)
                {
                    // SystemFileAssociations entries apply per extension whatever ProgID is its
                    // default, so thumbnails appear even when another app owns the type.
                    using var k = Registry.CurrentUser.CreateSubKey(key)!;
                    k.SetValue("", ThumbsClsid);
                }
                else
                {
                    Registry.CurrentUser.DeleteSubKeyTree(
                        $@"Software\Classes\SystemFileAssociations\.{ext}\ShellEx\{ThumbHandlerKey}", false);
                }
            }
            catch { /* read-only hive */ }
        }
        SHChangeNotify(SHCNE_ASSOCCHANGED, 0, 0, 0);
    }
    // Formate, deren Thumbnails der ElroTro.Thumbs-COM-Provider liefert
    public static readonly string[] ThumbsExts = { "psd", "afphoto", "af", "ao", "eps",
        "orf","raf","arw","nef","cr3","cr2","crw","rw2","pef","x3f","dng","raw","3fr","ari","dcr","drf",
        "erf","gpr","iiq","k25","kdc","mdc","mef","mrw","nrw","pxn","rwl","sr2","srf","srw" };

    private static string ExePath => Environment.ProcessPath ?? "ElroTro.exe";

    /// <summary>
    /// Normalises ".JPG", "jpg" and "Jpg" to "ElroTro.jpg", so every caller can pass either
    /// form.
    /// </summary>
    public static string ProgId(string ext) => "ElroTro." + ext.TrimStart('.').ToLowerInvariant();

    /// <summary>Registriert die Dateiendungen für den aktuellen Benutzer (HKCU) – ohne Adminrechte.</summary>
    public static void Register(IEnumerable<string> extensions, bool claimUnassigned = false)
    {
        // Trims, lowercases and dedupes, so [".JPG", "jpg"] becomes ["jpg"] and yields one ProgID,
        // ElroTro.jpg.
        var exts = extensions.Select(e => e.TrimStart('.').ToLowerInvariant()).Distinct().ToList();
        string exe = ExePath;
        string command = $"\"{exe}\" \"%1\"";

        // 1) Anwendungsregistrierung – sie erscheint in „Standard-Apps → Apps auswählen“
        using (var app = Registry.CurrentUser.CreateSubKey($@"Software\Classes\Applications\{Path.GetFileName(exe)}")!)
        {
            app.SetValue("FriendlyAppName", AppKeyName);
            using (var cmd = app.CreateSubKey(@"shell\open\command")!)
                cmd.SetValue("", command);
            using (var supported = app.CreateSubKey("SupportedTypes")!)
                foreach (var e in exts) supported.SetValue("." + e, "");
        }

        // 2) App-Capabilities – damit ElroTro als möglicher Standard geführt wird
        using (var cap = Registry.CurrentUser.CreateSubKey($@"Software\{AppKeyName}\Capabilities")!)
        {
            cap.SetValue("ApplicationName", AppKeyName);
            cap.SetValue("ApplicationDescription", "Schneller, moderner Fotoviewer");
            using (var fa = cap.CreateSubKey("FileAssociations")!)
                foreach (var e in exts) fa.SetValue("." + e, ProgId(e));
        }
        using (var reg = Registry.CurrentUser.CreateSubKey(@"Software\RegisteredApplications")!)
            reg.SetValue(AppKeyName, $@"Software\{AppKeyName}\Capabilities");

        // 3) ProgIDs + Zuordnung zur Erweiterung
        foreach (var e in exts)
        {
            // Exact lookup on the normalised extension. On a miss, info is null: "xyz" gets the
            // name "XYZ-Datei", and because null is not Video it still receives a thumbnail
            // handler.
            var info = FormatCatalog.Formats.FirstOrDefault(f => f.Ext == e);
            using (var prog = Registry.CurrentUser.CreateSubKey($@"Software\Classes\{ProgId(e)}")!)
            {
                prog.SetValue("", (info?.DisplayName ?? e.ToUpperInvariant()) + "-Datei");
                using (var icon = prog.CreateSubKey("DefaultIcon")!) icon.SetValue("", $"\"{exe}\",0");
                using (var cmd = prog.CreateSubKey(@"shell\open\command")!) cmd.SetValue("", command);
                using (var open = prog.CreateSubKey(@"shell\open")!) open.SetValue("FriendlyAppName", AppKeyName);
                // The own provider is chosen only if the extension is in ThumbsExts and its CLSID
                // is registered at this moment; otherwise the WIC provider is written. The value
                // is fixed here, so installing the provider afterwards changes nothing until
                // Register runs again.
                if (info?.Kind != FormatKind.Video)  // Thumbnail-Handler nur für Bilder
                    using (var shellEx = prog.CreateSubKey($@"ShellEx\{ThumbHandlerKey}")!)
                        shellEx.SetValue("", ThumbsExts.Contains(e) && ThumbsProviderInstalled()
                            ? ThumbsClsid         // unser COM-Provider
                            : WicThumbProvider);  // Windows-Imaging-Thumbnailprovider (für Endungen mit Codec)
            }
            // Öffnen anbieten, ohne die bestehende Zuordnung zu ändern
            using (var owp = Registry.CurrentUser.CreateSubKey($@"Software\Classes\.{e}\OpenWithProgids")!)
                owp.SetValue(ProgId(e), Array.Empty<byte>(), RegistryValueKind.None);

            // Nur wenn explizit gewünscht: für bisher nicht zugeordnete Typen Standardprogramm setzen
            if (claimUnassigned && string.IsNullOrEmpty(CurrentProgId(e)))
                using (var assoc = Registry.CurrentUser.CreateSubKey($@"Software\Classes\.{e}")!)
                    assoc.SetValue("", ProgId(e));
        }
        // Sent once after the loop. With claimUnassigned, a default was set only where
        // CurrentProgId returned null or empty, so an existing UserChoice or HKCR default is left
        // as it was.
        SHChangeNotify(SHCNE_ASSOCCHANGED, 0, 0, 0);
    }

    /// <summary>
    /// Each step has its own try, so a failure in one does not stop the others for that extension
    /// or for the following ones.
    /// </summary>
    public static void Unregister(IEnumerable<string> extensions)
    {
        foreach (var raw in extensions)
        {
            var e = raw.TrimStart('.').ToLowerInvariant();
            try { Registry.CurrentUser.DeleteSubKeyTree($@"Software\Classes\{ProgId(e)}", false); } catch { }
            try
            {
                using var assoc = Registry.CurrentUser.OpenSubKey($@"Software\Classes\.{e}", true);
                // Clears the extension's default to an empty string only when it still names this
                // app's ProgID; another app's default stays, and so does the .ext key itself.
                if (string.Equals(assoc?.GetValue("") as string, ProgId(e), StringComparison.OrdinalIgnoreCase))
                    assoc!.SetValue("", "");
            }
            catch { }
            // Removes only this app's value, from OpenWithProgids here and from the Capabilities
            // list below; entries of other apps remain.
            try { using var owp = Registry.CurrentUser.OpenSubKey($@"Software\Classes\.{e}\OpenWithProgids", true); owp?.DeleteValue(ProgId(e), false); } catch { }
            try { using var fa = Registry.CurrentUser.OpenSubKey($@"Software\{AppKeyName}\Capabilities\FileAssociations", true); fa?.DeleteValue("." + e, false); } catch { }
        }
        SHChangeNotify(SHCNE_ASSOCCHANGED, 0, 0, 0);
    }

    public static void UnregisterEverything()
    {
        // Covers every catalog extension, registered or not, since Unregister tolerates absent
        // keys; it then removes the app-wide keys from steps 1 and 2 of Register.
        Unregister(FormatCatalog.Formats.Select(f => f.Ext));
        try { Registry.CurrentUser.DeleteSubKeyTree($@"Software\{AppKeyName}", false); } catch { }
        try { using var reg = Registry.CurrentUser.OpenSubKey(@"Software\RegisteredApplications", true); reg?.DeleteValue(AppKeyName, false); } catch { }
        try { Registry.CurrentUser.DeleteSubKeyTree($@"Software\Classes\Applications\{Path.GetFileName(ExePath)}", false); } catch { }
        SHChangeNotify(SHCNE_ASSOCCHANGED, 0, 0, 0);
    }

    /// <summary>
    /// True when the extension's OpenWithProgids holds this app's value name, compared ignoring
    /// case; because ProgId normalises, ".PNG" and "png" give the same answer.
    /// </summary>
    public static bool IsRegistered(string ext)
    {
        try
        {
            using var k = Registry.CurrentUser.OpenSubKey($@"Software\Classes\.{ext.TrimStart('.')}\OpenWithProgids");
            return k != null && k.GetValueNames().Contains(ProgId(ext), StringComparer.OrdinalIgnoreCase);
        }
        catch { return false; }
    }

    /// <summary>Aktueller Standard-Handler der Endung: zuerst die UserChoice, sonst HKCR.</summary>
    public static string? CurrentProgId(string ext)
    {
        ext = "." + ext.TrimStart('.');
        try
        {
            using var uc = Registry.CurrentUser.OpenSubKey(
                $@"Software\Microsoft\Windows\CurrentVersion\Explorer\FileExts\{ext}\UserChoice");
            // UserChoice holds the pick made in Open with or Default Apps and wins over the class
            // default; an empty value falls through to HKCR.
            var progId = uc?.GetValue("ProgId") as string;
            if (!string.IsNullOrEmpty(progId)) return progId;
        }
        catch { }
        try
        {
            using var cls = Registry.ClassesRoot.OpenSubKey(ext);
            return cls?.GetValue("") as string;
        }
        catch { return null; }
    }

    /// <summary>
    /// Matches on the prefix, so any ElroTro ProgID counts, including the one for a different
    /// extension.
    /// </summary>
    public static bool IsDefault(string ext) =>
        CurrentProgId(ext)?.StartsWith("ElroTro.", StringComparison.OrdinalIgnoreCase) ?? false;

    public static string DescribeCurrent(string ext)
    {
        var progId = CurrentProgId(ext);
        // Yields the app name for any ElroTro ProgID; otherwise it gives the ProgID's default
        // value from HKCR, or the raw ProgID when that value is blank or missing.
        if (string.IsNullOrEmpty(progId)) return Loc.T("– nicht zugeordnet –");
        if (progId.StartsWith("ElroTro.", StringComparison.OrdinalIgnoreCase)) return AppKeyName;
        try
        {
            using var k = Registry.ClassesRoot.OpenSubKey(progId);
            var name = k?.GetValue("") as string;
            if (!string.IsNullOrWhiteSpace(name)) return name;
        }
        catch { }
        return progId;
    }

    public static string PreviewHint(string ext)
    {
        // Compares Ext exactly, without trimming dots or lowering case, so the argument must match
        // the catalog's spelling; a Raw match wins before the switch.
        var info = FormatCatalog.Formats.FirstOrDefault(f => f.Ext == ext);
        if (info?.Kind == FormatKind.Raw) return Loc.T("Vorschau über „RAW-Bilderweiterung“");
        // Unlisted extensions fall back on their kind; a kind outside the four listed, or an
        // uncatalogued extension, yields an empty string.
        return ext switch
        {
            "jpg" or "jpeg" or "jpe" or "jfif" or "png" or "bmp" or "gif" or "tif" or "tiff" or "ico"
                => Loc.T("Windows-Vorschau integriert"),
            "webp" or "heic" or "heif" or "avif" or "jxl"
                => Loc.T("Vorschau über Windows-Codec (Store-Erweiterung)"),
            "webm" => Loc.T("Videovorschau (Windows-Codec)"),
            _ => info?.Kind is FormatKind.Vector or FormatKind.Video or FormatKind.Raw or FormatKind.Other
                ? Loc.T("Keine Windows-Vorschau ohne Zusatz-Handler (Symbol)")
                : "",
        };
    }

    public static void OpenDefaultAppsSettings()
    {
        try
        {
            // registeredAppUser targets this app's Default Apps entry; if that launch throws, the
            // generic page is tried, and a second failure is ignored.
            Process.Start(new ProcessStartInfo("ms-settings:defaultapps?registeredAppUser=ElroTro") { UseShellExecute = true });
        }
        catch
        {
            try { Process.Start(new ProcessStartInfo("ms-settings:defaultapps") { UseShellExecute = true }); } catch { }
        }
    }

    /// <summary>Öffnet den „Öffnen mit“-Dialog von Windows anhand einer leeren Beispieldatei.</summary>
    public static void OpenWithDialog(string ext)
    {
        // The dialog needs an existing file of the type, so an empty sample is created once in a
        // per-app temp folder and reused by later calls for the same extension.
        string dir = Path.Combine(Path.GetTempPath(), AppKeyName);
        Directory.CreateDirectory(dir);
        string sample = Path.Combine(dir, "beispiel." + ext.TrimStart('.'));
        if (!File.Exists(sample)) File.WriteAllBytes(sample, Array.Empty<byte>());
        Process.Start(new ProcessStartInfo("rundll32.exe", "shell32.dll,OpenAs_RunDLL " + sample) { UseShellExecute = true })?.Dispose();
    }
}
