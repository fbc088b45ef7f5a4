using System.Text;
using ElroTro.Services;
using ImageMagick;
using Xunit;

namespace ElroTro.Tests;

public sealed class ImageLoaderTests : IDisposable
{
    readonly TempDir _tmp = new();

    [Fact]
    public void AnimatedWebp_IsDetected()
    {
        using var col = new MagickImageCollection();
        foreach (var c in new[] { MagickColors.Red, MagickColors.Blue })
            col.Add(new MagickImage(c, 8, 8) { AnimationDelay = 10 });
        var p = Path.Combine(_tmp.Path, "anim.webp");
        col.Write(p, MagickFormat.WebP);

        Assert.True(ImageLoader.IsAnimatedWebp(p));
    }

    [Fact]
    public void StillWebp_IsNotAnimated()
    {
        using var img = new MagickImage(MagickColors.Red, 8, 8);
        var p = Path.Combine(_tmp.Path, "still.webp");
        img.Write(p, MagickFormat.WebP);

        Assert.False(ImageLoader.IsAnimatedWebp(p));
    }

    static byte[] Ftyp(string major, string compatible) =>
        [0, 0, 0, (byte)(16 + compatible.Length), .. Encoding.ASCII.GetBytes("ftyp" + major), 0, 0, 0, 0, .. Encoding.ASCII.GetBytes(compatible)];

    [Fact]
    public void AvifWithAvisBrand_IsSequence() =>
        Assert.True(ImageLoader.IsAvifSequence(_tmp.Write("seq.avif", Ftyp("avis", "avifmif1msf1"))));

    [Fact]
    public void AvifStill_IsNoSequence() =>
        Assert.False(ImageLoader.IsAvifSequence(_tmp.Write("still.avif", Ftyp("avif", "avifmif1miaf"))));

    public void Dispose() => _tmp.Dispose();
}
