// Runs the API stand-in (see ApiStandInServer) until the process is stopped. The port is the
// first argument, else a free one; point the recorder at the printed URL with SYMERIO_SERVER_URL.
using ApiStandIn;

using var server = ApiStandInServer.Start(args.Length > 0 ? int.Parse(args[0]) : 0);
Console.WriteLine(server.BaseUrl);
await Task.Delay(Timeout.Infinite);
