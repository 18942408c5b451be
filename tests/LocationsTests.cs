/*
 * Drives LocationsViewModel against the stub CLI from TestEnv. It covers loading, connecting a
 * row, search, sort, favourites kept across a new page, and error reporting for failed commands
 * and loads.
 */
using Solvitix.App.ViewModels;
using Solvitix.Core.Cli;
using Xunit;

namespace Solvitix.Tests;

public class LocationsTests : TestEnv
{
    /// <summary>
    /// Waits for the load the constructor started, so tests see a filled list.
    /// </summary>
    private static async Task<LocationsViewModel> LoadedAsync(VpnCli cli, LinkMonitor? monitor = null)
    {
        var page = new LocationsViewModel(cli, monitor ?? new LinkMonitor(cli));
        await page.LoadTask;
        return page;
    }

    [Fact]
    public async Task LoadsTheListAndConnectsAndDisconnectsARow()
    {
        var cli = TestEnv.FreshCli();
        var monitor = new LinkMonitor(cli);
        var page = await LoadedAsync(cli, monitor);
        // The page is added as an observer so the poll after each toggle reaches its Observe and
        // marks the rows.
        monitor.Add(page);
        Assert.False(page.IsLoading);
        Assert.Null(page.LoadError);
        // The stub lists ten locations, sorted by ping ascending by default, so the fastest one is
        // first.
        Assert.Equal(10, page.Locations.Count);
        Assert.Equal("Frankfurt", page.Locations[0].City);
        Assert.Equal("32 ms", page.Locations[0].PingText);

        var tokyo = page.Locations.Single(r => r.City == "Tokyo");
        await page.ToggleConnectionCommand.ExecuteAsync(tokyo);
        // Flush lets the row updates that Observe posts to the UI thread run before the checks.
        await TestEnv.Flush();
        Assert.True(page.CanToggleConnection);
        Assert.Null(page.ErrorMessage);
        Assert.Equal(["Tokyo"], page.Locations.Where(r => r.IsConnected).Select(r => r.City));

        await page.ToggleConnectionCommand.ExecuteAsync(tokyo);
        await TestEnv.Flush();
        Assert.DoesNotContain(page.Locations, r => r.IsConnected);
    }

    [Fact]
    public async Task SearchesSortsAndKeepsFavourites()
    {
        var cli = TestEnv.FreshCli();
        var page = await LoadedAsync(cli);

        page.SearchText = "united";
        // The search matches country text regardless of case, and the results keep ping order.
        Assert.Equal(["London", "New York", "Los Angeles"], page.Locations.Select(r => r.City));
        page.SearchText = "jp";
        // Two letters also match the ISO column.
        Assert.Equal(["Tokyo"], page.Locations.Select(r => r.City));
        page.SearchText = "";

        Assert.Equal("Ping ▲", page.PingHeader);
        page.SortCommand.Execute("City");
        Assert.Equal("City ▲", page.CityHeader);
        Assert.Equal("Ping", page.PingHeader);
        Assert.Equal("Amsterdam", page.Locations[0].City);
        // Sorting the same column again reverses it.
        page.SortCommand.Execute("City");
        Assert.Equal("City ▼", page.CityHeader);
        Assert.Equal("Tokyo", page.Locations[0].City);

        page.ToggleFavoriteCommand.Execute(page.Locations.Single(r => r.City == "Paris"));
        page.ToggleFavoriteCommand.Execute(page.Locations.Single(r => r.City == "Tokyo"));
        // Toggled twice, Tokyo ends up not a favourite; the setting is rewritten on each toggle.
        page.ToggleFavoriteCommand.Execute(page.Locations.Single(r => r.City == "Tokyo"));
        page.ToggleFavoriteCommand.Execute(page.Locations.Single(r => r.City == "London"));

        // A new page (a restart) reads the favourites back.
        page = await LoadedAsync(cli);
        page.ToggleFavoritesFilterCommand.Execute(null);
        Assert.Equal("★", page.FavoritesFilterGlyph);
        // Only Paris and London remain, shown in ping order.
        Assert.Equal(["Paris", "London"], page.Locations.Select(r => r.City));
        Assert.All(page.Locations, r => Assert.Equal("★", r.FavoriteGlyph));
    }

    [Fact]
    public async Task FailuresShowTheirErrorsAndRetryReloads()
    {
        var cli = TestEnv.FreshCli();
        var page = await LoadedAsync(cli);
        // A row outside the list still goes to the CLI, whose failure text ends up in
        // ErrorMessage.
        await page.ToggleConnectionCommand.ExecuteAsync(new LocationItemViewModel(new VpnLocation("XX", "Nowhere", "Atlantis", 1)));
        Assert.Equal("Location Atlantis not found", page.ErrorMessage);

        File.Delete(Path.Combine(TestEnv.StubDir, "logged-in"));
        // With the log-in file gone, the reload fails and LoadError holds the CLI's message.
        await page.RetryCommand.ExecuteAsync(null);
        Assert.Contains("not logged in", page.LoadError);

        File.WriteAllText(Path.Combine(TestEnv.StubDir, "logged-in"), "me");
        // Restoring the file lets a second retry clear LoadError and reload all ten rows.
        await page.RetryCommand.ExecuteAsync(null);
        Assert.Null(page.LoadError);
        Assert.Equal(10, page.Locations.Count);
    }
}
