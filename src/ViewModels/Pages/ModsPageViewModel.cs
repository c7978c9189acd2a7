/*
 * Runs the mods page for one game profile: it lists the .jar files in that profile's mods folder,
 * splits them into required and client-added groups, searches Modrinth for client-side mods,
 * downloads a chosen one into the folder, and deletes client-added ones. The constructor checks
 * its inputs, builds the folder path and wires the commands, then schedules LoadData and starts
 * loading the background image. LoadData asks the backend for optional mod names, works out the
 * required list from the local files, and then calls RefreshInstalledMods, which rebuilds both
 * lists and starts icon lookups. RequiredMods must be filled before each refresh, because a mod's
 * group comes from membership in it; install and remove refresh again so the lists follow the
 * disk.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reactive.Disposables;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows.Input;
using Avalonia.Media.Imaging;
using Avalonia.Threading;
using Gml.Client.Interfaces;
using Gml.Launcher.ViewModels.Base;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Splat;
using Gml.Launcher.Core.Exceptions;
using Gml.Launcher.Core.Services;
using Gml.Dto.Messages;
using Gml.Dto.Mods;
using Gml.Dto.Profile;

namespace Gml.Launcher.ViewModels.Pages;

public class ModsPageViewModel : PageViewModelBase
{
    private readonly ProfileReadDto _profile;
    private readonly ILauncherUser _user;
    private readonly IGmlClientManager _gmlManager;
    private readonly ILauncherImagesService _launcherImagesService;
    private readonly ISystemService _systemService;
    private readonly string _modsDirectory;
    private readonly HttpClient _httpClient;
    /// <summary>
    /// Read once per process from the MODRINTH_API environment variable, falling back to the public
    /// Modrinth host; every search, version and icon request is built on this base.
    /// </summary>
    private static readonly string ModrinthApi = Environment.GetEnvironmentVariable("MODRINTH_API") ?? "https://api.modrinth.com";
    
    public MainWindowViewModel MainViewModel { get; }
    public OverviewPageViewModel OverviewViewModel { get; }
    /// <summary>
    /// Filled at the end of LoadData; nothing in this class reads it afterwards.
    /// </summary>
    private ResponseMessage<ProfileReadInfoDto>? _profileInfo;
    
    [Reactive] public Bitmap? ModsBgImage { get; set; }

    
    
    [Reactive] public bool BackendIsActive { get; set; }
    /// <summary>
    /// Holds file names without extension; RefreshInstalledMods matches them case-insensitively to
    /// mark mods as required.
    /// </summary>
    [Reactive] public ObservableCollection<string> RequiredMods { get; set; } = new();
    [Reactive] public bool HasRequiredMods { get; set; }

    [Reactive] public bool HasNoResults { get; set; }

    [Reactive] public bool IsSearchModalOpen { get; set; }
    [Reactive] public string? SearchQuery { get; set; } = "";
    [Reactive] public ObservableCollection<ModrinthProject> SearchResults { get; set; } = new();
    [Reactive] public bool IsSearching { get; set; }
    /// <summary>
    /// Kept as the inverse of IsSearching; SearchModrinthAsync always sets the two together.
    /// </summary>
    [Reactive] public bool IsNotSearching { get; set; } = true;
    [Reactive] public bool HasSearchResults { get; set; }
    [Reactive] public bool HasSearched { get; set; }
    [Reactive] public string? SearchError { get; set; } = "";

    /// <summary>
    /// After each refresh ServerMods holds the required mods and ClientMods the rest, and each
    /// Has/No pair is set to opposite values.
    /// </summary>
    [Reactive] public ObservableCollection<LocalModInfo> ServerMods { get; set; } = new();
    [Reactive] public bool HasServerMods { get; set; }
    [Reactive] public bool NoServerMods { get; set; } = true;

    [Reactive] public ObservableCollection<LocalModInfo> ClientMods { get; set; } = new();
    [Reactive] public bool HasClientMods { get; set; }
    [Reactive] public bool NoClientMods { get; set; } = true;

    public ICommand OpenSearchModalCommand { get; }
    public ICommand CloseSearchModalCommand { get; }
    public ICommand SearchCommand { get; }
    public ICommand InstallModCommand { get; }
    public ICommand RemoveModCommand { get; }
    public ICommand HomeCommand { get; }
    
    public ModsPageViewModel(
        IScreen screen,
        ProfileReadDto profile,
        ILauncherUser user,
        IGmlClientManager gmlManager,
        ISystemService systemService,
        OverviewPageViewModel overviewViewModel,
        ILauncherImagesService? launcherImagesService = null) : base(screen)
    {
        // The profile name and installation directory form the mods path, so empty values are
        // rejected before any field is assigned.
        ArgumentNullException.ThrowIfNull(profile);
        ArgumentNullException.ThrowIfNull(user);
        ArgumentNullException.ThrowIfNull(gmlManager);
        ArgumentNullException.ThrowIfNull(systemService);
        ArgumentNullException.ThrowIfNull(overviewViewModel);

        if (string.IsNullOrWhiteSpace(profile.Name))
        {
            throw new ArgumentException("A selected profile with a name is required to open the mods page.", nameof(profile));
        }

        if (string.IsNullOrWhiteSpace(gmlManager.InstallationDirectory))
        {
            throw new InvalidOperationException("The launcher installation directory is not configured.");
        }

        OverviewViewModel = overviewViewModel;
        
        _profile = profile;
        // Example: installation directory /games and profile "Survival" give /games/game
        // data/Survival/mods.
        _modsDirectory = Path.Combine(gmlManager.InstallationDirectory, "game data", profile.Name, "mods");
        _user = user;
        _gmlManager = gmlManager;
        _systemService = systemService;
        // Uses the passed service, else the Splat locator; if neither supplies one, construction
        // fails with ServiceNotFoundException.
        _launcherImagesService = launcherImagesService ?? Locator.Current.GetService<ILauncherImagesService>()
            ?? throw new ServiceNotFoundException(typeof(ILauncherImagesService));

        // Initialize HTTP client for Modrinth API
        _httpClient = new HttpClient();
        // This one client, with a fixed User-Agent, serves search, version lookup and downloads;
        // icon lookups make their own client.
        _httpClient.DefaultRequestHeaders.Add("User-Agent", "Tordeza-Launcher/1.2.1 (contact@mods-launcher.example)");

        // The bool type argument is the command's result, which is the value just assigned to the
        // modal flag.
        OpenSearchModalCommand = ReactiveCommand.Create<bool>(() => IsSearchModalOpen = true);
        CloseSearchModalCommand = ReactiveCommand.Create<bool>(() => IsSearchModalOpen = false);
        SearchCommand = ReactiveCommand.CreateFromTask(SearchModrinthAsync);
        InstallModCommand = ReactiveCommand.CreateFromTask<ModrinthProject>(InstallModAsync);
        RemoveModCommand = ReactiveCommand.Create<LocalModInfo>(RemoveMod);
        // MainViewModel is read only when the command runs, by which time the assignment below has
        // happened.
        HomeCommand = ReactiveCommand.Create(() => { MainViewModel.Router.Navigate.Execute(OverviewViewModel).Subscribe(); });

        MainViewModel = (MainWindowViewModel)screen;
        MainViewModel.Description = string.Empty;

        // Defers LoadData so it runs after the constructor returns; the static lambda receives the
        // page as the scheduler state.
        RxApp.MainThreadScheduler.Schedule(this, static (_, page) =>
        {
            page.LoadData();
            return Disposable.Empty;
        });
        
        // Started without awaiting; its own catch keeps failures from surfacing here.
        LoadModsBgAsync();
    }

    private async Task LoadModsBgAsync()
    {
        try
        {
            // Приоритет для страницы модов: mods-bg, затем main-bg
            ModsBgImage = await _launcherImagesService.GetFirstAvailableImageAsync("mods-bg", "main-bg");
        }
        catch (Exception)
        {
            // Ignore errors - background is optional
        }
    }

    private async Task SearchModrinthAsync()
    {
        // A blank query returns at once and leaves the previous results and flags as they were.
        if (string.IsNullOrWhiteSpace(SearchQuery))
        {
            return;
        }

        HasNoResults = false;

        // A blocked query sends no request: results are cleared and HasSearched is set so the view
        // shows a finished search with the error.
        if (CheatFilter.IsBlocked(SearchQuery))
        {
            SearchError = "Поиск запрещённых модификаций заблокирован";
            SearchResults.Clear();
            HasSearchResults = false;
            HasSearched = true;
            return;
        }

        SearchError = "";

        IsSearching = true;
        IsNotSearching = false;
        HasSearched = true;

        try
        {
            // Search Modrinth API v2
            var encodedQuery = Uri.EscapeDataString(SearchQuery);
            // Only the query text is escaped; the facets limit hits to mods whose client side is
            // required or optional, and at most 20 are returned.
            var searchUrl = $"{ModrinthApi}/v2/search?query={encodedQuery}&facets=[[\"project_type:mod\"],[\"client_side:required\",\"client_side:optional\"]]&limit=20";

            var response = await _httpClient.GetStringAsync(searchUrl);
            var searchResults = JsonSerializer.Deserialize<ModrinthSearchResult>(response);

            // When the response has no hits array, the earlier SearchResults stay in place.
            if (searchResults?.Hits != null)
            {
                var safe = searchResults.Hits.Where(p => !CheatFilter.IsProjectBlocked(p)).ToList();

                var installedFileNames = GetInstalledModFileNames();
                foreach (var mod in safe)
                {
                    // A heuristic: a hit counts as installed when any installed .jar name contains
                    // its slug or its title with spaces removed, ignoring case, so "Sodium Extra"
                    // is tested as "SodiumExtra" and slug "sodium" matches
                    // "client_mod_sodium-fabric".
                    mod.IsInstalled = installedFileNames.Any(name =>
                        name.Contains(mod.Slug, StringComparison.OrdinalIgnoreCase) ||
                        name.Contains(mod.Title.Replace(" ", ""), StringComparison.OrdinalIgnoreCase));
                }

                Dispatcher.UIThread.Invoke(() =>
                {
                    // The collection is replaced, not changed in place; HasNoResults ends true
                    // only when a request succeeded with no remaining hits.
                    SearchResults = new ObservableCollection<ModrinthProject>(safe);
                    HasSearchResults = SearchResults.Count > 0;
                    HasNoResults = !HasSearchResults;
                    SearchError = "";
                });
            }
        }
        catch (Exception ex)
        {
            // Network, HTTP status and JSON failures all land here; the finally block then clears
            // the searching state in every path that set it.
            SearchError = $"Ошибка поиска: {ex.Message}";
        }
        finally
        {
            IsSearching = false;
            IsNotSearching = true;
        }
    }

    /// <summary>
    /// Marks the project as installing, picks a version and file from Modrinth, writes it into the
    /// mods folder with a "client_mod_" prefix, and reports any failure through SearchError and
    /// Sentry.
    /// </summary>
    private async Task InstallModAsync(ModrinthProject project)
    {
        try
        {
            project.IsInstalling = true;

            // Получаем информацию о версии мода
            var versionUrl = $"{ModrinthApi}/v2/project/{project.Slug}/version";
            var response = await _httpClient.GetStringAsync(versionUrl);
            var versions = JsonSerializer.Deserialize<List<ModrinthVersion>>(response) ?? new List<ModrinthVersion>();

            // Ищем подходящую версию для текущей версии Minecraft
            var gameVersion = _profile.GameVersion ?? "";
            // The first version listing the profile's game version wins; if none does, including
            // when GameVersion is null, the first version in the response is used.
            var modVersion = versions.Where(v => v.GameVersions.Contains(gameVersion)).FirstOrDefault() ?? 
                             versions.FirstOrDefault();

            if (modVersion == null)
            {
                SearchError = $"Не найдена подходящая версия мода для {gameVersion}";
                return;
            }

            // Prefers the file flagged primary, otherwise the first listed file.
            var modFile = modVersion.Files.FirstOrDefault(f => f.Primary) ??
                          modVersion.Files.FirstOrDefault();
            
            if (modFile == null)
            {
                SearchError = "Файл мода не найден";
                return;
            }

            // Загружаем мод
            if (!Directory.Exists(_modsDirectory))
            {
                Directory.CreateDirectory(_modsDirectory);
            }

            // The API's file name is combined with the prefix and normalised, and its directory
            // must equal the mods folder exactly; "../x.jar" becomes the folder "client_mod_.."
            // inside the root, so it is rejected, as is any name with subfolders.
            var modsRoot = Path.TrimEndingDirectorySeparator(Path.GetFullPath(_modsDirectory));
            // The "client_mod_" prefix is what GetRequiredModNames uses to keep mods installed
            // here out of the required list.
            var targetPath = Path.GetFullPath(Path.Combine(modsRoot, $"client_mod_{modFile.Filename}"));
            var targetDirectory = Path.GetDirectoryName(targetPath);

            if (targetDirectory == null ||
                !string.Equals(Path.TrimEndingDirectorySeparator(targetDirectory), modsRoot, StringComparison.Ordinal))
            {
                SearchError = "Недопустимое имя файла мода";
                return;
            }
            
            // FileMode.Create overwrites a file of the same name; the refresh runs only after the
            // copy has completed.
            using (var downloadStream = await _httpClient.GetStreamAsync(modFile.Url))
            using (var fileStream = new FileStream(targetPath, FileMode.Create, FileAccess.Write, FileShare.None))
            {
                await downloadStream.CopyToAsync(fileStream);
                project.IsInstalled = true;
                SearchError = "";

                // Обновляем список установленных модов
                RefreshInstalledMods();
            }
        }
        catch (Exception ex)
        {
            SearchError = $"Ошибка установки: {ex.Message}";
            Sentry.SentrySdk.CaptureException(ex);
        }
        finally
        {
            project.IsInstalling = false;
        }
    }

    private void RemoveMod(LocalModInfo mod)
    {
        // Required mods cannot be removed; the call returns without a message.
        if (mod.IsRequired) return;
        try
        {
            // FileName is the real name on disk; a sibling with ".disabled" appended is deleted
            // too, so "foo.jar" removes both foo.jar and foo.jar.disabled.
            var path = Path.Combine(_modsDirectory, mod.FileName);
            if (File.Exists(path)) File.Delete(path);
            var disabled = path + ".disabled";
            if (File.Exists(disabled)) File.Delete(disabled);
            RefreshInstalledMods();
        }
        catch (Exception ex)
        {
            // The mod stays on the disk: the user is told, and the list shows what is left.
            ShowError("Ошибка", $"Не удалось удалить мод: {ex.Message}");
            // Refreshing after a failed delete shows whichever files are still on disk.
            RefreshInstalledMods();
        }
    }


    private void LoadData()
    {
        // Runs off the UI thread; every change to bound lists goes through
        // Dispatcher.UIThread.Invoke.
        ExecuteFromNewThread(async () =>
        {
            try
            {
                var rawOptional = await _gmlManager.GetOptionalMods(_profile.Name, _user.AccessToken);
                // A null response or null Data yields an empty, case-insensitive set of optional
                // names.
                var optionalModNames = new HashSet<string>(
                    (rawOptional?.Data ?? new List<ModReadDto>()).Select(static m => m.Name),
                    StringComparer.OrdinalIgnoreCase);

                var requiredMods = GetRequiredModNames(_modsDirectory, optionalModNames);

                Dispatcher.UIThread.Invoke(() =>
                {
                    RequiredMods = new ObservableCollection<string>(requiredMods);
                    HasRequiredMods = RequiredMods.Count > 0;
                });

                // Must follow the RequiredMods assignment, which Invoke completes synchronously,
                // since IsRequired is read from that list.
                RefreshInstalledMods();

                // RamSize is sent as 0 and the OS type as the enum's numeric value in text form.
                _profileInfo = await _gmlManager.GetProfileInfo(new ProfileCreateInfoDto
                {
                    ProfileName = _profile.Name,
                    RamSize = 0,
                    OsType = ((int)_systemService.GetOsType()).ToString(),
                    OsArchitecture = _systemService.GetOsArchitecture(),
                    UserAccessToken = _user.AccessToken,
                    UserName = _user.Name,
                    UserUuid = _user.Uuid,
                });
            }
            catch (Exception ex)
            {
                // Failures are only reported to Sentry; the page keeps whatever state was already
                // set.
                Sentry.SentrySdk.CaptureException(ex);
            }
        });
    }

    /// <summary>
    /// Sends one search request per mod in sequence, using the first word of its display name,
    /// takes the top hit's icon_url if it ends in .png, .jpg or .jpeg, and raises a change
    /// notification through reflection.
    /// </summary>
    private async Task FetchModIconsAsync(IEnumerable<LocalModInfo> mods)
    {
        try
        {
            using var client = new HttpClient();
            client.DefaultRequestHeaders.Add("User-Agent", "Tordeza-Launcher");

            foreach (var mod in mods)
            {
                try
                {
                    // Нормализуем название мода для поиска
                    // Берем первое слово до "-" или "_" после префикса "client_mod_"
                    // (например: "client_mod_lithium-fabric" -> "lithium")
                    var searchTerm = (mod.DisplayName.StartsWith("client_mod_")
                        ? mod.DisplayName["client_mod_".Length..]
                        : mod.DisplayName).Split('-', '_')[0];
                    // A name such as "-foo" splits to an empty first word and is skipped.
                    if (string.IsNullOrWhiteSpace(searchTerm)) continue;

                    // Unlike the main search, this term is not URL-escaped.
                    var searchUrl = $"{ModrinthApi}/v2/search?query={searchTerm}&limit=1";
                    var response = await client.GetStringAsync(searchUrl);
                    
                    using var doc = JsonDocument.Parse(response);
                    var root = doc.RootElement;
                    
                    if (root.TryGetProperty("hits", out var hits) && hits.GetArrayLength() > 0)
                    {
                        var firstHit = hits[0];
                        if (firstHit.TryGetProperty("icon_url", out var iconUrlElement) &&
                            iconUrlElement.ValueKind == JsonValueKind.String)
                        {
                            var iconUrl = iconUrlElement.GetString();
                            if (!string.IsNullOrEmpty(iconUrl) && 
                                (iconUrl.EndsWith(".png", StringComparison.OrdinalIgnoreCase) ||
                                 iconUrl.EndsWith(".jpg", StringComparison.OrdinalIgnoreCase) ||
                                 iconUrl.EndsWith(".jpeg", StringComparison.OrdinalIgnoreCase)))
                            {
                                // Обновляем в UI потоке
                                Dispatcher.UIThread.Invoke(() =>
                                {
                                    mod.IconUrl = iconUrl;
                                    // Looks up a non-public OnPropertyChanged by name; if none
                                    // exists, ?. turns the call into a no-op and only the value is
                                    // set.
                                    mod.GetType().GetMethod("OnPropertyChanged", 
                                        System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                                        ?.Invoke(mod, new object[] { nameof(LocalModInfo.IconUrl) });
                                });
                            }
                        }
                    }
                }
                catch
                {
                    // Игнорируем ошибки для отдельных модов
                    continue;
                }
            }
        }
        catch
        {
            // Игнорируем ошибки загрузки иконок
        }
    }

    private void RefreshInstalledMods()
    {
        // With no mods folder, the lists keep their old contents and no icons are fetched.
        if (!Directory.Exists(_modsDirectory)) return;

        var requiredSet = new HashSet<string>(RequiredMods, StringComparer.OrdinalIgnoreCase);
        // Both enabled and disabled jars are collected so disabled mods still appear.
        var allFiles = Directory.GetFiles(_modsDirectory, "*.jar")
            .Concat(Directory.GetFiles(_modsDirectory, "*.jar.disabled"))
            .ToList();

        var mods = allFiles
            .Where(f => !Path.GetFileName(f).Contains("-optional-mod"))
            .Select(f =>
            {
                var fi = new FileInfo(f);
                var name = Path.GetFileNameWithoutExtension(f);
                // A second strip handles disabled files: "foo.jar.disabled" becomes "foo.jar" and
                // then "foo", so it matches the same required name as "foo.jar".
                if (name.EndsWith(".jar")) name = Path.GetFileNameWithoutExtension(name);
                return new LocalModInfo
                {
                    FileName = fi.Name,
                    DisplayName = name,
                    SizeBytes = fi.Length,
                    IsRequired = requiredSet.Contains(name),
                };
            })
            .OrderByDescending(static m => m.IsRequired)
            .ThenBy(static m => m.DisplayName, StringComparer.OrdinalIgnoreCase)
            .ToList();

        Dispatcher.UIThread.Invoke(() =>
        {
            ServerMods = new ObservableCollection<LocalModInfo>(mods.Where(static m => m.IsRequired));
            ClientMods = new ObservableCollection<LocalModInfo>(mods.Where(static m => !m.IsRequired));
            HasServerMods = ServerMods.Count > 0;
            NoServerMods = !HasServerMods;
            HasClientMods = ClientMods.Count > 0;
            NoClientMods = !HasClientMods;
        });
        // Not awaited, so the lists show before any icon lookup finishes.
        _ = FetchModIconsAsync(mods);
    }

    private HashSet<string> GetInstalledModFileNames()
    {
        if (!Directory.Exists(_modsDirectory))
            return new HashSet<string>();

        // Only enabled .jar files are listed, so a disabled mod does not mark a search hit as
        // installed.
        return Directory.GetFiles(_modsDirectory, "*.jar")
            .Select(Path.GetFileNameWithoutExtension)
            .Where(n => n != null)
            .ToHashSet(StringComparer.OrdinalIgnoreCase)!;
    }

    /// <summary>
    /// A jar counts as required unless its name contains "-optional-mod", starts with
    /// "client_mod_", or is in the backend's optional list; names are returned sorted, ignoring
    /// case.
    /// </summary>
    private static List<string> GetRequiredModNames(
        string modsDirectory,
        HashSet<string> optionalNames)
    {
        if (!Directory.Exists(modsDirectory))
            return new List<string>();

        return Directory.GetFiles(modsDirectory, "*.jar")
            .Select(Path.GetFileNameWithoutExtension)
            .Where(name => name != null
                           && !name.Contains("-optional-mod")
                           && !name.StartsWith("client_mod_")
                           && !optionalNames.Contains(name))
            .OrderBy(static name => name, StringComparer.OrdinalIgnoreCase)
            .Select(static name => name!)
            .ToList();
    }
}
