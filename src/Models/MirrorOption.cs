using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace Gml.Launcher.Models;

/// <summary>
/// A distribution server the client files can be downloaded from; the ping texts change after
/// the server is probed.
/// </summary>
public class MirrorOption : ReactiveObject
{
    public string Id { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public string Url { get; set; } = string.Empty;
    [Reactive] public string DisplayText { get; set; } = string.Empty;
    [Reactive] public string PingText { get; set; } = string.Empty;
    [Reactive] public bool IsSelected { get; set; }
}
