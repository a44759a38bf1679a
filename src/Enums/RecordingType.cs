namespace SymeRio.Enums;

public enum RecordingType { Display, Window, Area }
