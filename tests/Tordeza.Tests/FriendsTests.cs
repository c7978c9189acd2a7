using System.Globalization;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Reactive;
using System.Reactive.Linq;
using System.Text.Json;
using System.Windows.Input;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Interactivity;
using Gml.Launcher.Assets.Resources;
using Gml.Launcher.Core.Services;
using Gml.Launcher.Models;
using Gml.Launcher.ViewModels.Components;
using Gml.Launcher.ViewModels.Pages;
using Gml.Launcher.Views.Controls;
using ReactiveUI;
using Splat;

namespace Tordeza.Tests;

public class FriendsTests
{
    /// <summary>
    /// One client serves every account; the bearer token goes on each request, not on the client,
    /// so calls for different accounts don't mix tokens.
    /// </summary>
    private static readonly HttpClient Http = new();
    private static string Friends => StandInServer.Address + "/api/launcher/friends";

    /// <summary>
    /// A null twoFactorCode is still sent, as JSON null. If the response has no accessToken,
    /// GetProperty throws, so a failed sign-in fails the test here.
    /// </summary>
    private static async Task<string> Token(string login, string password, string? twoFactorCode = null)
    {
        var response = await Http.PostAsJsonAsync(StandInServer.Address + "/api/v1/auth/signin", new { login, password, twoFactorCode });
        return (await response.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("accessToken").GetString()!;
    }

    /// <summary>
    /// A body of null sends no content, as for the GET of the lists. EnsureSuccessStatusCode makes
    /// any refused action throw at its own call rather than at a later assertion.
    /// </summary>
    private static async Task<JsonElement> Send(string token, HttpMethod method, object? body = null)
    {
        using var request = new HttpRequestMessage(method, Friends) { Content = body == null ? null : JsonContent.Create(body) };
        request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
        using var response = await Http.SendAsync(request);
        response.EnsureSuccessStatusCode();
        return await response.Content.ReadFromJsonAsync<JsonElement>();
    }

    private static Task<JsonElement> Act(string token, object body) => Send(token, HttpMethod.Post, body);

    /// <summary>
    /// The other account accepts by the friendshipId that the add response returns. So the add must
    /// succeed first.
    /// </summary>
    private static async Task Befriend(string me, string other, string otherName)
    {
        var added = await Act(me, new { action = "add", username = otherName });
        await Act(other, new { action = "accept", friendshipId = added.GetProperty("friendshipId").GetString() });
    }

    /// <summary>Removes the account's friendships and requests (and with them the invites).</summary>
    private static async Task Clear(string token)
    {
        // The lists are read once, then each group is ended with its matching action: friends
        // removed, incoming rejected, outgoing cancelled.
        var list = await Send(token, HttpMethod.Get);
        foreach (var (group, action) in new[] { ("friends", "remove"), ("incoming", "reject"), ("outgoing", "cancel") })
        foreach (var entry in list.GetProperty(group).EnumerateArray())
            await Act(token, new { action, friendshipId = entry.GetProperty("friendshipId").GetString() });
    }

    /// <summary>Runs a command of the panel to its end.</summary>
    private static async Task Run<T>(ICommand command, T parameter) => await ((ReactiveCommand<T, Unit>)command).Execute(parameter);

    /// <summary>Runs the test on player's home page, with player's friends list empty before and after.</summary>
    private static async Task OnHome(Func<OverviewPageViewModel, FriendsViewModel, string, Task> test)
    {
        var home = await LoginTests.SignIn("player", "player123");
        var me = home.User.AccessToken;
        // Clearing before the test keeps leftovers from an earlier failed run from changing the
        // counts. The finally clears again even when an assertion throws.
        await Clear(me);
        try
        {
            await test(home, home.Friends, me);
        }
        finally
        {
            await Clear(me);
        }
    }

    [AvaloniaFact]
    public Task The_lists_group_friends_by_presence() => OnHome(async (_, vm, me) =>
    {
        var friend = await Token("friend", "friend123");
        var guard = await Token("guard", "guard123", "246810");
        // The state value is the key that the next call reads the discord session's token back
        // with.
        await Http.GetAsync(StandInServer.Address + "/auth/discord?state=friends-tests");
        var discord = (await Http.GetFromJsonAsync<JsonElement>(StandInServer.Address + "/api/v1/auth/discord/friends-tests")).GetProperty("accessToken").GetString()!;
        await Befriend(me, friend, "friend");
        await Befriend(me, guard, "guard");
        await Befriend(me, discord, "discord_user");
        // A heartbeat with a profile name counts as playing. A null profile name counts as in the
        // launcher. Without a heartbeat, discord_user stays offline.
        await Act(friend, new { action = "heartbeat", profileName = "Military" });
        await Act(guard, new { action = "heartbeat", profileName = (string?)null });

        await vm.LoadFriendsAsync();

        await Ui.WaitFor(() => vm.FriendsCount == 3);
        Assert.Equal("Military", Assert.Single(vm.PlayingFriends).CurrentProfileName);
        Assert.Equal("guard", Assert.Single(vm.LauncherFriends).User.Username);
        Assert.Equal("discord_user", Assert.Single(vm.OfflineFriends).User.Username);
        // Online counts playing and in-launcher friends: 1 + 1 = 2. The offline friend is left
        // out.
        Assert.Equal(2, vm.OnlineFriendsCount);
    });

    [AvaloniaFact]
    public Task Adding_sends_a_request_and_names_an_unknown_player_or_an_existing_request() => OnHome(async (_, vm, _) =>
    {
        var culture = Resources.Culture;
        // The culture is switched so the status texts below compare against their Russian
        // resources. The finally puts it back for other tests.
        Resources.Culture = new CultureInfo("ru");
        try
        {
            Task Add(string name)
            {
                vm.SearchText = name;
                return Run(vm.AddFriendCommand, Unit.Default);
            }

            await Add("friend");
            Assert.Equal("friend", Assert.Single(vm.OutgoingRequests).User.Username);
            // A sent request empties the search box.
            Assert.Equal("", vm.SearchText);

            await Add("nobody");
            Assert.Equal("Такого игрока нет", vm.StatusMessage);
            await Add("friend");
            Assert.Equal("Заявка или дружба уже существует", vm.StatusMessage);
        }
        finally
        {
            Resources.Culture = culture;
        }
    });

    [AvaloniaFact]
    public Task Accepting_a_request_makes_a_friend() => OnHome(async (_, vm, _) =>
    {
        var friend = await Token("friend", "friend123");
        await Act(friend, new { action = "add", username = "player" });
        await vm.LoadFriendsAsync();
        await Ui.WaitFor(() => vm.IncomingRequests.Count == 1);

        await Run(vm.AcceptFriendRequestCommand, vm.IncomingRequests[0]);

        Assert.Empty(vm.IncomingRequests);
        Assert.Equal(1, vm.FriendsCount);
        // Reading the friend's own list shows the acceptance reached the server, not only this
        // view model.
        Assert.Equal("player", (await Send(friend, HttpMethod.Get)).GetProperty("friends")[0].GetProperty("user").GetProperty("username").GetString());
    });

    [AvaloniaFact]
    public Task An_invite_reaches_an_online_friend_and_an_accepted_invite_launches_its_profile() => OnHome(async (home, vm, me) =>
    {
        // Automatic RAM: the accepted invite's launch asks nothing first.
        await Locator.Current.GetService<ISettingsService>()!.UpdateSettingsAsync(new SettingsInfo(900, 600, false, true, 1024, null));
        var friend = await Token("friend", "friend123");
        await Befriend(me, friend, "friend");
        // A null-profile heartbeat places the friend in LauncherFriends, which is the list the
        // invite is taken from.
        await Act(friend, new { action = "heartbeat", profileName = (string?)null });
        await Ui.WaitFor(() => home.SelectedMode != null);
        await vm.LoadFriendsAsync();
        await Ui.WaitFor(() => vm.LauncherFriends.Count == 1);

        await Run(vm.InviteFriendCommand, vm.LauncherFriends[0]);
        Assert.True(vm.LauncherFriends[0].HasOutgoingInvite);
        var invite = (await Send(friend, HttpMethod.Get)).GetProperty("friends")[0].GetProperty("incomingInvite");
        Assert.Equal(home.SelectedMode!.Name, invite.GetProperty("profileName").GetString());

        // The friend invites back with another profile. Accepting it switches the selected mode to
        // Industrial.
        await Act(friend, new { action = "invite", username = "player", profileName = "Industrial" });
        await vm.LoadFriendsAsync();
        await Ui.WaitFor(() => vm.LauncherFriends.FirstOrDefault()?.HasIncomingInvite == true);
        await Run(vm.AcceptInviteCommand, vm.LauncherFriends[0]);

        await Ui.WaitFor(() => home.IsGameRunning, 30);
        // The started game is killed so its process does not outlive the test.
        home.MainViewModel.GameProcess!.Kill();
        Assert.Equal("Industrial", home.SelectedMode!.Name);
        var outgoing = (await Send(friend, HttpMethod.Get)).GetProperty("friends")[0].GetProperty("outgoingInvite");
        // Accepting the invite clears it on the friend's side.
        Assert.Equal(JsonValueKind.Null, outgoing.ValueKind);
    });

    [AvaloniaFact]
    public Task In_the_background_a_request_shows_a_toast_whose_button_accepts_it() => OnHome(async (_, vm, _) =>
    {
        var toasts = new List<SystemToastWindow>();
        // The handler is registered before the request so the toast's opening is caught. Disposing
        // it at the end removes the handler.
        using var opened = Window.WindowOpenedEvent.AddClassHandler(typeof(SystemToastWindow), (sender, _) => toasts.Add((SystemToastWindow)sender!));
        var friend = await Token("friend", "friend123");
        // Only with the launcher in the background does a request show a system toast. The finally
        // resets the flag so later tests get no toasts.
        SystemToasts.LauncherInBackground = true;
        try
        {
            await Act(friend, new { action = "add", username = "player" });
            await vm.LoadFriendsAsync();
            await Ui.WaitFor(() => toasts.Count == 1);

            toasts[0].FindControl<Button>("PrimaryButton")!.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));

            await Ui.WaitFor(() => vm.FriendsCount == 1);
            Assert.False(toasts[0].IsVisible);
        }
        finally
        {
            SystemToasts.LauncherInBackground = false;
        }
    });
}
