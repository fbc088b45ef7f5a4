using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using ElroTro.Services;
using Xunit;

namespace ElroTro.Tests;

/// <summary>
/// Uploads to the WebDAV, FTPS and SFTP servers that .ci/servers starts on 127.0.0.1; their
/// addresses come from the ELROTRO_TEST_* variables it writes.
/// </summary>
public sealed class TransferServerTests : IDisposable
{
    readonly TempDir _tmp = new();
    readonly byte[] _data = RandomNumberGenerator.GetBytes(300_000);
    // Jeder Test lädt in einen eigenen, noch fehlenden Unterordner
    readonly string _sub = "neu/" + Guid.NewGuid().ToString("N");

    public TransferServerTests()
    {
        TransferService.ConfirmNewHostKey = (_, _, _) => true;
        TransferService.HostKeyChanged = null;
        SettingsStore.Current.PinnedHostKeys.Remove(Env("SFTP"));
    }

    static string Env(string name) =>
        Environment.GetEnvironmentVariable("ELROTRO_TEST_" + name) ?? throw new InvalidOperationException($"ELROTRO_TEST_{name} fehlt");

    /// <summary>A target as the edit dialog would store it, RemoteDir pointing at this test's folder.</summary>
    /// <param name="name">The kind by name: xunit can't serialize an enum of the program's assembly here and would drop the rows.</param>
    UploadTarget Target(string name)
    {
        var kind = Enum.Parse<UploadKind>(name);
        string p = name.ToUpperInvariant();
        string addr = Env(p);
        var t = new UploadTarget { Kind = kind, RemoteDir = Env(p + "_DIR").TrimEnd('/') + "/" + _sub };
        if (kind == UploadKind.WebDav)
            t.Location = addr;
        else
        {
            var hp = addr.Split(':');
            (t.Location, t.Port, t.User) = (hp[0], int.Parse(hp[1]), Env(p + "_USER"));
        }
        if (kind == UploadKind.Sftp) t.KeyFile = Env("SFTP_KEY");
        // Selbst erzeugtes Zertifikat des Testlaufs
        if (kind == UploadKind.Ftps) t.AcceptAnyCertificate = true;
        return t;
    }

    string Landed(string kind, string name) =>
        Path.Combine(Env(kind.ToUpperInvariant() + "_ROOT"), _sub, name);

    [ServerTheory]
    [InlineData(nameof(UploadKind.WebDav))]
    [InlineData(nameof(UploadKind.Ftps))]
    [InlineData(nameof(UploadKind.Sftp))]
    public async Task Upload_CreatesRemoteFolderAndStoresSameBytes(string kind)
    {
        var src = _tmp.Write("bild.jpg", _data);

        await TransferService.UploadAsync(Target(kind), src, null, CancellationToken.None);

        Assert.Equal(_data, File.ReadAllBytes(Landed(kind, "bild.jpg")));
    }

    [ServerTheory]
    [InlineData(nameof(UploadKind.WebDav))]
    [InlineData(nameof(UploadKind.Ftps))]
    [InlineData(nameof(UploadKind.Sftp))]
    public async Task SecondUpload_WithoutOverwrite_GetsNumberedName(string kind)
    {
        var src = _tmp.Write("bild.jpg", _data);
        var t = Target(kind);
        await TransferService.UploadAsync(t, src, null, CancellationToken.None);
        File.WriteAllBytes(src, [1, 2, 3]);

        await TransferService.UploadAsync(t, src, null, CancellationToken.None);

        Assert.Equal(_data, File.ReadAllBytes(Landed(kind, "bild.jpg")));
        Assert.Equal([1, 2, 3], File.ReadAllBytes(Landed(kind, "bild (2).jpg")));
    }

    [ServerTheory]
    [InlineData(nameof(UploadKind.WebDav), "OK – WebDAV erreichbar.")]
    [InlineData(nameof(UploadKind.Ftps), "OK – FTPS-Verbindung hergestellt.")]
    [InlineData(nameof(UploadKind.Sftp), "OK – SFTP-Verbindung hergestellt.")]
    public async Task Test_ReachableServer_ReportsOk(string kind, string expected)
    {
        Assert.Equal(expected, await TransferService.TestAsync(Target(kind), CancellationToken.None));
    }

