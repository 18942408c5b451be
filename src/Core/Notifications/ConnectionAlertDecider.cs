using Solvitix.Core.Models;

namespace Solvitix.Core.Notifications;

public enum ConnectionAlert { None, NetworkLost, NetworkRestored }

/// <summary>
/// Turns link changes into alerts: lost when a connected link starts reconnecting, restored when
/// it is connected again after a loss. The same alert is held back for a minute after the last.
/// </summary>
public sealed class ConnectionAlertDecider
{
    public static readonly TimeSpan HoldBack = TimeSpan.FromMinutes(1);

    private ConnectionState _state = ConnectionState.Disconnected;
    private bool _lost;
    private readonly Dictionary<ConnectionAlert, DateTimeOffset> _lastSent = new();

    public ConnectionAlert Observe(LinkEvent link, DateTimeOffset now)
    {
        var alert = ConnectionAlert.None;
        if (_state == ConnectionState.Connected && link.State == ConnectionState.Reconnecting)
        {
            _lost = true;
            alert = ConnectionAlert.NetworkLost;
        }
        else if (_lost && link.State == ConnectionState.Connected)
        {
            _lost = false;
            alert = ConnectionAlert.NetworkRestored;
        }
        else if (link.State == ConnectionState.Disconnected)
        {
            _lost = false;
        }

        _state = link.State;
        if (alert == ConnectionAlert.None
            || (_lastSent.TryGetValue(alert, out var last) && now - last < HoldBack))
        {
            return ConnectionAlert.None;
        }

        _lastSent[alert] = now;
        return alert;
    }
}
