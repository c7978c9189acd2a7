/*
 * A user control for a window's top bar, with styled properties for the current page, an online
 * count, three navigation commands and a sections flag, all meant to be set or bound by the
 * hosting view. Whenever ActivePage changes, the matching nav button gets the "active" style class
 * and the other two lose it. Three click handlers act on the hosting window: minimize, toggle
 * maximize and close.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;

namespace Gml.Launcher.Views.Components;

/// <summary>Верхняя полоса TORDEZA: бренд, навигация по страницам, онлайн, окно.</summary>
public partial class TopBar : UserControl
{
    public TopBar()
    {
        InitializeComponent();
        // This call needs the named buttons created by InitializeComponent, so it must come after
        // it; ActivePage is still null here, so no button starts as active.
        UpdateActive();
    }

    public static readonly Avalonia.StyledProperty<string?> ActivePageProperty =
        Avalonia.AvaloniaProperty.Register<TopBar, string?>(nameof(ActivePage));
    public static readonly Avalonia.StyledProperty<int?> OnlineProperty =
        Avalonia.AvaloniaProperty.Register<TopBar, int?>(nameof(Online));
    public static readonly Avalonia.StyledProperty<System.Windows.Input.ICommand?> HomeCommandProperty =
        Avalonia.AvaloniaProperty.Register<TopBar, System.Windows.Input.ICommand?>(nameof(HomeCommand));
    public static readonly Avalonia.StyledProperty<System.Windows.Input.ICommand?> SkinCommandProperty =
        Avalonia.AvaloniaProperty.Register<TopBar, System.Windows.Input.ICommand?>(nameof(SkinCommand));
    public static readonly Avalonia.StyledProperty<System.Windows.Input.ICommand?> ScreenshotsCommandProperty =
        Avalonia.AvaloniaProperty.Register<TopBar, System.Windows.Input.ICommand?>(nameof(ScreenshotsCommand));

    public static readonly Avalonia.StyledProperty<bool> ShowSectionsProperty =
        Avalonia.AvaloniaProperty.Register<TopBar, bool>(nameof(ShowSections), defaultValue: true);

    public bool ShowSections
    {
        get => GetValue(ShowSectionsProperty);
        set => SetValue(ShowSectionsProperty, value);
    }

    public string? ActivePage
    {
        get => GetValue(ActivePageProperty);
        set => SetValue(ActivePageProperty, value);
    }

    public int? Online
    {
        get => GetValue(OnlineProperty);
        set => SetValue(OnlineProperty, value);
    }

    public System.Windows.Input.ICommand? HomeCommand
    {
        get => GetValue(HomeCommandProperty);
        set => SetValue(HomeCommandProperty, value);
    }

    public System.Windows.Input.ICommand? SkinCommand
    {
        get => GetValue(SkinCommandProperty);
        set => SetValue(SkinCommandProperty, value);
    }

    public System.Windows.Input.ICommand? ScreenshotsCommand
    {
        get => GetValue(ScreenshotsCommandProperty);
        set => SetValue(ScreenshotsCommandProperty, value);
    }

    protected override void OnPropertyChanged(Avalonia.AvaloniaPropertyChangedEventArgs change)
    {
        base.OnPropertyChanged(change);
        // Only ActivePage changes restyle the buttons; every other change just goes through to the
        // base class.
        if (change.Property == ActivePageProperty) UpdateActive();
    }

    private void UpdateActive()
    {
        // The match is exact and case-sensitive, so "Home" or any unknown value leaves all three
        // buttons without the class.
        NavHome.Classes.Set("active", ActivePage == "home");
        NavSkin.Classes.Set("active", ActivePage == "skin");
        NavScreenshots.Classes.Set("active", ActivePage == "screenshots");
    }

    private void OnMinimize(object? sender, RoutedEventArgs e)
    { if (VisualRoot is Window w) w.WindowState = WindowState.Minimized; }

    private void OnMaximize(object? sender, RoutedEventArgs e)
    {
        // From Maximized this goes to Normal; from Normal or Minimized it goes to Maximized.
        if (VisualRoot is Window w)
            w.WindowState = w.WindowState == WindowState.Maximized ? WindowState.Normal : WindowState.Maximized;
    }

    private void OnClose(object? sender, RoutedEventArgs e)
    { if (VisualRoot is Window w) w.Close(); }
}
