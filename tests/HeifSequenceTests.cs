using System.Buffers.Binary;
using System.Text;
using ElroTro.Services;
using Xunit;

namespace ElroTro.Tests;

public sealed class HeifSequenceTests : IDisposable
{
    readonly TempDir _tmp = new();

    static byte[] U32(uint v) { var b = new byte[4]; BinaryPrimitives.WriteUInt32BigEndian(b, v); return b; }

    static byte[] Box(string type, params byte[][] content)
    {
        var body = content.SelectMany(c => c).ToArray();
        return [.. U32((uint)body.Length + 8), .. Encoding.ASCII.GetBytes(type), .. body];
    }

    static byte[] Ftyp(params string[] brands) =>
        Box("ftyp", Encoding.ASCII.GetBytes(brands[0]), U32(0), Encoding.ASCII.GetBytes(string.Concat(brands[1..])));

    // trak/mdia mit hdlr, mdhd (Version 0 oder 1) und minf/stbl/stts
    static byte[] Trak(string handler, uint timescale, int mdhdVersion, params (uint count, uint delta)[] stts)
    {
        var hdlr = Box("hdlr", new byte[4], new byte[4], Encoding.ASCII.GetBytes(handler), new byte[13]);
        var mdhd = mdhdVersion == 1
            ? Box("mdhd", [1, 0, 0, 0], new byte[16], U32(timescale), new byte[12])
            : Box("mdhd", new byte[4], new byte[8], U32(timescale), new byte[8]);
        var entries = stts.SelectMany(e => U32(e.count).Concat(U32(e.delta))).ToArray();
        var sttsBox = Box("stts", new byte[4], U32((uint)stts.Length), entries);
        return Box("trak", Box("mdia", hdlr, mdhd, Box("minf", Box("stbl", sttsBox))));
    }

    string File(byte[] ftyp, params byte[][] traks) => _tmp.Write("seq.heics", [.. ftyp, .. Box("moov", traks)]);

    static double[] Ms(List<TimeSpan>? d) => d!.Select(t => t.TotalMilliseconds).ToArray();

    [Fact]
    public void PictTrack_GivesDelaysPerFrame()
    {
        var p = File(Ftyp("heic", "mif1", "msf1"), Trak("pict", 1000, 0, (2, 100), (1, 250)));

        Assert.Equal([100, 100, 250], Ms(HeifSequence.TryReadDelays(p)));
    }

    [Fact]
    public void PictTrack_WinsOverEarlierVideTrack()
    {
        var p = File(Ftyp("heic", "msf1"), Trak("vide", 1000, 0, (2, 500)), Trak("pict", 1000, 0, (2, 40)));

        Assert.Equal([40, 40], Ms(HeifSequence.TryReadDelays(p)));
    }

    [Fact]
    public void VideTrackAlone_IsUsed_WithVersion1Mdhd()
    {
        var p = File(Ftyp("hevc"), Trak("vide", 600, 1, (3, 60)));

        Assert.Equal([100, 100, 100], Ms(HeifSequence.TryReadDelays(p)));
    }

    [Fact]
    public void SingleFrame_IsNoSequence() =>
        Assert.Null(HeifSequence.TryReadDelays(File(Ftyp("heic", "msf1"), Trak("pict", 1000, 0, (1, 100)))));

    [Fact]
    public void WithoutSequenceBrand_IsNoSequence() =>
        Assert.Null(HeifSequence.TryReadDelays(File(Ftyp("heic", "mif1"), Trak("pict", 1000, 0, (5, 100)))));

    [Fact]
    public void HugeSampleCount_IsCapped() =>
        Assert.Equal(20000, HeifSequence.TryReadDelays(File(Ftyp("heic", "msf1"), Trak("pict", 1000, 0, (4_000_000_000, 1))))!.Count);

    public void Dispose() => _tmp.Dispose();
}
