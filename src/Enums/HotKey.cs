namespace SymeRio.Enums;

/// <summary>
/// The value is the id the hot key is registered under.
/// </summary>
public enum HotKey { STOP = 1, PAUSE_RESUME = 2 }
