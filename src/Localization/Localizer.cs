namespace Solvitix.App.Localization;

/// <summary>
/// The app's strings (English only). Views bind the properties through
/// <c>Source={x:Static loc:Localizer.Instance}</c>; code and <see cref="LocExtension"/> use the indexer.
/// </summary>
public sealed class Localizer
{
    public static Localizer Instance { get; } = new();

    private static readonly Dictionary<string, string> Strings = new()
    {
        ["Tab_Status"] = "Status",
        ["Tab_Locations"] = "Locations",
        ["Tab_Processes"] = "Processes",
        ["Tab_Settings"] = "Settings",
        ["Tab_About"] = "About",
        ["State_Connected"] = "Connected",
        ["State_Connecting"] = "Connecting…",
        ["State_Reconnecting"] = "Reconnecting…",
        ["State_Disconnected"] = "Disconnected",
        ["Connect"] = "Connect",
        ["Disconnect"] = "Disconnect",
        ["ConnectedLabel"] = "Connected",
        ["Loading"] = "Loading…",
        ["Retry"] = "Retry",
        ["SearchPlaceholder"] = "Search by country, city or ISO code",
        ["FavoritesFilterTooltip"] = "Show favourites only",
        ["SortByIsoTooltip"] = "Sort by ISO code",
        ["SortByCityTooltip"] = "Sort by city",
        ["SortByCountryTooltip"] = "Sort by country",
        ["SortByPingTooltip"] = "Sort by ping",
        ["Column_Iso"] = "ISO",
        ["Column_City"] = "City",
        ["Column_Country"] = "Country",
        ["Column_Ping"] = "Ping",
        ["CliUnavailableHint"] = "adguardvpn-cli is not installed or not logged in. Install it, then run "
            + "\"adguardvpn-cli login\" in a terminal.",
        ["InstallGuideLink"] = "How to install the CLI",
        ["SubscriptionLabel"] = "Subscription:",
        ["TrafficLabel"] = "Traffic:",
        ["VpnModeLabel"] = "VPN mode",
        ["ConfigurationTab"] = "Configuration",
        ["ConfigurationHint"] = "No configuration read yet",
        ["LogTab"] = "Log",
        ["proc_col_pid"] = "PID",
        ["proc_col_process"] = "Command",
        ["proc_col_user"] = "User",
        ["proc_kill"] = "Kill all",
        ["proc_kill_confirm"] = "Kill every listed adguardvpn-cli process?",
        ["proc_hint"] = "Reading processes…",
        ["proc_kill_row"] = "Terminate",
        ["proc_confirm"] = "Terminate",
        ["proc_confirm_message"] = "Terminate process {0} ({1})?",
        ["Settings_Transparency"] = "Window opacity",
        ["Settings_Alerts"] = "Notify me when the VPN connection drops and comes back",
        ["AboutVersionLabel"] = "Version",
        ["AboutCliLabel"] = "CLI",
        ["About_CliNotFound"] = "adguardvpn-cli not found",
        ["About_ProjectLink"] = "Project page",
        ["About_Disclaimer"] = "Solvitix is an independent project and is not affiliated with, "
            + "endorsed by or supported by the maker of adguardvpn-cli.",
        ["Update_Available"] = "Version {0} is available",
        ["Update_Download"] = "Download",
        ["Update_Dismiss"] = "Dismiss",
        ["Tray_Show"] = "Show",
        ["Tray_Quit"] = "Quit",
        ["Notify_ConnectionLost"] = "VPN connection lost",
        ["Notify_ConnectionLostBody"] = "The VPN link dropped; adguardvpn-cli is reconnecting.",
        ["Notify_ConnectionRestored"] = "VPN connection restored",
        ["Notify_ConnectionRestoredBody"] = "The VPN link is back up.",
        ["Unguarded"] = "Started without the single-instance guard: the runtime dir could not be locked "
            + "and no running instance answered.",
    };

    /// <summary>The string for a key; an unknown key returns the key itself.</summary>
    public string this[string key] => Strings.GetValueOrDefault(key, key);

    public string AboutVersionLabel => this[nameof(AboutVersionLabel)];
    public string AboutCliLabel => this[nameof(AboutCliLabel)];
    public string Connect => this[nameof(Connect)];
    public string Disconnect => this[nameof(Disconnect)];
    public string ConnectedLabel => this[nameof(ConnectedLabel)];
    public string Loading => this[nameof(Loading)];
    public string Retry => this[nameof(Retry)];
    public string SearchPlaceholder => this[nameof(SearchPlaceholder)];
    public string FavoritesFilterTooltip => this[nameof(FavoritesFilterTooltip)];
    public string SortByIsoTooltip => this[nameof(SortByIsoTooltip)];
    public string SortByCityTooltip => this[nameof(SortByCityTooltip)];
    public string SortByCountryTooltip => this[nameof(SortByCountryTooltip)];
    public string SortByPingTooltip => this[nameof(SortByPingTooltip)];
    public string CliUnavailableHint => this[nameof(CliUnavailableHint)];
    public string InstallGuideLink => this[nameof(InstallGuideLink)];
    public string SubscriptionLabel => this[nameof(SubscriptionLabel)];
    public string TrafficLabel => this[nameof(TrafficLabel)];
    public string VpnModeLabel => this[nameof(VpnModeLabel)];
    public string ConfigurationTab => this[nameof(ConfigurationTab)];
    public string ConfigurationHint => this[nameof(ConfigurationHint)];
    public string LogTab => this[nameof(LogTab)];
}
