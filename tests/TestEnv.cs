using System.Diagnostics;
using System.Runtime.CompilerServices;
using Solvitix.Core.Cli;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Solvitix.Tests;

/// <summary>
/// Points the app's config dir and the CLI stand-in's state at a temp folder, and puts stubs/
/// first on PATH, once for the whole run; the tests run one at a time.
/// </summary>
internal static class TestEnv
{
    public static readonly string Root = Path.Combine(Path.GetTempPath(), "solvitix-tests-" + Environment.ProcessId);
    public static readonly string StubDir = Path.Combine(Root, "stub");

    [ModuleInitializer]
    internal static void Init()
    {
        var stubs = AppContext.BaseDirectory;
        while (!File.Exists(Path.Combine(stubs, "stubs", "adguardvpn-cli")))
        {
            stubs = Path.GetDirectoryName(stubs)!;
        }

        Environment.SetEnvironmentVariable("PATH", Path.Combine(stubs, "stubs") + ":" + Environment.GetEnvironmentVariable("PATH"));
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Root, "config"));
        Environment.SetEnvironmentVariable("ADGUARDVPN_STUB_DIR", StubDir);
    }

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
