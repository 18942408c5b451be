using System.Text.Json;
using Solvitix.Core.Config;

namespace Solvitix.Core.Update;

/// <summary>A newer release than the running one, from the update manifest.</summary>
public sealed record AppUpdateInfo(Version Version, Uri Url);

/// <summary>
/// Reads a JSON manifest (<c>version</c>, <c>url</c>) from the URL set in the config dir's
/// <c>update-url</c> file and keeps the version the user dismissed.
/// </summary>
public sealed class AppUpdateService
{
    private const string UrlSetting = "update-url";
    private const string DismissedSetting = "update-dismissed";
    private static readonly HttpClient Http = new() { Timeout = TimeSpan.FromSeconds(15) };

    private readonly Version _current;

    public AppUpdateService(string currentVersion)
    {
        _current = Version.Parse(currentVersion);
    }

    /// <summary>The newer release, or null when the manifest's is not newer. Throws when the URL is
    /// unset, the server fails or the manifest is malformed.</summary>
    public async Task<AppUpdateInfo?> CheckAsync(DateTimeOffset now, CancellationToken ct)
    {
        var url = SolvitixPaths.ReadSetting(UrlSetting)
            ?? throw new InvalidOperationException($"no update manifest URL in {SolvitixPaths.ConfigDir}/{UrlSetting}");
        // The monitor hands in its clock's time; whether a release is newer does not depend on it.
        var json = await Http.GetStringAsync(new Uri(url), ct);
        using var doc = JsonDocument.Parse(json);
        var version = Version.Parse(doc.RootElement.GetProperty("version").GetString()!);
        var link = new Uri(doc.RootElement.GetProperty("url").GetString()!);
        return version > _current ? new AppUpdateInfo(version, link) : null;
    }

    public bool IsDismissed(AppUpdateInfo info) => SolvitixPaths.ReadSetting(DismissedSetting) == info.Version.ToString();

    public void Dismiss(AppUpdateInfo info) => SolvitixPaths.WriteSetting(DismissedSetting, info.Version.ToString());
}
