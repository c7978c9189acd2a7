using System;
using System.IO;

namespace Gml.Launcher.Core.Services;

/// <summary>
/// The launcher's own data folder (settings, storage, log); TORDEZA_DATA moves it.
/// </summary>
public static class LauncherPaths
{
    public static string DataDirectory =>
        Environment.GetEnvironmentVariable("TORDEZA_DATA") is { Length: > 0 } dir
            ? dir
            : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.Create), "TordezaLauncher");
}
