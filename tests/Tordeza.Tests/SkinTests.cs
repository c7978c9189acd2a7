/*
 * Drives the launcher's skin page view model through its commands against the server started for
 * the test run. It then checks the outcome both on the view model and by downloading what the
 * server now serves: the worn skin, the saved textures and the cape. Helpers open the page from
 * the home page and wait for its loads, await reactive commands as tasks, and treat a replaced
 * MineCards object as the sign that a reload finished. Tests that add skins sign in as "friend"
 * and delete them again. The last two tests render generated skins through SkinViewer and check
 * single pixels of the output.
 */
using System.Reactive;
using System.Reactive.Threading.Tasks;
using System.Windows.Input;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using Avalonia.VisualTree;
using Gml.Launcher.Core.Converters;
using Gml.Launcher.Core.Services;
using Gml.Launcher.ViewModels.Pages;
using Gml.Launcher.Views.Pages;
using ReactiveUI;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;
using Image = SixLabors.ImageSharp.Image;

namespace Tordeza.Tests;

/// <summary>
/// The skin page against the stand-in server. Read-only checks sign in as "player"; the ones that
/// change skins use "friend" and remove what they add.
/// </summary>
public class SkinTests
{
    /// <summary>
    /// One client shared by all tests, for reading the server's files directly rather than through
    /// the launcher.
    /// </summary>
    private static readonly HttpClient Http = new();
    /// <summary>
    /// Blue is SkinFile's default fill. TestSkin paints each region in its own colour, so a
    /// rendered pixel shows which region it came from.
    /// </summary>
    private static readonly Rgba32 Blue = new(0x33, 0x66, 0xCC), Red = new(0xCC, 0x22, 0x22), Yellow = new(0xEE, 0xDD, 0x11);

    /// <summary>The skin page opened from the home page's top bar, its library loaded.</summary>
    private static async Task<SkinPageViewModel> OpenSkins(OverviewPageViewModel home)
    {
        // Navigation pushes the new page onto the router's stack, so the page is found as the last
        // entry.
        home.GoSkinCommand.Execute(null);
        await Ui.WaitFor(() => home.MainViewModel.Router.NavigationStack.LastOrDefault() is SkinPageViewModel);
        var page = (SkinPageViewModel)home.MainViewModel.Router.NavigationStack.Last();
        // Both loads read the model type; the header's, which sets the balance, schedules its own
        // for the UI thread, and a late one would undo a toggle the test makes.
        await Ui.WaitFor(() => page.SavedCountText != "" && page.SparkBalance > 0);
        await Task.Delay(50);
        return page;
    }

    /// <summary>Leaves for the home page and comes back to a new skin page.</summary>
    private static async Task<SkinPageViewModel> Revisit(SkinPageViewModel page)
    {
        // Coming back builds a new view model, so anything read afterwards comes from a fresh load
        // rather than the old instance.
        page.HomeCommand.Execute(null);
        await Ui.WaitFor(() => page.MainViewModel.Router.NavigationStack.LastOrDefault() is OverviewPageViewModel);
        return await OpenSkins((OverviewPageViewModel)page.MainViewModel.Router.NavigationStack.Last());
    }

    /// <summary>
    /// The cast assumes every command passed is a ReactiveCommand&lt;T, Unit&gt;. Awaiting the
    /// observable's task waits for the command's work, whereas ICommand.Execute returns at once.
    /// </summary>
    private static Task Run<T>(ICommand command, T parameter) => ((ReactiveCommand<T, Unit>)command).Execute(parameter).ToTask();

    /// <summary>
    /// Commands without a parameter take Unit, so Unit.Default is passed.
    /// </summary>
    private static Task Run(ICommand command) => Run(command, Unit.Default);

    /// <summary>Runs a library command, then waits for the library it reloads.</summary>
    private static async Task RunAndReload<T>(SkinPageViewModel page, ICommand command, T parameter)
    {
        // The old reference is kept so the reload can be detected by reference inequality. This
        // only works when the reload assigns a new object rather than changing the existing one.
        var cards = page.MineCards;
        await Run(command, parameter);
        await Ui.WaitFor(() => page.MineCards != cards);
    }

