/*
 * Starts real child processes whose command line carries adguardvpn-cli-test, by having bash exec
 * sleep under that name, and then drives ProcessesViewModel against them. One test ends a single
 * row with its terminate command and the other ends every listed row with the kill-all command.
 * Each test refreshes the page before reading FilteredProcesses, then checks the exit signal and
 * that the ended rows have left the list.
 */
using System.Diagnostics;
using Solvitix.App.ViewModels;
using Xunit;

namespace Solvitix.Tests;

public class ProcessesTests : TestEnv
{
    /// <summary>A child whose command line holds adguardvpn-cli.</summary>
    private static Process StartCliLike() =>
        Process.Start("bash", ["-c", "exec -a adguardvpn-cli-test sleep 60"]);

    [Fact]
    public async Task ListsTheCliProcessesAndTerminatesOne()
    {
        using var child = StartCliLike();
        var page = new ProcessesViewModel();
        await page.RefreshAsync();
        var row = Assert.Single(page.FilteredProcesses, r => r.Pid == child.Id);
        // exec -a replaces argv[0], so the listed command is the new name followed by sleep's
        // argument, and the word sleep never appears.
        Assert.Equal("adguardvpn-cli-test 60", row.Command);
        Assert.Equal(Environment.UserName, row.User);
        Assert.Contains(child.Id.ToString(), row.ConfirmMessage);

        await row.TerminateCommand.ExecuteAsync(null);
        Assert.True(child.WaitForExit(5000));
        // On Unix a process ended by a signal reports 128 plus the signal number, so 143 shows
        // that terminating sends SIGTERM rather than SIGKILL.
        Assert.Equal(128 + 15, child.ExitCode);
        Assert.DoesNotContain(page.FilteredProcesses, r => r.Pid == child.Id);
    }

    [Fact]
    public async Task KillSendsSigkillToEveryListedProcess()
    {
        using var first = StartCliLike();
        using var second = StartCliLike();
        var page = new ProcessesViewModel();
        await page.RefreshAsync();
        // Only this test's children stay listed, so nothing else on the machine is killed.
        foreach (var other in page.FilteredProcesses.Where(r => r.Pid != first.Id && r.Pid != second.Id).ToList())
        {
            page.FilteredProcesses.Remove(other);
        }

        // Both children must have been found by the refresh before anything is killed.
        Assert.Equal(2, page.FilteredProcesses.Count);
        await page.KillAllCommand.ExecuteAsync(null);
        Assert.True(first.WaitForExit(5000) && second.WaitForExit(5000));
        // 137 is 128 plus 9, the SIGKILL number; only the first child's code is checked, though
        // both exits are awaited.
        Assert.Equal(128 + 9, first.ExitCode);
        Assert.DoesNotContain(page.FilteredProcesses, r => r.Pid == first.Id || r.Pid == second.Id);
    }
}
