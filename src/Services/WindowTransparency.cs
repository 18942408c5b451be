using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;
using Solvitix.Core.Appearance;

namespace Solvitix.App.Services;

/// <summary>
/// Window transparency applied at runtime through the theme resource
/// <see cref="BrushKey"/>. The stored percentage is loaded on creation,
/// and this object only mutates the opacity of the brush found under
/// that key; a change applies on the very next <see cref="Set"/> call.
/// </summary>
public sealed class WindowTransparency
{
    public const string BrushKey = "SolvitixWindowBackground";

    private readonly WindowOpacityStore store;

    public WindowTransparency(WindowOpacityStore store)
    {
        this.store = store;
        Percent = store.Load();
    }

    public int Percent { get; private set; }

    /// <summary>
    /// Asks the windowing layer for a transparent surface on this window.
    /// </summary>
    public static void Enable(Window window)
    {
        // This is only a hint; the platform may grant a different level.
        window.TransparencyLevelHint = new[] { WindowTransparencyLevel.Transparent };
    }

    public void Apply()
    {
        var brush = Brush();
        if (brush is not null)
        {
            // Maps the percentage onto brush opacity, e.g. 75 becomes 0.75; only this brush
            // changes.
            brush.Opacity = Percent / 100.0;
        }
    }

    public void Set(int percent)
    {
        // Clamped before saving, so the stored value and the applied value always agree.
        Percent = WindowOpacityStore.Clamp(percent);
        store.Save(Percent);
        Apply();
    }

    private static SolidColorBrush? Brush()
    {
        var app = Application.Current;
        // Null when there is no application, no resource under the key, or a brush of another
        // type; Apply then does nothing.
        if (app is not null
            && app.Resources.TryGetResource(BrushKey, null, out var value)
            && value is SolidColorBrush brush)
        {
            return brush;
        }

        return null;
    }
}
