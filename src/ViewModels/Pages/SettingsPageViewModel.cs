/*
 * Backs a settings page covering game window size, RAM, language, install folder and disk usage,
 * download mirror and proxy choice, account sessions with recent sign-in events, and navigation to
 * the other pages. The constructor wires reactive pipelines: changes to RAM, window size, full
 * screen, dynamic RAM or language are validated, throttled for 400 ms and saved, a loaded Settings
 * object flows into UpdateSettings to fill the fields, and mirror picks are saved on their own
 * path. LoadSettings runs on the task pool and fills languages, the RAM ceiling and the stored
 * settings, then starts the background image and mirror loads. Network loads for sessions,
 * balance, online counts and latency probes are fire-and-forget, and most of them keep the
 * previous values when they fail. Each save path re-reads the stored settings and builds a new
 * SettingsInfo, so fields it does not own are carried over.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Http.Headers;
using System.Net.Sockets;
using System.Windows.Input;
using Gml.Client;
using Gml.Client.Helpers;
using Gml.Client.Interfaces;
using Gml.Launcher.Assets.Resources;
using Gml.Launcher.Core.Exceptions;
using Gml.Launcher.Core.Services;
using Gml.Launcher.Models;
using Gml.Launcher.ViewModels.Base;
using Gml.Launcher.ViewModels.Components;
using DynamicData;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using System.Linq;
using System.Net.Http;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Text.Json;
using System.Text.RegularExpressions;
using Avalonia.Controls;
using Avalonia.Media.Imaging;
using Avalonia.Threading;
using Gml.Dto.Profile;
using Sentry;
using Splat;

namespace Gml.Launcher.ViewModels.Pages;

/// <summary>
/// The page's state is kept in reactive properties, so the bound view and the constructor's
/// subscriptions react to every assignment, including assignments made while loading.
/// </summary>
public class SettingsPageViewModel : PageViewModelBase
{
    /// <summary>
    /// The value is in megabytes. When MaxRamValue is above it, UpdateSettings raises both the
    /// slider minimum and the tick step from 512 to 1024.
    /// </summary>
    private const int HighRamThreshold = 16384; // 16 ГБ

    /// <summary>
    /// A single client shared by every instance, with a 15-second timeout. The session list,
    /// session revoke and balance requests all use it.
    /// </summary>
    private static readonly HttpClient HeaderHttpClient = new() { Timeout = TimeSpan.FromSeconds(15) };

    private static string LauncherProfileApi => TordezaSite.Origin + "/api/launcher/profile";

    /// <summary>
    /// Picks one of three strings from the two-letter language of the resource culture, or from the
    /// current UI culture when that culture is null. A culture of "uk-UA" returns the Ukrainian
    /// text, and any language other than ru or uk returns the English one.
    /// </summary>
    private static string L(string english, string russian, string ukrainian)
    {
        var culture = Assets.Resources.Resources.Culture ?? CultureInfo.CurrentUICulture;
        return culture.TwoLetterISOLanguageName switch
        {
            "ru" => russian,
            "uk" => ukrainian,
            _ => english
        };
    }
    private readonly IGmlClientManager _gmlManager;
    private readonly ILauncherImagesService _launcherImagesService;
    private readonly ILauncherUser? _launcherUser;
    private readonly ISettingsService _settingsService;
    private double _ramValue;
    private int _windowHeight;
    private int _windowWidth;

    public ObservableCollection<AccountDeviceItem> AccountDevices { get; } = [];
    public ObservableCollection<DeviceEventItem> DeviceEvents { get; } = [];

    // Показываем только последние события — иначе список вырастает в бесконечную стену и ничего не видно.
    private const int CollapsedEventCount = 6;
    /// <summary>
    /// Holds the complete, already collapsed event list. DeviceEvents is only the visible slice of
    /// it, which ShowEvents rebuilds.
    /// </summary>
    private readonly List<DeviceEventItem> _allEvents = [];

    [Reactive] public bool EventsExpanded { get; set; }
    [Reactive] public bool HasMoreEvents { get; set; }
    [Reactive] public string EventsToggleText { get; set; } = string.Empty;

    private ICommand? _toggleEvents;
    /// <summary>
    /// The command is created on first access and cached in _toggleEvents. Each run flips the
    /// expanded state and re-slices the list.
    /// </summary>
    public ICommand ToggleEventsCommand => _toggleEvents ??= ReactiveCommand.Create(() =>
    {
        EventsExpanded = !EventsExpanded;
        ShowEvents();
    });

    /// <summary>
    /// Rebuilds the bound list from _allEvents. With 10 events and the list collapsed, 6 are shown
    /// and the toggle reads "Показать все (10)". With 4 events, all 4 are shown and HasMoreEvents
    /// is false, so the toggle can stay hidden.
    /// </summary>
    private void ShowEvents()
    {
        DeviceEvents.Clear();
        var shown = EventsExpanded ? _allEvents : _allEvents.Take(CollapsedEventCount);
        foreach (var item in shown)
        {
            DeviceEvents.Add(item);
        }

        HasMoreEvents = _allEvents.Count > CollapsedEventCount;
        EventsToggleText = EventsExpanded
            ? "Свернуть"
            : $"Показать все ({_allEvents.Count})";
    }

    /// <summary>Человеческое название устройства/браузера вместо простыни User-Agent.</summary>
    private static string FriendlyDevice(string? agent)
    {
        // A null or blank agent gets the generic device label, and no pattern matching is done.
        if (string.IsNullOrWhiteSpace(agent))
        {
            return "Устройство";
        }

        // Версия лаунчера: "GML-Launcher/3.0.2 (...)" -> "Лаунчер 3.0.2".
        var launcher = Regex.Match(agent, @"GML-Launcher/(\d+(?:\.\d+){0,2})");
        // The first match wins, so the order matters: Android agents also contain "Linux" and
        // iPhone agents also contain "Mac OS", so those platforms are tested before the broader
        // tokens.
        var os = agent.Contains("Windows") || agent.Contains("Win32") ? "Windows"
            : agent.Contains("Android") ? "Android"
            : agent.Contains("iPhone") || agent.Contains("iPad") ? "iOS"
            : agent.Contains("Mac OS") || agent.Contains("Macintosh") ? "macOS"
            : agent.Contains("Linux") || agent.Contains("X11") ? "Linux"
            : null;

        if (launcher.Success)
        {
            // Strips trailing ".0" groups, so "3.2.0" becomes "3.2" and "3.0.0" becomes "3", while
            // "3.0.2" stays as it is. The result is, for example, "Лаунчер 3.2 · Windows".
            var version = Regex.Replace(launcher.Groups[1].Value, @"(\.0)+$", "");
            return "Лаунчер " + version + (os == null ? "" : " · " + os);
        }

        // Браузер: порядок важен — Edge и Opera тоже содержат "Chrome".
        string? browser = null;
        (string token, string name)[] map =
        {
            ("Edg/", "Edge"), ("OPR/", "Opera"), ("Firefox/", "Firefox"), ("Chrome/", "Chrome"), ("Safari/", "Safari"),
        };
        // Only the major version is captured. An agent containing "Chrome/136.0" yields "Chrome
        // 136". The loop stops at the first token that matches.
        foreach (var (token, name) in map)
        {
            var version = Regex.Match(agent, Regex.Escape(token) + @"(\d+)");
            if (version.Success)
            {
                browser = name + " " + version.Groups[1].Value;
                break;
            }
        }

        if (browser != null || os != null)
        {
            // Joins only the parts that were found, for example "Chrome 136 · Windows" or just
            // "Linux".
            return string.Join(" · ", new[] { browser, os }.Where(x => x != null));
        }

        // When neither a browser nor an OS is recognised, the raw agent is cut to 40 characters
        // with an ellipsis appended, so a long string cannot stretch the row.
        return agent.Length > 40 ? agent[..40] + "…" : agent;
    }

    public ICommand RefreshDevicesCommand { get; }
    public ICommand RevokeOtherDevicesCommand { get; }

    [Reactive] public string DeviceStatus { get; set; } = "Загружаем устройства…";
    [Reactive] public bool DevicesBusy { get; set; }

    /// <summary>
    /// DevicesBusy is shared with RevokeDeviceAsync as a re-entry guard, so a call made while
    /// either is running returns at once. The method fetches the session JSON and rebuilds both
    /// bound collections on the UI thread. Any failure, whether an error status, a network error or
    /// a missing JSON property, ends in the status message instead of an exception.
    /// </summary>
    private async Task LoadDevicesAsync()
    {
        if (this._launcherUser == null || DevicesBusy)
        {
            return;
        }

        DevicesBusy = true;
        try
        {
            // The awaited helper builds the authorised GET request for the current user's session
            // list.
            using var request = await AccountDeviceService.Request(HttpMethod.Get, TordezaSite.Origin + "/api/profile/sessions", this._launcherUser.AccessToken);
            using var response = await HeaderHttpClient.SendAsync(request);
            response.EnsureSuccessStatusCode();
            var json = await response.Content.ReadAsStringAsync();
            // The parsed document is disposed only when the method ends. The UI-thread callback
            // below reads from it, so that callback is awaited before then.
            using var document = JsonDocument.Parse(json);

            // The bound collections and the status text are changed only inside this dispatcher
            // call.
            await Dispatcher.UIThread.InvokeAsync(() =>
            {
                AccountDevices.Clear();
                foreach (var session in document.RootElement.GetProperty("sessions").EnumerateArray())
                {
                    // The id is captured per session so that each row's revoke command targets its
                    // own session.
                    var id = session.GetProperty("id").GetString();
                    var current = session.GetProperty("isCurrent").GetBoolean();
                    var kind = session.GetProperty("kind").GetString() == "launcher" ? "Лаунчер" : "Сайт";
                    // Необработанный User-Agent ("Mozilla/5.0 ... Chrome/136 Safari/537.36") —
                    // техническая деталь, которая пугает обычного пользователя. Раньше это
                    // читалось как взлом. Показываем понятное название, полное значение оставляем
                    // только подсказкой.
                    var agent = session.GetProperty("userAgent").GetString() ?? "Устройство";
                    var devicePart = FriendlyDevice(agent);
                    // The server time is shown in local time as day.month hour:minute.
                    var seen = session.GetProperty("lastSeenAt").GetDateTime().ToLocalTime();
                    var seenText = seen.ToString("dd.MM HH:mm");

                    // Details keeps only the non-blank parts among device name, IP and time. The
                    // current session gets the "Это устройство" suffix and the "Выйти" action.
                    AccountDevices.Add(new AccountDeviceItem
                    {
                        Title = $"{kind}{(current ? " · Это устройство" : "")}",
                        Details = string.Join(" · ", new[] { devicePart, session.GetProperty("ipAddress").GetString(), seenText }.Where(x => !string.IsNullOrWhiteSpace(x))),
                        Action = current ? "Выйти" : "Завершить",
                        RevokeCommand = ReactiveCommand.CreateFromTask(() => RevokeDeviceAsync(id!))
                    });
                }

                // The event list is cleared before rebuilding, so a refresh replaces the history
                // and does not append to it.
                _allEvents.Clear();

                // Подряд идущие одинаковые события схлопываем в одно с счётчиком: иначе при обновлении
                // «Вход · с мобильного» может повторяться десяток раз подряд и забить всю ленту.
                string? lastKey = null;
                // State for collapsing runs: the key of the previous event and how many times in a
                // row it has repeated.
                int lastCount = 1;
                DeviceEventItem? lastItem = null;

                foreach (var item in document.RootElement.GetProperty("events").EnumerateArray())
                {
                    var typeValue = item.GetProperty("type").GetString();
                    // Any type other than the three known ones is shown as an ended session.
                    var kindText = typeValue switch
                    {
                        "login" => "Вход",
                        "logout" => "Выход",
                        "new_device" => "Новое устройство",
                        _ => "Сеанс завершён"
                    };

                    // Цвет зависит от СМЫСЛА события, а не от его порядка в списке:
                    // раньше «первый элемент списка» = вход делал зелёным событие выхода,
                    // если оно оказывалось впереди (сервер отдаёт события по убыванию времени).
                    var eventColor = typeValue switch
                    {
                        "login" => "#5FD04A",
                        "new_device" => "#F0B44C",
                        _ => "#9A9AA6"
                    };

                    var createdAt = item.GetProperty("createdAt").GetDateTime().ToLocalTime();
                    var time = createdAt.ToString("dd.MM HH:mm");
                    var ip = item.GetProperty("ipAddress").GetString() ?? "";

                    // The key is the minute-level time plus the label, so events in the same
                    // minute merge even when they come from different IPs.
                    var key = $"{time}|{kindText}";

                    // Three consecutive "Вход" events stamped 12.05 10:31 become a single row
                    // labelled "Вход ×3". Only events that are next to each other merge.
                    if (lastItem != null && key == lastKey)
                    {
                        lastCount++;
                        // The last row is replaced with a new object. lastItem still points to the
                        // first event of the run and supplies the time. The IP is blanked because
                        // the merged events may differ.
                        _allEvents[^1] = new DeviceEventItem
                        {
                            Time = lastItem.Time,
                            Label = $"{kindText} ×{lastCount}",
                            Ip = "",
                            Color = eventColor
                        };
                        continue;
                    }

                    // A new key starts a new run, so the counter is reset.
                    lastCount = 1;
                    lastKey = key;
                    lastItem = new DeviceEventItem
                    {
                        Time = time,
                        Label = kindText,
                        Ip = ip,
                        Color = eventColor
                    };
                    _allEvents.Add(lastItem);
                }

                // Applies the current expanded or collapsed state to the new list.
                ShowEvents();

                DeviceStatus = $"Сайт и лаунчер · Активных сеансов: {AccountDevices.Count}";
            });
        }
        catch
        {
            DeviceStatus = "Не удалось загрузить устройства. Нажмите «Обновить».";
        }
        finally
        {
            DevicesBusy = false;
        }
    }

    /// <summary>
    /// The id "all" is sent by RevokeOtherDevicesCommand. If the server reports that the current
    /// session was revoked, the user is logged out and the method returns without reloading.
    /// Otherwise the list is reloaded.
    /// </summary>
    private async Task RevokeDeviceAsync(string id)
    {
        if (this._launcherUser == null || DevicesBusy)
        {
            return;
        }

        DevicesBusy = true;
        try
        {
            // The id is escaped into the path segment.
            using var request = await AccountDeviceService.Request(HttpMethod.Delete, TordezaSite.Origin + "/api/profile/sessions/" + Uri.EscapeDataString(id), this._launcherUser.AccessToken);
            using var response = await HeaderHttpClient.SendAsync(request);
            response.EnsureSuccessStatusCode();

            var json = await response.Content.ReadAsStringAsync();
            using var document = JsonDocument.Parse(json);
            if (document.RootElement.GetProperty("currentRevoked").GetBoolean())
            {
                await OnLogout(CancellationToken.None);
                return;
            }
        }
        catch
        {
            DeviceStatus = "Не удалось завершить сеанс. Попробуйте снова.";
            // A failed revoke leaves the existing list on screen.
            return;
        }
        finally
        {
            DevicesBusy = false;
        }

        // The reload comes after the finally block has cleared DevicesBusy. Called earlier,
        // LoadDevicesAsync would see the flag and return without doing anything.
        await LoadDevicesAsync();
    }

    /// <summary>
    /// The tuple order matches the constructor's WhenAnyValue: RAM, width, height, full screen,
    /// dynamic RAM, language. RAM must be positive, and width and height must parse as positive
    /// ints. The flags and the language are not checked. Updates that fail here are never saved,
    /// which also ensures the int.Parse calls in SaveSettings succeed.
    /// </summary>
    private bool ValidateParams((double, string, string, bool, bool, LanguageOptionItem?) update)
    {
        if (update.Item1 <= 0)
        {
            return false;
        }

        if (!int.TryParse(update.Item2, out var width) || width <= 0)
        {
            return false;
        }

        if (!int.TryParse(update.Item3, out var height) || height <= 0)
        {
            return false;
        }

        return true;
    }

    public ICommand RepairClientCommand { get; }

    [Reactive] public bool IsGameSection { get; set; } = true;
    [Reactive] public bool IsLauncherSection { get; set; }
    [Reactive] public bool IsDevicesSection { get; set; }
    [Reactive] public bool IsAboutSection { get; set; }
    public ICommand SelectSectionCommand { get; }
    /// <summary>
    /// Each known section name sets exactly one flag, and an unknown name clears all four.
    /// Selecting the game section refreshes the disk figures.
    /// </summary>
    private void SelectSection(string section)
    {
        IsGameSection = section == "game";
        IsLauncherSection = section == "launcher";
        IsDevicesSection = section == "devices";
        IsAboutSection = section == "about";
        if (IsGameSection) _ = LoadDiskAsync();
    }

    // ОЗУ для игры — пресеты и живая подпись вместо техничного «RAM value».
    public sealed class RamPreset : ReactiveObject
    {
        /// <summary>
        /// Each preset is a whole number of gigabytes, with a label such as "8 ГБ". The selected
        /// and recommended flags are set by UpdateRamPresets.
        /// </summary>
        public RamPreset(int gb)
        {
            Gb = gb;
            Label = $"{gb} ГБ";
        }

        public int Gb { get; }
        public string Label { get; }
        [Reactive] public bool IsSelected { get; set; }
        [Reactive] public bool IsRecommended { get; set; }
    }

    /// <summary>
    /// Five fixed presets from 4 to 16 GB. SetRamPresetCommand clamps them to the machine's range.
    /// </summary>
    public ObservableCollection<RamPreset> RamPresets { get; } = new(new[] { 4, 6, 8, 12, 16 }.Select(gb => new RamPreset(gb)));
    public ICommand SetRamPresetCommand { get; }

    [Reactive] public string ComputerRamText { get; set; } = string.Empty;
    [Reactive] public string RamGbText { get; set; } = string.Empty;

    /// <summary>
    /// A RecommendedRam of 6144 MB rounds to 6 and marks the 6 GB preset. A preset counts as
    /// selected only when dynamic RAM is off and RamValue is within 1 MB of it, so 8192 selects 8
    /// GB. A value of 6656 shows "6.5 ГБ" with the culture's decimal separator. The machine total
    /// uses integer division, so 15872 MB reads as 15 GB.
    /// </summary>
    private void UpdateRamPresets()
    {
        var recommendedGb = (int)Math.Round((SelectedMode?.RecommendedRam ?? 0) / 1024d);
        foreach (var preset in RamPresets)
        {
            preset.IsSelected = !DynamicRamValue && Math.Abs(RamValue - preset.Gb * 1024d) < 1;
            preset.IsRecommended = recommendedGb == preset.Gb;
        }

        RamGbText = (RamValue / 1024d).ToString("0.#", CultureInfo.CurrentCulture) + " ГБ";
        ComputerRamText = MaxRamValue > 0 ? $"в компьютере {MaxRamValue / 1024} ГБ" : string.Empty;
    }

    [Reactive] public string GameSizeText { get; set; } = string.Empty;
    [Reactive] public string DiskFreeText { get; set; } = string.Empty;
    [Reactive] public double DiskUsedPercent { get; set; }
    /// <summary>Какой долей забита именно папка лаунчера — чтобы считать «сколько ГВ под игру».</summary>
    [Reactive] public double GameUsedPercent { get; set; }
    [Reactive] public string CacheSizeText { get; set; } = string.Empty;

    public ICommand ClearCacheCommand { get; }

    /// <summary>
    /// Converts bytes to binary gigabytes. Values below 10 GB keep one decimal, and larger values
    /// are rounded to a whole number: 5 GB shows "5.0 ГБ" and 12.6 GB shows "13 ГБ".
    /// </summary>
    private static string Gb(long bytes)
    {
        var gb = bytes / 1024.0 / 1024 / 1024;
        return gb.ToString(bytes >= 10L * 1024 * 1024 * 1024 ? "0" : "0.0", CultureInfo.CurrentCulture) + " ГБ";
    }

    // Посчитать размер папки в фоне, не упираясь в ошибки на недоступных файлах.
    private static long DirectorySize(string path)
    {
        // Files that cannot be read are skipped. If the enumeration itself fails part way through,
        // the total collected so far is returned, so the size can be too small but the call never
        // throws.
        long total = 0;
        try
        {
            foreach (var file in new DirectoryInfo(path).EnumerateFiles("*", SearchOption.AllDirectories))
            {
                try { total += file.Length; } catch { /* файл занят/недоступен */ }
            }
        }
        catch { /* нет доступа */ }
        return total;
    }

    /// <summary>
    /// The native cache lives inside the install folder, so its size is also counted in the game
    /// size.
    /// </summary>
    private string? CacheDirectory => string.IsNullOrWhiteSpace(this.InstallationFolder)
        ? null
        : Path.Combine(this.InstallationFolder, "native-cache");

    /// <summary>
    /// The directory walk and the drive queries run on the task pool. Any failure returns all
    /// zeros, and a zero total leaves the previous texts and percentages unchanged.
    /// </summary>
    private async Task LoadDiskAsync()
    {
        var folder = this.InstallationFolder;
        if (string.IsNullOrWhiteSpace(folder))
        {
            return;
        }

        var cacheDirectory = CacheDirectory;
        var (game, cache, free, total) = await Task.Run(() =>
        {
            try
            {
                // Creates the folder if it is missing, so that the full path and its drive root
                // can be resolved.
                Directory.CreateDirectory(folder);
                var root = Path.GetPathRoot(Path.GetFullPath(folder))!;
                var drive = new DriveInfo(root);
                return (DirectorySize(folder), cacheDirectory == null ? 0L : DirectorySize(cacheDirectory), drive.AvailableFreeSpace, drive.TotalSize);
            }
            catch
            {
                return (0L, 0L, 0L, 0L);
            }
        });

        if (total <= 0) return;

        this.GameSizeText = "Tordeza " + Gb(game);
        this.DiskFreeText = "свободно " + Gb(free) + " из " + Gb(total);
        // A 500 GB drive with 100 GB free gives 80 percent used.
        this.DiskUsedPercent = (total - free) * 100.0 / total;
        // This share includes the cache, because the cache directory sits inside the game folder.
        this.GameUsedPercent = game * 100.0 / total;
        this.CacheSizeText = cache > 0 ? "освободит около " + Gb(cache) : "кэш пуст";
    }

    /// <summary>
    /// Only subdirectories of the cache are deleted, and files lying directly in it stay.
    /// Directories that are in use are skipped silently, and the disk figures are recalculated
    /// afterwards.
    /// </summary>
    private async Task ClearCacheAsync()
    {
        var cacheDirectory = CacheDirectory;
        if (cacheDirectory == null) return;
        await Task.Run(() =>
        {
            try
            {
                foreach (var entry in new DirectoryInfo(cacheDirectory).EnumerateDirectories())
                {
                    try { entry.Delete(true); } catch { /* занят */ }
                }
            }
            catch { /* нет папки */ }
        });
        await LoadDiskAsync();
    }

    /// <summary>
    /// These start from the stored launcher preferences. The constructor's Skip(1) subscriptions
    /// write later changes back.
    /// </summary>
    [Reactive] public bool NotificationsEnabled { get; set; } = LauncherPrefs.Notifications;
    [Reactive] public bool DiskWarningEnabled { get; set; } = LauncherPrefs.DiskWarning;
    [Reactive] public bool MinimizeOnLaunchEnabled { get; set; } = LauncherPrefs.MinimizeOnLaunch;
    public ICommand ResetSettingsCommand { get; }
    public ICommand OpenSiteCommand { get; }
    public ICommand OpenDiscordCommand { get; }

    /// <summary>
    /// These assignments feed the same pipelines as user edits: width, height, full screen and
    /// dynamic RAM reach the throttled save, and the three toggles are written to LauncherPrefs.
    /// The RAM amount and the language are not reset.
    /// </summary>
    private void ResetSettings()
    {
        FullScreen = false;
        DynamicRamValue = true;
        WindowWidth = "900";
        WindowHeight = "600";
        NotificationsEnabled = true;
        DiskWarningEnabled = true;
        MinimizeOnLaunchEnabled = false;
    }

    private static void OpenUrl(string url)
    {
        // With shell execute on, the system's default handler opens the URL. Any failure to start
        // it is ignored.
        try { Process.Start(new ProcessStartInfo(url) { UseShellExecute = true }); } catch { /* нет браузера */ }
    }

    [Reactive] public bool IsRepairing { get; set; }
    [Reactive] public bool DynamicRamValue { get; set; }
    [Reactive] public bool FullScreen { get; set; }
    [Reactive] public ulong MinRamValue { get; set; }
    [Reactive] public ulong MaxRamValue { get; set; }
    [Reactive] public ulong RamTickValue { get; set; }
    [Reactive] public LanguageOptionItem? SelectedLanguage { get; set; }
    [Reactive] public string? InstallationFolder { get; set; }
    [Reactive] public string? RamValueView { get; set; }
    /// <summary>
    /// Assigning a non-null value triggers UpdateSettings on the main thread, which copies the
    /// stored values into the editable fields.
    /// </summary>
    [Reactive] private SettingsInfo? Settings { get; set; }
    [Reactive] public ObservableCollection<ProxyOption> AvailableProxies { get; set; } = [];
    [Reactive] public ProxyOption? SelectedProxy { get; set; }
    [Reactive] public ObservableCollection<MirrorOption> AvailableMirrors { get; set; } = [];
    [Reactive] public MirrorOption? SelectedMirror { get; set; }
    /// <summary>
    /// Localised each time the property is read, using L.
    /// </summary>
    public string DistributionServerTitle => L("Distribution server", "Сервер раздачи", "Сервер роздачі");
    public string DistributionServerNote => L("Choose a server for fast downloading of client files and updates.", "Выбор сервера для быстрой загрузки файлов клиента и обновлений.", "Вибір сервера для швидкого завантаження файлів клієнта та оновлень.");
    [Reactive] public ICommand LogoutCommand { get; set; }
    [Reactive] public bool IsAccountMenuOpen { get; set; }
    [Reactive] public int SparkBalance { get; set; }

    public ICommand HomeCommand { get; set; }
    public ICommand SelectModeCommand { get; }
    public ICommand SelectLanguageCommand { get; }
    public ICommand SelectMirrorCommand { get; }
    public ICommand GoSkinCommand { get; set; }
    public ICommand GoScreenshotsCommand { get; set; }
    public ICommand ToggleAccountMenuCommand { get; }
    public ICommand SwitchAccountCommand { get; }
    public ICommand OpenSparkTopUpCommand { get; }

    public SettingsPageViewModel(
        IScreen screen,
        ILocalizationService localizationService,
        ISettingsService settingsService,
        IGmlClientManager gmlManager,
        ILauncherImagesService? launcherImagesService = null,
        ILauncherUser? launcherUser = null) : base(screen, localizationService)
    {
        // The screen must be a MainWindowViewModel, otherwise this cast throws.
        MainViewModel = (MainWindowViewModel)screen;
        _settingsService = settingsService;
        _gmlManager = gmlManager;
        _launcherUser = launcherUser;
        CurrentLauncherVersion = MainViewModel.Version;
        // When no service is passed in, the Splat locator is tried. If neither supplies one,
        // construction fails.
        _launcherImagesService = launcherImagesService
            ?? Locator.Current.GetService<ILauncherImagesService>()
            ?? throw new InvalidOperationException("Launcher images service is not registered");

        // The 400 ms throttle collapses bursts, such as slider drags or typing, into one save of
        // the latest valid values. The save runs on the task pool.
        this.WhenAnyValue(x => x.RamValue, x => x.WindowWidth, x => x.WindowHeight, x => x.FullScreen,
                x => x.DynamicRamValue, x => x.SelectedLanguage)
            .Where(ValidateParams)
            .Throttle(TimeSpan.FromMilliseconds(400), RxApp.TaskpoolScheduler)
            .ObserveOn(RxApp.TaskpoolScheduler)
            .Subscribe(SaveSettings);

        // Skip(1) drops the initial null; the Where drops the saved language UpdateSettings assigns
        // during load (none when nothing is saved). Only a user's pick reaches ChangeLanguage.
        this.WhenAnyValue(x => x.SelectedLanguage)
            .Skip(1).Where(language => language?.Language.Culture.Name != Settings?.LanguageCode)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(ChangeLanguage);

        // Fires only once Settings is non-null, and the field updates run on the main thread.
        this.WhenAnyValue(x => x.Settings)
            .WhereNotNull()
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(UpdateSettings);

        // WhereNotNull comes before Skip(1), so the skipped value is the first real selection,
        // which LoadMirrorsAsync or UpdateSettings sets during loading.
        this.WhenAnyValue(x => x.SelectedMirror)
            .WhereNotNull()
            .Skip(1) // Пропускаем инициализацию при запуске
            .Subscribe(SaveMirrorSetting);

        MainViewModel.Description = string.Empty;
        LogoutCommand = ReactiveCommand.CreateFromTask(OnLogout);
        HomeCommand = ReactiveCommand.Create(OpenHomePage);
        SelectModeCommand = CreateSelectModeCommand(() =>
        {
            return this.HomeCommand;
        });
        // Setting the language here goes through the same pipelines as any other assignment: a
        // throttled save and, if the language differs from the stored one, a restart.
        SelectLanguageCommand = ReactiveCommand.Create<LanguageOptionItem>(language =>
        {
            this.SelectedLanguage = language;
        });
        SelectMirrorCommand = ReactiveCommand.Create<MirrorOption>(mirror =>
        {
            this.SelectedMirror = mirror;
        });
        // Keeps each option's IsSelected flag in step with the selection. It also fires when the
        // whole collection is replaced, which happens when LoadSettings assigns it.
        this.WhenAnyValue(x => x.SelectedLanguage, x => x.AvailableLanguages)
            .Subscribe(x =>
            {
                foreach (var item in x.Item2 ?? [])
                {
                    item.IsSelected = item == x.Item1;
                }
            });
        this.WhenAnyValue(x => x.SelectedMirror, x => x.AvailableMirrors)
            .Subscribe(x =>
            {
                foreach (var item in x.Item2 ?? [])
                {
                    item.IsSelected = item == x.Item1;
                }
            });
        
        GoSkinCommand = ReactiveCommand.Create(OpenSkinPage);
        GoScreenshotsCommand = ReactiveCommand.Create(OpenScreenshotsPage);
        ToggleAccountMenuCommand = ReactiveCommand.Create(() =>
        {
            this.IsAccountMenuOpen = !this.IsAccountMenuOpen;
        });
        // Switching accounts is a full logout followed by the login page.
        SwitchAccountCommand = ReactiveCommand.CreateFromTask(async () =>
        {
            this.IsAccountMenuOpen = false;
            await OnLogout(CancellationToken.None);
        });
        OpenSparkTopUpCommand = ReactiveCommand.Create(OpenSparkTopUp);
        RepairClientCommand = ReactiveCommand.CreateFromTask(RepairClientAsync);
        SelectSectionCommand = ReactiveCommand.Create<string>(SelectSection);
        // Picking a preset turns off dynamic RAM and clamps the value to the allowed range. The 16
        // GB preset on a machine whose MaxRamValue is 8192 sets 8192.
        SetRamPresetCommand = ReactiveCommand.Create<RamPreset>(preset =>
        {
            DynamicRamValue = false;
            RamValue = Math.Clamp(preset.Gb * 1024d, MinRamValue, MaxRamValue);
        });
        ClearCacheCommand = ReactiveCommand.CreateFromTask(ClearCacheAsync);
        ResetSettingsCommand = ReactiveCommand.Create(ResetSettings);
        OpenSiteCommand = ReactiveCommand.Create(() => OpenUrl(TordezaSite.Origin));
        OpenDiscordCommand = ReactiveCommand.Create(() => OpenUrl("https://discord.gg/example"));
        // При смене значения, режима или объёма RAM — пересобрать пресеты и подписи
        this.WhenAnyValue(x => x.RamValue, x => x.MaxRamValue, x => x.DynamicRamValue)
            .Subscribe(_ => UpdateRamPresets());
        // Skip(1) drops the initial value, so building the page never writes the preferences back.
        this.WhenAnyValue(x => x.NotificationsEnabled).Skip(1).Subscribe(v => LauncherPrefs.Notifications = v);
        this.WhenAnyValue(x => x.DiskWarningEnabled).Skip(1).Subscribe(v => LauncherPrefs.DiskWarning = v);
        this.WhenAnyValue(x => x.MinimizeOnLaunchEnabled).Skip(1).Subscribe(v => LauncherPrefs.MinimizeOnLaunch = v);

        RefreshDevicesCommand = ReactiveCommand.CreateFromTask(LoadDevicesAsync);
        // The literal id "all" asks the server to end the other sessions.
        RevokeOtherDevicesCommand = ReactiveCommand.CreateFromTask(() => RevokeDeviceAsync("all"));
        // Sessions, balance and online counts start without being awaited. Settings are loaded on
        // the task pool, so construction returns before any of them finish.
        _ = LoadDevicesAsync();
        Scheduler.Schedule(RxApp.TaskpoolScheduler, LoadSettings);
        _ = LoadHeaderBalanceAsync();
        _ = LoadOnlineAsync();
    }

    public ILauncherUser? LauncherUser => this._launcherUser;

    /// <summary>
    /// The skin URL contains the escaped user name. Without a user, the default skin path is used.
    /// </summary>
    public string UserTextureUrl => this._launcherUser != null ? $"{TordezaSite.Origin}/api/launcher/skin/{Uri.EscapeDataString(this._launcherUser.Name)}" : $"{TordezaSite.Origin}/skins/default_skin.png";

    [Reactive] public Bitmap? SettingsBgImage { get; set; }

    public MainWindowViewModel MainViewModel { get; }
    /// <summary>
    /// Values are snapped to multiples of 8 MB: 1027 is stored as 1024 and 1029 as 1032. The
    /// equality check compares the unrounded input, so 1027 while 1024 is stored still raises a
    /// change notification. RamValueView mirrors the value as an invariant integer string.
    /// </summary>
    public double RamValue
    {
        get => _ramValue;
        set
        {
            if (Math.Abs(value - _ramValue) <= 0)
            {
                return;
            }

            _ramValue = Round(value, 8);
            RamValueView = Convert.ToInt32(_ramValue).ToString(CultureInfo.InvariantCulture);
            this.RaisePropertyChanged();
        }
    }

    /// <summary>
    /// Rounds half up to the nearest step: with step 8, a remainder of 3 rounds down and a
    /// remainder of 4 or more rounds up.
    /// </summary>
    private static double Round(double value, double step)
    {
        var mod = value % step;
        return mod < step / 2 ? value - mod : value + (step - mod);
    }

    public string WindowWidth
    {
        // Returns "0" until settings are loaded, and ValidateParams rejects that value, so nothing
        // is saved before the stored size arrives.
        get => _windowWidth.ToString();
        set
        {
            // Only digits are kept, so "1 280px" becomes 1280. Empty or overflowing input falls
            // back to the default width, 900.
            var str = new string(value.Where(char.IsDigit).ToArray());
            if (int.TryParse(str, out var val))
            {
                this.RaiseAndSetIfChanged(ref _windowWidth, val);
                return;
            }

            this.RaiseAndSetIfChanged(ref _windowWidth, 900);
        }
    }

    public string WindowHeight
    {
        get => _windowHeight.ToString();
        set
        {
            // Same digit filter as WindowWidth; an unparsable value falls back to the default height, 600.
            var str = new string(value.Where(char.IsDigit).ToArray());
            if (int.TryParse(str, out var val))
            {
                this.RaiseAndSetIfChanged(ref _windowHeight, val);
                return;
            }

            this.RaiseAndSetIfChanged(ref _windowHeight, 600);
        }
    }

    [Reactive] public ObservableCollection<LanguageOptionItem> AvailableLanguages { get; set; } = [];

    [Reactive] public int TotalOnline { get; set; }

    public string CurrentLauncherVersion { get; }

    /// <summary>
    /// A "Bearer " prefix already on the token is removed, without regard to case, so the header
    /// does not carry it twice. The balance is updated only when the response is successful and
    /// holds an integer balance.
    /// </summary>
    private async Task LoadHeaderBalanceAsync()
    {
        if (this._launcherUser == null || string.IsNullOrWhiteSpace(this._launcherUser.AccessToken))
        {
            return;
        }

        try
        {
            var token = this._launcherUser.AccessToken.Trim();
            if (token.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase))
            {
                token = token["Bearer ".Length..].Trim();
            }

            using var request = new HttpRequestMessage(HttpMethod.Get, LauncherProfileApi);
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
            using var response = await HeaderHttpClient.SendAsync(request);
            if (!response.IsSuccessStatusCode)
            {
                return;
            }

            await using var stream = await response.Content.ReadAsStreamAsync();
            using var document = await JsonDocument.ParseAsync(stream);
            if (document.RootElement.TryGetProperty("balance", out var balance) && balance.TryGetInt32(out var value))
            {
                SparkBalance = value;
            }
        }
        catch (Exception)
        {
            // keep previous values
        }
    }

    private async Task LoadOnlineAsync()
    {
        if (this._launcherUser == null || string.IsNullOrWhiteSpace(this._launcherUser.AccessToken))
        {
            return;
        }

        try
        {
            var response = await _gmlManager.GetProfiles(this._launcherUser.AccessToken);
            // Adds up the player counts of the online servers across all profiles. A null list or
            // null server data counts as 0.
            TotalOnline = response.Data?.Sum(profile => profile?.Servers?.Where(server => server.IsOnline).Sum(server => server.Online) ?? 0) ?? 0;
        }
        catch (Exception)
        {
            // keep previous values
        }
    }

    /// <summary>
    /// The account menu is closed first. The overview page is built and its top-up command is run
    /// before navigating to it.
    /// </summary>
    private void OpenSparkTopUp()
    {
        if (this._launcherUser == null)
        {
            return;
        }

        this.IsAccountMenuOpen = false;
        NavigateSafely(() =>
        {
            var viewModel = new OverviewPageViewModel(this.MainViewModel, this._launcherUser, this.MainViewModel.OnClosed, this._gmlManager, settingsService: this._settingsService, launcherImagesService: this._launcherImagesService);
            viewModel.OpenSparkTopUpCommand.Execute(null);
            return viewModel;
        }, "spark top-up");
    }

    /// <summary>
    /// The culture is applied globally, so strings read through L and the resources switch at once.
    /// The stored settings are rebuilt with the new culture name, and the launcher restarts even
    /// when saving fails.
    /// </summary>
    private async void ChangeLanguage(LanguageOptionItem? language)
    {
        if (language == null)
        {
            return;
        }

        var culture = language.Language.Culture!;

        Assets.Resources.Resources.Culture = culture;
        CultureInfo.CurrentCulture = culture;
        CultureInfo.CurrentUICulture = culture;
        CultureInfo.DefaultThreadCurrentCulture = culture;
        CultureInfo.DefaultThreadCurrentUICulture = culture;

        try
        {
            // Сохраняем выбранный язык, затем перезапускаем лаунчер.
            var old = await this._settingsService.GetSettings();
            // Non-positive stored values are replaced with defaults: 900 by 600 and 1024 MB. The
            // proxy and mirror fall back to "auto".
            var settings = new SettingsInfo(
                old.GameWidth <= 0 ? 900 : old.GameWidth,
                old.GameHeight <= 0 ? 600 : old.GameHeight,
                old.FullScreen, 
                old.IsDynamicRam,
                old.RamValue <= 0 ? 1024 : old.RamValue,
                culture.Name)
            {
                CloseLauncherAfterStart = old.CloseLauncherAfterStart,
                SelectedProxyIp = old.SelectedProxyIp ?? "auto",
                SelectedMirror = old.SelectedMirror ?? "auto"
            };
            await this._settingsService.UpdateSettingsAsync(settings);
        }
        catch (Exception ex)
        {
            SentrySdk.CaptureException(ex);
        }

        try
        {
            Program.ReleaseSingleInstanceMutex();
        }
        catch
        {
            // Mutex может уже быть освобождён или не создан — перезапуск важнее чистоты.
        }

        MainWindowViewModel.RestartApp();
    }

    /// <summary>
    /// Everything runs on the UI thread: the session is ended through the helper, the stored user
    /// is cleared if a storage service is registered, and a new login page is opened. Navigation
    /// errors are reported the same way NavigateSafely reports them.
    /// </summary>
    private Task OnLogout(CancellationToken cancellationToken)
    {
        return Dispatcher.UIThread.InvokeAsync(async () =>
        {
            await AccountDeviceService.Logout(this._launcherUser);
            var storageService = Locator.Current.GetService<IStorageService>();
            if (storageService != null)
            {
                await storageService.SetAsync<ILauncherUser?>("UserInfo", null);
            }

            MainViewModel.Router.Navigate.Execute(new LoginPageViewModel(this.MainViewModel, this.MainViewModel.OnClosed))
                .Subscribe(_ => { }, exception => LogNavigationFailure("login", exception));
        });
    }

    /// <summary>
    /// Without a signed-in user there is no overview to build, so the page goes back instead.
    /// </summary>
    private void OpenHomePage()
    {
        if (this._launcherUser == null)
        {
            GoBackCommand.Execute(Unit.Default);
            return;
        }

        NavigateSafely(() => new OverviewPageViewModel(this.MainViewModel, this._launcherUser, this.MainViewModel.OnClosed, this._gmlManager, settingsService: this._settingsService, launcherImagesService: this._launcherImagesService), "home");
    }

    private void OpenScreenshotsPage()
    {
        if (this._launcherUser == null)
        {
            GoBackCommand.Execute(Unit.Default);
            return;
        }

        NavigateSafely(() => new ScreenshotsPageViewModel(MainViewModel, this._launcherUser, this._gmlManager, LocalizationService, this._settingsService), "screenshots");
    }

    private void OpenSkinPage()
    {
        if (this._launcherUser == null)
        {
            GoBackCommand.Execute(Unit.Default);
            return;
        }

        NavigateSafely(() => new SkinPageViewModel(
            this.MainViewModel,
            this._launcherUser,
            this._gmlManager,
            this.LocalizationService,
            this._settingsService,
            this._launcherImagesService), "skin page");
    }

    /// <summary>
    /// Errors thrown while building the page and errors reported by the navigation observable both
    /// go to the same logger. The destination string is used only in the messages.
    /// </summary>
    private void NavigateSafely(Func<IRoutableViewModel> createViewModel, string destination)
    {
        try
        {
            var viewModel = createViewModel();
            this.MainViewModel.Router.Navigate.Execute(viewModel)
                .Subscribe(_ => { }, exception => LogNavigationFailure(destination, exception));
        }
        catch (Exception exception)
        {
            LogNavigationFailure(destination, exception);
        }
    }

    /// <summary>
    /// Each failure is written to the startup log and to Sentry, and the user sees an error naming
    /// the section.
    /// </summary>
    private void LogNavigationFailure(string destination, Exception exception)
    {
        Program.WriteStartupLog($"Navigation to {destination} failed from settings page: {exception}");
        SentrySdk.CaptureException(exception);
        ShowError("Ошибка навигации", $"Не удалось открыть раздел {destination}.");
    }

    internal void ChangeFolder()
    {
        if (this.InstallationFolder is not null)
        {
            _gmlManager.ChangeInstallationFolder(this.InstallationFolder);
        }

        // The directory is stored even when it is null. The client manager is only told about a
        // non-null folder. The disk figures then describe the new folder.
        _settingsService.UpdateInstallationDirectory(this.InstallationFolder);
        _ = LoadDiskAsync();
    }

    /// <summary>
    /// Expects AvailableLanguages and MaxRamValue to be filled first, which LoadSettings does
    /// before assigning Settings. Otherwise no language matches and the RAM bounds use the low
    /// branch. Mirrors are normally loaded after this point, so the mirror branch only applies on
    /// later loads.
    /// </summary>
    private void UpdateSettings(SettingsInfo settings)
    {
        WindowWidth = settings.GameWidth.ToString();
        WindowHeight = settings.GameHeight.ToString();
        RamValue = settings.RamValue;
        DynamicRamValue = settings.IsDynamicRam;
        FullScreen = settings.FullScreen;
        SelectedLanguage = AvailableLanguages.FirstOrDefault(c => c.Language.Culture.Name == settings.LanguageCode);
        InstallationFolder = _gmlManager.InstallationDirectory;
        _ = LoadDiskAsync();
        // A MaxRamValue of 32768 gives a minimum and tick of 1024. A value of 8192 gives 512 for
        // both.
        MinRamValue = MaxRamValue > HighRamThreshold ? (ulong)1024 : 512;
        RamTickValue = MaxRamValue > HighRamThreshold ? (ulong)1024 : 512;

        if (AvailableMirrors.Count > 0)
        {
            var targetMirror = settings.SelectedMirror ?? "auto";
            // Ids are compared without regard to case. An unknown saved id falls back to the first
            // option, which is "auto" in the list LoadMirrorsAsync builds.
            this.SelectedMirror = AvailableMirrors.FirstOrDefault(m => m.Id.Equals(targetMirror, StringComparison.OrdinalIgnoreCase)) ?? AvailableMirrors[0];
        }
    }

    /// <summary>
    /// The order matters: languages and the RAM ceiling must exist before Settings is assigned,
    /// because UpdateSettings reads both. Failures are reported to Sentry and the fields keep their
    /// defaults.
    /// </summary>
    private async void LoadSettings()
    {
        try
        {
            this.AvailableLanguages = new ObservableCollection<LanguageOptionItem>(this._settingsService.GetAvailableLanguages().Select(l => new LanguageOptionItem(l)));

            var maxRam = this._settingsService.GetMaxRam();
            // The ceiling is rounded down to a multiple of 512 with a floor of 1024: 16300 becomes
            // 15872, and 800 becomes 1024.
            this.MaxRamValue = maxRam < 1024 ? 1024 : (maxRam / 512) * 512;
            Settings = await this._settingsService.GetSettings();
            _ = LoadSettingsBgAsync();

            _ = LoadMirrorsAsync();
        }
        catch (Exception ex)
        {
            SentrySdk.CaptureException(ex);
        }
    }

    private async Task LoadSettingsBgAsync()
    {
        try
        {
            this.SettingsBgImage = await this._launcherImagesService.GetFirstAvailableImageAsync("settings-bg", "main-bg");
        }
        catch (Exception)
        {
            // no background image
        }
    }


    /// <summary>
    /// Called from the throttled pipeline with values that have already been validated. The
    /// close-after-start flag and the proxy are taken from the stored settings. The mirror prefers
    /// the current selection, then the stored value, then "auto". With no selected language, the
    /// language code is saved as null.
    /// </summary>
    private async void SaveSettings((double, string, string, bool, bool, LanguageOptionItem?) update)
    {
        try
        {
            var old = await this._settingsService.GetSettings();

            var settings = new SettingsInfo(
                int.Parse(update.Item2),
                int.Parse(update.Item3), update.Item4,
                update.Item5, update.Item1, update.Item6?.Language.Culture.Name)
            {
                CloseLauncherAfterStart = old.CloseLauncherAfterStart,
                SelectedProxyIp = old.SelectedProxyIp ?? "auto",
                SelectedMirror = SelectedMirror?.Id ?? old.SelectedMirror ?? "auto"
            };
            await this._settingsService.UpdateSettingsAsync(settings);
        }
        catch (Exception ex)
        {
            SentrySdk.CaptureException(ex);
        }
    }

    /// <summary>
    /// The chosen IP is stored before it is applied. "direct" switches to a direct connection at
    /// once. "auto" searches for the best proxy in the background and falls back to direct when the
    /// result is empty or the search throws. Any other value is tried as an HTTP proxy address.
    /// </summary>
    private async void SaveProxySetting()
    {
        try
        {
            if (SelectedProxy == null)
            {
                return;
            }
            var settings = await this._settingsService.GetSettings();
            settings.SelectedProxyIp = SelectedProxy.Ip;
            await this._settingsService.UpdateSettingsAsync(settings);
            
            if (SelectedProxy.Ip == "direct")
            {
                LauncherHttpProxy.UseDirectConnection();
            }
            else if (SelectedProxy.Ip == "auto")
            {
                _ = Task.Run(async () =>
                {
                    try
                    {
                        // The probe waits up to 2 seconds per candidate, prefers TCP times under
                        // 300 ms and runs at most 8 checks at a time.
                        var bestProxy = await LauncherHttpProxy.FindBestProxyIpAsync(timeout: TimeSpan.FromSeconds(2), preferredMaxTcpMs: 300, maxConcurrent: 8);
                        if (bestProxy == "direct")
                        {
                            LauncherHttpProxy.UseDirectConnection();
                        }
                        else if (!string.IsNullOrEmpty(bestProxy))
                        {
                            LauncherHttpProxy.TryUseHttpProxy(bestProxy);
                        }
                        else
                        {
                            LauncherHttpProxy.UseDirectConnection();
                        }
                    }
                    catch
                    {
                        LauncherHttpProxy.UseDirectConnection();
                    }
                });
            }
            else
            {
                LauncherHttpProxy.TryUseHttpProxy(SelectedProxy.Ip);
            }
        }
        catch (Exception ex)
        {
            SentrySdk.CaptureException(ex);
        }
    }

    /// <summary>
    /// The automatic and direct options are always present. Server entries are appended only when
    /// they have an ip, and a failed request leaves just those two. The list is fetched with a
    /// direct client, so the current proxy is not used to reach it.
    /// </summary>
    private async Task LoadProxiesAsync()
    {
        var options = new List<ProxyOption>();

        var autoOpt = new ProxyOption
        {
            Name = L("Automatic selection", "Автоматический выбор", "Автоматичний вибір"),
            Ip = "auto",
            DisplayText = L("Automatic selection (Recommended)", "Автоматический выбор (Рекомендуется)", "Автоматичний вибір (Рекомендовано)"),
            PingText = L("Auto", "Авто", "Авто")
        };
        options.Add(autoOpt);

        var directOpt = new ProxyOption
        {
            Name = L("Direct connection", "Прямое подключение", "Пряме підключення"),
            Ip = "direct",
            DisplayText = L("Direct connection", "Прямое подключение", "Пряме підключення"),
            PingText = L("Measuring...", "Измерение...", "Вимірювання...")
        };
        options.Add(directOpt);

        try
        {
            using var pingClient = LauncherHttpProxy.CreateDirectHttpClient(TimeSpan.FromSeconds(10));
            var request = new HttpRequestMessage(HttpMethod.Get, TordezaSite.Origin + "/api/launcher/proxies");
            var response = await pingClient.SendAsync(request);
            if (response.IsSuccessStatusCode)
            {
                var json = await response.Content.ReadAsStringAsync();
                var jobj = JObject.Parse(json);
                if (jobj["servers"] is JArray serversArr)
                {
                    foreach (var jo in serversArr)
                    {
                        if (jo["ip"] != null)
                        {
                            options.Add(new ProxyOption
                            {
                                Name = jo["name"]?.ToString() ?? L("Proxy server", "Прокси-сервер", "Проксі-сервер"),
                                Ip = jo["ip"]!.ToString(),
                                DisplayText = jo["name"]?.ToString() ?? L("Proxy server", "Прокси-сервер", "Проксі-сервер"),
                                PingText = L("Measuring...", "Измерение...", "Вимірювання...")
                            });
                        }
                    }
                }
            }
        }
        catch (Exception)
        {
        }

        // Add to UI and highlight
        await Dispatcher.UIThread.InvokeAsync(() =>
        {
            // The list is replaced on the UI thread, and the stored proxy is selected again,
            // falling back to automatic.
            AvailableProxies.Clear();
            foreach (var opt in options)
            {
                AvailableProxies.Add(opt);
            }

            if (Settings != null)
            {
                var targetIp = Settings.SelectedProxyIp ?? "auto";
                SelectedProxy = AvailableProxies.FirstOrDefault(p => p.Ip == targetIp) ?? autoOpt;
            }
        });

        // The latency probes run in the background one option at a time, so the list shows
        // "Measuring..." until each probe finishes.
        _ = Task.Run(async () =>
        {
            foreach (var opt in options)
            {
                if (opt.Ip == "auto") continue;

                // The direct option is timed against the site host on port 443. Proxies are timed
                // on port 3128 at their own address.
                var host = opt.Ip == "direct" ? new Uri(TordezaSite.Origin).Host : opt.Ip;
                var port = opt.Ip == "direct" ? 443 : 3128;

                try
                {
                    var sw = Stopwatch.StartNew();
                    using var tcp = new TcpClient();
                    var ar = tcp.BeginConnect(host, port, null, null);
                    // A connect that takes longer than 450 ms counts as unavailable. The measured
                    // time includes the whole TCP connect.
                    var success = ar.AsyncWaitHandle.WaitOne(TimeSpan.FromMilliseconds(450));
                    if (success)
                    {
                        tcp.EndConnect(ar);
                        sw.Stop();
                        var ping = sw.ElapsedMilliseconds;
                        await Dispatcher.UIThread.InvokeAsync(() =>
                        {
                            var msSuffix = L("ms", "мс", "мс");
                            opt.PingText = $"{ping} {msSuffix}";
                            opt.DisplayText = $"{opt.Name} ({ping} {msSuffix})";
                            
                            // Setting the selection to null and back raises two change
                            // notifications, so bindings that show the selected option read its
                            // new text.
                            var current = SelectedProxy;
                            SelectedProxy = null;
                            SelectedProxy = current;
                        });
                    }
                    else
                    {
                        await Dispatcher.UIThread.InvokeAsync(() =>
                        {
                            var unavailable = L("Unavailable", "Недоступен", "Недоступний");
                            opt.PingText = unavailable;
                            opt.DisplayText = $"{opt.Name} ({unavailable})";
                        });
                    }
                }
                catch
                {
                    await Dispatcher.UIThread.InvokeAsync(() =>
                    {
                        var unavailable = L("Unavailable", "Недоступен", "Недоступний");
                        opt.PingText = unavailable;
                        opt.DisplayText = $"{opt.Name} ({unavailable})";
                    });
                }
            }
        });
    }

    /// <summary>
    /// IsRepairing prevents a second repair from starting while one is running. The message reports
    /// how many files the client manager says it removed.
    /// </summary>
    private async Task RepairClientAsync()
    {
        if (IsRepairing)
        {
            return;
        }

        IsRepairing = true;
        try
        {
            var removed = await _gmlManager.RepairClientAsync();
            ShowSuccess(
                "Успешно",
                L(
                    $"Cleaned {removed} cached/temp files. Keybinds, settings and screenshots preserved.",
                    $"Очищено {removed} временных файлов и кэшей. Настройки клавиш, графика и скриншоты сохранены.",
                    $"Очищено {removed} тимчасових файлів та кешу. Налаштування клавіш, графіка та скріншоти збережені."));
        }
        catch (Exception e)
        {
            ShowError(
                "Error",
                L(
                    $"Failed to repair client: {e.Message}",
                    $"Не удалось починить клиент: {e.Message}",
                    $"Не вдалося полагодити клієнт: {e.Message}"));
        }
        finally
        {
            IsRepairing = false;
        }
    }

    /// <summary>
    /// The mirror list is fixed. The selection is restored from the stored settings, then from the
    /// current preferred mirror, then falls back to "auto". The mirrors are then probed in the
    /// background.
    /// </summary>
    private async Task LoadMirrorsAsync()
    {
        var msSuffix = L("ms", "мс", "мс");
        var loading = L("Measuring...", "Измерение...", "Вимірювання...");

        var autoOpt = new MirrorOption
        {
            Id = "auto",
            Name = L("Automatic selection", "Автоматический выбор", "Автоматичний вибір"),
            DisplayText = L("Automatic selection (Recommended)", "Автоматический выбор (Рекомендуется)", "Автоматичний вибір (Рекомендовано)"),
            PingText = L("Auto", "Авто", "Авто")
        };

        var mirrors = new List<MirrorOption>
        {
            autoOpt,
            new()
            {
                Id = "spb",
                Name = L("Russia (Moscow)", "Россия (Москва)", "Росія (Москва)"),
                Url = "https://ru-download.example/",
                DisplayText = L("Russia (Moscow)", "Россия (Москва)", "Росія (Москва)") + $" ({loading})",
                PingText = loading
            },
            new()
            {
                Id = "pl",
                Name = L("Poland (Warsaw)", "Польша (Варшава)", "Польща (Варшава)"),
                Url = "https://pl-download.example/",
                DisplayText = L("Poland (Warsaw)", "Польша (Варшава)", "Польща (Варшава)") + $" ({loading})",
                PingText = loading
            },
            new()
            {
                Id = "origin",
                Name = L("Main Server (France)", "Основной сервер (Франция)", "Основний сервер (Франція)"),
                Url = ApiProcedures.OriginBaseUrl,
                DisplayText = L("Main Server (France)", "Основной сервер (Франция)", "Основний сервер (Франція)") + $" ({loading})",
                PingText = loading
            }
        };

        await Dispatcher.UIThread.InvokeAsync(() =>
        {
            AvailableMirrors.Clear();
            foreach (var opt in mirrors)
            {
                AvailableMirrors.Add(opt);
            }

            var savedMirrorId = Settings?.SelectedMirror ?? ApiProcedures.PreferredMirror ?? "auto";
            SelectedMirror = AvailableMirrors.FirstOrDefault(m => m.Id.Equals(savedMirrorId, StringComparison.OrdinalIgnoreCase)) ?? autoOpt;
        });

        _ = Task.Run(async () =>
        {
            // One client with a 3-second timeout is shared by all the probes and disposed when
            // they finish.
            using var pingClient = new HttpClient { Timeout = TimeSpan.FromSeconds(3) };
            foreach (var opt in mirrors)
            {
                if (opt.Id == "auto") continue;

                try
                {
                    // Each mirror is probed with a HEAD request for the same fixed file path, so
                    // the timings can be compared.
                    var testUrl = $"{opt.Url.TrimEnd('/')}/api/v1/file/48364eb59cf5d985aa5ac1a33581a915e490f880";
                    var sw = Stopwatch.StartNew();
                    using var cts = new CancellationTokenSource(TimeSpan.FromMilliseconds(3000));
                    using var req = new HttpRequestMessage(HttpMethod.Head, testUrl);
                    req.Version = HttpVersion.Version20;
                    req.VersionPolicy = System.Net.Http.HttpVersionPolicy.RequestVersionOrLower;
                    // The request asks for HTTP/2 but may fall back to an older version. Timing
                    // stops when the headers arrive, so the body size does not affect it.
                    using var res = await pingClient.SendAsync(req, HttpCompletionOption.ResponseHeadersRead, cts.Token);
                    sw.Stop();
                    
                    // Any status that is not a success marks the mirror as unavailable, just as a
                    // timeout or a network error does.
                    if (res.IsSuccessStatusCode)
                    {
                        var ping = sw.ElapsedMilliseconds;
                        await Dispatcher.UIThread.InvokeAsync(() =>
                        {
                            opt.PingText = $"{ping} {msSuffix}";
                            opt.DisplayText = $"{opt.Name} ({ping} {msSuffix})";
                        });
                    }
                    else
                    {
                        await Dispatcher.UIThread.InvokeAsync(() =>
                        {
                            var unavailable = L("Unavailable", "Недоступен", "Недоступний");
                            opt.PingText = unavailable;
                            opt.DisplayText = $"{opt.Name} ({unavailable})";
                        });
                    }
                }
                catch
                {
                    await Dispatcher.UIThread.InvokeAsync(() =>
                    {
                        var unavailable = L("Unavailable", "Недоступен", "Недоступний");
                        opt.PingText = unavailable;
                        opt.DisplayText = $"{opt.Name} ({unavailable})";
                    });
                }
            }
        });
    }

    /// <summary>
    /// The preferred mirror is set globally before saving, so the new choice applies even if saving
    /// fails. The other fields are copied from the stored settings, with defaults for non-positive
    /// sizes and RAM.
    /// </summary>
    private async void SaveMirrorSetting(MirrorOption? option)
    {
        if (option == null) return;
        try
        {
            ApiProcedures.PreferredMirror = option.Id;

            var old = await this._settingsService.GetSettings();
            var settings = new SettingsInfo(
                old.GameWidth <= 0 ? 900 : old.GameWidth,
                old.GameHeight <= 0 ? 600 : old.GameHeight,
                old.FullScreen,
                old.IsDynamicRam,
                old.RamValue <= 0 ? 1024 : old.RamValue,
                old.LanguageCode)
            {
                CloseLauncherAfterStart = old.CloseLauncherAfterStart,
                SelectedProxyIp = old.SelectedProxyIp ?? "auto",
                SelectedMirror = option.Id
            };
            await this._settingsService.UpdateSettingsAsync(settings);
        }
        catch (Exception ex)
        {
            SentrySdk.CaptureException(ex);
        }
    }
}
