/*
 * Lists nine format categories, from Standard through Other.
 */
namespace ElroTro.Services;

public enum FormatKind
{
    Standard,
    Modern,
    Raw,
    Affinity,
    Photoshop,
    Vector,
    Animated,
    Video,
    Other
}
