/*
 * Wraps one CLI location as a list row. The location's fields pass straight through, and the page
 * sets the favourite and connected flags. The flag image is read from the app's packed assets on
 * first use and then kept.
 */
using Avalonia.Media.Imaging;
using Avalonia.Platform;
using CommunityToolkit.Mvvm.ComponentModel;
using Solvitix.Core.Cli;

namespace Solvitix.App.ViewModels;

/// <summary>One row of the Locations page.</summary>
public sealed partial class LocationItemViewModel(VpnLocation location) : ObservableObject
{
    private static Bitmap? _blankFlag;
    private Bitmap? _flag;

    public string Iso => location.Iso;
    public string City => location.City;
    public string Country => location.Country;
    public int Ping => location.Ping;
    public string PingText => $"{Ping} ms";

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(FavoriteGlyph))]
    public partial bool IsFavorite { get; set; }

    [ObservableProperty] public partial bool IsConnected { get; set; }

    public string FavoriteGlyph => IsFavorite ? "★" : "☆";

    /// <summary>Assets/flags/&lt;iso&gt;.png, or the blank placeholder; loaded when first shown.</summary>
    public Bitmap Flag => _flag ??= LoadFlag(Iso.ToLowerInvariant()) ?? (_blankFlag ??= LoadFlag("blank")!);

    /// <summary>
    /// Looks the asset up by its lower-cased file name, so ISO "US" reads us.png. A missing asset
    /// gives null, and Flag then falls back to the one blank image that every row shares.
    /// </summary>
    private static Bitmap? LoadFlag(string name)
    {
        var uri = new Uri($"avares://Solvitix.App/Assets/flags/{name}.png");
        if (!AssetLoader.Exists(uri))
        {
            return null;
        }

        using var stream = AssetLoader.Open(uri);
        return new Bitmap(stream);
    }
}
