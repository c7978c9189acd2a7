/*
 * Scans the game installation's screenshot folders for PNG and JPEG files, lists them newest
 * first, groups them by day, and drives a full-size viewer with zoom, rotation, wrap-around
 * navigation, copy and delete. Loading runs off the UI thread and hands its results to the main
 * thread. Thumbnails are then decoded on a background task and assigned one at a time. The header
 * shows the user's skin, an online count fetched through the client manager and a balance read
 * from the site's profile endpoint. The navigation commands build the other page view models with
 * the same shared services and push them onto the main window's router.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Avalonia.Media.Imaging;
using Avalonia.Threading;
using Gml.Client;
using Gml.Client.Interfaces;
using Gml.Launcher.Core.Services;
using Gml.Launcher.ViewModels.Base;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Splat;

namespace Gml.Launcher.ViewModels.Pages;

public class ScreenshotsPageViewModel : PageViewModelBase
{
    /// <summary>
    /// One client is shared by every instance and is used only for the balance request. Its
    /// 15-second timeout makes a stalled request throw, and LoadHeaderBalanceAsync catches that and
    /// ignores it.
    /// </summary>
    private static readonly HttpClient HeaderHttpClient = new HttpClient
    {
        Timeout = TimeSpan.FromSeconds(15)
    };
    private readonly MainWindowViewModel _mainViewModel;
    private readonly IGmlClientManager _manager;
    private readonly ISettingsService _settingsService;
    private readonly ILauncherImagesService _launcherImagesService;

    /// <summary>
    /// LoadHeaderBalanceAsync sends an authenticated GET to this endpoint and reads an integer
    /// "balance" from it.
    /// </summary>
    private static string LauncherProfileApi => TordezaSite.Origin + "/api/launcher/profile";

    [Reactive]
    public ILauncherUser LauncherUser { get; set; }

    [Reactive]
    public int TotalOnline { get; set; }

    [Reactive]
    public bool IsAccountMenuOpen { get; set; }

    [Reactive]
    public int SparkBalance { get; set; }

    /// <summary>
    /// This is the flat list in newest-first order. The viewer's next and previous steps walk this
    /// list, not Groups.
    /// </summary>
    [Reactive]
    public ObservableCollection<ScreenshotItem> Screenshots { get; set; }

    /// <summary>
    /// Groups is derived from Screenshots by RebuildGroups and is replaced as a whole, never edited
    /// in place. Any change to Screenshots must be followed by a call to RebuildGroups.
    /// </summary>
    [Reactive]
    public ObservableCollection<ScreenshotGroup> Groups { get; set; }
    public ICommand SelectModeCommand { get; }

    /// <summary>
    /// GroupBy keeps the source order, so items inside each day stay newest first. The days are
    /// then sorted newest first. Today gets the first label and yesterday the second. Any other
    /// day, including a future-dated file whose difference is negative, is shown as day plus full
    /// month name in ru-RU, for example "5 марта".
    /// </summary>
    private void RebuildGroups()
    {
        var russian = new System.Globalization.CultureInfo("ru-RU");
        Groups = new ObservableCollection<ScreenshotGroup>(
            Screenshots
                .GroupBy(item => item.CreatedAt.Date)
                .OrderByDescending(group => group.Key)
                .Select(group =>
                {
                    // This compares calendar dates only. A file from 23:59 yesterday gives 1 at
                    // any time today.
                    var diffDays = (DateTime.Today - group.Key).Days;
                    var title = diffDays switch
                    {
                        0 => "Сегодня",
                        1 => "Вчера",
                        _ => group.Key.ToString("d MMMM", russian)
                    };

                    return new ScreenshotGroup
                    {
                        Title = title,
                        Items = new ObservableCollection<ScreenshotItem>(group)
                    };
                }));
    }

    [Reactive]
    public ScreenshotItem SelectedScreenshot { get; set; }

    [Reactive]
    public bool IsLoading { get; set; }

    [Reactive]
    public bool IsViewerOpen { get; set; }

    [Reactive]
    public bool HasScreenshots { get; set; }

    [Reactive]
    public int TotalScreenshotsCount { get; set; }

    [Reactive]
    public double ZoomFactor { get; set; }

    [Reactive]
    public string ZoomPercentText { get; set; }

    [Reactive]
    public int RotationAngle { get; set; }

    [Reactive]
    public Bitmap? ViewerBitmap { get; set; }

    public MainWindowViewModel MainViewModel => _mainViewModel;

    /// <summary>URL скина для панели профиля в шапке: абсолютный TextureUrl или /api/launcher/skin.</summary>
    public string UserTextureUrl
    {
        get
        {
            if (IsExternallyReachable(LauncherUser.TextureUrl))
                return LauncherUser.TextureUrl;

            return $"{TordezaSite.Origin}/api/launcher/skin/{Uri.EscapeDataString(LauncherUser.Name)}";
        }
    }

    /// <summary>
    /// Empty, whitespace and relative strings fail here. Only the two literal loopback host names
    /// are rejected, so other local addresses still count as reachable.
    /// </summary>
    private static bool IsExternallyReachable(string url) =>
        !string.IsNullOrWhiteSpace(url)
        && Uri.TryCreate(url, UriKind.Absolute, out var uri)
        && uri.Host is not "localhost" and not "127.0.0.1";

    public ICommand HomeCommand { get; set; }
    public ICommand GoSkinCommand { get; set; }
    public ICommand GoScreenshotsCommand { get; set; }
    public ICommand GoSettingsCommand { get; set; }
    public ICommand LogoutCommand { get; set; }
    public ICommand ToggleAccountMenuCommand { get; set; }
    public ICommand SwitchAccountCommand { get; set; }
    public ICommand OpenSparkTopUpCommand { get; set; }
    public ICommand OpenScreenshotCommand { get; }
    public ICommand CloseViewerCommand { get; }
    public ICommand ZoomInCommand { get; }
    public ICommand ZoomOutCommand { get; }
    public ICommand ResetZoomCommand { get; }
    public ICommand RotateClockwiseCommand { get; }
    public ICommand CopyScreenshotCommand { get; }
    public ICommand OpenFolderCommand { get; }
    public ICommand DeleteScreenshotCommand { get; }
    public ICommand NextScreenshotCommand { get; }
    public ICommand PrevScreenshotCommand { get; }
    public ICommand RefreshCommand { get; }

    public ScreenshotsPageViewModel(
        MainWindowViewModel mainViewModel,
        ILauncherUser user,
        IGmlClientManager manager,
        ILocalizationService localizationService,
        ISettingsService settingsService,
        ILauncherImagesService? launcherImagesService = null)
        : base(mainViewModel, localizationService)
    {
        // The collections and zoom values are set before anything else. The background load
        // scheduled below then finds Screenshots ready to fill.
        Screenshots = new ObservableCollection<ScreenshotItem>();
        Groups = new ObservableCollection<ScreenshotGroup>();
        ZoomFactor = 1.0;
        ZoomPercentText = "100%";
        
        _mainViewModel = mainViewModel;
        LauncherUser = user;
        _manager = manager;
        _settingsService = settingsService;
        // An explicitly passed images service wins over the Splat registration. Construction fails
        // if neither is available, because the navigation methods forward this service to the
        // other pages.
        _launcherImagesService = launcherImagesService
            ?? Splat.Locator.Current.GetService<ILauncherImagesService>()
            ?? throw new System.InvalidOperationException("Launcher images service is not registered");

        HomeCommand = ReactiveCommand.Create(OpenHomePage);
        GoSkinCommand = ReactiveCommand.Create(OpenSkinPage);
        // This is a no-op. It keeps the header's screenshots button bound while this page is
        // already shown.
        GoScreenshotsCommand = ReactiveCommand.Create(() => { });
        GoSettingsCommand = ReactiveCommand.Create(OpenSettingsPage);

        SelectModeCommand = CreateSelectModeCommand(() => HomeCommand);
        LogoutCommand = ReactiveCommand.CreateFromTask(OnLogout);
        ToggleAccountMenuCommand = ReactiveCommand.Create(() => { IsAccountMenuOpen = !IsAccountMenuOpen; });
        // Closing the menu first keeps it from staying open while the logout runs.
        SwitchAccountCommand = ReactiveCommand.CreateFromTask(async () =>
        {
            IsAccountMenuOpen = false;
            await OnLogout(CancellationToken.None);
        });
        OpenSparkTopUpCommand = ReactiveCommand.Create(OpenSparkTopUp);

        OpenScreenshotCommand = ReactiveCommand.Create<ScreenshotItem>(OpenViewer);
        CloseViewerCommand = ReactiveCommand.Create(CloseViewer);
        ZoomInCommand = ReactiveCommand.Create(ZoomIn);
        ZoomOutCommand = ReactiveCommand.Create(ZoomOut);
        ResetZoomCommand = ReactiveCommand.Create(ResetZoom);
        RotateClockwiseCommand = ReactiveCommand.Create(RotateClockwise);
        CopyScreenshotCommand = ReactiveCommand.Create(CopyScreenshot);
        OpenFolderCommand = ReactiveCommand.Create(OpenScreenshotsFolder);
        DeleteScreenshotCommand = ReactiveCommand.Create(DeleteCurrentScreenshot);
        NextScreenshotCommand = ReactiveCommand.Create(NextScreenshot);
        PrevScreenshotCommand = ReactiveCommand.Create(PrevScreenshot);
        RefreshCommand = ReactiveCommand.Create(LoadScreenshots);

        // The first scan runs on the task pool so that file enumeration does not block page
        // creation. LoadScreenshots marshals its UI updates itself.
        Scheduler.Schedule(RxApp.TaskpoolScheduler, LoadScreenshots);

        // Both header requests are fire-and-forget. Each swallows its own errors and leaves its
        // property at the default 0 on failure.
        _ = LoadHeaderBalanceAsync();
        _ = LoadOnlineAsync();
    }

    private async Task LoadOnlineAsync()
    {
        try
        {
            var response = await _manager.GetProfiles(LauncherUser.AccessToken);
            // This sums Online over all servers flagged IsOnline, across every profile. Example:
            // servers with 12 and 5 online plus an offline one listing 30 give 17. A null Data or
            // Servers counts as 0.
            TotalOnline = response.Data?.Sum(profile => profile.Servers?.Where(server => server.IsOnline).Sum(server => server.Online) ?? 0) ?? 0;
        }
        catch (Exception)
        {
        }
    }

    private async Task LoadHeaderBalanceAsync()
    {
        // With no token the request is skipped, and SparkBalance stays 0.
        if (string.IsNullOrWhiteSpace(LauncherUser.AccessToken))
        {
            return;
        }

        try
        {
            var accessToken = LauncherUser.AccessToken.Trim();
            // A stored token may already carry the scheme. Stripping it keeps "Bearer abc" from
            // being sent as "Bearer Bearer abc".
            if (accessToken.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase))
            {
                accessToken = accessToken["Bearer ".Length..].Trim();
            }

            using var request = new HttpRequestMessage(HttpMethod.Get, LauncherProfileApi);
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);

            using var response = await HeaderHttpClient.SendAsync(request);
            if (!response.IsSuccessStatusCode)
            {
                return;
            }

            await using var stream = await response.Content.ReadAsStreamAsync();
            using var document = await JsonDocument.ParseAsync(stream);
            // The balance is set only when the root is an object with an integer "balance" that
            // fits an Int32. A string or fractional value leaves the old balance. A non-object
            // root makes TryGetProperty throw, and the catch below absorbs that.
            if (document.RootElement.TryGetProperty("balance", out var balanceElement)
                && balanceElement.TryGetInt32(out var balance))
            {
                SparkBalance = balance;
            }
        }
        catch (Exception)
        {
        }
    }

    private void OpenSparkTopUp()
    {
        // The account menu is closed before the browser starts, so it is closed even if the launch
        // fails.
        IsAccountMenuOpen = false;
        try
        {
            Process.Start(new ProcessStartInfo
            {
                FileName = $"{TordezaSite.Origin}/store",
                UseShellExecute = true
            });
        }
        catch
        {
        }
    }

    /// <summary>
    /// This returns the first existing folder in the same order that LoadScreenshots scans. If none
    /// exists, it tries to create the Military folder and returns that path even when creation
    /// fails.
    /// </summary>
    private string GetScreenshotsDirectory()
    {
        var gameDir = _manager.InstallationDirectory;
        var candidates = new[]
        {
            Path.Combine(gameDir, "game data", "Military", "screenshots"),
            Path.Combine(gameDir, "game data", "Industrial", "screenshots"),
            Path.Combine(gameDir, "screenshots"),
        };

        foreach (var candidate in candidates)
        {
            if (Directory.Exists(candidate))
            {
                return candidate;
            }
        }

        var defaultDir = Path.Combine(gameDir, "game data", "Military", "screenshots");
        try { Directory.CreateDirectory(defaultDir); }
        catch { }
        return defaultDir;
    }

    private void LoadScreenshots()
    {
        // The first load runs on the task pool, so the bound flag is set on the main thread.
        Scheduler.Schedule(RxApp.MainThreadScheduler, () => { IsLoading = true; });

        try
        {
            // The same three folders as in GetScreenshotsDirectory are used, but here every
            // existing one is read, not just the first.
            var gameDir = _manager.InstallationDirectory;
            var searchDirs = new[]
            {
                Path.Combine(gameDir, "game data", "Military", "screenshots"),
                Path.Combine(gameDir, "game data", "Industrial", "screenshots"),
                Path.Combine(gameDir, "screenshots"),
            }.Where(Directory.Exists).ToArray();

            // Only top-level files with a png, jpg or jpeg extension, in any case, are taken.
            // Distinct drops paths that differ only by case. The order is newest creation time
            // first.
            var files = searchDirs
                .SelectMany(d => Directory.EnumerateFiles(d, "*.*", SearchOption.TopDirectoryOnly))
                .Where(f => f.EndsWith(".png", StringComparison.OrdinalIgnoreCase)
                         || f.EndsWith(".jpg", StringComparison.OrdinalIgnoreCase)
                         || f.EndsWith(".jpeg", StringComparison.OrdinalIgnoreCase))
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .Select(f => new FileInfo(f))
                .OrderByDescending(f => f.CreationTime)
                .ToList();

            // Items are built on the calling thread. Only the collection swap below touches bound
            // state.
            var items = files
                .Select(f => new ScreenshotItem
                {
                    FilePath = f.FullName,
                    FileName = f.Name,
                    CreatedAt = f.CreationTime,
                    CreatedDateText = f.CreationTime.ToString("dd.MM.yyyy HH:mm"),
                    SizeText = FormatFileSize(f.Length),
                })
                .ToList();

            // The clear, the refill, the counts, the grouping and the end of loading all run in
            // one main-thread step, so the view never sees a half-filled list.
            Scheduler.Schedule(RxApp.MainThreadScheduler, () =>
            {
                Screenshots.Clear();
                foreach (var item in items)
                {
                    Screenshots.Add(item);
                }

                TotalScreenshotsCount = items.Count;
                HasScreenshots = items.Count > 0;
                RebuildGroups();
                IsLoading = false;

                // Thumbnails decode on a separate task after the list is visible. Each item gets
                // its image when it is ready.
                _ = Task.Run(() => LoadThumbnails(items));
            });
        }
        catch (Exception)
        {
            // On any enumeration error the previous list stays, and only the loading flag is
            // cleared.
            Scheduler.Schedule(RxApp.MainThreadScheduler, () => { IsLoading = false; });
        }
    }

    private void LoadThumbnails(List<ScreenshotItem> items)
    {
        // Files are decoded one after another. A file that has vanished or fails to decode is
        // skipped, and its thumbnail stays unset.
        foreach (var item in items)
        {
            try
            {
                if (!File.Exists(item.FilePath))
                {
                    continue;
                }

                using var stream = File.OpenRead(item.FilePath);
                // Decoding to a width of 360 keeps memory low compared with full-size images. Each
                // Bitmap is created here and then handed to the main thread.
                var bmp = Bitmap.DecodeToWidth(stream, 360, Avalonia.Media.Imaging.BitmapInterpolationMode.HighQuality);
                Scheduler.Schedule(RxApp.MainThreadScheduler, () => { item.Thumbnail = bmp; });
            }
            catch
            {
            }
        }
    }

    private void OpenViewer(ScreenshotItem item)
    {
        // A null item or a file deleted since the scan leaves the viewer as it was.
        if (item is null || !File.Exists(item.FilePath))
        {
            return;
        }

        // Each time an image is opened, zoom and rotation are reset. The bitmap that was shown
        // before is disposed once the new one has replaced it.
        SelectedScreenshot = item;
        ZoomFactor = 1.0;
        ZoomPercentText = "100%";
        RotationAngle = 0;

        try
        {
            using var stream = File.OpenRead(item.FilePath);
            var previous = ViewerBitmap;
            // The whole file is decoded here, on the calling thread. If decoding throws,
            // SelectedScreenshot and the reset zoom are already applied, but the old bitmap and
            // the open state stay as they were.
            ViewerBitmap = new Bitmap(stream);
            previous?.Dispose();
            // The resolution is filled in lazily, on first view, as width×height, for example
            // "1920×1080".
            item.Resolution = $"{ViewerBitmap.PixelSize.Width}×{ViewerBitmap.PixelSize.Height}";
            IsViewerOpen = true;
        }
        catch (Exception)
        {
        }
    }

    private void CloseViewer()
    {
        IsViewerOpen = false;
        // The bitmap is disposed before the reference is cleared, so the decoded image is released
        // as soon as the viewer closes.
        ViewerBitmap?.Dispose();
        ViewerBitmap = null;
        SelectedScreenshot = null;
    }

    private void ZoomIn()
    {
        // Each step adds 0.25, capped at 3.0. Rounding to two decimals keeps repeated steps exact:
        // 1.0 goes to 1.25 and shows "125%".
        ZoomFactor = Math.Min(3.0, Math.Round(ZoomFactor + 0.25, 2));
        ZoomPercentText = $"{(int)(ZoomFactor * 100)}%";
    }

    private void ZoomOut()
    {
        // The lower bound is 0.5. From 0.75 one step gives 0.5, and further steps stay at 0.5.
        ZoomFactor = Math.Max(0.5, Math.Round(ZoomFactor - 0.25, 2));
        ZoomPercentText = $"{(int)(ZoomFactor * 100)}%";
    }

    private void ResetZoom()
    {
        ZoomFactor = 1.0;
        ZoomPercentText = "100%";
    }

    private void RotateClockwise()
    {
        // The angle cycles 0, 90, 180, 270 and back to 0.
        RotationAngle = (RotationAngle + 90) % 360;
    }

    /// <summary>
    /// This is async void because ICommand actions cannot be awaited. The try block keeps clipboard
    /// errors from escaping it. The text placed on the clipboard is the file path, not the image.
    /// </summary>
    private async void CopyScreenshot()
    {
        if (SelectedScreenshot is null || !File.Exists(SelectedScreenshot.FilePath))
        {
            return;
        }

        try
        {
            // A clipboard is available only under the classic desktop lifetime with a main window.
            // Otherwise nothing happens.
            if (Avalonia.Application.Current?.ApplicationLifetime is Avalonia.Controls.ApplicationLifetimes.IClassicDesktopStyleApplicationLifetime desktop)
            {
                var topLevel = Avalonia.Controls.TopLevel.GetTopLevel(desktop.MainWindow);
                if (topLevel?.Clipboard is not null)
                {
                    await topLevel.Clipboard.SetTextAsync(SelectedScreenshot.FilePath);
                }
            }
        }
        catch
        {
        }
    }

    private void DeleteCurrentScreenshot()
    {
        if (SelectedScreenshot is null)
        {
            return;
        }

        // The item is kept in a local because later calls change SelectedScreenshot.
        var item = SelectedScreenshot;
        try
        {
            if (File.Exists(item.FilePath))
            {
                File.Delete(item.FilePath);
            }

            // Removal and regrouping happen even if the file was already gone from disk. If
            // File.Delete throws, the catch leaves the list unchanged.
            Screenshots.Remove(item);
            TotalScreenshotsCount = Screenshots.Count;
            HasScreenshots = Screenshots.Count > 0;
            RebuildGroups();

            if (Screenshots.Count > 0)
            {
                // The deleted item is still selected but no longer in the list. IndexOf therefore
                // returns -1, and NextScreenshot opens the first screenshot.
                NextScreenshot();
            }
            else
            {
                CloseViewer();
            }
        }
        catch (Exception)
        {
        }
    }

    private void NextScreenshot()
    {
        if (SelectedScreenshot is null || Screenshots.Count == 0)
        {
            return;
        }

        var index = Screenshots.IndexOf(SelectedScreenshot);
        // The last item, or a selection that is no longer in the list, wraps to the first
        // screenshot.
        if (index >= 0 && index < Screenshots.Count - 1)
        {
            OpenViewer(Screenshots[index + 1]);
        }
        else if (Screenshots.Count > 0)
        {
            OpenViewer(Screenshots[0]);
        }
    }

    private void PrevScreenshot()
    {
        if (SelectedScreenshot is null || Screenshots.Count == 0)
        {
            return;
        }

        var index = Screenshots.IndexOf(SelectedScreenshot);
        // The first item, or a selection that is no longer in the list, wraps to the last
        // screenshot.
        if (index > 0)
        {
            OpenViewer(Screenshots[index - 1]);
        }
        else if (Screenshots.Count > 0)
        {
            OpenViewer(Screenshots[Screenshots.Count - 1]);
        }
    }

    private void OpenScreenshotsFolder()
    {
        try
        {
            var dir = GetScreenshotsDirectory();
            // This check repeats because GetScreenshotsDirectory returns its default path even
            // when creating it failed.
            if (Directory.Exists(dir))
            {
                Process.Start(new ProcessStartInfo { FileName = dir, UseShellExecute = true });
            }
        }
        catch
        {
        }
    }

    /// <summary>
    /// The thresholds use powers of 1024. For example, 500 gives "500 Б", 1536 gives "1.5 КБ" and
    /// 2621440 gives "2.5 МБ". The decimal separator follows the current culture.
    /// </summary>
    private static string FormatFileSize(long bytes)
    {
        if (bytes < 1024) return $"{bytes} Б";
        if (bytes < 1024 * 1024) return $"{bytes / 1024.0:F1} КБ";
        return $"{bytes / (1024.0 * 1024.0):F1} МБ";
    }

    private void OpenHomePage()
    {
        NavigateSafely(() => new OverviewPageViewModel(_mainViewModel, LauncherUser, _mainViewModel.OnClosed, _manager, null, null, _settingsService, null, _launcherImagesService), "home");
    }

    private void OpenSkinPage()
    {
        NavigateSafely(() => new SkinPageViewModel(_mainViewModel, LauncherUser, _manager, LocalizationService, _settingsService, _launcherImagesService), "skin");
    }

    private void OpenSettingsPage()
    {
        NavigateSafely(() => new SettingsPageViewModel(_mainViewModel, LocalizationService, _settingsService, _manager, _launcherImagesService, LauncherUser), "settings");
    }

    /// <summary>
    /// Everything runs on the UI thread. The session is ended first, then the stored "UserInfo" is
    /// cleared if a storage service is registered, and last the router moves to a new login page.
    /// </summary>
    private Task OnLogout(System.Threading.CancellationToken cancellationToken)
        => Avalonia.Threading.Dispatcher.UIThread.InvokeAsync(async () =>
        {
            await AccountDeviceService.Logout(LauncherUser);
            var storage = Splat.Locator.Current.GetService<IStorageService>();
            if (storage != null)
                await storage.SetAsync<ILauncherUser>("UserInfo", null!);
            _mainViewModel.Router.Navigate.Execute(new LoginPageViewModel(_mainViewModel, _mainViewModel.OnClosed));
        });

    /// <summary>
    /// The target page is built inside the try block. A failure in its constructor or in navigation
    /// is swallowed, and the current page stays.
    /// </summary>
    private void NavigateSafely(Func<IRoutableViewModel> pageFactory, string destination)
    {
        try
        {
            _mainViewModel.Router.Navigate.Execute(pageFactory());
        }
        catch (Exception)
        {
        }
    }
}
