/*
 * Keeps every location the CLI lists in one private list and rebuilds the bound Locations from it
 * whenever the search text, sort column, favourites or favourites filter change. Loading starts in
 * the constructor and again on Retry, and each time it replaces LoadTask so callers can await the
 * newest load. Rows learn of connection changes only through Observe: a row command runs the CLI
 * and then polls the link monitor.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Solvitix.App.Localization;
using Solvitix.Core.Cli;
using Solvitix.Core.Config;
using Solvitix.Core.Models;
using Solvitix.Core.Notifications;

namespace Solvitix.App.ViewModels;

/// <summary>
/// The Locations page: the CLI's locations, searched, sorted and starred, with connect and
/// disconnect per row. Favourites are kept in the config dir.
/// </summary>
public sealed partial class LocationsViewModel : ObservableObject, ILinkObserver
{
    private const string FavoritesSetting = "favorites";

    private readonly VpnCli _cli;
    private readonly LinkMonitor _monitor;
    private List<LocationItemViewModel> _all = [];
    private string _sortColumn = "Ping";
    private bool _descending;
    /// <summary>
    /// Holds the city of the current link, or is empty while not connected. It is kept so that rows
    /// built by a later load get the right IsConnected.
    /// </summary>
    private string _connectedCity = "";

    public LocationsViewModel(VpnCli cli, LinkMonitor monitor)
    {
        _cli = cli;
        _monitor = monitor;
        LoadTask = LoadAsync();
    }

    /// <summary>The load started on creation (or by the last Retry).</summary>
    public Task LoadTask { get; private set; }

    public IReadOnlyList<int> SkeletonRows { get; } = Enumerable.Range(0, 6).ToList();

    [ObservableProperty] public partial IReadOnlyList<LocationItemViewModel> Locations { get; private set; } = [];
    [ObservableProperty] public partial bool IsLoading { get; private set; }
    [ObservableProperty] public partial string? LoadError { get; private set; }
    [ObservableProperty] public partial string? ErrorMessage { get; private set; }

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanToggleConnection))]
    public partial bool IsToggling { get; private set; }

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(FavoritesFilterGlyph))]
    public partial bool FavoritesOnly { get; private set; }

    [ObservableProperty] public partial string SearchText { get; set; } = "";

    public bool CanToggleConnection => !IsToggling;
    public string FavoritesFilterGlyph => FavoritesOnly ? "★" : "☆";
    public string IsoHeader => Header("Iso");
    public string CityHeader => Header("City");
    public string CountryHeader => Header("Country");
    public string PingHeader => Header("Ping");

    partial void OnSearchTextChanged(string value) => Show();

    [RelayCommand]
    private Task RetryAsync() => LoadTask = LoadAsync();

    private async Task LoadAsync()
    {
        IsLoading = true;
        LoadError = null;
        try
        {
            // Favourites are stored as city names, one per line. A missing setting reads as no
            // favourites.
            var favorites = (SolvitixPaths.ReadSetting(FavoritesSetting) ?? "").Split('\n').ToHashSet();
            // Only CliException is caught below, so other failures leave LoadTask faulted.
            // IsLoading is reset in either case.
            _all = (await _cli.ListLocationsAsync())
                .Select(l => new LocationItemViewModel(l)
                {
                    IsFavorite = favorites.Contains(l.City),
                    IsConnected = Same(l.City, _connectedCity),
                })
                .ToList();
            Show();
        }
        catch (CliException e)
        {
            LoadError = e.Message;
        }
        finally
        {
            IsLoading = false;
        }
    }

    /// <summary>Sorts by a column; the sorted column again reverses the order.</summary>
    [RelayCommand]
    private void Sort(string column)
    {
        // Worked example: from Ping ascending, Sort("City") gives City ascending, Sort("City")
        // again gives descending, and a third time ascending. A new column always starts
        // ascending.
        _descending = column == _sortColumn && !_descending;
        _sortColumn = column;
        OnPropertyChanged(nameof(IsoHeader));
        OnPropertyChanged(nameof(CityHeader));
        OnPropertyChanged(nameof(CountryHeader));
        OnPropertyChanged(nameof(PingHeader));
        Show();
    }

    [RelayCommand]
    private void ToggleFavorite(LocationItemViewModel row)
    {
        row.IsFavorite = !row.IsFavorite;
        // The whole favourite set is written each time, taken from every loaded row and not only
        // the ones shown.
        SolvitixPaths.WriteSetting(FavoritesSetting, string.Join('\n', _all.Where(r => r.IsFavorite).Select(r => r.City)));
        Show();
    }

    [RelayCommand]
    private void ToggleFavoritesFilter()
    {
        FavoritesOnly = !FavoritesOnly;
        Show();
    }

    /// <summary>Connects to the row's city, or disconnects when the row is the connected one.</summary>
    [RelayCommand]
    private async Task ToggleConnectionAsync(LocationItemViewModel row)
    {
        IsToggling = true;
        ErrorMessage = null;
        try
        {
            // IsConnected is not set here; it changes only when Observe runs after the poll below.
            if (row.IsConnected)
            {
                await _cli.DisconnectAsync();
            }
            else
            {
                await _cli.ConnectAsync(row.City);
            }
        }
        catch (CliException e)
        {
            ErrorMessage = e.Message;
        }
        finally
        {
            IsToggling = false;
        }

        // The poll runs even after a failure, so the rows follow whatever link state the CLI
        // reports.
        await _monitor.PollAsync();
    }

    public void Observe(LinkEvent link) => UiThread.RunAsync(() =>
    {
        // Any state but Connected, Reconnecting included, clears the connected city, and Same then
        // matches no row.
        _connectedCity = link.State == ConnectionState.Connected ? link.Location : "";
        foreach (var row in _all)
        {
            row.IsConnected = Same(row.City, _connectedCity);
        }
    });

    private void Show()
    {
        IEnumerable<LocationItemViewModel> rows = _all.Where(r =>
            (!FavoritesOnly || r.IsFavorite)
            && (r.Iso.Contains(SearchText, StringComparison.OrdinalIgnoreCase)
                || r.City.Contains(SearchText, StringComparison.OrdinalIgnoreCase)
                || r.Country.Contains(SearchText, StringComparison.OrdinalIgnoreCase)));
        // Keys are boxed as object, and each column gives a single type. Ping therefore sorts
        // numerically and the text columns sort by string comparison.
        Func<LocationItemViewModel, object> key = _sortColumn switch
        {
            "Iso" => r => r.Iso,
            "City" => r => r.City,
            "Country" => r => r.Country,
            _ => r => r.Ping,
        };
        Locations = (_descending ? rows.OrderByDescending(key) : rows.OrderBy(key)).ToList();
    }

    /// <summary>
    /// Only the sorted column gets an arrow after its localized name, ▲ for ascending and ▼ for
    /// descending, e.g. "City ▲".
    /// </summary>
    private string Header(string column) =>
        Localizer.Instance["Column_" + column] + (column != _sortColumn ? "" : _descending ? " ▼" : " ▲");

    /// <summary>
    /// An empty location never matches, so no row counts as connected while disconnected. City
    /// names are compared without regard to case.
    /// </summary>
    private static bool Same(string city, string location) =>
        location.Length > 0 && string.Equals(city, location, StringComparison.OrdinalIgnoreCase);
}
