// Stands in for the Modrinth API (api.modrinth.com, under /modrinth here) as the mods page calls
// it: search with facets, a project's versions, and the mod jars and icons they name.
using System.Text.Json;

namespace Server;

public static class ModrinthEndpoints
{
    public static void MapModrinth(this WebApplication app, State state)
    {
        var modrinth = app.MapGroup("/modrinth");

        // Hits hold a query word in the slug, title or description, most words first. Facets are
        // [["key:value", …], …]: values in a group are ORed, groups ANDed.
        modrinth.MapGet("/v2/search", (string? query, string? facets, int? limit, int? offset, HttpRequest request) =>
        {
            string[][] groups;
            try
            {
                groups = string.IsNullOrEmpty(facets) ? [] : JsonSerializer.Deserialize<string[][]>(facets) ?? [];
            }
            catch (JsonException)
            {
                return Results.Json(new { error = "invalid_input", description = "Invalid facets" }, statusCode: 400);
            }

            var words = (query ?? "").Split(' ', StringSplitOptions.RemoveEmptyEntries);
            int Score(ModProject m) => words.Count(w => $"{m.Slug} {m.Title} {m.Description}".Contains(w, StringComparison.OrdinalIgnoreCase));
            var hits = state.Mods
                .Where(m => (words.Length == 0 || Score(m) > 0) && groups.All(g => g.Any(Facets(m).Contains)))
                .OrderByDescending(Score).ThenByDescending(m => m.Downloads)
                .ToList();
            var root = Api.Base(request) + "/modrinth";
            return Results.Ok(new
            {
                hits = hits.Skip(offset ?? 0).Take(Math.Clamp(limit ?? 10, 0, 100)).Select(m => new
                {
                    project_id = m.Slug,
                    project_type = "mod",
                    slug = m.Slug,
                    title = m.Title,
                    description = m.Description,
                    icon_url = $"{root}/icons/{m.Slug}.png",
                    downloads = m.Downloads,
                    date_modified = m.DateModified,
                    client_side = m.ClientSide,
                    server_side = m.ServerSide,
                    versions = m.Versions.Select(v => v.GameVersion).ToList(),
                }).ToList(),
                offset = offset ?? 0,
                limit = limit ?? 10,
                total_hits = hits.Count,
            });
        });

        modrinth.MapGet("/v2/project/{slug}/version", (string slug, HttpRequest request) =>
        {
            var root = Api.Base(request) + "/modrinth";
            return state.Mods.Find(m => m.Slug == slug) is { } mod
                ? Results.Ok(mod.Versions.Select(v => new
                {
                    id = $"{mod.Slug}-{v.Number}-{v.GameVersion}",
                    project_id = mod.Slug,
                    version_number = v.Number,
                    game_versions = new[] { v.GameVersion },
                    loaders = new[] { "fabric" },
                    files = new[] { new { url = $"{root}/files/{v.FileName}", filename = v.FileName, primary = true, size = v.Size, hashes = new { sha1 = v.Sha1 } } },
                }).ToList())
                : Results.Json(new { error = "not_found", description = "the requested route does not exist" }, statusCode: 404);
        });

        modrinth.MapGet("/files/{fileName}", (string fileName) =>
            state.Mods.SelectMany(m => m.Versions).FirstOrDefault(v => v.FileName == fileName) is { } version
                ? Results.Bytes(state.Files[version.Sha1], "application/java-archive", fileName)
                : Results.NotFound());

        modrinth.MapGet("/icons/{slug}.png", (string slug, HttpContext context) =>
            state.Mods.Find(m => m.Slug == slug) is { } mod ? Api.Png(context, Png.Icon(mod.Colour)) : Results.NotFound());
    }

    private static IEnumerable<string> Facets(ModProject mod) =>
        new[] { "project_type:mod", $"client_side:{mod.ClientSide}", $"server_side:{mod.ServerSide}", "categories:fabric" }
            .Concat(mod.Versions.Select(v => $"versions:{v.GameVersion}"));
}
