using Gml.Client.Interfaces;

namespace Gml.Launcher.ViewModels.Components;

/// <summary>
/// An account whose session the launcher keeps, shown on the login page.
/// </summary>
public class SavedAccountItem
{
    public SavedAccountItem(ILauncherUser user, string skinUrl)
    {
        User = user;
        SkinUrl = skinUrl;
    }

    public ILauncherUser User { get; }
    public string Login => User.Name;
    public string SkinUrl { get; }
}
