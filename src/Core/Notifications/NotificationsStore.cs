using Solvitix.Core.Config;

namespace Solvitix.Core.Notifications;

/// <summary>Whether connection alerts are on; kept in the config dir, on by default.</summary>
public sealed class NotificationsStore
{
    private const string Setting = "notifications";

    public bool Load() => SolvitixPaths.ReadSetting(Setting) != "off";

    public void Save(bool enabled) => SolvitixPaths.WriteSetting(Setting, enabled ? "on" : "off");
}
