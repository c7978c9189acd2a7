// Stands in for the client library's manager (Gml.Client.GmlClientManager): sign-in, profiles,
// files and textures over HTTP against the game backend (ApiProcedures.OriginBaseUrl), the
// installation folder on disk, and starting the game (the stubs/Game program).
using System.Diagnostics;
using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Security.Cryptography;
using System.Text.Json;
using Gml.Client.Helpers;
using Gml.Client.Interfaces;
using Gml.Dto.Messages;
using Gml.Dto.Mods;
using Gml.Dto.Player;
using Gml.Dto.Profile;

namespace Gml.Client;

public class GmlClientManager(string? installationDirectory = null) : IGmlClientManager
{
    private static readonly JsonSerializerOptions Json = JsonSerializerOptions.Web;

    // Files and folders under "game data" that hold the player's own things; repair keeps them.
    private static readonly string[] KeptFolders = ["screenshots", "saves", "config"];

    private static readonly string[] Configurations =
#if DEBUG
        ["Debug", "Release"];
#else
        ["Release", "Debug"];
#endif

    private readonly HttpClient _http = LauncherHttpProxy.CreateHttpClient();

    // Started games stay referenced so that their standard input stays open while they run.
    private readonly List<Process> _games = [];

    public string InstallationDirectory { get; private set; } = Path.GetFullPath(installationDirectory
        ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.Create), "Tordeza"));

    public void ChangeInstallationFolder(string folder)
    {
        InstallationDirectory = Path.GetFullPath(folder);
        Directory.CreateDirectory(InstallationDirectory);
    }

    public async Task<bool> IsServerAvailable(CancellationToken ct = default)
    {
        try
        {
            using var cts = CancellationTokenSource.CreateLinkedTokenSource(ct);
            cts.CancelAfter(TimeSpan.FromSeconds(5));
            using var response = await _http.GetAsync(Api("/api/v1/health"), cts.Token);
            return response.IsSuccessStatusCode;
        }
        catch (Exception) when (!ct.IsCancellationRequested)
        {
            return false;
        }
    }

    public async Task<AuthResult> Auth(string login, string password, string? twoFactorCode = null, CancellationToken ct = default)
    {
        using var response = await _http.PostAsJsonAsync(Api("/api/v1/auth/signin"), new { login, password, twoFactorCode }, Json, ct);
        return await ReadAuth(response, ct);
    }

    public async Task<AuthUser?> CheckSession(ILauncherUser user, CancellationToken ct = default)
    {
        using var response = await _http.SendAsync(Request(HttpMethod.Get, "/api/v1/auth/session", user.AccessToken), ct);
        return response.IsSuccessStatusCode ? await response.Content.ReadFromJsonAsync<AuthUser>(Json, ct) : null;
    }

    public async Task<AuthResult> AuthWithDiscord(Action<string> openBrowser, CancellationToken ct = default)
    {
        var state = Convert.ToHexStringLower(RandomNumberGenerator.GetBytes(16));
        openBrowser($"{TordezaSite.Origin}/auth/discord?state={state}");
        while (true)
        {
            using var response = await _http.GetAsync(Api($"/api/v1/auth/discord/{state}"), ct);
            if (response.StatusCode is HttpStatusCode.OK or HttpStatusCode.Unauthorized or HttpStatusCode.Forbidden or HttpStatusCode.Gone)
            {
                return await ReadAuth(response, ct);
            }

            // Any other answer (202, 204, 404) means the browser has not finished yet.
            await Task.Delay(TimeSpan.FromSeconds(1), ct);
        }
    }

    public async Task SignOut(ILauncherUser user)
    {
        using var response = await _http.SendAsync(Request(HttpMethod.Post, "/api/v1/auth/signout", user.AccessToken));
    }

    public Task<ResponseMessage<List<ProfileReadDto>>> GetProfiles(string accessToken) =>
        Send<List<ProfileReadDto>>(Request(HttpMethod.Get, "/api/v1/profiles", accessToken));

    public async Task<ResponseMessage<ProfileReadInfoDto>> GetProfileInfo(ProfileCreateInfoDto info)
    {
        var request = Request(HttpMethod.Post, "/api/v1/profiles/info", info.UserAccessToken);
        request.Content = JsonContent.Create(info, options: Json);
        var response = await Send<ProfileReadInfoDto>(request);
        if (response.Data is { ProfileName.Length: 0 } data)
        {
            data.ProfileName = info.ProfileName;
        }

        return response;
    }

    public Task<ResponseMessage<List<ModReadDto>>> GetOptionalMods(string profileName, string accessToken) =>
        Send<List<ModReadDto>>(Request(HttpMethod.Get, $"/api/v1/profiles/{Uri.EscapeDataString(profileName)}/mods/optional", accessToken));

    /// <summary>Fetches each listed file that is missing or whose SHA-1 differs into
    /// InstallationDirectory/game data/{ProfileName}/{Path}. Reports 0..100 after each file; returns
    /// the count of files downloaded.</summary>
    public async Task<int> DownloadProfileFiles(ProfileReadInfoDto info, IProgress<double>? progress = null, CancellationToken ct = default)
    {
        var gameDirectory = GameDirectory(info.ProfileName);
        var downloaded = 0;
        for (var i = 0; i < info.Files.Count; i++)
        {
            var file = info.Files[i];
            var target = Path.GetFullPath(Path.Combine(gameDirectory, file.Path));
            if (!target.StartsWith(gameDirectory + Path.DirectorySeparatorChar, StringComparison.Ordinal))
            {
                throw new InvalidDataException($"The file path leaves the profile folder: {file.Path}");
            }

            if (!File.Exists(target) || !string.Equals(await Sha1(target, ct), file.Hash, StringComparison.OrdinalIgnoreCase))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(target)!);
                var part = target + ".part";
                using (var response = await _http.GetAsync(Api($"/api/v1/file/{file.Hash}"), HttpCompletionOption.ResponseHeadersRead, ct))
                {
                    response.EnsureSuccessStatusCode();
                    await using var output = File.Create(part);
                    await response.Content.CopyToAsync(output, ct);
                }

                if (!string.Equals(await Sha1(part, ct), file.Hash, StringComparison.OrdinalIgnoreCase))
                {
                    File.Delete(part);
                    throw new InvalidDataException($"The downloaded file does not match its hash: {file.Path}");
                }

                File.Move(part, target, true);
                downloaded++;
            }

            progress?.Report((i + 1) * 100d / info.Files.Count);
        }

        if (info.Files.Count == 0)
        {
            progress?.Report(100);
        }

        return downloaded;
    }

    /// <summary>Starts the game stand-in in the profile's folder. Its standard input and output are
    /// redirected; the game runs until its input is closed or it is killed.</summary>
    public Process StartGame(ProfileCreateInfoDto info)
    {
        var game = FindGame() ?? throw new FileNotFoundException("The game was not found: build stubs/Game or set TORDEZA_GAME.");
        var gameDirectory = GameDirectory(info.ProfileName);
        Directory.CreateDirectory(gameDirectory);
        var start = new ProcessStartInfo
        {
            FileName = game,
            WorkingDirectory = gameDirectory,
            UseShellExecute = false,
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
        };
        if (game.EndsWith(".dll", StringComparison.OrdinalIgnoreCase))
        {
            start.FileName = Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") is { Length: > 0 } host ? host : "dotnet";
            start.ArgumentList.Add(game);
        }

        if (info.RamSize > 0)
        {
            start.ArgumentList.Add($"-Xmx{info.RamSize}M");
        }

        foreach (var argument in new[]
                 {
                     "--username", info.UserName, "--uuid", info.UserUuid, "--accessToken", info.UserAccessToken,
                     "--profile", info.ProfileName, "--gameDir", gameDirectory,
                 })
        {
            start.ArgumentList.Add(argument);
        }

        if (info.WindowWidth > 0 && info.WindowHeight > 0)
        {
            start.ArgumentList.Add("--width");
            start.ArgumentList.Add(info.WindowWidth.ToString());
            start.ArgumentList.Add("--height");
            start.ArgumentList.Add(info.WindowHeight.ToString());
        }

        if (info.IsFullScreen)
        {
            start.ArgumentList.Add("--fullscreen");
        }

        var process = Process.Start(start)!;
        lock (_games)
        {
            _games.RemoveAll(p => p.HasExited);
            _games.Add(process);
        }

        return process;
    }

    /// <summary>Deletes the downloaded game files and caches (game data, native-cache) but keeps
    /// screenshots, saves, config, options*.txt, servers.dat and the player's client_mod_* jars.
    /// The next download fetches the game files again. Returns the count of deleted files.</summary>
    public Task<int> RepairClientAsync() => Task.Run(() =>
    {
        var removed = 0;
        foreach (var root in new[] { Path.Combine(InstallationDirectory, "game data"), Path.Combine(InstallationDirectory, "native-cache") })
        {
            if (!Directory.Exists(root))
            {
                continue;
            }

            foreach (var file in Directory.EnumerateFiles(root, "*", SearchOption.AllDirectories).ToList())
            {
                var parts = Path.GetRelativePath(root, file).Split(Path.DirectorySeparatorChar);
                var name = parts[^1];
                if (parts.Any(KeptFolders.Contains) || name == "servers.dat" || name.StartsWith("client_mod_")
                    || (name.StartsWith("options") && name.EndsWith(".txt")))
                {
                    continue;
                }

                File.Delete(file);
                removed++;
            }
        }

        return removed;
    });

    public async Task<PlayerTextureDto?> GetTexturesByName(string userName)
    {
        using var response = await _http.GetAsync(Api($"/api/v1/textures/{Uri.EscapeDataString(userName)}"));
        return response.IsSuccessStatusCode ? await response.Content.ReadFromJsonAsync<PlayerTextureDto>(Json) : null;
    }

    public Task UploadSkinAsync(string filePath, string accessToken, string userName, string skinType) =>
        Upload("/api/v1/textures/skin", filePath, accessToken, userName, skinType);

    public Task UploadCapeAsync(string filePath, string accessToken, string userName) =>
        Upload("/api/v1/textures/cape", filePath, accessToken, userName, null);

    private async Task Upload(string path, string filePath, string accessToken, string userName, string? skinType)
    {
        var image = new ByteArrayContent(await File.ReadAllBytesAsync(filePath));
        image.Headers.ContentType = new MediaTypeHeaderValue("image/png");
        var form = new MultipartFormDataContent { { image, "file", Path.GetFileName(filePath) }, { new StringContent(userName), "userName" } };
        if (skinType != null)
        {
            form.Add(new StringContent(skinType), "skinType");
        }

        var request = Request(HttpMethod.Post, path, accessToken);
        request.Content = form;
        var response = await Send<JsonElement>(request);
        if (response.StatusCode is < 200 or >= 300)
        {
            throw new HttpRequestException(response.Message ?? $"HTTP {response.StatusCode}");
        }
    }

    private string GameDirectory(string profileName) => Path.Combine(InstallationDirectory, "game data", profileName);

    private static string Api(string path) => ApiProcedures.OriginBaseUrl + path;

    private static HttpRequestMessage Request(HttpMethod method, string path, string accessToken)
    {
        var request = new HttpRequestMessage(method, Api(path));
        request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
        return request;
    }

    private async Task<ResponseMessage<T>> Send<T>(HttpRequestMessage request)
    {
        using (request)
        using (var response = await _http.SendAsync(request))
        {
            var result = new ResponseMessage<T> { StatusCode = (int)response.StatusCode };
            if (response.IsSuccessStatusCode)
            {
                var text = await response.Content.ReadAsStringAsync();
                result.Data = text.Length == 0 ? default : JsonSerializer.Deserialize<T>(text, Json);
            }
            else
            {
                result.Message = (await ReadError(response)).Message ?? response.ReasonPhrase;
            }

            return result;
        }
    }

    private static async Task<AuthResult> ReadAuth(HttpResponseMessage response, CancellationToken ct)
    {
        if (response.IsSuccessStatusCode)
        {
            return new AuthResult { User = await response.Content.ReadFromJsonAsync<AuthUser>(Json, ct) };
        }

        var error = await ReadError(response, ct);
        return new AuthResult { Error = error.Message ?? response.ReasonPhrase, IsTwoFactorRequired = error.TwoFactorRequired };
    }

    private static async Task<ErrorBody> ReadError(HttpResponseMessage response, CancellationToken ct = default)
    {
        try
        {
            return await response.Content.ReadFromJsonAsync<ErrorBody>(Json, ct) ?? new ErrorBody();
        }
        catch (Exception e) when (e is JsonException or NotSupportedException)
        {
            return new ErrorBody();
        }
    }

    private static async Task<string> Sha1(string path, CancellationToken ct)
    {
        await using var stream = File.OpenRead(path);
        return Convert.ToHexStringLower(await SHA1.HashDataAsync(stream, ct));
    }

    private static string? FindGame()
    {
        if (Environment.GetEnvironmentVariable("TORDEZA_GAME") is { Length: > 0 } configured)
        {
            return File.Exists(configured) ? configured : null;
        }

        var beside = Path.Combine(AppContext.BaseDirectory, "Game.dll");
        if (File.Exists(beside))
        {
            return beside;
        }

        for (var directory = new DirectoryInfo(AppContext.BaseDirectory); directory != null; directory = directory.Parent)
        {
            foreach (var configuration in Configurations)
            {
                var path = Path.Combine(directory.FullName, "stubs", "Game", "bin", configuration, "net10.0", "Game.dll");
                if (File.Exists(path))
                {
                    return path;
                }
            }
        }

        return null;
    }

    private sealed class ErrorBody
    {
        public string? Message { get; set; }
        public bool TwoFactorRequired { get; set; }
    }
}
