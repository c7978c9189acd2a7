// Stands in for the client library's interfaces (Gml.Client.Interfaces): the signed-in user and
// the client manager that talks to the game backend, keeps the installation folder and starts the game.
using System.Diagnostics;
using Gml.Dto.Messages;
using Gml.Dto.Mods;
using Gml.Dto.Player;
using Gml.Dto.Profile;

namespace Gml.Client.Interfaces;

public interface ILauncherUser
{
    string Name { get; }
    string Uuid { get; }
    string AccessToken { get; }
    string TextureUrl { get; }
}

public interface IGmlClientManager
{
    string InstallationDirectory { get; }
    void ChangeInstallationFolder(string folder);

    Task<bool> IsServerAvailable(CancellationToken ct = default);
    Task<AuthResult> Auth(string login, string password, string? twoFactorCode = null, CancellationToken ct = default);
    Task<AuthUser?> CheckSession(ILauncherUser user, CancellationToken ct = default);
    Task<AuthResult> AuthWithDiscord(Action<string> openBrowser, CancellationToken ct = default);
    Task SignOut(ILauncherUser user);

    Task<ResponseMessage<List<ProfileReadDto>>> GetProfiles(string accessToken);
    Task<ResponseMessage<ProfileReadInfoDto>> GetProfileInfo(ProfileCreateInfoDto info);
    Task<ResponseMessage<List<ModReadDto>>> GetOptionalMods(string profileName, string accessToken);
    Task<int> DownloadProfileFiles(ProfileReadInfoDto info, IProgress<double>? progress = null, CancellationToken ct = default);
    Process StartGame(ProfileCreateInfoDto info);
    Task<int> RepairClientAsync();

    Task<PlayerTextureDto?> GetTexturesByName(string userName);
    Task UploadSkinAsync(string filePath, string accessToken, string userName, string skinType);
    Task UploadCapeAsync(string filePath, string accessToken, string userName);
}
