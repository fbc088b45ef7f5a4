/*
 * Manages the upload targets held in SettingsStore.Current and uploads one file to the selected
 * target. Creating, editing, deleting or setting a default target each changes the shared
 * settings, saves them and then calls Reload to rebuild the list. OnTransfer runs
 * TransferService.UploadAsync with progress and a cancellation token, and closing the window
 * cancels that token.
 */
using ElroTro.Services;
using System.IO;
using System.Windows;


namespace ElroTro.Dialogs;


/// <summary>Dialog: Ziel auswählen (neu/bearbeiten/löschen) und übertragen.</summary>
public partial class UploadWindow : Window
{
    /// <summary>
    /// Path of the file to upload, fixed for the lifetime of the window.
    /// </summary>
    private readonly string _file;
    /// <summary>
    /// Token source of the latest transfer, replaced by each call to OnTransfer; stays null until
    /// the first one.
    /// </summary>
    private CancellationTokenSource? _cts;

    public UploadWindow(string file)
    {
        InitializeComponent();
        Loc.Apply(this);
        _file = file;
        LblFile.Text = Path.GetFileName(file);
        Reload();
        // Closing the window cancels a running upload, which OnTransfer reports as cancelled.
        Closed += (_, _) => _cts?.Cancel();
    }

    private void Reload()
    {
        var s = SettingsStore.Current;
        // Keeps the current selection across the rebuild, using the default target id when nothing
        // is selected.
        string? selId = (Targets.SelectedItem as TargetVm)?.Target.Id ?? s.DefaultUploadTargetId;
        Targets.ItemsSource = s.UploadTargets
            .Select(t => new TargetVm(t, t.Id == s.DefaultUploadTargetId)).ToList();
        // If no item has that id, the first item is selected; an empty list leaves nothing
        // selected.
        Targets.SelectedItem = (Targets.ItemsSource as System.Collections.Generic.IEnumerable<TargetVm>)?
            .FirstOrDefault(v => v.Target.Id == selId)
            ?? (Targets.ItemsSource as System.Collections.Generic.IEnumerable<TargetVm>)?.FirstOrDefault();
    }

    private void OnNew(object sender, RoutedEventArgs e)
    {
        var t = new UploadTarget();
        var dlg = new TargetEditWindow(t) { Owner = this };
        if (dlg.ShowDialog() == true)
        {
            SettingsStore.Current.UploadTargets.Add(t);
            // The first target created becomes the default when none is set.
            if (string.IsNullOrEmpty(SettingsStore.Current.DefaultUploadTargetId))
                SettingsStore.Current.DefaultUploadTargetId = t.Id;
            SettingsStore.Save();
            Reload();
            // Reload would pick the old selection or the default, so the new target is selected
            // explicitly.
            Targets.SelectedItem = (Targets.ItemsSource as System.Collections.Generic.IEnumerable<TargetVm>)?
                .FirstOrDefault(v => v.Target.Id == t.Id);
        }
    }

    private void OnEdit(object sender, RoutedEventArgs e)
    {
        if (Targets.SelectedItem is not TargetVm vm) return;
        // The dialog edits the stored object directly and only on save, so after a cancel there is
        // nothing to undo and only a save needs to be persisted.
        var dlg = new TargetEditWindow(vm.Target) { Owner = this };
        if (dlg.ShowDialog() == true)
        {
            SettingsStore.Save();
            Reload();
        }
    }

    private void OnDelete(object sender, RoutedEventArgs e)
    {
        if (Targets.SelectedItem is not TargetVm vm) return;
        if (MessageBox.Show(this, Loc.F("Ziel „{0}“ löschen?", vm.Target.Name), "ElroTro",
                MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes) return;
        SettingsStore.Current.UploadTargets.Remove(vm.Target);
        // Deleting the default target clears the default id, so Reload falls back to the first
        // remaining target.
        if (SettingsStore.Current.DefaultUploadTargetId == vm.Target.Id)
            SettingsStore.Current.DefaultUploadTargetId = "";
        SettingsStore.Save();
        Reload();
    }

    private void OnDefault(object sender, RoutedEventArgs e)
    {
        if (Targets.SelectedItem is not TargetVm vm) return;
        SettingsStore.Current.DefaultUploadTargetId = vm.Target.Id;
        SettingsStore.Save();
        Reload();
    }

    private async void OnTransfer(object sender, RoutedEventArgs e)
    {
        if (Targets.SelectedItem is not TargetVm vm)
        {
            LblStatus.Text = Loc.T("Bitte zuerst ein Ziel anlegen oder auswählen.");
            return;
        }
        // Disabled while the upload runs so the button cannot start a second transfer; the finally
        // block enables it again on every outcome.
        BtnGo.IsEnabled = false;
        Progress.Visibility = Visibility.Visible;
        Progress.Value = 0;
        LblStatus.Text = Loc.F("Übertrage nach „{0}“ …", vm.Target.Name);
        _cts = new CancellationTokenSource();
        try
        {
            // Progress<double> created here sends each report back to the UI thread, so it can set
            // the bar directly.
            var prog = new Progress<double>(v => Progress.Value = v);
            await TransferService.UploadAsync(vm.Target, _file, prog, _cts.Token);
            // Sets the bar to 1 once the upload completes, whatever the last reported value was.
            Progress.Value = 1;
            LblStatus.Text = Loc.T("Fertig ✔");
        }
        catch (OperationCanceledException)
        {
            // Reached when the token is cancelled, for example by closing the window during the
            // upload.
            LblStatus.Text = Loc.T("Abgebrochen.");
        }
        catch (Exception ex)
        {
            LblStatus.Text = Loc.T("Fehler: ") + ex.Message;
        }
        finally
        {
            BtnGo.IsEnabled = true;
        }
    }
}
