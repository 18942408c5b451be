/*
 * Tests the app's update check against a local HTTP server that serves a small JSON manifest.
 * ManifestServer picks a free port, writes its URL to the update-url setting and answers each
 * request with the same body until disposed. LaunchAsync wires AppUpdateService, the banner and
 * the About page through AppUpdateMonitor, polls until About reports an update or about three
 * seconds pass, then stops the monitor. The tests cover a newer release with a kept dismissal, and
 * same, older, unreachable and unset manifests.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using Solvitix.App.Services;
using Solvitix.App.ViewModels;
using Solvitix.Core.Config;
using Solvitix.Core.Update;
using Xunit;

namespace Solvitix.Tests;

public class UpdateTests : TestEnv
{
    /// <summary>Serves one manifest on a free loopback port and points the update-url setting at it.</summary>
    private sealed class ManifestServer : IDisposable
    {
        private readonly HttpListener _http = new();

        public ManifestServer(string version)
        {
            // Binding port 0 lets the system choose a free port; the probe is stopped so
            // HttpListener can take that port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var url = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}/manifest.json";
            probe.Stop();
            // An HttpListener prefix must end with a slash, so the URL is cut just after its last
            // one.
            _http.Prefixes.Add(url[..(url.LastIndexOf('/') + 1)]);
            _http.Start();
            SolvitixPaths.WriteSetting("update-url", url);
            // With $$ only double braces interpolate, so the single braces stay literal JSON.
            var body = Encoding.UTF8.GetBytes($$"""{"version": "{{version}}", "url": "https://example.com/solvitix-{{version}}"}""");
            _ = Task.Run(async () =>
            {
                while (_http.IsListening)
                {
                    var context = await _http.GetContextAsync();
                    await context.Response.OutputStream.WriteAsync(body);
                    context.Response.Close();
                }
            });
        }

        public void Dispose() => _http.Close();
    }

    private static async Task<(UpdateBannerViewModel, AboutViewModel)> LaunchAsync(AppUpdateService updates)
    {
        var banner = new UpdateBannerViewModel(updates);
        var about = new AboutViewModel(FreshCli());
        using var stop = new CancellationTokenSource();
        var run = new AppUpdateMonitor(updates, banner, about).Start(stop.Token);
        // 60 rounds of 50 ms give about three seconds, and Flush lets queued UI-thread updates
        // land before the flag is read again.
        for (var i = 0; i < 60 && !about.UpdateAvailable; i++)
        {
            await Task.Delay(50);
            await Flush();
        }

        stop.Cancel();
        // Awaiting the run lets the monitor finish, and the following Flush drains any UI work it
        // queued.
        await run;
        await Flush();
        return (banner, about);
    }

    [Fact]
    public async Task NewerReleaseShowsTheBannerAndAboutLinkAndDismissalIsKept()
    {
        using var server = new ManifestServer("99.1.0");
        // Removing the saved dismissal keeps an earlier run from hiding the banner.
        File.Delete(Path.Combine(SolvitixPaths.ConfigDir, "update-dismissed"));
        var updates = new AppUpdateService(AboutViewModel.CurrentVersion);

        var (banner, about) = await LaunchAsync(updates);
        Assert.True(banner.IsVisible);
        Assert.Equal("Version 99.1.0 is available", banner.Text);
        Assert.Equal(new Uri("https://example.com/solvitix-99.1.0"), about.UpdateUrl);

        banner.DismissCommand.Execute(null);
        Assert.False(banner.IsVisible);

        // After a restart the banner stays hidden; About still shows the link.
        (banner, about) = await LaunchAsync(new AppUpdateService(AboutViewModel.CurrentVersion));
        // The dismissal was saved, so a new service and view models still keep the banner hidden.
        Assert.True(about.UpdateAvailable);
        Assert.False(banner.IsVisible);
    }

    [Fact]
    public async Task SameOrOlderUnsetAndUnreachableManifestsShowNothing()
    {
        var updates = new AppUpdateService("1.2.0");
        using (new ManifestServer("1.2.0"))
        {
            // CheckAsync returns null when the manifest's version is not newer: 1.2.0 is equal and
            // 1.1.9 is older than the current 1.2.0.
            Assert.Null(await updates.CheckAsync(DateTimeOffset.UtcNow, default));
        }

        using (new ManifestServer("1.1.9"))
        {
            Assert.Null(await updates.CheckAsync(DateTimeOffset.UtcNow, default));
        }

        // The last server is closed: nothing answers at the URL.
        await Assert.ThrowsAsync<HttpRequestException>(() => updates.CheckAsync(DateTimeOffset.UtcNow, default));
        // With no update-url setting CheckAsync throws InvalidOperationException, unlike the
        // HttpRequestException for a URL that does not answer.
        File.Delete(Path.Combine(SolvitixPaths.ConfigDir, "update-url"));
        await Assert.ThrowsAsync<InvalidOperationException>(() => updates.CheckAsync(DateTimeOffset.UtcNow, default));

        // CheckAsync throws here, yet LaunchAsync completes, so the monitor absorbs the failure
        // and shows nothing.
        var (banner, about) = await LaunchAsync(updates);
        Assert.False(banner.IsVisible);
        Assert.False(about.UpdateAvailable);
    }
}
