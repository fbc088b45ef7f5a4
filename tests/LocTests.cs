using ElroTro.Services;
using Xunit;

namespace ElroTro.Tests;

public sealed class LocTests : IDisposable
{
    [Fact]
    public void English_TranslatesKnownText()
    {
        Loc.Init("en");

        Assert.Equal("Windows preview built in", Loc.T("Windows-Vorschau integriert"));
        Assert.Equal("Unknown SFTP server\n\nnas:22\nKey type: ed25519\nFingerprint (SHA256): ab\n\nTrust this server and remember the key?",
            Loc.F("Unbekannter SFTP-Server\n\n{0}\nSchlüsseltyp: {1}\nFingerprint (SHA256): {2}\n\nDiesem Server vertrauen und den Schlüssel merken?", "nas:22", "ed25519", "ab"));
    }

    [Fact]
    public void English_UnknownTextStaysGerman()
    {
        Loc.Init("en");

        Assert.Equal("Gibt es nicht im Katalog", Loc.T("Gibt es nicht im Katalog"));
    }

    [Fact]
    public void German_ReturnsKeyUnchanged()
    {
        Loc.Init("de");

        Assert.Equal("de", Loc.Code);
        Assert.Equal("Windows-Vorschau integriert", Loc.T("Windows-Vorschau integriert"));
    }

    [Fact]
    public void UnsupportedLanguage_FallsBackToEnglish()
    {
        Loc.Init("pl");

        Assert.Equal("en", Loc.Code);
        Assert.Equal("Windows preview built in", Loc.T("Windows-Vorschau integriert"));
    }

    public void Dispose() => Loc.Init("de");
}
