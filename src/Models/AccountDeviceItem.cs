using System.Windows.Input;

namespace Gml.Launcher.Models;

/// <summary>
/// An active session of the account (site or launcher) and the command that ends it.
/// </summary>
public class AccountDeviceItem
{
    public string Title { get; init; } = string.Empty;
    public string Details { get; init; } = string.Empty;
    public string Action { get; init; } = string.Empty;
    public ICommand RevokeCommand { get; init; }
}