    /// <summary>A skin PNG of one colour in a temp file; a slim one leaves the outer arm columns clear.</summary>
    private static string SkinFile(int width = 64, int height = 64, bool slim = false, Rgba32? colour = null)
    {
        // Every pixel starts in the one colour.
        using var image = new Image<Rgba32>(width, height, colour ?? Blue);
        // The loop condition checks slim, so nothing changes for a classic file. For a slim one,
        // columns 54 and 55 of rows 20 to 31 become transparent, which is 2 × 12 = 24 pixels.
        for (var y = 20; slim && y < 32; y++)
            image[54, y] = image[55, y] = new Rgba32(0, 0, 0, 0);
        // The GUID gives each call its own file, so files from different tests never collide.
        var path = Path.Combine(Path.GetTempPath(), $"skin-test-{Guid.NewGuid():N}.png");
        image.SaveAsPng(path);
        return path;
    }

    private static Task<HttpResponseMessage> Get(string path) => Http.GetAsync(StandInServer.Address + path);

    /// <summary>
    /// First throws when no saved or base card has the id, which fails the test at that point.
    /// </summary>
    private static SkinCardItem Card(SkinPageViewModel page, string id) =>
        page.SavedSkins.Concat(page.BaseSkins).First(s => s.Id == id);

    /// <summary>
    /// This matches the whole message exactly. Tests that only know part of a message use Contains
    /// instead.
    /// </summary>
    private static bool Shown(SkinPageViewModel page, string message) =>
        page.MainViewModel.Manager.Messages.Any(m => m.Message == message);

    private static async Task Delete(SkinPageViewModel page, SkinCardItem skin)
    {
        // DeleteSkinCommand takes no skin, so the card is opened in the editor first and the
        // delete acts on it.
        page.EditSkinCommand.Execute(skin);
        await RunAndReload(page, page.DeleteSkinCommand, Unit.Default);
    }

    [AvaloniaFact]
    public async Task The_library_shows_my_and_base_skins_as_rendered_cards_and_the_add_card()
    {
        // The "player" account is expected to have no saved skins, so the only card in MineCards
        // is the add card.
        var page = await OpenSkins(await LoginTests.SignIn("player", "player123"));
        // The view needs a shown window before its images and web view get built.
        var window = new Window { Width = 1400, Height = 900, Content = new SkinPageView { DataContext = page } };
        window.Show();

        Assert.Equal("0 из 5", page.SavedCountText);
        Assert.IsType<AddSkinCard>(Assert.Single(page.MineCards));
        Assert.Equal(["steve", "alex"], page.BaseSkins.Select(s => s.Id));
        Assert.True(page.CanAddSkin);
        // Waits until two Image controls have both a render source set and a loaded bitmap.
        await Ui.WaitFor(() => window.GetVisualDescendants().OfType<Avalonia.Controls.Image>()
            .Count(i => AsyncSkinRenderLoader.GetSource(i) is { Length: > 0 } && i.Source != null) == 2);
        // The preview web view loads a local HTML file. The script and font it needs are expected
        // beside that file.
        var preview = window.GetVisualDescendants().OfType<NativeWebView>().Single().Source!;
        Assert.EndsWith("skinview.html", preview.LocalPath);
        var folder = Path.GetDirectoryName(preview.LocalPath)!;
        Assert.True(File.Exists(Path.Combine(folder, "js", "skinview3d.bundle.js")));
        Assert.True(File.Exists(Path.Combine(folder, "MinecraftRus.ttf")));
        window.Close();
    }

    [AvaloniaFact]
    public async Task Adding_a_png_puts_it_in_my_skins_with_slim_arms_detected()
    {
        var page = await OpenSkins(await LoginTests.SignIn("friend", "friend123"));
        // The count is taken first because earlier tests may have left the account's library at
        // any size.
        var count = page.SavedSkins.Count;
        var file = SkinFile(slim: true);

        await RunAndReload(page, page.AddSkinCommand, file);

        // The new skin is expected to be added at the end of the list.
        var added = page.SavedSkins.Last();
        Assert.Equal(count + 1, page.SavedSkins.Count);
        Assert.True(added.IsSlim);
        // The server is expected to store the uploaded PNG byte for byte.
        Assert.Equal(File.ReadAllBytes(file), await (await Get($"/skins/saved/{added.Id}.png")).Content.ReadAsByteArrayAsync());
        await Delete(page, added);
    }

