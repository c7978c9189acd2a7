/*
 * Builds the settings page's device rows and event rows in code rather than markup. Each call
 * returns a new control tree that holds no data itself: every shown value and the action button's
 * command come from bindings resolved against whatever DataContext the returned control receives.
 * Colours, the icon geometry and the text converter are looked up by resource key from this view;
 * a key that doesn't resolve to the expected type leaves that property null.
 */
using System;
using System.Reactive;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.ReactiveUI;
using Gml.Launcher.ViewModels.Pages;
using Gml.Launcher.Views.Controls;
using ReactiveUI;
using SkiaSharp;
using Avalonia.Platform.Storage;

namespace Gml.Launcher.Views.Pages;

public partial class SettingsPageView : ReactiveUserControl<SettingsPageViewModel>
{
    /// <summary>
    /// Builds one device row; its bindings resolve against the row's DataContext, which must expose
    /// Title, Details, Action and RevokeCommand.
    /// </summary>
    private Control CreateDeviceRow()
    {
        var border = new Border
        {
            Margin = new Thickness(0, 3, 0, 3),
            Padding = new Thickness(12, 6, 12, 6),
            MinHeight = 50,
            Background = this.FindResource("VxRow") as IBrush,
            BorderBrush = this.FindResource("VxLine") as IBrush,
            BorderThickness = new Thickness(1, 1, 1, 1)
        };

        // The columns are a 22 px icon, a 12 px gap, star-width text and an Auto-width button, so
        // long titles are trimmed with an ellipsis instead of squeezing the button.
        var grid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("22,12,*,Auto")
        };
        border.Child = grid;

        var icon = new PathIcon
        {
            Data = this.FindResource("PxDeviceLaptop") as Geometry,
            Width = 22,
            Height = 22,
            Foreground = this.FindResource("VxSoft") as IBrush
        };
        // With no column set, the icon sits in column 0.
        grid.Children.Add(icon);

        var textPanel = new StackPanel
        {
            Spacing = 2,
            VerticalAlignment = VerticalAlignment.Center
        };
        // Column 2 skips the empty 12 px gap column.
        Grid.SetColumn(textPanel, 2);
        grid.Children.Add(textPanel);

        var title = new TextBlock
        {
            FontSize = 15,
            Foreground = this.FindResource("VxText") as IBrush,
            TextTrimming = TextTrimming.CharacterEllipsis
        };
        title.Bind(TextBlock.TextProperty, new Binding("Title"));
        textPanel.Children.Add(title);

        var subtitle = new TextBlock
        {
            FontSize = 13,
            Foreground = this.FindResource("VxMuted") as IBrush,
            TextTrimming = TextTrimming.CharacterEllipsis
        };
        subtitle.Bind(TextBlock.TextProperty, new Binding("Details"));
        textPanel.Children.Add(subtitle);

        var actionButton = new Button3D
        {
            Height = 36,
            FontSize = 14,
            Padding = new Thickness(14, 0, 14, 5),
            Margin = new Thickness(10, 0, 0, 0)
        };
        actionButton.Classes.Add("dark");
        Grid.SetColumn(actionButton, 3);
        // The Action text is passed through the "Upper" converter resource; if that lookup fails,
        // Converter is null and the value is shown unconverted.
        actionButton.Bind(ContentControl.ContentProperty, new Binding("Action")
        {
            Converter = this.FindResource("Upper") as IValueConverter
        });
        // Clicking runs the item's RevokeCommand, and the button's enabled state follows that
        // command's CanExecute.
        actionButton.Bind(Button.CommandProperty, new Binding("RevokeCommand"));
        grid.Children.Add(actionButton);

        return border;
    }

    /// <summary>
    /// Builds one event row bound to Time, Label, Color and Ip on the DataContext.
    /// </summary>
    private Control CreateEventRow()
    {
        // The time column is fixed at 130 px so times line up across rows, the label fills the
        // rest, and the IP column is sized to its text.
        var grid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("130,*,Auto"),
            Height = 34
        };

        // The leading FF in this ARGB value makes the brush fully opaque; the IP text uses the
        // same value.
        var time = new TextBlock
        {
            FontSize = 14,
            Foreground = new ImmutableSolidColorBrush(0xFF6B6C7Bu),
            VerticalAlignment = VerticalAlignment.Center
        };
        time.Bind(TextBlock.TextProperty, new Binding("Time"));
        grid.Children.Add(time);

        var label = new TextBlock
        {
            FontSize = 15,
            VerticalAlignment = VerticalAlignment.Center
        };
        Grid.SetColumn(label, 1);
        label.Bind(TextBlock.TextProperty, new Binding("Label"));
        // The label's colour comes from the bound item, so each row can tint its label
        // differently.
        label.Bind(TextBlock.ForegroundProperty, new Binding("Color"));
        grid.Children.Add(label);

        var ip = new TextBlock
        {
            FontSize = 14,
            Foreground = new ImmutableSolidColorBrush(0xFF6B6C7Bu),
            VerticalAlignment = VerticalAlignment.Center
        };
        Grid.SetColumn(ip, 2);
        ip.Bind(TextBlock.TextProperty, new Binding("Ip"));
        grid.Children.Add(ip);

        // Unlike the device row, this row has no border or background of its own.
        return grid;
    }
}
