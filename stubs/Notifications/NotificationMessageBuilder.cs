// Stand-in for the notification library's message and fluent builder (Gml.Notification.Avalonia.Core):
// CreateMessage()...Dismiss().WithDelay(...)/WithButton(...)...Queue().
using System;
using System.Collections.Generic;
using Avalonia.Controls;
using Avalonia.Threading;
using GamerVII.Notification.Avalonia;

namespace Gml.Notification.Avalonia.Core;

public class NotificationMessage(INotificationMessageManager manager)
{
    public string? Header { get; internal set; }
    public string? Message { get; internal set; }
    public string? Accent { get; internal set; }
    public string? Background { get; internal set; }
    public bool CloseButtonVisible { get; internal set; }
    public bool ButtonsVisible { get; internal set; }
    public List<(string Text, Action<Button> OnClick)> Buttons { get; } = new();
    public TimeSpan? Delay { get; internal set; }

    public void Dismiss() => manager.Messages.Remove(this);

    internal void Queue()
    {
        manager.Messages.Add(this);
        if (Delay is { } delay)
            DispatcherTimer.RunOnce(Dismiss, delay);
    }
}

public class NotificationMessageBuilder(NotificationMessage message)
{
    public NotificationMessageBuilder Accent(string color) { message.Accent = color; return this; }
    public NotificationMessageBuilder Background(string color) { message.Background = color; return this; }
    // Icons are not drawn by this stand-in.
    public NotificationMessageBuilder WithIcon(string name) => this;
    public NotificationMessageBuilder HasHeader(string header) { message.Header = header; return this; }
    public NotificationMessageBuilder HasMessage(string text) { message.Message = text; return this; }
    public NotificationMessageBuilder WithButtonsVisibility(bool visible) { message.ButtonsVisible = visible; return this; }
    public NotificationMessageBuilder WithCloseButtonVisible(bool visible) { message.CloseButtonVisible = visible; return this; }
    public DismissBuilder Dismiss() => new(this, message);
    public void Queue() => message.Queue();

    public class DismissBuilder(NotificationMessageBuilder builder, NotificationMessage message)
    {
        /// <summary>The message goes away by itself after the delay.</summary>
        public NotificationMessageBuilder WithDelay(TimeSpan delay) { message.Delay = delay; return builder; }

        /// <summary>A button that runs the callback and then dismisses the message.</summary>
        public NotificationMessageBuilder WithButton(string text, Action<Button> onClick) { message.Buttons.Add((text, onClick)); return builder; }
    }
}
