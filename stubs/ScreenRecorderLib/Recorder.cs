// Stand-in for the ScreenRecorderLib capture engine (not served by any registry here).
namespace ScreenRecorderLib;
