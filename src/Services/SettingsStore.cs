/*
 * AppSettings is a mutable settings object whose property initializers act as defaults.
 * SettingsStore holds one process-wide Current instance. Load replaces it from settings.json under
 * the user's roaming AppData folder, and Save writes it back as indented JSON. Because
 * System.Text.Json only assigns properties present in the file, keys missing from an older file
 * keep their initializer defaults. Errors are swallowed: a failed Load falls back to a fresh
 * default instance, and a failed Save is simply skipped.
 */
using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace ElroTro.Services;

public sealed class AppSettings
{
    /// <summary>
    /// Written as the enum member's name rather than a number, because of the
    /// JsonStringEnumConverter in the serializer options.
    /// </summary>
    public SortMode SortMode { get; set; }
    public bool SortDescending { get; set; }
    public double SlideshowSeconds { get; set; } = 4;
    public bool SlideshowLoop { get; set; } = true;
    public bool SlideshowStartsFullscreen { get; set; } = true;
    public double FullscreenBackdropOpacity { get; set; } = 0.86;
    public bool UpscaleInWindow { get; set; } = true;
    public bool UseOpenCl { get; set; }
    public int PreloadCount { get; set; } = 3;
    public bool PrintPhotoStyle { get; set; } = true;
    /// <summary>Fensterhintergrund durchscheinend machen.</summary>
    public bool WindowTransparency { get; set; } = true;
    public double WindowBackdropOpacity { get; set; } = 0.88;
    public bool FilmstripAutoFade { get; set; } = true;
    public int FadeDelayMs { get; set; } = 2200;
    public int ThumbnailSize { get; set; } = 84;
    /// <summary>false schaltet das GPU-Zeichnen ab, falls ein Treiber Probleme macht.</summary>
    public bool HardwareAcceleration { get; set; } = true;
    public string EditorPath { get; set; } = "";
    public string EditorName { get; set; } = "";
    public bool EditorLookupDone { get; set; }
    public bool RememberWindow { get; set; } = true;
    public bool WindowMaximized { get; set; }
    /// <summary>
    /// NaN means no stored position yet. It round-trips as the JSON string "NaN" because named
    /// floating-point literals are allowed.
    /// </summary>
    public double WindowLeft { get; set; } = double.NaN;
    public double WindowTop { get; set; } = double.NaN;
    public double WindowWidth { get; set; } = 1280;
    public double WindowHeight { get; set; } = 820;

    /// <summary>"auto" für die Oberflächensprache des Systems, sonst ein Sprachcode wie "de" oder "en".</summary>
    public string UiLanguage { get; set; } = "auto";
    public string OcrLanguageTag { get; set; } = "multi";
    public string DefaultUploadTargetId { get; set; } = "";
    public List<UploadTarget> UploadTargets { get; set; } = new();
    /// <summary>SSH-Host-Fingerprints, auf die einmal geprüft wurde, key = "host:port".</summary>
    public Dictionary<string, string> PinnedHostKeys { get; set; } = new();
    public bool WarnOnOverwrite { get; set; } = true;
}

public static class SettingsStore
{
    private static readonly JsonSerializerOptions Json = new()
    {
        WriteIndented = true,
        // WindowLeft/WindowTop default to NaN ("no position yet"), which JSON cannot hold as a number.
        NumberHandling = JsonNumberHandling.AllowNamedFloatingPointLiterals,
        Converters = { new JsonStringEnumConverter() }
    };

    /// <summary>
    /// Recomputed on every access rather than cached.
    /// </summary>
    public static string Dir =>
        Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData), "ElroTro");

    public static string FilePath => Path.Combine(Dir, "settings.json");

    public static AppSettings Current { get; private set; } = new();

    /// <summary>
    /// Without a settings file, Current keeps its existing instance. Malformed JSON or a read error
    /// discards the whole file in favour of all defaults, and a literal JSON null also yields
    /// defaults.
    /// </summary>
    public static void Load()
    {
        try
        {
            if (File.Exists(FilePath))
                Current = JsonSerializer.Deserialize<AppSettings>(File.ReadAllText(FilePath), Json) ?? new AppSettings();
        }
        catch { Current = new AppSettings(); }
    }

    /// <summary>
    /// Creates the folder first so the very first save works. Callers change Current and then call
    /// this to persist it.
    /// </summary>
    public static void Save()
    {
        try
        {
            Directory.CreateDirectory(Dir);
            File.WriteAllText(FilePath, JsonSerializer.Serialize(Current, Json));
        }
        catch { /* Einstellungen sind nicht kritisch */ }
    }
}
