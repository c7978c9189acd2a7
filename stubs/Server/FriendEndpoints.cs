// Stands in for the site's friends API: friendships and requests, game invites, and presence
// (online while the launcher's heartbeat came in the last 30 seconds, with the profile it named).
namespace Server;

public static class FriendEndpoints
{
    public sealed record FriendAction(string? Action, string? Username, string? FriendshipId, string? ProfileName, string? InviteId);

    public static void MapFriends(this WebApplication app, State state)
    {
        app.MapGet("/api/launcher/friends", (HttpContext context) =>
        {
            lock (state)
            {
                if (state.Authenticate(context) is not { Account: var me })
                {
                    return Api.Unauthorized();
                }

                object User(Account a) => new { id = a.Id, username = a.Name, skinUrl = Api.SkinUrl(context.Request, a.Name) };
                object? Invite(Account from, Account to) =>
                    state.Invites.LastOrDefault(i => i.From == from && i.To == to) is { } i ? new { id = i.Id, profileName = i.ProfileName } : null;
                object Request(Friendship f, Account other) => new { friendshipId = f.Id, createdAt = f.CreatedAt, user = User(other) };

                // One friendship or request per pair: "add" refuses a second one.
                var mine = state.Friendships.Where(f => f.From == me || f.To == me).ToList();
                return Results.Ok(new
                {
                    friends = mine.Where(f => f.Accepted).Select(f => f.Other(me)).Select(other => new
                    {
                        friendshipId = mine.Single(f => f.Other(me) == other).Id,
                        user = User(other),
                        isOnline = other.IsOnline,
                        currentProfileName = other.IsOnline ? other.HeartbeatProfile : null,
                        incomingInvite = Invite(other, me),
                        outgoingInvite = Invite(me, other),
                    }).ToList(),
                    incoming = mine.Where(f => !f.Accepted && f.To == me).Select(f => Request(f, f.From)).ToList(),
                    outgoing = mine.Where(f => !f.Accepted && f.From == me).Select(f => Request(f, f.To)).ToList(),
                });
            }
        });

        app.MapPost("/api/launcher/friends", (FriendAction body, HttpContext context) =>
        {
            lock (state)
            {
                return state.Authenticate(context) is { Account: var me } ? Act(state, me, body) : Api.Unauthorized();
            }
        });
    }

    private static IResult Act(State state, Account me, FriendAction body)
    {
        var friendship = state.Friendships.Find(f => f.Id == body.FriendshipId && (f.From == me || f.To == me));
        switch (body.Action)
        {
            case "heartbeat":
                (me.LastHeartbeat, me.HeartbeatProfile) = (DateTime.UtcNow, string.IsNullOrWhiteSpace(body.ProfileName) ? null : body.ProfileName);
                return Results.Ok(new { isOnline = true });
            case "add":
                if (state.FindAccount(body.Username) is not { } target)
                {
                    return Api.Error(404, "Игрок не найден");
                }

                if (target == me)
                {
                    return Api.Error(400, "Нельзя добавить себя");
                }

                if (state.Friendships.Any(f => (f.From == me && f.To == target) || (f.From == target && f.To == me)))
                {
                    return Api.Error(409, "Заявка или дружба уже существует");
                }

                var added = new Friendship(state.NextId("f"), me, target);
                state.Friendships.Add(added);
                return Results.Ok(new { friendshipId = added.Id });
            case "accept" when friendship is { Accepted: false } && friendship.To == me:
                friendship.Accepted = true;
                return Results.Ok(new { friendshipId = friendship.Id });
            case "reject" when friendship is { Accepted: false } && friendship.To == me:
            case "cancel" when friendship is { Accepted: false } && friendship.From == me:
                state.Friendships.Remove(friendship);
                return Results.Ok(new { friendshipId = friendship.Id });
            case "remove" when friendship is { Accepted: true }:
                state.Friendships.Remove(friendship);
                state.Invites.RemoveAll(i => (i.From == friendship.From && i.To == friendship.To) || (i.From == friendship.To && i.To == friendship.From));
                return Results.Ok(new { friendshipId = friendship.Id });
            case "accept" or "reject" or "cancel" or "remove":
                return Api.Error(404, "Заявка или дружба не найдена");
            case "invite":
                var friend = state.FindAccount(body.Username);
                if (friend == null || !state.Friendships.Any(f => f.Accepted && f.Other(me) == friend && (f.From == me || f.To == me)))
                {
                    return Api.Error(404, "Такого друга нет");
                }

                if (!state.Profiles.Any(p => p.Name == body.ProfileName))
                {
                    return Api.Error(404, "Режим не найден");
                }

                if (!friend.IsOnline)
                {
                    return Api.Error(409, "Игрок уже не в лаунчере");
                }

                state.Invites.RemoveAll(i => i.From == me && i.To == friend);
                var invite = new Invite(state.NextId("i"), me, friend, body.ProfileName!);
                state.Invites.Add(invite);
                return Results.Ok(new { inviteId = invite.Id });
            case "consumeInvite":
                if (state.Invites.Find(i => i.Id == body.InviteId && i.To == me) is not { } consumed)
                {
                    return Api.Error(404, "Приглашение уже недоступно");
                }

                state.Invites.Remove(consumed);
                return Results.Ok(new { profileName = consumed.ProfileName });
            default:
                return Api.Error(400, "Неизвестное действие");
        }
    }
}
