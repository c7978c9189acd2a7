using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows.Input;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Threading;
using Gml.Client;
using Gml.Client.Interfaces;
using Gml.Dto.Profile;
using Gml.Launcher.Assets.Resources;
using Gml.Launcher.Core.Services;
using Gml.Launcher.ViewModels.Base;
using Gml.Launcher.ViewModels.Components;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Splat;

namespace Gml.Launcher.ViewModels.Pages;

/// <summary>
/// The home page: the selected game profile, play, and the modals it opens.
/// </summary>
public class OverviewPageViewModel : PageViewModelBase
{
    /// <summary>
    /// One client shared by all balance requests. A request running past 15 seconds throws into the
    /// caller's catch, and the old balance stays.
    /// </summary>
    private static readonly HttpClient HeaderHttpClient = new() { Timeout = TimeSpan.FromSeconds(15) };

    public OverviewPageViewModel(
        IScreen screen,
        ILauncherUser user,
        IObservable<bool> onClosed,
        IGmlClientManager gmlManager,
        ISystemService? systemService = null,
        IStorageService? storageService = null,
        ISettingsService? settingsService = null,
        ILocalizationService? localizationService = null,
        ILauncherImagesService? launcherImagesService = null) : base(screen, localizationService)
    {
        // The screen must be a MainWindowViewModel, or the cast throws.
        MainViewModel = (MainWindowViewModel)screen;
        User = user;
        OnClosed = onClosed;
        GmlManager = gmlManager;
        // A service that is not passed in falls back to the locator's single instance.
        SystemService = systemService ?? Locator.Current.GetService<ISystemService>()!;
        StorageService = storageService ?? Locator.Current.GetService<IStorageService>()!;
        SettingsService = settingsService ?? Locator.Current.GetService<ISettingsService>()!;
        LauncherImagesService = launcherImagesService ?? Locator.Current.GetService<ILauncherImagesService>()!;

        // Opening the top-up window also refreshes the balance.
        OpenSparkTopUpCommand = ReactiveCommand.Create(() => { IsSparkTopUpOpen = true; _ = LoadHeaderBalanceAsync(); });
        CloseSparkTopUpCommand = ReactiveCommand.Create(() => { IsSparkTopUpOpen = false; }, this.WhenAnyValue(x => x.IsSparkTopUpOpen));
        CancelLaunchCommand = ReactiveCommand.Create(() => { IsRamWarningOpen = false; }, this.WhenAnyValue(x => x.IsRamWarningOpen));
        OpenStoreCommand = ReactiveCommand.Create(() => OpenUrl(TordezaSite.Origin + "/store"));
        // PlayAsync checks the same conditions itself, because LaunchProfileByName calls it
        // without this command.
        PlayCommand = ReactiveCommand.CreateFromTask(() => PlayAsync(false),
            this.WhenAnyValue(x => x.IsLaunching, x => x.IsGameRunning, (launching, running) => !launching && !running));
        // Enabled only while the RAM warning is open. It skips the RAM check.
        PlayAnywayCommand = ReactiveCommand.CreateFromTask(() => PlayAsync(true), this.WhenAnyValue(x => x.IsRamWarningOpen));
        // GoSettingsCommand is set further down, but it exists by the time this lambda runs.
        ConfigureRamCommand = ReactiveCommand.Create(() => { IsRamWarningOpen = false; GoSettingsCommand.Execute(null); });

        // A no-op because this is already the home page.
        HomeCommand = ReactiveCommand.Create(() => { });
        GoSkinCommand = ReactiveCommand.Create(() => Navigate(() => new SkinPageViewModel(MainViewModel, User, GmlManager, LocalizationService, SettingsService, LauncherImagesService)));
        GoScreenshotsCommand = ReactiveCommand.Create(() => Navigate(() => new ScreenshotsPageViewModel(MainViewModel, User, GmlManager, LocalizationService, SettingsService, LauncherImagesService)));
        GoSettingsCommand = ReactiveCommand.Create(() => Navigate(() => new SettingsPageViewModel(MainViewModel, LocalizationService, SettingsService, GmlManager, LauncherImagesService, User)));
        GoModsCommand = ReactiveCommand.Create(() => Navigate(() => new ModsPageViewModel(MainViewModel, SelectedMode!, User, GmlManager, SystemService, this, LauncherImagesService)));
        LogoutCommand = ReactiveCommand.CreateFromTask(OnLogout);
        // Switching account is the same as logging out: both return to the sign-in page.
        SwitchAccountCommand = ReactiveCommand.CreateFromTask(OnLogout);
        SelectModeCommand = CreateSelectModeCommand(() => HomeCommand);

        // The friends panel starts its poll timer in its constructor, which must run on the UI thread.
        Friends = Dispatcher.UIThread.Invoke(() => new FriendsViewModel(User.AccessToken, User.Name, null,
            () => SelectedMode?.Name, LaunchProfileByName, MainViewModel.Manager));

        // A game started from an earlier home page still shows as running here.
        if (MainViewModel.GameProcess is { HasExited: false } game)
            _ = WatchGameAsync(game, null);
        // Profiles and balance load in parallel and are not awaited.
        _ = LoadProfilesAsync();
        _ = LoadHeaderBalanceAsync();
    }

