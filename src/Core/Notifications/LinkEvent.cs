using Solvitix.Core.Models;

namespace Solvitix.Core.Notifications;

/// <summary>The VPN link as the link monitor last saw it; Location is empty unless connected.</summary>
public sealed record LinkEvent(ConnectionState State, string Location);

/// <summary>Told by the link monitor each time the link changes, on the monitor's thread.</summary>
public interface ILinkObserver
{
    void Observe(LinkEvent link);
}
