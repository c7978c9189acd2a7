using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reactive.Subjects;
using System.Reflection;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using GamerVII.Notification.Avalonia;
using Gml.Client;
using Gml.Client.Interfaces;
using Gml.Dto.Profile;
using Gml.Launcher.Core.Services;
using Gml.Launcher.ViewModels.Pages;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Splat;

namespace Gml.Launcher.ViewModels;

/// <summary>
/// The main window's screen: the router of the pages, the in-window notifications, and the game
/// profiles that every page shares.
/// </summary>
public class MainWindowViewModel : ReactiveObject, IScreen
{
    public MainWindowViewModel()
    {
        _ = NavigateToFirstPage();
    }

    public RoutingState Router { get; } = new();
    public INotificationMessageManager Manager { get; } = new NotificationMessageManager();
    public Subject<bool> OnClosed { get; } = new();
    public string Version { get; } = Assembly.GetExecutingAssembly().GetName().Version?.ToString(3) ?? "1.0.0";
    [Reactive] public string Description { get; set; } = string.Empty;
    [Reactive] public IReadOnlyList<ProfileReadDto> Profiles { get; set; } = Array.Empty<ProfileReadDto>();
    [Reactive] public ProfileReadDto? SelectedMode { get; set; }

    /// <summary>The game started last; every home page shows it running until it exits.</summary>
    public Process? GameProcess { get; set; }

    /// <summary>
    /// Starts a new launcher process with the same arguments, then shuts this one down.
    /// </summary>
    public static void RestartApp()
    {
        var processPath = Environment.ProcessPath!;
        var arguments = Environment.GetCommandLineArgs();
        // Under "dotnet Tordeza.dll" the first argument is the program itself and must be kept.
        var kept = Path.GetFileNameWithoutExtension(processPath) == "dotnet" ? arguments : arguments.Skip(1);
        Process.Start(processPath, kept);
        (Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.Shutdown();
    }

    /// <summary>
    /// A stored user whose session the server still accepts goes straight to the home page.
    /// </summary>
    private async Task NavigateToFirstPage()
    {
        var storage = Locator.Current.GetService<IStorageService>()!;
        var manager = Locator.Current.GetService<IGmlClientManager>()!;
        AuthUser? user = null;
        try
        {
            var stored = await storage.GetAsync<AuthUser>("UserInfo");
            if (stored != null)
                user = await manager.CheckSession(stored);
        }
        catch (Exception exception)
        {
            Program.WriteStartupLog($"Session check failed: {exception.Message}");
        }

        IRoutableViewModel first = user != null
            ? new OverviewPageViewModel(this, user, OnClosed, manager)
            : new LoginPageViewModel(this, OnClosed);
        Router.Navigate.Execute(first).Subscribe();
    }
}
