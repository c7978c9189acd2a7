/*
 * Shows one toast window built from a spec: the constructor fills title, body, either a face with
 * status dot or a toned icon tile, and optional actions. An eight-second timer ends it, as does a
 * card click or either action, each through SystemToasts.Dismiss; hovering pauses the countdown.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Threading;
using Avalonia.VisualTree;
using Gml.Launcher.Core.Converters;
using Gml.Launcher.Core.Services;

namespace Gml.Launcher.Views.Controls;

public partial class SystemToastWindow : Window
{
    private readonly SystemToastSpec _spec;

    private readonly DispatcherTimer _lifetime = new()
    {
        Interval = TimeSpan.FromSeconds(8)
    };

    public SystemToastWindow() : this(new SystemToastSpec { Title = "Tordeza" })
    {
    }

    public SystemToastWindow(SystemToastSpec spec)
    {
        _spec = spec;
        InitializeComponent();

        TitleText.Text = spec.Title.ToUpperInvariant();
        BodyText.Text = spec.Text;
        BodyText.IsVisible = !string.IsNullOrWhiteSpace(spec.Text);

        // A face URL wins; the tile is shown only when the URL is null, empty or whitespace.
        if (!string.IsNullOrWhiteSpace(spec.FaceUrl))
        {
            FacePanel.IsVisible = true;
            Dot.Background = Brush.Parse(spec.FaceStatusColor);
            AsyncSkinHeadLoader.SetSource(Face, spec.FaceUrl);
        }
        else
        {
            Tile.IsVisible = true;
            Tile.Classes.Add(spec.TileTone);
            TileIcon.Data = FindIcon(spec.TileIcon);
        }

        // Actions appear only with a primary icon key; a secondary key that finds no Geometry
        // leaves its icon null.
        if (spec.PrimaryIcon != null)
        {
            Actions.IsVisible = true;
            PrimaryIcon.Data = FindIcon(spec.PrimaryIcon);
            SecondaryIcon.Data = FindIcon(spec.SecondaryIcon);
        }

        _lifetime.Tick += (_, _) => SystemToasts.Dismiss(this);
        PointerEntered += (_, _) => _lifetime.Stop();
        // Stop then Start restarts the countdown, so leaving gives the toast a full eight seconds
        // again.
        PointerExited += (_, _) => { _lifetime.Stop(); _lifetime.Start(); };
        PointerPressed += OnCardPressed;
        Opened += (_, _) => _lifetime.Start();
        Closed += (_, _) => _lifetime.Stop();
    }

    private static Geometry? FindIcon(string key)
    {
        return Application.Current?.TryFindResource(key, out var value) == true ? value as Geometry : null;
    }

    private void OnCardPressed(object? sender, PointerPressedEventArgs e)
    {
        // Presses on or inside a button are left to its click handler, so an action doesn't also
        // open the launcher.
        if (e.Source is Visual source && (source is Button || source.FindAncestorOfType<Button>() != null))
            return;
        // The press captured the pointer; the toast closes before the release that would free it,
        // and a capture left on a closed window swallows the launcher's next press.
        e.Pointer.Capture(null);
        SystemToasts.ShowLauncher();
        SystemToasts.Dismiss(this);
    }

    private void OnPrimary(object? sender, RoutedEventArgs e)
    {
        _spec.OnPrimary?.Invoke();
        SystemToasts.Dismiss(this);
    }

    private void OnSecondary(object? sender, RoutedEventArgs e)
    {
        _spec.OnSecondary?.Invoke();
        SystemToasts.Dismiss(this);
    }
}
