namespace Gml.Launcher.Models;

/// <summary>
/// A way to connect: "auto", "direct" or a proxy IP, with its measured ping.
/// </summary>
public class ProxyOption
{
    public string Name { get; set; } = string.Empty;
    public string Ip { get; set; } = string.Empty;
    public string DisplayText { get; set; } = string.Empty;
    public string PingText { get; set; } = string.Empty;
}
