// Stands in for the site (TordezaSite.Origin) and the game backend (ApiProcedures.OriginBaseUrl):
// one minimal-API program over the seeded in-memory State, bound to the address --urls names.
// Run: dotnet run --project stubs/Server -- --urls http://127.0.0.1:5080
//  or: dotnet stubs/Server/bin/Debug/net10.0/Server.dll --urls http://127.0.0.1:<port>
namespace Server;

public static class ServerApp
{
    public static void Main(string[] args) => Build(args).Run();

    /// <summary>The configured app with every path mapped, not yet started.</summary>
    public static WebApplication Build(string[] args)
    {
        var app = WebApplication.CreateBuilder(args).Build();
        var state = new State();
        app.MapAuth(state);
        app.MapAccount(state);
        app.MapGame(state);
        app.MapSkins(state);
        app.MapFriends(state);
        app.MapModrinth(state);
        return app;
    }
}

/// <summary>Answers shared by the endpoint files.</summary>
public static class Api
{
    /// <summary>The address the request came to, e.g. http://127.0.0.1:5080.</summary>
    public static string Base(HttpRequest request) => $"{request.Scheme}://{request.Host}{request.PathBase}";

    public static string SkinUrl(HttpRequest request, string name) => $"{Base(request)}/api/launcher/skin/{Uri.EscapeDataString(name)}";

    /// <summary>Error body: the client library reads "message", the site's callers read "error".</summary>
    public static IResult Error(int status, string text) => Results.Json(new { message = text, error = text }, statusCode: status);

    public static IResult Unauthorized() => Error(401, "Сеанс не найден, войдите снова");

    /// <summary>The signed-in user as the client library reads it.</summary>
    public static IResult User(Session session, HttpRequest request) => Results.Ok(new
    {
        name = session.Account.Name,
        uuid = session.Account.Uuid,
        accessToken = session.Token,
        textureUrl = SkinUrl(request, session.Account.Name),
    });

    /// <summary>PNG bytes that the skin viewer's page may load from another origin.</summary>
    public static IResult Png(HttpContext context, byte[] png)
    {
        context.Response.Headers.AccessControlAllowOrigin = "*";
        context.Response.Headers.CacheControl = "no-store";
        return Results.Bytes(png, "image/png");
    }

    public static IResult Page(string title, string text) => Results.Content(
        $"<!doctype html><html lang=\"ru\"><meta charset=\"utf-8\"><title>{title}</title><body><h1>{title}</h1><p>{System.Net.WebUtility.HtmlEncode(text)}</p></body></html>",
        "text/html; charset=utf-8");

    /// <summary>The multipart form of a request, or null when it is not one.</summary>
    public static async Task<IFormCollection?> Form(HttpRequest request) =>
        request.HasFormContentType ? await request.ReadFormAsync() : null;

    public static async Task<byte[]?> Bytes(IFormFile? file)
    {
        if (file == null)
        {
            return null;
        }

        using var memory = new MemoryStream();
        await file.CopyToAsync(memory);
        return memory.ToArray();
    }
}
