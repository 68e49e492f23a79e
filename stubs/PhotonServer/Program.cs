// Stand-in for the Photon game server: the console entry point. `dotnet run --project stubs/PhotonServer
// [-- host:port]` listens on the address given, else TANKS_SERVER, else 127.0.0.1:5055, until killed.
using System.Threading;

internal static class Program
{
    public static void Main(string[] args)
    {
        GameServer server = new GameServer(args.Length > 0 ? args[0] : null);
        server.Start();
        Thread.Sleep(Timeout.Infinite);
    }
}
