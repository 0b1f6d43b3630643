// Stand-in for the device portal server, which can't be had here: runs it alone, e.g. `dotnet run --project stubs/Portal -- --port 5000`.
using System.Runtime.InteropServices;

var portIndex = Array.IndexOf(args, "--port");
await using var server = await Portal.PortalServer.StartAsync(portIndex >= 0 ? int.Parse(args[portIndex + 1]) : 0);
Console.WriteLine(server.Url);
var stop = new TaskCompletionSource();
using var onInt = PosixSignalRegistration.Create(PosixSignal.SIGINT, c => { c.Cancel = true; stop.TrySetResult(); });
using var onTerm = PosixSignalRegistration.Create(PosixSignal.SIGTERM, c => { c.Cancel = true; stop.TrySetResult(); });
await stop.Task;
