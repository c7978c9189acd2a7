using System.Linq;
using Gml.Launcher.ViewModels.Pages;

namespace Gml.Launcher.Core.Services;

/// <summary>
/// Blocks cheat clients and hack mods on the mods page. Text is compared in lower case with spaces,
/// hyphens and underscores removed, so "Kill Aura", "kill-aura" and "killaura" all match.
/// </summary>
public static class CheatFilter
{
    private static readonly string[] Blocked =
    {
        "wurst", "meteorclient", "aristois", "liquidbounce", "impactclient", "sigmaclient", "futureclient",
        "rusherhack", "xray", "killaura", "autoclicker", "baritone", "cheat", "hack"
    };

    public static bool IsBlocked(string? text)
    {
        var normalized = new string((text ?? "").ToLowerInvariant().Where(c => c is not (' ' or '-' or '_')).ToArray());
        return Blocked.Any(normalized.Contains);
    }

    public static bool IsProjectBlocked(ModrinthProject project) => IsBlocked(project.Slug) || IsBlocked(project.Title);
}
