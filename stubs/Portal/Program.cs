// Stand-in for the device portal server, which can't be had here: runs it alone, e.g. `dotnet run --project stubs/Portal -- --port 5000`.
var portIndex = Array.IndexOf(args, "--port");
await using var server = await Portal.PortalServer.StartAsync(portIndex >= 0 ? int.Parse(args[portIndex + 1]) : 0);
Console.WriteLine(server.Url);
var stop = new TaskCompletionSource();
Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.TrySetResult(); };
AppDomain.CurrentDomain.ProcessExit += (s, e) => stop.TrySetResult();
await stop.Task;
