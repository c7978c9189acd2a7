// Stands in for the client library's site and backend addresses (Gml.Client.TordezaSite,
// Gml.Client.ApiProcedures). Each reads its environment variable on every use.
namespace Gml.Client;

public static class TordezaSite
{
    /// <summary>The site's base address, without a trailing slash (env TORDEZA_ORIGIN).</summary>
    public static string Origin => Read("TORDEZA_ORIGIN") ?? "https://www.tordeza.example";

    internal static string? Read(string name) =>
        Environment.GetEnvironmentVariable(name) is { Length: > 0 } value ? value.TrimEnd('/') : null;
}

public static class ApiProcedures
{
    /// <summary>The game backend's base address, without a trailing slash (env TORDEZA_API, else the site).</summary>
    public static string OriginBaseUrl => TordezaSite.Read("TORDEZA_API") ?? TordezaSite.Origin;

    /// <summary>The download mirror the user chose ("auto", "spb", "pl", "origin"). Only the origin
    /// exists here, so files always come from <see cref="OriginBaseUrl"/>.</summary>
    public static string? PreferredMirror { get; set; }
}
