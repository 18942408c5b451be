using Avalonia.Controls;
using Avalonia.Platform;
using Solvitix.Core.Models;

namespace Solvitix.App.Tray;

/// <summary>
/// The tray's per-state icons, loaded once from Avalonia's asset
/// manager. Built on the UI thread.
/// </summary>
public sealed class TrayIconSet
{
    /// <summary>
    /// Keyed by glyph, not state, so states sharing a glyph share one icon instance.
    /// </summary>
    private readonly Dictionary<string, WindowIcon> _byGlyph = new();

    public TrayIconSet()
    {
        // Load each distinct glyph once — Connecting and Reconnecting share
        // one — and index every state to its glyph's shared icon instance.
        foreach (var state in Enum.GetValues<ConnectionState>())
        {
            var glyph = TrayIconResolver.GlyphName(state);
            if (!_byGlyph.ContainsKey(glyph))
            {
                // The stream is closed once the icon is built; a missing asset throws here and no
                // set is created.
                using var stream = AssetLoader.Open(new Uri(TrayIconResolver.AssetUri(state)));
                _byGlyph[glyph] = new WindowIcon(stream);
            }
        }
    }

    /// <summary>The icon to show for a connection state. Total over every <see cref="ConnectionState"/>.</summary>
    public WindowIcon For(ConnectionState state) => _byGlyph[TrayIconResolver.GlyphName(state)];
}
