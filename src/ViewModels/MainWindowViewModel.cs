/*
 * Holds the pages and the update banner for the main window to bind, and starts a fresh process
 * listing each time the Processes tab is selected.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace Solvitix.App.ViewModels;

/// <summary>The main window: the update banner and the five pages.</summary>
public sealed partial class MainWindowViewModel(
    StatusPane status,
    LocationsViewModel locations,
    ProcessesViewModel processes,
    ConfigViewModel settings,
    AboutViewModel about,
    UpdateBannerViewModel banner) : ObservableObject
{
    /// <summary>
    /// This is the zero-based tab index of the Processes page. The refresh is fire-and-forget, so
    /// its failures do not reach the tab change.
    /// </summary>
    private const int ProcessesTab = 2;

    public StatusPane Status { get; } = status;
    public LocationsViewModel Locations { get; } = locations;
    public ProcessesViewModel Processes { get; } = processes;
    public ConfigViewModel Settings { get; } = settings;
    public AboutViewModel About { get; } = about;
    public UpdateBannerViewModel Banner { get; } = banner;

    [ObservableProperty] public partial int SelectedTab { get; set; }

    partial void OnSelectedTabChanged(int value)
    {
        if (value == ProcessesTab)
        {
            _ = Processes.RefreshAsync();
        }
    }
}