    [AvaloniaFact]
    public async Task A_file_that_is_not_a_64x64_png_is_refused_with_the_servers_error()
    {
        var page = await OpenSkins(await LoginTests.SignIn("friend", "friend123"));
        var count = page.SavedSkins.Count;

        // A 32×32 image is neither of the sizes accepted, so the server refuses it and the page
        // shows its message.
        await Run(page.AddSkinCommand, SkinFile(32, 32));

        await Ui.WaitFor(() => Shown(page, "Скин должен быть PNG 64×64 или 64×32"));
        Assert.Equal(count, page.SavedSkins.Count);
    }

    [AvaloniaFact]
    public async Task The_page_loads_the_online_count_on_the_ui_thread()
    {
        var home = await LoginTests.SignIn("player", "player123");
        home.GoSkinCommand.Execute(null);
        await Ui.WaitFor(() => home.MainViewModel.Router.NavigationStack.LastOrDefault() is SkinPageViewModel);
        var page = (SkinPageViewModel)home.MainViewModel.Router.NavigationStack.Last();
        // Collects property names raised off the UI thread. The lock is there because those
        // handlers may run on other threads.
        var offThread = new List<string?>();
        page.PropertyChanged += (_, e) => { if (!Dispatcher.UIThread.CheckAccess()) lock (offThread) offThread.Add(e.PropertyName); };

        // The library's load is waited for too, so none of the page's work outlives the test.
        await Ui.WaitFor(() => page.TotalOnline == 17 && page.SavedCountText != "" && page.SparkBalance > 0);
        // Only TotalOnline is checked. 17 is the count the server reports.
        Assert.DoesNotContain(nameof(page.TotalOnline), offThread);
    }

