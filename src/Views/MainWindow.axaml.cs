using System;
using Avalonia.Controls;
using Avalonia.Input;
using Gml.Launcher.Core.Services;
using Gml.Launcher.ViewModels;

namespace Gml.Launcher.Views;

public partial class MainWindow : Window
{
    private const double TopBarHeight = 60;

    public MainWindow()
    {
        InitializeComponent();
        // The window has no system frame: a press on the top bar's free space moves it.
        AddHandler(PointerPressedEvent, (_, e) =>
        {
            if (!e.Handled && e.GetPosition(this).Y < TopBarHeight && e.GetCurrentPoint(this).Properties.IsLeftButtonPressed)
                BeginMoveDrag(e);
        }, handledEventsToo: false);
        Activated += (_, _) => SystemToasts.LauncherInBackground = false;
        Deactivated += (_, _) => SystemToasts.LauncherInBackground = true;
        PropertyChanged += (_, e) =>
        {
            if (e.Property == WindowStateProperty)
                SystemToasts.LauncherInBackground = WindowState == WindowState.Minimized || !IsActive;
        };
        Closed += (_, _) => (DataContext as MainWindowViewModel)?.OnClosed.OnNext(true);
    }
}
