using System;
using System.Collections.ObjectModel;
using Avalonia.Media.Imaging;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace Gml.Launcher.ViewModels.Pages;

/// <summary>One screenshot file; its thumbnail arrives after the list is shown.</summary>
public class ScreenshotItem : ReactiveObject
{
    public string FilePath { get; set; } = "";
    public string FileName { get; set; } = "";
    public DateTime CreatedAt { get; set; }
    public string CreatedDateText { get; set; } = "";
    public string SizeText { get; set; } = "";
    public string Time => CreatedAt.ToString("HH:mm");
    [Reactive] public string Resolution { get; set; } = "";
    [Reactive] public Bitmap? Thumbnail { get; set; }
}

/// <summary>The screenshots of one day.</summary>
public class ScreenshotGroup
{
    public string Title { get; set; } = "";
    public ObservableCollection<ScreenshotItem> Items { get; set; } = new();
}
