/*
 * Handles the process's command-line entry point. Registration and unregistration switches run
 * through FileAssociationService and exit before any settings, localisation or window exist.
 * Otherwise the first argument without a "--" prefix becomes the start path, and a second launch
 * hands that path to the already running instance and quits. Only the primary instance goes on to
 * load settings, wire the SFTP host-key prompts, show the main window and listen for paths sent by
 * later launches.
 */
using System.Linq;
using System.Windows;
using ElroTro.Services;

namespace ElroTro;

public partial class App : Application
{
    protected override void OnStartup(StartupEventArgs e)
    {
        base.OnStartup(e);

        // Kommandos OHNE UI, OHNE Settings: Shell-Verben "Register for all
        // formats" / "Keep free formats".
        string[] args = e.Args;
        // Checked before the prefixed form; "--register-all" does not start with "--register=", so
        // the two never overlap. The extensions come from catalog entries flagged InAssociations.
        if (args.Contains("--register-all", StringComparer.OrdinalIgnoreCase))
        {
            FileAssociationService.Register(
                FormatCatalog.Formats.Where(f => f.InAssociations).Select(f => f.Ext),
                args.Contains("--claim-free", StringComparer.OrdinalIgnoreCase));
            Shutdown();
            return;
        }
        // The list after "=" is split on commas with empty and whitespace entries dropped, so
        // "--register=jpg, png,,gif" yields jpg, png and gif. "--claim-free" is read the same way
        // as for --register-all.
        string? prefixed = args.FirstOrDefault(x => x.StartsWith("--register=", StringComparison.OrdinalIgnoreCase));
        if (prefixed != null)
        {
            FileAssociationService.Register(
                prefixed["--register=".Length..].Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries),
                args.Contains("--claim-free", StringComparer.OrdinalIgnoreCase));
            Shutdown();
            return;
        }
        // --thumbs-handlers / --unregister-all: Handler für Windows-Miniaturansichten
        // ein- bzw. ausschalten.
        if (args.Contains("--thumbs-handlers", StringComparer.OrdinalIgnoreCase))
        {
            FileAssociationService.SetThumbsHandlers(true);
            Shutdown();
            return;
        }
        if (args.Contains("--unregister-all", StringComparer.OrdinalIgnoreCase))
        {
            // Thumbnail handlers are switched off before all remaining associations are removed.
            FileAssociationService.SetThumbsHandlers(false);
            FileAssociationService.UnregisterEverything();
            Shutdown();
            return;
        }

        // Null when every argument is a switch. Used both for the hand-off below and as the main
        // window's start path.
        string? startPath = args.FirstOrDefault(x => !x.StartsWith("--", StringComparison.Ordinal));

        // Zweitaufruf (Doppelklick auf ein Bild im Explorer): Datei an die
        // laufende Instanz übergeben und wieder schließen.
        if (!args.Contains("--associations",
            StringComparer.OrdinalIgnoreCase) && !SingleInstance.BecomePrimary()
            && SingleInstance.SendToPrimary(startPath))
        { Shutdown(); return; }

        // Hooked only after the command branches, so failures in those paths are not reported
        // through this dialog.
        DispatcherUnhandledException += OnUnhandled;
        // Settings must be loaded before the language, render mode, editor lookup and OpenCL flag
        // below read them.
        SettingsStore.Load();
        Loc.Init(SettingsStore.Current.UiLanguage);
        // A process-wide switch, set before the first window is created at the end of this method.
        if (!SettingsStore.Current.HardwareAcceleration)
            System.Windows.Media.RenderOptions.ProcessRenderMode = System.Windows.Interop.RenderMode.SoftwareOnly;
        EditorLocator.EnsureLookup(false);
        // Any exception while toggling OpenCL is swallowed and the previous state stays.
        try { ImageMagick.OpenCL.IsEnabled = SettingsStore.Current.UseOpenCl; }
        catch { /* OpenCL nicht verfügbar */ }

        // SFTP-Hostkey-Sicherheit ohne GUI-Referenz im Services-Projekt.
        TransferService.ConfirmNewHostKey = (host, keyType, fp) =>
            Current.Dispatcher.Invoke(() =>
                System.Windows.MessageBox.Show(
                    Loc.F("Unbekannter SFTP-Server\n\n{0}\nSchlüsseltyp: {1}\nFingerprint (SHA256): {2}\n\n" +
                        "Diesem Server vertrauen und den Schlüssel merken?", host, keyType, fp),
                    Loc.T("SFTP – Hostkey prüfen"),
                    MessageBoxButton.YesNo, MessageBoxImage.Warning)
                == MessageBoxResult.Yes);
        // Both host-key callbacks run on the UI thread through Dispatcher.Invoke and block the
        // calling transfer until the box is closed. The new-key callback above reports trust only
        // for Yes; this one just informs and returns nothing.
        TransferService.HostKeyChanged = (host, keyType, fp) =>
            Current.Dispatcher.Invoke(() =>
                System.Windows.MessageBox.Show(
                    Loc.F("WARNUNG: Der Hostkey von {0} hat sich geändert!\n\nNeuer Fingerprint (SHA256): {1}\n\n" +
                        "Die Verbindung wurde abgelehnt (möglicher Man-in-the-Middle-Angriff). ", host, fp)
                    + Loc.T("Ist der Serverwechsel beabsichtigt, den Eintrag unter %AppData%\\ElroTro\\settings.json (PinnedHostKeys) löschen."),
                    Loc.T("SFTP – Hostkey geändert"),
                    MessageBoxButton.OK, MessageBoxImage.Error));

        var main = new MainWindow(startPath);
        if (args.Contains("--associations", StringComparer.OrdinalIgnoreCase))
            main.Loaded += (_, _) => new Dialogs.AssociationsWindow { Owner = main }.ShowDialog();
        // Set explicitly so the server callback below finds it through Current.MainWindow.
        MainWindow = main;
        main.Show();

        // Laufende Instanz: gehen Datei-Öffnungen (Explorer) ein, wird das
        // vorhandene Fenster "voraus" geholt statt ein zweites zu starten.
        SingleInstance.StartServer(p =>
            Current.Dispatcher.InvokeAsync(async () =>
            {
                // Each path from a later launch is queued onto the dispatcher; the type test skips
                // it if the main window is no longer a MainWindow.
                if (Current.MainWindow is MainWindow m) await m.OpenExternalAsync(p);
            }));
    }

    /// <summary>
    /// Shows the message of the exception and of every inner exception, one per line with an arrow.
    /// An outer "A" wrapping "B" displays "A\n→ B".
    /// </summary>
    private void OnUnhandled(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
    {
        var ex = e.Exception;
        var sb = new System.Text.StringBuilder(ex.Message);
        for (var i = ex.InnerException; i != null; i = i.InnerException)
            sb.Append("\n→ ").Append(i.Message);
        System.Windows.MessageBox.Show(sb.ToString(),
            Loc.T("ElroTro – unerwarteter Fehler"), MessageBoxButton.OK, MessageBoxImage.Error);
        // Marking it handled stops WPF from ending the process after the dialog.
        e.Handled = true; // App soll weiterlaufen
    }
}
