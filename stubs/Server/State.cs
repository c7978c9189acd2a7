// Stands in for the site's and the game backend's data: accounts, sign-in sessions and their
// events, game profiles and their files, skins and capes, friendships, invites and presence, and
// a small Modrinth catalogue. All in memory; each start of the server begins from this seed:
//
//   account        password    second factor   Spark balance   what it is for
//   player         player123   —               150             plain sign-in
//   guard          guard123    code 246810     0               sign-in with a second factor
//   friend         friend123   —               40              a third account to befriend
//   discord_user   —           —               0               signed in by the Discord stand-in
//                                                              ({Origin}/auth/discord?state=S)
//   Every account: skin limit 5, wears its own generated default skin (classic), no cape, no
//   saved skins, no friendships, requests or invites (tests create them). The balance changes only
//   through POST /test/balance/{name}?value=N.
//
//   Game profiles (files are generated here; each is served by its SHA-1 at /api/v1/file/{sha1}):
//   Military    1.20.1, 4096 MB; servers "Military #1" online 12/100, "Military #2" offline 0/100;
//               files mods/core.jar, mods/military-arsenal.jar, mods/minimap.jar, config/options.txt;
//               optional mod: minimap
//   Industrial  1.20.1, 6144 MB; server "Industrial" online 5/50;
//               files mods/core.jar, mods/industrial-machines.jar, mods/jei.jar, config/options.txt;
//               optional mod: jei
//   Base skins: steve (classic), alex (slim). No download proxies.
//   Modrinth catalogue: sodium, lithium, iris, modmenu, appleskin (client mods), ledger (server
//   only) and xray-ultimate (a cheat the launcher filters out); each has versions for 1.20.1 and
//   1.19.2 with one jar each.
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Serialization;

namespace Server;

public sealed class Account(string id, string name, string? password, uint shirt)
{
    public string Id { get; } = id;
    public string Name { get; } = name;
    public string? Password { get; } = password;
    public string? TwoFactorCode { get; init; }
    public string Uuid { get; } = new Guid(MD5.HashData(Encoding.UTF8.GetBytes("OfflinePlayer:" + name))).ToString();
    public int Balance { get; set; }
    public int SkinLimit { get; } = 5;
    public byte[] Skin { get; set; } = Png.Skin(shirt, 0x2B2F77FF, 0x3B2613FF, false);
    public string SkinType { get; set; } = "classic";

    /// <summary>The library entry worn, "base:{id}" or "saved:{id}"; null after an upload.</summary>
    public string? Worn { get; set; }

    public byte[]? Cape { get; set; }
    public List<SavedSkin> Saved { get; } = [];
    public HashSet<string> KnownDevices { get; } = [];

    /// <summary>Presence: the last friends heartbeat and the profile it named.</summary>
    public DateTime? LastHeartbeat { get; set; }

    public string? HeartbeatProfile { get; set; }
    public bool IsOnline => LastHeartbeat > DateTime.UtcNow.AddSeconds(-30);
}

public sealed class SavedSkin(string id, byte[] png, string skinType)
{
    public string Id { get; } = id;
    public byte[] Png { get; set; } = png;
    public string SkinType { get; set; } = skinType;
}

public sealed record BaseSkin(string Id, byte[] Png, string SkinType);

public sealed class Session(Account account, string? userAgent, string? ipAddress)
{
    public string Id { get; } = Convert.ToHexStringLower(RandomNumberGenerator.GetBytes(8));
    public string Token { get; } = Convert.ToHexStringLower(RandomNumberGenerator.GetBytes(32));
    public Account Account { get; } = account;
    public string Kind => "launcher";
    public string? UserAgent { get; set; } = userAgent;
    public string? IpAddress { get; set; } = ipAddress;
    public DateTime LastSeenAt { get; set; } = DateTime.UtcNow;
}

public sealed record AccountEvent(Account Account, string Type, DateTime CreatedAt, string? IpAddress);

public sealed record GameServer(string Name, bool IsOnline, int Online, int MaxOnline);

public sealed record ProfileFile(string Path, string Hash, long Size);

public sealed class GameProfile(string name, string description, int recommendedRam, params GameServer[] servers)
{
    public string Name { get; } = name;
    public string Description { get; } = description;
    public string GameVersion { get; } = "1.20.1";
    public int RecommendedRam { get; } = recommendedRam;
    public GameServer[] Servers { get; } = servers;
    [JsonIgnore] public List<ProfileFile> Files { get; } = [];
    [JsonIgnore] public List<string> OptionalMods { get; } = [];
}

