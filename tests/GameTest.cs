/*
 * Base for the game's xunit tests. Each test object gets its own temporary data folder, sends
 * console output into Log and drives the game through a Commands object whose own output goes to
 * Out. Start must run before Run, Level, Win, Lose or Screen, because it creates C. Level, Win and
 * Lose are built on Start and Run. The assembly attribute turns off parallel runs, because the
 * game's static singletons, Time and the console are shared by every test in the process.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public abstract class GameTest : IDisposable
{
    protected readonly StringWriter Out = new StringWriter(), Log = new StringWriter();
    protected Commands C;
    /// <summary>
    /// The Guid gives each test object a folder of its own, so saved files from one test are not
    /// read by another. Start passes the folder to the game through TANKS_DATA.
    /// </summary>
    protected string Data = Path.Combine(Path.GetTempPath(), "tanks-" + Guid.NewGuid().ToString("N"));

    protected GameTest() { Directory.CreateDirectory(Data); Console.SetOut(Log); }

    /// <summary>
    /// If Directory.Delete throws an IOException, the temp folder is left behind and the test does
    /// not fail.
    /// </summary>
    public void Dispose() { try { Directory.Delete(Data, true); } catch (IOException) { } }

    // Starts (or restarts on the same data) at Splash; by default waits for MainMenu.
    protected void Start(string platform = "Android", float wait = 3.5f)
    {
        Environment.SetEnvironmentVariable("TANKS_DATA", Data);
        C = new Commands(Out);
        C.Start(platform);
        C.Step(wait);
    }

    protected void Run(params string[] lines) { foreach (string l in lines) C.Run(l); }

    // Fresh game, Desert 1..n-1 opened by the game's own OpenNextLevel, then level n from the map.
    protected void Level(int n, string platform = "Android")
    {
        Start(platform);
        // For n = 3 the loop calls OpenNextLevel with currentLevelIndex 0 and then 1. For n = 1 it
        // does not run.
        for (int i = 0; i < n - 1; i++) { P.currentLevelIndex = i; P.OpenNextLevel(); }
        Run("click MainMenu.SelectWorld", "wait 0.5", "click SelectWorld.OpenLevel " + n, "wait 0.5");
    }

    // Outcomes through the game's own damage calls; the menu shows 1.5 s later.
    protected void Win(int heroDamage = 0)
    {
        if (heroDamage > 0) Hero.TakeDamage(heroDamage, null);
        // ToList takes a copy first, so the loop does not enumerate enemies while TakeDamage may
        // be changing it.
        foreach (BaseTank e in GameManager.instance.enemies.ToList()) e.TakeDamage(9, null);
        Run("wait 2");
    }

    protected void Lose() { Hero.TakeDamage(99, null); Run("wait 2"); }

    protected static LevelProgressManager P => LevelProgressManager.instance;
    protected static OthersInfo Info => OthersManager.instance.info;
    protected static HeroTank Hero => GameManager.hero;
    protected static T[] All<T>() where T : UnityEngine.Object => UnityEngine.Object.FindObjectsOfType<T>();
    protected static bool Active(string name) => Engine.AllObjects().Any(g => g.name == name && g.activeInHierarchy);
    protected string Screen => C.Show();
    protected string File(string name) => System.IO.File.ReadAllText(Path.Combine(Data, name));
}
