/*
 * Lets the user pick images from a file list, lays them out several to a page, previews one page
 * and prints every page to a chosen printer. The constructor builds the image tiles (skipping
 * videos), the per-page choices and the printer list, and a printer change refills the paper and
 * quality lists from that printer's capabilities and ticket. Refresh samples thumbnail aspect
 * ratios, asks MakePlan for the grid and orientation that give the largest tiles, and renders the
 * current page through BuildPage. Printing reuses the same plan with full images downscaled to the
 * chosen resolution, collects the pages in a FixedDocument and sends it with a ticket built from
 * the selections. The flags _loading, _busy and _closed and the counter _version decide when
 * Refresh runs and which async result may still touch the window.
 */
using System.ComponentModel;
using System.IO;
using System.Printing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using ElroTro.Services;
using Brushes = System.Windows.Media.Brushes;
using Size = System.Windows.Size;

namespace ElroTro.Dialogs;

public partial class ContactSheetWindow : Window
{
    /// <summary>Eine Auswahl-Kachel.</summary>
    public sealed class ImgItem : INotifyPropertyChanged
    {
        /// <summary>
        /// Index is the tile's position in _items; selection and printing are ordered by it, not by
        /// the order of clicks.
        /// </summary>
        public ImgItem(string path, int index) { FilePath = path; Index = index; }
        public string FilePath { get; }
        public int Index { get; }
        /// <summary>
        /// Used as the caption text under each printed or previewed image.
        /// </summary>
        public string Name => Path.GetFileName(FilePath);
        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// Stays null until the background load has finished; a failed or empty load leaves it null
        /// for good.
        /// </summary>
        private BitmapSource? _thumb;
        /// <summary>
        /// Makes the load start at most once per item, on the first read of Thumb.
        /// </summary>
        private bool _requested;
        public BitmapSource? Thumb
        {
            get
            {
                // The first read returns null and starts the load without awaiting it;
                // PropertyChanged later prompts a re-read, which finds _requested already set and
                // gets the finished image.
                if (!_requested) { _requested = true; _ = LoadAsync(); }
                return _thumb;
            }
        }

