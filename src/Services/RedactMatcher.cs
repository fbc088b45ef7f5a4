using System.Text.RegularExpressions;

namespace ElroTro.Services;

// Erkannte Wörter mit Rechteck in Bildpixeln.
public sealed record OcrWord(string Text, double X, double Y, double Width, double Height);
public sealed record OcrLine(string Text, IReadOnlyList<OcrWord> Words);
public sealed record RedactHit(RedactKind Kind, string Text, double X, double Y, double Width, double Height);

// Sucht zu schwärzende Stellen in den erkannten Zeilen.
public static class RedactMatcher
{
    private const string StreetEnd = @"straße|strasse|str\.|weg|gasse|platz|allee|ring|damm|ufer|chaussee|steig|pfad";

    // The order is the precedence: a match claims its characters and later patterns skip them,
    // so an e-mail's domain is no URL and an IBAN's digits no phone number, checked or not.
    private static readonly (RedactKind Kind, Regex Rx)[] Patterns =
    {
        (RedactKind.Email, new Regex(@"[\w.+-]+@[\w-]+(?:\.[\w-]+)*\.[A-Za-z]{2,}")),
        (RedactKind.Iban, new Regex(@"\b[A-Z]{2}\d{2}(?: ?[A-Z0-9]{4}){2,7}(?: ?[A-Z0-9]{1,3})?\b")),
        (RedactKind.Url, new Regex(@"(?<![@\w.-])(?:(?:https?://|www\.)\S+|[\w-]+(?:\.[\w-]+)*\.[A-Za-z]{2,}/\S*)(?<![.,;:!?)])", RegexOptions.IgnoreCase)),
        (RedactKind.Phone, new Regex(@"(?<![\w+])(?:\+\d{1,3} ?(?:\(0\) ?)?|0|\(0\d+\) ?)\d+(?:(?: ?[/-] ?| )\d+)*")),
        // Straße mit Hausnummer (auch „Berliner Straße 5“, „Am Ring 3“) oder PLZ + Ort.
        (RedactKind.Address, new Regex(@"\b(?:[A-ZÄÖÜ][\w-]*er |Am )?(?=[A-ZÄÖÜ])[\w-]*?(?i:" + StreetEnd + @") \d{1,4}(?: ?[a-zA-Z]\b|-\d{1,4})?" +
                                       @"|(?<![\d+])\b\d{5} [A-ZÄÖÜ][\w-]+(?: (?:am|an der|im) [A-ZÄÖÜ][\w-]+| \(\w+\))?")),
    };

    public static List<RedactHit> Find(IReadOnlyList<OcrLine> lines, ISet<RedactKind> kinds, IEnumerable<string> customTerms)
    {
        var hits = new List<RedactHit>();
        var terms = kinds.Contains(RedactKind.Custom)
            ? customTerms.Where(t => !string.IsNullOrWhiteSpace(t))
                .Select(t => new Regex(Regex.Escape(t.Trim()), RegexOptions.IgnoreCase)).ToList()
            : new List<Regex>();
        foreach (var line in lines)
        {
            // Matched on the words joined by single spaces, so a character span maps to words.
            string text = string.Join(" ", line.Words.Select(w => w.Text));
            var taken = new List<(int Start, int End)>();
            foreach (var (kind, rx) in Patterns)
                foreach (Match m in rx.Matches(text))
                {
                    if (!Plausible(kind, m.Value) || taken.Any(t => t.Start < m.Index + m.Length && m.Index < t.End))
                        continue;
                    taken.Add((m.Index, m.Index + m.Length));
                    if (kinds.Contains(kind)) hits.Add(Hit(kind, m, line.Words));
                }
            foreach (var rx in terms)
                foreach (Match m in rx.Matches(text))
                    hits.Add(Hit(RedactKind.Custom, m, line.Words));
        }
        return hits;
    }

    // Telefon ab 6 Ziffern, IBAN ab 15 Zeichen (2 Buchstaben, 2 Ziffern, mindestens 11 weitere).
    private static bool Plausible(RedactKind kind, string value) => kind switch
    {
        RedactKind.Phone => value.Count(char.IsDigit) >= 6,
        RedactKind.Iban => value.Count(char.IsLetterOrDigit) >= 15,
        _ => true,
    };

    // Rectangle = union of the words the match touches.
    private static RedactHit Hit(RedactKind kind, Match m, IReadOnlyList<OcrWord> words)
    {
        double x1 = double.MaxValue, y1 = double.MaxValue, x2 = double.MinValue, y2 = double.MinValue;
        int pos = 0;
        foreach (var w in words)
        {
            int end = pos + w.Text.Length;
            if (pos < m.Index + m.Length && end > m.Index)
            {
                x1 = Math.Min(x1, w.X);
                y1 = Math.Min(y1, w.Y);
                x2 = Math.Max(x2, w.X + w.Width);
                y2 = Math.Max(y2, w.Y + w.Height);
            }
            pos = end + 1;
        }
        return new RedactHit(kind, m.Value, x1, y1, x2 - x1, y2 - y1);
    }
}
