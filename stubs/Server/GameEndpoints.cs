// Stands in for the game backend's profiles: the profile list with its servers, a profile's file
// list, its optional mods, and the files themselves by SHA-1.
namespace Server;

public static class GameEndpoints
{
    public sealed record InfoBody(string? ProfileName);

    public static void MapGame(this WebApplication app, State state)
    {
        app.MapGet("/api/v1/profiles", (HttpContext context) =>
        {
            lock (state)
            {
                return state.Authenticate(context) == null ? Api.Unauthorized() : Results.Ok(state.Profiles);
            }
        });

        app.MapPost("/api/v1/profiles/info", (InfoBody body, HttpContext context) =>
        {
            lock (state)
            {
                if (state.Authenticate(context) == null)
                {
                    return Api.Unauthorized();
                }

                return Find(state, body.ProfileName) is { } profile
                    ? Results.Ok(new { profileName = profile.Name, gameVersion = profile.GameVersion, files = profile.Files })
                    : Api.Error(404, $"Профиль {body.ProfileName} не найден");
            }
        });

        app.MapGet("/api/v1/profiles/{name}/mods/optional", (string name, HttpContext context) =>
        {
            lock (state)
            {
                if (state.Authenticate(context) == null)
                {
                    return Api.Unauthorized();
                }

                return Find(state, name) is { } profile
                    ? Results.Ok(profile.OptionalMods.Select(mod => new { name = mod }).ToList())
                    : Api.Error(404, $"Профиль {name} не найден");
            }
        });

        // GET and HEAD: HEAD answers the same headers without the body.
        app.MapMethods("/api/v1/file/{sha1}", ["GET", "HEAD"], (string sha1) =>
        {
            lock (state)
            {
                return state.Files.TryGetValue(sha1.ToLowerInvariant(), out var bytes)
                    ? Results.Bytes(bytes, "application/octet-stream")
                    : Api.Error(404, "Файл не найден");
            }
        });
    }

    private static GameProfile? Find(State state, string? name) =>
        state.Profiles.FirstOrDefault(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase));
}
