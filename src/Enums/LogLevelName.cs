namespace SymeRio.Enums;

public enum LogLevelName { Disabled, Trace, Debug, Info, Warning, Error, Critical }
