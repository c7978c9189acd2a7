/*
 * Runs the launcher's friends panel: it talks to a friends web API over HTTP with a bearer token,
 * rebuilds observable lists of friends and friend requests, and raises notifications for new
 * invites, new requests and friends coming online. The constructor wires the commands, starts a
 * 12-second poll timer and stops the previously active instance through the static _active field.
 * Each poll refreshes the own profile, sends a heartbeat with the selected profile, then silently
 * reloads the lists. Every user action is a JSON POST with an "action" field to the same endpoint,
 * answered as an ApiResult instead of an exception.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reactive;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using GamerVII.Notification.Avalonia;
using Avalonia.Threading;
using Avalonia.Controls;
using Gml.Client;
using Gml.Launcher.Assets.Resources;
using Gml.Launcher.Core.Services;
using Gml.Launcher.Views;
using Gml.Launcher.Views.Controls;
using ReactiveUI;
using Gml.Launcher.ViewModels.Pages;
using ReactiveUI.Fody.Helpers;
using System.Net.Http.Json;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;

namespace Gml.Launcher.ViewModels.Components;

/// <summary>
/// ReactiveObject whose [Reactive] properties raise change notifications, so the panel rebinds
/// whenever a whole collection or flag is replaced.
/// </summary>
public class FriendsViewModel : ReactiveObject
{
    /// <summary>
    /// Kept without any "Bearer " prefix; when empty, LoadFriendsAsync shows a sign-in message and
    /// PollAsync does nothing.
    /// </summary>
    private readonly string _accessToken;
    /// <summary>
    /// Username from the constructor, used whenever CurrentUsername is blank, for example before
    /// the profile call succeeds.
    /// </summary>
    private readonly string _fallbackUsername;
    /// <summary>
    /// Read at invite and heartbeat time, not stored, so the latest selection is always sent.
    /// </summary>
    private readonly Func<string?>? _selectedProfileNameProvider;
    private readonly Func<string, Task>? _launchProfileByName;
    /// <summary>
    /// When null, ShowNotification does nothing and the in-app branches of the Show* methods are
    /// skipped; system toasts are not affected.
    /// </summary>
    private readonly INotificationMessageManager? _notifications;
    /// <summary>
    /// The most recently constructed instance; a new instance stops the old one's timer so two
    /// panels do not poll and notify twice.
    /// </summary>
    private static FriendsViewModel? _active;
    private readonly DispatcherTimer _pollTimer;
    /// <summary>
    /// Ids already announced; each set is pruned to what the server last returned, so an id that
    /// disappears and comes back is announced again.
    /// </summary>
    private readonly HashSet<string> _knownInviteIds = new();
    private readonly HashSet<string> _knownFriendRequestIds = new();
    private readonly HashSet<string> _knownOnlineFriendIds = new();
    /// <summary>
    /// Friendship ids whose next online transition must stay silent because an invite alert already
    /// covered them.
    /// </summary>
    private readonly HashSet<string> _suppressOnlineNotificationFor = new();
    /// <summary>
    /// Serializes the three notification passes, which read and write the known-id sets together.
    /// </summary>
    private readonly object _notifyGate = new();
    /// <summary>
    /// False until the first presence pass, which only records who is online so friends already
    /// online at startup raise no alerts.
    /// </summary>
    private bool _friendPresenceInitialized;
    /// <summary>
    /// Set once by StopPolling; after that, polls and reloads on this instance return at once.
    /// </summary>
    private bool _stopped;

    public FriendsViewModel(
        string accessToken,
        string username,
        string? avatarUrl = null,
        Func<string?>? selectedProfileNameProvider = null,
        Func<string, Task>? launchProfileByName = null,
        INotificationMessageManager? notifications = null)
    {
        SearchText = "";
        StatusMessage = "";
        Friends = new ObservableCollection<FriendDto>();
        PlayingFriends = new ObservableCollection<FriendDto>();
        LauncherFriends = new ObservableCollection<FriendDto>();
        OfflineFriends = new ObservableCollection<FriendDto>();
        IncomingRequests = new ObservableCollection<FriendRequestDto>();
        OutgoingRequests = new ObservableCollection<FriendRequestDto>();
        CurrentUsername = "";
        CurrentAvatarUrl = "";
        // Offline until the token check below, which can switch it to online.
        CurrentPresenceText = Resources.FriendsOffline;
        CurrentPresenceColor = "#9AA3B8";

        // Example: "  Bearer abc " becomes "abc"; null or blank becomes empty.
        _accessToken = NormalizeAccessToken(accessToken);
        _fallbackUsername = username?.Trim() ?? string.Empty;
        _selectedProfileNameProvider = selectedProfileNameProvider;
        _launchProfileByName = launchProfileByName;
        _notifications = notifications;
        CurrentUsername = _fallbackUsername;
        // Without a supplied avatar URL, the site skin URL for the username is used;
        // EnsureProfileAsync later replaces it either way.
        CurrentAvatarUrl = !string.IsNullOrWhiteSpace(avatarUrl)
            ? avatarUrl.Trim()
            : BuildSiteSkinUrl(_fallbackUsername);
        // Shows online only when a token exists; no server call confirms it at this point.
        UpdateCurrentPresenceState(!string.IsNullOrWhiteSpace(_accessToken));

        // Sends an "add" action for the trimmed search text; blank text sends nothing.
        AddFriendCommand = ReactiveCommand.CreateFromTask(async () =>
        {
            if (string.IsNullOrWhiteSpace(SearchText)) return;
            var result = await SendActionAsync(new { action = "add", username = SearchText.Trim() });
            if (!result.Ok)
            {
                // 404 means no such player, 409 means a request or friendship already exists, and
                // any other failure (including network errors mapped to 503) gives the generic
                // message.
                StatusMessage = result.StatusCode switch
                {
                    HttpStatusCode.NotFound => L("Player not found", "Такого игрока нет", "Гравця не знайдено"),
                    HttpStatusCode.Conflict => L("A request or friendship already exists", "Заявка или дружба уже существует", "Заявка або дружба вже існує"),
                    _ => L("Failed to add friend", "Не удалось добавить в друзья", "Не вдалося додати друга"),
                };
                return;
            }

            SearchText = "";
            ShowNotification(
                L("Request sent", "Заявка отправлена", "Заявку надіслано"),
                L("The friend request was sent successfully", "Новая заявка в друзья успешно отправлена", "Запит у друзі успішно надіслано"),
                "#D94AA8");
            // Awaiting the status first delays the reload by the 1800 ms in
            // SetTemporaryStatusAsync; the reload here is not silent, so the loading flag shows.
            await SetTemporaryStatusAsync(L("Friend request sent", "Заявка в друзья отправлена", "Запит у друзі надіслано"));
            await LoadFriendsAsync();
        });

        // The command parameter is the friendship id, not the user id.
        RemoveFriendCommand = ReactiveCommand.CreateFromTask<string>(async (friendshipId) =>
        {
            var result = await SendActionAsync(new { action = "remove", friendshipId });
            if (!result.Ok)
            {
                StatusMessage = L("Failed to remove friend", "Не удалось удалить из друзей", "Не вдалося видалити друга");
                return;
            }

            await SetTemporaryStatusAsync(L("Friend removed", "Друг удалён", "Друга видалено"));
            await LoadFriendsAsync();
        });

        JoinFriendCommand = ReactiveCommand.CreateFromTask<FriendDto>(JoinFriendAsync);
        InviteFriendCommand = ReactiveCommand.CreateFromTask<FriendDto>(InviteFriendAsync);
        AcceptInviteCommand = ReactiveCommand.CreateFromTask<FriendDto>(AcceptInviteAsync);
        DeclineInviteCommand = ReactiveCommand.CreateFromTask<FriendDto>(DeclineInviteAsync);
        AcceptFriendRequestCommand = ReactiveCommand.CreateFromTask<FriendRequestDto>(AcceptFriendRequestAsync);
        RejectFriendRequestCommand = ReactiveCommand.CreateFromTask<FriendRequestDto>(RejectFriendRequestAsync);
        CancelOutgoingRequestCommand = ReactiveCommand.CreateFromTask<FriendRequestDto>(CancelOutgoingRequestAsync);

        // The timer runs on the UI dispatcher, so each tick's PollAsync starts on the UI thread.
        _pollTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(12) };
        _pollTimer.Tick += async (_, _) => await PollAsync();
        _pollTimer.Start();
        // Done after this timer is created; the previous instance keeps its own list state but
        // stops polling and reloading.
        _active?.StopPolling();
        _active = this;

        // Polls once right away instead of waiting 12 seconds for the first tick.
        _ = Dispatcher.UIThread.InvokeAsync(async () => await PollAsync());
    }

    public ICommand AddFriendCommand { get; }
    public ICommand RemoveFriendCommand { get; }
    public ICommand JoinFriendCommand { get; }
    public ICommand InviteFriendCommand { get; }
    public ICommand AcceptInviteCommand { get; }
    public ICommand DeclineInviteCommand { get; }
    public ICommand AcceptFriendRequestCommand { get; }
    public ICommand RejectFriendRequestCommand { get; }
    public ICommand CancelOutgoingRequestCommand { get; }

    /// <summary>
    /// Also blocks later LoadFriendsAsync calls from commands on this instance, because that method
    /// checks the same flag.
    /// </summary>
    private void StopPolling()
    {
        _stopped = true;
        _pollTimer.Stop();
    }

    /// <summary>
    /// Fetches the friends document and swaps every list in one UI-thread step. Silent mode, used
    /// by polls and follow-up reloads, leaves IsLoading alone and keeps failures out of
    /// StatusMessage, except the HTTP error message.
    /// </summary>
    public async Task LoadFriendsAsync(bool silent = false)
    {
        if (_stopped)
            return;

        if (!silent)
            IsLoading = true;

        if (string.IsNullOrWhiteSpace(_accessToken))
        {
            StatusMessage = L("Please sign in again", "Нужен повторный вход", "Потрібно увійти знову");
            // Cleared even in silent mode, since this branch returns before the finally block is
            // entered.
            IsLoading = false;
            return;
        }

        try
        {
            var request = CreateAuthorizedRequest(HttpMethod.Get, ApiBase);
            var resp = await Http.SendAsync(request);
            if (!resp.IsSuccessStatusCode)
            {
                // The error body is read and discarded; only the status code picks the message,
                // with 401 asking the user to sign in again.
                await resp.Content.ReadAsStringAsync();
                StatusMessage = resp.StatusCode == HttpStatusCode.Unauthorized
                    ? L("Please sign in again", "Нужен повторный вход", "Потрібно увійти знову")
                    : L("Failed to load friends", "Не удалось загрузить друзей", "Не вдалося завантажити друзів");
                return;
            }

            var json = await resp.Content.ReadAsStringAsync();
            using var doc = JsonDocument.Parse(json);

            var list = new ObservableCollection<FriendDto>();
            var incomingRequests = ParseRequests(doc.RootElement, "incoming");
            var outgoingRequests = ParseRequests(doc.RootElement, "outgoing");
            // Unlike request parsing, friendshipId, user, id and username are read with
            // GetProperty, so an entry missing one throws and the whole load falls into the catch
            // below.
            if (doc.RootElement.TryGetProperty("friends", out var arr))
            {
                foreach (var el in arr.EnumerateArray())
                {
                    var userEl = el.GetProperty("user");
                    list.Add(new FriendDto
                    {
                        FriendshipId = el.GetProperty("friendshipId").GetString() ?? "",
                        User = new FriendUserDto
                        {
                            Id = userEl.GetProperty("id").GetString() ?? "",
                            Username = userEl.GetProperty("username").GetString() ?? "",
                            SkinUrl = userEl.TryGetProperty("skinUrl", out var sk)
                                ? sk.GetString()
                                : null,
                        },
                        IsOnline = el.TryGetProperty("isOnline", out var online) && online.GetBoolean(),
                        CurrentProfileName = el.TryGetProperty("currentProfileName", out var currentProfile)
                            ? currentProfile.GetString()
                            : null,
                        IncomingInvite = ParseInvite(el, "incomingInvite"),
                        OutgoingInvite = ParseInvite(el, "outgoingInvite"),
                    });
                }
            }

            // Invites must go first: they fill the suppression set that the presence pass reads in
            // the same call.
            lock (_notifyGate)
            {
                NotifyIncomingInvites(list);
                NotifyIncomingFriendRequests(incomingRequests);
                NotifyFriendPresence(list);
            }

            // Replacing whole collections inside a single UI-thread Invoke means bindings never
            // see a half-updated set of lists and counts.
            Dispatcher.UIThread.Invoke(() =>
            {
                Friends = list;
                // Friends are split three ways: PlayingFriends by IsPlaying, LauncherFriends
                // online but not playing, OfflineFriends not online.
                PlayingFriends = new ObservableCollection<FriendDto>(list.Where(friend => friend.IsPlaying));
                LauncherFriends = new ObservableCollection<FriendDto>(list.Where(friend => friend.IsOnline && !friend.IsPlaying));
                OfflineFriends = new ObservableCollection<FriendDto>(list.Where(friend => !friend.IsOnline));
                IncomingRequests = incomingRequests;
                OutgoingRequests = outgoingRequests;
                HasFriends = list.Count > 0;
                HasIncomingRequests = incomingRequests.Count > 0;
                HasOutgoingRequests = outgoingRequests.Count > 0;
                // Lets the view show an empty state only when there are no friends and no requests
                // in either direction.
                HasAnyEntries = HasFriends || HasIncomingRequests || HasOutgoingRequests;
                FriendsCount = list.Count;
                OnlineFriendsCount = list.Count(friend => friend.IsOnline);
                StatusMessage = string.Empty;
            });
        }
        catch (Exception)
        {
            if (!silent)
                StatusMessage = L("No connection", "Нет подключения", "Немає з’єднання");
        }
        finally
        {
            if (!silent)
                IsLoading = false;
        }
    }

    /// <summary>
    /// Launches the friend's current profile locally through the callback; no API call is made.
    /// </summary>
    private async Task JoinFriendAsync(FriendDto? friend)
    {
        if (friend == null)
            return;

        // Needs both CanJoinDirectly and a profile name; either missing yields the not-in-launcher
        // message.
        if (!friend.CanJoinDirectly || string.IsNullOrWhiteSpace(friend.CurrentProfileName))
        {
            StatusMessage = L("The player is not in the launcher", "Игрок сейчас не в лаунчере", "Гравець зараз не в лаунчері");
            return;
        }

        if (_launchProfileByName == null)
        {
            StatusMessage = L("Joining this friend is currently unavailable", "Переход к другу пока недоступен", "Приєднання до друга зараз недоступне");
            return;
        }

        StatusMessage = string.Format(
            L("Joining {0}...", "Подключаемся к режиму {0}...", "Підключаємося до режиму {0}..."),
            friend.CurrentProfileName);
        await _launchProfileByName(friend.CurrentProfileName);
        // Cleared only after the launch callback completes; an exception from it leaves the
        // joining message in place.
        StatusMessage = string.Empty;
    }

    /// <summary>
    /// Checks run in order: a profile must be selected, the friend must be online, and no invite
    /// may already be outgoing. Only then is an "invite" action sent with the friend's username and
    /// the selected profile name.
    /// </summary>
    private async Task InviteFriendAsync(FriendDto? friend)
    {
        if (friend == null)
            return;

        var selectedProfileName = GetSelectedProfileName();
        if (string.IsNullOrWhiteSpace(selectedProfileName))
        {
            StatusMessage = L("Select a game mode first", "Сначала выбери режим", "Спочатку вибери режим");
            return;
        }

        if (!friend.IsOnline)
        {
            StatusMessage = L("The player is offline", "Игрок сейчас оффлайн", "Гравець зараз офлайн");
            return;
        }

        if (friend.HasOutgoingInvite)
        {
            StatusMessage = L("The invitation has already been sent", "Приглашение уже отправлено", "Запрошення вже надіслано");
            return;
        }

        var result = await SendActionAsync(new
        {
            action = "invite",
            username = friend.User.Username,
            profileName = selectedProfileName,
        });

        if (!result.Ok)
        {
            // The server's 409 is read as the friend having left the launcher since the list was
            // loaded.
            StatusMessage = result.StatusCode == HttpStatusCode.Conflict
                ? L("The player is no longer in the launcher", "Игрок уже не в лаунчере", "Гравець уже не в лаунчері")
                : L("Failed to send invitation", "Не удалось отправить приглашение", "Не вдалося надіслати запрошення");
            return;
        }

        ShowNotification(
            L("Invitation sent", "Приглашение отправлено", "Запрошення надіслано"),
            string.Format(
                L("{0} received an invitation to {1}", "{0} получил приглашение на {1}", "{0} отримав запрошення до {1}"),
                friend.User.Username,
                selectedProfileName),
            "#D94AA8");
        await SetTemporaryStatusAsync(string.Format(
            L("Invitation sent to {0}", "Приглашение для {0} отправлено", "Запрошення для {0} надіслано"),
            friend.User.Username));
        // The silent reload picks up the new outgoing invite, so HasOutgoingInvite blocks a second
        // invite.
        await LoadFriendsAsync(silent: true);
    }

    /// <summary>
    /// Consumes the invite on the server first, then launches the invited profile; the launch
    /// happens only after a successful consume.
    /// </summary>
    private async Task AcceptInviteAsync(FriendDto? friend)
    {
        var invite = friend?.IncomingInvite;
        if (invite == null)
            return;

        var result = await SendActionAsync(new { action = "consumeInvite", inviteId = invite.Id });
        if (!result.Ok)
        {
            // The reload drops an invite that the server no longer has from the list.
            StatusMessage = L("The invitation is no longer available", "Приглашение уже недоступно", "Запрошення вже недоступне");
            await LoadFriendsAsync(silent: true);
            return;
        }

        var profileName = invite.ProfileName;
        // With no launch callback or an empty profile name, the invite is already consumed but
        // nothing launches.
        if (_launchProfileByName == null || string.IsNullOrWhiteSpace(profileName))
        {
            StatusMessage = L("Failed to open your friend's mode", "Не удалось открыть режим друга", "Не вдалося відкрити режим друга");
            return;
        }

        ShowNotification(
            L("Joining", "Присоединение", "Приєднання"),
            string.Format(L("Switching to {0}", "Переходим в режим {0}", "Переходимо до режиму {0}"), profileName),
            "#2FAE66");
        await _launchProfileByName(profileName);
        StatusMessage = string.Empty;
        await LoadFriendsAsync(silent: true);
    }

    /// <summary>
    /// Sends the same "consumeInvite" action as accepting; declining differs only in not launching
    /// a profile.
    /// </summary>
    private async Task DeclineInviteAsync(FriendDto? friend)
    {
        var invite = friend?.IncomingInvite;
        if (invite == null)
            return;

        var result = await SendActionAsync(new { action = "consumeInvite", inviteId = invite.Id });
        if (!result.Ok)
        {
            StatusMessage = L("The invitation is no longer available", "Приглашение уже недоступно", "Запрошення вже недоступне");
            await LoadFriendsAsync(silent: true);
            return;
        }

        await SetTemporaryStatusAsync(string.Format(
            L("Invitation from {0} declined", "Приглашение от {0} отклонено", "Запрошення від {0} відхилено"),
            friend!.User.Username));
        await LoadFriendsAsync(silent: true);
    }

    /// <summary>
    /// Accepting, rejecting and cancelling requests all send the friendship id with a different
    /// action and reload silently on success; on failure they set an error message and do not
    /// reload.
    /// </summary>
    private async Task AcceptFriendRequestAsync(FriendRequestDto? request)
    {
        if (request == null)
            return;

        var result = await SendActionAsync(new { action = "accept", friendshipId = request.FriendshipId });
        if (!result.Ok)
        {
            StatusMessage = L("Failed to accept request", "Не удалось принять заявку", "Не вдалося прийняти заявку");
            return;
        }

        ShowNotification(
            L("Request accepted", "Заявка принята", "Заявку прийнято"),
            string.Format(L("{0} is now your friend", "{0} теперь у тебя в друзьях", "{0} тепер у тебе в друзях"), request.User.Username),
            "#2FAE66");
        await SetTemporaryStatusAsync(string.Format(
            L("Added {0} as a friend", "Добавили {0} в друзья", "Додано {0} у друзі"),
            request.User.Username));
        await LoadFriendsAsync(silent: true);
    }

    private async Task RejectFriendRequestAsync(FriendRequestDto? request)
    {
        if (request == null)
            return;

        var result = await SendActionAsync(new { action = "reject", friendshipId = request.FriendshipId });
        if (!result.Ok)
        {
            StatusMessage = L("Failed to reject request", "Не удалось отклонить заявку", "Не вдалося відхилити заявку");
            return;
        }

        await SetTemporaryStatusAsync(string.Format(
            L("Request from {0} rejected", "Заявка от {0} отклонена", "Заявку від {0} відхилено"),
            request.User.Username));
        await LoadFriendsAsync(silent: true);
    }

    private async Task CancelOutgoingRequestAsync(FriendRequestDto? request)
    {
        if (request == null)
            return;

        var result = await SendActionAsync(new { action = "cancel", friendshipId = request.FriendshipId });
        if (!result.Ok)
        {
            StatusMessage = L("Failed to cancel request", "Не удалось отменить заявку", "Не вдалося скасувати заявку");
            return;
        }

        await SetTemporaryStatusAsync(string.Format(
            L("Request to {0} canceled", "Заявка для {0} отменена", "Заявку для {0} скасовано"),
            request.User.Username));
        await LoadFriendsAsync(silent: true);
    }

    /// <summary>
    /// Each step's failure is swallowed so the timer keeps ticking. The profile refresh comes first
    /// so the heartbeat and reload carry the current username header.
    /// </summary>
    private async Task PollAsync()
    {
        if (_stopped || string.IsNullOrWhiteSpace(_accessToken))
            return;

        try
        {
            await EnsureProfileAsync();
            await SendHeartbeatAsync();
            await LoadFriendsAsync(silent: true);
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Refreshes the display name and balance from the profile endpoint. On any success it rebuilds
    /// the avatar from the resolved name and marks presence online; on failure the current values
    /// stay.
    /// </summary>
    private async Task EnsureProfileAsync()
    {
        if (string.IsNullOrWhiteSpace(_accessToken))
            return;

        try
        {
            var request = CreateAuthorizedRequest(HttpMethod.Get, ProfileApi);
            var resp = await Http.SendAsync(request);
            if (!resp.IsSuccessStatusCode)
                return;

            var json = await resp.Content.ReadAsStringAsync();
            using var doc = JsonDocument.Parse(json);

            if (doc.RootElement.TryGetProperty("name", out var nameEl))
            {
                var name = nameEl.GetString()?.Trim();
                // A blank or missing name keeps the existing CurrentUsername.
                if (!string.IsNullOrWhiteSpace(name))
                    CurrentUsername = name;
            }

            // Only a JSON number that fits in an int updates the balance; anything else keeps the
            // old value.
            if (doc.RootElement.TryGetProperty("balance", out var balanceEl) &&
                balanceEl.TryGetInt32(out var balanceValue))
            {
                SparkBalance = balanceValue;
            }

            CurrentAvatarUrl = BuildSiteSkinUrl(GetCurrentUsername());
            UpdateCurrentPresenceState(true);
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Reports the currently selected profile name; when none is selected the property is
    /// serialized as null. The result is ignored.
    /// </summary>
    private async Task SendHeartbeatAsync()
    {
        await SendActionAsync(new
        {
            action = "heartbeat",
            profileName = GetSelectedProfileName(),
        });
    }

    /// <summary>
    /// Never throws: exceptions while sending, such as a timeout or a network failure, become Ok =
    /// false with status 503 and empty content, so callers branch on Ok and StatusCode only.
    /// </summary>
    private async Task<ApiResult> SendActionAsync(object payload)
    {
        try
        {
            var request = CreateAuthorizedRequest(HttpMethod.Post, ApiBase);
            request.Content = new StringContent(
                System.Text.Json.JsonSerializer.Serialize(payload),
                System.Text.Encoding.UTF8,
                "application/json");

            var resp = await Http.SendAsync(request);
            // The body is read on failures too, so callers could inspect it through Content.
            var json = await resp.Content.ReadAsStringAsync();

            return new ApiResult
            {
                Ok = resp.IsSuccessStatusCode,
                StatusCode = resp.StatusCode,
                Content = json,
            };
        }
        catch (Exception)
        {
            return new ApiResult
            {
                Ok = false,
                StatusCode = HttpStatusCode.ServiceUnavailable,
                Content = string.Empty,
            };
        }
    }

    /// <summary>
    /// Each request carries the normalized token, the current username in X-Launcher-Username and a
    /// JSON Accept header; a new message is built per call because HttpRequestMessage instances are
    /// not reused.
    /// </summary>
    private HttpRequestMessage CreateAuthorizedRequest(HttpMethod method, string url)
    {
        var request = new HttpRequestMessage(method, url);
        request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", _accessToken);
        request.Headers.Add("X-Launcher-Username", GetCurrentUsername());
        request.Headers.Accept.ParseAdd("application/json");
        return request;
    }

    /// <summary>
    /// Announces each incoming invite id once. Example: poll 1 sees invite a, so it is announced
    /// and stored; poll 2 sees a and b, so only b is announced; poll 3 sees none, so both are
    /// pruned and a later a would alert again.
    /// </summary>
    private void NotifyIncomingInvites(IEnumerable<FriendDto> friends)
    {
        var currentInviteIds = friends
            .Where(friend => friend.IncomingInvite != null)
            .Select(friend => friend.IncomingInvite!.Id)
            .ToHashSet(StringComparer.Ordinal);

        foreach (var friend in friends.Where(friend => friend.IncomingInvite != null))
        {
            var inviteId = friend.IncomingInvite!.Id;
            if (_knownInviteIds.Contains(inviteId))
                continue;

            _knownInviteIds.Add(inviteId);
            // Marks this friendship so the presence pass does not also show an online alert for
            // the same friend; one already known online has no alert left to suppress.
            if (!_knownOnlineFriendIds.Contains(friend.FriendshipId))
                _suppressOnlineNotificationFor.Add(friend.FriendshipId);
            ShowInviteNotification(friend);
        }

        // Pruning keeps the set to invites that are still pending.
        _knownInviteIds.RemoveWhere(inviteId => !currentInviteIds.Contains(inviteId));
    }

    /// <summary>
    /// There is no first-run seeding here, so every request already pending when the panel opens is
    /// announced on the first load.
    /// </summary>
    private void NotifyIncomingFriendRequests(IEnumerable<FriendRequestDto> requests)
    {
        var currentRequestIds = requests
            .Select(request => request.FriendshipId)
            .ToHashSet(StringComparer.Ordinal);

        foreach (var request in requests)
        {
            if (_knownFriendRequestIds.Contains(request.FriendshipId))
                continue;

            _knownFriendRequestIds.Add(request.FriendshipId);
            ShowFriendRequestNotification(request);
        }

        _knownFriendRequestIds.RemoveWhere(requestId => !currentRequestIds.Contains(requestId));
    }

    /// <summary>
    /// Announces friends who come online between polls. An incoming invite keeps a friend out of
    /// the known-online set. Example: F comes online with an invite; the invite pass marks F
    /// suppressed and alerts; presence skips F. Once the invite is gone, F is recorded as online
    /// and the suppression mark is used up silently.
    /// </summary>
    private void NotifyFriendPresence(IEnumerable<FriendDto> friends)
    {
        var onlineFriendIds = friends
            .Where(friend => friend.IsOnline)
            .Select(friend => friend.FriendshipId)
            .ToHashSet(StringComparer.Ordinal);

        if (!_friendPresenceInitialized)
        {
            // The first pass only records the current state, so friends already online at startup
            // are not announced.
            _knownOnlineFriendIds.Clear();
            foreach (var friendId in onlineFriendIds)
                _knownOnlineFriendIds.Add(friendId);
            _friendPresenceInitialized = true;
            return;
        }

        foreach (var friend in friends.Where(friend => friend.IsOnline && !friend.HasIncomingInvite))
        {
            if (_knownOnlineFriendIds.Contains(friend.FriendshipId))
                continue;

            _knownOnlineFriendIds.Add(friend.FriendshipId);
            // Remove returns true only once per mark, so one suppressed transition is skipped and
            // later ones alert normally.
            if (_suppressOnlineNotificationFor.Remove(friend.FriendshipId))
                continue;

            ShowFriendOnlineNotification(friend);
        }

        // Dropping friends who went offline lets their next return be announced again.
        _knownOnlineFriendIds.RemoveWhere(friendId => !onlineFriendIds.Contains(friendId));
    }

    private static string Face(FriendUserDto user) => user.AvatarUrl ?? string.Empty;

    /// <summary>
    /// Routes by window state: in the background a system toast with accept and decline callbacks;
    /// otherwise an in-app message with a join button; the fallback branch is used when no in-app
    /// manager exists. The user's notification preference turns it off entirely.
    /// </summary>
    private void ShowInviteNotification(FriendDto friend)
    {
        var invite = friend.IncomingInvite;
        if (invite == null || !LauncherPrefs.Notifications) return;

        if (SystemToasts.LauncherInBackground)
        {
            SystemToasts.Show(new SystemToastSpec
            {
                Title = friend.User.Username,
                Text = string.Format(L("Invites you to {0}", "Зовёт в {0}", "Запрошує до {0}"), invite.ProfileName),
                FaceUrl = Face(friend.User),
                FaceStatusColor = "#DA5076",
                PrimaryIcon = "PxPlayBold",
                OnPrimary = () => Dispatcher.UIThread.Post(() => _ = AcceptInviteAsync(friend)),
                OnSecondary = () => Dispatcher.UIThread.Post(() => _ = DeclineInviteAsync(friend)),
            });
            return;
        }

        if (_notifications == null)
        {
            ShowNotification(
                L("New invitation", "Новое приглашение", "Нове запрошення"),
                string.Format(
                    L("{0} invites you to {1}", "{0} зовёт тебя на {1}", "{0} запрошує тебе до {1}"),
                    friend.User.Username,
                    invite.ProfileName),
                "#2FAE66");
            return;
        }

        // The message is built and queued on the UI thread, because the notification manager
        // drives UI elements.
        Dispatcher.UIThread.Post(() =>
        {
            _notifications
                .CreateMessage()
                .Accent("#2FAE66")
                .Background("#DA5076")
                .WithIcon("gamepad")
                .HasHeader(L("New invitation", "Новое приглашение", "Нове запрошення"))
                .HasMessage(string.Format(
                    L("{0} invites you to {1}", "{0} зовёт тебя на {1}", "{0} запрошує тебе до {1}"),
                    friend.User.Username,
                    invite.ProfileName))
                .WithButtonsVisibility(true)
                .WithCloseButtonVisible(true)
                .Dismiss().WithButton(Resources.FriendsJoinInvite, button =>
                {
                    Dispatcher.UIThread.Post(() => _ = AcceptInviteAsync(friend));
                })
                .Queue();
        });
    }

    private void ShowFriendOnlineNotification(FriendDto friend)
    {
        if (!LauncherPrefs.Notifications) return;

        // A friend counts as in game only with CanJoinDirectly and a non-blank profile name, which
        // picks both the header and the text.
        var gaming = friend.CanJoinDirectly && !string.IsNullOrWhiteSpace(friend.CurrentProfileName);
        var header = gaming
            ? L("Friend in game", "Друг в игре", "Друг у грі")
            : L("Friend online", "Друг в сети", "Друг у мережі");
        var text = gaming
            ? string.Format(L("{0} is playing {1}", "{0} зашёл в игру: {1}", "{0} зайшов у гру: {1}"), friend.User.Username, friend.CurrentProfileName)
            : string.Format(L("{0} is online", "{0} теперь в сети", "{0} тепер у мережі"), friend.User.Username);

        if (SystemToasts.LauncherInBackground)
        {
            SystemToasts.Show(new SystemToastSpec
            {
                Title = friend.User.Username,
                Text = gaming
                    ? string.Format(L("In game: {0}", "Зашёл в игру: {0}", "Зайшов у гру: {0}"), friend.CurrentProfileName)
                    : L("Now online", "Теперь в сети", "Тепер у мережі"),
                FaceUrl = Face(friend.User),
                FaceStatusColor = gaming ? "#2F7FD8" : "#3B8A2E",
            });
            return;
        }

        if (_notifications == null)
        {
            ShowNotification(header, text, "#D94AA8");
            return;
        }

        Dispatcher.UIThread.Post(() =>
        {
            _notifications
                .CreateMessage()
                .Accent("#D94AA8")
                .Background("#DA5076")
                .WithIcon("users")
                .HasHeader(header)
                .HasMessage(text)
                .WithCloseButtonVisible(true)
                .Dismiss().WithDelay(TimeSpan.FromSeconds(5))
                .Queue();
        });
    }

    /// <summary>
    /// Same routing as invite alerts, but with accept and reject actions; without an in-app manager
    /// and with the window in the foreground nothing is shown.
    /// </summary>
    private void ShowFriendRequestNotification(FriendRequestDto request)
    {
        if (!LauncherPrefs.Notifications) return;

        if (SystemToasts.LauncherInBackground)
        {
            SystemToasts.Show(new SystemToastSpec
            {
                Title = request.User.Username,
                Text = L("Wants to be friends", "Хочет в друзья", "Хоче в друзі"),
                FaceUrl = Face(request.User),
                FaceStatusColor = "#DA5076",
                PrimaryIcon = "PxCheckBold",
                OnPrimary = () => Dispatcher.UIThread.Post(() => _ = AcceptFriendRequestAsync(request)),
                OnSecondary = () => Dispatcher.UIThread.Post(() => _ = RejectFriendRequestAsync(request)),
            });
            return;
        }

        if (_notifications == null) return;

        Dispatcher.UIThread.Post(() =>
        {
            _notifications
                .CreateMessage()
                .Accent("#D94AA8")
                .Background("#DA5076")
                .WithIcon("user-plus")
                .HasHeader(L("New friend request", "Новая заявка в друзья", "Новий запит у друзі"))
                .HasMessage(string.Format(
                    L("{0} wants to add you as a friend", "{0} хочет добавиться в друзья", "{0} хоче додатися до друзів"),
                    request.User.Username))
                .WithButtonsVisibility(true)
                .WithCloseButtonVisible(true)
                .Dismiss().WithButton(Resources.FriendsAccept, button =>
                {
                    Dispatcher.UIThread.Post(() => _ = AcceptFriendRequestAsync(request));
                })
                .Dismiss().WithButton(Resources.FriendsReject, button =>
                {
                    Dispatcher.UIThread.Post(() => _ = RejectFriendRequestAsync(request));
                })
                .Queue();
        });
    }

    /// <summary>
    /// A plain auto-dismissing message; with no manager it does nothing.
    /// </summary>
    private void ShowNotification(string title, string message, string accent)
    {
        if (_notifications == null) return;

        Dispatcher.UIThread.Post(() =>
        {
            _notifications
                .CreateMessage(false, accent, title, message)
                .Dismiss().WithDelay(TimeSpan.FromSeconds(5))
                .Queue();
        });
    }

    /// <summary>
    /// Shows text for 1800 ms, then clears it only if it is still the same. Example: "Friend
    /// removed" is shown, then another action sets an error within the 1.8 s; the error is left in
    /// place.
    /// </summary>
    private async Task SetTemporaryStatusAsync(string text)
    {
        StatusMessage = text;
        await Task.Delay(1800);
        if (StatusMessage == text)
            StatusMessage = string.Empty;
    }

    /// <summary>
    /// Prefers the name from the profile endpoint and falls back to the constructor's username.
    /// </summary>
    private string GetCurrentUsername()
    {
        return string.IsNullOrWhiteSpace(CurrentUsername) ? _fallbackUsername : CurrentUsername;
    }

    private string? GetSelectedProfileName()
    {
        return _selectedProfileNameProvider?.Invoke()?.Trim();
    }

    /// <summary>
    /// Returns null when the property is missing, null or undefined; a present invite with no id or
    /// profileName gets empty strings.
    /// </summary>
    private static FriendInviteDto? ParseInvite(JsonElement parent, string propertyName)
    {
        if (!parent.TryGetProperty(propertyName, out var inviteEl) || inviteEl.ValueKind == JsonValueKind.Null || inviteEl.ValueKind == JsonValueKind.Undefined)
            return null;

        return new FriendInviteDto
        {
            Id = inviteEl.TryGetProperty("id", out var idEl) ? idEl.GetString() ?? string.Empty : string.Empty,
            ProfileName = inviteEl.TryGetProperty("profileName", out var profileEl) ? profileEl.GetString() ?? string.Empty : string.Empty,
        };
    }

    /// <summary>
    /// Lenient parsing: a missing or non-array property gives an empty list, entries without "user"
    /// are skipped, and other missing fields become empty strings or null.
    /// </summary>
    private static ObservableCollection<FriendRequestDto> ParseRequests(JsonElement root, string propertyName)
    {
        var list = new ObservableCollection<FriendRequestDto>();
        if (!root.TryGetProperty(propertyName, out var arr) || arr.ValueKind != JsonValueKind.Array)
            return list;

        foreach (var el in arr.EnumerateArray())
        {
            if (!el.TryGetProperty("user", out var userEl))
                continue;

            DateTime? createdAt = null;
            // Only string values are parsed; DateTime.TryParse uses the current culture, and a
            // failed parse leaves CreatedAt null.
            if (el.TryGetProperty("createdAt", out var createdAtEl) &&
                createdAtEl.ValueKind == JsonValueKind.String &&
                DateTime.TryParse(createdAtEl.GetString(), out var parsedCreatedAt))
            {
                createdAt = parsedCreatedAt;
            }

            list.Add(new FriendRequestDto
            {
                FriendshipId = el.TryGetProperty("friendshipId", out var friendshipIdEl)
                    ? friendshipIdEl.GetString() ?? ""
                    : "",
                CreatedAt = createdAt,
                User = new FriendUserDto
                {
                    Id = userEl.TryGetProperty("id", out var idEl) ? idEl.GetString() ?? "" : "",
                    Username = userEl.TryGetProperty("username", out var usernameEl) ? usernameEl.GetString() ?? "" : "",
                    SkinUrl = userEl.TryGetProperty("skinUrl", out var skinEl) ? skinEl.GetString() : null,
                },
            });
        }

        return list;
    }

    private static string NormalizeAccessToken(string? accessToken)
    {
        if (string.IsNullOrWhiteSpace(accessToken))
            return string.Empty;

        var normalized = accessToken.Trim();
        // The prefix check ignores case; 7 is the length of "Bearer ", so "bearer  xyz" becomes
        // "xyz" after the second trim.
        if (normalized.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase))
            normalized = normalized[7..].Trim();

        return normalized;
    }

    private static string BuildSiteSkinUrl(string? username)
    {
        if (string.IsNullOrWhiteSpace(username))
            return string.Empty;

        // The name is escaped for a path segment, so "a b" becomes "a%20b"; a blank name gives an
        // empty URL.
        return TordezaSite.Origin + "/api/launcher/skin/" + Uri.EscapeDataString(username.Trim());
    }

    private void UpdateCurrentPresenceState(bool isOnline)
    {
        CurrentPresenceText = isOnline ? Resources.FriendsOnline : Resources.FriendsOffline;
        CurrentPresenceColor = isOnline ? "#49D17D" : "#9AA3B8";
    }

    /// <summary>
    /// One client is shared by all instances through the static Http field, with a 10-second
    /// timeout and HTTP/1.1 or lower requested.
    /// </summary>
    private static HttpClient CreateClient()
    {
        var client = new HttpClient
        {
            Timeout = TimeSpan.FromSeconds(10),
            DefaultRequestVersion = HttpVersion.Version11,
            DefaultVersionPolicy = HttpVersionPolicy.RequestVersionOrLower
        };
        client.DefaultRequestHeaders.UserAgent.ParseAdd("TordezaLauncher/1.0");
        client.DefaultRequestHeaders.Accept.ParseAdd("application/json");
        return client;
    }

    /// <summary>
    /// Picks a string by the two-letter code of Resources.Culture, or of the UI culture when that
    /// is null. Example: "uk-UA" gives "uk" and the Ukrainian text; "de-DE" gives the English text.
    /// </summary>
    private static string L(string english, string russian, string ukrainian)
    {
        var culture = Resources.Culture ?? CultureInfo.CurrentUICulture;
        return culture.TwoLetterISOLanguageName switch
        {
            "ru" => russian,
            "uk" => ukrainian,
            _ => english,
        };
    }

    /// <summary>
    /// Formats the chosen text with the current culture and the given arguments.
    /// </summary>
    private static string LF(string english, string russian, string ukrainian, params object[] args)
        => string.Format(CultureInfo.CurrentCulture, L(english, russian, ukrainian), args);

    /// <summary>
    /// Outcome of SendActionAsync; StatusCode is 503 when the request itself failed.
    /// </summary>
    private sealed class ApiResult
    {
        public bool Ok { get; set; }
        public HttpStatusCode StatusCode { get; set; }
        public string Content { get; set; } = string.Empty;
    }

    /// <summary>
    /// Static and shared across instances, created once on first use of the class.
    /// </summary>
    private static readonly HttpClient Http = CreateClient();

    [Reactive] public bool IsLoading { get; set; }
    [Reactive] public string SearchText { get; set; }
    [Reactive] public string StatusMessage { get; set; }
    /// <summary>
    /// These collections are replaced as a whole by LoadFriendsAsync, never edited in place, so
    /// bindings follow the property and not collection events.
    /// </summary>
    [Reactive] public ObservableCollection<FriendDto> Friends { get; set; }
    [Reactive] public ObservableCollection<FriendDto> PlayingFriends { get; set; }
    [Reactive] public ObservableCollection<FriendDto> LauncherFriends { get; set; }
    [Reactive] public ObservableCollection<FriendDto> OfflineFriends { get; set; }
    [Reactive] public bool IsOfflineExpanded { get; set; }
    [Reactive] public ObservableCollection<FriendRequestDto> IncomingRequests { get; set; }
    [Reactive] public ObservableCollection<FriendRequestDto> OutgoingRequests { get; set; }
    [Reactive] public bool HasFriends { get; set; }
    [Reactive] public bool HasIncomingRequests { get; set; }
    [Reactive] public bool HasOutgoingRequests { get; set; }
    [Reactive] public bool HasAnyEntries { get; set; }
    /// <summary>
    /// Counts and profile data are set only inside this class, from the list load or the profile
    /// call.
    /// </summary>
    [Reactive] public int FriendsCount { get; private set; }
    [Reactive] public int OnlineFriendsCount { get; private set; }
    [Reactive] public int SparkBalance { get; private set; }
    [Reactive] public string CurrentUsername { get; private set; }
    [Reactive] public string CurrentAvatarUrl { get; private set; }
    [Reactive] public string CurrentPresenceText { get; private set; }
    [Reactive] public string CurrentPresenceColor { get; private set; }

    /// <summary>
    /// The friends endpoint serves the list via GET and every action via POST.
    /// </summary>
    private static string ApiBase => TordezaSite.Origin + "/api/launcher/friends";
    private static string ProfileApi => TordezaSite.Origin + "/api/launcher/profile";
}
