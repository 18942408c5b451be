namespace Solvitix.Core.Startup;

/// <summary>The app's own command-line flags; any other argument is left for Avalonia.</summary>
public sealed record StartupOptions(bool Help, bool Version, bool Minimized)
{
    public static StartupOptions Default { get; } = new(false, false, false);

    public static StartupOptions Parse(IReadOnlyCollection<string> args) => new(
        args.Any(a => a is "-h" or "--help"),
        args.Contains("--version"),
        args.Contains("--minimized"));
}
