using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Serialization;

namespace ElroTro.Services;

/// <summary>Ein gespeichertes Upload-Ziel.</summary>
public sealed class UploadTarget
{
    /// <summary>
    /// Compact 32-digit hex form; settings refer to a target by this value through
    /// DefaultUploadTargetId.
    /// </summary>
    public string Id { get; set; } = Guid.NewGuid().ToString("N");
    public string Name { get; set; } = "Neues Ziel";
    public UploadKind Kind { get; set; }

    /// <summary>Zielordner bei Folder, sonst der Host (Name oder IP).</summary>
    public string Location { get; set; } = "";
    public int Port { get; set; }

    /// <summary>Zielordner auf dem Server, bei lokalen Zielen ohne Bedeutung.</summary>
    public string RemoteDir { get; set; } = "/";

    public string User { get; set; } = "";

    /// <summary>Mit DPAPI verschlüsselt gespeichert, an den Windows-Benutzer gebunden.</summary>
    public string PasswordProtected { get; set; } = "";

    /// <summary>
    /// Kept out of JSON so that only the encrypted form reaches settings.json.
    /// </summary>
    [JsonIgnore]
    public string Password
    {
        get
        {
            // An empty stored value means no password, and no DPAPI call is made.
            if (string.IsNullOrEmpty(PasswordProtected)) return "";
            try
            {
                byte[] raw = ProtectedData.Unprotect(Convert.FromBase64String(PasswordProtected), null,
                    DataProtectionScope.CurrentUser);
                return Encoding.UTF8.GetString(raw);
            }
            catch { return ""; }
        }
        // Setting an empty string clears the stored blob rather than encrypting an empty value.
        set => PasswordProtected = string.IsNullOrEmpty(value)
            ? ""
            : Convert.ToBase64String(ProtectedData.Protect(Encoding.UTF8.GetBytes(value), null,
                DataProtectionScope.CurrentUser));
    }

    /// <summary>Optionaler Privatschlüssel für SFTP.</summary>
    public string KeyFile { get; set; } = "";

    /// <summary>Zertifikatsprüfung bei FTP/FTPS abschalten. Nur bei eigenen Geräten sinnvoll.</summary>
    public bool AcceptAnyCertificate { get; set; }

    /// <summary>Bei FTPS sofort verschlüsselt verbinden (implizites FTPS).</summary>
    public bool ImplicitFtps { get; set; }

    /// <summary>Vorhandene Datei auf dem Ziel überschreiben.</summary>
    public bool Overwrite { get; set; }

    public override string ToString() => $"{Name}  ({Kind})";
}
