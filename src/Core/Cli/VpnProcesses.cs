using System.Runtime.InteropServices;

namespace Solvitix.Core.Cli;

public sealed record VpnProcess(int Pid, string Command, string User);

/// <summary>The running processes of the VPN CLI, read from /proc, and signals to end them.</summary>
public static class VpnProcesses
{
    public const int SigTerm = 15;
    public const int SigKill = 9;
    private const string Marker = "adguardvpn-cli";

    public static IReadOnlyList<VpnProcess> List()
    {
        var users = File.ReadLines("/etc/passwd")
            .Select(l => l.Split(':'))
            .Where(f => f.Length > 2)
            .GroupBy(f => f[2])
            .ToDictionary(g => g.Key, g => g.First()[0]);
        var list = new List<VpnProcess>();
        foreach (var dir in Directory.EnumerateDirectories("/proc"))
        {
            if (!int.TryParse(Path.GetFileName(dir), out var pid))
            {
                continue;
            }

            try
            {
                var command = File.ReadAllText(Path.Combine(dir, "cmdline")).Replace('\0', ' ').Trim();
                if (!command.Contains(Marker))
                {
                    continue;
                }

                var uid = File.ReadLines(Path.Combine(dir, "status"))
                    .First(l => l.StartsWith("Uid:")).Split('\t', StringSplitOptions.RemoveEmptyEntries)[1];
                list.Add(new VpnProcess(pid, command, users.GetValueOrDefault(uid, uid)));
            }
            catch (IOException)
            {
                // The process ended while it was being read.
            }
        }

        return list.OrderBy(p => p.Pid).ToList();
    }

    /// <summary>Sends a signal; false when the process is gone or not ours to signal.</summary>
    public static bool Signal(int pid, int signal) => Kill(pid, signal) == 0;

    [DllImport("libc", EntryPoint = "kill")]
    private static extern int Kill(int pid, int signal);
}
