/*
 * Translates UI text at runtime, using the German source string itself as the lookup key into
 * LocTable.Map, whose rows hold one column per other language. Init chooses the language, sets the
 * column index and sets the UI culture. While German is active, or before Init runs, the index is
 * -1 and T, F and Apply leave text unchanged. Apply walks an element's logical tree and replaces
 * literal, unbound strings in titles, text, headers, content and tooltips.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace ElroTro.Services
{
    /// <summary>
    /// Laufzeit-Lokalisierung ohne Ressourcen-Schlüssel: der deutsche Ausgangstext dient als Schlüssel,
    /// die Übersetzungen liegen in <see cref="LocTable"/>. Ist der Text nicht enthalten, bleibt Deutsch.
    /// </summary>
    public static class Loc
    {
        public static string Code { get; private set; } = "de";
        /// <summary>
        /// Column index into a LocTable row; -1 means German.
        /// </summary>
        private static int _idx = -1;

        /// <summary>Verfügbare Sprachen (Code, Anzeigename).</summary>
        public static readonly (string code, string name)[] Languages =
        {
            ("de", "Deutsch"), ("en", "English"), ("fr", "Français"), ("es", "Español"), ("it", "Italiano"),
        };

        /// <summary>Sprache setzen ("auto" = Systemsprache, sonst nicht unterstützt → Englisch).</summary>
        public static void Init(string? setting)
        {
            // Example: a null setting on a French system gives "fr"; the setting "PT" gives "pt",
            // which is not in Languages and falls back to "en".
            string code = string.IsNullOrWhiteSpace(setting) || setting == "auto"
                ? CultureInfo.CurrentUICulture.TwoLetterISOLanguageName.ToLowerInvariant()
                : setting!.ToLowerInvariant();
            if (!Array.Exists(Languages, l => l.code == code)) code = "en";
            Code = code;
            // German has no column because it is the key language.
            _idx = code switch { "en" => 0, "fr" => 1, "es" => 2, "it" => 3, _ => -1 };
            // Culture creation errors are ignored; Code and _idx are already set, so translation
            // still works.
            try
            {
                var ci = new CultureInfo(code);
                CultureInfo.CurrentUICulture = ci;
                CultureInfo.DefaultThreadCurrentUICulture = ci;
            }
            catch { }
        }

        public static string T(string de)
        {
            // Text missing from the table stays German.
            if (_idx < 0 || string.IsNullOrEmpty(de)) return de;
            return LocTable.Map.TryGetValue(de, out var row) ? row[_idx] : de;
        }

        /// <summary>
        /// The arguments are applied to the translated format, so each translation needs the same
        /// placeholders as the German text.
        /// </summary>
        public static string F(string de, params object[] args) => string.Format(T(de), args);

        /// <summary>Beschriftet einen Objektbaum (Menüs, Schaltflächen, Dialoge) in der aktiven Sprache.
        /// Datengebundene Texte (Bindungen) bleiben unangetastet.</summary>
        public static void Apply(DependencyObject root)
        {
            if (_idx < 0) return;
            Walk(root);
        }

        /// <summary>
        /// Visits only logical children, so elements generated by templates are not reached.
        /// </summary>
        private static void Walk(DependencyObject d)
        {
            Translate(d);
            foreach (var c in LogicalTreeHelper.GetChildren(d))
                if (c is DependencyObject dc) Walk(dc);
        }

        private static void Translate(DependencyObject d)
        {
            switch (d)
            {
                case Window w when !BindingOperations.IsDataBound(w, Window.TitleProperty):
                    w.Title = T(w.Title); break;
                case TextBlock tb when !BindingOperations.IsDataBound(tb, TextBlock.TextProperty):
                    tb.Text = T(tb.Text); break;
                case HeaderedContentControl hc when hc.Header is string hs &&
                     !BindingOperations.IsDataBound(hc, HeaderedContentControl.HeaderProperty):
                    hc.Header = T(hs); break;
                case HeaderedItemsControl hi when hi.Header is string his &&
                     !BindingOperations.IsDataBound(hi, HeaderedItemsControl.HeaderProperty):
                    hi.Header = T(his); break;
            }
            // Kept outside the switch because Window and HeaderedContentControl are also
            // ContentControls, so their string content is translated as well as the title or
            // header.
            if (d is ContentControl cc && cc.Content is string cs &&
                !BindingOperations.IsDataBound(cc, ContentControl.ContentProperty))
                cc.Content = T(cs);
            // Only plain string tooltips are translated; ToolTip objects are left alone.
            if (d is FrameworkElement fe && fe.ToolTip is string ts &&
                !BindingOperations.IsDataBound(fe, FrameworkElement.ToolTipProperty))
                fe.ToolTip = T(ts);
        }
    }
}
