/*
 * Code-behind for the overview page that loads its XAML and turns pointer presses on two backdrops
 * into view-model commands, one to cancel a launch and one to close a top-up.
 */
using System.Reactive.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.ReactiveUI;
using Gml.Launcher.ViewModels.Pages;
using ReactiveUI;

namespace Gml.Launcher.Views.Pages;

public partial class OverviewPageView : ReactiveUserControl<OverviewPageViewModel>
{
    public OverviewPageView()
    {
        // The block is empty, so registering for activation only lets ReactiveUI activate this
        // view; nothing is cleaned up on deactivation.
        this.WhenActivated(_ => { });
        AvaloniaXamlLoader.Load(this);
    }

    private void RamWarningBackdropPressed(object? sender, PointerPressedEventArgs e)
    {
        // Handled is set only when the command exists and can execute, so otherwise the press
        // keeps routing.
        if (ViewModel?.CancelLaunchCommand is not null && ViewModel.CancelLaunchCommand.CanExecute(null))
        {
            ViewModel.CancelLaunchCommand.Execute(null);
            e.Handled = true;
        }
    }

    private void SparkTopUpBackdropPressed(object? sender, PointerPressedEventArgs e)
    {
        // Uses the same guard as the launch-cancel handler, applied to the close command.
        if (ViewModel?.CloseSparkTopUpCommand is not null && ViewModel.CloseSparkTopUpCommand.CanExecute(null))
        {
            ViewModel.CloseSparkTopUpCommand.Execute(null);
            e.Handled = true;
        }
    }
}
