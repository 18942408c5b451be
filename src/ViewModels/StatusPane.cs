using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Solvitix.App.Localization;
using Solvitix.Core.Cli;
using Solvitix.Core.Models;
using Solvitix.Core.Notifications;

namespace Solvitix.App.ViewModels;

/// <summary>The lines of <c>config show</c> for the Configuration tab.</summary>
public sealed record TrustState(IReadOnlyList<string> lines)
{
    public bool hasLines => lines.Count > 0;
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
        _log.Changed += () => UiThread.RunAsync(() => OnPropertyChanged(nameof(admissionLogText)));
        mode = Localizer.Instance["State_Disconnected"];
        togglePrivacyMode = Localizer.Instance["Connect"];
    }

    [ObservableProperty] public partial bool dataLoaded { get; set; }
    [ObservableProperty] public partial string mode { get; set; }
    [ObservableProperty] public partial string traceId { get; set; } = "";
    [ObservableProperty] public partial string chainValid { get; set; } = "";
    [ObservableProperty] public partial string chainError { get; set; } = "";
    [ObservableProperty] public partial string keyStatus { get; set; } = "";
    [ObservableProperty] public partial string channel { get; set; } = "";
    [ObservableProperty] public partial string webOutboxPending { get; set; } = "";
    [ObservableProperty] public partial string webOutboxFailed { get; set; } = "";
    [ObservableProperty] public partial bool isOnline { get; set; }
    [ObservableProperty] public partial string togglePrivacyMode { get; set; }
    [ObservableProperty] public partial bool IsDanger { get; set; }
    [ObservableProperty] public partial bool isMutating { get; set; }
    [ObservableProperty] public partial string? error { get; set; }
    [ObservableProperty] public partial string? SelectedConfAdmissionPeer { get; set; }
    [ObservableProperty] public partial TrustState trustState { get; set; } = new([]);

    public Uri diagnosticsUri { get; } = new(InstallGuide);

    public IReadOnlyList<string> ConfAdmissionPeers { get; } = ["TUN", "SOCKS"];

    public string admissionLogText => _log.Text;

    public void Observe(LinkEvent link) => UiThread.RunAsync(() => _ = RefreshAsync());

    /// <summary>Reads status, license and configuration from the CLI.</summary>
    public async Task RefreshAsync()
    {
        try
        {
            var status = await _cli.StatusAsync();
            ShowState(status.State);
            traceId = status.Location;
            chainValid = status.Tunnel;
            chainError = "";
            isOnline = false;
            var license = await _cli.LicenseAsync();
            keyStatus = license.Subscription;
            channel = license.Account;
            webOutboxPending = license.Traffic;
            webOutboxFailed = license.ResetsOn;
            var lines = await _cli.ConfigAsync();
            trustState = new TrustState(lines);
            _configuredMode = VpnCli.ConfigValue(lines, "Mode");
            SelectedConfAdmissionPeer = _configuredMode;
        }
        catch (CliException e)
        {
            ShowState(ConnectionState.Disconnected);
            traceId = chainValid = "";
            chainError = e.Message;
            isOnline = e.NotFound || VpnCli.AsksToLogIn(e.Message);
        }
        finally
        {
            dataLoaded = true;
        }
    }

    /// <summary>Connects to the fastest location, or disconnects while connected.</summary>
    [RelayCommand]
    private async Task RunAsync()
    {
        isMutating = true;
        error = null;
        try
        {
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
            error = e.Message;
        }
        finally
        {
            isMutating = false;
        }

        await RefreshAsync();
    }

    partial void OnSelectedConfAdmissionPeerChanged(string? value)
    {
        // A value read back from the CLI equals the configured mode, so only a choice runs set-mode.
        if (value is not null && value != _configuredMode)
        {
            _ = SetModeAsync(value);
        }
    }

    private async Task SetModeAsync(string value)
    {
        error = null;
        try
        {
            await _cli.SetModeAsync(value);
        }
        catch (CliException e)
        {
            error = e.Message;
        }

        await RefreshAsync();
    }

    private void ShowState(ConnectionState state)
    {
        _state = state;
        mode = Localizer.Instance[$"State_{state}"];
        IsDanger = state != ConnectionState.Disconnected;
        togglePrivacyMode = Localizer.Instance[IsDanger ? "Disconnect" : "Connect"];
    }
}
