namespace Solvitix.Core.Models;

public enum ConnectionState { Disconnected, Connecting, Connected, Reconnecting }
