/*
 * Finds an external image editor once, remembers it in the shared settings, and opens files with
 * it. EnsureLookup keeps a configured path that still exists; otherwise it searches registry
 * uninstall entries in three views, then fixed install folders, then the per-user app alias
 * folder, and stores the first match or empty strings. Open does nothing unless HasEditor confirms
 * that the stored file exists.
 */
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;

namespace ElroTro.Services;

public static class EditorLocator
{
    /// <summary>
    /// Ensures the editor path is filled in; scans only on the first run or when forced,
    /// and keeps an already configured editor file that still exists.
    /// </summary>
    public static void EnsureLookup(bool force = false)
    {
        var s = SettingsStore.Current;
        // Once the flag is set, later calls return at once even if the editor has since been
        // removed; force skips this check and the keep-existing check.
        if (s.EditorLookupDone && !force)
            return;
        if (!string.IsNullOrEmpty(s.EditorPath) && File.Exists(s.EditorPath) && !force)
        {
            s.EditorLookupDone = true;
            SettingsStore.Save();
            return;
        }
        var found = FindAffinity();
        // A failed search stores empty strings but still sets the flag, so the search is not
        // repeated at every start unless forced.
        s.EditorPath = found?.exe ?? "";
        s.EditorName = found?.name ?? "";
        s.EditorLookupDone = true;
        SettingsStore.Save();
    }

    public static bool HasEditor =>
        !string.IsNullOrEmpty(SettingsStore.Current.EditorPath) && File.Exists(SettingsStore.Current.EditorPath);

    public static void Open(string file)
    {
        var s = SettingsStore.Current;
        if (!HasEditor) return;
        // ArgumentList passes the file as one argument even when it contains spaces; with shell
        // execution off, the stored path must point at an executable.
        Process.Start(new ProcessStartInfo(s.EditorPath!) { UseShellExecute = false, ArgumentList = { file } });
    }

    /// <summary>Finds Affinity via the uninstall keys, then via common paths.</summary>
    private static (string exe, string name)? FindAffinity()
    {
        // Both machine-wide registry views are read because installers register under either; the
        // per-user hive comes last.
        foreach (var (hive, view) in new[]
        {
            (RegistryHive.LocalMachine, RegistryView.Registry64),
            (RegistryHive.LocalMachine, RegistryView.Registry32),
            (RegistryHive.CurrentUser, RegistryView.Default),
        })
        {
            try
            {
                using var root = RegistryKey.OpenBaseKey(hive, view);
                using var uninst = root.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Uninstall");
                if (uninst == null) continue;
                foreach (var sub in uninst.GetSubKeyNames())
                {
                    using var k = uninst.OpenSubKey(sub);
                    var name = k?.GetValue("DisplayName") as string;
                    if (name == null || !name.StartsWith("Affinity", StringComparison.OrdinalIgnoreCase))
                        continue;
                    // Display names containing either excluded word are skipped, even when they
                    // match the prefix.
                    if (name.Contains("Designer", StringComparison.OrdinalIgnoreCase) ||
                        name.Contains("Publisher", StringComparison.OrdinalIgnoreCase))
                        continue;
                    // The first entry that yields an existing exe wins; a matching name without a
                    // usable exe lets the scan continue.
                    if (ExeFromKey(k!) is { } exe) return (exe, name);
                }
            }
            catch { }
        }
        // Commonly used paths
        var pf = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
        var la = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
        var candidates = new[]
        {
            (Path.Combine(pf, "Affinity", "Affinity", "Affinity.exe"), "Affinity"),
            (Path.Combine(pf, "Affinity", "Photo 2", "Photo.exe"), "Affinity Photo 2"),
            (Path.Combine(pf, "Affinity", "Photo", "Photo.exe"), "Affinity Photo"),
            (Path.Combine(pf, "Serif", "Affinity Photo 2", "Photo.exe"), "Affinity Photo 2"),
            (Path.Combine(la, "Programs", "Affinity", "Affinity", "Affinity.exe"), "Affinity"),
            (Path.Combine(la, "Programs", "Affinity", "Photo 2", "Photo.exe"), "Affinity Photo 2"),
        };
        // Candidates are checked in the listed order, so the single-exe layout is preferred over
        // the versioned folders.
        foreach (var (exe, name) in candidates)
            if (File.Exists(exe)) return (exe, name);
        // MSIX/Store app: there is an alias in WindowsApps
        try
        {
            var dir = Path.Combine(la, "Microsoft", "WindowsApps");
            if (Directory.Exists(dir))
            {
                // Enumeration is not sorted, so when several aliases match, which one is taken
                // depends on the file system.
                var alias = Directory.EnumerateFiles(dir, "*ffinity*.exe").FirstOrDefault();
                if (alias != null) return (alias, "Affinity (Store)");
            }
        }
        catch { }
        return null;
    }

    /// <summary>Derives the exe from DisplayIcon/InstallLocation of an uninstall key.</summary>
    private static string? ExeFromKey(RegistryKey k)
    {
        var icon = (k.GetValue("DisplayIcon") as string)?.Trim('"');
        if (!string.IsNullOrEmpty(icon))
        {
            // Example: "\"C:\\App\\Photo.exe\",0" loses only its leading quote at first, is then
            // cut at the last comma, and loses the remaining quote in the second trim.
            int comma = icon.LastIndexOf(',');
            if (comma > 3) icon = icon[..comma];
            icon = icon.Trim('"');
            if (icon.EndsWith(".exe", StringComparison.OrdinalIgnoreCase) && File.Exists(icon))
                return icon;
        }
        var loc = k.GetValue("InstallLocation") as string;
        if (!string.IsNullOrEmpty(loc) && Directory.Exists(loc))
        {
            // Falls back to the install folder and tries the two exe names in this order.
            foreach (var name in new[] { "Photo.exe", "Affinity.exe" })
            {
                var exe = Path.Combine(loc, name);
                if (File.Exists(exe)) return exe;
            }
        }
        return null;
    }
}
