using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using UnityEngine;
using Xunit;
using Obj = UnityEngine.Object;

// Jobs 21-25: the server in-process, this game through Commands in real time, a second game as a host process.
public class PvpTests : IDisposable
{
    readonly GameServer server = new GameServer("127.0.0.1:0") { Log = TextWriter.Null };
    readonly StringBuilder bOut = new StringBuilder();
    Commands c;
    Process b;
    int asks;

    public PvpTests()
    {
        server.Start();
        Environment.SetEnvironmentVariable("TANKS_SERVER", "127.0.0.1:" + server.Port);
        Environment.SetEnvironmentVariable("TANKS_DATA", Temp());
        Console.SetOut(new StringWriter());
    }

    public void Dispose()
    {
        try { b?.Kill(true); } catch (InvalidOperationException) { }
        b?.Dispose();
        PhotonNetwork.Disconnect();
        server.Paused = false;
        server.Stop();
    }

    static string Temp() => Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "tanks-" + Guid.NewGuid().ToString("N"))).FullName;
    static string Scenes => string.Join(",", Engine.LoadedScenes());
    static bool Active(string name) => Engine.AllObjects().Any(g => g.name == name && g.activeInHierarchy);
    static InGameMenuPVP Menu => Obj.FindObjectOfType<InGameMenuPVP>();
    static HeroTankPVP Tank(bool mine) => Obj.FindObjectsOfType<HeroTankPVP>().FirstOrDefault(t => t.photonView.isMine == mine);
    static bool At(Component t, float z) => t && Math.Abs(t.transform.position.x) < 0.3f && Math.Abs(t.transform.position.z - z) < 0.3f;
    static bool OnScreen(float x, float y) => x >= 0 && x <= 1280 && y >= 0 && y <= 720;

    void StartA(string platform)
    {
        c = new Commands(TextWriter.Null);
        c.Start(platform);
        c.Run("wait 3.5");
    }

    // Frames in real time until done, at most max seconds.
    bool Until(Func<bool> done, double max)
    {
        var w = Stopwatch.StartNew();
        for (int n = 1; !done(); n++)
        {
            if (w.Elapsed.TotalSeconds > max) return false;
            c.Frame();
            int ms = (int)(n * 1000 * Commands.FrameTime - w.ElapsedMilliseconds);
            if (ms > 0) Thread.Sleep(ms);
        }
        return true;
    }

    void Play(double s) => Until(() => false, s);
    void Wait(Func<bool> done, string what, double max = 8) => Assert.True(Until(done, max), what + "\n" + c.Show());

    void StartB()
    {
        var p = new ProcessStartInfo("dotnet", "\"" + typeof(Commands).Assembly.Location + "\"") { RedirectStandardInput = true, RedirectStandardOutput = true };
        p.Environment["TANKS_DATA"] = Temp();
        p.Environment["TANKS_PLATFORM"] = "OSXPlayer";
        b = Process.Start(p);
        b.OutputDataReceived += (_, e) => { lock (bOut) bOut.AppendLine(e.Data); };
        b.BeginOutputReadLine();
        b.StandardInput.WriteLine("wait 3.5");
    }

    // Commands to the other game, then its screen once they have run.
    string B(string cmds = "")
    {
        string end = "no object END" + ++asks, s = null;
        b.StandardInput.WriteLine(cmds + "\nshow\nshow END" + asks);
        Assert.True(Until(() => { lock (bOut) s = bOut.ToString(); return s.Contains(end); }, 15), "other game silent:\n" + s);
        s = s.Substring(0, s.IndexOf(end));
        return s.Substring(s.LastIndexOf("== frame"));
    }

    string BWait(Func<string, bool> done, string what, double max = 8)
    {
        var w = Stopwatch.StartNew();
        string s;
        while (!done(s = B())) Assert.True(w.Elapsed.TotalSeconds < max, what + "\n" + s);
        return s;
    }

    static readonly Regex TankLine = new Regex(@"player \S+ health (-?\d+) bar ([\d.]+)( \(mine\))? at \(([-\d.]+), [-\d.]+, ([-\d.]+)\) screen \((-?\d+), (-?\d+)\)");

    // A player tank on the other game's screen: health, bar, x, z, screen x, y.
    static float[] Tk(string s, bool mine) => TankLine.Matches(s).Where(m => m.Groups[3].Success == mine)
        .Select(m => new[] { 1, 2, 4, 5, 6, 7 }.Select(i => float.Parse(m.Groups[i].Value, CultureInfo.InvariantCulture)).ToArray()).FirstOrDefault();
    static bool At(float[] t, float z) => t != null && Math.Abs(t[2]) < 0.3f && Math.Abs(t[3] - z) < 0.3f;

    // The other game presses its fire button at this one's tank once it stays put on its screen (camera settled), then reloads.
    void Fire()
    {
        float[] t = null, u = null;
        for (int i = 0; i < 60 && (t == null || u == null || t[4] != u[4] || t[5] != u[5]); i++) (t, u) = (u, Tk(B(), false));
        B(FormattableString.Invariant($"press AttackButtonPVP {u[4]} {u[5]}\nwait 0.6"));
    }

    // Both games drive round the field's four corners in screen directions, this one by JoystickPVP and the
    // other by keys; after each leg each screen holds its own tank, and at the end each sees the other's.
    void Corners()
    {
        foreach (var (h, v, t) in new[] { (0, 1, 2.2), (-1, 0, 1.0), (0, -1, 3.6), (1, 0, 6.4), (0, 1, 3.6) })
        {
            c.Run(FormattableString.Invariant($"press JoystickPVP {200 + 150 * h} {200 + 150 * v}"));
            float[] there = Tk(B(FormattableString.Invariant($"key Horizontal {h}\nkey Vertical {v}\nwait {t}\nkey Horizontal 0\nkey Vertical 0")), true);
            c.Run("release JoystickPVP");
            Vector3 here = Camera.main.WorldToScreenPoint(Tank(true).transform.position);
            Assert.True(OnScreen(here.x, here.y) && OnScreen(there[4], there[5]), c.Show() + string.Join(" ", there));
        }
        Func<float, float, bool> corner = (x, z) => Math.Abs(x) > 6.5f && Math.Abs(z) > 13 && x * z < 0;
        Wait(() => corner(Tank(true).transform.position.x, Tank(true).transform.position.z) &&
            corner(Tank(false).transform.position.x, Tank(false).transform.position.z), "both in corners here");
        BWait(x => Tk(x, false) is float[] a && corner(a[2], a[3]), "this one's corner seen there");
    }

    // The other game hits this one (both bars change), the third shot kills: lose here, win there.
    void Round()
    {
        Fire();
        Wait(() => Obj.FindObjectOfType<BulletPVP>(), "shot replayed here");
        Wait(() => Tank(true)?.healthBar.fillAmount < 0.7f, "hit: bar here");
        BWait(x => Tk(x, false)?[1] < 0.7f, "hit: bar there");
        Fire();
        Fire();
        Wait(() => Menu.loseMenu.activeInHierarchy && !Tank(true), "lose here");
        BWait(x => x.Contains("YOU WIN"), "win there");
    }

    // This game searches and joins the other's room; a pause lets the master load the battle before this tank is made.
    void Join()
    {
        c.Run("click MainMenu.LoadPVPGame");
        Wait(() => PhotonNetwork.connectionStateDetailed == ClientState.Joined, "joined");
        Thread.Sleep(500);
        Wait(() => At(Tank(true), 12) && At(Tank(false), -12) && !PhotonNetwork.isMasterClient, "both tanks here");
    }

    [Fact]
    public void Job21_WaitPanelDotsAndCancel()
    {
        StartA("Android");
        c.Run("click MainMenu.LoadPVPGame");
        var texts = new HashSet<string>();
        Until(() => texts.Add(Engine.AllObjects().First(g => g.name == "WaitText").GetComponent<UnityEngine.UI.Text>().text) && false, 2.7);
        Assert.True(Active("PanelWaitPlayer"));
        Assert.Contains("Waiting for player.  ", texts);
        Assert.Contains("Waiting for player.. ", texts);
        Assert.Equal(ClientState.Joined, PhotonNetwork.connectionStateDetailed);
        c.Run("click MainMenu.CloseWaitPanel");
        Play(1.5);
        Assert.False(Active("PanelWaitPlayer"));
        Assert.Equal(ClientState.PeerCreated, PhotonNetwork.connectionStateDetailed);
    }

    [Fact]
    public void Job22_VersusBotOnDesktop_Job24_MenuAndConnection_Job25_ServerStopsAnswering()
    {
        StartA("OSXPlayer");
        c.Run("click MainMenu.LoadPVPGame");
        Wait(() => Obj.FindObjectOfType<BaseEnemyTankPVP>(), "bot battle after maxWaitTime", 13);
        Assert.Equal("PvPSceneDesert,MenuInGamePVP", Scenes);
        Assert.True(PhotonNetworkManager.instance.vsBot && !PhotonNetwork.room.IsOpen);
        var bot = Obj.FindObjectOfType<BaseEnemyTankPVP>();
        HeroTankPVP me = Tank(true);
        Assert.True(At(me, -12) && At(bot, 12), c.Show());

        // The bot wanders: once a move starts, a direction shorter than unit length keeps it going.
        Rigidbody botBody = bot.GetComponent<Rigidbody>();
        Wait(() => botBody.velocity.magnitude >= 1.8f, "bot moves");
        Vector3 v = botBody.velocity.normalized * 0.8f;
        bot.MoveTo(new Vector2(v.z, -v.x));
        Play(0.1);
        Assert.True(botBody.velocity.magnitude > 2, "bot keeps moving\n" + c.Show());

        // The bot held at its spawn point; keys drive toward it, bringing it on screen.
        bot.moveForce = 0;
        c.Run("key Horizontal 1");
        Play(0.5);
        c.Run("key Horizontal 0");
        Assert.True(me.transform.position.z > -11);

        // A press on the fire button fires one shot toward the point, a second one while reloading none; the shot hurts the bot.
        Func<BulletPVP[]> shots = () => Obj.FindObjectsOfType<BulletPVP>().Where(x => x.gameObject.layer == LayerMask.NameToLayer("BulletHero")).ToArray();
        Func<string> atBot = () =>
        {
            Vector3 p = Camera.main.WorldToScreenPoint(bot.transform.position + bot.GetComponent<Rigidbody>().velocity * (Vector3.Distance(bot.transform.position, me.transform.position) / 10));
            return FormattableString.Invariant($"press AttackButtonPVP {p.x} {p.y}");
        };
        c.Run(atBot());
        c.Run(atBot());
        c.Frame();
        Assert.Single(shots());
        Wait(() => bot.countHealth < 3, "bot hit");

        // A mouse click turns the tower without a shot.
        Play(0.6);
        float tower = me.tankTowerObject.transform.eulerAngles.y;
        BulletPVP[] before = shots();
        c.Run("mouse 640 700");
        c.Frame();
        Assert.NotEqual(tower, me.tankTowerObject.transform.eulerAngles.y);
        Assert.Empty(shots().Except(before));

        // Two hits in one frame make one death: the second leaves no more ragdolls.
        bot.ExplosionDamage(bot.countHealth);
        int ragdolls = Obj.FindObjectsOfType<StickmanRagdoll>().Length;
        bot.ExplosionDamage(1);
        Assert.Equal(ragdolls, Obj.FindObjectsOfType<StickmanRagdoll>().Length);
        Wait(() => !Obj.FindObjectOfType<BaseEnemyTankPVP>() && Menu.winMenu.activeInHierarchy, "bot destroyed: win menu");
        c.Run("click InGameMenuPVP.Pause");
        Assert.True(Active("PauseMenu"));
        c.Run("click InGameMenuPVP.Pause");
        Assert.False(Active("PauseMenu"));
        c.Run("click InGameMenuPVP.OpenStartMenu");
        Assert.True(Active("StartPanel") && !Active("ControlPadTap"));
        c.Run("click InGameMenuPVP.StartGame");
        Play(0.2);
        Assert.True(!Active("StartPanel") && Active("ControlPadTap") && At(Tank(true), -12), c.Show());
        c.Run("click InGameMenuPVP.Disconnect");
        Assert.Equal(ClientState.PeerCreated, PhotonNetwork.connectionStateDetailed);
        c.Run("click InGameMenuPVP.Reconnect");
        Wait(() => PhotonNetwork.connected, "reconnected");

        server.Paused = true;
        var w = Stopwatch.StartNew();
        Wait(() => Scenes == "MainMenu", "server silent: back to the main menu", 9);
        Assert.InRange(w.Elapsed.TotalSeconds, 4.4, 7);
        Assert.Equal(ClientState.PeerCreated, PhotonNetwork.connectionStateDetailed);
    }

    [Fact]
    public void Job23to25_TwoGames()
    {
        StartB();
        StartA("Android");
        Assert.Contains("PanelMainMenu", B("click MainMenu.LoadPVPGame\nwait 1"));
        Join();

        // 23: both in battle, the master (the other game) at point 0, this one at point 1; its move, shots, hits and a death.
        Assert.Equal("PvPSceneDesert,MenuInGamePVP", Scenes);
        Assert.True(Tank(true).invertedControl);
        string s = BWait(x => At(Tk(x, true), -12) && At(Tk(x, false), 12), "both tanks there");
        Assert.Contains("scenes: PvPSceneDesert, MenuInGamePVP", s);
        float z = Tk(B("key Horizontal 1\nwait 0.5\nkey Horizontal 0\nwait 0.2"), true)[3];
        Assert.True(z > -11);
        Wait(() => Math.Abs(Tank(false).transform.position.z - z) < 0.2f, "the master's move seen here");
        Round();

        // 24: rematch handshake.
        Assert.Contains("Waiting for a response", B("click InGameMenuPVP.ReplayRequest"));
        Wait(() => Menu.requestTextLose.text == "Other Player Send Replay Request", "request seen here");
        c.Run("click InGameMenuPVP.ReplayRequest");
        Wait(() => !Menu.loseMenu.activeSelf && At(Tank(true), 12) && Tank(true).countHealth == 3 && At(Tank(false), -12), "respawn here");
        BWait(x => !x.Contains("WinMenu") && At(Tk(x, true), -12) && Tk(x, true)[0] == 3 && At(Tk(x, false), 12), "respawn there");

        // Round 2, NextPlayer there (a new room), ExitToMainMenu here, a search here fills the new room.
        Round();
        B("click InGameMenuPVP.NextPlayer\nwait 1");
        Wait(() => PhotonNetwork.connectionStateDetailed == ClientState.PeerCreated && !Tank(false), "opponent left: disconnected");
        c.Run("click InGameMenuPVP.ExitToMainMenu");
        Wait(() => Scenes == "MainMenu" && Active("PanelMainMenu"), "main menu");
        Join();
        Corners();

        // 25: the opponent quits.
        b.StandardInput.WriteLine("quit");
        Wait(() => !Tank(false) && Menu.winMenu.activeInHierarchy && PhotonNetwork.connectionStateDetailed == ClientState.PeerCreated, "opponent gone: win, disconnected");
    }
}
