/*
 * Entry point. A named mutex lets only one launcher run at a time. The saved language is applied,
 * then the Avalonia desktop app runs. Start, early exit and crash are logged to startup.log in the
 * data folder. The mutex is released when the app ends, whether it returns or throws.
 */
using System;
using System.Globalization;
using System.IO;
using System.Threading;
using Avalonia;
using Avalonia.ReactiveUI;
using Gml.Launcher.Core.Services;

namespace Gml.Launcher;

public static class Program
{
    private static readonly object LogLock = new();
    private static Mutex? _singleInstanceMutex;

    [STAThread]
    public static void Main(string[] args)
    {
        // A second launcher would fight the first over the installation folder, so it exits.
        _singleInstanceMutex = new Mutex(true, "TordezaLauncher.SingleInstance", out var isFirst);
        if (!isFirst)
        {
            WriteStartupLog("Another launcher is running; exiting.");
            return;
        }

        WriteStartupLog("Launcher starting.");
        // Done before the app is built, so the first window is created in the saved culture.
        ApplySavedLanguage();
        try
        {
            BuildAvaloniaApp().StartWithClassicDesktopLifetime(args);
        }
        catch (Exception exception)
        {
            WriteStartupLog($"Launcher crashed: {exception}");
            // Rethrown after logging, so the crash still ends the process with the original
            // exception.
            throw;
        }
        finally
        {
            ReleaseSingleInstanceMutex();
        }
    }

    public static AppBuilder BuildAvaloniaApp()
        => AppBuilder.Configure<App>()
            .UsePlatformDetect()
            .LogToTrace()
            .UseReactiveUI();

    public static void WriteStartupLog(string message)
    {
        try
        {
            // The lock keeps lines written from separate threads from interleaving in the file.
            lock (LogLock)
            {
                Directory.CreateDirectory(LauncherPaths.DataDirectory);
                File.AppendAllText(Path.Combine(LauncherPaths.DataDirectory, "startup.log"),
                    $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} {message}{Environment.NewLine}");
            }
        }
        catch (IOException)
        {
            // The log is best effort; startup goes on without it.
        }
    }

    public static void ReleaseSingleInstanceMutex()
    {
        // Exchange hands the mutex to only one caller and leaves null behind, so it is released
        // and disposed at most once.
        var mutex = Interlocked.Exchange(ref _singleInstanceMutex, null);
        mutex?.ReleaseMutex();
        mutex?.Dispose();
    }

    /// <summary>
    /// The language saved in the settings is applied before any window exists, as the settings
    /// page's language change expects after its restart.
    /// </summary>
    private static void ApplySavedLanguage()
    {
        // A separate service pair reads the settings synchronously, since Splat registration has
        // not happened yet.
        var settings = new SettingsService(new StorageService()).GetSettings().GetAwaiter().GetResult();
        if (string.IsNullOrEmpty(settings.LanguageCode))
            return;
        var culture = new CultureInfo(settings.LanguageCode);
        Assets.Resources.Resources.Culture = culture;
        CultureInfo.CurrentCulture = culture;
        CultureInfo.CurrentUICulture = culture;
        // Setting the defaults for new threads as well makes work started later format text and
        // look up resources in the same language.
        CultureInfo.DefaultThreadCurrentCulture = culture;
        CultureInfo.DefaultThreadCurrentUICulture = culture;
    }
}
