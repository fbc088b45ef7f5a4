using System.IO;
using System.Runtime.InteropServices;

namespace ElroTro.Services;

public enum MailResult
{
    /// <summary>Der Entwurf mit Anhang wurde im Mailprogramm geöffnet.</summary>
    Opened,
    Aborted,
    /// <summary>Kein MAPI-Mailprogramm installiert (MAPI32.DLL oder MAPISendMail fehlt).</summary>
    NoClient,
    /// <summary>MAPI meldet einen anderen Fehler; der Code steht in <c>code</c>.</summary>
    Failed,
}

/// <summary>
/// Öffnet über Simple MAPI einen E-Mail-Entwurf mit einer Datei als Anhang.
/// </summary>
public static class MailService
{
    private const int SUCCESS_SUCCESS = 0, MAPI_USER_ABORT = 1;

    /// <param name="code">The MAPI return code; -1 when no MAPI client could be called.</param>
    public static MailResult Send(string filePath, out int code)
    {
        // Position -1: the attachment is not placed inside the message text.
        var file = new Native.MapiFileDesc
        {
            position = -1,
            pathName = filePath,
            fileName = Path.GetFileName(filePath),
        };
        IntPtr files = Marshal.AllocHGlobal(Marshal.SizeOf<Native.MapiFileDesc>());
        try
        {
            Marshal.StructureToPtr(file, files, false);
            var msg = new Native.MapiMessage { fileCount = 1, files = files };
            code = Native.MAPISendMail(IntPtr.Zero, IntPtr.Zero, ref msg,
                Native.MAPI_LOGON_UI | Native.MAPI_DIALOG, 0);
        }
        catch (Exception ex) when (ex is DllNotFoundException or EntryPointNotFoundException)
        {
            code = -1;
            return MailResult.NoClient;
        }
        finally
        {
            // Die in StructureToPtr angelegten ANSI-Strings mit freigeben
            Marshal.DestroyStructure<Native.MapiFileDesc>(files);
            Marshal.FreeHGlobal(files);
        }
        return code switch
        {
            SUCCESS_SUCCESS => MailResult.Opened,
            MAPI_USER_ABORT => MailResult.Aborted,
            _ => MailResult.Failed,
        };
    }
}
