using System.Runtime.CompilerServices;
using Xunit;

// Loc und SettingsStore sind statisch: Tests nacheinander ausführen
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ElroTro.Tests;

static class TestSetup
{
    // ApplicationData folgt unter Linux XDG_CONFIG_HOME, so landet settings.json im Temp-Ordner
#pragma warning disable CA2255
    [ModuleInitializer]
#pragma warning restore CA2255
    internal static void Init()
    {
        var dir = Directory.CreateTempSubdirectory("elrotro-config-").FullName;
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", dir);
    }
}

/// <summary>Temporärer Ordner je Testklasse.</summary>
sealed class TempDir : IDisposable
{
    public string Path { get; } = Directory.CreateTempSubdirectory("elrotro-test-").FullName;

    public string Write(string name, byte[] bytes)
    {
        var p = System.IO.Path.Combine(Path, name);
        File.WriteAllBytes(p, bytes);
        return p;
    }

    public void Dispose() => Directory.Delete(Path, true);
}
