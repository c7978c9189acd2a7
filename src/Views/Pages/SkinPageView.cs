/*
 * Code-behind for the skin page: each button handler asks for one PNG through the hosting window's
 * file picker and passes its local path to a matching command on the bound view model.
 */
using System.Threading.Tasks;
using Avalonia.Markup.Xaml;
using Avalonia.ReactiveUI;
using Gml.Launcher.ViewModels.Pages;
using Avalonia.Interactivity;
using Avalonia.VisualTree;
using ReactiveUI;

namespace Gml.Launcher.Views.Pages;

public partial class SkinPageView : ReactiveUserControl<SkinPageViewModel>
{
    public SkinPageView()
    {
        this.WhenActivated(disposables =>
        {
        });
        InitializeLayout();
    }

    private async Task<string?> PickPngAsync(string title)
    {
        // Outside a MainWindow there is no storage provider to use, so null is returned and the
        // caller does nothing.
        if (this.GetVisualRoot() is not MainWindow window)
            return null;

        var provider = window.StorageProvider;
        var files = await provider.OpenFilePickerAsync(new Avalonia.Platform.Storage.FilePickerOpenOptions
        {
            AllowMultiple = false,
            Title = title,
            FileTypeFilter = new[]
            {
                new Avalonia.Platform.Storage.FilePickerFileType("PNG")
                {
                    Patterns = new[] { "*.png" }
                }
            }
        });

        // A cancelled dialog returns zero files, so anything but exactly one counts as no choice.
        if (files.Count != 1)
            return null;

        return files[0].Path.LocalPath;
    }

    /// <summary>
    /// DataContext is checked before the picker opens, so without a view model no dialog appears.
    /// </summary>
    private async void AddSkinClick(object? sender, RoutedEventArgs e)
    {
        if (DataContext is SkinPageViewModel vm &&
            await PickPngAsync("Скин PNG 64×64") is { } path)
        {
            vm.AddSkinCommand.Execute(path);
        }
    }

    private async void ReplaceTextureClick(object? sender, RoutedEventArgs e)
    {
        if (DataContext is SkinPageViewModel vm &&
            await PickPngAsync("Новая текстура скина") is { } path)
        {
            vm.EditReplaceTextureCommand.Execute(path);
        }
    }

    private async void UploadCapeClick(object? sender, RoutedEventArgs e)
    {
        if (DataContext is SkinPageViewModel vm &&
            await PickPngAsync("Плащ PNG 64×32") is { } path)
        {
            vm.EditUploadCapeCommand.Execute(path);
        }
    }
}
