// Stands in for the client library's data objects (Gml.Dto.*): the backend's answers and requests.
namespace Gml.Dto.Messages
{
    /// <summary>A backend answer: Data on success, else Message; StatusCode is the HTTP status.</summary>
    public class ResponseMessage<T>
    {
        public T? Data { get; set; }
        public string? Message { get; set; }
        public int StatusCode { get; set; }
    }
}

namespace Gml.Dto.Profile
{
    public class ProfileReadDto
    {
        public string Name { get; set; } = string.Empty;
        public string? Description { get; set; }
        public string? GameVersion { get; set; }

        /// <summary>Recommended memory in MB.</summary>
        public int RecommendedRam { get; set; }

        public List<ProfileServerReadDto>? Servers { get; set; }
    }

    public class ProfileServerReadDto
    {
        public string Name { get; set; } = string.Empty;
        public bool IsOnline { get; set; }
        public int Online { get; set; }
        public int MaxOnline { get; set; }
    }

    /// <summary>What the launcher sends to get a profile's files, and what it starts the game with.</summary>
    public class ProfileCreateInfoDto
    {
        public string ProfileName { get; set; } = string.Empty;

        /// <summary>Memory for the game in MB (0: the game's default).</summary>
        public int RamSize { get; set; }

        public string OsType { get; set; } = string.Empty;
        public string OsArchitecture { get; set; } = string.Empty;
        public string UserAccessToken { get; set; } = string.Empty;
        public string UserName { get; set; } = string.Empty;
        public string UserUuid { get; set; } = string.Empty;
        public int WindowWidth { get; set; }
        public int WindowHeight { get; set; }
        public bool IsFullScreen { get; set; }
    }

    public class ProfileReadInfoDto
    {
        public string ProfileName { get; set; } = string.Empty;
        public string? GameVersion { get; set; }
        public List<ProfileFileReadDto> Files { get; set; } = [];
    }

    public class ProfileFileReadDto
    {
        /// <summary>Path relative to the profile's folder, "/"-separated (e.g. "mods/core.jar").</summary>
        public string Path { get; set; } = string.Empty;

        /// <summary>SHA-1 of the content, lower-case hex; the file is fetched as /api/v1/file/{Hash}.</summary>
        public string Hash { get; set; } = string.Empty;

        public long Size { get; set; }
    }
}

namespace Gml.Dto.Mods
{
    public class ModReadDto
    {
        public string Name { get; set; } = string.Empty;
    }
}

namespace Gml.Dto.Player
{
    public class PlayerTextureDto
    {
        public string? FullSkinUrl { get; set; }
    }
}
