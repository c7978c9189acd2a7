/*
 * Title-bar button handlers that minimize, toggle maximize, or close the window hosting this
 * control, and do nothing when the control's visual root is not a Window.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;

namespace Gml.Launcher.Views.Components;

public partial class WindowControls : UserControl
{
    public WindowControls()
    {
        InitializeComponent();
    }

    private void OnMinimizeClick(object sender, RoutedEventArgs e)
    {
        if (this.VisualRoot is Window window)
            window.WindowState = WindowState.Minimized;
    }

    private void OnMaximizeClick(object sender, RoutedEventArgs e)
    {
        // A maximized window returns to Normal, and any other state, Minimized included, becomes
        // Maximized.
        if (this.VisualRoot is Window window)
            window.WindowState = window.WindowState == WindowState.Maximized
                ? WindowState.Normal
                : WindowState.Maximized;
    }

    private void OnCloseClick(object sender, RoutedEventArgs e)
    {
        if (this.VisualRoot is Window window)
            window.Close();
    }
}
