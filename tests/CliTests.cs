/*
 * Runs the CLI wrapper, StatusPane and LinkMonitor against a stub CLI from TestEnv, whose files in
 * StubDir the tests edit to change its answers. It also checks parsing of the CLI's text output
 * directly.
 */
using Solvitix.App.ViewModels;
using Solvitix.Core.Cli;
using Solvitix.Core.Models;
using Solvitix.Core.Notifications;
using Xunit;

namespace Solvitix.Tests;

public class CliTests : TestEnv
{
    /// <summary>
    /// Keeps every event it is handed, in order, for the change test below.
    /// </summary>
    private sealed class Recorder : ILinkObserver
    {
        public List<LinkEvent> Seen { get; } = new();
        public void Observe(LinkEvent link) => Seen.Add(link);
    }

    [Fact]
    public async Task StatusPageConnectsAndDisconnectsThroughTheCli()
    {
        var log = new AppLog();
        // The pane shares the CLI's log, so LogText shows the commands the CLI ran.
        var pane = new StatusPane(TestEnv.FreshCli(log), log);
        await pane.RefreshAsync();
        Assert.True(pane.DataLoaded);
        Assert.Equal("Disconnected", pane.StateText);
        Assert.Equal("Connect", pane.ToggleText);
        Assert.Equal("FREE", pane.Subscription);
        Assert.Equal("TUN", pane.SelectedVpnMode);

        // ExecuteAsync waits for the whole command, including the refresh that follows the CLI
        // call.
        await pane.ToggleConnectionCommand.ExecuteAsync(null);
        Assert.Null(pane.Error);
        Assert.Equal("Connected", pane.StateText);
        Assert.Equal("Frankfurt", pane.Location);
        Assert.Equal("TUN mode, running on tun0", pane.Tunnel);
        Assert.True(pane.IsDanger);
        Assert.Contains("adguardvpn-cli connect -> exit 0", pane.LogText);

        await pane.ToggleConnectionCommand.ExecuteAsync(null);
        Assert.Equal("Disconnected", pane.StateText);
        Assert.Equal("", pane.Location);
    }

    [Fact]
    public async Task ChoosingAModeSetsItInTheCliConfiguration()
    {
        var cli = TestEnv.FreshCli();
        await cli.ConnectAsync();
        var pane = new StatusPane(cli, new AppLog());
        await pane.RefreshAsync();

        pane.SelectedVpnMode = "SOCKS";
        // The mode is set fire-and-forget from the property setter, so this waits up to 50 × 100
        // ms for the configuration to show it.
        for (var i = 0; i < 50 && !pane.Configuration.Lines.Contains("Mode: SOCKS"); i++)
        {
            await Task.Delay(100);
        }

        Assert.Contains("Mode: SOCKS", pane.Configuration.Lines);
        Assert.StartsWith("SOCKS mode", pane.Tunnel);
        Assert.Equal("SOCKS", VpnCli.ConfigValue(await cli.ConfigAsync(), "Mode"));
        await cli.DisconnectAsync();
    }

    [Fact]
    public async Task MissingOrLoggedOutCliShowsTheHintAndCommandFailuresShowTheirMessage()
    {
        // A program name that cannot be found makes the call fail with NotFound set.
        var missing = new VpnCli(new AppLog(), "adguardvpn-cli-not-installed");
        var error = await Assert.ThrowsAsync<CliException>(missing.StatusAsync);
        Assert.True(error.NotFound);
        var pane = new StatusPane(missing, new AppLog());
        await pane.RefreshAsync();
        Assert.True(pane.IsCliUnavailable);

        var cli = TestEnv.FreshCli();
        await cli.StatusAsync();
        // Without this file the stub answers as logged out, so the refresh shows the log-in hint.
        File.Delete(Path.Combine(TestEnv.StubDir, "logged-in"));
        pane = new StatusPane(cli, new AppLog());
        await pane.RefreshAsync();
        Assert.True(pane.IsCliUnavailable);
        Assert.Contains("log in", pane.CliProblem);

        // The toggle still runs and puts the CLI's not-logged-in message into Error.
        await pane.ToggleConnectionCommand.ExecuteAsync(null);
        Assert.Contains("not logged in", pane.Error);
    }

    [Fact]
    public void ParsesStatusLinesLocationTablesAndLicense()
    {
        // Colour codes are stripped before parsing, and the status splits into state, location and
        // tunnel text. The extra trailing line does not change the result.
        Assert.Equal(new VpnStatus(ConnectionState.Connected, "New York", "SOCKS mode, running on port 1080"),
            VpnCli.ParseStatus(VpnCli.StripAnsi("\u001b[32mConnected\u001b[0m to New York in SOCKS mode, running on port 1080\nmore")));
        Assert.Equal(ConnectionState.Connecting, VpnCli.ParseStatus("Connecting...").State);
        // A leading blank line is skipped before the state is read.
        Assert.Equal(ConnectionState.Reconnecting, VpnCli.ParseStatus("\nReconnecting...").State);
        Assert.Equal(ConnectionState.Disconnected, VpnCli.ParseStatus("VPN is disconnected").State);
        Assert.True(VpnCli.AsksToLogIn("Please log in first"));
        Assert.False(VpnCli.AsksToLogIn("Logged in as me"));

        // The header and blank lines are dropped. Columns are set apart by runs of spaces while
        // names keep their single spaces, and the ping may carry an ms suffix.
        var table = VpnCli.ParseLocations("ISO   COUNTRY         CITY         ESTIMATE\nUS    United States   Los Angeles  158\n\nGB    United Kingdom  London  45 ms\n");
        Assert.Equal([new VpnLocation("US", "United States", "Los Angeles", 158), new VpnLocation("GB", "United Kingdom", "London", 45)], table);

        Assert.Equal(new VpnLicense("me@example.com", "PREMIUM", "unlimited", "2027-01-01"),
            VpnCli.ParseLicense("Logged in as me@example.com\nSubscription: PREMIUM\nTraffic left: unlimited\nResets on: 2027-01-01"));
    }

    [Fact]
    public async Task LinkMonitorTellsObserversOnlyOfChanges()
    {
        var cli = TestEnv.FreshCli();
        var monitor = new LinkMonitor(cli);
        var recorder = new Recorder();
        monitor.Add(recorder);

        // The first poll reports the starting state, and the second reports nothing because
        // nothing changed. Five polls therefore give four events.
        await monitor.PollAsync();
        await monitor.PollAsync();
        await cli.ConnectAsync("Tokyo");
        await monitor.PollAsync();
        // Writing the stub's state file forces a reconnecting link without a location.
        await File.WriteAllTextAsync(Path.Combine(TestEnv.StubDir, "state"), "reconnecting\n");
        await monitor.PollAsync();
        await cli.DisconnectAsync();
        await monitor.PollAsync();

        Assert.Equal(
            [new LinkEvent(ConnectionState.Disconnected, ""), new LinkEvent(ConnectionState.Connected, "Tokyo"),
             new LinkEvent(ConnectionState.Reconnecting, ""), new LinkEvent(ConnectionState.Disconnected, "")],
            recorder.Seen);
    }
}
