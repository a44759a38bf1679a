namespace SymeRio.Enums;

public enum ProxyAuthMode { None, Default, Custom }
