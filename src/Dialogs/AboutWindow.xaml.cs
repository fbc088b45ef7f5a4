/*
 * Builds the About dialog. The constructor localizes the window and derives a major.minor version
 * string from the assembly. It then fills two chip panels and a credits list, and composes a line
 * naming the runtime, OS and process architecture. The version string and that system line are
 * kept so the copy button can put them on the clipboard together, which means OnCopyInfo relies on
 * the constructor having run. The licenses button opens a folder beside the executable through the
 * shell.
 */
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Media;
using ElroTro.Services;

namespace ElroTro.Dialogs;

public partial class AboutWindow : Window
{
    /// <summary>
    /// Set once in the constructor and reused by OnCopyInfo, so the copied text matches the version
    /// label.
    /// </summary>
    private readonly string _versionText;

    public AboutWindow()
    {
        InitializeComponent();
        Loc.Apply(this);
        var version = typeof(AboutWindow).Assembly.GetName().Version;
        _versionText = version == null ? "1.20" : $"{version.Major}.{version.Minor}";
        LblVersion.Text = Loc.F("Version {0}", _versionText);

        // Format chips are drawn with accent colours (true) and feature chips with neutral ones
        // (false). Feature names pass through Loc.T so they follow the UI language, while format
        // names are shown as written.
        foreach (var f in new[] { "JPG", "PNG", "GIF", "WebP", "AVIF", "HEIC", "JXL", "TIFF", "BMP", "ICO", "SVG", "EPS",
            "PDF", "PSD", "APNG", "WebM", "RAW", "Affinity", "EXR", "HDR", "JP2", "TGA", "DDS", "PNM", "XCF", "PSB", "AI", "PS",
            "EMF/WMF", "JXR", "QOI", "PCX", "DPX", "FITS", "DICOM", "SGI", "XBM/XPM", "CUR", "HEIC (animiert)", "RAW (LibRaw, alle)" })
            Chips.Children.Add(MakeChip(f, true));
        foreach (var f in new[] { Loc.T("Vorschauleiste"), Loc.T("Zoom & Verschieben"), Loc.T("Diashow"), Loc.T("Drehen"), Loc.T("Drucken"),
            Loc.T("Mehrere Bilder drucken"), Loc.T("Scannen"), Loc.T("Texterkennung (OCR)"), Loc.T("Schwärzen"),
            Loc.T("Metadaten entfernen"), Loc.T("E-Mail"), Loc.T("Upload (UNC, WebDAV, FTPS, SFTP)"), Loc.T("Dateizuordnungen") })
            Features.Children.Add(MakeChip(f, false));

        Credits.ItemsSource = new[]
        {
            new CreditItem("Magick.NET / ImageMagick", Loc.T("Bildformate (WebP, AVIF, HEIC, JXL, PSD, EPS …) – Apache-2.0 / ImageMagick-Lizenz")),
            new CreditItem("LibRaw 0.22.3", Loc.T("RAW-Entwicklung – LGPL 2.1 / CDDL, als austauschbare DLL")),
            new CreditItem("SharpVectors", Loc.T("SVG-Darstellung – BSD-3-Clause")),
            new CreditItem("FluentFTP", Loc.T("FTP/FTPS-Übertragung – MIT")),
            new CreditItem("SSH.NET", Loc.T("SFTP-Übertragung – MIT")),
            new CreditItem("Microsoft WebView2", Loc.T("Wiedergabe animierter AVIF-Dateien")),
            new CreditItem("Ghostscript (optional)", Loc.T("PDF, AI, PS und EPS in voller Auflösung – AGPL, separat installiert"))
        };
        LblSystem.Text = $"{RuntimeInformation.FrameworkDescription} · {RuntimeInformation.OSDescription} · {RuntimeInformation.ProcessArchitecture}";
    }

    /// <summary>
    /// Creates one rounded, bordered label. The accent flag selects a blue-tinted fill and border;
    /// otherwise a translucent white pair is used. Every chip gets new brush instances, so no brush
    /// object is shared between chips.
    /// </summary>
    private static System.Windows.Controls.Border MakeChip(string text, bool accent)
    {
        return new System.Windows.Controls.Border
        {
            CornerRadius = new CornerRadius(12),
            Padding = new Thickness(10, 3, 10, 4),
            Margin = new Thickness(0, 0, 6, 6),
            Background = accent ? new SolidColorBrush(Color.FromArgb(51, 91, 140, 255)) : new SolidColorBrush(Color.FromArgb(34, 255, 255, 255)),
            BorderBrush = accent ? new SolidColorBrush(Color.FromArgb(102, 91, 140, 255)) : new SolidColorBrush(Color.FromArgb(51, 255, 255, 255)),
            BorderThickness = new Thickness(1),
            Child = new System.Windows.Controls.TextBlock { Text = text, FontSize = 12 }
        };
    }

    private void OnLicenses(object sender, RoutedEventArgs e)
    {
        try
        {
            // Resolved from AppContext.BaseDirectory, which is next to the running application,
            // not the current working directory.
            var licensesDir = Path.Combine(AppContext.BaseDirectory, "licenses");
            // UseShellExecute lets the shell open the directory path as a folder view. A missing
            // folder gets an informational message instead, and any launch exception is caught
            // below and shown as a warning.
            if (Directory.Exists(licensesDir)) Process.Start(new ProcessStartInfo(licensesDir) { UseShellExecute = true });
            else MessageBox.Show(this, Loc.T("Der Ordner „licenses“ wurde nicht gefunden."), "ElroTro", MessageBoxButton.OK, MessageBoxImage.Information);
        }
        catch (Exception ex) { MessageBox.Show(this, ex.Message, "ElroTro", MessageBoxButton.OK, MessageBoxImage.Warning); }
    }

    private void OnCopyInfo(object sender, RoutedEventArgs e)
    {
        try
        {
            // Reads LblSystem.Text as filled in the constructor, giving e.g. "ElroTro 2.5 · .NET …
            // · Windows … · X64".
            Clipboard.SetText("ElroTro " + _versionText + " · " + LblSystem.Text);
            // If the clipboard call throws, the empty catch skips this line, so the button shows
            // the confirmation only after a successful copy.
            if (sender is System.Windows.Controls.Button b) b.Content = Loc.T("Kopiert ✔");
        }
        catch { }
    }

    /// <summary>
    /// Item type placed in Credits.ItemsSource, pairing a component name with its localized
    /// description.
    /// </summary>
    public sealed record CreditItem(string Name, string Info);
}
