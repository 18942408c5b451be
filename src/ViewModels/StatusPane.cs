/*
 * Mirrors the CLI's status, license and configuration into bindable properties. RefreshAsync reads
 * all three in that order and runs on each link event, after the toggle command and after a mode
 * change. A CLI failure shows the link as disconnected and explains the problem. The mode
 * drop-down writes back through OnSelectedVpnModeChanged, guarded by the mode last read from the
 * CLI.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Solvitix.App.Localization;
using Solvitix.Core.Cli;
using Solvitix.Core.Models;
using Solvitix.Core.Notifications;

namespace Solvitix.App.ViewModels;

/// <summary>The lines of <c>config show</c> for the Configuration tab.</summary>
public sealed record CliConfiguration(IReadOnlyList<string> Lines)
{
    public bool HasLines => Lines.Count > 0;
}

/// <summary>
/// The Status page: the link, the account and the CLI's configuration, refreshed on each link
/// event and after its own commands. Member names are the ones StatusView binds.
/// </summary>
public sealed partial class StatusPane : ObservableObject, ILinkObserver
{
    public const string InstallGuide = "https://adguard-vpn.com/kb/adguard-vpn-for-linux/installation/";

    private readonly VpnCli _cli;
    private readonly AppLog _log;
    private ConnectionState _state = ConnectionState.Disconnected;
    private string? _configuredMode;

    public StatusPane(VpnCli cli, AppLog log)
    {
        _cli = cli;
        _log = log;
        // The log may change off the UI thread, so the LogText notice is posted to the UI thread.
        _log.Changed += () => UiThread.RunAsync(() => OnPropertyChanged(nameof(LogText)));
        StateText = Localizer.Instance["State_Disconnected"];
        ToggleText = Localizer.Instance["Connect"];
    }

    [ObservableProperty] public partial bool DataLoaded { get; set; }
    [ObservableProperty] public partial string StateText { get; set; }
    [ObservableProperty] public partial string Location { get; set; } = "";
    [ObservableProperty] public partial string Tunnel { get; set; } = "";
    [ObservableProperty] public partial string CliProblem { get; set; } = "";
    [ObservableProperty] public partial string Subscription { get; set; } = "";
    [ObservableProperty] public partial string Account { get; set; } = "";
    [ObservableProperty] public partial string Traffic { get; set; } = "";
    [ObservableProperty] public partial string ResetsOn { get; set; } = "";
    [ObservableProperty] public partial bool IsCliUnavailable { get; set; }
    [ObservableProperty] public partial string ToggleText { get; set; }
    [ObservableProperty] public partial bool IsDanger { get; set; }
    [ObservableProperty] public partial bool IsBusy { get; set; }
    [ObservableProperty] public partial string? Error { get; set; }
    [ObservableProperty] public partial string? SelectedVpnMode { get; set; }
    [ObservableProperty] public partial CliConfiguration Configuration { get; set; } = new([]);

    public Uri InstallGuideUri { get; } = new(InstallGuide);

    public IReadOnlyList<string> VpnModes { get; } = ["TUN", "SOCKS"];

    public string LogText => _log.Text;

    /// <summary>
    /// Each link event triggers a full refresh on the UI thread, and the task is discarded.
    /// </summary>
    public void Observe(LinkEvent link) => UiThread.RunAsync(() => _ = RefreshAsync());

    /// <summary>Reads status, license and configuration from the CLI.</summary>
    public async Task RefreshAsync()
    {
        try
        {
            var status = await _cli.StatusAsync();
            // If reading the status fails, license and configuration are not read and the catch
            // below runs. CliProblem is cleared only after the status read succeeds.
            ShowState(status.State);
            Location = status.Location;
            Tunnel = status.Tunnel;
            CliProblem = "";
            IsCliUnavailable = false;
            var license = await _cli.LicenseAsync();
            Subscription = license.Subscription;
            Account = license.Account;
            Traffic = license.Traffic;
            ResetsOn = license.ResetsOn;
            var lines = await _cli.ConfigAsync();
            Configuration = new CliConfiguration(lines);
            // _configuredMode is set first, so the SelectedVpnMode change that follows matches it
            // and does not run set-mode again.
            _configuredMode = VpnCli.ConfigValue(lines, "Mode");
            SelectedVpnMode = _configuredMode;
        }
        catch (CliException e)
        {
            // The tunnel text is cleared too, while the license fields keep their last values.
            ShowState(ConnectionState.Disconnected);
            Location = Tunnel = "";
            CliProblem = e.Message;
            // The CLI is marked unavailable when its program was not found or its message asks to
            // log in. Other failures only show the message.
            IsCliUnavailable = e.NotFound || VpnCli.AsksToLogIn(e.Message);
        }
        finally
        {
            // This is set after the first attempt, whether it succeeded or failed.
            DataLoaded = true;
        }
    }

    /// <summary>Connects to the fastest location, or disconnects while connected.</summary>
    [RelayCommand]
    private async Task ToggleConnectionAsync()
    {
        IsBusy = true;
        Error = null;
        try
        {
            // Only Disconnected leads to a connect. Connecting and Reconnecting count as connected
            // here and lead to a disconnect.
            if (_state == ConnectionState.Disconnected)
            {
                await _cli.ConnectAsync();
            }
            else
            {
                await _cli.DisconnectAsync();
            }
        }
        catch (CliException e)
        {
            Error = e.Message;
        }
        finally
        {
            IsBusy = false;
        }

        // The refresh runs even when the command failed, so the page shows the CLI's real state.
        await RefreshAsync();
    }

    partial void OnSelectedVpnModeChanged(string? value)
    {
        // A value read back from the CLI equals the configured mode, so only a choice runs set-mode.
        if (value is not null && value != _configuredMode)
        {
            // This is fire-and-forget; SetModeAsync reports its own failures in Error.
            _ = SetModeAsync(value);
        }
    }

    private async Task SetModeAsync(string value)
    {
        Error = null;
        try
        {
            await _cli.SetModeAsync(value);
        }
        catch (CliException e)
        {
            Error = e.Message;
        }

        // The refresh reads the mode back, which resets the selection to the CLI's value if
        // setting it failed.
        await RefreshAsync();
    }

    private void ShowState(ConnectionState state)
    {
        _state = state;
        StateText = Localizer.Instance[$"State_{state}"];
        // Any state other than Disconnected counts as danger and turns the button into Disconnect,
        // matching the choice the toggle makes.
        IsDanger = state != ConnectionState.Disconnected;
        ToggleText = Localizer.Instance[IsDanger ? "Disconnect" : "Connect"];
    }
}
