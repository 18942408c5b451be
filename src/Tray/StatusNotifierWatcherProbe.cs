using System.Runtime.Versioning;
using Tmds.DBus.Protocol;

namespace Solvitix.App.Tray;

/// <summary>
/// Asks the session bus whether something owns the
/// <c>org.kde.StatusNotifierWatcher</c> name — the service a
/// StatusNotifier tray host (Plasma, or an extension such as
/// AppIndicator on GNOME) registers. <see cref="TrayIconService"/>
/// only calls <c>IStatusNotifierWatcher.RegisterStatusNotifierItem</c>
/// when this says <b>yes</b>.
///
/// <para>Why the probe exists: Avalonia's DBusTray backend calls
/// <c>RegisterStatusNotifierItemAsync</c> without catching a reply
/// timeout, and Tmds.DBus's <c>ClientDispatcher.ProcessMessagesAsync</c>
/// has no top-level exception handler — so a watcher that never
/// answers throws <c>MethodCallTimeoutException</c> out of its
/// <c>async void</c> dispatch loop, which takes the whole app down.
/// Not calling the method means there is no reply to time out.</para>
///
/// <para>The watcher's presence — not the tray's own <c>IsSupported</c> —
/// is the signal that a host is there to find the item. Anything other
/// than Linux, and a missing session bus, answer "no host".</para>
/// </summary>
[SupportedOSPlatform("linux")]
internal static class StatusNotifierWatcherProbe
{
    private const string WatcherName = "org.kde.StatusNotifierWatcher";

    // A held reply means a broken session bus, not a missing host. Answer
    // "no host" at the deadline instead of blocking startup.
    private static readonly TimeSpan ProbeTimeout = TimeSpan.FromSeconds(5);

    /// <summary>
    /// Never throws: a non-Linux OS, a missing bus, a timeout and any bus error all answer false.
    /// </summary>
    public static async Task<bool> IsPresentAsync()
    {
        // Linux-only: say "not present" elsewhere rather than asking the bus.
        if (!OperatingSystem.IsLinux())
        {
            return false;
        }

        // No session bus at all (headless, non-DBus desktops) means no
        // watcher. Say so without dialing a bad address.
        if (string.IsNullOrEmpty(DBusAddress.Session))
        {
            return false;
        }

        try
        {
            // WaitAsync stops waiting at the deadline but does not cancel ProbeAsync; that task,
            // and its connection, run on until the bus answers or fails.
            return await ProbeAsync().WaitAsync(ProbeTimeout);
        }
        catch
        {
            // A timeout, a refused connection, or a broker-side error are all
            // the same answer here: there is no host to show the item.
            return false;
        }
    }

    private static async Task<bool> ProbeAsync()
    {
        // One throwaway connection: connect, ask who owns the name, close.
        // AutoConnect stays off so the probe connects only when asked to.
        var options = new DBusConnectionOptions(DBusAddress.Session) { AutoConnect = false };
        // Disposed on every exit from this method, including when ConnectAsync or
        // ListServicesAsync throws.
        using var connection = new DBusConnection(options);
        await connection.ConnectAsync();
        var services = await connection.ListServicesAsync();
        // The list holds every name on the bus; an exact, case-sensitive match on the watcher name
        // means a host has claimed it.
        return Array.IndexOf(services, WatcherName) >= 0;
    }
}
