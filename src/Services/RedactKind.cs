/*
 * Lists seven redaction kinds, from Email through Manual.
 */
namespace ElroTro.Services;

/// <summary>Art einer Schwärzung.</summary>
public enum RedactKind
{
    Email,
    Phone,
    Address,
    Iban,
    Url,
    Custom,
    Manual
}
