/*
 * Describes one format: extension, display name, kind and flags.
 */
namespace ElroTro.Services;

public sealed record FormatInfo(string Ext, string DisplayName, FormatKind Kind = FormatKind.Standard, bool CanBeAnimated = false, bool InAssociations = true);
