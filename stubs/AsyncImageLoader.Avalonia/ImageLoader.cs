// Stand-in for the AsyncImageLoader.Avalonia package: the attached ImageLoader.Source on Image loads
// an http(s) address, a file or an avares:// asset in the background and shows it (null or failure -> no image).
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media.Imaging;
using Avalonia.Platform;

namespace AsyncImageLoader;

public static class ImageLoader
{
    private static readonly HttpClient Http = new();

    public static readonly AttachedProperty<string?> SourceProperty =
        AvaloniaProperty.RegisterAttached<Image, string?>("Source", typeof(ImageLoader));

    static ImageLoader() => SourceProperty.Changed.AddClassHandler<Image>((image, e) => OnSourceChanged(image, (string?)e.NewValue));

    public static string? GetSource(Image image) => image.GetValue(SourceProperty);

    public static void SetSource(Image image, string? value) => image.SetValue(SourceProperty, value);

    private static async void OnSourceChanged(Image image, string? source)
    {
        image.Source = null;
        var bitmap = await Task.Run(() => LoadAsync(source));
        // Runs on the UI thread again; a newer address (a recycled list item) wins.
        if (GetSource(image) == source)
            image.Source = bitmap;
    }

    private static async Task<Bitmap?> LoadAsync(string? source)
    {
        if (string.IsNullOrWhiteSpace(source)) return null;
        try
        {
            Uri.TryCreate(source, UriKind.Absolute, out var uri);
            if (uri?.Scheme == "avares")
                return new Bitmap(AssetLoader.Open(uri));
            if (uri?.Scheme is "http" or "https")
                return new Bitmap(new MemoryStream(await Http.GetByteArrayAsync(uri)));
            return new Bitmap(uri?.IsFile == true ? uri.LocalPath : source);
        }
        catch (Exception)
        {
            return null;
        }
    }
}
