// Stand-in for the in-window notification library's manager (GamerVII.Notification.Avalonia): holds the queued messages the container shows.
using System.Collections.ObjectModel;
using Gml.Notification.Avalonia.Core;

namespace GamerVII.Notification.Avalonia;

public interface INotificationMessageManager
{
    /// <summary>Messages on screen, oldest first; a message leaves it when dismissed.</summary>
    ObservableCollection<NotificationMessage> Messages { get; }

    NotificationMessageBuilder CreateMessage();
}

public class NotificationMessageManager : INotificationMessageManager
{
    public ObservableCollection<NotificationMessage> Messages { get; } = new();

    public NotificationMessageBuilder CreateMessage() => new(new NotificationMessage(this));
}

public static class NotificationMessageManagerExtensions
{
    /// <summary>
    /// Quick message: accent colour, header and body. The flag shows a close button
    /// (the settings page passes true for its errors, the friends panel false).
    /// </summary>
    public static NotificationMessageBuilder CreateMessage(this INotificationMessageManager manager,
        bool closeButton, string accent, string header, string message) =>
        manager.CreateMessage().Accent(accent).HasHeader(header).HasMessage(message).WithCloseButtonVisible(closeButton);
}
