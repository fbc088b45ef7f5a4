/*
 * Works as a modal settings dialog. The constructor copies the values of SettingsStore.Current
 * into the controls, and OnOk writes them back, saves the store and closes with DialogResult true.
 * Nothing reaches the store from the text fields, sliders or check boxes before OK, so closing any
 * other way leaves those settings as they were. FillOcrCombo builds the OCR language list both at
 * start-up and after a pack install, and keeps the chosen tag across the rebuild.
 */
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using ElroTro.Services;
using Microsoft.Win32;

namespace ElroTro.Dialogs
{
    public partial class SettingsWindow : Window
    {
        public SettingsWindow()
        {
            InitializeComponent();
            Loc.Apply(this);
            var s = SettingsStore.Current;
            // Opacities are stored as fractions and shown as percentages, so 0.85 becomes slider
            // value 85, and OnOk divides by 100 to store it again.
            SldOpacity.Value = System.Math.Round(s.FullscreenBackdropOpacity * 100d);
            ChkFade.IsChecked = s.FilmstripAutoFade;
            TxtFade.Text = s.FadeDelayMs.ToString();
            SldThumb.Value = s.ThumbnailSize;
            TxtSlide.Text = s.SlideshowSeconds.ToString("0.#");
            ChkLoop.IsChecked = s.SlideshowLoop;
            ChkUpscale.IsChecked = s.UpscaleInWindow;
            ChkPrintStyle.IsChecked = s.PrintPhotoStyle;
            // The items are added in this order so that an item's index equals the preload count
            // it stands for.
            CmbPreload.Items.Add(Loc.T("Aus"));
            CmbPreload.Items.Add(Loc.T("1 Bild je Seite"));
            CmbPreload.Items.Add(Loc.T("2 Bilder je Seite"));
            CmbPreload.Items.Add(Loc.T("3 Bilder je Seite"));
            // The clamp keeps the index in range, so a stored count of 5 selects the last item (3)
            // and a negative count selects "Aus".
            CmbPreload.SelectedIndex = System.Math.Clamp(s.PreloadCount, 0, 3);
            ChkWinTrans.IsChecked = s.WindowTransparency;
            SldWinOpacity.Value = System.Math.Round(s.WindowBackdropOpacity * 100d);
            ChkSlideFs.IsChecked = s.SlideshowStartsFullscreen;
            ChkHw.IsChecked = s.HardwareAcceleration;
            ChkOcl.IsChecked = s.UseOpenCl;
            TxtEditor.Text = s.EditorPath;
            // An empty path shows a hint instead of a name.
            LblEditor.Text = string.IsNullOrEmpty(s.EditorPath) ? Loc.T("Kein Editor gefunden – Schaltfläche bleibt ausgeblendet.") : s.EditorName;
            FillOcrCombo(s.OcrLanguageTag);
            CmbUiLang.Items.Add(new LangItem("auto", Loc.T("Automatisch (Systemsprache)")));
            foreach (var (code, name) in Loc.Languages)
                CmbUiLang.Items.Add(new LangItem(code, name));
            // A stored code that matches no item falls back to the first item, "auto".
            CmbUiLang.SelectedItem = CmbUiLang.Items.Cast<LangItem>().FirstOrDefault(i => i.Code == s.UiLanguage) ?? CmbUiLang.Items[0];
        }

        /// <summary>
        /// Clears and refills the list with "multi" first, then the empty tag, then every available
        /// tag. A tag that matches none of them selects "multi". The label lists installed codes in
        /// upper case, so "de" and "en" show as "DE, EN".
        /// </summary>
        private void FillOcrCombo(string selectedTag)
        {
            CmbOcr.Items.Clear();
            CmbOcr.Items.Add(new OcrItem("multi"));
            CmbOcr.Items.Add(new OcrItem(""));
            foreach (var tag in OcrService.AvailableLanguageTags())
                CmbOcr.Items.Add(new OcrItem(tag));
            CmbOcr.SelectedItem = CmbOcr.Items.Cast<OcrItem>().FirstOrDefault(i => i.Tag == selectedTag)
                                  ?? CmbOcr.Items[0];
            var installed = OcrService.InstalledWantedCodes();
            LblOcrPacks.Text = Loc.T("Installierte Sprachpakete: ") +
                (installed.Count == 0 ? Loc.T("keine der Sprachen DE/EN/FR/ES/IT") : string.Join(", ", installed.Select(c => c.ToUpperInvariant())));
        }

