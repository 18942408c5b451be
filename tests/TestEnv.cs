using System.Diagnostics;
using Avalonia;
using Avalonia.Headless;
using Avalonia.Threading;
using Solvitix.App;
using Solvitix.Core.Startup;
using Solvitix.Core.Cli;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Solvitix.Tests;

/// <summary>
/// The base of every test class: points the app's config dir and the CLI stand-in's state at a temp
/// folder and puts stubs/ first on PATH, once for the whole run; the tests run one at a time. The app
/// object (App.axaml's resources) runs headless, its UI thread a loop of its own, started before any
/// test touches the dispatcher.
/// </summary>
public abstract class TestEnv
{
    public static readonly string Root = Path.Combine(Path.GetTempPath(), "solvitix-tests-" + Environment.ProcessId);
    public static readonly string StubDir = Path.Combine(Root, "stub");

    static TestEnv()
    {
        var stubs = AppContext.BaseDirectory;
        while (!File.Exists(Path.Combine(stubs, "stubs", "adguardvpn-cli")))
        {
            stubs = Path.GetDirectoryName(stubs)!;
        }

        Environment.SetEnvironmentVariable("PATH", Path.Combine(stubs, "stubs") + ":" + Environment.GetEnvironmentVariable("PATH"));
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Root, "config"));
        Environment.SetEnvironmentVariable("ADGUARDVPN_STUB_DIR", StubDir);

        using var ready = new ManualResetEventSlim();
        new Thread(() =>
        {
            AppBuilder.Configure(() => new App.App(StartupOptions.Default, null, false))
                .UseHeadless(new AvaloniaHeadlessPlatformOptions())
                .SetupWithoutStarting();
            ready.Set();
            Dispatcher.UIThread.MainLoop(CancellationToken.None);
        }) { IsBackground = true }.Start();
        ready.Wait();
    }

    /// <summary>Waits until the UI thread has run what was handed to it so far.</summary>
    public static Task Flush() => Dispatcher.UIThread.InvokeAsync(() => { }, DispatcherPriority.Background).GetTask();

    /// <summary>A stand-in CLI with new state: logged in, disconnected, TUN mode.</summary>
    public static VpnCli FreshCli(AppLog? log = null)
    {
        if (Directory.Exists(StubDir))
        {
            Process.Start("adguardvpn-cli", "disconnect").WaitForExit();
            Directory.Delete(StubDir, true);
        }

        return new VpnCli(log ?? new AppLog());
    }
}
