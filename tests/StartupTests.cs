/*
 * Covers how the app starts: Program.Main's handling of --help and --version,
 * StartupOptions.Parse, and the three outcomes of SingleInstance.Acquire. Main's printed text is
 * captured by swapping Console.Out for a StringWriter around the call. Acquire is tried in fresh
 * directories under the test root. The first call is Primary and returns an instance, a second
 * call is AlreadyRunning and raises Activated on the first, and a path where neither the lock nor
 * the socket can be used gives Unguarded.
 */
using Solvitix.App;
using Solvitix.App.ViewModels;
using Solvitix.Core.Startup;
using Xunit;

namespace Solvitix.Tests;

public class StartupTests : TestEnv
{
    private static (int Code, string Output) Run(params string[] args)
    {
        var output = new StringWriter();
        var before = Console.Out;
        Console.SetOut(output);
        try
        {
            return (Program.Main(args), output.ToString());
        }
        finally
        {
            // Restoring in finally keeps later output on the real console even if Main throws.
            Console.SetOut(before);
        }
    }

    [Fact]
    public void HelpAndVersionPrintAndExit_HelpWinsWhenBothAreGiven()
    {
        var (code, output) = Run("--version", "--help");
        Assert.Equal(0, code);
        Assert.Contains("Usage: solvitix", output);
        // With both flags only the usage text is printed, not the version.
        Assert.DoesNotContain(AboutViewModel.CurrentVersion, output);

        (code, output) = Run("--version");
        Assert.Equal(0, code);
        // Trim drops the line ending, so the output must be exactly the version string.
        Assert.Equal(AboutViewModel.CurrentVersion, output.Trim());

        // Parse takes the short -h form and an unknown --other without throwing.
        Assert.Equal(new StartupOptions(true, false, true), StartupOptions.Parse(["-h", "--minimized", "--other"]));
    }

    [Fact]
    public void SecondLaunchFindsTheFirstAndBringsItForward()
    {
        var dir = Path.Combine(TestEnv.Root, "run-" + Guid.NewGuid());
        Assert.Equal(InstanceRole.Primary, SingleInstance.Acquire(dir, out var first));
        using (first)
        {
            var activated = new TaskCompletionSource();
            // Completing a task from the handler lets the test wait with a timeout instead of
            // hanging if no activation comes.
            first!.Activated += () => activated.TrySetResult();

            Assert.Equal(InstanceRole.AlreadyRunning, SingleInstance.Acquire(dir, out var second));
            Assert.Null(second);
            // The activation arrives asynchronously, so the test waits up to five seconds for it.
            Assert.True(activated.Task.Wait(TimeSpan.FromSeconds(5)));
        }

        // Released: the next launch is primary again.
        Assert.Equal(InstanceRole.Primary, SingleInstance.Acquire(dir, out var third));
        third!.Dispose();
    }

    [Fact]
    public void LaunchThatCanNeitherLockNorReachOneIsUnguarded()
    {
        // A file where the directory should be: no lock can be made and no socket answers.
        var blocked = Path.Combine(TestEnv.Root, "blocked-" + Guid.NewGuid());
        Directory.CreateDirectory(TestEnv.Root);
        File.WriteAllText(blocked, "");
        // A directory cannot be created beneath a regular file, so Acquire can neither lock nor
        // reach a socket there.
        Assert.Equal(InstanceRole.Unguarded, SingleInstance.Acquire(Path.Combine(blocked, "solvitix"), out var instance));
        Assert.Null(instance);

        // A lock held by something that does not answer on the socket.
        var dir = Path.Combine(TestEnv.Root, "held-" + Guid.NewGuid());
        Directory.CreateDirectory(dir);
        // FileShare.None keeps the lock file held by this test while nothing listens on the
        // socket, so Acquire can neither take the lock nor reach a running instance.
        using var held = new FileStream(Path.Combine(dir, "instance.lock"), FileMode.Create, FileAccess.ReadWrite, FileShare.None);
        Assert.Equal(InstanceRole.Unguarded, SingleInstance.Acquire(dir, out instance));
        Assert.Null(instance);
    }
}
