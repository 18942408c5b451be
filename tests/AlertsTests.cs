/*
 * Checks connection alerts at two levels: the decider's choice of alert for each link event and
 * time, and the service that sends the chosen alerts through a recording notifier unless alerts
 * are switched off. It also checks the tray glyph for each connection state.
 */
using Solvitix.App.Notifications;
using Solvitix.App.Tray;
using Solvitix.Core.Models;
using Solvitix.Core.Notifications;
using Xunit;

namespace Solvitix.Tests;

public class AlertsTests : TestEnv
{
    /// <summary>
    /// Keeps each notification's summary in order. The lock guards the list in case notifications
    /// arrive from more than one thread.
    /// </summary>
    private sealed class RecordingNotifier : IDesktopNotifier
    {
        public List<string> Sent { get; } = new();

        public Task NotifyAsync(string summary, string body, CancellationToken ct = default)
        {
            lock (Sent)
            {
                Sent.Add(summary);
            }

            return Task.CompletedTask;
        }
    }

    private static readonly LinkEvent Connected = new(ConnectionState.Connected, "Paris");
    private static readonly LinkEvent Reconnecting = new(ConnectionState.Reconnecting, "");
    private static readonly LinkEvent Disconnected = new(ConnectionState.Disconnected, "");

    [Fact]
    public async Task DropAndReturnSendNotificationsWhileAlertsAreOn()
    {
        var notifier = new RecordingNotifier();
        var now = DateTimeOffset.UnixEpoch;
        // The clock reads the captured now, so advancing now below moves the service's time.
        var service = new ConnectionAlertService(notifier, new NotificationsStore(), clock: () => now);
        var store = new NotificationsStore();
        store.Save(true);

        // The events are two minutes apart, so no alert is held back. The first connect alerts
        // nothing, the drop gives "lost" and the return gives "restored".
        foreach (var link in new[] { Disconnected, Connected, Reconnecting, Connected })
        {
            service.Observe(link);
            await service.LastNotifyTask;
            now += TimeSpan.FromMinutes(2);
        }

        // With alerts saved as off, a further drop and return send nothing.
        store.Save(false);
        service.Observe(Reconnecting);
        service.Observe(Connected);
        await service.LastNotifyTask;

        Assert.Equal(["VPN connection lost", "VPN connection restored"], notifier.Sent);
    }

    [Fact]
    public void DeciderAlertsOnLossAndReturnAndHoldsBackRepeatsForAMinute()
    {
        var decider = new ConnectionAlertDecider();
        var t = DateTimeOffset.UnixEpoch;
        // A reconnect before any connection, and the first connect, alert nothing.
        Assert.Equal(ConnectionAlert.None, decider.Observe(Reconnecting, t));
        Assert.Equal(ConnectionAlert.None, decider.Observe(Connected, t));
        Assert.Equal(ConnectionAlert.NetworkLost, decider.Observe(Reconnecting, t));
        Assert.Equal(ConnectionAlert.NetworkRestored, decider.Observe(Connected, t.AddSeconds(10)));

        // The same drop and return within the minute are held back, after it they alert again.
        Assert.Equal(ConnectionAlert.None, decider.Observe(Reconnecting, t.AddSeconds(30)));
        Assert.Equal(ConnectionAlert.None, decider.Observe(Connected, t.AddSeconds(40)));
        // Each kind of alert is held back for a minute after its last alert. The loss at 61 s is
        // 61 s after the alert at 0 s, though only 31 s after the held one.
        Assert.Equal(ConnectionAlert.NetworkLost, decider.Observe(Reconnecting, t.AddSeconds(61)));
        Assert.Equal(ConnectionAlert.NetworkRestored, decider.Observe(Connected, t.AddSeconds(71)));

        // A disconnect in between forgets the loss.
        Assert.Equal(ConnectionAlert.NetworkLost, decider.Observe(Reconnecting, t.AddMinutes(3)));
        Assert.Equal(ConnectionAlert.None, decider.Observe(Disconnected, t.AddMinutes(3)));
        Assert.Equal(ConnectionAlert.None, decider.Observe(Connected, t.AddMinutes(4)));
    }

    [Fact]
    public void TrayGlyphsCoverEveryState()
    {
        Assert.Equal(
            ["disconnected", "connecting", "connected", "connecting"],
            Enum.GetValues<ConnectionState>().Select(TrayIconResolver.GlyphName));
    }
}
