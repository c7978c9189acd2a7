/*
 * Looks up page backgrounds among the launcher's embedded images, trying the given keys in order.
 */
using System;
using System.Threading.Tasks;
using Avalonia.Media.Imaging;
using Avalonia.Platform;

namespace Gml.Launcher.Core.Services;

public interface ILauncherImagesService
{
    Task<Bitmap?> GetFirstAvailableImageAsync(params string[] keys);
}

/// <summary>
/// Finds a page background by key among the launcher's images (Assets/Images/{key}.png).
/// </summary>
public class LauncherImagesService : ILauncherImagesService
{
    public Task<Bitmap?> GetFirstAvailableImageAsync(params string[] keys)
    {
        foreach (var key in keys)
        {
            var uri = new Uri($"avares://Tordeza/Assets/Images/{key}.png");
            if (AssetLoader.Exists(uri))
                return Task.FromResult<Bitmap?>(new Bitmap(AssetLoader.Open(uri)));
        }

        // With no keys or no match the result is null. For keys "a" and "b", b.png is loaded only
        // when a.png is absent.
        return Task.FromResult<Bitmap?>(null);
    }
}
