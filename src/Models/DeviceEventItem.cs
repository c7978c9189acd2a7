namespace Gml.Launcher.Models;

/// <summary>
/// A recent security event of the account; Color is the hex colour of its kind.
/// </summary>
public class DeviceEventItem
{
    public string Time { get; init; } = string.Empty;
    public string Label { get; init; } = string.Empty;
    public string Ip { get; init; } = string.Empty;
    public string Color { get; init; } = string.Empty;
}