    public MainWindowViewModel MainViewModel { get; }
    public ILauncherUser User { get; }
    public IObservable<bool> OnClosed { get; }
    public IGmlClientManager GmlManager { get; }
    public ISystemService SystemService { get; }
    public IStorageService StorageService { get; }
    public ISettingsService SettingsService { get; }
    public ILauncherImagesService LauncherImagesService { get; }
    public FriendsViewModel Friends { get; }

    [Reactive] public bool IsSparkTopUpOpen { get; set; }
    [Reactive] public bool IsRamWarningOpen { get; set; }
    [Reactive] public int TotalOnline { get; set; }
    [Reactive] public int SparkBalance { get; set; }
    [Reactive] public bool IsLaunching { get; set; }
    [Reactive] public bool IsGameRunning { get; set; }
    [Reactive] public double DownloadProgress { get; set; }
    [Reactive] public string LaunchStatus { get; set; } = Resources.OverviewNotRunning;

    /// <summary>The RAM in MB the game gets now (0: dynamic), shown by the RAM warning.</summary>
    [Reactive] public int AllocatedRam { get; set; }

    public ICommand OpenSparkTopUpCommand { get; }
    public ICommand CloseSparkTopUpCommand { get; }
    public ICommand CancelLaunchCommand { get; }
    public ICommand OpenStoreCommand { get; }
    public ICommand PlayCommand { get; }
    public ICommand PlayAnywayCommand { get; }
    public ICommand ConfigureRamCommand { get; }
    public ICommand HomeCommand { get; }
    public ICommand GoSkinCommand { get; }
    public ICommand GoScreenshotsCommand { get; }
    public ICommand GoSettingsCommand { get; }
    public ICommand GoModsCommand { get; }
    public ICommand LogoutCommand { get; }
    public ICommand SwitchAccountCommand { get; }
    public ICommand SelectModeCommand { get; }

    /// <summary>
    /// Reloads the profiles for every page and keeps the selected one by name, else selects the first.
    /// </summary>
    private async Task LoadProfilesAsync()
    {
        try
        {
            var response = await GmlManager.GetProfiles(User.AccessToken);
            if (response.Data == null)
            {
                ShowError(Resources.Error, response.Message ?? Resources.GameProfileError);
                return;
            }

            // The selection is kept by name across reloads. Selected "X" with the new list [Y, X]
            // stays X. If X is gone, Y is selected.
            var selected = SelectedMode?.Name;
            Profiles = response.Data;
            SelectedMode = response.Data.FirstOrDefault(profile => profile.Name == selected) ?? response.Data.FirstOrDefault();
            // Only online servers count, and a profile with no server list adds 0. Servers with 10
            // players online and 5 offline give 10.
            TotalOnline = response.Data.Sum(profile => profile.Servers?.Where(server => server.IsOnline).Sum(server => server.Online) ?? 0);
        }
        catch (Exception exception)
        {
            ShowError(Resources.Error, exception.Message);
        }
    }

    private async Task LoadHeaderBalanceAsync()
    {
        try
        {
            using var request = new HttpRequestMessage(HttpMethod.Get, TordezaSite.Origin + "/api/launcher/profile");
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", User.AccessToken);
            using var response = await HeaderHttpClient.SendAsync(request);
            if (!response.IsSuccessStatusCode)
                return;
            using var document = JsonDocument.Parse(await response.Content.ReadAsStringAsync());
            // A balance missing or not an int leaves the old value.
            if (document.RootElement.TryGetProperty("balance", out var balance) && balance.TryGetInt32(out var value))
                SparkBalance = value;
        }
        catch (Exception)
        {
            // The balance is optional; the old value stays.
        }
    }

    /// <summary>
    /// Called by the friends panel. The name must match exactly.
    /// </summary>
    private Task LaunchProfileByName(string name)
    {
        if (Profiles.FirstOrDefault(profile => profile.Name == name) is not { } profile)
        {
            ShowError(Resources.Error, $"{Resources.GameProfileError}: {name}");
            return Task.CompletedTask;
        }

        SelectedMode = profile;
        return PlayAsync(false);
    }

