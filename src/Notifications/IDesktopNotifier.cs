namespace Solvitix.App.Notifications;

/// <summary>Shows a desktop notification; a notifier that cannot reach the desktop drops it.</summary>
public interface IDesktopNotifier
{
    Task NotifyAsync(string summary, string body, CancellationToken ct = default);
}
