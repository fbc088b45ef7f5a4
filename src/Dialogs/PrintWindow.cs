/*
 * Lays out copies of one bitmap in a grid on printer pages, shows the first page as a live preview
 * and sends all pages to the chosen print queue. The constructor fills the layout list and then
 * the printer list; picking a printer fills the paper and resolution lists from that queue.
 * MakePlan turns the paper, layout and photo orientation into one page geometry, which both
 * Refresh and OnPrint pass to BuildPage, so the preview and the print match. The _loading flag
 * holds back Refresh while lists are being filled. OnPrint joins the chosen paper, orientation and
 * resolution into a print ticket for the job.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Printing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using ElroTro.Services;

namespace ElroTro.Dialogs
{
    /// <summary>
    /// Photo-printing dialog: multi-up layout picker (9×13, passport, wallet …) plus a
    /// live preview of the page.  Printing goes to the selected printer.
    /// </summary>
    public partial class PrintWindow : Window
    {
        /// <summary>
        /// All page geometry in this class is in DIP, 1/96 inch.
        /// </summary>
        private const double Dip = 96.0;                  // Windows device-independent pixels per inch
        private const double CmToDip = Dip / 2.54;        // 37.795 – one centimetre in DIP
        /// <summary>
        /// 0.5 × 37.795 ≈ 18.9 DIP on each side of the page.
        /// </summary>
        private const double MarginDip = 0.5 * CmToDip;   // 0.5 cm page margin
        /// <summary>
        /// 0.3 × 37.795 ≈ 11.3 DIP, used between cells but not at the block edges.
        /// </summary>
        private const double GapDip = 0.3 * CmToDip;      // 0.3 cm gap between photos

        /// <summary>
        /// The one image placed in every cell of every page.
        /// </summary>
        private readonly BitmapSource _bmp;
        private readonly string _title;
        /// <summary>
        /// Decides cell orientation in MakePlan and the page orientation for a full-page photo.
        /// </summary>
        private readonly bool _imageLandscape;

        // Printer-specific base ticket (paper, resolution, borderless defaults) – becomes the
        // real DEVMODE the spooler accepts when printing.
        private PrintTicket _baseTicket;

        /// <summary>
        /// While true, Refresh does nothing, so events raised while lists are half filled build no
        /// preview; it starts true and is cleared just before the first Refresh.
        /// </summary>
        private bool _loading = true;

        /// <summary>One layout choice.  WCm/HCm = 0 means "fill the whole page" (1 per page).</summary>
        private sealed record LayoutItem(string Name, double WCm, double HCm)
        {
            /// <summary>
            /// A zero or negative width marks a full-page layout; HCm is then ignored.
            /// </summary>
            public bool IsFull => WCm <= 0;
            public override string ToString() => Name;
        }

        private sealed record PrinterItem(PrintQueue Queue)
        {
            public override string ToString() => Queue.Name;
        }

        /// <summary>
        /// W is always the shorter side and H the longer, in DIP; Size is null only for the
        /// fallback A4 entry.
        /// </summary>
        private sealed record PaperItem(string Label, PageMediaSize Size, double W, double H)
        {
            public override string ToString() => Label;
        }

        /// <summary>
        /// Res goes unchanged into the print ticket.
        /// </summary>
        private sealed record QualityItem(string Label, PageResolution Res)
        {
            public override string ToString() => Label;
        }

        public PrintWindow(BitmapSource bmp, string title)
        {
            InitializeComponent();
            Services.Loc.Apply(this);
            _bmp = bmp;
            _title = title;
            // Uses >=, so a square photo counts as landscape.
            _imageLandscape = bmp.PixelWidth >= bmp.PixelHeight;

            LstLayout.Items.Add(new LayoutItem(Loc.T("Ganzseitiges Foto"), 0, 0));
            LstLayout.Items.Add(new LayoutItem(Loc.T("20 × 25 cm"), 20, 25));
            LstLayout.Items.Add(new LayoutItem(Loc.T("13 × 18 cm"), 13, 18));
            LstLayout.Items.Add(new LayoutItem(Loc.T("10 × 15 cm"), 10, 15));
            LstLayout.Items.Add(new LayoutItem(Loc.T("9 × 13 cm"), 9, 13));
            LstLayout.Items.Add(new LayoutItem(Loc.T("Brieftasche (6 × 9 cm)"), 6, 9));
            LstLayout.Items.Add(new LayoutItem(Loc.T("Passbild (3,5 × 4,5 cm)"), 3.5, 4.5));
            // Full-page is the default layout.
            LstLayout.SelectedIndex = 0;

            // Runs while _loading is still true, so filling the lists cannot trigger a preview.
            FillPrinters();
            _loading = false;
            // First preview, built only once every list has its selection.
            Refresh();
        }

        // ===================================================================== hardware

        private void FillPrinters()
        {
            // Collects the queues before the print server is disposed at the end of the using
            // block.
            var queues = new List<PrintQueue>();
            try
            {
                using var server = new LocalPrintServer();
                // Lists both local printers and connected network printers.
                foreach (var q in server
                         .GetPrintQueues(new[] { EnumeratedPrintQueueTypes.Local, EnumeratedPrintQueueTypes.Connections }))
                    queues.Add(q);
            }
            catch { }

            string defName = null;
            // If the default lookup fails, defName stays null and the first printer is selected.
            try { defName = LocalPrintServer.GetDefaultPrintQueue().FullName; } catch { }

            foreach (var q in queues)
                CmbPrinter.Items.Add(new PrinterItem(q));

            // With no printers, printing is disabled and no paper list is filled; Refresh leaves
            // this message in place because it writes LblPages only when a queue exists.
            if (CmbPrinter.Items.Count == 0)
            {
                BtnPrint.IsEnabled = false;
                LblPages.Text = Loc.T("Kein Drucker gefunden.");
                return;
            }
            // Matches the system default by FullName, otherwise takes the first printer.
            var sel = CmbPrinter.Items.Cast<PrinterItem>().FirstOrDefault(p => p.Queue.FullName == defName)
                      ?? (PrinterItem)CmbPrinter.Items[0];
            CmbPrinter.SelectedItem = sel;
        }

        /// <summary>
        /// Null when nothing is selected.
        /// </summary>
        private PrintQueue CurrentQueue => (CmbPrinter.SelectedItem as PrinterItem)?.Queue;

        private void OnPrinterChanged(object sender, SelectionChangedEventArgs e)
        {
            var q = CurrentQueue;
            if (q == null) return;
            // Cleared so BuildTicket starts from the new queue's UserPrintTicket, not options
            // chosen for another printer.
            _baseTicket = null;             // belongs to the previous printer
            FillPaperAndQuality(q);
            if (!_loading) Refresh();
        }

        /// <summary>Paper and resolution choices come from the printer's own capabilities;
        /// borderless ("fit to page") / best quality defaults come from its own ticket.</summary>
        private void FillPaperAndQuality(PrintQueue q)
        {
            // Saves and restores the flag, so a call made during construction leaves _loading
            // true, while clearing the lists cannot trigger a Refresh against empty lists.
            bool wasLoading = _loading; _loading = true;
            CmbPaper.Items.Clear();
            CmbQuality.Items.Clear();

            PrintCapabilities caps = null;
            PrintTicket ticket = null;
            // Each query may throw; a failure leaves null and the fallbacks below apply.
            try { caps = q.GetPrintCapabilities(); } catch { }
            try { ticket = q.UserPrintTicket; } catch { }

            if (caps != null)
            {
                foreach (var m in caps.PageMediaSizeCapability)
                {
                    // Sizes with a missing or zero dimension are skipped.
                    double w = m?.Width ?? 0, h = m?.Height ?? 0;
                    if (w <= 0 || h <= 0) continue;
                    // Short side is stored as W and long side as H, so sizes reported in either
                    // orientation compare alike.
                    CmbPaper.Items.Add(new PaperItem(PaperLabel(m, w, h), m,
                                                     Math.Min(w, h), Math.Max(w, h)));
                }
                // Resolutions that give the same label are listed once; the first one reported
                // wins.
                var seen = new HashSet<string>();
                foreach (var r in caps.PageResolutionCapability)
                {
                    if (r?.X == null || r.Y == null) continue;
                    // Gives "600 dpi" for square resolutions and "1200 × 600 dpi" otherwise.
                    string label = r.X == r.Y ? $"{r.X} dpi" : $"{r.X} × {r.Y} dpi";
                    if (seen.Add(label))
                        CmbQuality.Items.Add(new QualityItem(label, r));
                }
            }

            // The fallback A4 is 21 × 37.795 ≈ 793.7 by 29.7 × 37.795 ≈ 1122.5 DIP; its null Size
            // means BuildTicket leaves the ticket's paper untouched.
            if (CmbPaper.Items.Count == 0)      // capability report unavailable
                CmbPaper.Items.Add(new PaperItem("A4 (21,0 × 29,7 cm)", null, 793.7007874015749, 1122.5196850393702));

            // Both selections come from the same queue ticket, which may be null.
            SelectPaperFromTicket(ticket);
            SelectQualityFromTicket(ticket);
            _loading = wasLoading;
        }

        /// <summary>Selects the paper matching the ticket's borderless default (falls back to A4).</summary>
        private void SelectPaperFromTicket(PrintTicket ticket)
        {
            PaperItem bestFit = null;
            var tm = ticket?.PageMediaSize;
            // A paper matches by media name, or by size within 2 DIP (about 0.5 mm) with the
            // ticket's sides taken in either order.
            if (tm?.Width is double tw && tm.Height is double th)
                bestFit = CmbPaper.Items.Cast<PaperItem>().FirstOrDefault(p =>
                    (p.Size?.PageMediaSizeName != null && p.Size.PageMediaSizeName == tm.PageMediaSizeName) ||
                    (Math.Abs(p.W - Math.Min(tw, th)) < 2 && Math.Abs(p.H - Math.Max(tw, th)) < 2));
            // Falls back to the first label starting "A4", then the first paper; the list is never
            // empty here because FillPaperAndQuality always adds at least one entry.
            CmbPaper.SelectedItem = bestFit
                                    ?? CmbPaper.Items.Cast<PaperItem>().FirstOrDefault(p => p.Label.StartsWith("A4"))
                                    ?? CmbPaper.Items[0];
        }

        /// <summary>Selects the ticket's current resolution, else the first one the printer offers.</summary>
        private void SelectQualityFromTicket(PrintTicket ticket)
        {
            // With no reported resolutions the list stays empty and BuildTicket keeps the ticket's
            // own resolution.
            if (CmbQuality.Items.Count == 0) return;
            var tr = ticket?.PageResolution;
            QualityItem best = null;
            // Needs an exact match on both X and Y.
            if (tr?.X != null && tr.Y != null)
                best = CmbQuality.Items.Cast<QualityItem>().FirstOrDefault(i =>
                    i.Res.X == tr.X && i.Res.Y == tr.Y);
            CmbQuality.SelectedItem = best ?? CmbQuality.Items[0];
        }

        /// <summary>Readable German paper-size name + cm dimensions.</summary>
        private static string PaperLabel(PageMediaSize s, double w, double h)
        {
            // Puts the short side first, whatever order the printer reports.
            double w1 = Math.Min(w, h), h1 = Math.Max(w, h);
            // For example 793.7 / 37.795 gives "21.0"; the decimal separator follows the current
            // culture.
            string dims = $"{w1 / CmToDip:0.0} × {h1 / CmToDip:0.0} cm";
            // Strips enum prefixes, so ISOA4 becomes "A4"; that is what lets the "A4" fallback in
            // SelectPaperFromTicket match.
            string name = (s.PageMediaSizeName?.ToString() ?? "")
                .Replace("ISO", "").Replace("NorthAmerica", "")
                .Replace("JIS", "JIS ").Replace("Photo", Loc.T("Foto") + " ")
                .Replace("Japan", "").Replace("Prc", "PRC ").Trim();
            // Sizes without a usable name are shown by their dimensions only.
            return string.IsNullOrEmpty(name) ? dims : $"{name} ({dims})";
        }

        // ===================================================================== layout

        private sealed record Plan(double PageW, double PageH, bool Landscape, double Ox, double Oy,
                                   double CellW, double CellH, int Cols, int Rows)
        {
            /// <summary>
            /// Never below 1, so the page count in Refresh never divides by zero.
            /// </summary>
            public int PerPage => Math.Max(1, Cols * Rows);
        }

        /// <summary>Computes a layout on the given paper, trying both orientations for the grid.</summary>
        private Plan MakePlan()
        {
            var paper = CmbPaper.SelectedItem as PaperItem;
            // No paper is selected when no printer exists, so A4 portrait is used.
            double pw0 = paper?.W ?? 793.7007874015749, ph0 = paper?.H ?? 1122.5196850393702;   // fallback: A4 portrait
            // With no layout selected, one full-page photo is used.
            var layout = LstLayout.SelectedItem as LayoutItem ?? new LayoutItem("", 0, 0);

            // Builds the plan for one orientation by swapping the paper sides when landscape is
            // true.
            Plan Build(bool landscape)
            {
                double pw = landscape ? ph0 : pw0;
                double ph = landscape ? pw0 : ph0;
                // The 10 DIP floor keeps the area and the scale factor below positive on very
                // small paper.
                double avW = Math.Max(10, pw - 2 * MarginDip);
                double avH = Math.Max(10, ph - 2 * MarginDip);

                // A full-page photo gets one cell covering the whole printable area; Stretch
                // handles its aspect ratio.
                if (layout.IsFull)                      // one photo per page, fits the page
                    return new Plan(pw, ph, landscape, MarginDip, MarginDip, avW, avH, 1, 1);

                double cw = layout.WCm * CmToDip;
                double ch = layout.HCm * CmToDip;
                // Turns the cell to match the photo: for a landscape photo, 9 × 13 cm becomes 13 ×
                // 9 cm, about 491.3 × 340.2 DIP.
                if (_imageLandscape != (cw > ch)) (cw, ch) = (ch, cw);    // rotate the cell
                if (cw > avW || ch > avH)
                {
                    // Shrinks a cell too big for the page, such as 20 × 25 cm, keeping its aspect
                    // ratio.
                    double f = Math.Min(avW / cw, avH / ch);
                    cw *= f; ch *= f;
                }
                // n cells fit when n·cw + (n−1)·gap ≤ avW; on A4 portrait a 340.2 DIP cell gives
                // (755.9+11.3)/(340.2+11.3) ≈ 2.18, so 2 columns.
                int cols = Math.Max(1, (int)Math.Floor((avW + GapDip) / (cw + GapDip)));
                int rows = Math.Max(1, (int)Math.Floor((avH + GapDip) / (ch + GapDip)));
                // The block is centred inside the margins by splitting the leftover space evenly.
                double blockW = cols * cw + (cols - 1) * GapDip;
                double blockH = rows * ch + (rows - 1) * GapDip;
                return new Plan(pw, ph, landscape,
                                MarginDip + (avW - blockW) / 2, MarginDip + (avH - blockH) / 2,
                                cw, ch, cols, rows);
            }

            var portrait = Build(false);
            var landscapePlan = Build(true);
            // A full page takes the photo's orientation rather than comparing counts.
            if (layout.IsFull)   // prefer the orientation matching the photo
                return _imageLandscape ? landscapePlan : portrait;
            // Ties keep portrait; for a portrait 9 × 13 photo on A4, portrait fits 2 × 2 = 4 and
            // landscape 3 × 1 = 3, so portrait wins.
            return landscapePlan.PerPage > portrait.PerPage ? landscapePlan : portrait;
        }

        /// <summary>Builds one printable page holding up to <paramref name="count"/> photos.</summary>
        private FixedPage BuildPage(Plan plan, int count)
        {
            // UniformToFill crops the photo to cover its cell; Uniform fits it whole, leaving
            // white bands.
            bool fill = ChkFill.IsChecked == true;
            var page = new FixedPage
            {
                Width = plan.PageW,
                Height = plan.PageH,
                Background = Brushes.White
            };
            for (int i = 0; i < count; i++)
            {
                // Fills the cells row by row; with 2 columns, i = 3 lands in column 1, row 1.
                // Callers pass at most PerPage photos.
                int col = i % plan.Cols, row = i / plan.Cols;
                double x = plan.Ox + col * (plan.CellW + GapDip);
                double y = plan.Oy + row * (plan.CellH + GapDip);
                var img = new Image
                {
                    Source = _bmp,
                    Width = plan.CellW,
                    Height = plan.CellH,
                    Stretch = fill ? Stretch.UniformToFill : Stretch.Uniform
                };
                img.ClipToBounds = true;                // keeps a cover-cropped photo inside its cell
                // Asks for high-quality scaling when the bitmap is resized to the cell.
                RenderOptions.SetBitmapScalingMode(img, BitmapScalingMode.HighQuality);
                FixedPage.SetLeft(img, x);
                FixedPage.SetTop(img, y);
                page.Children.Add(img);
            }
            return page;
        }

        private int CopyCount()
        {
            // Empty or unparsable input counts as 1 copy.
            if (!int.TryParse(TxtCopies.Text.Trim(), System.Globalization.NumberStyles.Integer,
                              System.Globalization.CultureInfo.InvariantCulture, out int n)) n = 1;
            // Keeps the count between 1 and 500, so "0" gives 1 and "9999" gives 500.
            return Math.Clamp(n, 1, 500);
        }

        private void Refresh()
        {
            if (_loading) return;
            var plan = MakePlan();
            bool full = (LstLayout.SelectedItem as LayoutItem)?.IsFull == true;
            int per = full ? 1 : plan.PerPage;
            int copies = CopyCount();
            // Rounds up, so 5 copies at 4 per page give 2 pages.
            int pages = (int)Math.Ceiling(copies / (double)per);

            // The preview shows only the first page, holding the smaller of copies and per-page
            // count.
            var page = BuildPage(plan, Math.Min(copies, per));
            // Lays the page out at full paper size before it is placed in the preview host.
            page.Measure(new Size(plan.PageW, plan.PageH));
            page.Arrange(new Rect(0, 0, plan.PageW, plan.PageH));
            PreviewHost.Child = page;
            PreviewHost.Width = plan.PageW;
            PreviewHost.Height = plan.PageH;
            // Written only when a printer exists, so the "no printer" message stays.
            if (CurrentQueue != null) LblPages.Text = Loc.F("{0} Abzug(e) auf {1} Seite(n) – {2} pro Seite", copies, pages, per);
        }

        /// <summary>
        /// Ignored while lists are being filled.
        /// </summary>
        private void OnOptionChanged(object sender, RoutedEventArgs e) { if (!_loading) Refresh(); }

        private void OnCopiesChanged(object sender, TextChangedEventArgs e) { if (!_loading) Refresh(); }

        // ===================================================================== print dialog

        /// <summary>The queue's ticket adjusted to our layout (paper, orientation, resolution,
        /// 1 copy).  This DEVMODE is what the spooler accepts – specifying only pages-per-sheet
        /// and copies is what makes other printers fall back to their own standard format.</summary>
        private PrintTicket BuildTicket(PrintQueue q, Plan plan)
        {
            PrintTicket ticket;
            // Works on a clone so neither the remembered options ticket nor the queue's ticket is
            // changed; if this fails, null makes OnPrint use the dialog's default ticket.
            try { ticket = (_baseTicket ?? q.UserPrintTicket).Clone(); }
            catch { return null; }

            ticket.CopyCount = 1;        // copies come from our own per-page count, not the driver
            // Rotates the paper to match the plan chosen in MakePlan.
            ticket.PageOrientation = plan.Landscape ? PageOrientation.Landscape : PageOrientation.Portrait;

            // The fallback A4 entry has no Size, so the ticket keeps its own paper.
            if (CmbPaper.SelectedItem is PaperItem paper && paper.Size != null)
                ticket.PageMediaSize = paper.Size;
            if (CmbQuality.SelectedItem is QualityItem quality)
                ticket.PageResolution = quality.Res;

            // The driver's validated result may change settings it does not support.
            try { ticket = q.MergeAndValidatePrintTicket(q.UserPrintTicket, ticket).ValidatedPrintTicket; }
            catch { }                    // keep our own adjustments if the driver refuses the merge
            return ticket;
        }

        /// <summary>Opens the printer's own options page (paper source, quality, borderless …) and
        /// remembers the result as a base for this and future jobs.</summary>
        private void OnPrinterOptions(object sender, RoutedEventArgs e)
        {
            var q = CurrentQueue;
            if (q == null) return;
            try
            {
                // The system print dialog bound to this queue serves as the options page.
                var pd = new PrintDialog { PrintQueue = q };
                // Reopens with the options chosen last time.
                if (_baseTicket != null) pd.PrintTicket = _baseTicket;
                if (pd.ShowDialog() != true) return;
                // Kept until another printer is selected, which clears it.
                _baseTicket = pd.PrintTicket;

                // show what the printer settings say, without re-listing the printers
                _loading = true;
                SelectPaperFromTicket(_baseTicket);
                SelectQualityFromTicket(_baseTicket);
                _loading = false;
                Refresh();
            }
            catch (Exception ex)
            {
                // Reset, or every later change would be ignored.
                _loading = false;
                MessageBox.Show(this, ex.Message, Loc.T("Drucken fehlgeschlagen"),
                                MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        private void OnPrint(object sender, RoutedEventArgs e)
        {
            var q = CurrentQueue;
            if (q == null) return;
            try
            {
                // Uses the same plan as the preview, so the printed pages match what was shown.
                var plan = MakePlan();
                bool full = (LstLayout.SelectedItem as LayoutItem)?.IsFull == true;
                int per = full ? 1 : plan.PerPage;
                int remaining = CopyCount();

                var doc = new FixedDocument();
                doc.DocumentPaginator.PageSize = new Size(plan.PageW, plan.PageH);
                // Every page is full except possibly the last: 5 copies at 4 per page give pages
                // of 4 and 1.
                while (remaining > 0)
                {
                    int n = Math.Min(remaining, per);
                    var page = BuildPage(plan, n);
                    page.Measure(new Size(plan.PageW, plan.PageH));
                    page.Arrange(new Rect(0, 0, plan.PageW, plan.PageH));
                    page.UpdateLayout();
                    var content = new PageContent();
                    ((System.Windows.Markup.IAddChild)content).AddChild(page);
                    doc.Pages.Add(content);
                    remaining -= n;
                }

                var dlg = new PrintDialog { PrintQueue = q };
                var ticket = BuildTicket(q, plan);
                if (ticket != null) dlg.PrintTicket = ticket;
                // The job name is the program name plus the photo title.
                dlg.PrintDocument(doc.DocumentPaginator, "ElroTro – " + _title);
                // Closes the window with a success result once the job has been handed to the
                // dialog.
                DialogResult = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, ex.Message, Loc.T("Drucken fehlgeschlagen"),
                                MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }
    }
}
