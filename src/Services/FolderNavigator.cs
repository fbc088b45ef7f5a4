/*
 * Keeps an ordered list of the viewable files in one folder plus a cursor into it, for stepping
 * through images. Open fixes the folder and builds the list; SetSort, Refresh and the debounced
 * watcher rebuild it while trying to keep the current file selected. Watcher events are marshalled
 * to the WPF dispatcher and collapse into one rebuild 500 ms after the last event, after which
 * ListChanged fires. Sort options are read from SettingsStore.Current.
 */
using System.IO;
using System.Windows;
using System.Windows.Threading;

namespace ElroTro.Services;

public sealed class FolderNavigator : IDisposable
{
    public List<string> Files { get; private set; } = new();
    public int Index { get; private set; } = -1;
    public string? Directory { get; private set; }
    public bool UsedExplorerOrder { get; private set; }

    public string? Current => Index >= 0 && Index < Files.Count ? Files[Index] : null;
    public int Count => Files.Count;

    public event Action? ListChanged;

    private FileSystemWatcher? _watcher;
    private DispatcherTimer? _debounce;

    public void Open(string filePath)
    {
        // A full path is needed because Rebuild matches keepFile against the enumerated full
        // paths.
        filePath = Path.GetFullPath(filePath);
        Directory = Path.GetDirectoryName(filePath)!;
        Rebuild(keepFile: filePath);
        StartWatcher();
    }

    public void SetSort(SortMode mode, bool descending)
    {
        string? keep = Current;
        SettingsStore.Current.SortMode = mode;
        SettingsStore.Current.SortDescending = descending;
        Rebuild(keepFile: keep);
    }

    public void Refresh() => Rebuild(keepFile: Current);

    private void Rebuild(string? keepFile)
    {
        if (Directory == null) return;
        var s = SettingsStore.Current;
        List<string> files;
        try
        {
            files = System.IO.Directory.EnumerateFiles(Directory)
                .Where(FormatCatalog.IsSupported)
                .ToList();
        }
        catch { files = new(); }

        // The file in front counts even if it's an unsupported format
        if (keepFile != null && !files.Contains(keepFile, StringComparer.OrdinalIgnoreCase) && File.Exists(keepFile))
            files.Add(keepFile);

        // Explorer order only covers files it knows; the rest is appended in natural order
        // (StrCmpLogicalW – "2 before 10").
        UsedExplorerOrder = false;
        if (s.SortMode == SortMode.Explorer)
        {
            // SortDescending is not applied when an Explorer order is found; without one, files
            // are sorted logically and then reversed if descending.
            var explorerOrder = ExplorerOrder.TryGetOrder(Directory);
            if (explorerOrder != null)
            {
                var have = new HashSet<string>(files, StringComparer.OrdinalIgnoreCase);
                // Keeps only Explorer entries equal to a listed path, ignoring case, so names of
                // deleted or unsupported files drop out.
                var ordered = explorerOrder.Where(have.Contains).ToList();
                var rest = files.Except(ordered, StringComparer.OrdinalIgnoreCase)
                                .OrderBy(f => f, Comparer<string>.Create(Native.StrCmpLogicalW)).ToList();
                ordered.AddRange(rest);
                files = ordered;
                UsedExplorerOrder = true;
            }
            else
            {
                files.Sort(Native.StrCmpLogicalW);
                if (s.SortDescending) files.Reverse();
            }
        }
        else
        {
            files = Sort(files, s.SortMode, s.SortDescending);
        }

        Files = files;
        // Example: if keepFile was deleted, FindIndex gives -1 and the next line resets Index to
        // 0; an empty list leaves -1.
        Index = keepFile == null
            ? (files.Count > 0 ? 0 : -1)
            : files.FindIndex(f => string.Equals(f, keepFile, StringComparison.OrdinalIgnoreCase));
        if (Index < 0 && files.Count > 0) Index = 0;
    }

