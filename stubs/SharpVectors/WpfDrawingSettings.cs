// Stand-in for SharpVectors: only the settings ElroTro sets.
using System.Globalization;

namespace SharpVectors.Renderers.Wpf;

public sealed class WpfDrawingSettings
{
    public bool IncludeRuntime { get; set; }
    public bool TextAsGeometry { get; set; }
    public bool OptimizePath { get; set; }
    public CultureInfo CultureInfo { get; set; } = CultureInfo.CurrentCulture;
}
