using Solvitix.Core.Config;

namespace Solvitix.Core.Appearance;

/// <summary>The window's background opacity in percent, kept in the config dir; 100 by default.</summary>
public sealed class WindowOpacityStore
{
    public const int Min = 20;
    public const int Max = 100;
    private const string Setting = "window-opacity";

    public static int Clamp(int percent) => Math.Clamp(percent, Min, Max);

    public int Load() => int.TryParse(SolvitixPaths.ReadSetting(Setting), out var percent) ? Clamp(percent) : Max;

    public void Save(int percent) => SolvitixPaths.WriteSetting(Setting, Clamp(percent).ToString());
}