    private static List<string> Sort(List<string> files, SortMode mode, bool desc)
    {
        // Each mode orders ascending, and descending reverses the finished list, which also flips
        // files with equal keys. Type breaks ties by a logical compare of the full path.
        IOrderedEnumerable<string> ordered = mode switch
        {
            SortMode.Modified => files.OrderBy(f => SafeTime(f, false)),
            SortMode.Created => files.OrderBy(f => SafeTime(f, true)),
            SortMode.Size => files.OrderBy(f => SafeSize(f)),
            SortMode.Type => files.OrderBy(f => Path.GetExtension(f), StringComparer.OrdinalIgnoreCase)
                                  .ThenBy(f => f, Comparer<string>.Create(Native.StrCmpLogicalW)),
            _ => files.OrderBy(f => Path.GetFileName(f), Comparer<string>.Create(Native.StrCmpLogicalW)),
        };
        var list = ordered.ToList();
        if (desc) list.Reverse();
        return list;
    }

    /// <summary>
    /// Unreadable files get DateTime.MinValue (SafeSize gives 0), so they sort first when ascending
    /// instead of aborting the sort.
    /// </summary>
    private static DateTime SafeTime(string f, bool created)
    { try { return created ? File.GetCreationTimeUtc(f) : File.GetLastWriteTimeUtc(f); } catch { return DateTime.MinValue; } }

    private static long SafeSize(string f)
    { try { return new FileInfo(f).Length; } catch { return 0; } }

    public string? Next(bool wrap = true)
    {
        if (Files.Count == 0) return null;
        // At the end with wrap false, Index stays put and null is returned; Previous mirrors this
        // at the start.
        if (Index + 1 < Files.Count) Index++;
        else if (wrap) Index = 0;
        else return null;
        return Current;
    }

    public string? Previous(bool wrap = true)
    {
        if (Files.Count == 0) return null;
        if (Index - 1 >= 0) Index--;
        else if (wrap) Index = Files.Count - 1;
        else return null;
        return Current;
    }

    public string? First()
    {
        if (Files.Count == 0) return null;
        Index = 0;
        return Current;
    }

    public string? Last()
    {
        if (Files.Count == 0) return null;
        Index = Files.Count - 1;
        return Current;
    }

    public string? GoTo(int index)
    {
        if (index < 0 || index >= Files.Count) return null;
        Index = index;
        return Current;
    }

    /// <summary>Path of a neighbour (+1/-1) without changing the current position (for preloading).</summary>
    public string? PeekNeighbor(int delta)
    {
        if (Files.Count == 0) return null;
        // The double modulo keeps the result non-negative: with Index 0, delta -1 and Count 5,
        // ((-1 % 5) + 5) % 5 = 4, the last file.
        int j = ((Index + delta) % Files.Count + Files.Count) % Files.Count;
        return Files[j];
    }

    private void StartWatcher()
    {
        // Drops the watcher of a previous folder; if creating the new one fails, navigation still
        // works without live updates.
        _watcher?.Dispose();
        if (Directory == null) return;
        try
        {
            _watcher = new FileSystemWatcher(Directory)
            {
                EnableRaisingEvents = true,
                NotifyFilter = NotifyFilters.FileName | NotifyFilters.LastWrite,
            };
            // Only creations, deletions and renames trigger a rebuild; a pure content change
            // raises Changed, which has no handler.
            _watcher.Created += (_, _) => Kick();
            _watcher.Deleted += (_, _) => Kick();
            _watcher.Renamed += (_, _) => Kick();
        }
        catch { /* network drive etc. */ }
        _debounce ??= new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(500) };
        // Removing before adding keeps a single Tick handler when Open is called again.
        _debounce.Tick -= OnDebounce;
        _debounce.Tick += OnDebounce;
    }

    private void Kick()
    {
        // Restarting the timer on the dispatcher postpones the rebuild until 500 ms pass with no
        // further events.
        Application.Current?.Dispatcher.InvokeAsync(() =>
        {
            _debounce?.Stop();
            _debounce?.Start();
        });
    }

    private void OnDebounce(object? sender, EventArgs e)
    {
        _debounce?.Stop();
        Rebuild(keepFile: Current);
        ListChanged?.Invoke();
    }

    public void Dispose()
    {
        _watcher?.Dispose();
        _debounce?.Stop();
    }
}
