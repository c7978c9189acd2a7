using System.Diagnostics;
using Avalonia.Headless.XUnit;
using Gml.Client.Interfaces;
using Gml.Launcher.Assets.Resources;
using Gml.Launcher.Core.Services;
using Gml.Launcher.Models;
using Gml.Launcher.ViewModels.Pages;
using Splat;

namespace Tordeza.Tests;

public class OverviewTests
{
    private static async Task<OverviewPageViewModel> HomeWithRam(int ram)
    {
        await Locator.Current.GetService<ISettingsService>()!.UpdateSettingsAsync(new SettingsInfo(1000, 700, false, false, ram, null));
        var home = await LoginTests.SignIn("player", "player123");
        await Ui.WaitFor(() => home.SelectedMode?.Name == "Military");
        return home;
    }

    private static async Task<List<string>> GameArguments(Process game)
    {
        // The game stand-in prints "Game started with N arguments:", then one argument a line.
        var header = await game.StandardOutput.ReadLineAsync();
        // "Game started with 5 arguments:" splits to [Game, started, with, 5, arguments:], so
        // index 3 gives 5.
        var count = int.Parse(header!.Split(' ')[3]);
        var lines = new List<string>();
        for (var i = 0; i < count; i++)
            lines.Add((await game.StandardOutput.ReadLineAsync())!);
        // Input is closed before the exit is awaited. The tests then wait for IsGameRunning to
        // turn false.
        game.StandardInput.Close();
        await game.WaitForExitAsync();
        return lines;
    }

    [AvaloniaFact]
    public async Task Profiles_load_and_a_pick_on_any_page_selects_it_and_opens_home()
    {
        var home = await HomeWithRam(8192);
        Assert.Equal(new[] { "Military", "Industrial" }, home.Profiles.Select(p => p.Name));

        home.GoSkinCommand.Execute(null);
        await Ui.WaitFor(() => home.MainViewModel.Router.NavigationStack.Last() is SkinPageViewModel);
        var skin = (SkinPageViewModel)home.MainViewModel.Router.NavigationStack.Last();
        // Picking a profile on the skin page selects it and returns to home.
        skin.SelectModeCommand.Execute(home.Profiles.Single(p => p.Name == "Industrial"));

        await Ui.WaitFor(() => home.MainViewModel.Router.NavigationStack.Last() is OverviewPageViewModel);
        Assert.Equal("Industrial", home.MainViewModel.SelectedMode?.Name);
    }

    [AvaloniaFact]
    public async Task Play_downloads_the_profile_files_and_starts_the_game_with_the_saved_settings()
    {
        var home = await HomeWithRam(8192);
        home.PlayCommand.Execute(null);
        await Ui.WaitFor(() => home.IsGameRunning, 30);

        var folder = Path.Combine(Locator.Current.GetService<IGmlClientManager>()!.InstallationDirectory, "game data", "Military");
        Assert.True(File.Exists(Path.Combine(folder, "mods", "core.jar")));
        var arguments = await GameArguments(home.MainViewModel.GameProcess!);
        Assert.Contains("-Xmx8192M", arguments);
        Assert.Contains("1000", arguments);
        await Ui.WaitFor(() => !home.IsGameRunning);
    }

    [AvaloniaFact]
    public async Task Ram_below_the_recommended_asks_first_cancel_starts_nothing_and_play_anyway_starts_the_game()
    {
        // 1024 MB is below the recommended amount, so Play asks first and starts no process.
        var home = await HomeWithRam(1024);
        home.PlayCommand.Execute(null);
        await Ui.WaitFor(() => home.IsRamWarningOpen);
        Assert.Null(home.MainViewModel.GameProcess);

        home.CancelLaunchCommand.Execute(null);
        Assert.False(home.IsRamWarningOpen);
        // Once the warning is closed, cancelling is no longer offered.
        Assert.False(home.CancelLaunchCommand.CanExecute(null));

        home.PlayCommand.Execute(null);
        await Ui.WaitFor(() => home.IsRamWarningOpen);
        home.PlayAnywayCommand.Execute(null);
        await Ui.WaitFor(() => home.IsGameRunning, 30);
        Assert.Contains("-Xmx1024M", await GameArguments(home.MainViewModel.GameProcess!));
    }

    [AvaloniaFact]
    public async Task With_the_disk_warning_on_a_full_drive_stops_play_and_with_it_off_play_goes_on()
    {
        var manager = Locator.Current.GetService<IGmlClientManager>()!;
        var folder = manager.InstallationDirectory;
        var home = await HomeWithRam(8192);
        var messages = home.MainViewModel.Manager.Messages;
        // procfs reports no free space, and nothing can be written there.
        manager.ChangeInstallationFolder("/proc");
        try
        {
            LauncherPrefs.DiskWarning = true;
            home.PlayCommand.Execute(null);
            // With the warning on, the full drive stops Play with the disk-full message.
            await Ui.WaitFor(() => messages.Any(m => m.Message == Resources.IsDiskFull));

            LauncherPrefs.DiskWarning = false;
            home.PlayCommand.Execute(null);
            // With it off, Play goes past the space check and fails with another message. Still no
            // game process starts.
            await Ui.WaitFor(() => messages.Any(m => m.Message != Resources.IsDiskFull));
            Assert.Null(home.MainViewModel.GameProcess);
        }
        finally
        {
            // The folder and the flag are restored so the other tests install and play normally.
            manager.ChangeInstallationFolder(folder);
            LauncherPrefs.DiskWarning = true;
        }
    }

    [AvaloniaFact]
    public async Task The_spark_top_up_opens_with_the_sites_balance_and_closes()
    {
        using var http = new HttpClient();
        await http.PostAsync($"{StandInServer.Address}/test/balance/player?value=275", null);
        var home = await HomeWithRam(8192);

        home.OpenSparkTopUpCommand.Execute(null);
        await Ui.WaitFor(() => home.IsSparkTopUpOpen && home.SparkBalance == 275);
        home.CloseSparkTopUpCommand.Execute(null);

        Assert.False(home.IsSparkTopUpOpen);
        await http.PostAsync($"{StandInServer.Address}/test/balance/player?value=150", null);
    }
}
