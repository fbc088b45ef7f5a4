using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Text;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Windows.Globalization;
using Windows.Graphics.Imaging;
using WinOcr = Windows.Media.Ocr;

namespace ElroTro.Services;

// Texterkennung über Windows OCR; die Sprachpakete kommen als optionale Windows-Funktionen.
public static class OcrService
{
    // The five wanted languages, with the region of their OCR capability.
    private static readonly string[] PackTags = { "de-DE", "en-US", "fr-FR", "es-ES", "it-IT" };

    private const string NoLanguage = "Es ist keine OCR-Sprache installiert.\nEinstellungen → „OCR-Sprachpakete installieren“ (oder Windows: Zeit und Sprache → Sprache → Optionale Funktionen → Texterkennung).";

    public static List<string> AvailableLanguageTags() =>
        WinOcr.OcrEngine.AvailableRecognizerLanguages.Select(l => l.LanguageTag).ToList();

    /// <summary>Codes (de, en, fr, es, it) mit installierter OCR-Sprache.</summary>
    public static List<string> InstalledWantedCodes()
    {
        var installed = AvailableLanguageTags().Select(Code).ToHashSet();
        return PackTags.Select(Code).Where(installed.Contains).ToList();
    }

    private static string Code(string tag) => tag.Split('-')[0].ToLowerInvariant();

    /// <summary>Installiert die fehlenden OCR-Pakete per erhöhter PowerShell; null = Erfolg, sonst Fehlertext.</summary>
    public static string? InstallMissingLanguagePacks()
    {
        var installed = InstalledWantedCodes();
        var missing = PackTags.Where(t => !installed.Contains(Code(t))).ToList();
        if (missing.Count == 0) return null;
        // An elevated process's output cannot be redirected, so the script leaves its error text
        // in a temp file.
        string errFile = Path.GetTempFileName();
        try
        {
            string script = "try { " +
                string.Join("; ", missing.Select(t => $"Add-WindowsCapability -Online -Name 'Language.OCR~~~{t}~0.0.1.0' -ErrorAction Stop | Out-Null")) +
                $" }} catch {{ $_.Exception.Message | Out-File -Encoding utf8 '{errFile.Replace("'", "''")}'; exit 1 }}";
            var psi = new ProcessStartInfo("powershell.exe",
                "-NoProfile -ExecutionPolicy Bypass -EncodedCommand " + Convert.ToBase64String(Encoding.Unicode.GetBytes(script)))
            { UseShellExecute = true, Verb = "runas", WindowStyle = ProcessWindowStyle.Hidden };
            using var p = Process.Start(psi)!;
            p.WaitForExit();
            if (p.ExitCode == 0) return null;
            string msg = File.ReadAllText(errFile).Trim();
            return Loc.T("Fehler: ") + (msg.Length > 0 ? msg : $"PowerShell {p.ExitCode}");
        }
        // A declined elevation prompt lands here as well.
        catch (Exception ex) { return ex.Message; }
        finally { File.Delete(errFile); }
    }

    public static string LabelFor(string tag) => tag switch
    {
        "multi" => Loc.T("Mehrsprachig (DE/EN/FR/ES/IT automatisch)"),
        "" => Loc.T("Automatisch (Windows-Sprachen)"),
        _ => new Language(tag).DisplayName,
    };

    /// <summary>Erkennt den Text des Bildes; Wortrechtecke in Bildpixeln.</summary>
    public static async Task<List<OcrLine>> RecognizeAsync(BitmapSource frame)
    {
        // OCR limits the edge length: larger frames are scaled down, the rectangles back up.
        double scale = Math.Min(1d, WinOcr.OcrEngine.MaxImageDimension / (double)Math.Max(frame.PixelWidth, frame.PixelHeight));
        BitmapSource src = scale < 1 ? new TransformedBitmap(frame, new ScaleTransform(scale, scale)) : frame;
        var bgra = new FormatConvertedBitmap(src, PixelFormats.Pbgra32, null, 0);
        int w = bgra.PixelWidth, h = bgra.PixelHeight;
        var pixels = new byte[w * h * 4];
        bgra.CopyPixels(pixels, w * 4, 0);
        using var bitmap = SoftwareBitmap.CreateCopyFromBuffer(pixels.AsBuffer(), BitmapPixelFormat.Bgra8, w, h, BitmapAlphaMode.Premultiplied);

        WinOcr.OcrResult? best = null;
        foreach (var engine in Engines())
        {
            var result = await engine.RecognizeAsync(bitmap);
            if (best == null || Recognised(result) > Recognised(best)) best = result;
        }
        if (best == null) throw new InvalidOperationException(Loc.T(NoLanguage));
        return best.Lines.Select(l => new OcrLine(l.Text, l.Words.Select(wd => new OcrWord(wd.Text,
            wd.BoundingRect.X / scale, wd.BoundingRect.Y / scale, wd.BoundingRect.Width / scale, wd.BoundingRect.Height / scale)).ToList())).ToList();
    }

    private static int Recognised(WinOcr.OcrResult r) => r.Text.Count(char.IsLetterOrDigit);

    // "multi": every installed one of the five; "": the user's profile languages; else that tag.
    private static List<WinOcr.OcrEngine> Engines()
    {
        string tag = SettingsStore.Current.OcrLanguageTag;
        IEnumerable<WinOcr.OcrEngine?> engines = tag switch
        {
            "multi" => WinOcr.OcrEngine.AvailableRecognizerLanguages
                .Where(l => PackTags.Any(t => Code(t) == Code(l.LanguageTag)))
                .DistinctBy(l => Code(l.LanguageTag))
                .Select(WinOcr.OcrEngine.TryCreateFromLanguage),
            "" => new[] { WinOcr.OcrEngine.TryCreateFromUserProfileLanguages() },
            _ => new[] { WinOcr.OcrEngine.TryCreateFromLanguage(new Language(tag)) },
        };
        return engines.OfType<WinOcr.OcrEngine>().ToList();
    }
}
