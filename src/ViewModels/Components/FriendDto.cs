/*
 * Holds friend-list data and derives every display value from it. FriendDto exposes online state,
 * the current profile and optional incoming and outgoing invites. All the flags, colours and texts
 * are computed on each read from those inputs. An incoming invite takes precedence over the online
 * state everywhere it matters. Users and requests share FriendUserDto, which builds its avatar
 * address from the username.
 */
using System;
using Gml.Client;

namespace Gml.Launcher.ViewModels.Components;

public class FriendInviteDto
{
    public string Id { get; set; } = "";
    public string ProfileName { get; set; } = "";
}

public class FriendDto
{
    public string FriendshipId { get; set; } = "";
    public FriendUserDto User { get; set; } = new();
    public bool IsOnline { get; set; }
    public string? CurrentProfileName { get; set; }

    public FriendInviteDto? IncomingInvite { get; set; }
    public FriendInviteDto? OutgoingInvite { get; set; }

    public bool HasIncomingInvite => IncomingInvite is not null;
    public bool HasOutgoingInvite => OutgoingInvite is not null;
    /// <summary>
    /// CanJoinDirectly and IsPlaying use the same test: online and a non-blank profile name.
    /// </summary>
    public bool CanJoinDirectly => IsOnline && !string.IsNullOrWhiteSpace(CurrentProfileName);

    public bool IsPlaying => IsOnline && !string.IsNullOrWhiteSpace(CurrentProfileName);

    /// <summary>
    /// An incoming invite replaces the regular and remove actions with accept and decline, so
    /// exactly one pair shows.
    /// </summary>
    public bool ShowRegularActions => !HasIncomingInvite;
    public bool ShowAcceptInviteAction => HasIncomingInvite;
    public bool ShowDeclineInviteAction => HasIncomingInvite;
    public bool ShowRemoveFriendAction => !HasIncomingInvite;
    /// <summary>
    /// Once an outgoing invite exists, the invite colour turns grey and the button reads as already
    /// invited.
    /// </summary>
    public bool CanInvite => IsOnline && !HasOutgoingInvite;

    public string PrimaryJoinBackground => CanJoinDirectly ? "#D94AA8" : "#4B5160";
    public string InviteBackground => CanInvite ? "#D94AA8" : "#4B5160";
    public string AcceptInviteBackground => "#2FAE66";
    public string InviteButtonText => HasOutgoingInvite
        ? Gml.Launcher.Assets.Resources.Resources.FriendsInvited
        : Gml.Launcher.Assets.Resources.Resources.FriendsInvite;

    public string StatusText
    {
        get
        {
            // The invite check runs first, so an offline friend with an incoming invite still
            // shows the invite text.
            if (HasIncomingInvite)
                return string.Format(Gml.Launcher.Assets.Resources.Resources.FriendsInvitesTo, IncomingInvite!.ProfileName);

            if (!IsOnline)
                return Gml.Launcher.Assets.Resources.Resources.FriendsOffline;

            return string.IsNullOrWhiteSpace(CurrentProfileName)
                ? Gml.Launcher.Assets.Resources.Resources.FriendsOnline
                : string.Format(Gml.Launcher.Assets.Resources.Resources.FriendsOnlineProfile, CurrentProfileName);
        }
    }

    /// <summary>
    /// Follows the same precedence as StatusText: invite, then online, then offline.
    /// </summary>
    public string StatusColor => HasIncomingInvite
        ? "#49D17D"
        : IsOnline ? "#2AF58E" : "#A8A8A8";
}

public class FriendUserDto
{
    public string Id { get; set; } = "";
    public string Username { get; set; } = "";

    /// <summary>
    /// The username is escaped, so "a b" becomes "a%20b" in the path.
    /// </summary>
    public string AvatarUrl => TordezaSite.Origin + "/api/launcher/skin/" + Uri.EscapeDataString(Username);
    public string? SkinUrl { get; set; }
}

public class FriendRequestDto
{
    public string FriendshipId { get; set; } = "";
    public FriendUserDto User { get; set; } = new();
    public DateTime? CreatedAt { get; set; }
}
