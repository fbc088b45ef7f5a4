/*
 * Lets the user choose image extensions, register or unregister the application as a handler for
 * them, and install or remove the Explorer thumbnail provider. Rows come from FormatCatalog
 * entries marked for associations. Each row shows the current handler as reported by
 * FileAssociationService, and a tick plus the accent brush mark extensions where this program is
 * already the default. Reload rebuilds every row after each change but carries over the ticked
 * extensions, so selections survive a register or unregister. The window only gathers selections
 * and reports results in LblStatus; FileAssociationService makes the actual system changes.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using ElroTro.Services;

namespace ElroTro.Dialogs;

/// <summary>Eine Zeile der Tabelle.</summary>
public sealed class AssocRow : INotifyPropertyChanged
{
    public string Ext { get; init; } = "";
    public string Label { get; init; } = "";
    public string Current { get; set; } = "";
    public Brush CurrentBrush { get; set; } = Brushes.Gray;
    public string Hint { get; init; } = "";

    private bool _selected;
    /// <summary>
    /// Only this property raises PropertyChanged, so the bulk select buttons update checkboxes
    /// live. The other values are fixed per row and are replaced wholesale by Reload.
    /// </summary>
    public bool Selected
    {
        get => _selected;
        set { _selected = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Selected))); }
    }

    public event PropertyChangedEventHandler? PropertyChanged;
}

public partial class AssociationsWindow : Window
{
    private List<AssocRow> _rows = new();
    public AssociationsWindow()
    {
        InitializeComponent();
        Loc.Apply(this);
        Reload();
    }

    private void Reload()
    {
        // Captures the ticked extensions before the rows are replaced. On the first call _rows is
        // still empty, so nothing starts ticked.
        var selected = _rows.Where(r => r.Selected).Select(r => r.Ext).ToHashSet();
        // The "jpe" entry is skipped even when marked for associations, so it never gets a row of
        // its own.
        _rows = FormatCatalog.Formats
            .Where(f => f.Ext != "jpe" && f.InAssociations)
            .Select(f =>
            {
                // Queried once per row and reused for both the tick suffix and the brush choice.
                var isLux = FileAssociationService.IsDefault(f.Ext);
                return new AssocRow
                {
                    Ext = f.Ext,
                    Label = "." + f.Ext + "   " + f.DisplayName,
                    Current = FileAssociationService.DescribeCurrent(f.Ext) + (isLux ? "  ✔" : ""),
                    CurrentBrush = isLux ? (Brush)FindResource("AccentHiBrush") : (Brush)FindResource("TextBrush"),
                    Hint = FileAssociationService.PreviewHint(f.Ext),
                    Selected = selected.Contains(f.Ext)
                };
            }).ToList();
        // A new list is assigned each time, so the control binds to fresh rows rather than
        // updating the old ones.
        Rows.ItemsSource = _rows;
    }

    /// <summary>
    /// Evaluated lazily. The handlers take a snapshot with ToList before Reload swaps _rows.
    /// </summary>
    private IEnumerable<string> Selected => _rows.Where(r => r.Selected).Select(r => r.Ext);

    private void OnSelectAll(object sender, RoutedEventArgs e) { foreach (var r in _rows) r.Selected = true; }
    private void OnSelectNone(object sender, RoutedEventArgs e) { foreach (var r in _rows) r.Selected = false; }
    /// <summary>
    /// Ticks only extensions for which the program is not yet the default and unticks the rest.
    /// </summary>
    private void OnSelectOthers(object sender, RoutedEventArgs e) { foreach (var r in _rows) r.Selected = !FileAssociationService.IsDefault(r.Ext); }

    private void OnRegister(object sender, RoutedEventArgs e)
    {
        var list = Selected.ToList();
        if (list.Count == 0) { LblStatus.Text = Loc.T("Bitte mindestens ein Format auswählen."); return; }
        try
        {
            // After registering, the settings page is opened because the status text asks the user
            // to pick the default there.
            FileAssociationService.Register(list, claimUnassigned: false);
            Reload();
            LblStatus.Text = Loc.F("{0} Format(e) registriert. Windows-Einstellungen werden geöffnet – dort „ElroTro“ als Standard für die gewünschten Typen wählen.", list.Count);
            FileAssociationService.OpenDefaultAppsSettings();
        }
        catch (Exception ex) { LblStatus.Text = Loc.T("Fehler: ") + ex.Message; }
    }

    private void OnUnregister(object sender, RoutedEventArgs e)
    {
        var list = Selected.ToList();
        if (list.Count == 0) { LblStatus.Text = Loc.T("Bitte mindestens ein Format auswählen."); return; }
        FileAssociationService.Unregister(list);
        Reload();
        LblStatus.Text = Loc.T("Registrierung entfernt. Wurde ElroTro als Standard genutzt, fällt Windows auf das vorherige Programm zurück.");
    }

    private void OnThumbs(object sender, RoutedEventArgs e)
    {
        var installed = FileAssociationService.ThumbsProviderInstalled();
        var ans = MessageBox.Show(this,
            installed ? Loc.T("Der Miniatur-Provider ist bereits installiert.\n\nJa = neu registrieren / aktualisieren\nNein = entfernen")
                      : Loc.T("Installiert den ElroTro-Miniatur-Provider (COM-Komponente), damit der Explorer Vorschaubilder für PSD, RAW, Affinity und EPS zeigt.\n\nDafür wird einmalig eine Administrator-Bestätigung (UAC) benötigt. Fortfahren?"),
            Loc.T("Explorer-Miniaturen"), installed ? MessageBoxButton.YesNoCancel : MessageBoxButton.YesNo, MessageBoxImage.Question);
        if (ans == MessageBoxResult.Cancel) return;
        // With the provider installed, Yes reinstalls and No removes it. Without the provider,
        // only Yes proceeds, because the next line returns on No. As a result, install is false
        // only in the installed-and-No case.
        var install = installed ? (ans == MessageBoxResult.Yes) : (ans == MessageBoxResult.Yes);
        if (!installed && ans == MessageBoxResult.No) return;
        var err = FileAssociationService.InstallThumbsProvider(install);
        // The per-extension thumbnail handlers are changed only when the provider step returned no
        // error message. A non-null err is shown below as a warning in place of the success text.
        if (err == null) FileAssociationService.SetThumbsHandlers(install);
        MessageBox.Show(this, err ?? (install ? Loc.T("Miniatur-Provider installiert. Ggf. Explorer neu starten bzw. den Miniatur-Cache leeren, damit alte Symbole ersetzt werden.") : Loc.T("Miniatur-Provider entfernt.")),
            Loc.T("Explorer-Miniaturen"), MessageBoxButton.OK, err == null ? MessageBoxImage.Information : MessageBoxImage.Warning);
    }

    private void OnOpenSettings(object sender, RoutedEventArgs e) => FileAssociationService.OpenDefaultAppsSettings();

    private void OnOpenWith(object sender, RoutedEventArgs e)
    {
        // The extension comes from the sending element's Tag; a missing or non-string Tag makes
        // the click do nothing.
        if ((sender as FrameworkElement)?.Tag is not string ext) return;
        try
        {
            // The extension is registered first so that ElroTro is offered in the following
            // "Open with" dialog.
            FileAssociationService.Register(new[] { ext }, claimUnassigned: false);
            FileAssociationService.OpenWithDialog(ext);
            LblStatus.Text = Loc.F("„Öffnen mit“-Dialog für .{0}: ElroTro wählen und „Immer diese App verwenden“ bestätigen.", ext);
        }
        catch (Exception ex) { LblStatus.Text = Loc.T("Fehler: ") + ex.Message; }
    }
}