public sealed class Friendship(string id, Account from, Account to)
{
    public string Id { get; } = id;
    public Account From { get; } = from;
    public Account To { get; } = to;
    public bool Accepted { get; set; }
    public DateTime CreatedAt { get; } = DateTime.UtcNow;
    public Account Other(Account me) => From == me ? To : From;
}

public sealed record Invite(string Id, Account From, Account To, string ProfileName);

public sealed record ModVersion(string Number, string GameVersion, string FileName, string Sha1, int Size);

public sealed record ModProject(string Slug, string Title, string Description, long Downloads, string ClientSide, string ServerSide, uint Colour)
{
    public DateTime DateModified { get; } = new(2024, 6, 1, 12, 0, 0, DateTimeKind.Utc);
    public List<ModVersion> Versions { get; } = [];
}

/// <summary>All the server's data. Endpoints lock the instance while they read or change it.</summary>
public sealed class State
{
    private int _nextId;

    public List<Account> Accounts { get; } = [];
    public List<Session> Sessions { get; } = [];
    public List<AccountEvent> Events { get; } = [];

    /// <summary>Discord sign-ins finished in the browser and not yet collected: state → account.</summary>
    public Dictionary<string, Account> DiscordStates { get; } = [];

    public List<GameProfile> Profiles { get; } = [];

    /// <summary>Every downloadable file by its SHA-1 (profile files and mod jars).</summary>
    public Dictionary<string, byte[]> Files { get; } = [];

    public List<BaseSkin> BaseSkins { get; } =
    [
        new("steve", Png.Skin(0x00A8A8FF, 0x2B2F77FF, 0x3B2613FF, false), "classic"),
        new("alex", Png.Skin(0x5C9E31FF, 0x6B4A2BFF, 0xD07A2BFF, true), "slim"),
    ];

    public byte[] DefaultSkin => BaseSkins[0].Png;
    public List<Friendship> Friendships { get; } = [];
    public List<Invite> Invites { get; } = [];
    public List<ModProject> Mods { get; } = [];

    /// <summary>Download proxies the site lists; none here, only loopback exists.</summary>
    public List<(string Ip, string Name)> Proxies { get; } = [];

    public State()
    {
        Accounts.Add(new Account(NextId("u"), "player", "player123", 0xC0392BFF) { Balance = 150 });
        Accounts.Add(new Account(NextId("u"), "guard", "guard123", 0x7F8C8DFF) { TwoFactorCode = "246810" });
        Accounts.Add(new Account(NextId("u"), "friend", "friend123", 0x27AE60FF) { Balance = 40 });
        Accounts.Add(new Account(NextId("u"), "discord_user", null, 0x5865F2FF));

        var military = new GameProfile("Military", "Военные сражения: техника, оружие и базы.", 4096,
            new GameServer("Military #1", true, 12, 100), new GameServer("Military #2", false, 0, 100));
        var industrial = new GameProfile("Industrial", "Заводы, механизмы и автоматизация.", 6144,
            new GameServer("Industrial", true, 5, 50));
        foreach (var (profile, mods, optional) in new[] { (military, new[] { "core", "military-arsenal", "minimap" }, "minimap"),
                     (industrial, new[] { "core", "industrial-machines", "jei" }, "jei") })
        {
            foreach (var mod in mods)
            {
                AddFile(profile, $"mods/{mod}.jar", Jar(mod, "1.0.0", profile.GameVersion));
            }

            AddFile(profile, "config/options.txt", Encoding.UTF8.GetBytes($"# {profile.Name}\nlang:ru_ru\nrenderDistance:12\nmaxFps:120\n"));
            profile.OptionalMods.Add(optional);
            Profiles.Add(profile);
        }

        // The settings page probes each mirror with HEAD /api/v1/file/48364eb59cf5d985aa5ac1a33581a915e490f880:
        // the probe entry is known, so the origin counts as reachable (its bytes are not that hash).
        Files["48364eb59cf5d985aa5ac1a33581a915e490f880"] = Encoding.UTF8.GetBytes("mirror probe\n");

        foreach (var mod in new ModProject[]
                 {
                     new("sodium", "Sodium", "A modern rendering engine that greatly improves frame rates.", 52_000_000, "required", "unsupported", 0x4E8AD9FF),
                     new("lithium", "Lithium", "Optimises game physics, mob AI and block ticking.", 31_000_000, "optional", "optional", 0x9BC53DFF),
                     new("iris", "Iris Shaders", "A shaders mod compatible with OptiFine shader packs.", 40_000_000, "required", "unsupported", 0x8E44ADFF),
                     new("modmenu", "Mod Menu", "Adds a mod menu to view the list of mods you have installed.", 45_000_000, "required", "unsupported", 0x2ECC71FF),
                     new("appleskin", "AppleSkin", "Shows hunger and saturation values on the HUD.", 28_000_000, "optional", "optional", 0xE74C3CFF),
                     new("ledger", "Ledger", "Server-side logging of block changes.", 900_000, "unsupported", "required", 0xF1C40FFF),
                     new("xray-ultimate", "Xray Ultimate", "See ores through walls.", 2_000_000, "required", "unsupported", 0x34495EFF),
                 })
        {
            foreach (var (number, game) in new[] { ("1.2.0", "1.20.1"), ("1.1.0", "1.19.2") })
            {
                var jar = Jar(mod.Slug, number, game);
                var sha1 = Convert.ToHexStringLower(SHA1.HashData(jar));
                Files[sha1] = jar;
                mod.Versions.Add(new ModVersion(number, game, $"{mod.Slug}-{number}-mc{game}.jar", sha1, jar.Length));
            }

            Mods.Add(mod);
        }
    }