        private void OnInstallOcrPacks(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show(this,
                Loc.T("Fehlende OCR-Sprachpakete (Deutsch, Englisch, Französisch, Spanisch, Italienisch) werden über Windows installiert. ") +
                Loc.T("Dafür sind Administratorrechte und eine Internetverbindung (Windows Update) nötig.\n\nJetzt installieren?"),
                Loc.T("OCR-Sprachpakete"), MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
                return;
            // The install runs on the UI thread, so the wait cursor shows for its whole length;
            // setting it to null restores the normal cursor.
            Cursor = System.Windows.Input.Cursors.Wait;
            var error = OcrService.InstallMissingLanguagePacks();
            Cursor = null;
            // The selection is read before the rebuild, because FillOcrCombo clears the items and
            // loses it.
            string? tag = (CmbOcr.SelectedItem as OcrItem)?.Tag ?? "multi";
            FillOcrCombo(tag);
            // A null result means success and shows an information icon; otherwise the returned
            // text is shown with a warning icon.
            MessageBox.Show(this, error ?? Loc.T("Fertig. Falls Sprachen noch fehlen, ElroTro neu starten."),
                Loc.T("OCR-Sprachpakete"), MessageBoxButton.OK, error == null ? MessageBoxImage.Information : MessageBoxImage.Warning);
        }

        private void OnWinOpacityChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // The label can still be null while the XAML loads, if the slider raises ValueChanged
            // before that element exists.
            if (LblWinOpacity != null) LblWinOpacity.Text = $"{e.NewValue:0} %";
        }

        private void OnOpacityChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (LblOpacity != null) LblOpacity.Text = $"{e.NewValue:0} %";
        }

        private void OnThumbChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (LblThumb != null) LblThumb.Text = $"{e.NewValue:0}";
        }

        private void OnBrowseEditor(object sender, RoutedEventArgs e)
        {
            // Only the fields change here; the path is stored when OK is pressed.
            var dlg = new OpenFileDialog { Filter = Loc.T("Programme (*.exe)|*.exe"), Title = Loc.T("Bildbearbeitungsprogramm wählen") };
            if (dlg.ShowDialog(this) == true)
            {
                TxtEditor.Text = dlg.FileName;
                LblEditor.Text = Path.GetFileNameWithoutExtension(dlg.FileName);
            }
        }

        private void OnFindEditor(object sender, RoutedEventArgs e)
        {
            // force: true repeats the lookup even if it has run before. The path and name are then
            // read back from the store.
            EditorLocator.EnsureLookup(force: true);
            var s = SettingsStore.Current;
            TxtEditor.Text = s.EditorPath;
            LblEditor.Text = string.IsNullOrEmpty(s.EditorPath)
                ? Loc.T("Affinity wurde nicht gefunden.")
                : "Gefunden: " + s.EditorName;
        }

        private void OnOk(object sender, RoutedEventArgs e)
        {
            var s = SettingsStore.Current;
            s.FullscreenBackdropOpacity = SldOpacity.Value / 100d;
            s.FilmstripAutoFade = ChkFade.IsChecked == true;
            // Text that does not parse keeps the old delay. A value such as 50 is raised to 800,
            // and 50000 is lowered to 20000.
            if (int.TryParse(TxtFade.Text, out var delay)) s.FadeDelayMs = System.Math.Clamp(delay, 800, 20000);
            s.ThumbnailSize = (int)SldThumb.Value;
            // The comma is turned into a point so that "2,5" parses as 2.5 in the invariant
            // culture. The result is then held between 1 and 600 seconds.
            if (double.TryParse(TxtSlide.Text.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out var secs))
                s.SlideshowSeconds = System.Math.Clamp(secs, 1d, 600d);
            s.SlideshowLoop = ChkLoop.IsChecked == true;
            s.UpscaleInWindow = ChkUpscale.IsChecked == true;
            s.PrintPhotoStyle = ChkPrintStyle.IsChecked == true;
            // SelectedIndex is -1 when nothing is selected, which becomes 0.
            s.PreloadCount = System.Math.Max(0, CmbPreload.SelectedIndex);
            s.WindowTransparency = ChkWinTrans.IsChecked == true;
            s.WindowBackdropOpacity = SldWinOpacity.Value / 100d;
            s.SlideshowStartsFullscreen = ChkSlideFs.IsChecked == true;
            s.HardwareAcceleration = ChkHw.IsChecked == true;
            s.UseOpenCl = ChkOcl.IsChecked == true;
            // Another path drops the name stored for the previous editor.
            if (TxtEditor.Text.Trim() != s.EditorPath) s.EditorName = "";
            s.EditorPath = TxtEditor.Text.Trim();
            s.EditorLookupDone = true;
            // With no name left, the file name is used, so C:\Tools\Paint.exe gives "Paint".
            if (!string.IsNullOrEmpty(s.EditorPath) && string.IsNullOrEmpty(s.EditorName))
                s.EditorName = Path.GetFileNameWithoutExtension(s.EditorPath);
            s.UiLanguage = (CmbUiLang.SelectedItem as LangItem)?.Code ?? "auto";
            s.OcrLanguageTag = (CmbOcr.SelectedItem as OcrItem)?.Tag ?? "multi";
            // Save runs only after every field has been written.
            SettingsStore.Save();
            DialogResult = true;
        }

        /// <summary>
        /// ToString makes the combo box show Name while Code is what gets stored.
        /// </summary>
        private sealed record LangItem(string Code, string Name)
        {
            public override string ToString() => Name;
        }

        private sealed record OcrItem(string Tag)
        {
            /// <summary>
            /// The combo box shows the label from OcrService.LabelFor, and Tag is what gets stored.
            /// </summary>
            public override string ToString() => OcrService.LabelFor(Tag);
        }
    }
}
