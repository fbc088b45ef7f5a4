using ElroTro.Services;
using Xunit;

namespace ElroTro.Tests;

public class FileAssociationServiceTests
{
    [Theory]
    [InlineData("cr2", "Vorschau über „RAW-Bilderweiterung“")]
    [InlineData("png", "Windows-Vorschau integriert")]
    [InlineData("avif", "Vorschau über Windows-Codec (Store-Erweiterung)")]
    [InlineData("webm", "Videovorschau (Windows-Codec)")]
    [InlineData("svg", "Keine Windows-Vorschau ohne Zusatz-Handler (Symbol)")]
    [InlineData("psd", "")]
    [InlineData("xyz", "")]
    public void PreviewHint_ByKind(string ext, string expected) =>
        Assert.Equal(expected, FileAssociationService.PreviewHint(ext));
}
