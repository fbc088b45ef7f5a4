using ElroTro.Services;
using Xunit;

namespace ElroTro.Tests;

public sealed class RedactMatcherTests
{
    private static readonly HashSet<RedactKind> All = new(Enum.GetValues<RedactKind>());

    // Word i lies at x = 100·i, y = i, 10 px per character, 20 + i high.
    private static OcrLine Line(string text) =>
        new(text, text.Split(' ').Select((w, i) => new OcrWord(w, i * 100, i, w.Length * 10, 20 + i)).ToList());

    private static List<RedactHit> Find(string text, ISet<RedactKind> kinds, params string[] terms) =>
        RedactMatcher.Find(new[] { Line(text) }, kinds, terms);

    // The kind by name: xunit can't serialize an enum of the program's assembly here, and would drop the rows.
    [Theory]
    [InlineData("Wohnt Hauptstraße 12a seit 2019", nameof(RedactKind.Address), "Hauptstraße 12a")]
    [InlineData("in 10115 Berlin gemeldet", nameof(RedactKind.Address), "10115 Berlin")]
    [InlineData("Tel. +49 (0)30 123 45 67 tagsüber", nameof(RedactKind.Phone), "+49 (0)30 123 45 67")]
    [InlineData("Fax 030/1234567", nameof(RedactKind.Phone), "030/1234567")]
    [InlineData("Tel. (030) 12345678", nameof(RedactKind.Phone), "(030) 12345678")]
    [InlineData("IBAN DE89 3704 0044 0532 0130 00 BIC", nameof(RedactKind.Iban), "DE89 3704 0044 0532 0130 00")]
    [InlineData("Siehe www.beispiel.de/kontakt.", nameof(RedactKind.Url), "www.beispiel.de/kontakt")]
    [InlineData("Mail an max.muster@beispiel.de bitte", nameof(RedactKind.Email), "max.muster@beispiel.de")]
    public void Find_MatchesKindOnce(string text, string kind, string expected)
    {
        var hit = Assert.Single(Find(text, All));

        Assert.Equal((kind, expected), (hit.Kind.ToString(), hit.Text));
    }

    [Fact]
    public void Find_OwnTermIgnoresCase()
    {
        var hit = Assert.Single(Find("Projekt GEHEIM intern", All, "geheim", " "));

        Assert.Equal((RedactKind.Custom, "GEHEIM"), (hit.Kind, hit.Text));
    }

    [Fact]
    public void Find_OrdinaryTextHasNoHits()
    {
        Assert.Empty(Find("Am 12.03.2024 kamen 250 Gäste in Raum 0815, Termin 14:30", All));
    }

    [Fact]
    public void Find_EmailDomainIsNoUrlEvenWhenEmailUnchecked()
    {
        Assert.Empty(Find("Mail an info@beispiel.de/x", new HashSet<RedactKind> { RedactKind.Url }));
    }

    [Fact]
    public void Find_HitRectangleIsUnionOfMatchedWords()
    {
        var hit = Assert.Single(Find("Ruf 0171 2345678 an", All));

        // Words 1 ("0171") and 2 ("2345678"): x 100…270, y 1…24.
        Assert.Equal((100d, 1d, 170d, 23d), (hit.X, hit.Y, hit.Width, hit.Height));
    }
}
