// Plays the engine player's part: starts the game at Splash, runs the frame loop in real time at 60
// frames a second and reads typed commands from standard input on a background thread.
//   dotnet run --project host [-- --desktop]
// --desktop plays with keyboard axes and mouse clicks (platform OSXPlayer: OthersManager.IsTouchControl
// treats every platform but WindowsEditor, OSXEditor and OSXPlayer as touch); the default is Android.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Threading;

public static class Program
{
    public static void Main(string[] args)
    {
        string platform = Array.IndexOf(args, "--desktop") >= 0 ? "OSXPlayer" : null;

        BlockingCollection<string> lines = new BlockingCollection<string>();
        Thread reader = new Thread(() =>
        {
            string line;
            while ((line = Console.In.ReadLine()) != null)
            {
                lines.Add(line);
            }
            lines.CompleteAdding();
        });
        reader.IsBackground = true;

        Commands commands = new Commands(Console.Out, false);
        commands.Start(platform);
        Console.WriteLine(Commands.Help);
        reader.Start();

        Stopwatch clock = Stopwatch.StartNew();
        double next = 0;
        while (!commands.Quit)
        {
            string line;
            while (commands.WaitLeft <= 0 && !commands.Quit && lines.TryTake(out line))
            {
                commands.Run(line);
            }
            if (commands.Quit || (commands.WaitLeft <= 0 && lines.IsCompleted))
            {
                break;
            }
            commands.Frame(Commands.FrameTime);
            next += Commands.FrameTime;
            int sleep = (int)((next - clock.Elapsed.TotalSeconds) * 1000);
            if (sleep > 0)
            {
                Thread.Sleep(sleep);
            }
        }
        Console.Out.Flush();
    }
}
