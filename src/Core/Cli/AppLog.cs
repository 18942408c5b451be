namespace Solvitix.Core.Cli;

/// <summary>The app's own log, shown on the Status page: CLI calls, their exit codes and failures.</summary>
public sealed class AppLog
{
    private readonly object _gate = new();
    private readonly System.Text.StringBuilder _text = new();

    /// <summary>Raised after each line, on the writer's thread.</summary>
    public event Action? Changed;

    public string Text
    {
        get { lock (_gate) { return _text.ToString(); } }
    }

    public void Write(string line)
    {
        lock (_gate)
        {
            _text.Append($"{DateTime.Now:HH:mm:ss} {line}\n");
        }

        Changed?.Invoke();
    }
}
