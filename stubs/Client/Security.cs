// Stands in for the client library's PNG-only image decoding (Gml.Client.Security.PngOnlyImage).
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.Formats.Png;

namespace Gml.Client.Security;

public static class PngOnlyImage
{
    /// <summary>An ImageSharp configuration that knows only PNG, so <c>Image.Load(Options, ...)</c>
    /// refuses every other format.</summary>
    public static Configuration Options { get; } = new(new PngConfigurationModule());
}
