using ElroTro.Services;
using Xunit;

namespace ElroTro.Tests;

public sealed class TransferServiceTests : IDisposable
{
    readonly TempDir _tmp = new();
    /// <summary>
    /// Values run 0..255 and then wrap, so byte 256 is 0 again and the content is not one repeated
    /// value.
    /// </summary>
    readonly byte[] _data = Enumerable.Range(0, 5000).Select(i => (byte)i).ToArray();

    sealed class Sink : IProgress<double>
    {
        public List<double> Seen { get; } = new();
        public void Report(double v) => Seen.Add(v);
    }

    /// <summary>
    /// Two levels that do not exist yet, so the upload has to create the nested folders.
    /// </summary>
    UploadTarget Folder(bool overwrite = false) =>
        new() { Kind = UploadKind.Folder, Location = Path.Combine(_tmp.Path, "ziel", "unter"), Overwrite = overwrite };

    [Fact]
    public async Task Upload_CreatesFolderAndCopiesBytes()
    {
        var src = _tmp.Write("bild.jpg", _data);
        var t = Folder();
        var sink = new Sink();

        await TransferService.UploadAsync(t, src, sink, CancellationToken.None);

        Assert.Equal(_data, File.ReadAllBytes(Path.Combine(t.Location, "bild.jpg")));
        // The last progress report must be exactly 1.0.
        Assert.Equal(1.0, sink.Seen[^1]);
    }

    [Fact]
    public async Task SecondUpload_WithoutOverwrite_GetsNumberedName()
    {
        var src = _tmp.Write("bild.jpg", _data);
        var t = Folder();
        await TransferService.UploadAsync(t, src, null, CancellationToken.None);
        // The source gets different bytes so the assertions can tell which upload ended up in
        // which file.
        File.WriteAllBytes(src, [1, 2, 3]);

        await TransferService.UploadAsync(t, src, null, CancellationToken.None);

        Assert.Equal(_data, File.ReadAllBytes(Path.Combine(t.Location, "bild.jpg")));
        // The first copy keeps its name, and the second gets " (2)" before the extension.
        Assert.Equal([1, 2, 3], File.ReadAllBytes(Path.Combine(t.Location, "bild (2).jpg")));
    }

    [Fact]
    public async Task SecondUpload_WithOverwrite_ReplacesFile()
    {
        var src = _tmp.Write("bild.jpg", _data);
        var t = Folder(overwrite: true);
        await TransferService.UploadAsync(t, src, null, CancellationToken.None);
        File.WriteAllBytes(src, [1, 2, 3]);

        await TransferService.UploadAsync(t, src, null, CancellationToken.None);

        Assert.Equal([1, 2, 3], File.ReadAllBytes(Path.Combine(t.Location, "bild.jpg")));
        // Overwrite leaves no numbered copy next to the file.
        Assert.Single(Directory.GetFiles(t.Location));
    }

    [Fact]
    public async Task Upload_WithoutLocation_Throws()
    {
        var src = _tmp.Write("bild.jpg", _data);
        // A location that holds only whitespace counts as missing.
        var t = new UploadTarget { Kind = UploadKind.Folder, Location = " " };

        await Assert.ThrowsAsync<InvalidOperationException>(() => TransferService.UploadAsync(t, src, null, CancellationToken.None));
    }

    [Fact]
    public async Task Upload_MissingSource_Throws()
    {
        await Assert.ThrowsAsync<FileNotFoundException>(() =>
            TransferService.UploadAsync(Folder(), Path.Combine(_tmp.Path, "fehlt.jpg"), null, CancellationToken.None));
    }

    [Fact]
    public async Task Test_Folder_ReportsWhetherFolderExists()
    {
        var ok = await TransferService.TestAsync(new UploadTarget { Kind = UploadKind.Folder, Location = _tmp.Path }, CancellationToken.None);
        // Nothing in this test creates the Folder() path, so it is reported as not found.
        var missing = await TransferService.TestAsync(Folder(), CancellationToken.None);

        Assert.Equal("OK – Ordner erreichbar.", ok);
        Assert.Equal("Ordner nicht gefunden oder nicht erreichbar.", missing);
    }

    public void Dispose() => _tmp.Dispose();
}
