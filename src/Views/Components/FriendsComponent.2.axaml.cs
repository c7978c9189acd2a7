using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace Gml.Launcher.Views.Components;

public partial class FriendsComponent : UserControl
{
    /// <summary>
    /// Loads the AXAML layout into this control; must run before its child controls are used.
    /// </summary>
    private static void InitializeComponent(FriendsComponent instance) => AvaloniaXamlLoader.Load(instance);
}
