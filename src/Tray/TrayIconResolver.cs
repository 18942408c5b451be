using Solvitix.Core.Models;

namespace Solvitix.App.Tray;

/// <summary>
/// Tray glyph and bundled-asset resolution — pure, no Avalonia, so it
/// is testable without a UI thread. One distinct
/// glyph per <see cref="ConnectionState"/>; Connecting and Reconnecting
/// share one on purpose (both are transient, non-steady states).
/// </summary>
public static class TrayIconResolver
{
    /// <summary>The glyph name for a connection state.</summary>
    public static string GlyphName(ConnectionState state) => state switch
    {
        ConnectionState.Connected => "connected",
        ConnectionState.Connecting or ConnectionState.Reconnecting => "connecting",
        _ => "disconnected", // Disconnected, and the safe default for any unknown value
    };

    /// <summary>The Avalonia <c>avares://</c> URI for a state's bundled icon.</summary>
    public static string AssetUri(ConnectionState state)
        => $"avares://Solvitix.App/Assets/tray/{GlyphName(state)}.ico";
}
