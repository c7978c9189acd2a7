// Stands in for the client library's signed-in user and sign-in result (Gml.Client.AuthUser,
// Gml.Client.AuthResult). AuthUser is plain, so it can be stored as JSON and read back.
using Gml.Client.Interfaces;

namespace Gml.Client;

public class AuthUser : ILauncherUser
{
    public string Name { get; set; } = string.Empty;
    public string Uuid { get; set; } = string.Empty;
    public string AccessToken { get; set; } = string.Empty;
    public string TextureUrl { get; set; } = string.Empty;
}

public class AuthResult
{
    /// <summary>The signed-in user; null when the sign-in did not succeed.</summary>
    public AuthUser? User { get; set; }

    /// <summary>The account has a second factor: ask for the code and call Auth again with it.</summary>
    public bool IsTwoFactorRequired { get; set; }

    /// <summary>The server's message when the sign-in did not succeed.</summary>
    public string? Error { get; set; }
}
