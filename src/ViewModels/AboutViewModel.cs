using System.Reflection;
using CommunityToolkit.Mvvm.ComponentModel;
using Solvitix.App.Localization;
using Solvitix.Core.Cli;
using Solvitix.Core.Update;

namespace Solvitix.App.ViewModels;

/// <summary>The About page: versions, the update link, the project link and the disclaimer.</summary>
public sealed partial class AboutViewModel : ObservableObject
{
    public const string ProjectPage = "https://github.com/solvitix/solvitix";

    /// <summary>The app's version (the project's Version), as <c>--version</c> prints it.</summary>
    public static string CurrentVersion { get; } =
        typeof(AboutViewModel).Assembly.GetName().Version?.ToString(3) ?? "0.0.0";

    public AboutViewModel(VpnCli cli)
    {
        CliVersion = Localizer.Instance["Loading"];
        CliVersionTask = LoadCliVersionAsync(cli);
    }

    public Task CliVersionTask { get; }

    public string Version => CurrentVersion;
    public Uri ProjectUrl { get; } = new(ProjectPage);
    public string ProjectUrlText => Localizer.Instance["About_ProjectLink"];
    public string Disclaimer => Localizer.Instance["About_Disclaimer"];

    [ObservableProperty] public partial string CliVersion { get; private set; }
    [ObservableProperty] public partial bool UpdateAvailable { get; private set; }
    [ObservableProperty] public partial string UpdateText { get; private set; } = "";
    [ObservableProperty] public partial Uri? UpdateUrl { get; private set; }

    /// <summary>Shows the newer release, or hides the link when there is none.</summary>
    public void ShowUpdate(AppUpdateInfo? info)
    {
        UpdateAvailable = info is not null;
        UpdateText = info is null ? "" : string.Format(Localizer.Instance["Update_Available"], info.Version);
        UpdateUrl = info?.Url;
    }

    private async Task LoadCliVersionAsync(VpnCli cli)
    {
        try
        {
            CliVersion = await cli.VersionAsync();
        }
        catch (CliException)
        {
            CliVersion = Localizer.Instance["About_CliNotFound"];
        }
    }
}
