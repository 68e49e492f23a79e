// Stand-in for the Photon game server: `dotnet run --project stubs/PhotonServer [-- host:port]` until killed.
using System.Threading;

internal static class Program
{
    public static void Main(string[] args)
    {
        new GameServer(args.Length > 0 ? args[0] : null).Start();
        Thread.Sleep(Timeout.Infinite);
    }
}
