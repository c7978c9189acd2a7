/*
 * Backs the skin and cape page. It loads the player's textures, Spark balance, online count and
 * skin library, shows the result in a 3D preview, and sends uploads, wear, edit, delete and
 * model-type changes to the site. The preview is a temp HTML page that is rebuilt from the private
 * texture fields each time WebViewUrl is read, and RefreshSkinPreview changes a nonce so the
 * WebView reloads it. The constructor starts three loads: LoadData on the main thread, the balance
 * load unawaited, and the library load on the task pool. These loads write overlapping state (the
 * texture fields and the model flags), so whichever finishes last decides what the preview shows.
 * Library actions run through RunAsync or CloseEditorAfter, which treat a null string from
 * SendAsync as success and then reload the library.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reactive;
using System.Collections.ObjectModel;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Avalonia.Platform;
using Avalonia.Threading;
using Gml.Client;
using Gml.Client.Interfaces;
using Gml.Dto.Messages;
using Gml.Launcher.Assets.Resources;
using Gml.Launcher.Core.Services;
using Gml.Launcher.ViewModels.Base;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Sentry;
using SkiaSharp;
using Splat;

namespace Gml.Launcher.ViewModels.Pages;

public class SkinPageViewModel : PageViewModelBase
{
    private readonly IGmlClientManager _manager;
    private readonly ILauncherImagesService _launcherImagesService;
    private readonly MainWindowViewModel _mainViewModel;
    private readonly ISettingsService _settingsService;

    /// <summary>
    /// Shared temp folder for the preview bundle, the font and the generated HTML. Every instance
    /// uses the same path, so skinview.html is overwritten on each rebuild.
    /// </summary>
    private readonly string _previewDirectory = Path.Combine(Path.GetTempPath(), "TordezaLauncher", "SkinPreview");
    /// <summary>
    /// The base64 fields hold data: URIs and take priority over the URL fields when the HTML is
    /// built. An empty string means "not set" and falls through to the next source.
    /// </summary>
    private string _skinBase64 = "";
    private string _capeBase64 = "";
    private string _skinPreviewUrl = "https://minotar.net/skin/MHF_Steve";
    private string _capePreviewUrl = "";
    /// <summary>
    /// Appended to the preview file URI as ?t= so that each refresh yields a different URI for the
    /// WebView.
    /// </summary>
    private string _previewNonce = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds().ToString();

    /// <summary>
    /// Local file paths picked in the editor for a replacement texture and a cape. Null means
    /// nothing was picked, and OpenEditor resets both so a pick never carries over to another card.
    /// </summary>
    string _editTexturePath;
    string _editCapePath;

    public string Title => LocalizationService.GetString("SidebarSkinCape");
    public MainWindowViewModel MainViewModel => _mainViewModel;
    /// <summary>
    /// Uses the player's own texture URL when IsExternallyReachable accepts it; otherwise it uses
    /// the site's per-name skin endpoint. The name is escaped, so "A B" becomes "A%20B".
    /// </summary>
    public string UserTextureUrl => IsExternallyReachable(this.LauncherUser.TextureUrl)
        ? this.LauncherUser.TextureUrl
        : $"{Gml.Client.TordezaSite.Origin}/api/launcher/skin/{Uri.EscapeDataString(this.LauncherUser.Name)}";
    /// <summary>
    /// Path to the launcher profile API.
    /// </summary>
    private static string LauncherProfileApi => $"{Gml.Client.TordezaSite.Origin}/api/launcher/profile";
    [Reactive] public string TextureUrl { get; set; } = string.Empty;
    [Reactive] public ILauncherUser LauncherUser { get; set; }
    [Reactive] public int TotalOnline { get; set; }
    [Reactive] public bool IsAccountMenuOpen { get; set; }
    [Reactive] public int SparkBalance { get; set; }

    /// <summary>
    /// Classic skin model is selected.
    /// </summary>
    [Reactive] public bool IsClassicModel { get; set; }

    /// <summary>
    /// Slim skin model is selected.
    /// </summary>
    [Reactive] public bool IsSlimModel { get; set; } = true;

    /// <summary>
    /// Uri for loading the pink 3D preview html in the WebView.
    /// </summary>
    public Uri WebViewUrl => BuildSkinPreviewUrl();

    /// <summary>
    /// Caption describing the selected model type.
    /// </summary>
    public string SelectedModelDescription => IsSlimModel
        ? L("Current model type: slim", "Текущий тип модели: тонкий (slim)", "Поточний тип моделі: тонкий (slim)")
        : L("Current model type: classic", "Текущий тип модели: классический", "Поточний тип моделі: класичний");

    public ICommand UploadSkinCommand { get; }
    public ICommand UploadCapeCommand { get; }
    public ICommand SaveChangesCommand { get; }
    public ICommand HomeCommand { get; set; }
    public ICommand GoSettingsCommand { get; set; }
    public ICommand GoSkinCommand { get; set; }
    public ICommand GoScreenshotsCommand { get; set; }
    public ICommand LogoutCommand { get; set; }
    public ICommand ToggleAccountMenuCommand { get; set; }
    public ICommand SwitchAccountCommand { get; set; }
    public ICommand OpenSparkTopUpCommand { get; set; }

    /// <summary>
    /// Selects the classic skin model.
    /// </summary>
    public ICommand SelectClassicModelCommand { get; set; }

    /// <summary>
    /// Selects the slim skin model.
    /// </summary>
    public ICommand SelectSlimModelCommand { get; set; }

    /// <summary>
    /// The screen must be a MainWindowViewModel, because navigation and logout go through its
    /// Router and OnClosed. Services not passed in are taken from the Splat locator, and a missing
    /// registration throws here instead of leaving a null field.
    /// </summary>
    internal SkinPageViewModel(
        IScreen screen,
        ILauncherUser launcherUser,
        IGmlClientManager manager,
        ILocalizationService? localizationService = null,
        ISettingsService? settingsService = null,
        ILauncherImagesService? launcherImagesService = null)
        : base(screen, localizationService)
    {
        _mainViewModel = screen as MainWindowViewModel ?? throw new ArgumentException("Skin page requires MainWindowViewModel screen", nameof(screen));
        LauncherUser = launcherUser ?? throw new ArgumentNullException(nameof(launcherUser));
        _manager = manager ?? throw new ArgumentNullException(nameof(manager));
        _settingsService = settingsService
            ?? Locator.Current.GetService<ISettingsService>()
            ?? throw new InvalidOperationException("Settings service is not registered");
        _launcherImagesService = launcherImagesService
            ?? Locator.Current.GetService<ILauncherImagesService>()
            ?? throw new InvalidOperationException("Launcher images service is not registered");
        // The command parameter is the path of the file chosen in the view. An empty path returns
        // at once inside UploadSkinAsync.
        UploadSkinCommand = ReactiveCommand.CreateFromTask<string>(UploadSkinAsync);
        UploadCapeCommand = ReactiveCommand.CreateFromTask<string>(UploadCapeAsync);
        HomeCommand = ReactiveCommand.Create(OpenHomePage);
        GoSettingsCommand = ReactiveCommand.Create(OpenSettingsPage);
        LogoutCommand = ReactiveCommand.CreateFromTask(OnLogout);
        ToggleAccountMenuCommand = ReactiveCommand.Create(() => IsAccountMenuOpen = !IsAccountMenuOpen);
        // Closes the account menu first, so it is not left open over the login page that OnLogout
        // navigates to.
        SwitchAccountCommand = ReactiveCommand.CreateFromTask(async () =>
        {
            IsAccountMenuOpen = false;
            await OnLogout(CancellationToken.None);
        });
        OpenSparkTopUpCommand = ReactiveCommand.Create(OpenSparkTopUp);
        SelectClassicModelCommand = ReactiveCommand.CreateFromTask(() => SetSkinModelAsync(false));
        SelectSlimModelCommand = ReactiveCommand.CreateFromTask(() => SetSkinModelAsync(true));
        // Does nothing, as this page is already the skin page.
        GoSkinCommand = ReactiveCommand.Create(() => { });
        GoScreenshotsCommand = ReactiveCommand.Create(OpenScreenshotsPage);

        SaveChangesCommand = ReactiveCommand.CreateFromTask(SaveChangesAsync);
        // Textures load from the main thread: the network calls are awaited, so the constructor
        // returns without waiting on them, and the bound properties change on the UI thread.
        Scheduler.Schedule(RxApp.MainThreadScheduler, LoadData);
        // Not awaited. Its own catch swallows every failure, so a failed balance load leaves
        // SparkBalance at 0 and never reaches the user.
        _ = LoadHeaderBalanceAsync();
        SelectModeCommand = CreateSelectModeCommand(() => HomeCommand);
        // Creates the library and editor commands and starts the library load; SelectModeCommand
        // and the page commands above are already set by then.
        InitLibrary();
    }

    public ICommand SelectModeCommand { get; }

    /// <summary>
    /// Picks one of three fixed strings by the two-letter UI language. Resources.Culture wins over
    /// the thread's culture, so "uk" gives Ukrainian, "ru" gives Russian, and "de" or any other
    /// language falls back to English.
    /// </summary>
    private static string L(string english, string russian, string ukrainian)
    {
        var language = (Resources.Culture ?? CultureInfo.CurrentUICulture).TwoLetterISOLanguageName;
        return language switch
        {
            "ru" => russian,
            "uk" => ukrainian,
            _ => english
        };
    }

    private async Task SetSkinModelAsync(bool slim)
    {
        // The flags and the preview change at once, before the request. A failed save on this path
        // shows nothing; SaveChangesAsync is the path that reports a failed save.
        IsSlimModel = slim;
        IsClassicModel = !slim;
        this.RaisePropertyChanged(nameof(SelectedModelDescription));
        RefreshSkinPreview();
        await SaveModelTypeToServerAsync(slim ? "slim" : "classic");
    }

    /// <summary>
    /// Saves the skin model type on the server without a full save click; false when it was not
    /// saved.
    /// </summary>
    private async Task<bool> SaveModelTypeToServerAsync(string skinType)
    {
        // Without a token, no request is made and the result is false.
        if (string.IsNullOrWhiteSpace(this.LauncherUser?.AccessToken))
        {
            return false;
        }

        try
        {
            // Normalises the stored token so the header never reads "Bearer Bearer". For example,
            // " Bearer abc " trims to "Bearer abc", and the prefix cut leaves "abc".
            var bearerToken = this.LauncherUser.AccessToken.Trim();
            if (bearerToken.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase))
            {
                bearerToken = bearerToken["Bearer ".Length..].Trim();
            }
            using var request = new HttpRequestMessage(HttpMethod.Post, Gml.Client.TordezaSite.Origin + "/api/profile/skin");
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", bearerToken);
            request.Headers.TryAddWithoutValidation("X-Launcher-Username", this.LauncherUser.Name);
            request.Headers.TryAddWithoutValidation("User-Agent", "TordezaLauncher/1.4");
            // The form carries only the skinType field, "slim" or "classic", so the current
            // texture is left as it is.
            using var form = new MultipartFormDataContent();
            form.Add(new StringContent(skinType), "skinType");
            request.Content = form;
            // Uses the shared 15-second client. A timeout or network error throws, and the catch
            // below turns it into false.
            using var response = await HeaderHttpClient.SendAsync(request);
            return response.IsSuccessStatusCode;
        }
        catch (Exception)
        {
            return false;
        }
    }

    private Uri BuildSkinPreviewUrl()
    {
        var localPath = EnsureSkinPreviewHtmlFile();
        var uri = new Uri(localPath);
        return new Uri(uri.AbsoluteUri + "?t=" + Uri.EscapeDataString(_previewNonce));
    }

    /// <summary>
    /// Extracts the skinview3d preview bundle to the temp folder and reuses it afterwards.
    /// </summary>
    private void EnsureSkinPreviewBundle()
    {
        var jsDirectory = Path.Combine(_previewDirectory, "js");
        Directory.CreateDirectory(jsDirectory);
        var bundlePath = Path.Combine(jsDirectory, "skinview3d.bundle.js");

        // A bundle file larger than 100,000 bytes is reused. A missing or smaller file, such as a
        // partial copy, is written again from the embedded Avalonia asset.
        if (File.Exists(bundlePath) && new FileInfo(bundlePath).Length > 100_000)
        {
            return;
        }

        using var stream = AssetLoader.Open(new Uri("avares://Tordeza/Assets/js/skinview3d.bundle.js"));
        using var file = File.Create(bundlePath);
        stream.CopyTo(file);
    }

    private void EnsureSkinPreviewFont()
    {
        var fontPath = Path.Combine(_previewDirectory, "MinecraftRus.ttf");
        // The font is reused whenever the file exists, whatever its size.
        if (File.Exists(fontPath))
        {
            return;
        }

        using var stream = AssetLoader.Open(new Uri("avares://Tordeza/Assets/Fonts/MinecraftRus.ttf"));
        using var file = File.Create(fontPath);
        stream.CopyTo(file);
    }

    /// <summary>
    /// Builds the temp HTML with the skin and cape picked in the manager or the player's own textures.
    /// </summary>
    private string EnsureSkinPreviewHtmlFile()
    {
        // The bundle and the font must sit beside the HTML, because the page loads
        // ./js/skinview3d.bundle.js and ./MinecraftRus.ttf by relative path.
        Directory.CreateDirectory(_previewDirectory);
        EnsureSkinPreviewBundle();
        EnsureSkinPreviewFont();
        var filePath = Path.Combine(_previewDirectory, "skinview.html");
        // Source order: uploaded or downloaded data URI first, then the preview URL, then the
        // stock Steve skin URL. Only blank values fall through, so a stale non-blank value always
        // wins over the next one.
        var skinSource = !string.IsNullOrWhiteSpace(_skinBase64)
            ? _skinBase64
            : !string.IsNullOrWhiteSpace(_skinPreviewUrl)
                ? _skinPreviewUrl
                : "https://minotar.net/skin/MHF_Steve";
        var capeSource = !string.IsNullOrWhiteSpace(_capeBase64) ? _capeBase64 : _capePreviewUrl;
        // JSON serialisation yields a quoted, escaped JavaScript string literal. A blank cape
        // becomes the literal null, which the script turns into undefined so the viewer draws no
        // cape.
        var skinUrl = JsonSerializer.Serialize(skinSource);
        var capeUrl = JsonSerializer.Serialize(string.IsNullOrWhiteSpace(capeSource) ? null : capeSource);
        // skinview3d names the classic model "default", so the classic selection maps to that
        // value rather than to "classic".
        var modelType = JsonSerializer.Serialize(IsSlimModel ? "slim" : "default");
        var culture = (Resources.Culture ?? CultureInfo.CurrentUICulture).TwoLetterISOLanguageName;
        // Shows the library's username when it has loaded, and the launcher name before that. HTML
        // encoding makes a name with "<" show as text instead of markup.
        var nameplate = WebUtility.HtmlEncode(string.IsNullOrWhiteSpace(PreviewName) ? LauncherUser.Name : PreviewName);
        var turnHint = WebUtility.HtmlEncode(L("Drag to turn", "Потяните, чтобы повернуть", "Потягніть, щоб повернути"));
        var loadError = WebUtility.HtmlEncode(L("Failed to load the 3D preview", "Не удалось загрузить 3D-превью", "Не вдалося завантажити 3D-перегляд"));
        // In this $$ raw string, single braces are literal CSS and JavaScript, and only the
        // double-brace holes take C# values.
        var html = $$"""
<!doctype html>
<html lang="{{culture}}">
<head>
    <meta charset="utf-8">
    <meta name="viewport" content="width=device-width, initial-scale=1">
    <style>
        @font-face { font-family: MinecraftRus; src: url(./MinecraftRus.ttf) format("truetype"); }
        html, body { width: 100%; height: 100%; margin: 0; overflow: hidden; }
        /* the site's skin preview: pink panel, nameplate over the model, shadow under the feet */
        body { position: relative; background: linear-gradient(180deg, #DA5076 0%, #5E2736 100%); font-family: MinecraftRus, monospace; color: #fff; -webkit-font-smoothing: none; }
        canvas { position: absolute; inset: 0; z-index: 1; display: block; width: 100vw; height: 100vh; outline: none; cursor: grab; }
        .name { position: absolute; z-index: 2; top: 24px; left: 50%; transform: translateX(-50%); padding: 6px 18px 8px; background: rgba(14, 12, 16, .8); box-shadow: inset 0 0 0 3px rgba(255, 255, 255, .08); font-size: 30px; white-space: nowrap; pointer-events: none; }
        .spark { position: absolute; z-index: 0; width: var(--s); height: var(--s); border: calc(var(--s) / 5) solid rgba(255, 196, 214, .55); transform: rotate(45deg); box-sizing: border-box; }
        .spark::after { content: ""; position: absolute; inset: 22%; background: rgba(255, 196, 214, .55); }
        .shadow { position: absolute; z-index: 0; left: 50%; bottom: 80px; width: 46%; height: 24px; transform: translateX(-50%); background: radial-gradient(closest-side, rgba(0, 0, 0, .45), rgba(0, 0, 0, 0)); }
        .hint { position: absolute; z-index: 2; left: 0; right: 0; bottom: 20px; text-align: center; color: rgba(255, 255, 255, .75); font-size: 15px; pointer-events: none; }
        .fallback { position: fixed; inset: 0; z-index: 3; display: none; align-items: center; justify-content: center; color: #fff; font-size: 15px; text-align: center; padding: 24px; }
    </style>
</head>
<body>
    <i class="spark" style="left:6%;top:62%;--s:30px"></i><i class="spark" style="left:16%;top:34%;--s:14px"></i>
    <i class="spark" style="left:78%;top:40%;--s:34px"></i><i class="spark" style="left:86%;top:70%;--s:16px"></i>
    <i class="spark" style="left:70%;top:16%;--s:22px"></i><i class="spark" style="left:10%;top:84%;--s:18px"></i>
    <span class="name">{{nameplate}}</span>
    <div class="shadow"></div>
    <canvas id="skin_container"></canvas>
    <span class="hint">{{turnHint}}</span>
    <div id="fallback" class="fallback">{{loadError}}</div>
    <script src="./js/skinview3d.bundle.js"></script>
    <script>
        const skinUrl = {{skinUrl}};
        const capeUrl = {{capeUrl}};
        const modelType = {{modelType}};
        const canvas = document.getElementById("skin_container");
        const fallback = document.getElementById("fallback");

        try {
            if (!window.skinview3d) {
                throw new Error("skinview3d bundle is not loaded");
            }

            const viewer = new skinview3d.SkinViewer({
                canvas,
                width: window.innerWidth,
                height: window.innerHeight,
                skin: skinUrl,
                cape: capeUrl || undefined,
                model: modelType
            });

            viewer.fov = 32;
            viewer.zoom = 0.6;
            viewer.controls.enableZoom = false;
            viewer.controls.enablePan = false;
            // the profile's «idol» stance: turned a little, head tilted, legs apart
            const deg = Math.PI / 180;
            viewer.playerWrapper.rotation.y = 0.45;
            const skin = viewer.playerObject.skin;
            skin.head.rotation.set(7.76 * deg, 14.87 * deg, 2 * deg);
            skin.rightLeg.rotation.set(0.67 * deg, -14.99 * deg, 0.06);
            skin.leftLeg.rotation.set(-1.59 * deg, 19.98 * deg, -0.06);
            const animation = new skinview3d.IdleAnimation();
            animation.speed = 0.6;
            viewer.animation = animation;

            window.addEventListener("resize", () => {
                viewer.width = window.innerWidth;
                viewer.height = window.innerHeight;
            });
        } catch (error) {
            console.error(error);
            fallback.style.display = "flex";
        }
    </script>
</body>
</html>
""";
        // The file is written synchronously on every call, on whatever thread reads WebViewUrl.
        File.WriteAllText(filePath, html);
        return filePath;
    }

    private string WritePreviewTextureFile(byte[] bytes, string kind)
    {
        Directory.CreateDirectory(_previewDirectory);
        var filePath = Path.Combine(_previewDirectory, $"{kind}-{DateTimeOffset.UtcNow.ToUnixTimeMilliseconds()}.png");
        File.WriteAllBytes(filePath, bytes);
        return new Uri(filePath).AbsoluteUri;
    }

    private void RefreshSkinPreview()
    {
        // The value comes from the millisecond clock. Raising WebViewUrl makes the view read it
        // again, which rebuilds the HTML with the current fields and loads the new URI.
        _previewNonce = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds().ToString();
        this.RaisePropertyChanged(nameof(WebViewUrl));
    }

    private void OpenHomePage()
    {
        // The view model is built inside a factory so that an exception from its constructor is
        // caught and logged by NavigateSafely instead of escaping the command.
        NavigateSafely(
            () => new OverviewPageViewModel(
                _mainViewModel,
                LauncherUser,
                _mainViewModel.OnClosed,
                _manager,
                settingsService: _settingsService,
                launcherImagesService: _launcherImagesService),
            "home");
    }

    /// <summary>
    /// Loads header balance from profile API.
    /// </summary>
    private async Task LoadHeaderBalanceAsync()
    {
        // Without a token, neither the balance nor the model type is read from the server.
        if (string.IsNullOrWhiteSpace(this.LauncherUser.AccessToken))
        {
            return;
        }

        try
        {
            var bearerToken = this.LauncherUser.AccessToken.Trim();
            if (bearerToken.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase))
            {
                bearerToken = bearerToken["Bearer ".Length..].Trim();
            }
            using var request = new HttpRequestMessage(HttpMethod.Get, LauncherProfileApi);
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", bearerToken);
            using var response = await HeaderHttpClient.SendAsync(request);
            // A refused request leaves the balance and the model flags as they were, with no
            // message.
            if (!response.IsSuccessStatusCode)
            {
                return;
            }

            await using var stream = await response.Content.ReadAsStreamAsync();
            using var doc = await JsonDocument.ParseAsync(stream);
            // The balance is taken only when it is an integer. A JSON string value makes
            // TryGetInt32 throw, and the outer catch then also skips the skinType step.
            if (doc.RootElement.TryGetProperty("balance", out var balanceElement) && balanceElement.TryGetInt32(out var balance))
            {
                SparkBalance = balance;
            }

            // Model type is loaded from the server too, so the toggle shows the right skin.
            if (doc.RootElement.TryGetProperty("skinType", out var skinTypeElement))
            {
                // Matching ignores case: "SLIM" counts as slim, while a null value or any text
                // other than "slim" counts as classic. A missing skinType property leaves the
                // flags untouched.
                var serverModel = skinTypeElement.GetString()?.ToLowerInvariant() ?? "classic";
                var isSlim = serverModel == "slim";
                // The flags and the preview are set on the main thread, because the code after the
                // awaits may run elsewhere and the view binds to these properties.
                Scheduler.Schedule(RxApp.MainThreadScheduler, () =>
                {
                    IsSlimModel = isSlim;
                    IsClassicModel = !isSlim;
                    this.RaisePropertyChanged(nameof(SelectedModelDescription));
                    RefreshSkinPreview();
                });
            }
        }
        catch (Exception)
        {
            // Balance is optional for page opening.
        }
    }

    private void OpenSparkTopUp()
    {
        IsAccountMenuOpen = false;

        try
        {
            // UseShellExecute lets the operating system open the store URL in the default browser,
            // which Process.Start cannot do with a bare URL otherwise.
            Process.Start(new ProcessStartInfo
            {
                FileName = Gml.Client.TordezaSite.Origin + "/store",
                UseShellExecute = true
            });
        }
        catch
        {
            // Ignore if browser cannot be opened.
        }
    }

    private void OpenSettingsPage()
    {
        NavigateSafely(
            () => new SettingsPageViewModel(_mainViewModel, LocalizationService, _settingsService, _manager, _launcherImagesService, LauncherUser),
            "settings");
    }

    /// <summary>
    /// Covers two failure paths. An exception while building the view model is caught
    /// synchronously, and a failure inside Router.Navigate arrives through the observable's error
    /// callback. Both are logged the same way.
    /// </summary>
    private void NavigateSafely(Func<IRoutableViewModel> createViewModel, string destination)
    {
        try
        {
            var viewModel = createViewModel();
            _mainViewModel.Router.Navigate.Execute(viewModel)
                .Subscribe(
                    _ => { },
                    exception => LogNavigationFailure(destination, exception));
        }
        catch (Exception exception)
        {
            LogNavigationFailure(destination, exception);
        }
    }

    private Task OnLogout(CancellationToken cancellationToken)
    {
        // Runs the whole logout on the UI thread, because it ends with router navigation.
        return Dispatcher.UIThread.InvokeAsync(async () =>
        {
            await AccountDeviceService.Logout(this.LauncherUser);
            var storageService = Locator.Current.GetService<IStorageService>();
            if (storageService != null)
            {
                // Storing null under "UserInfo" clears the saved session, so the next start does
                // not sign the user in again. When no storage service is registered, this step is
                // skipped.
                await storageService.SetAsync<ILauncherUser>("UserInfo", null);
            }

            _mainViewModel.Router.Navigate.Execute(
                new LoginPageViewModel(_mainViewModel, _mainViewModel.OnClosed))
                .Subscribe(
                    _ => { },
                    exception => LogNavigationFailure("login", exception));
        });
    }

    /// <summary>
    /// Writes the startup log, reports to Sentry and shows an error dialog naming the destination,
    /// such as "home" or "settings".
    /// </summary>
    private void LogNavigationFailure(string destination, Exception exception)
    {
        Program.WriteStartupLog($"Navigation to {destination} failed from skin page: {exception}");
        SentrySdk.CaptureException(exception);
        ShowError("Ошибка навигации", $"Не удалось открыть раздел {destination}.");
    }

    /// <summary>
    /// Runs from the main thread at construction; any failure, or an unknown player, leaves the
    /// page with its default preview.
    /// </summary>
    private async void LoadData()
    {
        // Because this method is async void, any exception that escaped it would go to the
        // dispatcher; the empty catch keeps every failure inside this method.
        try
        {
            // When the player is unknown, the method stops here, so the online count is never
            // loaded either.
            var playerTexture = await _manager.GetTexturesByName(LauncherUser.Name);
            if (playerTexture == null)
            {
                return;
            }

            TextureUrl = playerTexture.FullSkinUrl ?? string.Empty;
            // The cape always comes from the site's per-name endpoint, whatever the texture record
            // holds.
            var capeUrl = $"{Gml.Client.TordezaSite.Origin}/api/launcher/cape/{Uri.EscapeDataString(LauncherUser.Name)}";
            await FetchTexturesBase64(
                playerTexture.FullSkinUrl,
                capeUrl);

            // The online count loads only after both texture downloads have finished or failed.
            await LoadOnlineAsync();
        }
        catch (Exception)
        {
        }
    }

    private async Task FetchTexturesBase64(string skinUrl, string capeUrl)
    {
        // A short-lived client with its own User-Agent, separate from the shared HeaderHttpClient
        // and its headers.
        using var client = new HttpClient();
        client.DefaultRequestHeaders.Add("User-Agent", "TordezaLauncher/1.0");

        // When the player's skin URL is blank or not externally reachable, the site skin endpoint
        // from UserTextureUrl is used instead.
        var skinSource = IsExternallyReachable(skinUrl) ? skinUrl : UserTextureUrl;
        var skinLoaded = false;

        try
        {
            if (!string.IsNullOrEmpty(skinSource))
            {
                // Adds a timestamp so caches return fresh bytes. For example, "…/s.png" becomes
                // "…/s.png?t=<ms>", and "…/s?x=1" becomes "…/s?x=1&t=<ms>".
                var bustedSkinUrl = skinSource + (skinSource.Contains('?') ? "&" : "?") + "t=" + DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
                var bytes = await client.GetByteArrayAsync(bustedSkinUrl);
                // A data URI lets the generated HTML embed the image bytes directly, so the
                // WebView needs no network access for the skin.
                _skinBase64 = "data:image/png;base64," + Convert.ToBase64String(bytes);
                _skinPreviewUrl = _skinBase64;
                skinLoaded = true;
            }
        }
        catch (Exception)
        {
        }

        // On a failure the preview keeps the skin it has, such as the library's server skin, and
        // falls back to the stock Steve skin URL only when it has none, so the viewer still has a
        // skin to draw.
        if (!skinLoaded && string.IsNullOrWhiteSpace(_skinPreviewUrl))
        {
            // The stock URL is stored in the base64 field as well, so it wins the source order in
            // EnsureSkinPreviewHtmlFile until a later load clears that field.
            _skinBase64 = "https://minotar.net/skin/MHF_Steve";
            _skinPreviewUrl = _skinBase64;
        }

        try
        {
            // A failed cape download keeps whatever cape the fields already held, which may be
            // none.
            if (!string.IsNullOrEmpty(capeUrl))
            {
                var bustedCapeUrl = capeUrl + (capeUrl.Contains('?') ? "&" : "?") + "t=" + DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
                var bytes = await client.GetByteArrayAsync(bustedCapeUrl);
                _capeBase64 = "data:image/png;base64," + Convert.ToBase64String(bytes);
                _capePreviewUrl = _capeBase64;
            }
        }
        catch
        {
        }

        // Runs on success or failure, so the preview always reflects the fields as they stand
        // after both downloads.
        RefreshSkinPreview();
    }

    private async Task LoadOnlineAsync()
    {
        try
        {
            var profilesResponse = await _manager.GetProfiles(LauncherUser.AccessToken);
            // Adds up the players across all profiles. For example, profile A with servers online
            // 5 (up) and 3 (down) and profile B with 2 (up) gives 7. Null data gives 0.
            TotalOnline = profilesResponse.Data?.Sum(GetProfileOnline) ?? 0;
        }
        catch (Exception)
        {
        }
    }

    private static int GetProfileOnline(Gml.Dto.Profile.ProfileReadDto profile)
    {
        // A null profile or a null server list counts as 0, and servers that are not online are
        // skipped.
        return profile?.Servers?
            .Where(server => server.IsOnline)
            .Sum(server => server.Online) ?? 0;
    }

    private static bool IsExternallyReachable(string url)
    {
        if (string.IsNullOrWhiteSpace(url))
        {
            return false;
        }

        // Protocol-relative URLs such as "//host/skin.png" are accepted without any host check.
        if (url.StartsWith("//", StringComparison.Ordinal))
        {
            return true;
        }

        if (!Uri.TryCreate(url, UriKind.Absolute, out var uri))
        {
            return false;
        }

        var host = uri.Host;
        return !host.Contains("gml-web-skins", StringComparison.OrdinalIgnoreCase)
            && !host.Contains("gml-web-api", StringComparison.OrdinalIgnoreCase)
            && !host.Equals("localhost", StringComparison.OrdinalIgnoreCase)
            && !host.StartsWith("127.", StringComparison.Ordinal)
            && !host.StartsWith("172.", StringComparison.Ordinal)
            && !host.StartsWith("10.", StringComparison.Ordinal)
            && host.Contains('.');
    }

    private async Task UploadSkinAsync(string filePath)
    {
        if (string.IsNullOrEmpty(filePath)) return;

        try
        {
            // The file is read once for the preview. The upload call below receives the path, not
            // these bytes.
            var fileBytes = await File.ReadAllBytesAsync(filePath);
            var thumbUrl = "data:image/png;base64," + Convert.ToBase64String(fileBytes);
            _skinBase64 = thumbUrl;
            _skinPreviewUrl = thumbUrl;
            // TextureUrl and the preview switch to the local image before the upload, so the page
            // shows the new skin while the request runs.
            TextureUrl = thumbUrl;
            RefreshSkinPreview();
            // Sends the model type currently selected on the page along with the file.
            await _manager.UploadSkinAsync(filePath, LauncherUser.AccessToken, LauncherUser.Name, IsSlimModel ? "slim" : "classic");
            ShowSuccess("Success", L("Skin uploaded successfully!", "Скин успешно загружен!", "Скін успішно завантажено!"));
        }
        catch (Exception ex)
        {
            Program.WriteStartupLog($"Skin upload failed: {ex}");
            SentrySdk.CaptureException(ex);
            // The exception message is appended, for example "Failed to upload skin: <message>".
            ShowError("Error", L("Failed to upload skin", "Не удалось загрузить скин", "Не вдалося завантажити скін") + ": " + ex.Message);
        }
    }

    private async Task UploadCapeAsync(string filePath)
    {
        if (string.IsNullOrEmpty(filePath)) return;

        try
        {
            var fileBytes = await File.ReadAllBytesAsync(filePath);
            var thumbUrl = "data:image/png;base64," + Convert.ToBase64String(fileBytes);
            _capeBase64 = thumbUrl;
            _capePreviewUrl = thumbUrl;
            // Unlike the skin path, this path leaves TextureUrl alone and sends no model type.
            RefreshSkinPreview();
            await _manager.UploadCapeAsync(filePath, LauncherUser.AccessToken, LauncherUser.Name);
            ShowSuccess("Success", L("Cape uploaded successfully!", "Плащ успешно загружен!", "Плащ успішно завантажено!"));
        }
        catch (Exception ex)
        {
            Program.WriteStartupLog($"Cape upload failed: {ex}");
            SentrySdk.CaptureException(ex);
            ShowError("Error", L("Failed to upload cape", "Не удалось загрузить плащ", "Не вдалося завантажити плащ") + ": " + ex.Message);
        }
    }

    /// <summary>
    /// Saving sends only the model type; success is shown before going home, and a failed save
    /// shows an error and stays on the page.
    /// </summary>
    private async Task SaveChangesAsync()
    {
        // The only server write on this path is the model type. Textures have already gone up
        // through the upload commands or the library.
        if (!await SaveModelTypeToServerAsync(IsSlimModel ? "slim" : "classic"))
        {
            ShowError("Error", L("Failed to save changes", "Не удалось сохранить изменения", "Не вдалося зберегти зміни"));
            return;
        }

        ShowSuccess("Success", L("Changes saved successfully!", "Изменения успешно сохранены!", "Зміни успішно збережено!"));
        // Navigation happens only after a confirmed save, because the failed case returns above.
        OpenHomePage();
    }

    private void OpenScreenshotsPage()
    {
        NavigateSafely(
            () => new ScreenshotsPageViewModel(_mainViewModel, LauncherUser, _manager, LocalizationService, _settingsService),
            "screenshots");
    }

    // ---- Skin library: My skins + base ones ----

    static readonly HttpClient HeaderHttpClient = new() { Timeout = TimeSpan.FromSeconds(15) };

    [Reactive] public ObservableCollection<SkinCardItem> SavedSkins { get; private set; } = new();
    /// <summary>
    /// Typed as object so that a single list can hold both the AddSkinCard tile and SkinCardItem
    /// cards for the "My skins" grid.
    /// </summary>
    [Reactive] public ObservableCollection<object> MineCards { get; private set; } = new();
    [Reactive] public ObservableCollection<SkinCardItem> BaseSkins { get; private set; } = new();
    /// <summary>
    /// Text such as "2 из 3", built in LoadLibraryAsync from the saved count and the server limit.
    /// </summary>
    [Reactive] public string SavedCountText { get; private set; } = "";
    [Reactive] public bool CanAddSkin { get; private set; }
    [Reactive] public string PreviewName { get; private set; } = "";
    [Reactive] public bool IsLibraryBusy { get; private set; }
    [Reactive] public bool IsMineOpen { get; set; } = true;
    [Reactive] public bool IsBaseOpen { get; set; } = true;

    /// <summary>
    /// Editor state. EditIsSlim and EditCapeNone start from the opened card and are compared
    /// against it when saving.
    /// </summary>
    [Reactive] public bool IsEditorOpen { get; private set; }
    [Reactive] public SkinCardItem EditingSkin { get; private set; }
    [Reactive] public string EditPreviewUrl { get; private set; } = "";
    [Reactive] public bool EditIsSlim { get; set; }
    [Reactive] public bool EditCapeNone { get; set; } = true;
    [Reactive] public bool HasCape { get; private set; }
    [Reactive] public string CurrentCapeUrl { get; private set; } = "";
    /// <summary>
    /// These computed flags have no change notification of their own, so OpenEditor raises them
    /// after it sets EditingSkin.
    /// </summary>
    public bool EditingIsBase => EditingSkin?.IsBase ?? false;
    public bool EditingIsSaved => EditingSkin is { IsBase: false };
    [Reactive] public bool IsEditorSaving { get; private set; }

    public ICommand WearSkinCommand { get; private set; }
    public ICommand AddSkinCommand { get; private set; }
    public ICommand EditSkinCommand { get; private set; }
    public ICommand CloseEditorCommand { get; private set; }
    public ICommand EditSlimCommand { get; private set; }
    public ICommand EditClassicCommand { get; private set; }
    public ICommand EditCapeNoneCommand { get; private set; }
    public ICommand EditCapeMineCommand { get; private set; }
    public ICommand EditReplaceTextureCommand { get; private set; }
    public ICommand EditUploadCapeCommand { get; private set; }
    public ICommand SaveEditCommand { get; private set; }
    public ICommand DeleteSkinCommand { get; private set; }
    public ICommand WearEditedCommand { get; private set; }
    public ICommand AddEditedToMineCommand { get; private set; }

    private void InitLibrary()
    {
        WearSkinCommand = ReactiveCommand.CreateFromTask<SkinCardItem>(WearAsync);
        AddSkinCommand = ReactiveCommand.CreateFromTask<string>(AddSkinAsync);
        EditSkinCommand = ReactiveCommand.Create<SkinCardItem>(OpenEditor);
        CloseEditorCommand = ReactiveCommand.Create(() => IsEditorOpen = false);
        EditSlimCommand = ReactiveCommand.Create(() => EditIsSlim = true);
        EditClassicCommand = ReactiveCommand.Create(() => EditIsSlim = false);
        EditCapeNoneCommand = ReactiveCommand.Create(() => EditCapeNone = true);
        EditCapeMineCommand = ReactiveCommand.Create(() => EditCapeNone = false);
        // Keeps the local path for the save commands and shows the same path as the editor
        // preview.
        EditReplaceTextureCommand = ReactiveCommand.Create<string>(path =>
        {
            _editTexturePath = path;
            EditPreviewUrl = path;
        });
        // Picking a cape file implies "wear a cape", so it sets HasCape and clears the "none"
        // choice that ApplyCapeAsync checks.
        EditUploadCapeCommand = ReactiveCommand.Create<string>(path =>
        {
            _editCapePath = path;
            CurrentCapeUrl = path;
            HasCape = true;
            EditCapeNone = false;
        });
        SaveEditCommand = ReactiveCommand.CreateFromTask(SaveEditAsync);
        DeleteSkinCommand = ReactiveCommand.CreateFromTask(DeleteEditedAsync);
        WearEditedCommand = ReactiveCommand.CreateFromTask(WearEditedAsync);
        AddEditedToMineCommand = ReactiveCommand.CreateFromTask(AddEditedToMineAsync);

        // The library loads on the task pool, and LoadLibraryAsync moves its property writes back
        // to the main thread.
        Scheduler.Schedule(RxApp.TaskpoolScheduler, async () => await LoadLibraryAsync());
    }

    /// <summary>
    /// A rest call to the site under the launcher nickname header.
    /// </summary>
    private HttpRequestMessage SiteRequest(HttpMethod method, string path)
    {
        // A null token becomes an empty bearer value, and a leading "Bearer " is cut as in the
        // other token paths. The caller owns the returned request.
        var bearer = (LauncherUser.AccessToken ?? "").Trim();
        if (bearer.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase))
        {
            bearer = bearer["Bearer ".Length..].Trim();
        }

        var request = new HttpRequestMessage(method, Gml.Client.TordezaSite.Origin + path)
        {
            Headers =
            {
                Authorization = new AuthenticationHeaderValue("Bearer", bearer)
            }
        };
        request.Headers.TryAddWithoutValidation("X-Launcher-Username", LauncherUser.Name);
        request.Headers.TryAddWithoutValidation("User-Agent", "TordezaLauncher/1.4");
        return request;
    }

    /// <summary>
    /// Makes site-relative URLs absolute. For example, "/skins/a.png" becomes origin +
    /// "/skins/a.png", a URL starting with "http" is kept, and blank or null gives "".
    /// </summary>
    private static string Absolute(string url) => string.IsNullOrWhiteSpace(url)
        ? ""
        : url.StartsWith("http", StringComparison.OrdinalIgnoreCase)
            ? url
            : Gml.Client.TordezaSite.Origin + url;

    /// <summary>
    /// Returns null on success, and a message to show on failure. RunAsync and CloseEditorAfter
    /// rely on that null to decide success.
    /// </summary>
    private static async Task<string> SendAsync(HttpRequestMessage request)
    {
        try
        {
            using var response = await HeaderHttpClient.SendAsync(request);
            if (response.IsSuccessStatusCode)
            {
                return null;
            }

            var body = await response.Content.ReadAsStringAsync();
            try
            {
                using var doc = JsonDocument.Parse(body);
                // The server's own "error" text is preferred when it is a non-empty string.
                if (doc.RootElement.TryGetProperty("error", out var error) && error.GetString() is { Length: > 0 } message)
                {
                    return message;
                }
            }
            catch (JsonException)
            {
            }

            // A non-success reply without a usable error field, including a body that is not JSON,
            // gets a generic message.
            return L("Request failed", "Не получилось, попробуй ещё раз", "Не вийшло, спробуй ще раз");
        }
        catch (Exception)
        {
            // A network failure or the 15-second timeout ends up here.
            return L("No connection to the site", "Нет связи с сайтом", "Немає зв'язку з сайтом");
        }
    }

    /// <summary>
    /// Called at start and after every successful library action, so the cards, the limit, the worn
    /// mark and the current textures always come from the server.
    /// </summary>
    private async Task LoadLibraryAsync()
    {
        try
        {
            using var request = SiteRequest(HttpMethod.Get, "/api/profile/skins");
            using var response = await HeaderHttpClient.SendAsync(request);
            if (!response.IsSuccessStatusCode)
            {
                return;
            }

            using var doc = JsonDocument.Parse(await response.Content.ReadAsStringAsync());
            var root = doc.RootElement;
            // When the server sends no integer limit, it is taken as 3.
            var limit = root.TryGetProperty("limit", out var limitElement) && limitElement.TryGetInt32(out var lim) ? lim : 3;
            // The worn key has the form "saved:<id>" or "base:<id>"; any non-string value means
            // nothing is marked as worn.
            var worn = root.TryGetProperty("worn", out var wornElement) && wornElement.ValueKind == JsonValueKind.String ? wornElement.GetString() : null;
            // A missing or null username falls back to the launcher name.
            var username = root.TryGetProperty("username", out var usernameElement) ? usernameElement.GetString() ?? LauncherUser.Name : LauncherUser.Name;

            static ObservableCollection<SkinCardItem> Read(JsonElement root, string name, bool isBase, string worn)
            {
                var list = new ObservableCollection<SkinCardItem>();
                if (!root.TryGetProperty(name, out var array) || array.ValueKind != JsonValueKind.Array)
                {
                    return list;
                }

                foreach (var skin in array.EnumerateArray())
                {
                    // GetProperty throws when a card lacks "id" or "url". The outer catch then
                    // abandons the whole load, and the previous collections stay on screen.
                    var id = skin.GetProperty("id").GetString() ?? "";
                    list.Add(new SkinCardItem
                    {
                        Id = id,
                        Url = Absolute(skin.GetProperty("url").GetString()),
                        IsSlim = skin.TryGetProperty("skinType", out var st) && st.GetString() == "slim",
                        IsBase = isBase,
                        IsWorn = worn == (isBase ? "base:" : "saved:") + id
                    });
                }

                return list;
            }

            var saved = Read(root, "saved", false, worn);
            var bases = Read(root, "base", true, worn);

            var capeUrl = "";
            var skinUrl = "";
            var skinType = "classic";
            // Without a "current" object, the preview gets a blank cape, classic flags and no skin
            // change.
            if (root.TryGetProperty("current", out var current))
            {
                skinUrl = Absolute(current.TryGetProperty("skinUrl", out var u) ? u.GetString() : null);
                capeUrl = Absolute(current.TryGetProperty("capeUrl", out var c) ? c.GetString() : null);
                skinType = current.TryGetProperty("skinType", out var st) ? st.GetString() ?? "classic" : "classic";
            }

            // Everything the view binds to is replaced on the main thread in one step.
            Scheduler.Schedule(RxApp.MainThreadScheduler, () =>
            {
                SavedSkins = saved;
                var cards = new ObservableCollection<object>();
                // When there is room, the add tile comes first. With limit 3 and 2 saved skins,
                // the grid holds the tile plus 2 cards, and CanAddSkin is true.
                if (saved.Count < limit)
                {
                    cards.Add(new AddSkinCard());
                }

                foreach (var skin in saved)
                {
                    cards.Add(skin);
                }

                MineCards = cards;
                BaseSkins = bases;
                SavedCountText = $"{saved.Count} из {limit}";
                CanAddSkin = saved.Count < limit;
                PreviewName = username;
                CurrentCapeUrl = capeUrl;
                HasCape = !string.IsNullOrEmpty(capeUrl);
                // The model flags follow the library's current skin and overwrite any value set
                // earlier by the balance load.
                IsSlimModel = skinType == "slim";
                IsClassicModel = !IsSlimModel;
                if (!string.IsNullOrEmpty(skinUrl))
                {
                    // The base64 field is cleared so that the library URL wins the source order
                    // over bytes fetched earlier by LoadData.
                    _skinBase64 = "";
                    _skinPreviewUrl = skinUrl;
                }

                // The cape is always replaced, so an empty capeUrl removes any cape that was shown
                // before.
                _capeBase64 = "";
                _capePreviewUrl = capeUrl;
                RefreshSkinPreview();
            });
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Runs a library action with a busy lock, then reloads the library.
    /// </summary>
    private async Task RunAsync(Func<Task<string>> action, string done)
    {
        // While an action runs, a second click returns silently without a message, so two library
        // requests never overlap.
        if (IsLibraryBusy)
        {
            return;
        }

        IsLibraryBusy = true;
        try
        {
            // A null result means success: the page shows the message and reloads. Any text is
            // shown as the error, and the library stays as it was.
            var error = await action();
            if (error == null)
            {
                ShowSuccess("Success", done);
                await LoadLibraryAsync();
            }
            else
            {
                ShowError("Error", error);
            }
        }
        catch (Exception ex)
        {
            // A file that cannot be read is reported like a refused request.
            ShowError("Error", ex.Message);
        }
        finally
        {
            // Released in finally, so a thrown exception cannot leave the library locked.
            IsLibraryBusy = false;
        }
    }

    private Task WearAsync(SkinCardItem skin)
    {
        // Wearing the skin already worn sends nothing and shows no message.
        if (skin.IsWorn)
        {
            return Task.CompletedTask;
        }

        return RunAsync(async () =>
        {
            // Base skins are named by kind and saved skins by id, matching the "base:" and
            // "saved:" prefixes of the worn key.
            var body = skin.IsBase
                ? JsonSerializer.Serialize(new { action = "apply", kind = skin.Id })
                : JsonSerializer.Serialize(new { action = "apply", id = skin.Id });
            using var request = SiteRequest(HttpMethod.Patch, "/api/profile/skins");
            request.Content = new StringContent(body, Encoding.UTF8, "application/json");
            return await SendAsync(request);
        }, L("Skin is on", "Скин надет", "Скін одягнено"));
    }

    /// <summary>
    /// Builds the multipart upload: a PNG part "skin" named skin.png, and skinType. The id field is
    /// added only when given, which SaveEditAsync uses to target an existing saved skin.
    /// </summary>
    private static MultipartFormDataContent SkinForm(byte[] png, bool slim, string id = null)
    {
        var form = new MultipartFormDataContent();
        var content = new ByteArrayContent(png);
        content.Headers.ContentType = new MediaTypeHeaderValue("image/png");
        form.Add(content, "skin", "skin.png");
        form.Add(new StringContent(slim ? "slim" : "classic"), "skinType");
        if (id != null)
        {
            form.Add(new StringContent(id), "id");
        }

        return form;
    }

    /// <summary>
    /// A slim 64x64 skin leaves the outer arm columns (x 54-55, y 20-31) transparent; a classic one fills them.
    /// </summary>
    private static bool LooksSlim(byte[] png)
    {
        try
        {
            using var bitmap = SKBitmap.Decode(png);
            // Only 64-pixel-tall images are examined. A 64x32 image or undecodable bytes give
            // false, and the skin is sent as classic.
            if (bitmap == null || bitmap.Height != 64)
            {
                return false;
            }

            // Checks 2 columns by 12 rows, 24 pixels in all. A single pixel that is not fully
            // transparent means classic.
            for (var x = 54; x <= 55; x++)
            {
                for (var y = 20; y <= 31; y++)
                {
                    if (bitmap.GetPixel(x, y).Alpha != 0)
                    {
                        return false;
                    }
                }
            }

            return true;
        }
        catch
        {
            return false;
        }
    }

    private Task AddSkinAsync(string path)
    {
        return RunAsync(async () =>
        {
            var bytes = await File.ReadAllBytesAsync(path);
            using var request = SiteRequest(HttpMethod.Post, "/api/profile/skins");
            // The model is guessed from the pixels, not taken from the slim or classic selection
            // on the page.
            request.Content = SkinForm(bytes, LooksSlim(bytes));
            return await SendAsync(request);
        }, L("Skin added to My skins", "Скин добавлен в «Мои скины»", "Скін додано до «Мої скіни»"));
    }

    private void OpenEditor(SkinCardItem skin)
    {
        EditingSkin = skin;
        EditPreviewUrl = skin.Url;
        EditIsSlim = skin.IsSlim;
        // The cape choice starts at "none" exactly when the player has no cape, so ApplyCapeAsync
        // sees no change unless the user toggles it.
        EditCapeNone = !HasCape;
        _editTexturePath = null;
        _editCapePath = null;
        this.RaisePropertyChanged(nameof(EditingIsBase));
        this.RaisePropertyChanged(nameof(EditingIsSaved));
        IsEditorOpen = true;
    }

    private async Task<byte[]> EditedTextureAsync()
    {
        // Uses the replacement file when one was picked; otherwise it downloads the card's current
        // texture through the shared client.
        return _editTexturePath != null
            ? await File.ReadAllBytesAsync(_editTexturePath)
            : await HeaderHttpClient.GetByteArrayAsync(EditingSkin.Url);
    }

    /// <summary>
    /// Applies the cape pick of the editor, if it changed.
    /// </summary>
    private async Task<string> ApplyCapeAsync()
    {
        // Case 1: "none" is selected, a cape exists and no new file was picked, so the server is
        // asked to remove the cape.
        if (EditCapeNone && HasCape && _editCapePath == null)
        {
            using var request = SiteRequest(HttpMethod.Patch, "/api/profile/skins");
            request.Content = new StringContent("{\"action\":\"cape-none\"}", Encoding.UTF8, "application/json");
            return await SendAsync(request);
        }

        // Case 2: a new cape file was picked and "none" is not selected, so the file is uploaded
        // to the single-profile endpoint.
        if (!EditCapeNone && _editCapePath != null)
        {
            var form = new MultipartFormDataContent();
            var content = new ByteArrayContent(await File.ReadAllBytesAsync(_editCapePath));
            content.Headers.ContentType = new MediaTypeHeaderValue("image/png");
            form.Add(content, "cape", "cape.png");
            using var request = SiteRequest(HttpMethod.Post, "/api/profile/skin");
            request.Content = form;
            return await SendAsync(request);
        }

        // Any other combination leaves the cape as it is and counts as success.
        return null;
    }

    private async Task CloseEditorAfter(Func<Task<string>> action, string done)
    {
        IsEditorSaving = true;
        try
        {
            // The cape step runs only when the main action returned null. A failed skin request is
            // shown without touching the cape.
            var error = await action() ?? await ApplyCapeAsync();
            if (error == null)
            {
                // The editor closes only on full success. On an error it stays open, so the user
                // can retry with the same picks.
                IsEditorOpen = false;
                ShowSuccess("Success", done);
                await LoadLibraryAsync();
            }
            else
            {
                ShowError("Error", error);
            }
        }
        catch (Exception ex)
        {
            // A texture that cannot be read or downloaded keeps the editor open with the error.
            ShowError("Error", ex.Message);
        }
        finally
        {
            IsEditorSaving = false;
        }
    }

    private Task SaveEditAsync()
    {
        return CloseEditorAfter(async () =>
        {
            var skin = EditingSkin;
            // A picked texture takes precedence. It is sent with the current EditIsSlim, so a type
            // change in the same edit goes along with it.
            if (_editTexturePath != null)
            {
                // A new texture under the selected one replaces it.
                using var request = SiteRequest(HttpMethod.Post, "/api/profile/skins");
                request.Content = SkinForm(await File.ReadAllBytesAsync(_editTexturePath), EditIsSlim, skin.Id);
                return await SendAsync(request);
            }

            // Without a new texture, a request is sent only when the model type differs from the
            // card's.
            if (EditIsSlim != skin.IsSlim)
            {
                using var request = SiteRequest(HttpMethod.Patch, "/api/profile/skins");
                request.Content = new StringContent(
                    JsonSerializer.Serialize(new { action = "type", id = skin.Id, skinType = EditIsSlim ? "slim" : "classic" }),
                    Encoding.UTF8,
                    "application/json");
                return await SendAsync(request);
            }

            // With no texture and no type change, only the cape step in CloseEditorAfter can make
            // a request.
            return null;
        }, L("Skin saved", "Скин сохранён", "Скін збережено"));
    }

    private Task DeleteEditedAsync()
    {
        // The id is escaped into the query string of a DELETE request on the library endpoint.
        return CloseEditorAfter(
            () => SendAsync(SiteRequest(HttpMethod.Delete, "/api/profile/skins?id=" + Uri.EscapeDataString(EditingSkin.Id))),
            L("Skin deleted", "Скин удалён", "Скін видалено"));
    }

    private Task WearEditedAsync()
    {
        // Posts the edited texture to the single-profile skin endpoint instead of the library, so
        // the skin is worn without being saved as a card.
        return CloseEditorAfter(async () =>
        {
            var form = new MultipartFormDataContent();
            var content = new ByteArrayContent(await EditedTextureAsync());
            content.Headers.ContentType = new MediaTypeHeaderValue("image/png");
            form.Add(content, "skin", "skin.png");
            form.Add(new StringContent(EditIsSlim ? "slim" : "classic"), "skinType");
            using var request = SiteRequest(HttpMethod.Post, "/api/profile/skin");
            request.Content = form;
            return await SendAsync(request);
        }, L("Skin is on", "Скин надет", "Скін одягнено"));
    }

    private Task AddEditedToMineAsync()
    {
        return CloseEditorAfter(async () =>
        {
            using var request = SiteRequest(HttpMethod.Post, "/api/profile/skins");
            // Adds the edited texture as a new card. No id is sent, so it counts against the
            // saved-skin limit.
            request.Content = SkinForm(await EditedTextureAsync(), EditIsSlim);
            return await SendAsync(request);
        }, L("Skin added to My skins", "Скин добавлен в «Мои скины»", "Скін додано до «Мої скіни»"));
    }
}
