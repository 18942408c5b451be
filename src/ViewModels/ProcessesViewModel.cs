using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Solvitix.App.Localization;
using Solvitix.Core.Cli;

namespace Solvitix.App.ViewModels;

/// <summary>One running CLI process.</summary>
public sealed partial class ProcessRowViewModel(VpnProcess process, ProcessesViewModel owner) : ObservableObject
{
    public int Pid => process.Pid;
    public string Command => process.Command;
    public string User => process.User;
    public string ConfirmMessage => string.Format(Localizer.Instance["proc_confirm_message"], Pid, Command);

    /// <summary>Sends SIGTERM to this process.</summary>
    [RelayCommand]
    private Task TerminateAsync() => owner.SignalAsync([Pid], VpnProcesses.SigTerm);
}

/// <summary>The Processes page: the running CLI processes, read when the page is selected.</summary>
public sealed partial class ProcessesViewModel : ObservableObject
{
    private static readonly TimeSpan ExitWait = TimeSpan.FromSeconds(2);

    public ObservableCollection<ProcessRowViewModel> FilteredProcesses { get; } = new();

    [ObservableProperty] public partial bool IsLoading { get; private set; }

    public async Task RefreshAsync()
    {
        IsLoading = true;
        try
        {
            var processes = await Task.Run(VpnProcesses.List);
            FilteredProcesses.Clear();
            foreach (var process in processes)
            {
                FilteredProcesses.Add(new ProcessRowViewModel(process, this));
            }
        }
        finally
        {
            IsLoading = false;
        }
    }

    /// <summary>Sends SIGKILL to every listed process.</summary>
    [RelayCommand]
    private Task KillAllAsync() => SignalAsync(FilteredProcesses.Select(p => p.Pid).ToList(), VpnProcesses.SigKill);

    /// <summary>Signals the processes, waits a moment for them to end, then reads the list again.</summary>
    internal async Task SignalAsync(IReadOnlyList<int> pids, int signal)
    {
        var sent = pids.Where(pid => VpnProcesses.Signal(pid, signal)).ToList();
        var deadline = DateTime.UtcNow + ExitWait;
        while (DateTime.UtcNow < deadline && VpnProcesses.List().Any(p => sent.Contains(p.Pid)))
        {
            await Task.Delay(50);
        }

        await RefreshAsync();
    }
}