    [AvaloniaFact]
    public async Task A_locked_file_or_a_texture_that_fails_to_download_shows_the_error_and_keeps_the_page()
    {
        var page = await OpenSkins(await LoginTests.SignIn("friend", "friend123"));
        var count = page.SavedSkins.Count;
        var file = SkinFile();
        // FileShare.None keeps the command from opening the file while this stream is held. The
        // add runs inside the using block for that reason.
        using (new FileStream(file, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
            await Run(page.AddSkinCommand, file);
        // The error message is expected to include the file's path.
        await Ui.WaitFor(() => page.MainViewModel.Manager.Messages.Any(m => m.Message!.Contains(file)));
        Assert.Equal(count, page.SavedSkins.Count);

        // The worn skin is recorded so the test can show a failed wear leaves it unchanged.
        var worn = await Http.GetByteArrayAsync($"{StandInServer.Address}/api/launcher/skin/friend");
        // A base card whose texture URL the server answers with 404.
        page.EditSkinCommand.Execute(new SkinCardItem { Id = "steve", IsBase = true, Url = StandInServer.Address + "/skins/base/removed.png" });
        await Run(page.WearEditedCommand);
        await Ui.WaitFor(() => page.MainViewModel.Manager.Messages.Any(m => m.Message!.Contains("404")));
        // After the failed download the editor stays open and the worn skin is still the one
        // recorded before.
        Assert.True(page.IsEditorOpen);
        Assert.Equal(worn, await Http.GetByteArrayAsync($"{StandInServer.Address}/api/launcher/skin/friend"));
    }

    [AvaloniaFact]
    public async Task At_the_limit_the_add_card_goes_and_the_server_refuses_one_more()
    {
        var page = await OpenSkins(await LoginTests.SignIn("friend", "friend123"));
        var before = page.SavedSkins.Select(s => s.Id).ToList();
        // Adds from whatever count the account already has until the page reports no room.
        while (page.CanAddSkin)
            await RunAndReload(page, page.AddSkinCommand, SkinFile());

        Assert.DoesNotContain(page.MineCards, c => c is AddSkinCard);
        Assert.Equal("5 из 5", page.SavedCountText);
        // Running the command directly bypasses the missing add card, so this time the server
        // itself has to refuse.
        await Run(page.AddSkinCommand, SkinFile());
        await Ui.WaitFor(() => Shown(page, "Достигнут лимит: 5 скинов"));

        // ToList takes a snapshot because each Delete reloads SavedSkins. Card then looks up the
        // current object for that id.
        foreach (var skin in page.SavedSkins.Where(s => !before.Contains(s.Id)).ToList())
            await Delete(page, Card(page, skin.Id));
    }

    [AvaloniaFact]
    public async Task Wearing_a_saved_or_a_base_skin_marks_it_and_puts_it_on_the_player()
    {
        var page = await OpenSkins(await LoginTests.SignIn("friend", "friend123"));
        // The skin is red so its bytes differ from both base skins.
        await RunAndReload(page, page.AddSkinCommand, SkinFile(colour: Red));
        var mine = page.SavedSkins.Last().Id;

        await RunAndReload(page, page.WearSkinCommand, Card(page, mine));
        Assert.True(Card(page, mine).IsWorn);
        // The worn texture the server serves must equal the saved file.
        Assert.Equal(await Http.GetByteArrayAsync($"{StandInServer.Address}/skins/saved/{mine}.png"),
            await Http.GetByteArrayAsync($"{StandInServer.Address}/api/launcher/skin/friend"));

        await RunAndReload(page, page.WearSkinCommand, Card(page, "alex"));
        Assert.True(Card(page, "alex").IsWorn);
        Assert.False(Card(page, mine).IsWorn);
        // Wearing the base "alex" skin is expected to switch the model to slim.
        Assert.True(page.IsSlimModel);
        Assert.Equal(await Http.GetByteArrayAsync($"{StandInServer.Address}/skins/base/alex.png"),
            await Http.GetByteArrayAsync($"{StandInServer.Address}/api/launcher/skin/friend"));
        await Delete(page, Card(page, mine));
    }

    [AvaloniaFact]
    public async Task The_editor_replaces_the_texture_and_arms_uploads_a_cape_then_removes_it_with_the_skin()
    {
        var page = await OpenSkins(await LoginTests.SignIn("friend", "friend123"));
        await RunAndReload(page, page.AddSkinCommand, SkinFile());
        var id = page.SavedSkins.Last().Id;
        var texture = SkinFile(colour: Yellow);
        // The cape is 64×32 and filled red.
        var cape = Path.Combine(Path.GetTempPath(), $"cape-test-{Guid.NewGuid():N}.png");
        using (var capeImage = new Image<Rgba32>(64, 32, Red))
            capeImage.SaveAsPng(cape);

        // These editor commands only stage changes. The preview already points at the new texture
        // before anything is saved.
        page.EditSkinCommand.Execute(Card(page, id));
        page.EditReplaceTextureCommand.Execute(texture);
        page.EditSlimCommand.Execute(null);
        page.EditUploadCapeCommand.Execute(cape);
        Assert.Equal(texture, page.EditPreviewUrl);
        // Saving applies the staged texture, arms and cape in one step and closes the editor.
        await RunAndReload(page, page.SaveEditCommand, Unit.Default);

        Assert.False(page.IsEditorOpen);
        Assert.True(Card(page, id).IsSlim);
        Assert.Equal(File.ReadAllBytes(texture), await Http.GetByteArrayAsync($"{StandInServer.Address}/skins/saved/{id}.png"));
        Assert.True(page.HasCape);
        Assert.True((await Get("/api/launcher/cape/friend")).IsSuccessStatusCode);

        // Reopening the editor shows the cape as present. Choosing no cape and then deleting
        // removes the cape together with the skin.
        page.EditSkinCommand.Execute(Card(page, id));
        Assert.False(page.EditCapeNone);
        page.EditCapeNoneCommand.Execute(null);
        await RunAndReload(page, page.DeleteSkinCommand, Unit.Default);

        Assert.DoesNotContain(page.SavedSkins, s => s.Id == id);
        Assert.False(page.HasCape);
        Assert.False((await Get("/api/launcher/cape/friend")).IsSuccessStatusCode);
    }

    [AvaloniaFact]
    public async Task The_editor_wears_a_base_skin_with_other_arms_and_adds_it_to_my_skins()
    {
        var page = await OpenSkins(await LoginTests.SignIn("friend", "friend123"));
        var steve = await Http.GetByteArrayAsync($"{StandInServer.Address}/skins/base/steve.png");

        page.EditSkinCommand.Execute(Card(page, "steve"));
        Assert.True(page.EditingIsBase);
        // The slim toggle changes only the model. The worn texture stays steve's bytes.
        page.EditSlimCommand.Execute(null);
        await RunAndReload(page, page.WearEditedCommand, Unit.Default);
        Assert.Equal(steve, await Http.GetByteArrayAsync($"{StandInServer.Address}/api/launcher/skin/friend"));
        Assert.True(page.IsSlimModel);

        // This second edit session has no slim toggle, and the copy it adds is expected to be
        // classic.
        page.EditSkinCommand.Execute(Card(page, "steve"));
        await RunAndReload(page, page.AddEditedToMineCommand, Unit.Default);
        var added = page.SavedSkins.Last();
        Assert.False(added.IsSlim);
        Assert.Equal(steve, await Http.GetByteArrayAsync(added.Url));
        await Delete(page, added);
    }

    [AvaloniaFact]
    public async Task The_model_type_is_saved_on_the_server_and_read_back_on_the_next_visit()
    {
        var page = await OpenSkins(await LoginTests.SignIn("friend", "friend123"));

        // Choosing a model rewrites the preview page's script with the model type. The revisit
        // then shows the choice was also stored on the server.
        await Run(page.SelectSlimModelCommand);
        Assert.Contains("const modelType = \"slim\";", File.ReadAllText(page.WebViewUrl.LocalPath));
        page = await Revisit(page);
        Assert.True(page.IsSlimModel);

        await Run(page.SelectClassicModelCommand);
        page = await Revisit(page);
        Assert.False(page.IsSlimModel);
        Assert.Contains("const modelType = \"default\";", File.ReadAllText(page.WebViewUrl.LocalPath));
    }

    /// <summary>
    /// Red face with one blue hat pixel at its top left corner, a blue left arm and, on a 64×64
    /// skin, a yellow right arm.
    /// </summary>
    private static MemoryStream TestSkin(int height)
    {
        // Pixels left unpainted stay transparent.
        using var image = new Image<Rgba32>(64, height);
        // The face occupies columns 8 to 15 and rows 8 to 15.
        for (var x = 8; x < 16; x++)
        for (var y = 8; y < 16; y++)
            image[x, y] = Red;
        image[40, 8] = Blue;
        // The blue arm occupies columns 44 to 47 and rows 20 to 31. On a 64-high skin, the yellow
        // arm sits 8 columns left and 32 rows lower; for example row 20 maps to row 52.
        for (var y = 20; y < 32; y++)
        for (var x = 0; x < 4; x++)
        {
            image[44 + x, y] = Blue;
            if (height == 64)
                image[36 + x, 32 + y] = Yellow;
        }

        // The stream is returned with its position at the end, so callers rewind it before
        // reading.
        var stream = new MemoryStream();
        image.SaveAsPng(stream);
        return stream;
    }

    private static Image<Rgba32> Render(int height, Func<Stream, byte[]> render)
    {
        using var stream = TestSkin(height);
        stream.Position = 0;
        return Image.Load<Rgba32>(render(stream));
    }

    [AvaloniaFact]
    public void A_64x64_skin_gives_a_head_with_its_hat_and_a_front_with_its_own_right_arm()
    {
        // Skin pixel (40, 8) is blue and lands on the head image's top-left corner. The face's
        // bottom-right corner stays red.
        using var head = Render(64, s => SkinViewer.GetHead(s, 64));
        Assert.Equal((64, 64), (head.Width, head.Height));
        Assert.Equal(Blue, head[0, 0]);
        Assert.Equal(Red, head[63, 63]);

        // At 128×256, each skin pixel covers 8 output pixels. Point (40, 40) falls in the face, x
        // 8 falls in column 1 (blue), and x 104 falls in column 13 (yellow).
        using var front = Render(64, s => SkinViewer.GetFront(s, 128));
        Assert.Equal((128, 256), (front.Width, front.Height));
        Assert.Equal(Red, front[40, 40]);
        Assert.Equal(Blue, front[8, 80]);
        Assert.Equal(Yellow, front[104, 80]);
    }

    [AvaloniaFact]
    public void A_64x32_skin_gives_a_head_and_a_front_with_the_left_arm_mirrored()
    {
        using var head = Render(32, s => SkinViewer.GetHead(s, 64));
        Assert.Equal(Red, head[63, 63]);

        // A 64-high skin has no yellow region, so column 13 is expected to repeat the blue arm.
        using var front = Render(32, s => SkinViewer.GetFront(s, 128));
        Assert.Equal((128, 256), (front.Width, front.Height));
        Assert.Equal(Blue, front[8, 80]);
        Assert.Equal(Blue, front[104, 80]);
    }
}
