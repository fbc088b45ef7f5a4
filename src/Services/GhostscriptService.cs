using System.Diagnostics;
using System.IO;
using Microsoft.Win32;

namespace ElroTro.Services;

// Ghostscript ist eine optionale Zusatz-Installation (winget-ID ArtifexSoftware.GhostScript)
// für EPS/PS/PDF. Ohne eingebaute Verteiler-Lizenzen aktivieren wir NIE stillschweigend
// ein Nachladen aus dem Netz — der Nutzer bestätigt die Installation explizit.
public static class GhostscriptService
{
    // Vendor-Download-Seite — Fallback, falls winget nicht vorhanden ist.
    public const string DownloadUrl =
        "https://ghostscript.com/releases/gsdnld.html";

    public static bool IsInstalled()
    {
        try
        {
            // Any of these key names under HKLM counts, but only if it has at least one subkey. An
            // empty leftover key is not taken as an installation.
            var keyPaths = new[]
            {
                @"SOFTWARE\GPL Ghostscript",
                @"SOFTWARE\Artifex Ghostscript",
                @"SOFTWARE\AFPL Ghostscript",
            };
            foreach (var keyPath in keyPaths)
            {
                // Both registry views are checked, so 32- and 64-bit installs are found regardless
                // of this process's bitness.
                foreach (var view in new[] { RegistryView.Registry64, RegistryView.Registry32 })
                {
                    using var hk = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, view);
                    using var gs = hk.OpenSubKey(keyPath);
                    if (gs is not null && gs.GetSubKeyNames().Length > 0)
                        return true;
                }
            }

            // Installer ohne PATH-Eintrag (Portable-Modus) legt die Binaries nur
            // unter Program Files ab — den Dateisystem-Fallback immer mitprüfen.
            var roots = new[]
            {
                Environment.GetEnvironmentVariable("ProgramFiles"),
                Environment.GetEnvironmentVariable("ProgramW6432"),
            };
            // On a 64-bit OS both variables can point to the same folder, which is then scanned
            // twice. That is harmless, since the first hit returns.
            foreach (var root in roots)
            {
                if (string.IsNullOrEmpty(root)) continue;
                var gsDir = Path.Combine(root, "gs");
                if (!Directory.Exists(gsDir)) continue;
                // The search is recursive because the executable sits below a version-named folder
                // under gs. Only the 64-bit console binary counts.
                if (Directory.EnumerateFiles(gsDir, "gswin64c.exe", SearchOption.AllDirectories).Any()) return true;
            }
        }
        catch
        {
            // kein Fenster hartmachen — im Zweifel "nicht installiert" melden
        }
        // Any failure in the registry or file system probes falls through to here and reports "not
        // installed", so a probe error never surfaces to the caller.
        return false;
    }

    /// <summary>Installiert Ghostscript im Hintergrund via winget.</summary>
    public static async Task<string?> InstallAsync()
    {
        // Moved to the thread pool because WaitForExit blocks for up to ten minutes.
        return await Task.Run(() =>
        {
            try
            {
                // UseShellExecute lets winget show its own console and any elevation prompt. For
                // that reason no output is redirected.
                var psi = new ProcessStartInfo("winget.exe",
                    $"install --id ArtifexSoftware.GhostScript -e --accept-package-agreements --accept-source-agreements")
                {
                    UseShellExecute = true,
                };
                using var p = Process.Start(psi);
                if (p is null) return Loc.T("winget konnte nicht gestartet werden.");
                // Waits at most 600 000 ms, which is 10 minutes. If winget is still running after
                // that, success is judged by IsInstalled alone.
                p.WaitForExit(600_000);
                // Success is decided by detection, not by the exit code, so an install that
                // succeeds but is not detected still reports a failure. Reading ExitCode throws if
                // the process has not exited, and the catch then reports it as the error text.
                return IsInstalled() ? null : $"Installation nicht abgeschlossen (Exitcode {p.ExitCode}).";
            }
            catch (Exception ex)
            {
                return Loc.T("winget nicht verfügbar: ") + ex.Message;
            }
        });
    }
}
