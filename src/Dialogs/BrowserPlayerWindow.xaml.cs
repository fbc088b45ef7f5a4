/*
 * Shows a single image or WebM file inside a WebView2 control by writing a small HTML page to the
 * temp folder and navigating to it. Initialization waits for the window's Loaded event and creates
 * a WebView2 environment whose user data lives under the settings directory. It then embeds the
 * file's URI in an img or video element. Any failure along the way shows a message and closes the
 * window.
 */
using System.IO;
using System.Windows;
using Microsoft.Web.WebView2.Core;
using ElroTro.Services;

namespace ElroTro.Dialogs;

/// <summary>Spielt BILDFORMATE im Chromium-Renderer des WebView2-Runtime (bei .webm die Video-Tags direkt).</summary>
public partial class BrowserPlayerWindow : Window
{
    private readonly string _file;
    /// <summary>
    /// Any exception from the version query counts as no runtime, so callers get false rather than
    /// an error.
    /// </summary>
    public static bool IsRuntimeAvailable
    {
        get { try { return !string.IsNullOrEmpty(CoreWebView2Environment.GetAvailableBrowserVersionString(null, null)); } catch { return false; } }
    }

    public BrowserPlayerWindow(string file)
    {
        InitializeComponent();
        Loc.Apply(this);
        _file = file;
        Title = Path.GetFileName(file) + Loc.T(" – Wiedergabe");
        Loaded += async (_, _) => await InitAsync();
    }

    private async Task InitAsync()
    {
        try
        {
            var env = await CoreWebView2Environment.CreateAsync(null, Path.Combine(SettingsStore.Dir, "WebView2"));
            await Web.EnsureCoreWebView2Async(env);
            Web.CoreWebView2.Settings.AreDefaultContextMenusEnabled = false;
            Web.CoreWebView2.Settings.IsStatusBarEnabled = false;
            // Only .webm, compared case-insensitively, takes the video path; every other extension
            // is shown as an image.
            var isVideo = Path.GetExtension(_file).ToLowerInvariant() == ".webm";
            var uri = new Uri(_file).AbsoluteUri;
            var media = isVideo
                ? $"<video id='m' src=\"{uri}\" autoplay loop muted controls></video>"
                : $"<img id='m' src=\"{uri}\">";
            // The wheel script multiplies the scale by 1.15 per notch up and divides by it per
            // notch down, clamped to 0.1–32. For example, two notches up from 1 give 1.3225.
            var html = "<!doctype html><meta charset=utf-8><style>html,body{margin:0;height:100%;background:#000;overflow:hidden}#m{position:absolute;inset:0;margin:auto;max-width:100%;max-height:100%;transform-origin:center}</style>"
                     + media + "<script>let z=1;addEventListener('wheel',e=>{z=Math.min(32,Math.max(.1,z*(e.deltaY<0?1.15:1/1.15)));document.getElementById('m').style.transform='scale('+z+')'});</script>";
            var dir = Path.Combine(Path.GetTempPath(), "ElroTro");
            Directory.CreateDirectory(dir);
            // Each player has its own page file, removed when its window closes.
            var path = Path.Combine(dir, "player-" + Guid.NewGuid().ToString("N") + ".html");
            File.WriteAllText(path, html);
            // Deletion errors are ignored, so closing never fails because of the page file.
            Closed += (_, _) => { try { File.Delete(path); } catch { } };
            Web.CoreWebView2.Navigate(new Uri(path).AbsoluteUri);
        }
        catch (Exception ex)
        {
            MessageBox.Show(this, Loc.T("Wiedergabe nicht möglich: ") + ex.Message, "ElroTro");
            Close();
        }
    }
}
