// Stands in for the site's skins and capes and the game backend's textures: each player's worn
// skin and cape as PNG, the skin library (saved and base skins) and the uploads.
namespace Server;

public static class SkinEndpoints
{
    public sealed record LibraryAction(string? Action, string? Kind, string? Id, string? SkinType);

    public static void MapSkins(this WebApplication app, State state)
    {
        app.MapGet("/skins/default_skin.png", (HttpContext context) => Api.Png(context, state.DefaultSkin));

        app.MapGet("/skins/base/{id}.png", (string id, HttpContext context) =>
        {
            lock (state)
            {
                return state.BaseSkins.Find(b => b.Id == id) is { } skin ? Api.Png(context, skin.Png) : Api.Error(404, "Скин не найден");
            }
        });

        app.MapGet("/skins/saved/{id}.png", (string id, HttpContext context) =>
        {
            lock (state)
            {
                return state.Accounts.SelectMany(a => a.Saved).FirstOrDefault(s => s.Id == id) is { } skin
                    ? Api.Png(context, skin.Png)
                    : Api.Error(404, "Скин не найден");
            }
        });

        app.MapGet("/api/launcher/skin/{name}", (string name, HttpContext context) =>
        {
            lock (state)
            {
                return state.FindAccount(name) is { } account ? Api.Png(context, account.Skin) : Api.Error(404, "Игрок не найден");
            }
        });

        app.MapGet("/api/launcher/cape/{name}", (string name, HttpContext context) =>
        {
            lock (state)
            {
                return state.FindAccount(name)?.Cape is { } cape ? Api.Png(context, cape) : Api.Error(404, "Плаща нет");
            }
        });

        app.MapGet("/api/v1/textures/{name}", (string name, HttpRequest request) =>
        {
            lock (state)
            {
                return state.FindAccount(name) is { } account
                    ? Results.Ok(new { fullSkinUrl = Api.SkinUrl(request, account.Name) })
                    : Api.Error(404, "Игрок не найден");
            }
        });

        app.MapPost("/api/v1/textures/skin", Upload(state, false));
        app.MapPost("/api/v1/textures/cape", Upload(state, true));

        app.MapGet("/api/profile/skins", (HttpContext context) =>
        {
            lock (state)
            {
                if (state.Authenticate(context) is not { Account: var a })
                {
                    return Api.Unauthorized();
                }

                var name = Uri.EscapeDataString(a.Name);
                return Results.Ok(new
                {
                    limit = a.SkinLimit,
                    worn = a.Worn,
                    username = a.Name,
                    saved = a.Saved.Select(s => new { id = s.Id, url = $"/skins/saved/{s.Id}.png", skinType = s.SkinType }).ToList(),
                    @base = state.BaseSkins.Select(b => new { id = b.Id, url = $"/skins/base/{b.Id}.png", skinType = b.SkinType }).ToList(),
                    current = new { skinUrl = $"/api/launcher/skin/{name}", capeUrl = a.Cape != null ? $"/api/launcher/cape/{name}" : null, skinType = a.SkinType },
                });
            }
        });

        // Adds a skin to "My skins", or with "id" replaces that saved skin's texture.
        app.MapPost("/api/profile/skins", async (HttpContext context) =>
        {
            var form = await Api.Form(context.Request);
            var png = await Api.Bytes(form?.Files.GetFile("skin"));
            lock (state)
            {
                if (state.Authenticate(context) is not { Account: var a })
                {
                    return Api.Unauthorized();
                }

                if (CheckSkin(png) is { } problem)
                {
                    return Api.Error(400, problem);
                }

                var type = Type(form!["skinType"]);
                var id = form["id"].ToString();
                if (id.Length > 0)
                {
                    if (a.Saved.Find(s => s.Id == id) is not { } skin)
                    {
                        return Api.Error(404, "Скин не найден");
                    }

                    (skin.Png, skin.SkinType) = (png!, type);
                    if (a.Worn == "saved:" + id)
                    {
                        (a.Skin, a.SkinType) = (png!, type);
                    }

                    return Results.Ok(new { id });
                }

                if (a.Saved.Count >= a.SkinLimit)
                {
                    return Api.Error(409, $"Достигнут лимит: {a.SkinLimit} скинов");
                }

                var added = new SavedSkin(state.NextId("skin"), png!, type);
                a.Saved.Add(added);
                return Results.Ok(new { id = added.Id });
            }
        });

        app.MapPatch("/api/profile/skins", (LibraryAction body, HttpContext context) =>
        {
            lock (state)
            {
                if (state.Authenticate(context) is not { Account: var a })
                {
                    return Api.Unauthorized();
                }

                var saved = a.Saved.Find(s => s.Id == body.Id);
                switch (body.Action)
                {
                    case "apply" when body.Kind != null:
                        if (state.BaseSkins.Find(b => b.Id == body.Kind) is not { } baseSkin)
                        {
                            return Api.Error(404, "Скин не найден");
                        }

                        (a.Skin, a.SkinType, a.Worn) = (baseSkin.Png, baseSkin.SkinType, "base:" + baseSkin.Id);
                        break;
                    case "apply" or "type" when saved == null:
                        return Api.Error(404, "Скин не найден");
                    case "apply":
                        (a.Skin, a.SkinType, a.Worn) = (saved!.Png, saved.SkinType, "saved:" + saved.Id);
                        break;
                    case "type":
                        saved!.SkinType = Type(body.SkinType);
                        if (a.Worn == "saved:" + saved.Id)
                        {
                            a.SkinType = saved.SkinType;
                        }

                        break;
                    case "cape-none":
                        a.Cape = null;
                        break;
                    default:
                        return Api.Error(400, "Неизвестное действие");
                }

                return Results.Ok(new { worn = a.Worn, skinType = a.SkinType });
            }
        });

        app.MapDelete("/api/profile/skins", (string? id, HttpContext context) =>
        {
            lock (state)
            {
                if (state.Authenticate(context) is not { Account: var a })
                {
                    return Api.Unauthorized();
                }

                if (a.Saved.RemoveAll(s => s.Id == id) == 0)
                {
                    return Api.Error(404, "Скин не найден");
                }

                // The texture stays on the player; only the library mark goes.
                if (a.Worn == "saved:" + id)
                {
                    a.Worn = null;
                }

                return Results.Ok(new { deleted = id });
            }
        });

        // Wears an uploaded skin ("skin" + "skinType"), sets the model ("skinType" alone) or the cape ("cape").
        app.MapPost("/api/profile/skin", async (HttpContext context) =>
        {
            var form = await Api.Form(context.Request);
            var skin = await Api.Bytes(form?.Files.GetFile("skin"));
            var cape = await Api.Bytes(form?.Files.GetFile("cape"));
            var type = form?["skinType"].ToString() ?? "";
            lock (state)
            {
                if (state.Authenticate(context) is not { Account: var a })
                {
                    return Api.Unauthorized();
                }

                if (skin == null && cape == null && type.Length == 0)
                {
                    return Api.Error(400, "Нечего сохранять");
                }

                if (((skin != null ? CheckSkin(skin) : null) ?? (cape != null ? CheckCape(cape) : null)) is { } problem)
                {
                    return Api.Error(400, problem);
                }

                if (skin != null)
                {
                    (a.Skin, a.Worn) = (skin, null);
                }

                if (type.Length > 0)
                {
                    a.SkinType = Type(type);
                }

                a.Cape = cape ?? a.Cape;
                return Results.Ok(new { skinType = a.SkinType, hasCape = a.Cape != null });
            }
        });
    }

