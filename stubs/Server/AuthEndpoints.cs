// Stands in for the game backend's sign-in: password and second factor, the session check and
// sign-out, and Discord sign-in (the browser page on the site and the launcher's polling).
namespace Server;

public static class AuthEndpoints
{
    public sealed record SignInBody(string? Login, string? Password, string? TwoFactorCode);

    public static void MapAuth(this WebApplication app, State state)
    {
        app.MapGet("/api/v1/health", () => Results.Ok(new { status = "ok" }));

        app.MapPost("/api/v1/auth/signin", (SignInBody body, HttpContext context) =>
        {
            lock (state)
            {
                var account = state.FindAccount(body.Login);
                if (account?.Password == null || account.Password != body.Password)
                {
                    return Api.Error(401, "Неверный логин или пароль");
                }

                if (account.TwoFactorCode != null && body.TwoFactorCode?.Trim() != account.TwoFactorCode)
                {
                    var message = string.IsNullOrWhiteSpace(body.TwoFactorCode) ? "Введите код подтверждения" : "Неверный код подтверждения";
                    return Results.Json(new { message, error = message, twoFactorRequired = true }, statusCode: 401);
                }

                return Api.User(state.SignIn(account, context), context.Request);
            }
        });

        app.MapGet("/api/v1/auth/session", (HttpContext context) =>
        {
            lock (state)
            {
                return state.Authenticate(context) is { } session ? Api.User(session, context.Request) : Api.Unauthorized();
            }
        });

        app.MapPost("/api/v1/auth/signout", (HttpContext context) =>
        {
            lock (state)
            {
                if (state.Authenticate(context) is not { } session)
                {
                    return Api.Unauthorized();
                }

                state.End(session, "logout", context);
                return Results.Ok(new { signedOut = true });
            }
        });

        // The browser page: the stand-in signs the state in as the seeded Discord account.
        app.MapGet("/auth/discord", (HttpRequest request) =>
        {
            var key = request.Query["state"].ToString();
            if (key.Length == 0)
            {
                return Api.Page("Вход через Discord", "Не указан параметр state.");
            }

            lock (state)
            {
                var account = state.FindAccount("discord_user")!;
                state.DiscordStates[key] = account;
                return Api.Page("Вход через Discord", $"Вы вошли как {account.Name}. Вернитесь в лаунчер.");
            }
        });

        // Polled by the launcher: 202 while the browser has not finished, then the user once.
        app.MapGet("/api/v1/auth/discord/{key}", (string key, HttpContext context) =>
        {
            lock (state)
            {
                return state.DiscordStates.Remove(key, out var account)
                    ? Api.User(state.SignIn(account, context), context.Request)
                    : Results.Json(new { message = "Ожидаем вход в браузере" }, statusCode: 202);
            }
        });
    }
}
