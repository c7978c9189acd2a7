using System.Windows.Input;
using Avalonia;
using Avalonia.Headless.XUnit;
using Avalonia.Media.Imaging;
using Avalonia.Platform;
using Gml.Client;
using Gml.Launcher.ViewModels.Pages;

namespace Tordeza.Tests;

public class ScreenshotsTests
{
    /// <summary>
    /// The screenshots page over an installation folder of its own, holding a 4×2 PNG per date in
    /// the Military profile's screenshots folder.
    /// </summary>
    private static async Task<ScreenshotsPageViewModel> OpenPage(params DateTime[] dates)
    {
        var home = await LoginTests.SignIn("player", "player123");
        var root = Path.Combine(Environment.GetEnvironmentVariable("TORDEZA_DATA")!, "shots-" + Guid.NewGuid());
        var dir = Directory.CreateDirectory(Path.Combine(root, "game data", "Military", "screenshots")).FullName;
        foreach (var date in dates)
        {
            var file = Path.Combine(dir, $"{date:yyyy-MM-dd_HH.mm}.png");
            using (var bitmap = new WriteableBitmap(new PixelSize(4, 2), new Vector(96, 96), PixelFormat.Bgra8888, AlphaFormat.Premul))
                bitmap.Save(file);
            File.SetCreationTime(file, date);
        }

        var page = new ScreenshotsPageViewModel(home.MainViewModel, home.User, new GmlClientManager(root), home.LocalizationService, home.SettingsService);
        await Ui.WaitFor(() => page.Groups.Sum(group => group.Items.Count) == dates.Length);
        return page;
    }

    private static void Run(ICommand command, int times = 1)
    {
        for (var i = 0; i < times; i++)
            command.Execute(null);
    }

    [AvaloniaFact]
    public async Task Scan_groups_files_from_two_days_newest_day_and_time_first()
    {
        var page = await OpenPage(new DateTime(2024, 3, 5, 10, 0, 0), new DateTime(2024, 3, 6, 9, 0, 0), new DateTime(2024, 3, 6, 12, 0, 0));

        Assert.Equal(["6 марта", "5 марта"], page.Groups.Select(group => group.Title));
        Assert.Equal(["12:00", "09:00"], page.Groups[0].Items.Select(item => item.Time));
        Assert.True(page.HasScreenshots);
    }

    [AvaloniaFact]
    public async Task Viewer_zoom_stays_within_50_and_300_percent_and_rotation_cycles()
    {
        var page = await OpenPage(new DateTime(2024, 3, 5, 10, 0, 0));
        page.OpenScreenshotCommand.Execute(page.Screenshots[0]);
        Assert.True(page.IsViewerOpen);
        Assert.Equal("4×2", page.SelectedScreenshot.Resolution);

        Run(page.ZoomInCommand, 10);
        Assert.Equal((3.0, "300%"), (page.ZoomFactor, page.ZoomPercentText));
        Run(page.ZoomOutCommand, 20);
        Assert.Equal((0.5, "50%"), (page.ZoomFactor, page.ZoomPercentText));
        Run(page.ResetZoomCommand);
        Assert.Equal((1.0, "100%"), (page.ZoomFactor, page.ZoomPercentText));

        var angles = Enumerable.Range(0, 4).Select(_ => { Run(page.RotateClockwiseCommand); return page.RotationAngle; });
        Assert.Equal([90, 180, 270, 0], angles);
    }

    [AvaloniaFact]
    public async Task Delete_moves_the_viewer_on_regroups_and_deleting_the_last_closes_the_viewer()
    {
        var page = await OpenPage(new DateTime(2024, 3, 5, 10, 0, 0), new DateTime(2024, 3, 6, 9, 0, 0));
        var first = page.Screenshots[0];
        page.OpenScreenshotCommand.Execute(first);

        Run(page.DeleteScreenshotCommand);
        Assert.False(File.Exists(first.FilePath));
        Assert.True(page.IsViewerOpen);
        Assert.Equal("5 марта", Assert.Single(page.Groups).Title);
        Assert.Same(page.Screenshots.Single(), page.SelectedScreenshot);

        Run(page.DeleteScreenshotCommand);
        Assert.False(page.IsViewerOpen);
        Assert.Null(page.ViewerBitmap);
        Assert.False(page.HasScreenshots);
        Assert.Empty(page.Groups);
    }
}
