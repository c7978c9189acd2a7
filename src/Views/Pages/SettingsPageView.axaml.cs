/*
 * Code-behind for the settings page. The constructor gives four lists their item templates and the
 * language list its panel, each control built by a Create* helper. IntFolder lets the user pick an
 * installation folder through the main window's storage provider, rejects paths containing
 * whitespace, then stores the full path on the view model and calls ChangeFolder. OpenFolder
 * creates that folder if needed and opens it in the platform's file manager. Both handlers report
 * failures to Sentry and the console, and show a localised error notice for three seconds.
 */
using System;
using System.IO;
using System.Linq;
using System.Reactive;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using Avalonia.Platform.Storage;
using Avalonia.ReactiveUI;
using Avalonia.VisualTree;
using GamerVII.Notification.Avalonia;
using Gml.Launcher.Models;
using Gml.Launcher.ViewModels.Pages;
using Sentry;

namespace Gml.Launcher.Views.Pages;

public partial class SettingsPageView : ReactiveUserControl<SettingsPageViewModel>
{
    public SettingsPageView()
    {
        // This must run before the template assignments, because it sets up the named list
        // controls they use.
        InitializeComponent();
        // The rows are built by the Create* helpers when the lists realise them, so their
        // resource lookups run on the attached page.
        LanguagesList.ItemsPanel = new FuncTemplate<Panel?>(() => (Panel)CreateLanguagesPanel());
        // The template ignores both of its arguments, so every realised row is a fresh control
        // from the helper, and the list gives it its item as DataContext.
        LanguagesList.ItemTemplate = new FuncDataTemplate<LanguageOptionItem>((_, _) => CreateLanguageButton());
        MirrorsList.ItemTemplate = new FuncDataTemplate<MirrorOption>((_, _) => CreateOptionButton());
        DevicesList.ItemTemplate = new FuncDataTemplate<AccountDeviceItem>((_, _) => CreateDeviceRow());
        EventsList.ItemTemplate = new FuncDataTemplate<DeviceEventItem>((_, _) => CreateEventRow());
    }

    /// <summary>
    /// This is async void because it is an event handler, so all failures are caught inside.
    /// </summary>
    private async void IntFolder(object? sender, RoutedEventArgs routedEventArgs)
    {
        try
        {
            // If the page is not hosted in a MainWindow, the click does nothing.
            if(this.GetVisualRoot() is MainWindow window)
            {
                var folders = await window.StorageProvider
                    .OpenFolderPickerAsync(new()
                    {
                        AllowMultiple = false, Title = "Select a folder"
                    });
                // Cancelling the picker yields an empty list, so nothing changes.
                if (folders.Count == 1)
                {
                    var path = folders[0].Path.LocalPath;
                    // A path such as "C:\My Games" contains a space, so it throws and ends in the
                    // InvalidFolder notice.
                    if (path.Any(char.IsWhiteSpace))
                        throw new System.Exception("Invalid folder name");
                    ViewModel.InstallationFolder = System.IO.Path.GetFullPath(path);
                    ViewModel.ChangeFolder();
                }
            }
            
        }
        catch (System.Exception e)
        {
            SentrySdk.CaptureException(e);
            Console.WriteLine(e.ToString());
            ViewModel?.MainViewModel.Manager.CreateMessage(true, "#D03E3E",
                    ViewModel.LocalizationService.GetString("Error"),
                    ViewModel.LocalizationService.GetString("InvalidFolder"))
                .Dismiss().WithDelay(TimeSpan.FromSeconds(3))
                .Queue();
        }
    }

    private async void OpenFolder(object? sender, RoutedEventArgs routedEventArgs)
    {
        try
        {
            // A null folder throws DirectoryNotFoundException and lands in the same catch.
            if (!Directory.Exists(ViewModel.InstallationFolder))
            {
                Directory.CreateDirectory(ViewModel.InstallationFolder ?? throw new DirectoryNotFoundException());
            }
            if (OperatingSystem.IsWindows())
            {
                // Dispose only releases the Process handle; the launched file manager keeps
                // running.
                System.Diagnostics.Process.Start("explorer.exe", ViewModel.InstallationFolder)?.Dispose();
            }
            else if(OperatingSystem.IsMacOS())
            {
                System.Diagnostics.Process.Start("open", ViewModel.InstallationFolder)?.Dispose();
            }
            else if(OperatingSystem.IsLinux())
            {
                System.Diagnostics.Process.Start("xdg-open", ViewModel.InstallationFolder)?.Dispose();
            }
        }
        catch (System.Exception e)
        {
            SentrySdk.CaptureException(e);
            Console.WriteLine(e.ToString());
            ViewModel?.MainViewModel.Manager.CreateMessage(true, "#D03E3E",
                    ViewModel.LocalizationService.GetString("Error"),
                    ViewModel.LocalizationService.GetString("InvalidFolder"))
                .Dismiss().WithDelay(TimeSpan.FromSeconds(3))
                .Queue();
        }
    }
}
