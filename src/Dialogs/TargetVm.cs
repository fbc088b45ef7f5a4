/*
 * Wraps an UploadTarget for the target list, adding a star suffix to the default target's name and
 * a one-line summary built from its kind.
 */
using ElroTro.Services;

namespace ElroTro.Dialogs;

/// <summary>Anzeige-Wrapper für die Zielliste.</summary>
public sealed class TargetVm
{
    public TargetVm(UploadTarget t, bool isDefault)
    {
        Target = t;
        IsDefault = isDefault;
    }

    public UploadTarget Target { get; }
    public bool IsDefault { get; }

    public string Name => Target.Name + (IsDefault ? Loc.T("  ★ Standard") : "");

    /// <summary>
    /// Any kind other than Folder, WebDav and Ftps uses the SFTP form, e.g. user "u", location
    /// "host", remote dir "/in" gives "SFTP: u@host/in".
    /// </summary>
    public string Summary => Target.Kind switch
    {
        UploadKind.Folder => Loc.T("Ordner: ") + (Target.Location),
        UploadKind.WebDav => "WebDAV: " + (Target.Location),
        UploadKind.Ftps => $"FTPS: {Target.User}@{Target.Location}{Target.RemoteDir}",
        _ => $"SFTP: {Target.User}@{Target.Location}{Target.RemoteDir}"
    };
}
