/*
 * Edits one UploadTarget in a modal dialog. The constructor copies every field of the target into
 * the controls, OnKindChanged shows only the controls that fit the chosen kind, and Apply copies
 * the controls back into a target. OnTest applies them to a throwaway target, so testing never
 * changes the edited one. OnSave changes Target in place and closes with DialogResult true;
 * storing it is left to the caller.
 */
using System.Windows;
using System.Windows.Controls;
using ElroTro.Services;
using Microsoft.Win32;

namespace ElroTro.Dialogs;

/// <summary>Dialog zum Anlegen/Bearbeiten eines Upload-Ziels.</summary>
public partial class TargetEditWindow : Window
{
    public UploadTarget Target { get; }

    public TargetEditWindow(UploadTarget target)
    {
        InitializeComponent();
        Loc.Apply(this);
        Target = target;
        TxtName.Text = target.Name;
        // The combo box index is the UploadKind value cast to int, and SelectedKind casts it back,
        // so the combo items must stay in the same order as the enum members.
        CmbKind.SelectedIndex = (int)target.Kind;
        TxtLocation.Text = target.Location;
        // An empty remote directory is shown as "/", so saving the dialog unchanged stores "/"
        // rather than an empty string.
        TxtRemoteDir.Text = string.IsNullOrEmpty(target.RemoteDir) ? "/" : target.RemoteDir;
        TxtPort.Text = target.Port.ToString();
        TxtUser.Text = target.User;
        PwdBox.Password = target.Password;
        TxtKey.Text = target.KeyFile;
        ChkImplicit.IsChecked = target.ImplicitFtps;
        ChkCert.IsChecked = target.AcceptAnyCertificate;
        ChkOverwrite.IsChecked = target.Overwrite;
        // Sets field visibility for the starting kind; the null arguments are allowed because both
        // parameters are nullable.
        OnKindChanged(null, null);
    }

    /// <summary>
    /// With no selection the index is -1, which Math.Max turns into 0, the first UploadKind member.
    /// </summary>
    private UploadKind SelectedKind => (UploadKind)Math.Max(0, CmbKind.SelectedIndex);

    /// <summary>Blendet passende Felder je nach Art ein/aus.</summary>
    private void OnKindChanged(object? sender, SelectionChangedEventArgs? e)
    {
        // Returns while PnlRemote is still null, so the handler does nothing if it runs before the
        // named controls exist.
        if (PnlRemote == null) return;
        var k = SelectedKind;
        // For example, Sftp shows the remote panel, key panel and port but hides Browse, implicit
        // FTPS and the certificate box, while Folder hides all of them except Browse.
        PnlRemote.Visibility = k == UploadKind.Folder ? Visibility.Collapsed : Visibility.Visible;
        BtnBrowse.Visibility = k == UploadKind.Folder ? Visibility.Visible : Visibility.Collapsed;
        PnlKey.Visibility = k == UploadKind.Sftp ? Visibility.Visible : Visibility.Collapsed;
        ChkImplicit.Visibility = k == UploadKind.Ftps ? Visibility.Visible : Visibility.Collapsed;
        ChkCert.Visibility = k == UploadKind.WebDav || k == UploadKind.Ftps ? Visibility.Visible : Visibility.Collapsed;
        PnlPort.Visibility = k == UploadKind.Ftps || k == UploadKind.Sftp ? Visibility.Visible : Visibility.Collapsed;
        LblLocation.Text = k == UploadKind.Folder
            ? Loc.T("Ordner (z. B. D:\\Sync\\Fotos oder \\\\server\\freigabe\\fotos)")
            : k == UploadKind.WebDav
                ? Loc.T("WebDAV-URL (z. B. https://cloud.example.de/remote.php/dav/files/benutzer)")
                : Loc.T("Server (Hostname oder IP)");
    }

    private void OnBrowse(object sender, RoutedEventArgs e)
    {
        var dlg = new OpenFolderDialog { Title = Loc.T("Zielordner wählen") };
        if (dlg.ShowDialog(this) == true) TxtLocation.Text = dlg.FolderName;
    }

    private void OnBrowseKey(object sender, RoutedEventArgs e)
    {
        var dlg = new OpenFileDialog
        {
            Title = Loc.T("SSH-Schlüsseldatei wählen"),
            Filter = Loc.T("Alle Dateien|*.*")
        };
        if (dlg.ShowDialog(this) == true) TxtKey.Text = dlg.FileName;
    }

    private void Apply(UploadTarget t)
    {
        // A blank name is stored as "Ziel"; other text fields are trimmed, but the password is
        // kept exactly as typed.
        t.Name = string.IsNullOrWhiteSpace(TxtName.Text) ? "Ziel" : TxtName.Text.Trim();
        t.Kind = SelectedKind;
        t.Location = TxtLocation.Text.Trim();
        t.RemoteDir = TxtRemoteDir.Text.Trim();
        // A port that does not parse, such as "abc" or an empty box, is stored as 0.
        t.Port = int.TryParse(TxtPort.Text, out var port) ? port : 0;
        t.User = TxtUser.Text.Trim();
        t.Password = PwdBox.Password;
        t.KeyFile = TxtKey.Text.Trim();
        t.ImplicitFtps = ChkImplicit.IsChecked == true;
        t.AcceptAnyCertificate = ChkCert.IsChecked == true;
        t.Overwrite = ChkOverwrite.IsChecked == true;
    }

    private async void OnTest(object sender, RoutedEventArgs e)
    {
        // A fresh target keeps the test from changing Target, even if the dialog is later
        // cancelled.
        var t = new UploadTarget();
        Apply(t);
        LblTest.Text = Loc.T("Teste …");
        // The test is cancelled after 25 seconds, and the string TestAsync returns replaces the
        // "Teste …" text.
        using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(25));
        LblTest.Text = await TransferService.TestAsync(t, cts.Token);
    }

    private void OnSave(object sender, RoutedEventArgs e)
    {
        // Only the location is required; name, port and credentials may be empty.
        if (string.IsNullOrWhiteSpace(TxtLocation.Text))
        {
            LblTest.Text = Loc.T("Bitte Ziel (Ordner/URL/Server) angeben.");
            return;
        }
        // Target is changed in place, so the caller's object holds the new values once
        // DialogResult becomes true.
        Apply(Target);
        DialogResult = true;
    }
}
