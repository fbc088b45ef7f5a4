using ElroTro.Services;
using Xunit;

namespace ElroTro.Tests;

public class FormatCatalogTests
{
    [Theory]
    [InlineData("C:/Bilder/urlaub.JPEG")]
    [InlineData(".JPEG")]
    [InlineData("JPEG")]
    public void NormalizeExt_GivesLowercaseWithoutDot(string input) =>
        Assert.Equal("jpeg", FormatCatalog.NormalizeExt(input));

    [Fact]
    public void Get_FindsKindIgnoringCase()
    {
        Assert.Equal(FormatKind.Raw, FormatCatalog.Get("foto.CR2")?.Kind);
        Assert.True(FormatCatalog.IsSupported("film.WebM"));
    }

    [Theory]
    [InlineData("notiz.txt")]
    [InlineData("ohne_endung")]
    public void UnknownOrMissingExt_IsNotSupported(string path)
    {
        Assert.Null(FormatCatalog.Get(path));
        Assert.False(FormatCatalog.IsSupported(path));
    }

    [Fact]
    public void OpenFileDialogFilter_HasAllPatternsAndAllFiles()
    {
        var parts = FormatCatalog.OpenFileDialogFilter().Split('|');

        Assert.Equal(4, parts.Length);
        Assert.Equal("Alle Bilder und Animationen", parts[0]);
        var patterns = parts[1].Split(';');
        Assert.Equal(FormatCatalog.Formats.Count, patterns.Length);
        Assert.Contains("*.heic", patterns);
        Assert.Equal(["Alle Dateien", "*.*"], parts[2..]);
    }
}
