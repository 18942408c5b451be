using Tmds.DBus.Protocol;

namespace Solvitix.App.Notifications;

/// <summary>
/// <see cref="IDesktopNotifier"/> on the freedesktop Desktop Notifications interface, reached
/// through <c>Tmds.DBus.Protocol</c> by writing the single Notify method call directly.
/// </summary>
public sealed class DBusDesktopNotifier : IDesktopNotifier, IDisposable
{
    private const string Service = "org.freedesktop.Notifications";
    private const string ObjectPath = "/org/freedesktop/Notifications";
    private const string AppName = "Solvitix";
    private const string IconName = "solvitix";

    /// <summary>Signature of the Notify in-parameters.</summary>
    private const string NotifySignature = "susssasa{sv}i";

    /// <summary>E_EXPIRE_TIMEOUT (-1), so the server governs how long the card stays up.</summary>
    private const int ServerDefaultTimeout = -1;

    private static readonly TimeSpan CallTimeout = TimeSpan.FromSeconds(5);
    private readonly SemaphoreSlim _gate = new(1, 1);
    private DBusConnection? _connection;
    private uint _replacesId;
    private bool _disposed;

    /// <inheritdoc/>
    public async Task NotifyAsync(string summary, string body, CancellationToken ct = default)
    {
        if (_disposed)
        {
            return;
        }
        // Without a session bus address there is nothing to reach, so the notification is skipped
        // before any connection is attempted.
        if (!OperatingSystem.IsLinux() || string.IsNullOrEmpty(DBusAddress.Session))
        {
            return;
        }
        try
        {
            // WaitAsync stops waiting after five seconds but leaves SendAsync running, so a slow
            // call keeps the gate until the bus answers or the connection is dropped.
            await SendAsync(summary, body, ct).WaitAsync(CallTimeout, ct);
        }
        catch
        {
            // A daemon that is absent, a bus that rejects the call or a call that times out
            // leaves the notification unsent.
        }
    }

    /// <param name="ct">
    /// Observed only while waiting for the gate; the connect and the call do not observe it.
    /// </param>
    private async Task SendAsync(string summary, string body, CancellationToken ct)
    {
        // The gate serializes calls so _replacesId and _connection are read and written by one
        // notification at a time.
        await _gate.WaitAsync(ct);
        try
        {
            // Checked again under the gate because Dispose may have run while this call was
            // waiting for it.
            if (_disposed)
            {
                return;
            }
            try
            {
                // The connection is opened lazily and reused; it is replaced only after
                // DropConnection clears it on a failure.
                DBusConnection connection = _connection ??= await OpenAsync();
                // Dispose may have run while the bus was being opened and could not close it.
                if (_disposed)
                {
                    DropConnection();
                    return;
                }
                uint id = await connection.CallMethodAsync(
                    Compose(connection, summary, body, _replacesId), ReadId);
                // The server's id is kept so the next notification replaces this card instead of
                // stacking a new one; zero, the initial value, asks for a fresh card.
                _replacesId = id;
            }
            catch
            {
                // Close and forget before rethrowing, so the next call opens a fresh connection.
                DropConnection();
                throw;
            }
        }
        finally
        {
            _gate.Release();
        }
    }

    /// <summary>Opens a session bus connection; a failed open disposes it before rethrowing.</summary>
    private static async Task<DBusConnection> OpenAsync()
    {
        // AutoConnect is off so ConnectAsync can be awaited here and a failed open surfaces at
        // once.
        DBusConnection connection = new(new DBusConnectionOptions(DBusAddress.Session!) { AutoConnect = false });
        try
        {
            await connection.ConnectAsync();
            return connection;
        }
        catch
        {
            connection.Dispose();
            throw;
        }
    }

    /// <summary>
    /// Notify(STRING app_name, UINT32 replaces_id, STRING app_icon, STRING summary, STRING body,
    /// ARRAY actions, DICT hints, INT32 timeout). Actions and hints are sent empty.
    /// </summary>
    private static MessageBuffer Compose(
        DBusConnection connection, string summary, string body, uint replacesId)
    {
        using MessageWriter writer = connection.GetMessageWriter();
        writer.WriteMethodCallHeader(Service, ObjectPath, Service, "Notify", NotifySignature);
        writer.WriteString(AppName);
        writer.WriteUInt32(replacesId);
        writer.WriteString(IconName);
        writer.WriteString(summary);
        writer.WriteString(body);
        ArrayStart actions = writer.WriteArrayStart(DBusType.String);
        writer.WriteArrayEnd(actions);
        // An empty a{sv} dictionary still has to be written to match the signature.
        ArrayStart hints = writer.WriteDictionaryStart();
        writer.WriteDictionaryEnd(hints);
        writer.WriteInt32(ServerDefaultTimeout);
        return writer.CreateMessage();
    }

    private static uint ReadId(Message message, object? state) =>
        message.GetBodyReader().ReadUInt32();

    /// <summary>Disposes the cached connection, if any, and forgets it.</summary>
    private void DropConnection()
    {
        _connection?.Dispose();
        _connection = null;
    }

    /// <summary>
    /// Closes the open connection. A notification already in flight that reaches the gate after
    /// this is refused instead of reopening the bus, and one still opening it closes it.
    /// </summary>
    public void Dispose()
    {
        if (_disposed)
        {
            return;
        }
        // Dispose does not take the gate, so a call already holding it may still finish on the
        // connection being disposed.
        _disposed = true;
        DropConnection();
    }
}
