using Avalonia.Headless.XUnit;
using Gml.Launcher.ViewModels.Pages;

namespace Tordeza.Tests;

public class ModsTests
{
    /// <summary>
    /// The mods page of the Military profile (optional mod on the server: minimap), opened from the
    /// home page as it does, over a mods folder holding the given files.
    /// </summary>
    private static async Task<(OverviewPageViewModel Home, ModsPageViewModel Page, string Mods)> OpenModsPage(params string[] files)
    {
        var home = await LoginTests.SignIn("player", "player123");
        await Ui.WaitFor(() => home.Profiles.Any(p => p.Name == "Military"));
        var profile = home.Profiles.First(p => p.Name == "Military");
        // Same layout that the launcher downloads into: <installation>/game data/<profile>/mods.
        var mods = Path.Combine(home.GmlManager.InstallationDirectory, "game data", profile.Name, "mods");
        Directory.CreateDirectory(mods);
        // Each file's content is just its own name.
        foreach (var file in files)
            File.WriteAllText(Path.Combine(mods, file), file);
        var page = new ModsPageViewModel(home.MainViewModel, profile, home.User, home.GmlManager, home.SystemService, home, home.LauncherImagesService);
        // Either list filling shows that the page has read the folder and the server's list.
        await Ui.WaitFor(() => page.HasServerMods || page.HasClientMods);
        return (home, page, mods);
    }

    [AvaloniaFact]
    public async Task Jars_split_into_required_and_optional_by_the_servers_list_and_own_installs_and_known_ones_get_icons()
    {
        var (_, page, mods) = await OpenModsPage("core.jar", "sodium-fabric.jar", "minimap.jar", "client_mod_lithium-1.2.0-mc1.20.1.jar");
        try
        {
            // DisplayName drops ".jar". core and sodium-fabric are the ones the server lists as
            // required.
            Assert.Equal(["core", "sodium-fabric"], page.ServerMods.Select(m => m.DisplayName));
            // The installed client_mod_ file and the server's optional minimap land in the
            // optional list.
            Assert.Equal(["client_mod_lithium-1.2.0-mc1.20.1", "minimap"], page.ClientMods.Select(m => m.DisplayName));
            // Icons are fetched in list order, so "core" was searched before "lithium".
            await Ui.WaitFor(() => page.ClientMods[0].IconUrl?.EndsWith("/modrinth/icons/lithium.png") == true);
            Assert.EndsWith("/modrinth/icons/sodium.png", page.ServerMods[1].IconUrl);
            Assert.Null(page.ServerMods[0].IconUrl);
        }
        finally { Directory.Delete(mods, true); }
    }

    [AvaloniaFact]
    public async Task Search_lists_hits_and_drops_blocked_projects()
    {
        var (_, page, mods) = await OpenModsPage("core.jar");
        try
        {
            page.SearchQuery = "sodium";
            page.SearchCommand.Execute(null);
            await Ui.WaitFor(() => page.HasSearchResults);
            var hit = page.SearchResults[0];
            Assert.Equal(("Sodium", 52_000_000L), (hit.Title, hit.Downloads));
            Assert.EndsWith("/modrinth/icons/sodium.png", hit.IconUrl);

            // The server finds "Xray Ultimate"; the filter drops it, so nothing is found.
            page.SearchQuery = "ultimate";
            page.SearchCommand.Execute(null);
            await Ui.WaitFor(() => page.HasNoResults);
            Assert.Empty(page.SearchResults);
        }
        finally { Directory.Delete(mods, true); }
    }

    [AvaloniaFact]
    public async Task A_blocked_query_shows_its_error_without_searching()
    {
        var (_, page, mods) = await OpenModsPage("core.jar");
        try
        {
            page.SearchQuery = "Kill Aura";
            page.SearchCommand.Execute(null);
            // A blocked query sets SearchError with no request. HasNoResults stays false, unlike
            // an empty search.
            await Ui.WaitFor(() => page.HasSearched);
            Assert.Equal("Поиск запрещённых модификаций заблокирован", page.SearchError);
            Assert.False(page.HasNoResults);
            Assert.Empty(page.SearchResults);
        }
        finally { Directory.Delete(mods, true); }
    }

    [AvaloniaFact]
    public async Task Install_puts_the_jar_for_the_game_version_in_the_folder_and_remove_takes_it_away()
    {
        var (_, page, mods) = await OpenModsPage("core.jar");
        try
        {
            // Installing needs only the slug. The version is picked for the profile's game
            // version.
            var sodium = new ModrinthProject { Slug = "sodium" };
            page.InstallModCommand.Execute(sodium);
            await Ui.WaitFor(() => page.HasClientMods);
            // The name is client_mod_<slug>-<mod version>-mc<game version>.jar, e.g. sodium 1.2.0
            // for 1.20.1.
            var jar = Path.Combine(mods, "client_mod_sodium-1.2.0-mc1.20.1.jar");
            Assert.True(File.Exists(jar));
            var installed = Assert.Single(page.ClientMods);

            page.RemoveModCommand.Execute(installed);
            await Ui.WaitFor(() => page.NoClientMods);
            Assert.False(File.Exists(jar));

            // A required mod stays.
            page.RemoveModCommand.Execute(page.ServerMods[0]);
            Assert.True(File.Exists(Path.Combine(mods, "core.jar")));
        }
        finally { Directory.Delete(mods, true); }
    }

    [AvaloniaFact]
    public async Task Home_returns_to_the_home_page()
    {
        var (home, page, mods) = await OpenModsPage("core.jar");
        try
        {
            // Navigating first puts the mods page on top of the stack. Subscribe is what runs the
            // navigation.
            home.MainViewModel.Router.Navigate.Execute(page).Subscribe();
            await Ui.WaitFor(() => home.MainViewModel.Router.NavigationStack.Last() == page);
            page.HomeCommand.Execute(null);
            await Ui.WaitFor(() => home.MainViewModel.Router.NavigationStack.Last() == home);
        }
        finally { Directory.Delete(mods, true); }
    }
}