    /// <summary>
    /// Asks first when the RAM set is below the profile's recommended RAM; then downloads the
    /// profile's files and starts the game with the saved settings. Returns once the game started;
    /// the page shows it running until it exits.
    /// </summary>
    private async Task PlayAsync(bool ignoreRam)
    {
        // Any new attempt closes the RAM warning first.
        IsRamWarningOpen = false;
        if (IsLaunching || IsGameRunning)
            return;
        if (SelectedMode is not { } profile)
        {
            ShowError(Resources.Error, Resources.NoProfileSelected);
            return;
        }

        try
        {
            IsLaunching = true;
            DownloadProgress = 0;
            LaunchStatus = Resources.PreparingLaunch;
            var settings = await SettingsService.GetSettings();
            // Truncated to whole megabytes, so 4096.7 gives 4096. Dynamic RAM sends 0.
            AllocatedRam = settings.IsDynamicRam ? 0 : (int)settings.RamValue;
            // Only fixed RAM is checked. The finally block still clears IsLaunching.
            if (!ignoreRam && !settings.IsDynamicRam && AllocatedRam < profile.RecommendedRam)
            {
                IsRamWarningOpen = true;
                LaunchStatus = Resources.OverviewNotRunning;
                return;
            }

            // The same info is used both to fetch the profile and to start the game.
            var info = new ProfileCreateInfoDto
            {
                ProfileName = profile.Name,
                RamSize = AllocatedRam,
                OsType = SystemService.GetOsType().ToString(),
                OsArchitecture = SystemService.GetOsArchitecture(),
                UserAccessToken = User.AccessToken,
                UserName = User.Name,
                UserUuid = User.Uuid,
                WindowWidth = settings.GameWidth,
                WindowHeight = settings.GameHeight,
                IsFullScreen = settings.FullScreen,
            };
            var response = await GmlManager.GetProfileInfo(info);
            if (response.Data == null)
                throw new InvalidOperationException(response.Message ?? Resources.GameProfileError);
            // The installation folder's own drive must hold every file the profile lists.
            if (LauncherPrefs.DiskWarning && new DriveInfo(Directory.CreateDirectory(GmlManager.InstallationDirectory).FullName)
                    .AvailableFreeSpace < response.Data.Files.Sum(file => file.Size))
            {
                LaunchStatus = Resources.OverviewNotRunning;
                ShowError(Resources.Error, Resources.IsDiskFull);
                return;
            }

            // Progress<double> reports through the context it was created on.
            await GmlManager.DownloadProfileFiles(response.Data, new Progress<double>(value => DownloadProgress = value));

            LaunchStatus = Resources.Launching;
            // Kept on the main view model so a later home page still sees the game.
            MainViewModel.GameProcess = GmlManager.StartGame(info);
            // Not awaited, so IsLaunching clears once the game starts while IsGameRunning stays
            // true.
            _ = WatchGameAsync(MainViewModel.GameProcess, LauncherPrefs.MinimizeOnLaunch
                ? (Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.MainWindow
                : null);
        }
        catch (Exception exception)
        {
            LaunchStatus = Resources.OverviewNotRunning;
            ShowError(Resources.Error, exception.Message);
        }
        finally
        {
            IsLaunching = false;
        }
    }

    /// <summary>
    /// Shows the game running until it exits; the given window stays minimized meanwhile.
    /// </summary>
    private async Task WatchGameAsync(Process game, Window? minimized)
    {
        IsGameRunning = true;
        LaunchStatus = Resources.OverviewRunning;
        if (minimized != null)
            minimized.WindowState = WindowState.Minimized;

        await game.WaitForExitAsync();
        IsGameRunning = false;
        LaunchStatus = Resources.OverviewNotRunning;
        if (minimized != null)
            minimized.WindowState = WindowState.Normal;
    }

    private void Navigate(Func<IRoutableViewModel> createPage)
    {
        try
        {
            // Execute runs only when it is subscribed to. Its error is shown on the page.
            MainViewModel.Router.Navigate.Execute(createPage()).Subscribe(_ => { }, exception => ShowError(Resources.Error, exception.Message));
        }
        catch (Exception exception)
        {
            // Also catches a page constructor that throws.
            ShowError(Resources.Error, exception.Message);
        }
    }

    private static void OpenUrl(string url)
    {
        try
        {
            Process.Start(new ProcessStartInfo { FileName = url, UseShellExecute = true });
        }
        catch (Exception)
        {
            // No browser to open.
        }
    }

    private Task OnLogout()
    {
        // Run on the UI thread because it navigates and changes bound state.
        return Dispatcher.UIThread.InvokeAsync(async () =>
        {
            await AccountDeviceService.Logout(User);
            // Null removes the stored current user. Saved accounts stay.
            await StorageService.SetAsync<ILauncherUser>("UserInfo", null);
            Navigate(() => new LoginPageViewModel(MainViewModel, MainViewModel.OnClosed));
        });
    }
}
