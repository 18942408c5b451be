/*
 * Parses the command line, answers help and version requests on the console, then takes the
 * single-instance guard before building and running the Avalonia desktop app. The guard object is
 * handed to App and disposed only after the desktop lifetime returns. If the lock fails and no
 * instance answers, the app still starts, with a warning.
 */
using Avalonia;
using System;
using Solvitix.Core.Startup;

namespace Solvitix.App;

sealed class Program
{
    [STAThread]
    public static int Main(string[] args)
    {
        var options = StartupOptions.Parse(args);

        if (options.Help)
        {
            Console.WriteLine("""
                Solvitix - desktop client for AdGuard VPN CLI.

                Usage: solvitix [options]

                Options:
                  --minimized   start hidden, show the tray icon only
                  --version     print the version and exit
                  -h, --help    print this help and exit
                """);
            return 0;
        }

        if (options.Version)
        {
            Console.WriteLine(ViewModels.AboutViewModel.CurrentVersion);
            return 0;
        }

        // The single-instance guard claims the directory everything else is
        // built on, so it has to run before the app object (host, tray, log)
        // comes up.
        var role = SingleInstance.Acquire(Core.Config.SolvitixPaths.RuntimeDir, out var instance);

        // Another instance holds the guard, so this process exits with success without opening any
        // window.
        if (role == InstanceRole.AlreadyRunning)
        {
            return 0;
        }

        var unguarded = role == InstanceRole.Unguarded;

        if (unguarded)
        {
            Console.Error.WriteLine(
                $"solvitix: cannot lock {Core.Config.SolvitixPaths.RuntimeDir} and no running instance " +
                "answers; starting without the single-instance guard");
        }

        // Because disposal waits until StartWithClassicDesktopLifetime returns, the guard stays
        // held for the whole time the app runs.
        using (instance)
        {
            BuildAvaloniaApp(options, instance, unguarded)
                .StartWithClassicDesktopLifetime(args);
        }

        return 0;
    }

    // Avalonia reflects on this exact signature (previewer, designer).
    public static AppBuilder BuildAvaloniaApp()
        => BuildAvaloniaApp(StartupOptions.Default, null, false);

    /// <summary>
    /// Shared by Main and the designer overload, which passes default options, no guard and false.
    /// </summary>
    private static AppBuilder BuildAvaloniaApp(StartupOptions options, SingleInstance? instance, bool unguarded)
        => AppBuilder.Configure(() => new App(options, instance, unguarded))
            .UsePlatformDetect()
            .WithInterFont()
            .LogToTrace();
}
