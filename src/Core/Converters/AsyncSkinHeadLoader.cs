using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media.Imaging;
using Avalonia.Threading;
using Gml.Client;
using Gml.Launcher.Core.Services;

namespace Gml.Launcher.Core.Converters;

/// <summary>
/// Shows a player's head on an Image: the source is a skin address, a skin file, or a player name
/// or UUID whose skin the site serves.
/// </summary>
public class AsyncSkinHeadLoader
{
    public static readonly AttachedProperty<string?> SourceProperty =
        AvaloniaProperty.RegisterAttached<AsyncSkinHeadLoader, Image, string?>("Source");

    static AsyncSkinHeadLoader()
    {
        SourceProperty.Changed.AddClassHandler<Image>((image, e) =>
            SkinImageLoader.Load(image, SourceProperty, stream => SkinViewer.GetHead(stream, 64)));
    }

    public static string? GetSource(Image image) => image.GetValue(SourceProperty);

    public static void SetSource(Image image, string? value) => image.SetValue(SourceProperty, value);
}

/// <summary>
/// Shows the front of a player's skin on an Image, from the same sources as AsyncSkinHeadLoader.
/// </summary>
public class AsyncSkinRenderLoader
{
    public static readonly AttachedProperty<string?> SourceProperty =
        AvaloniaProperty.RegisterAttached<AsyncSkinRenderLoader, Image, string?>("Source");

    static AsyncSkinRenderLoader()
    {
        SourceProperty.Changed.AddClassHandler<Image>((image, e) =>
            SkinImageLoader.Load(image, SourceProperty, stream => SkinViewer.GetFront(stream, 128)));
    }

    public static string? GetSource(Image image) => image.GetValue(SourceProperty);

    public static void SetSource(Image image, string? value) => image.SetValue(SourceProperty, value);
}

internal static class SkinImageLoader
{
    private static readonly HttpClient Http = new() { Timeout = TimeSpan.FromSeconds(15) };

    public static async void Load(Image image, AttachedProperty<string?> property, Func<Stream, byte[]> render)
    {
        var source = image.GetValue(property);
        image.Source = null;
        if (string.IsNullOrWhiteSpace(source))
            return;
        try
        {
            var bytes = await Task.Run(async () =>
            {
                await using var stream = await Open(source);
                return render(stream);
            });
            // A source changed while loading leaves the newer load to set the image.
            if (bytes.Length > 0 && image.GetValue(property) == source)
                await Dispatcher.UIThread.InvokeAsync(() => image.Source = new Bitmap(new MemoryStream(bytes)));
        }
        catch (Exception)
        {
            // A skin that can't be had leaves the image empty.
        }
    }

    private static async Task<Stream> Open(string source)
    {
        if (File.Exists(source))
            return File.OpenRead(source);
        // The skin page shows a skin that was just picked as a data address.
        if (source.StartsWith("data:", StringComparison.OrdinalIgnoreCase))
            return new MemoryStream(Convert.FromBase64String(source[(source.IndexOf(',') + 1)..]));
        var url = source.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || source.StartsWith("https://", StringComparison.OrdinalIgnoreCase)
            ? source
            : $"{TordezaSite.Origin}/api/launcher/skin/{Uri.EscapeDataString(source)}";
        return new MemoryStream(await Http.GetByteArrayAsync(url));
    }
}
