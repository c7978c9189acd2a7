/*
 * The saved game window, memory and launcher settings, stored as JSON by SettingsService.
 */
namespace Gml.Launcher.Models;

/// <summary>
/// The saved game and launcher settings.
/// </summary>
public class SettingsInfo
{
    /// <summary>
    /// Only six values come through the constructor. The folder, proxy and mirror stay null, and
    /// close-after-start stays false, until set.
    /// </summary>
    public SettingsInfo(int gameWidth, int gameHeight, bool fullScreen, bool isDynamicRam, double ramValue, string? languageCode)
    {
        GameWidth = gameWidth;
        GameHeight = gameHeight;
        FullScreen = fullScreen;
        IsDynamicRam = isDynamicRam;
        RamValue = ramValue;
        LanguageCode = languageCode;
    }

    public int GameWidth { get; set; }
    public int GameHeight { get; set; }
    public bool FullScreen { get; set; }
    public bool IsDynamicRam { get; set; }
    public double RamValue { get; set; }
    public string? LanguageCode { get; set; }
    public string? InstallationDirectory { get; set; }
    public bool CloseLauncherAfterStart { get; set; }
    public string? SelectedProxyIp { get; set; }
    public string? SelectedMirror { get; set; }
}
