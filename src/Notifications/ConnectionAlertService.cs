using System.Threading;
using System.Threading.Tasks;
using Solvitix.App.Localization;
using Solvitix.Core.Notifications;

namespace Solvitix.App.Notifications;

/// <summary>
/// App-side glue between the core <see cref="ConnectionAlertDecider"/>
/// and the desktop notification boundary. The notification is sent on a
/// detached task (not awaited by <see cref="Observe"/>), so a slow
/// notifier does not hold up the caller.
/// </summary>
public sealed class ConnectionAlertService : ILinkObserver
{
    private readonly IDesktopNotifier _notifier;
    private readonly NotificationsStore _settings;
    private readonly ConnectionAlertDecider _decider;
    private readonly Func<DateTimeOffset> _clock;
    private readonly object _gate = new();

    /// <summary>
    /// The most recently started notification task.
    /// </summary>
    public Task LastNotifyTask { get; private set; } = Task.CompletedTask;

    public ConnectionAlertService(
        IDesktopNotifier notifier,
        NotificationsStore? settings = null,
        ConnectionAlertDecider? decider = null,
        Func<DateTimeOffset>? clock = null)
    {
        _notifier = notifier;
        _settings = settings ?? new NotificationsStore();
        _decider = decider ?? new ConnectionAlertDecider();
        // The clock feeds the decider its timestamps; UTC is used unless one is injected.
        _clock = clock ?? (() => DateTimeOffset.UtcNow);
    }

    public void Observe(LinkEvent link)
    {
        ConnectionAlert alert;
        // Only the decider call is guarded; loading the setting and sending run outside the lock.
        lock (_gate)
        {
            alert = _decider.Observe(link, _clock());
        }

        if (alert == ConnectionAlert.None)
        {
            return;
        }

        // The setting is checked only after the decider has seen the
        // event, so its state keeps tracking the link while disabled.
        if (!_settings.Load())
        {
            return;
        }

        var (summary, body) = Texts(alert);

        // The task is not awaited, so a notifier fault stays in it and never reaches the caller.
        // Each call replaces this property, so only the latest task is kept.
        LastNotifyTask = Task.Run(
            () => _notifier.NotifyAsync(summary, body, CancellationToken.None));
    }

    private static (string Summary, string Body) Texts(ConnectionAlert alert)
    {
        var l = Localizer.Instance;
        // Any alert other than NetworkLost gets the restored texts, since None has already
        // returned.
        return alert == ConnectionAlert.NetworkLost
            ? (l["Notify_ConnectionLost"], l["Notify_ConnectionLostBody"])
            : (l["Notify_ConnectionRestored"], l["Notify_ConnectionRestoredBody"]);
    }
}
