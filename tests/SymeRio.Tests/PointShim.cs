// Compile shim for the tests only: WPF's System.Windows.Point, which AppSettings holds and which
// does not exist outside Windows. Just the two coordinates, so settings still round-trip as JSON.
namespace System.Windows;

public struct Point
{
    public double X { get; set; }
    public double Y { get; set; }
}
