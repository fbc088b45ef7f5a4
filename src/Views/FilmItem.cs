/*
 * One file entry for an image list, with its path, a size value fixed at construction, its file
 * name and upper-case extension. The thumbnail raises PropertyChanged when set, so bound views
 * update once it arrives.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Media.Imaging;

namespace ElroTro.Views;

public sealed class FilmItem : INotifyPropertyChanged
{
    private BitmapSource? _thumb;
    public FilmItem(string path, int size) { Path = path; Size = size; }
    public string Path { get; }
    public int Size { get; }
    public string Name => System.IO.Path.GetFileName(Path);
    public string Ext => System.IO.Path.GetExtension(Path).TrimStart('.').ToUpperInvariant();
    public Visibility ExtVisibility
    {
        get
        {
            // The extension label is hidden for these four formats and shown for all others,
            // including files without an extension.
            return Ext is "JPG" or "JPEG" or "PNG" or "BMP" ? Visibility.Collapsed : Visibility.Visible;
        }
    }
    public bool ThumbRequested { get; set; }
    public BitmapSource? Thumb
    {
        get => _thumb;
        set { _thumb = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Thumb))); }
    }
    public event PropertyChangedEventHandler? PropertyChanged;
}
