// Game-server stand-in: the program. Usage: GameServer PORT [--maintenance TEXT]
// (or env GAME_SERVER_PORT, GAME_SERVER_MAINTENANCE; env GAME_SERVER_SEED seeds its random choices).
// Ends when standard input closes or on SIGINT/SIGTERM.
using System.Runtime.InteropServices;
using GameServer;

int port = args.Length > 0 && int.TryParse(args[0], out int p) ? p
    : int.TryParse(Environment.GetEnvironmentVariable("GAME_SERVER_PORT"), out p) ? p : 8765;
string maintenance = Environment.GetEnvironmentVariable("GAME_SERVER_MAINTENANCE");
int m = Array.IndexOf(args, "--maintenance");
if (m >= 0 && m + 1 < args.Length) maintenance = args[m + 1];

using var server = new Server(port) { Maintenance = string.IsNullOrEmpty(maintenance) ? null : maintenance, Log = true };
if (int.TryParse(Environment.GetEnvironmentVariable("GAME_SERVER_SEED"), out int seed)) server.Seed = seed;
server.Start();
Console.WriteLine("listening on " + server.Url);

var done = new TaskCompletionSource();
using var sigint = PosixSignalRegistration.Create(PosixSignal.SIGINT, c => { c.Cancel = true; done.TrySetResult(); });
using var sigterm = PosixSignalRegistration.Create(PosixSignal.SIGTERM, c => { c.Cancel = true; done.TrySetResult(); });
_ = Task.Run(() => { while (Console.In.ReadLine() != null) { } done.TrySetResult(); });
done.Task.Wait();
Console.WriteLine("stopped");
