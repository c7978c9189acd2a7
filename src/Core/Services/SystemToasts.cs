using System;
using System.Collections.Generic;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Gml.Launcher.Views.Controls;

namespace Gml.Launcher.Core.Services;

/// <summary>
/// What one system toast shows and does.
/// </summary>
public class SystemToastSpec
{
    public string Title { get; set; } = string.Empty;
    public string? Text { get; set; }
    public string? FaceUrl { get; set; }
    public string FaceStatusColor { get; set; } = "#5FD04A";
    public string TileTone { get; set; } = "pink";
    public string TileIcon { get; set; } = "PxBell";
    public string? PrimaryIcon { get; set; }
    public string SecondaryIcon { get; set; } = "PxCloseBold";
    public Action? OnPrimary { get; set; }
    public Action? OnSecondary { get; set; }
}

/// <summary>
/// Toast windows at the bottom-right corner of the screen, shown while the launcher is in the
/// background, stacked upwards.
/// </summary>
public static class SystemToasts
{
    private const int Margin = 12;
    private static readonly List<SystemToastWindow> Open = new();

    /// <summary>
    /// Set by the main window when it is minimized, hidden or loses focus.
    /// </summary>
    public static bool LauncherInBackground { get; set; }

    public static void Show(SystemToastSpec spec)
    {
        var toast = new SystemToastWindow(spec);
        Open.Add(toast);
        toast.Opened += (_, _) => Restack();
        // On X11 the height that fits the content arrives after Opened.
        toast.SizeChanged += (_, _) => Restack();
        toast.Show();
    }

    public static void Dismiss(SystemToastWindow toast)
    {
        if (Open.Remove(toast))
            toast.Close();
        Restack();
    }

    public static void ShowLauncher()
    {
        if (Application.Current?.ApplicationLifetime is not IClassicDesktopStyleApplicationLifetime { MainWindow: { } window })
            return;
        if (window.WindowState == WindowState.Minimized)
            window.WindowState = WindowState.Normal;
        window.Show();
        window.Activate();
    }

    private static void Restack()
    {
        var bottom = 0;
        foreach (var toast in Open)
        {
            var area = toast.Screens.ScreenFromWindow(toast)?.WorkingArea ?? toast.Screens.Primary?.WorkingArea;
            if (area is not { } rect)
                continue;
            var scale = toast.RenderScaling;
            var width = (int)(toast.Bounds.Width * scale);
            var height = (int)(toast.Bounds.Height * scale);
            bottom += height + Margin;
            toast.Position = new PixelPoint(rect.Right - width - Margin, rect.Bottom - bottom);
        }
    }
}
