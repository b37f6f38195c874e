// Starts the Web Xplorer stand-in server: dotnet run --project stubs/WebXplorer -- 127.0.0.1:PORT RESULTS_FILE
using IDEA.WebXplorer;

if (args.Length != 2)
{
    Console.Error.WriteLine("usage: WebXplorer 127.0.0.1:PORT RESULTS_FILE");
    return 2;
}

using var server = new WebXplorerServer(args[0], args[1]);
server.Start();
Console.WriteLine($"Web Xplorer stand-in listening on http://{args[0]}/ with results from {args[1]}; Ctrl+C stops it.");

using var stop = new ManualResetEventSlim();
Console.CancelKeyPress += (_, e) => { e.Cancel = true; stop.Set(); };
stop.Wait();
return 0;
