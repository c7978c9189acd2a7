using System.Reactive.Linq;
using Avalonia;
using Avalonia.Controls;
using Gml.Launcher.Views.Controls;

namespace Gml.Launcher.Views.Components;

/// <summary>Spinner of the mods page: the launcher's PixelLoader, Size pixels across.</summary>
public class LoadingControl : UserControl
{
    public static readonly StyledProperty<double> SizeProperty =
        AvaloniaProperty.Register<LoadingControl, double>(nameof(Size), 36);

    public LoadingControl()
    {
        var loader = new PixelLoader();
        loader.Bind(PixelLoader.CellSizeProperty, this.GetObservable(SizeProperty).Select(size => size / 3));
        Content = loader;
    }

    public double Size
    {
        get => GetValue(SizeProperty);
        set => SetValue(SizeProperty, value);
    }
}
