/*
 * Starts the desktop app once the framework is ready. The shared services are registered in Splat
 * first. A splash window then checks the backend before the main window replaces it. Registration
 * has to come first because the splash looks up the client manager from the locator. The backend
 * check is tried twice, and the splash hands over to the main window whatever the outcome.
 */
using System;
using System.Reflection;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Markup.Xaml;
using Gml.Client;
using Gml.Client.Interfaces;
using Gml.Launcher.Assets.Resources;
using Gml.Launcher.Core.Services;
using Gml.Launcher.ViewModels;
using ReactiveUI;
using Splat;

namespace Gml.Launcher;

public partial class App : Application
{
    public override void Initialize()
    {
        AvaloniaXamlLoader.Load(this);
    }

    public override void OnFrameworkInitializationCompleted()
    {
        // Runs before the splash starts, since StartAsync takes IGmlClientManager from the
        // locator.
        RegisterLauncherServices();
        // Only a classic desktop lifetime gets the splash. The task is not awaited, so base
        // initialization goes on while the backend is checked.
        if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
            _ = StartAsync(desktop);

        base.OnFrameworkInitializationCompleted();
    }

    /// <summary>
    /// Pages resolve these lazily, so they are registered before any page exists.
    /// </summary>
    private static void RegisterLauncherServices()
    {
        var storage = new StorageService();
        var settings = new SettingsService(storage);
        // Read synchronously so the client manager below can be built with the saved installation
        // folder. It is null when no folder was saved.
        var installationDirectory = settings.GetSettings().GetAwaiter().GetResult().InstallationDirectory;
        Locator.CurrentMutable.RegisterConstant<IStorageService>(storage);
        Locator.CurrentMutable.RegisterConstant<ISettingsService>(settings);
        Locator.CurrentMutable.RegisterConstant<ILocalizationService>(new LocalizationService());
        Locator.CurrentMutable.RegisterConstant<ISystemService>(new SystemService());
        Locator.CurrentMutable.RegisterConstant<ILauncherImagesService>(new LauncherImagesService());
        Locator.CurrentMutable.RegisterConstant<IGmlClientManager>(new GmlClientManager(installationDirectory));
        // Maps this assembly's view models to their views, so routed pages can find theirs.
        Locator.CurrentMutable.RegisterViewsForViewModels(Assembly.GetExecutingAssembly());
    }

    /// <summary>
    /// The splash checks the backend, reporting each step; an unreachable server is shown as an
    /// error for a moment, then the main window opens all the same (its login page waits for it).
    /// </summary>
    public static async Task StartAsync(IClassicDesktopStyleApplicationLifetime desktop)
    {
        var state = new SplashScreenViewModel();
        var splash = new Views.SplashScreen.SplashScreen { DataContext = state };
        // The splash is the main window until the real one replaces it at the end.
        desktop.MainWindow = splash;
        splash.Show();
        var manager = Locator.Current.GetService<IGmlClientManager>()!;
        state.Message = Assets.Resources.Resources.BackendChecking;
        var available = await manager.IsServerAvailable();
        if (!available)
        {
            state.Message = Assets.Resources.Resources.BackendCheckingLonger;
            // A failed first check is retried once, with a message that it is taking longer.
            available = await manager.IsServerAvailable();
        }

        if (!available)
        {
            state.HasError = true;
            state.Message = Assets.Resources.Resources.BackendOffline;
            state.Details = Assets.Resources.Resources.ConnectionErrorMessage;
            Program.WriteStartupLog($"Backend {ApiProcedures.OriginBaseUrl} is not reachable.");
            // Keeps the error on screen for three seconds before the main window opens.
            await Task.Delay(TimeSpan.FromSeconds(3));
        }

        var main = splash.GetMainWindow();
        main.Show();
        // The main window is shown and set as MainWindow before the splash closes, so the window
        // being closed is no longer the main one.
        desktop.MainWindow = main;
        splash.Close();
    }
}
