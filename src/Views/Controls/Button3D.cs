/*
 * A button with two extra brush properties, Hi and Lo, registered as Avalonia styled properties so
 * that styles, themes and bindings can set them like any built-in property.
 */
namespace Gml.Launcher.Views.Controls;

using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;

public class Button3D : Button
{
    public static readonly StyledProperty<IBrush?> HiProperty =
        AvaloniaProperty.Register<Button3D, IBrush?>(nameof(Hi));

    public static readonly StyledProperty<IBrush?> LoProperty =
        AvaloniaProperty.Register<Button3D, IBrush?>(nameof(Lo));

    public IBrush? Hi
    {
        get => GetValue(HiProperty);
        set => SetValue(HiProperty, value);
    }

    public IBrush? Lo
    {
        get => GetValue(LoProperty);
        set => SetValue(LoProperty, value);
    }

    /// <summary>
    /// Returning its own type makes Avalonia select styles and themes keyed to Button3D instead of
    /// the base Button ones.
    /// </summary>
    protected override Type StyleKeyOverride => typeof(Button3D);
}
