namespace Solvitix.Core.Config;

/// <summary>Where the app keeps its runtime files and its settings (XDG base directories).</summary>
public static class SolvitixPaths
{
    public static string RuntimeDir => Environment.GetEnvironmentVariable("XDG_RUNTIME_DIR") is { Length: > 0 } run
        ? Path.Combine(run, "solvitix")
        : Path.Combine(Path.GetTempPath(), "solvitix-" + Environment.UserName);

    public static string ConfigDir => Path.Combine(
        Environment.GetEnvironmentVariable("XDG_CONFIG_HOME") is { Length: > 0 } config
            ? config
            : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".config"),
        "solvitix");

    /// <summary>A setting kept as one small file in <see cref="ConfigDir"/>; null when never saved.</summary>
    public static string? ReadSetting(string name)
    {
        var path = Path.Combine(ConfigDir, name);
        return File.Exists(path) ? File.ReadAllText(path).Trim() : null;
    }

    public static void WriteSetting(string name, string value)
    {
        Directory.CreateDirectory(ConfigDir);
        File.WriteAllText(Path.Combine(ConfigDir, name), value);
    }
}
