using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace Gml.Launcher.ViewModels.Pages;

/// <summary>A jar in the profile's mods folder (enabled "*.jar" or disabled "*.jar.disabled").</summary>
public class LocalModInfo : ReactiveObject
{
    public string FileName { get; set; } = "";
    public string DisplayName { get; set; } = "";
    public long SizeBytes { get; set; }
    public bool IsRequired { get; set; }
    /// <summary>
    /// Reactive, so an icon set after the item is shown still appears.
    /// </summary>
    [Reactive] public string? IconUrl { get; set; }
}

/// <summary>Modrinth GET /v2/search answer.</summary>
public class ModrinthSearchResult
{
    /// <summary>
    /// If "hits" is absent, the initializer's empty list stays.
    /// </summary>
    [JsonPropertyName("hits")] public List<ModrinthProject> Hits { get; set; } = new();
}

/// <summary>One Modrinth search hit, plus its install state on this page.</summary>
public class ModrinthProject : ReactiveObject
{
    [JsonPropertyName("slug")] public string Slug { get; set; } = "";
    [JsonPropertyName("title")] public string Title { get; set; } = "";
    [JsonPropertyName("description")] public string Description { get; set; } = "";
    [JsonPropertyName("icon_url")] public string? IconUrl { get; set; }
    [JsonPropertyName("downloads")] public long Downloads { get; set; }
    /// <summary>
    /// Nullable, so a hit without a date still parses.
    /// </summary>
    [JsonPropertyName("date_modified")] public DateTime? DateModified { get; set; }
    /// <summary>
    /// Ignored by JSON because it is page state. Reactive so the install buttons follow it.
    /// </summary>
    [JsonIgnore] [Reactive] public bool IsInstalled { get; set; }
    [JsonIgnore] [Reactive] public bool IsInstalling { get; set; }
}

/// <summary>One element of Modrinth GET /v2/project/{slug}/version.</summary>
public class ModrinthVersion
{
    [JsonPropertyName("game_versions")] public List<string> GameVersions { get; set; } = new();
    [JsonPropertyName("files")] public List<ModrinthFile> Files { get; set; } = new();
}

public class ModrinthFile
{
    [JsonPropertyName("url")] public string Url { get; set; } = "";
    [JsonPropertyName("filename")] public string Filename { get; set; } = "";
    /// <summary>
    /// Marks the main file of a version that has several.
    /// </summary>
    [JsonPropertyName("primary")] public bool Primary { get; set; }
}