    /// <summary>The client library's texture upload: multipart "file", "userName", "skinType".
    /// Typed as Delegate so its IResult is written (a lambda on HttpContext alone would bind as a
    /// RequestDelegate, which drops it).</summary>
    private static Delegate Upload(State state, bool isCape) => async (HttpContext context) =>
    {
        var form = await Api.Form(context.Request);
        var png = await Api.Bytes(form?.Files.GetFile("file"));
        lock (state)
        {
            if (state.Authenticate(context) is not { Account: var a })
            {
                return Api.Unauthorized();
            }

            if (form?["userName"].ToString() is { Length: > 0 } user && !string.Equals(user, a.Name, StringComparison.OrdinalIgnoreCase))
            {
                return Api.Error(403, "Можно менять только свои текстуры");
            }

            if ((isCape ? CheckCape(png) : CheckSkin(png)) is { } problem)
            {
                return Api.Error(400, problem);
            }

            if (isCape)
            {
                a.Cape = png;
            }
            else
            {
                (a.Skin, a.SkinType, a.Worn) = (png!, Type(form!["skinType"]), null);
            }

            return Results.Ok(new { name = a.Name });
        }
    };

    private static string? CheckSkin(byte[]? png) =>
        Png.Size(png) is (64, 64 or 32) ? null : "Скин должен быть PNG 64×64 или 64×32";

    private static string? CheckCape(byte[]? png) =>
        Png.Size(png) is (var w, var h) && w == 2 * h ? null : "Плащ должен быть PNG 64×32";

    private static string Type(string? skinType) => skinType == "slim" ? "slim" : "classic";
}
