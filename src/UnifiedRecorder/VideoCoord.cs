namespace SymeRio.UnifiedRecorder
{
    /// <summary>
    /// A point in video space: recorded-area pixels divided by the DPI scale.
    /// </summary>
    public readonly record struct VideoCoord(int X, int Y);
}
