using System.Windows.Input;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;

namespace Gml.Launcher.Views.Components;

/// <summary>Left column of the mods page: the way back to the home page.</summary>
public class SidebarComponent : UserControl
{
    public static readonly StyledProperty<bool> IsHomeActiveProperty =
        AvaloniaProperty.Register<SidebarComponent, bool>(nameof(IsHomeActive));
    public static readonly StyledProperty<bool> IsSettingsActiveProperty =
        AvaloniaProperty.Register<SidebarComponent, bool>(nameof(IsSettingsActive));
    public static readonly StyledProperty<ICommand?> HomeCommandProperty =
        AvaloniaProperty.Register<SidebarComponent, ICommand?>(nameof(HomeCommand));

    public SidebarComponent()
    {
        var home = new Button
        {
            Content = "ГЛАВНАЯ",
            Margin = new Thickness(22, 16),
            HorizontalAlignment = HorizontalAlignment.Stretch,
            VerticalAlignment = VerticalAlignment.Top,
        };
        home.Bind(Button.CommandProperty, this.GetObservable(HomeCommandProperty));
        Content = home;
    }

    public bool IsHomeActive
    {
        get => GetValue(IsHomeActiveProperty);
        set => SetValue(IsHomeActiveProperty, value);
    }

    public bool IsSettingsActive
    {
        get => GetValue(IsSettingsActiveProperty);
        set => SetValue(IsSettingsActiveProperty, value);
    }

    public ICommand? HomeCommand
    {
        get => GetValue(HomeCommandProperty);
        set => SetValue(HomeCommandProperty, value);
    }
}
