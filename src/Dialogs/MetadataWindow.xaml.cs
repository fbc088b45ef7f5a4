/*
 * Shows an image file's metadata in a WPF dialog and strips it on request. The constructor checks
 * support with MetadataStripper, lists the inspected entries as MetaRow items and writes a
 * summary. OnStrip builds StripOptions from the dialog's controls, awaits StripAsync and shows the
 * destination path. FileChanged is set to true only after a successful overwrite of the original.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;

using ElroTro.Services;

namespace ElroTro.Dialogs;

/// <summary>Darstellungszeilen für die Metadaten-Liste.</summary>
public sealed class MetaRow
{
    /// <summary>
    /// Marker shows a dot for sensitive entries, matching the (●) legend in the summary.
    /// </summary>
    public MetaRow(MetaEntry e) { Group = e.Group; Name = e.Name; Value = e.Value; Marker = e.Sensitive ? "●" : ""; }
    public string Group { get; }
    public string Name { get; }
    public string Value { get; }
    public string Marker { get; }
}

public partial class MetadataWindow : Window
{
    private readonly string _path;

    /// <summary>Wahr, wenn das Original überschrieben wurde.</summary>
    public bool FileChanged { get; private set; }

    public MetadataWindow(string path)
    {
        InitializeComponent();
        Loc.Apply(this);
        _path = path;
        LblFile.Text = Path.GetFileName(path);

        // For unsupported formats the list stays empty and the strip button is disabled, so
        // OnStrip cannot run.
        if (!MetadataStripper.IsSupported(path))
        {
            LblSummary.Text = Loc.T(
                "Für dieses Format wird das Entfernen von Metadaten nicht unterstützt (unterstützt: JPEG, PNG, TIFF, WebP, AVIF, HEIC, JXL, BMP, GIF).");
            BtnStrip.IsEnabled = false;
            return;
        }

        var entries = MetadataStripper.Inspect(path);
        List.ItemsSource = entries.Select(e => new MetaRow(e)).ToList();

        int sens = entries.Count(e => e.Sensitive);
        bool gps = entries.Any(e => e.Group.StartsWith("Standort"));
        // Example: 12 entries, 3 of them sensitive, one in a group starting with "Standort" gives
        // a summary with the counts 12 and 3 plus the GPS warning.
        LblSummary.Text = entries.Count == 0
            ? Loc.T("Es wurden keine Metadaten gefunden (oder sie konnten nicht gelesen werden).")
            : Loc.F("{0} Einträge gefunden, davon {1} potenziell persönlich (●)", entries.Count, sens)
              + (gps ? Loc.T(" – enthält GPS-Standort!") : ".");
    }

    private async void OnStrip(object sender, RoutedEventArgs e)
    {
        bool overwrite = RbOverwrite.IsChecked == true;
        // Overwriting needs an explicit Yes, and any other answer returns before anything changes.
        if (overwrite && MessageBox.Show(
                this, Loc.T("Das Original wird dauerhaft verändert. Fortfahren?"),
                Loc.T("Metadaten entfernen"), MessageBoxButton.YesNo, MessageBoxImage.Warning) != MessageBoxResult.Yes)
            return;

        // The button stays disabled while awaiting, so a second click cannot start another run.
        BtnStrip.IsEnabled = false;
        LblStatus.Text = Loc.T("Bearbeite …");
        try
        {
            var opts = new StripOptions
            {
                Mode = RbAll.IsChecked == true ? StripMode.All : StripMode.PersonalOnly,
                KeepColorProfile = ChkIcc.IsChecked == true,
                KeepOrientation = ChkOri.IsChecked == true,
                Overwrite = overwrite,
            };
            string dest = await MetadataStripper.StripAsync(_path, opts);
            FileChanged = overwrite;
            LblStatus.Text = Loc.T("Gespeichert: ") + dest;
            // After an overwrite the button stays disabled, while copy runs can be repeated.
            if (!overwrite) BtnStrip.IsEnabled = true;
        }
        catch (Exception ex)
        {
            LblStatus.Text = Loc.T("Fehler: ") + ex.Message;
            BtnStrip.IsEnabled = true;
        }
    }
}
