using Solvitix.Core.Models;
using Solvitix.Core.Notifications;

namespace Solvitix.Core.Cli;

/// <summary>
/// Polls <c>status</c> on a background loop and tells each observer when the link changes. A failed
/// call counts as disconnected.
/// </summary>
public sealed class LinkMonitor(VpnCli cli)
{
    public static readonly TimeSpan PollInterval = TimeSpan.FromSeconds(3);

    private readonly List<ILinkObserver> _observers = new();
    private readonly SemaphoreSlim _gate = new(1, 1);
    private LinkEvent? _last;

    public void Add(ILinkObserver observer) => _observers.Add(observer);

    public Task Start(CancellationToken ct = default) => Task.Run(async () =>
    {
        while (!ct.IsCancellationRequested)
        {
            await PollAsync();
            await Task.Delay(PollInterval, ct).ContinueWith(_ => { });
        }
    }, CancellationToken.None);

    /// <summary>One poll now, e.g. right after a connect; observers hear only a change.</summary>
    public async Task PollAsync()
    {
        LinkEvent link;
        try
        {
            var status = await cli.StatusAsync();
            link = new LinkEvent(status.State, status.Location);
        }
        catch (CliException)
        {
            link = new LinkEvent(ConnectionState.Disconnected, "");
        }

        await _gate.WaitAsync();
        try
        {
            if (link == _last)
            {
                return;
            }

            _last = link;
            foreach (var observer in _observers)
            {
                observer.Observe(link);
            }
        }
        finally
        {
            _gate.Release();
        }
    }
}
