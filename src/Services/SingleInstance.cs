using System.IO;
using System.IO.Pipes;
using System.Runtime.InteropServices;
using System.Text;

namespace ElroTro.Services;

/// <summary>
/// Stellt sicher, dass nur eine Instanz von ElroTro läuft. Weitere Starts übergeben ihren
/// Pfad über eine Named Pipe an die laufende Instanz.
/// </summary>
public static class SingleInstance
{
    private static Mutex? _mutex;

    /// <summary>Pro Windows-Benutzer eindeutig, sonst blockieren sich Konten gegenseitig.</summary>
    private static string Id => Environment.UserDomainName + "." + Environment.UserName;
    private static string PipeName => "ElroTro.Pipe." + Id;

    [DllImport("user32.dll")]
    private static extern bool AllowSetForegroundWindow(int dwProcessId);

    /// <returns>true, wenn diese Instanz die primäre ist.</returns>
    public static bool BecomePrimary()
    {
        // The mutex is kept in a static field so it stays owned for the lifetime of the process;
        // "Local\" limits it to the current session.
        _mutex = new Mutex(initiallyOwned: true, "Local\\ElroTro.Single." + Id, out bool created);
        return created;
    }

    public static bool SendToPrimary(string? path)
    {
        try
        {
            // -1 allows any process to take the foreground, so the primary instance can bring its
            // window forward when it receives the path.
            AllowSetForegroundWindow(-1);
            using var pipe = new NamedPipeClientStream(".", PipeName, PipeDirection.Out);
            // Waits up to six seconds for the primary's server; a timeout returns false.
            pipe.Connect(6000);
            using var writer = new StreamWriter(pipe, new UTF8Encoding(false)) { AutoFlush = true };
            // Relative paths are resolved here against this process's working directory, which the
            // primary may not share. An empty message means a start without a file.
            writer.Write(string.IsNullOrEmpty(path) ? "" : Path.GetFullPath(path));
            return true;
        }
        catch { return false; }
    }

    /// <summary>Hört in einer Endlosschleife auf Startversuche weiterer Instanzen.</summary>
    public static void StartServer(Action<string?> onPath)
    {
        _ = Task.Run(async () =>
        {
            while (true)
            {
                try
                {
                    // Only one pipe instance exists at a time, so a second sender waits until this
                    // connection is served and the loop recreates the pipe.
                    await using var pipe = new NamedPipeServerStream(PipeName, PipeDirection.In, 1,
                        PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
                    await pipe.WaitForConnectionAsync();
                    using var reader = new StreamReader(pipe, new UTF8Encoding(false));
                    // Reads until the client closes its end, so the whole message is one path
                    // without framing.
                    string path = await reader.ReadToEndAsync();
                    onPath(path.Trim());
                }
                catch { /* weitermachen */ }
                // Keeps a persistent error from turning into a busy loop.
                await Task.Delay(200);
            }
        });
    }
}
