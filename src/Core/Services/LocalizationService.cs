using Gml.Launcher.Assets.Resources;

namespace Gml.Launcher.Core.Services;

/// <summary>
/// Reads the localized strings of Resources in the language that Resources.Culture names; a
/// missing key comes back as the key itself.
/// </summary>
public class LocalizationService : ILocalizationService
{
    public string GetString(string key)
    {
        return Resources.ResourceManager.GetString(key, Resources.Culture) ?? key;
    }
}
