using Avalonia.Threading;
using Solvitix.App.ViewModels;
using Solvitix.Core.Update;

namespace Solvitix.App.Services;

/// <summary>
/// Background cadence for <see cref="AppUpdateService"/>: one
/// check at launch, then one per hour.
/// The first tick is immediate by design — a down network and
/// the unconfigured manifest are the common cases, and the
/// check is cheap either way.
/// </summary>
public sealed class AppUpdateMonitor
{
    public static readonly TimeSpan TickInterval = TimeSpan.FromHours(1);

    private readonly AppUpdateService updates;
    private readonly UpdateBannerViewModel banner;
    private readonly AboutViewModel about;
    private readonly TimeProvider _time;

    public AppUpdateMonitor(AppUpdateService updates, UpdateBannerViewModel banner, AboutViewModel about, TimeProvider? time = null)
    {
        this.updates = updates;
        this.banner = banner;
        this.about = about;
        this._time = time ?? TimeProvider.System;
    }

    /// <summary>
    /// Runs the check-then-sleep loop on a background task.
    /// </summary>
    public Task Start(CancellationToken ct = default) =>
        Task.Run(() => RunAsync(ct), CancellationToken.None);

    private async Task RunAsync(CancellationToken ct)
    {
        // CheckOnceAsync swallows cancellation during a check, so this test is what ends the loop
        // after it.
        while (!ct.IsCancellationRequested)
        {
            await CheckOnceAsync(ct);
            try
            {
                // Delaying through _time lets a test clock advance the hour. The hour runs from
                // the end of each check, so ticks drift by the check's duration.
                await Task.Delay(TickInterval, _time, ct);
            }
            catch (OperationCanceledException)
            {
                // Cancellation is the normal stop: the loop ends and the task completes rather
                // than faulting.
                break;
            }
        }
    }

    private async Task CheckOnceAsync(CancellationToken ct)
    {
        AppUpdateInfo? info;
        try
        {
            info = await updates.CheckAsync(_time.GetUtcNow(), ct);
        }
        catch
        {
            // Config and HTTP failures must stay non-fatal at every caller.
            return;
        }

        // The result is handed to the UI thread before view models are touched.
        Dispatcher.UIThread.Post(() => Apply(info));
    }

    /// <summary>
    /// Runs on the UI thread. Feeds <see cref="AboutViewModel.ShowUpdate"/>
    /// unconditionally (dismissal governs the banner alone, not the
    /// About section), and shows the banner only where it is actually
    /// meaningful: a real update exists and it has not been dismissed.
    /// </summary>
    private void Apply(AppUpdateInfo? info)
    {
        try
        {
            about.ShowUpdate(info);
            // A null result never reaches the banner; only About receives it.
            if (info is not null && !updates.IsDismissed(info))
            {
                banner.Show(info);
            }
        }
        catch
        {
            // A view-model failure must not escape; update work stays non-fatal.
        }
    }
}