    [ServerTheory]
    [InlineData(nameof(UploadKind.WebDav))]
    [InlineData(nameof(UploadKind.Ftps))]
    [InlineData(nameof(UploadKind.Sftp))]
    public async Task Test_ClosedPort_ReportsError(string kind)
    {
        // Ein eben freigegebener Port: dort hört niemand
        var l = new TcpListener(IPAddress.Loopback, 0);
        l.Start();
        int port = ((IPEndPoint)l.LocalEndpoint).Port;
        l.Stop();
        var t = Target(kind);
        if (kind == nameof(UploadKind.WebDav)) t.Location = $"http://127.0.0.1:{port}";
        else t.Port = port;

        Assert.StartsWith("Fehler: ", await TransferService.TestAsync(t, CancellationToken.None));
    }

    [ServerFact]
    public async Task Ftps_SelfSignedCertificate_RefusedUnlessAccepted()
    {
        var t = Target(nameof(UploadKind.Ftps));
        t.AcceptAnyCertificate = false;

        Assert.StartsWith("Fehler: ", await TransferService.TestAsync(t, CancellationToken.None));
    }

    [ServerFact]
    public async Task Sftp_NewHostKey_PinnedOnceConfirmed()
    {
        var asked = new List<(string Host, string Fp)>();
        TransferService.ConfirmNewHostKey = (host, _, fp) => { asked.Add((host, fp)); return true; };
        var t = Target(nameof(UploadKind.Sftp));

        await TransferService.TestAsync(t, CancellationToken.None);
        await TransferService.UploadAsync(t, _tmp.Write("bild.jpg", _data), null, CancellationToken.None);

        // Nur beim ersten Verbinden gefragt, danach gilt der gespeicherte Schlüssel
        var (host, fp) = Assert.Single(asked);
        Assert.Equal(Env("SFTP"), host);
        Assert.Equal(fp, SettingsStore.Current.PinnedHostKeys[host]);
        Assert.True(File.Exists(Landed(nameof(UploadKind.Sftp), "bild.jpg")));
    }

    [ServerFact]
    public async Task Sftp_ChangedHostKey_RefusesUpload()
    {
        string host = Env("SFTP");
        SettingsStore.Current.PinnedHostKeys[host] = "AAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAA";
        var changed = new List<string>();
        TransferService.HostKeyChanged = (h, _, _) => changed.Add(h);

        await Assert.ThrowsAnyAsync<Exception>(() =>
            TransferService.UploadAsync(Target(nameof(UploadKind.Sftp)), _tmp.Write("bild.jpg", _data), null, CancellationToken.None));

        Assert.Equal([host], changed);
        Assert.Equal("AAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAA", SettingsStore.Current.PinnedHostKeys[host]);
        Assert.False(Directory.Exists(Path.GetDirectoryName(Landed(nameof(UploadKind.Sftp), "bild.jpg"))));
    }

    public void Dispose()
    {
        TransferService.ConfirmNewHostKey = null;
        TransferService.HostKeyChanged = null;
        SettingsStore.Current.PinnedHostKeys.Remove(Env("SFTP"));
        _tmp.Dispose();
    }
}

/// <summary>Skipped when the test servers are not running (plain dotnet test without .ci/servers).</summary>
sealed class ServerFactAttribute : FactAttribute
{
    internal static string? Missing =>
        string.IsNullOrEmpty(Environment.GetEnvironmentVariable("ELROTRO_TEST_SFTP")) ? "Testserver laufen nicht (.ci/servers start)" : null;

    public ServerFactAttribute() => Skip = Missing;
}

sealed class ServerTheoryAttribute : TheoryAttribute
{
    public ServerTheoryAttribute() => Skip = ServerFactAttribute.Missing;
}
