using ElroTro.Services;
using ImageMagick;
using Xunit;

namespace ElroTro.Tests;

public class EmbeddedPreviewTests
{
    static byte[] Tiff(OrientationType o, string endian)
    {
        using var img = new MagickImage(MagickColors.Gray, 4, 4) { Orientation = o };
        img.Settings.SetDefine(MagickFormat.Tiff, "endian", endian);
        return img.ToByteArray(MagickFormat.Tiff);
    }

    [Fact]
    public void LittleEndianTiff_GivesOrientation() =>
        Assert.Equal(6, EmbeddedPreview.TiffOrientation(Tiff(OrientationType.RightTop, "lsb")));

    [Fact]
    public void BigEndianTiff_GivesOrientation() =>
        Assert.Equal(8, EmbeddedPreview.TiffOrientation(Tiff(OrientationType.LeftBottom, "msb")));

    [Fact]
    public void OutOfRangeValue_GivesDefault()
    {
        // II, IFD bei 8, ein Eintrag: Tag 274, SHORT, Anzahl 1, Wert 9
        byte[] b = [(byte)'I', (byte)'I', 42, 0, 8, 0, 0, 0, 1, 0, 0x12, 0x01, 3, 0, 1, 0, 0, 0, 9, 0, 0, 0, 0, 0, 0, 0];

        Assert.Equal(1, EmbeddedPreview.TiffOrientation(b));
    }

    [Fact]
    public void NonTiff_GivesDefault()
    {
        using var img = new MagickImage(MagickColors.Gray, 4, 4);

        Assert.Equal(1, EmbeddedPreview.TiffOrientation(img.ToByteArray(MagickFormat.Png)));
    }
}
