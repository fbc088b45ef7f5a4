using ElroTro.Services;
using Xunit;

namespace ElroTro.Tests;

public sealed class SettingsStoreTests : IDisposable
{
    public SettingsStoreTests()
    {
        // "null" in der Datei setzt Current auf Standardwerte zurück
        Directory.CreateDirectory(SettingsStore.Dir);
        File.WriteAllText(SettingsStore.FilePath, "null");
        SettingsStore.Load();
        File.Delete(SettingsStore.FilePath);
    }

    [Fact]
    public void SaveThenLoad_RestoresValues()
    {
        var s = SettingsStore.Current;
        s.SortMode = SortMode.Modified;
        s.SlideshowSeconds = 7.5;
        s.UploadTargets.Add(new UploadTarget { Name = "NAS", Kind = UploadKind.Sftp, Port = 2222 });
        s.PinnedHostKeys["nas:2222"] = "abc";
        SettingsStore.Save();

        s.SlideshowSeconds = 1;
        s.UploadTargets.Clear();
        SettingsStore.Load();

        var r = SettingsStore.Current;
        Assert.Equal(SortMode.Modified, r.SortMode);
        Assert.Equal(7.5, r.SlideshowSeconds);
        var t = Assert.Single(r.UploadTargets);
        Assert.Equal(("NAS", UploadKind.Sftp, 2222), (t.Name, t.Kind, t.Port));
        Assert.Equal("abc", r.PinnedHostKeys["nas:2222"]);
        // Enums stehen als Namen in der Datei
        Assert.Contains("\"Modified\"", File.ReadAllText(SettingsStore.FilePath));
    }

    [Fact]
    public void Load_CorruptFile_GivesDefaults()
    {
        SettingsStore.Current.SlideshowSeconds = 9;
        File.WriteAllText(SettingsStore.FilePath, "{ \"SlideshowSeconds\": ");

        SettingsStore.Load();

        Assert.Equal(4, SettingsStore.Current.SlideshowSeconds);
        Assert.Equal("auto", SettingsStore.Current.UiLanguage);
    }

    [Fact]
    public void Load_MissingFile_KeepsCurrent()
    {
        SettingsStore.Current.SlideshowSeconds = 9;

        SettingsStore.Load();

        Assert.Equal(9, SettingsStore.Current.SlideshowSeconds);
    }

    public void Dispose() => File.Delete(SettingsStore.FilePath);
}
