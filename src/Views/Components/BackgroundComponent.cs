/*
 * Templated control that holds an image and a raw stream as styled properties, so styles and
 * bindings can set them; the class only stores both values.
 */
using System.IO;
using Avalonia;
using Avalonia.Controls.Primitives;
using Avalonia.Media;

namespace Gml.Launcher.Views.Components;

public class BackgroundComponent : TemplatedControl
{
    public static readonly StyledProperty<IImage?> SourceProperty =
        AvaloniaProperty.Register<BackgroundComponent, IImage?>(nameof(Source));

    /// <summary>
    /// The control only keeps this stream reference; it never opens, reads or disposes it.
    /// </summary>
    public static readonly StyledProperty<Stream?> SourceStreamProperty =
        AvaloniaProperty.Register<BackgroundComponent, Stream?>(nameof(SourceStream));

    public IImage? Source
    {
        set => SetValue(SourceProperty, value);
        get => GetValue(SourceProperty);
    }

    public Stream? SourceStream
    {
        set => SetValue(SourceStreamProperty, value);
        get => GetValue(SourceStreamProperty);
    }
}
