/*
 * Holds three on/off launcher preferences, each true by default. They are loaded once from
 * prefs.json when the class is first used and written back in full by every setter.
 */
using System.IO;
using System.Text.Json;

namespace Gml.Launcher.Core.Services;

/// <summary>
/// The launcher's own preferences, saved in prefs.json of the data folder on every change.
/// </summary>
public static class LauncherPrefs
{
    /// <summary>
    /// Declared before Current because Load reads this path, and static field initialisers run in
    /// textual order.
    /// </summary>
    private static readonly string PathToFile = Path.Combine(LauncherPaths.DataDirectory, "prefs.json");
    private static readonly Values Current = Load();

    public static bool Notifications
    {
        get => Current.Notifications;
        set { Current.Notifications = value; Save(); }
    }

    public static bool DiskWarning
    {
        get => Current.DiskWarning;
        set { Current.DiskWarning = value; Save(); }
    }

    public static bool MinimizeOnLaunch
    {
        get => Current.MinimizeOnLaunch;
        set { Current.MinimizeOnLaunch = value; Save(); }
    }

    private static Values Load()
    {
        try
        {
            // A missing file, a JSON null or unparsable JSON all give the defaults. Other errors,
            // such as an unreadable file, are not caught here.
            return File.Exists(PathToFile) ? JsonSerializer.Deserialize<Values>(File.ReadAllText(PathToFile)) ?? new() : new();
        }
        catch (JsonException)
        {
            return new Values();
        }
    }

    private static void Save()
    {
        // Creates the data folder first, since a save may come before anything else has made it.
        Directory.CreateDirectory(Path.GetDirectoryName(PathToFile)!);
        File.WriteAllText(PathToFile, JsonSerializer.Serialize(Current));
    }

    private class Values
    {
        public bool Notifications { get; set; } = true;
        public bool DiskWarning { get; set; } = true;
        public bool MinimizeOnLaunch { get; set; } = true;
    }
}
