using System.Net.Sockets;

namespace Solvitix.Core.Startup;

public enum InstanceRole { Primary, AlreadyRunning, Unguarded }

/// <summary>
/// One running app per runtime dir: the holder of an exclusive lock file listens on a Unix socket
/// beside it, and a later launch that finds the lock taken connects there to bring it forward.
/// </summary>
public sealed class SingleInstance : IDisposable
{
    private static readonly TimeSpan AnswerTimeout = TimeSpan.FromSeconds(2);

    private readonly FileStream _lock;
    private readonly Socket _listener;
    private readonly string _socketPath;

    /// <summary>Raised on a background thread when another launch asks for the window.</summary>
    public event Action? Activated;

    private SingleInstance(FileStream lockFile, Socket listener, string socketPath)
    {
        _lock = lockFile;
        _listener = listener;
        _socketPath = socketPath;
        _ = AcceptAsync();
    }

    public static InstanceRole Acquire(string dir, out SingleInstance? instance)
    {
        instance = null;
        var socketPath = Path.Combine(dir, "instance.sock");
        FileStream? lockFile = null;
        try
        {
            Directory.CreateDirectory(dir);
            // FileShare.None takes an exclusive flock, so a second holder fails here.
            lockFile = new FileStream(Path.Combine(dir, "instance.lock"), FileMode.OpenOrCreate,
                FileAccess.ReadWrite, FileShare.None);
            File.Delete(socketPath);
            var listener = new Socket(AddressFamily.Unix, SocketType.Stream, ProtocolType.Unspecified);
            listener.Bind(new UnixDomainSocketEndPoint(socketPath));
            listener.Listen();
            instance = new SingleInstance(lockFile, listener, socketPath);
            return InstanceRole.Primary;
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException or SocketException)
        {
            lockFile?.Dispose();
        }

        return Knock(socketPath) ? InstanceRole.AlreadyRunning : InstanceRole.Unguarded;
    }

    /// <summary>True when a running instance answers on the socket.</summary>
    private static bool Knock(string socketPath)
    {
        try
        {
            using var socket = new Socket(AddressFamily.Unix, SocketType.Stream, ProtocolType.Unspecified);
            socket.ReceiveTimeout = (int)AnswerTimeout.TotalMilliseconds;
            socket.Connect(new UnixDomainSocketEndPoint(socketPath));
            var answer = new byte[1];
            return socket.Receive(answer) == 1;
        }
        catch (SocketException)
        {
            return false;
        }
    }

    private async Task AcceptAsync()
    {
        try
        {
            while (true)
            {
                using var peer = await _listener.AcceptAsync();
                await peer.SendAsync(new byte[] { 1 });
                Activated?.Invoke();
            }
        }
        catch (Exception e) when (e is SocketException or ObjectDisposedException)
        {
            // The listener was closed by Dispose.
        }
    }

    public void Dispose()
    {
        _listener.Dispose();
        File.Delete(_socketPath);
        _lock.Dispose();
    }
}