    public string NextId(string prefix) => prefix + Interlocked.Increment(ref _nextId);

    public Account? FindAccount(string? name) =>
        Accounts.FirstOrDefault(a => string.Equals(a.Name, name?.Trim(), StringComparison.OrdinalIgnoreCase));

    /// <summary>Opens a session for the account and records the sign-in (and a new device).</summary>
    public Session SignIn(Account account, HttpContext context)
    {
        var session = new Session(account, UserAgent(context), Ip(context));
        Sessions.Add(session);
        if (account.KnownDevices.Add(session.UserAgent ?? ""))
        {
            Events.Add(new AccountEvent(account, "new_device", session.LastSeenAt, session.IpAddress));
        }

        Events.Add(new AccountEvent(account, "login", session.LastSeenAt, session.IpAddress));
        return session;
    }

    /// <summary>The session named by "Authorization: Bearer …", or null; marks it seen.</summary>
    public Session? Authenticate(HttpContext context)
    {
        var token = context.Request.Headers.Authorization.ToString().Trim();
        while (token.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase))
        {
            token = token["Bearer ".Length..].Trim();
        }

        var session = token.Length == 0 ? null : Sessions.FirstOrDefault(s => s.Token == token);
        if (session != null)
        {
            session.LastSeenAt = DateTime.UtcNow;
            session.IpAddress = Ip(context) ?? session.IpAddress;
            session.UserAgent ??= UserAgent(context);
        }

        return session;
    }

    /// <summary>Ends a session; the account goes offline when it has no session left.</summary>
    public void End(Session session, string eventType, HttpContext context)
    {
        Sessions.Remove(session);
        Events.Add(new AccountEvent(session.Account, eventType, DateTime.UtcNow, Ip(context)));
        if (Sessions.All(s => s.Account != session.Account))
        {
            session.Account.LastHeartbeat = null;
        }
    }

    private void AddFile(GameProfile profile, string path, byte[] content)
    {
        var hash = Convert.ToHexStringLower(SHA1.HashData(content));
        Files[hash] = content;
        profile.Files.Add(new ProfileFile(path, hash, content.Length));
    }

    /// <summary>A small jar (a zip with a fabric.mod.json); fixed timestamps keep its bytes stable.</summary>
    private static byte[] Jar(string id, string version, string gameVersion)
    {
        var memory = new MemoryStream();
        using (var zip = new ZipArchive(memory, ZipArchiveMode.Create, true))
        {
            var entry = zip.CreateEntry("fabric.mod.json");
            entry.LastWriteTime = new DateTimeOffset(2024, 6, 1, 12, 0, 0, TimeSpan.Zero);
            using var writer = new StreamWriter(entry.Open());
            writer.Write($"{{\"schemaVersion\":1,\"id\":\"{id}\",\"version\":\"{version}\",\"depends\":{{\"minecraft\":\"{gameVersion}\"}}}}");
        }

        return memory.ToArray();
    }

    private static string? UserAgent(HttpContext context) =>
        context.Request.Headers.UserAgent.ToString() is { Length: > 0 } agent ? agent : null;

    private static string? Ip(HttpContext context) => context.Connection.RemoteIpAddress?.MapToIPv4().ToString();
}