        /// <summary>
        /// The task is discarded by the getter, so every exception must be swallowed here rather
        /// than escaping unobserved.
        /// </summary>
        private async Task LoadAsync()
        {
            try
            {
                BitmapSource? t = await ThumbnailService.GetAsync(FilePath, ThumbSize);
                if (t == null) return;
                _thumb = t;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Thumb)));
            }
            catch { }
        }
    }

    /// <summary>
    /// W and H are in DIPs with W the shorter side; Size is null for the built-in A4 entry, so no
    /// media size is put into the ticket for it.
    /// </summary>
    private sealed record PaperItem(string Label, PageMediaSize? Size, double W, double H)
    {
        public override string ToString() => Label;
    }
    /// <summary>
    /// Res is copied into the print ticket as is, and its X value also caps the image resolution
    /// when printing.
    /// </summary>
    private sealed record QualityItem(string Label, PageResolution? Res)
    {
        public override string ToString() => Label;
    }
    private sealed record PrinterItem(PrintQueue Queue)
    {
        public override string ToString() => Queue.Name;
    }
    /// <summary>
    /// N is the number of tiles per page; Label is the text the combo box shows.
    /// </summary>
    private sealed record CountItem(int N, string Label)
    {
        public override string ToString() => Label;
    }
    /// <summary>
    /// All values are in DIPs: the page size after any orientation swap, the grid, the width of one
    /// cell, the image box height per cell without the caption, and the caption height.
    /// </summary>
    private sealed record Plan(double PageW, double PageH, bool Landscape, int Cols, int Rows,
        double CellW, double ImgH, double CapH)
    {
        public double Ox => MarginDip;
        public double Oy => MarginDip;
        /// <summary>
        /// Distance between the tops of two rows: image box, caption strip and gap. The horizontal
        /// step is CellW plus GapDip.
        /// </summary>
        public double StepY => ImgH + CapH + GapDip;
    }

    private const double Dip = 96;            // DIPs pro Zoll
    /// <summary>
    /// 96 / 2.54 is about 37.8 DIPs per cm, so the margin below is about 18.9 DIPs and the gap
    /// about 11.3 DIPs.
    /// </summary>
    private const double CmToDip = Dip / 2.54;
    private const double MarginDip = 0.5 * CmToDip;
    private const double GapDip = 0.3 * CmToDip;
    private const double CaptionH = 14;
    /// <summary>
    /// Pixel size requested from ThumbnailService for tiles, preview cells and aspect sampling
    /// alike.
    /// </summary>
    private const int ThumbSize = 120;

    private readonly List<ImgItem> _items = new();
    /// <summary>
    /// While true, selection and option handlers skip Refresh; it stays true until the constructor
    /// has filled every list.
    /// </summary>
    private bool _loading = true;
    /// <summary>
    /// Set for the whole print run; Refresh and selection handling ignore changes during it.
    /// </summary>
    private bool _busy;
    /// <summary>
    /// Checked after each await so no UI is touched once the window is gone.
    /// </summary>
    private bool _closed;
    /// <summary>
    /// _page is the zero-based preview page; _version rises with every Refresh so older, still
    /// awaiting runs can tell they are stale.
    /// </summary>
    private int _page, _version;
    /// <summary>
    /// Ticket chosen in the full printer dialog; it belongs to one queue and is dropped when the
    /// printer changes.
    /// </summary>
    private PrintTicket? _baseTicket;

    public ContactSheetWindow(IReadOnlyList<string> files, string current)
    {
        InitializeComponent();
        Loc.Apply(this);
        Closed += (_, _) => _closed = true;

        // i counts only kept files, so Index runs from 0 to Count-1 and equals the item's position
        // in _items, which OnSelectFromCurrent relies on.
        int i = 0;
        ImgItem? currentItem = null;
        foreach (string f in files)
        {
            // Only files whose format is known as video are skipped; files unknown to
            // FormatCatalog stay in the list.
            if (FormatCatalog.Get(f)?.Kind == FormatKind.Video) continue;
            var it = new ImgItem(f, i++);
            _items.Add(it);
            // The first case-insensitive match for the current file becomes the initial selection.
            if (currentItem == null && string.Equals(f, current, StringComparison.OrdinalIgnoreCase))
                currentItem = it;
        }
        LstImages.ItemsSource = _items;

        foreach (int n in new[] { 1, 2, 4, 6, 9, 12, 20, 35 })
        {
            string label = n == 35 ? Loc.T("35 pro Seite (Kontaktabzug)")
                : n == 1 ? Loc.T("Ganzseitig (1 pro Seite)") : Loc.F("{0} pro Seite", n);
            CmbPerPage.Items.Add(new CountItem(n, label));
        }
        // Index 2 of the array above is 4 images per page.
        CmbPerPage.SelectedIndex = 2;   // 4 pro Seite

        FillPrinters();

        if (currentItem != null)
        {
            LstImages.SelectedItem = currentItem;
            LstImages.ScrollIntoView(currentItem);
        }
        // While _loading was true, handlers fired by the selections above skipped Refresh, so the
        // preview is built once here.
        _loading = false;
        Refresh();
    }

    /// <summary>
    /// Sorted by Index so pages follow list order whatever order the user clicked in.
    /// </summary>
    private List<ImgItem> Selected()
        => LstImages.SelectedItems.Cast<ImgItem>().OrderBy(i => i.Index).ToList();

    /// <summary>
    /// Falls back to 4 when the combo box has no selection.
    /// </summary>
    private int PerPage => (CmbPerPage.SelectedItem as CountItem)?.N ?? 4;

    // --- Auswahl ------------------------------------------------------------

    private void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // Any change of selection restarts the preview at the first page.
        if (_loading || _busy) return;
        _page = 0;
        Refresh();
    }

    private void OnSelectAll(object sender, RoutedEventArgs e) => LstImages.SelectAll();
    private void OnSelectNone(object sender, RoutedEventArgs e) => LstImages.UnselectAll();

    /// <summary>Wählt das aktuelle Bild und alle folgenden.</summary>
    private void OnSelectFromCurrent(object sender, RoutedEventArgs e)
    {
        // The lowest selected Index is the start; with nothing selected it starts at 0 and so
        // selects every image.
        ImgItem? first = Selected().FirstOrDefault();
        int from = first?.Index ?? 0;
        // Guards the per-item Adds below so they do not each trigger a Refresh; one Refresh
        // follows at the end.
        _loading = true;
        LstImages.SelectedItems.Clear();
        for (int k = from; k < _items.Count; k++) LstImages.SelectedItems.Add(_items[k]);
        _loading = false;
        _page = 0;
        Refresh();
    }

    // --- Drucker / Papier ---------------------------------------------------

    private void FillPrinters()
    {
        // If enumerating the queues fails the list stays empty and the no-printer branch below
        // runs.
        var queues = new List<PrintQueue>();
        try
        {
            using var server = new LocalPrintServer();
            foreach (PrintQueue q in server.GetPrintQueues(
                         new[] { EnumeratedPrintQueueTypes.Local, EnumeratedPrintQueueTypes.Connections }))
                queues.Add(q);
        }
        catch { }

        string? defName = null;
        // The default queue is matched by FullName; if it cannot be read, the first printer is
        // selected instead.
        try { defName = LocalPrintServer.GetDefaultPrintQueue().FullName; } catch { }

        foreach (PrintQueue q in queues)
            CmbPrinter.Items.Add(new PrinterItem(q));

        // Without a printer, printing is disabled and a fixed A4 entry keeps MakePlan working for
        // the preview; the quality list stays empty.
        if (CmbPrinter.Items.Count == 0)
        {
            BtnPrint.IsEnabled = false;
            LblPages.Text = Loc.T("Kein Drucker gefunden.");
            // 21.0 cm × 37.795 DIPs per cm is 793.70, and 29.7 cm is 1122.52.
            CmbPaper.Items.Add(new PaperItem("A4 (21,0 × 29,7 cm)", null, 793.7007874015749, 1122.5196850393702));
            CmbPaper.SelectedIndex = 0;
            return;
        }

        PrinterItem? sel = CmbPrinter.Items.Cast<PrinterItem>()
            .FirstOrDefault(p => p.Queue.FullName == defName) ?? (PrinterItem)CmbPrinter.Items[0];
        CmbPrinter.SelectedItem = sel;
    }

    private PrintQueue? CurrentQueue => (CmbPrinter.SelectedItem as PrinterItem)?.Queue;

    private void OnPrinterChanged(object sender, SelectionChangedEventArgs e)
    {
        // A new printer makes the ticket from the previous printer's dialog meaningless, so it is
        // discarded before the lists are rebuilt.
        PrintQueue? q = CurrentQueue;
        if (q == null) return;
        _baseTicket = null;
        FillPaperAndQuality(q);
        if (!_loading) Refresh();
    }

    /// <summary>Papier- und Qualitätsliste des Druckers (aus dessen Fähigkeiten),
    /// vorausgewählt nach dessen aktuellem Druckticket.</summary>
    private void FillPaperAndQuality(PrintQueue q)
    {
        // The previous value is restored at the end, so a call made while the constructor still
        // has _loading set does not end that phase early.
        bool old = _loading;
        _loading = true;

        CmbPaper.Items.Clear();
        CmbQuality.Items.Clear();

        PrintCapabilities? caps = null;
        PrintTicket? ticket;
        try { caps = q.GetPrintCapabilities(); } catch { }
        try { ticket = q.UserPrintTicket; } catch { ticket = null; }

        if (caps != null)
        {
            foreach (PageMediaSize s in caps.PageMediaSizeCapability)
            {
                // Sizes that lack a width or height, or have a non-positive one, cannot be laid
                // out and are skipped.
                if (s?.Width is not double w || s.Height is not double h) continue;
                if (w <= 0 || h <= 0) continue;
                // Stored as portrait (shorter side first); orientation is chosen later by
                // MakePlan.
                CmbPaper.Items.Add(new PaperItem(PaperLabel(s, w, h), s,
                    Math.Min(w, h), Math.Max(w, h)));
            }

            // Resolutions are deduplicated by label, so two entries reporting 600 × 600 appear
            // once and the first one's PageResolution is kept.
            var seen = new HashSet<string>();
            foreach (PageResolution r in caps.PageResolutionCapability)
            {
                if (r?.X is not int x || r.Y is not int y) continue;
                string lab = x == y ? $"{x} dpi" : $"{x} × {y} dpi";
                if (seen.Add(lab)) CmbQuality.Items.Add(new QualityItem(lab, r));
            }
        }

        if (CmbPaper.Items.Count == 0)
            CmbPaper.Items.Add(new PaperItem("A4 (21,0 × 29,7 cm)", null, 793.7007874015749, 1122.5196850393702));

        SelectPaperFromTicket(ticket);
        SelectQualityFromTicket(ticket);

        _loading = old;
    }

    private void SelectPaperFromTicket(PrintTicket? ticket)
    {
        // With no ticket or no ticket size, the A4 preference below decides.
        PageMediaSize? ts = ticket?.PageMediaSize;

        // Matches by media size name, or else by dimensions within 2 DIPs (about 0.5 mm) after
        // putting both sizes into portrait.
        PaperItem? match = ts?.Width is double tw && ts.Height is double th
            ? CmbPaper.Items.Cast<PaperItem>().FirstOrDefault(p =>
                (ts?.PageMediaSizeName != null && p.Size?.PageMediaSizeName == ts.PageMediaSizeName)
                || (Math.Abs(p.W - Math.Min(tw, th)) < 2 && Math.Abs(p.H - Math.Max(tw, th)) < 2))
            : null;

        // Falls back to the first label starting with "A4", then to the first entry.
        CmbPaper.SelectedItem = match ?? CmbPaper.Items.Cast<PaperItem>()
            .FirstOrDefault(p => p.Label.StartsWith("A4")) ?? (PaperItem)CmbPaper.Items[0];
    }

    private void SelectQualityFromTicket(PrintTicket? ticket)
    {
        if (CmbQuality.Items.Count == 0) return;  // Drucker liefert keine Qualitätsliste
        PageResolution? tr = ticket?.PageResolution;
        // Both X and Y must match; otherwise the first quality entry is taken.
        QualityItem? match = tr?.X is int tx && tr.Y is int ty
            ? CmbQuality.Items.Cast<QualityItem>().FirstOrDefault(i => i.Res?.X == tx && i.Res?.Y == ty)
            : null;
        CmbQuality.SelectedItem = match ?? (QualityItem)CmbQuality.Items[0];
    }

    private static string PaperLabel(PageMediaSize s, double w, double h)
    {
        // For 793.7 × 1122.5 DIPs this gives "21.0 × 29.7 cm", with the decimal separator of the
        // current culture.
        string dim = $"{Math.Min(w, h) / CmToDip:0.0} × {Math.Max(w, h) / CmToDip:0.0} cm";
        // Strips region prefixes from the enum name, so ISOA4 becomes "A4" and the label starts
        // with "A4", as the fallback in SelectPaperFromTicket requires.
        string name = (s.PageMediaSizeName?.ToString() ?? "")
            .Replace("ISO", "").Replace("NorthAmerica", "").Replace("JIS", "JIS ")
            .Replace("Photo", Loc.T("Foto") + " ").Replace("Japan", "")
            .Replace("Prc", "PRC ").Trim();
        return string.IsNullOrEmpty(name) ? dim : $"{name} ({dim})";
    }

    // --- Layout --------------------------------------------------------------

    /// <summary>Wählt Spalten und Zeilen so, dass die Kacheln im Seitenformat (Hoch-
    /// oder Querformat frei) möglichst groß werden.</summary>
    private Plan MakePlan(double aspect, int n)
    {
        // Without a paper selection the A4 size in DIPs is used.
        var paper = CmbPaper.SelectedItem as PaperItem;
        double pw = paper?.W ?? 793.7007874015749, ph = paper?.H ?? 1122.5196850393702;
        double caption = ChkCaption.IsChecked == true ? CaptionH : 0;

        Plan? best = null;
        double bestScore = -1;

        // Tries both orientations and every column count from 1 to n, keeping the highest-scoring
        // combination.
        foreach (bool landscape in new[] { false, true })
        {
            double pageW = landscape ? ph : pw, pageH = landscape ? pw : ph;
            // Clamped to at least 10 DIPs so very small or odd sizes still leave a positive area.
            double usableW = Math.Max(10, pageW - 2 * MarginDip);
            double usableH = Math.Max(10, pageH - 2 * MarginDip);

            for (int cols = 1; cols <= n; cols++)
            {
                // Rows are rounded up, so 5 images in 2 columns need 3 rows and leave one slot
                // empty.
                int rows = (int)Math.Ceiling(n / (double)cols);
                double cellW = (usableW - (cols - 1) * GapDip) / cols;
                // Height of one image box: the row height minus the caption strip.
                double usableImgH = (usableH - (rows - 1) * GapDip) / rows - caption;
                // Combinations with boxes under 8 DIPs are ignored.
                if (cellW < 8 || usableImgH < 8) continue;

                // Fits an image of the sampled aspect into the box, limited by the cell width or
                // by the box height times the aspect.
                double imgW = Math.Min(cellW, usableImgH * aspect);
                double imgH = imgW / aspect;
                // Bevorzugt Seiten ohne leeres Feld.
                double score = imgW * imgH * (1 - 0.02 * (rows * cols - n));
                // For 4 images of aspect 1.5 on A4, landscape 2 × 2 gives about 537 × 358 DIPs
                // (score ≈ 192,000) and wins over portrait 1 × 4 at about 394 × 263 (≈ 103,500).
                if (score > bestScore)
                {
                    bestScore = score;
                    // The plan keeps the full box size, not the fitted image size; Stretch in
                    // BuildPage fits each real image into the box.
                    best = new Plan(pageW, pageH, landscape, cols, rows, cellW, usableImgH, caption);
                }
            }
        }

        // Used only when every combination was skipped: a single portrait cell covering the usable
        // page.
        return best ?? new Plan(pw, ph, false, 1, 1, Math.Max(10, pw - 2 * MarginDip),
            Math.Max(10, ph - 2 * MarginDip - caption), caption);
    }

    /// <summary>Baut die eine Seite als FixedPage aus <paramref name="cells"/>
    /// (null = Bild konnte nicht geladen werden).</summary>
    private FixedPage BuildPage(Plan plan, IReadOnlyList<(BitmapSource? Bmp, string Caption)> cells)
    {
        // With fill, UniformToFill plus ClipToBounds crops images to cover the whole box;
        // otherwise Uniform keeps them whole and leaves blank bands.
        bool fill = ChkFill.IsChecked == true;
        var page = new FixedPage
        {
            Width = plan.PageW, Height = plan.PageH,
            Background = Brushes.White,
        };

        for (int k = 0; k < cells.Count; k++)
        {
            // Cells are filled row by row: with 3 columns, k = 5 lands in row 1, column 2.
            int r = k / plan.Cols, c = k % plan.Cols;
            double x = plan.Ox + c * (plan.CellW + GapDip);
            double y = plan.Oy + r * plan.StepY;

            // A null bitmap leaves the box blank, but its caption is still drawn.
            if (cells[k].Bmp is { } bmp)
            {
                var img = new System.Windows.Controls.Image
                {
                    Source = bmp,
                    Width = plan.CellW, Height = plan.ImgH,
                    Stretch = fill ? Stretch.UniformToFill : Stretch.Uniform,
                    ClipToBounds = true,
                };
                RenderOptions.SetBitmapScalingMode(img, BitmapScalingMode.HighQuality);
                FixedPage.SetLeft(img, x);
                FixedPage.SetTop(img, y);
                page.Children.Add(img);
            }

            if (plan.CapH > 0)
            {
                var tb = new TextBlock
                {
                    Text = cells[k].Caption,
                    Width = plan.CellW,
                    FontSize = 9,
                    FontFamily = new FontFamily("Segoe UI"),
                    Foreground = Brushes.DimGray,
                    TextAlignment = TextAlignment.Center,
                    TextTrimming = TextTrimming.CharacterEllipsis,
                };
                FixedPage.SetLeft(tb, x);
                // The caption sits 1 DIP below the image box, inside the strip reserved by CapH.
                FixedPage.SetTop(tb, y + plan.ImgH + 1);
                page.Children.Add(tb);
            }
        }
        return page;
    }

    private static void Layout(FixedPage page, Plan plan)
    {
        // The page is measured and arranged at its own size so its layout is complete before it is
        // shown or printed.
        page.Measure(new Size(plan.PageW, plan.PageH));
        page.Arrange(new Rect(0, 0, plan.PageW, plan.PageH));
        page.UpdateLayout();
    }

    /// <summary>Mittleres Seitenverhältnis der Auswahl (Stichprobe der ersten 12 Vorschaubilder).</summary>
    private static async Task<double> PlanAspectAsync(IReadOnlyList<ImgItem> sel)
    {
        // Thumbnails that fail or have zero height are left out of the average.
        double sum = 0;
        int cnt = 0;
        foreach (ImgItem it in sel.Take(12))
        {
            try
            {
                BitmapSource? t = await ThumbnailService.GetAsync(it.FilePath, ThumbSize);
                if (t is { PixelHeight: > 0 }) { sum += (double)t.PixelWidth / t.PixelHeight; cnt++; }
            }
            catch { }
        }
        // With no usable thumbnail 1.5 is assumed; the clamp keeps extreme shapes from driving the
        // layout. One 3:2 and one 2:3 image average to (1.5 + 0.667) / 2 ≈ 1.08.
        return cnt == 0 ? 1.5 : Math.Clamp(sum / cnt, 0.4, 3.0);
    }

    /// <summary>
    /// Several runs can overlap because each awaits thumbnails; after every await a run returns if
    /// a newer one has started or the window has closed, so only the latest run writes the preview.
    /// </summary>
    private async void Refresh()
    {
        if (_loading || _busy) return;
        int ver = ++_version;

        var sel = Selected();
        int n = PerPage;
        LblSelected.Text = Loc.F("{0} von {1} ausgewählt", sel.Count, _items.Count);

        // An empty selection clears the preview and disables paging and printing.
        if (sel.Count == 0)
        {
            PreviewHost.Child = null;
            LblPages.Text = Loc.T("Kein Bild ausgewählt.");
            BtnPrev.IsEnabled = BtnNext.IsEnabled = false;
            BtnPrint.IsEnabled = false;
            return;
        }

        // With 9 images at 4 per page there are 3 pages; the clamp pulls _page back to the last
        // page when the selection has shrunk, and also handles OnNextPage going past the end.
        int pages = (int)Math.Ceiling(sel.Count / (double)n);
        _page = Math.Clamp(_page, 0, pages - 1);

        double aspect = await PlanAspectAsync(sel);
        if (ver != _version || _closed) return;

        var plan = MakePlan(aspect, n);
        // Only the cells of the current preview page are loaded, as thumbnails.
        var cells = new List<(BitmapSource?, string)>();
        foreach (ImgItem it in sel.Skip(_page * n).Take(n))
        {
            BitmapSource? bmp = null;
            try { bmp = await ThumbnailService.GetAsync(it.FilePath, ThumbSize); } catch { }
            if (ver != _version || _closed) return;
            cells.Add((bmp, it.Name));
        }

        FixedPage page = BuildPage(plan, cells);
        Layout(page, plan);
        PreviewHost.Child = page;
        // The host is sized to the page in DIPs so the preview keeps the page's proportions.
        PreviewHost.Width = plan.PageW;
        PreviewHost.Height = plan.PageH;

        LblPages.Text = Loc.F("Seite {0} von {1} · {2} Bilder", _page + 1, pages, sel.Count);
        BtnPrev.IsEnabled = _page > 0;
        BtnNext.IsEnabled = _page < pages - 1;
        BtnPrint.IsEnabled = CurrentQueue != null;
    }

    private void OnPrevPage(object sender, RoutedEventArgs e) { if (_page > 0) { _page--; Refresh(); } }
    /// <summary>
    /// No upper-bound check here; the clamp in Refresh corrects _page.
    /// </summary>
    private void OnNextPage(object sender, RoutedEventArgs e) { _page++; Refresh(); }

    private void OnOptionChanged(object sender, RoutedEventArgs e)
    {
        // Any layout option change restarts the preview at the first page.
        if (_loading) return;
        _page = 0;
        Refresh();
    }

    // --- Drucker-Optionen / Druck -------------------------------------------

    /// <summary>Druckticket aus Papierformat und Qualität, mit dem Drucker abgeglichen.</summary>
    private PrintTicket? BuildTicket(PrintQueue q, Plan plan)
    {
        PrintTicket ticket;
        // Starts from the dialog ticket if there is one, else the queue's user ticket, and works
        // on a clone so neither is changed; if that fails, null leaves the print dialog's own
        // ticket in place.
        try { ticket = (_baseTicket ?? q.UserPrintTicket).Clone(); }
        catch { return null; }

        ticket.CopyCount = 1;
        // The orientation comes from the plan, so the printer matches the page size the pages were
        // built with.
        ticket.PageOrientation = plan.Landscape ? PageOrientation.Landscape : PageOrientation.Portrait;

        // The built-in A4 entry has no Size, so the ticket keeps its existing media size.
        if (CmbPaper.SelectedItem is PaperItem paper && paper.Size != null)
            ticket.PageMediaSize = paper.Size;

        if (CmbQuality.SelectedItem is QualityItem quality)
            ticket.PageResolution = quality.Res;

        // Merged with the queue's user ticket; if validation throws, the unvalidated ticket is
        // used.
        try { ticket = q.MergeAndValidatePrintTicket(q.UserPrintTicket, ticket).ValidatedPrintTicket; }
        catch { }
        return ticket;
    }

    /// <summary>Öffnet den vollständigen Drucker-Dialog (Farbe, Papierart, Zufuhr, …).</summary>
    private void OnPrinterOptions(object sender, RoutedEventArgs e)
    {
        PrintQueue? q = CurrentQueue;
        if (q == null) return;
        try
        {
            var dlg = new System.Windows.Controls.PrintDialog { PrintQueue = q };
            if (_baseTicket != null) dlg.PrintTicket = _baseTicket;
            if (dlg.ShowDialog() != true) return;

            // The dialog's ticket is kept, and its paper and quality are copied back into the
            // combo boxes under _loading so that a single Refresh follows.
            _baseTicket = dlg.PrintTicket;
            _loading = true;
            SelectPaperFromTicket(_baseTicket);
            SelectQualityFromTicket(_baseTicket);
            _loading = false;
            _page = 0;
            Refresh();
        }
        catch (Exception ex)
        {
            // Ensures an exception thrown while the lists were being set does not leave Refresh
            // blocked.
            _loading = false;
            MessageBox.Show(this, ex.Message, Loc.T("Drucken fehlgeschlagen"),
                MessageBoxButton.OK, MessageBoxImage.Warning);
        }
    }

    private void SetBusy(bool busy)
    {
        // Besides disabling the controls, _busy makes Refresh and the selection handler return
        // immediately.
        _busy = busy;
        OptionsPanel.IsEnabled = !busy;
        LstImages.IsEnabled = !busy;
        BtnPrint.IsEnabled = !busy;
        BtnPrev.IsEnabled = BtnNext.IsEnabled = !busy;
    }

    private async void OnPrint(object sender, RoutedEventArgs e)
    {
        PrintQueue? q = CurrentQueue;
        var sel = Selected();
        // _busy stops a second print from starting while one is running.
        if (q == null || sel.Count == 0 || _busy) return;
        int n = PerPage;

        SetBusy(true);
        try
        {
            double aspect = await PlanAspectAsync(sel);
            if (_closed) return;
            var plan = MakePlan(aspect, n);

            // Auflösung der Bilder: nicht teurer als der gewählte Druckmodus.
            int dpi = (CmbQuality.SelectedItem as QualityItem)?.Res?.X is int dx ? dx : 300;
            // Image resolution follows the quality's X value, 300 if none, clamped to 150..300.
            dpi = Math.Clamp(dpi, 150, 300);
            // Longest side in pixels: a 536.7-DIP box at 300 dpi needs 536.7 / 96 × 300 ≈ 1677 px.
            int maxPx = (int)Math.Ceiling(Math.Max(plan.CellW, plan.ImgH) / Dip * dpi);

            var doc = new FixedDocument();
            doc.DocumentPaginator.PageSize = new Size(plan.PageW, plan.PageH);

            int done = 0;
            // Builds every page of the selection, n images at a time, in Index order.
            for (int start = 0; start < sel.Count; start += n)
            {
                var cells = new List<(BitmapSource?, string)>();
                foreach (ImgItem it in sel.Skip(start).Take(n))
                {
                    LblPages.Text = Loc.F("Lade Bild {0} von {1} …", ++done, sel.Count);
                    BitmapSource? bmp = null;
                    try
                    {
                        LoadedImage lm = await ImageLoader.LoadAsync(it.FilePath, CancellationToken.None);
                        // Full images are loaded rather than thumbnails; a failed load leaves the
                        // cell blank and the document is still printed.
                        if (lm.First != null)
                            bmp = Materialize(ImageOps.Downscale(lm.First, maxPx));
                    }
                    catch { }
                    // The window is gone, so the method returns without calling SetBusy(false).
                    if (_closed) return;
                    cells.Add((bmp, it.Name));
                }

                FixedPage page = BuildPage(plan, cells);
                Layout(page, plan);
                var content = new PageContent();
                ((System.Windows.Markup.IAddChild)content).AddChild(page);   // PageContent ist IAddChild
                doc.Pages.Add(content);
            }

            var dlg = new System.Windows.Controls.PrintDialog { PrintQueue = q };
            // A null ticket leaves the dialog's default ticket in place.
            PrintTicket? ticket = BuildTicket(q, plan);
            if (ticket != null) dlg.PrintTicket = ticket;

            dlg.PrintDocument(doc.DocumentPaginator, "ElroTro – " + Loc.F("{0} Bilder", sel.Count));

            // Setting DialogResult closes the window after a successful print.
            if (!_closed) DialogResult = true;
        }
        catch (Exception ex)
        {
            if (_closed) return;
            // Re-enables the controls and rebuilds the preview, which was not updated while _busy
            // was set.
            SetBusy(false);
            MessageBox.Show(this, ex.Message, Loc.T("Drucken fehlgeschlagen"), MessageBoxButton.OK, MessageBoxImage.Warning);
            Refresh();
        }
    }

    /// <summary>Wandelt ein TransformedBitmap in ein eingefrorenes WriteableBitmap um.</summary>
    private static BitmapSource Materialize(BitmapSource src)
    {
        // Other bitmaps are returned unchanged; a TransformedBitmap is copied into its own pixel
        // buffer and frozen, so the printed page holds finished pixels rather than a transform
        // over the source.
        if (src is not TransformedBitmap) return src;
        var wb = new WriteableBitmap(src);
        wb.Freeze();
        return wb;
    }
}
