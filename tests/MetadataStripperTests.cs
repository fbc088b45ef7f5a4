using ElroTro.Services;
using ImageMagick;
using Xunit;

namespace ElroTro.Tests;

public sealed class MetadataStripperTests : IDisposable
{
    readonly TempDir _tmp = new();

    // 40×20, linker Streifen blau; EXIF mit Kamera, Seriennummer und GPS, dazu ein ICC-Profil
    string Image(string name, ushort orientation = 1)
    {
        using var img = new MagickImage(MagickColors.Red, 40, 20);
        using (var blue = new MagickImage(MagickColors.Blue, 10, 20)) img.Composite(blue, 0, 0);
        var exif = new ExifProfile();
        exif.SetValue(ExifTag.Model, "Cam X");
        exif.SetValue(ExifTag.SerialNumber, "12345");
        exif.SetValue(ExifTag.GPSLatitude, [new Rational(52, 1), new Rational(30, 1), new Rational(0, 1)]);
        exif.SetValue(ExifTag.GPSLatitudeRef, "N");
        exif.SetValue(ExifTag.Orientation, orientation);
        img.Orientation = (OrientationType)orientation;
        img.SetProfile(exif);
        img.SetProfile(ColorProfiles.AdobeRGB1998);
        img.Comment = "Urlaub";
        // PNG-Textblöcke
        img.SetAttribute("Author", "Max Mustermann");
        img.SetAttribute("Copyright", "(c) Max Mustermann");
        img.SetAttribute("Title", "Ferienhaus");
        var p = Path.Combine(_tmp.Path, name);
        img.Write(p);
        return p;
    }

    static Task<string> Strip(string path, StripMode mode, bool keep = true) =>
        MetadataStripper.StripAsync(path, new StripOptions { Mode = mode, KeepColorProfile = keep, KeepOrientation = keep });

    [Fact]
    public void Inspect_MarksGpsAndSerialAsSensitive()
    {
        var entries = MetadataStripper.Inspect(Image("a.jpg"));

        var gps = entries.Where(e => e.Name.StartsWith("GPS")).ToList();
        Assert.NotEmpty(gps);
        Assert.All(gps, e => Assert.True(e.Sensitive && e.Group.StartsWith("Standort")));
        Assert.True(entries.Single(e => e.Name == "SerialNumber").Sensitive);
        Assert.False(entries.Single(e => e.Name == "Model").Sensitive);
    }

    [Fact]
    public async Task All_Jpeg_DropsExifKeepsIcc_WithoutTouchingScanData()
    {
        var src = Image("a.jpg");

        var dest = await Strip(src, StripMode.All);

        using var r = new MagickImage(dest);
        Assert.Null(r.GetExifProfile());
        Assert.Null(r.Comment);
        Assert.Equal("Adobe RGB (1998)", r.GetColorProfile()?.Description);
        byte[] a = File.ReadAllBytes(src), b = File.ReadAllBytes(dest), sos = [0xFF, 0xDA];
        Assert.Equal(a[a.AsSpan().IndexOf(sos)..], b[b.AsSpan().IndexOf(sos)..]);
    }

    [Fact]
    public async Task All_Png_DropsIccWhenNotKept()
    {
        var dest = await Strip(Image("a.png"), StripMode.All, keep: false);

        using var r = new MagickImage(dest);
        Assert.Empty(r.ProfileNames);
        Assert.Null(r.Comment);
    }

    [Fact]
    public async Task All_RotatedWithoutKeepingOrientation_TurnsPixelsUpright()
    {
        var dest = await Strip(Image("a.jpg", orientation: 6), StripMode.All, keep: false);

        using var r = new MagickImage(dest);
        Assert.Null(r.GetExifProfile());
        Assert.Equal((20u, 40u), (r.Width, r.Height));
        // 90° im Uhrzeigersinn: der blaue linke Streifen liegt jetzt oben
        Assert.True(r.GetPixels().GetPixel(10, 2).ToColor()!.B > 200);
        Assert.True(r.GetPixels().GetPixel(10, 37).ToColor()!.R > 200);
    }

    [Fact]
    public async Task All_RotatedPng_KeepsNoTextFields()
    {
        var dest = await Strip(Image("a.png", orientation: 6), StripMode.All);

        Assert.DoesNotContain(MetadataStripper.Inspect(dest), e => e.Group == "Text");
    }

    [Fact]
    public async Task PersonalOnly_DropsGpsAndSerial_KeepsCameraModel()
    {
        var dest = await Strip(Image("a.webp"), StripMode.PersonalOnly);

        var entries = MetadataStripper.Inspect(dest);
        Assert.DoesNotContain(entries, e => e.Sensitive);
        Assert.Contains(entries, e => e.Name == "Model" && e.Value == "Cam X");
        Assert.Contains(entries, e => e.Group == "Farbprofil (ICC)");
    }

    [Fact]
    public async Task PersonalOnly_Png_DropsAuthorAndCopyrightText_KeepsTitle()
    {
        var src = Image("a.png");
        Assert.True(MetadataStripper.Inspect(src).Single(e => e.Name == "Author").Sensitive);

        var dest = await Strip(src, StripMode.PersonalOnly);

        using var r = new MagickImage(dest);
        Assert.Null(r.GetAttribute("Author"));
        Assert.Null(r.GetAttribute("Copyright"));
        Assert.Equal("Ferienhaus", r.GetAttribute("Title"));
    }

    [Fact]
    public async Task Copy_IsWrittenBesideOriginal_OriginalUnchanged()
    {
        var src = Image("Foto.jpg");
        var before = File.ReadAllBytes(src);

        var dest = await Strip(src, StripMode.All);

        Assert.Equal(Path.Combine(_tmp.Path, "Foto_bereinigt.jpg"), dest);
        Assert.Equal(before, File.ReadAllBytes(src));
    }

    [Fact]
    public void IsSupported_OnlyListedFormats()
    {
        Assert.True(MetadataStripper.IsSupported(@"C:\x\Bild.JPG"));
        Assert.False(MetadataStripper.IsSupported(@"C:\x\Bild.psd"));
    }

    public void Dispose() => _tmp.Dispose();
}
