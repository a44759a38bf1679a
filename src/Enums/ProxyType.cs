namespace SymeRio.Enums;

/// <summary>
/// The lower-case names of the custom kinds are the proxy URI schemes.
/// </summary>
public enum ProxyType { Disabled, SystemDefault, Http, Socks4, Socks5 }
