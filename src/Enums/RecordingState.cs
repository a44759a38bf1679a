namespace SymeRio.Enums;

public enum RecordingState { Idle, Recording, Paused }
