// Stands in for the site's account pages and APIs: the launcher profile (name, balance, skin
// model), the account's signed-in sessions and their events, the proxy list, the pages the
// launcher opens in a browser, and the test-only balance switch (billing stays a stand-in).
namespace Server;

public static class AccountEndpoints
{
    public static void MapAccount(this WebApplication app, State state)
    {
        app.MapGet("/api/launcher/profile", (HttpContext context) =>
        {
            lock (state)
            {
                if (state.Authenticate(context) is not { Account: var a })
                {
                    return Api.Unauthorized();
                }

                return Results.Ok(new { name = a.Name, uuid = a.Uuid, balance = a.Balance, skinType = a.SkinType, skinLimit = a.SkinLimit });
            }
        });

        app.MapGet("/api/profile/sessions", (HttpContext context) =>
        {
            lock (state)
            {
                if (state.Authenticate(context) is not { } current)
                {
                    return Api.Unauthorized();
                }

                return Results.Ok(new
                {
                    sessions = state.Sessions.Where(s => s.Account == current.Account).Select(s => new
                    {
                        id = s.Id,
                        isCurrent = s == current,
                        kind = s.Kind,
                        userAgent = s.UserAgent,
                        lastSeenAt = s.LastSeenAt,
                        ipAddress = s.IpAddress,
                    }).ToList(),
                    events = state.Events.Where(e => e.Account == current.Account).Reverse().Take(50)
                        .Select(e => new { type = e.Type, createdAt = e.CreatedAt, ipAddress = e.IpAddress }).ToList(),
                });
            }
        });

        // {id} is a session id, or "all": every session of the account but this one.
        app.MapDelete("/api/profile/sessions/{id}", (string id, HttpContext context) =>
        {
            lock (state)
            {
                if (state.Authenticate(context) is not { } current)
                {
                    return Api.Unauthorized();
                }

                var ended = state.Sessions.Where(s => s.Account == current.Account && (id == "all" ? s != current : s.Id == id)).ToList();
                if (id != "all" && ended.Count == 0)
                {
                    return Api.Error(404, "Сеанс не найден");
                }

                ended.ForEach(s => state.End(s, "session_revoked", context));
                return Results.Ok(new { currentRevoked = ended.Contains(current), revoked = ended.Count });
            }
        });

        app.MapGet("/api/launcher/proxies", () =>
        {
            lock (state)
            {
                return Results.Ok(new { servers = state.Proxies.Select(p => new { ip = p.Ip, name = p.Name }).ToList() });
            }
        });

        app.MapGet("/", () => Api.Page("Tordeza", "Сайт проекта (заглушка)."));
        app.MapGet("/auth", (string? tab) => Api.Page("Tordeza", tab == "register" ? "Регистрация (заглушка)." : "Восстановление пароля (заглушка)."));
        app.MapGet("/store", () => Api.Page("Магазин Spark", "Пополнение баланса здесь не работает: оплата — заглушка."));

        // Test-only: sets an account's Spark balance.
        app.MapPost("/test/balance/{name}", (string name, int value) =>
        {
            lock (state)
            {
                if (state.FindAccount(name) is not { } account)
                {
                    return Api.Error(404, "Игрок не найден");
                }

                account.Balance = value;
                return Results.Ok(new { name = account.Name, balance = account.Balance });
            }
        });
    }
}
