namespace SymeRio.Models.Action;

public enum AuthStatus { Success, SessionExpired, UnknownError, NetworkError }
