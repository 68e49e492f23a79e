// Plays the engine player's part: the typed commands a player's hands would give (buttons, toggles,
// pads, touches, keys, mouse) and a text screen (`show`). Program runs it in real time; tests run it
// with a stepped clock: new Commands(writer).Start(); Run("wait 4"); Run("show"); ...
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

public class Commands
{
    /// <summary>One frame at 60 frames a second.</summary>
    public const float FrameTime = 1f / 60f;

    public const string Help =
        "commands: click Component.Method [arg] | toggle ObjectName | press|drag|release ObjectName [x y] |\n" +
        "  touch finger began|moved|stationary|ended x y | key Horizontal|Vertical value | mouse x y |\n" +
        "  wait seconds | show [ObjectName] | quit";

    readonly TextWriter output;
    readonly bool stepped;
    readonly SortedDictionary<int, Touch> touches = new SortedDictionary<int, Touch>();

    /// <summary>Seconds of frames still to run before the next command is read (real-time mode).</summary>
    public float WaitLeft { get; private set; }

    /// <summary>Set by `quit`.</summary>
    public bool Quit { get; private set; }

    /// <summary>Frames run since Start.</summary>
    public int Frames { get; private set; }

    /// <param name="output">where command results and `show` go (Debug.Log goes to Console.Out)</param>
    /// <param name="stepped">true: `wait` runs its frames at once (tests); false: it sets WaitLeft
    /// and the caller runs frames (Program, in real time)</param>
    public Commands(TextWriter output, bool stepped = true)
    {
        this.output = output;
        this.stepped = stepped;
    }

    /// <summary>
    /// Starts the game at Splash. platform: a RuntimePlatform name for TANKS_PLATFORM, or null to
    /// keep the environment's setting (default Android, touch).
    /// </summary>
    public void Start(string platform = null)
    {
        if (platform != null)
        {
            Environment.SetEnvironmentVariable("TANKS_PLATFORM", platform);
        }
        Scenes.Register();
        Engine.Start("Splash");
        Prefabs.Make();
        touches.Clear();
        WaitLeft = 0;
        Quit = false;
        Frames = 0;
    }

    /// <summary>One frame of dt seconds; touches that began or moved become stationary, ended ones go.</summary>
    public void Frame(float dt = FrameTime)
    {
        Engine.Frame(dt);
        Frames++;
        WaitLeft -= dt;
        if (touches.Count > 0)
        {
            foreach (int id in touches.Keys.ToList())
            {
                Touch t = touches[id];
                if (t.phase == TouchPhase.Ended || t.phase == TouchPhase.Canceled)
                {
                    touches.Remove(id);
                }
                else
                {
                    t.phase = TouchPhase.Stationary;
                    touches[id] = t;
                }
            }
            Input.SetTouches(touches.Values.ToArray());
        }
    }

    /// <summary>Runs frames for that many seconds of game time.</summary>
    public void Step(float seconds)
    {
        int frames = (int)Math.Round(seconds / FrameTime);
        for (int i = 0; i < frames && !Quit; i++)
        {
            Frame(FrameTime);
        }
        WaitLeft = 0;
    }

    /// <summary>Runs one typed command; errors are printed, not thrown.</summary>
    public void Run(string line)
    {
        string[] w = (line ?? "").Trim().Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
        if (w.Length == 0 || w[0].StartsWith("#"))
        {
            return;
        }
        try
        {
            switch (w[0])
            {
                case "click":
                    Click(w[1], w.Length > 2 ? string.Join(" ", w.Skip(2)) : null);
                    break;
                case "toggle":
                    ToggleObject(string.Join(" ", w.Skip(1)));
                    break;
                case "press":
                case "drag":
                case "release":
                    PointerCommand(w);
                    break;
                case "touch":
                    TouchCommand(int.Parse(w[1]), w[2], F(w[3]), F(w[4]));
                    break;
                case "key":
                    Input.SetAxis(w[1], F(w[2]));
                    output.WriteLine("key " + w[1] + " = " + F(w[2]));
                    break;
                case "mouse":
                    Input.ClickMouse(new Vector3(F(w[1]), F(w[2]), 0));
                    output.WriteLine("mouse click at " + F(w[1]) + " " + F(w[2]));
                    break;
                case "wait":
                    if (stepped)
                    {
                        Step(F(w[1]));
                    }
                    else
                    {
                        WaitLeft = F(w[1]);
                    }
                    break;
                case "show":
                    output.Write(w.Length > 1 ? ShowObject(string.Join(" ", w.Skip(1))) : Show());
                    break;
                case "quit":
                    Quit = true;
                    break;
                default:
                    output.WriteLine("unknown command: " + w[0] + "\n" + Help);
                    break;
            }
        }
        catch (IndexOutOfRangeException)
        {
            output.WriteLine("missing argument: " + line + "\n" + Help);
        }
        catch (TargetInvocationException e)
        {
            output.WriteLine("error: " + e.InnerException);
        }
        catch (Exception e)
        {
            output.WriteLine("error: " + e.Message);
        }
    }

    static float F(string s)
    {
        return float.Parse(s, CultureInfo.InvariantCulture);
    }

    // ---- input ----

    /// <summary>
    /// A button wired to Component.Method: the method runs on the active component of that type, then
    /// the rest of the button's click list; a disabled button on screen takes no click.
    /// </summary>
    void Click(string target, string arg)
    {
        int dot = target.LastIndexOf('.');
        string typeName = target.Substring(0, dot), methodName = target.Substring(dot + 1);
        Type type = FindType(typeName);
        if (type == null)
        {
            output.WriteLine("no component type " + typeName);
            return;
        }
        Component component = Engine.AllObjects().Where(g => g.activeInHierarchy).Select(g => g.GetComponent(type)).FirstOrDefault(c => c != null);
        if (component == null)
        {
            output.WriteLine("no active " + typeName);
            return;
        }
        int argc = arg == null ? 0 : 1;
        MethodInfo method = type.GetMethods(BindingFlags.Instance | BindingFlags.Public)
            .FirstOrDefault(m => m.Name == methodName && m.GetParameters().Length == argc);
        if (method == null)
        {
            output.WriteLine("no method " + typeName + "." + methodName + " taking " + argc + " argument(s)");
            return;
        }
        object[] args = argc == 0 ? new object[0] : new[] { Convert(arg, method.GetParameters()[0].ParameterType) };
        GameObject buttonObject = Find("Button " + target);
        Button button = buttonObject ? buttonObject.GetComponent<Button>() : null;
        if (button && !button.enabled)
        {
            // The engine's UI sends no click to a disabled Button.
            output.WriteLine("click " + target + " refused: its button is disabled");
            return;
        }
        output.WriteLine("click " + target + (arg != null ? " " + arg : "") +
            (buttonObject ? "" : "  (note: no button for it is on screen)"));
        method.Invoke(component, args);
        if (button)
        {
            // The rest of the button's click list, as the scene wires it.
            button.onClick.Invoke();
        }
    }

    static Type FindType(string name)
    {
        foreach (Assembly a in new[] { typeof(MenuInGame).Assembly }.Concat(AppDomain.CurrentDomain.GetAssemblies()))
        {
            Type t = a.GetType(name);
            if (t != null && typeof(Component).IsAssignableFrom(t))
            {
                return t;
            }
        }
        return null;
    }

    static object Convert(string arg, Type type)
    {
        if (type.IsEnum)
        {
            return Enum.Parse(type, arg);
        }
        return System.Convert.ChangeType(arg, type, CultureInfo.InvariantCulture);
    }

    /// <summary>The active object of that name (the most recently made one when there are several).</summary>
    static GameObject Find(string name)
    {
        GameObject found = null;
        foreach (GameObject go in Engine.AllObjects())
        {
            if (go.name == name && go.activeInHierarchy)
            {
                found = go;
            }
        }
        return found;
    }

    static Vector2 Center(GameObject go)
    {
        return go.transform.position;
    }

    /// <summary>A press on a Toggle: pointer-down triggers, isOn flips, its value-changed handlers run.</summary>
    void ToggleObject(string name)
    {
        GameObject go = Find(name);
        Toggle toggle = go ? go.GetComponent<Toggle>() : null;
        if (toggle == null)
        {
            output.WriteLine("no active toggle " + name);
            return;
        }
        Engine.Pointer(go, "down", Center(go));
        toggle.isOn = !toggle.isOn;
        Engine.Pointer(go, "up", Center(go));
        output.WriteLine("toggle " + name + " -> " + (toggle.isOn ? "on" : "off"));
    }

    /// <summary>press|drag|release Name [x y]: a pointer event at x y (default: the object's centre).</summary>
    void PointerCommand(string[] w)
    {
        float x = 0, y = 0;
        bool at = w.Length > 3 && float.TryParse(w[w.Length - 2], NumberStyles.Float, CultureInfo.InvariantCulture, out x) &
            float.TryParse(w[w.Length - 1], NumberStyles.Float, CultureInfo.InvariantCulture, out y);
        string name = string.Join(" ", w.Skip(1).Take(w.Length - (at ? 3 : 1)));
        GameObject go = Find(name);
        if (go == null)
        {
            output.WriteLine("no active object " + name);
            return;
        }
        Vector2 pos = at ? new Vector2(x, y) : Center(go);
        string kind = w[0] == "press" ? "down" : w[0] == "drag" ? "drag" : "up";
        Engine.Pointer(go, kind, pos);
        output.WriteLine(w[0] + " " + name + " at " + pos.x + " " + pos.y);
    }

    void TouchCommand(int finger, string phase, float x, float y)
    {
        Touch t = new Touch();
        t.fingerId = finger;
        t.position = new Vector2(x, y);
        t.phase = (TouchPhase)Enum.Parse(typeof(TouchPhase), phase, true);
        touches[finger] = t;
        Input.SetTouches(touches.Values.ToArray());
        output.WriteLine("touch " + finger + " " + t.phase + " at " + x + " " + y);
    }

    // ---- the text screen ----

    static string V(Vector3 v)
    {
        return string.Format(CultureInfo.InvariantCulture, "({0:0.##}, {1:0.##}, {2:0.##})", v.x, v.y, v.z);
    }

    static string S(Vector3 v)
    {
        return string.Format(CultureInfo.InvariantCulture, "({0:0}, {1:0})", v.x, v.y);
    }

    /// <summary>
    /// The screen: time, scenes, camera mapping, sound, ads, options, the UI (active objects of the
    /// canvases with their texts; "Button X.Y" objects are what `click X.Y` presses), the tanks
    /// (world and screen position, health, weapon), the props and shots on the field.
    /// </summary>
    public string Show()
    {
        StringBuilder sb = new StringBuilder();
        sb.AppendFormat(CultureInfo.InvariantCulture, "== frame {0}, time {1:0.00} s, timeScale {2}, platform {3}, quality {4}\n",
            Frames, Time.time, Time.timeScale, Application.platform, QualitySettings.GetQualityLevel());
        sb.Append("scenes: " + string.Join(", ", Engine.LoadedScenes()) + "\n");
        Camera cam = Camera.main;
        if (cam)
        {
            // The linear map at the point of the plane y = 0.5 seen at the screen's centre (exact
            // for the levels' camera, which looks straight down).
            Ray ray = cam.ScreenPointToRay(new Vector3(Screen.width / 2f, Screen.height / 2f, 0));
            Vector3 p = ray.origin + ray.direction * ((0.5f - ray.origin.y) / ray.direction.y);
            Vector3 c = cam.WorldToScreenPoint(p);
            Vector3 dz = cam.WorldToScreenPoint(p + new Vector3(0, 0, 1)) - c;
            Vector3 dx = cam.WorldToScreenPoint(p + new Vector3(1, 0, 0)) - c;
            Vector3 o = c - dz * p.z - dx * p.x;
            sb.AppendFormat(CultureInfo.InvariantCulture, "camera {0} at {1}, screen {2}x{3}: a point (x, 0.5, z) near the view's centre shows at screen ({4}, {5})\n",
                cam.name, V(cam.transform.position), Screen.width, Screen.height, Linear(o.x, dz.x, "z", dx.x, "x"), Linear(o.y, dx.y, "x", dz.y, "z"));
        }
        if (SoundManager.instance)
        {
            AudioSource sounds = SoundManager.instance.soundSource;
            sb.Append("audio: music " + Audio(SoundManager.instance.bgMusicSource) + "; sounds " + (sounds && sounds.mute ? "muted" : "on") + "\n");
        }
        sb.AppendFormat("ads: banner {0}, interstitials shown {1}, video {2} (shown {3})\n",
            Heyzap.HZBannerAd.IsShowing ? "shown " + Heyzap.HZBannerAd.Position : "hidden",
            Heyzap.HZInterstitialAd.ShowCount, Heyzap.HZIncentivizedAd.IsAvailable() ? "available" : "none",
            Heyzap.HZIncentivizedAd.ShowCount);
        float h = Input.GetAxis("Horizontal"), v = Input.GetAxis("Vertical");
        if (h != 0 || v != 0 || touches.Count > 0)
        {
            sb.AppendFormat(CultureInfo.InvariantCulture, "input: keys Horizontal {0} Vertical {1}; touches {2}\n", h, v,
                string.Join(", ", touches.Values.Select(t => t.fingerId + " " + t.phase + " " + S(t.position))));
        }
        if (OthersManager.instance && OthersManager.instance.info != null)
        {
            OthersInfo i = OthersManager.instance.info;
            sb.AppendFormat("options: sound {0}, music {1}, control {2}{3}, quality {4}\n", i.isSound, i.isMusic, i.typeControl,
                i.useControlLeftHand ? " left-handed" : "", i.quality);
        }
        if (LevelProgressManager.instance && LevelProgressManager.instance.worldsNames != null)
        {
            LevelProgressManager p = LevelProgressManager.instance;
            sb.AppendFormat("progress: world {0} level {1}, stars {2}, game overs here {3}{4}\n", p.currentWorldIndex, p.currentLevelIndex + 1,
                p.GetAllCollectedStars(), p.countGameOverThisLevel, p.isDoubleHealth ? ", double health" : "");
        }

        List<GameObject> roots = Engine.AllObjects().Where(g => g.transform.parent == null && g.activeInHierarchy).ToList();
        sb.Append("UI:\n");
        foreach (GameObject root in roots.Where(g => g.transform is RectTransform))
        {
            Tree(sb, root, 1);
        }
        List<string> field = new List<string>();
        List<string> others = new List<string>();
        foreach (GameObject root in roots.Where(g => !(g.transform is RectTransform)))
        {
            string line = Thing(root, cam);
            if (line != null)
            {
                field.Add(line);
            }
            else
            {
                others.Add(root.name);
            }
        }
        sb.Append("other objects: " + string.Join(", ", others.GroupBy(n => n).Select(g => g.Key + (g.Count() > 1 ? " x" + g.Count() : ""))) + "\n");
        sb.Append("field:\n");
        foreach (IGrouping<string, string> group in field.GroupBy(l => l))
        {
            sb.Append("  " + group.Key + (group.Count() > 1 ? "  x" + group.Count() : "") + "\n");
        }
        return sb.ToString();
    }

    /// <summary>"a + b*u - c*v" with terms under 0.05 left out.</summary>
    static string Linear(float a, float b, string u, float c, string v)
    {
        string text = a.ToString("0", CultureInfo.InvariantCulture);
        foreach (var term in new[] { (b, u), (c, v) })
        {
            if (Math.Abs(term.Item1) >= 0.05f)
            {
                text += (term.Item1 < 0 ? " - " : " + ") + Math.Abs(term.Item1).ToString("0.#", CultureInfo.InvariantCulture) + "*" + term.Item2;
            }
        }
        return text;
    }

    static string Audio(AudioSource source)
    {
        if (source == null)
        {
            return "none";
        }
        return (source.clip ? source.clip.name : "no clip") + (source.isPlaying ? " playing" : " stopped") +
            (source.mute ? " muted" : "") + string.Format(CultureInfo.InvariantCulture, " vol {0:0.##}", source.volume);
    }

    /// <summary>One line for a thing on the field, or null for walls, floor, cameras and managers.</summary>
    static string Thing(GameObject go, Camera cam)
    {
        string at = " at " + V(go.transform.position) + (cam ? " screen " + S(cam.WorldToScreenPoint(go.transform.position)) : "");
        BaseTank tank = go.GetComponent<BaseTank>();
        if (tank)
        {
            HeroTank hero = tank as HeroTank;
            return (hero ? "HERO " + go.name + " [" + hero.typeBullet + "]" : "enemy " + go.name + " [" + tank.GetType().Name + "]") +
                " health " + tank.countHealth + at;
        }
        BaseTankPVP pvp = go.GetComponentInChildren<BaseTankPVP>();
        if (pvp)
        {
            string at2 = " at " + V(pvp.transform.position) + (cam ? " screen " + S(cam.WorldToScreenPoint(pvp.transform.position)) : "");
            return (pvp is HeroTankPVP ? "player " : "bot ") + go.name + " health " + pvp.countHealth +
                (pvp.healthBar ? string.Format(CultureInfo.InvariantCulture, " bar {0:0.##}", pvp.healthBar.fillAmount) : "") +
                (pvp.photonView && pvp.photonView.isMine ? " (mine)" : "") + at2;
        }
        if (go.GetComponent<BaseBullet>() || go.GetComponent<BaseBulletPVP>())
        {
            return "shot " + go.name.Replace("(Clone)", "") + " (layer " + LayerMask.LayerToName(go.layer) + ")" + at;
        }
        Gate gate = go.GetComponent<Gate>();
        if (gate)
        {
            return "Gate, door at " + V(gate.door.localPosition) + (gate.door.localPosition.x > 0 ? " (open)" : " (shut)");
        }
        NewBreakingBlock block = go.GetComponent<NewBreakingBlock>();
        if (block)
        {
            Collider col = go.GetComponent<Collider>();
            string stage = "broken";
            for (int i = 0; i < go.transform.childCount; i++)
            {
                if (go.transform.GetChild(i).gameObject.activeSelf)
                {
                    stage = go.transform.GetChild(i).name;
                }
            }
            return "NewBreakingBlock " + stage + (col && !col.enabled ? " (open)" : "") + at;
        }
        if (go.GetComponent<Barrel>() || go.GetComponent<Mine>() || go.GetComponent<Explosion>() || go.GetComponent<ButtonForGates>() ||
            go.GetComponent<DestroyCollider>() || go.GetComponent<SpawnPointPVP>())
        {
            return go.name.Replace("(Clone)", "") + at;
        }
        if (go.GetComponent<StickmanRagdoll>() || go.GetComponent<ParticleSystem>() || go.GetComponent<ParticleDestoy>() ||
            go.GetComponent<PreloadAndDestroy>())
        {
            return "effect " + go.name.Replace("(Clone)", "");
        }
        return null;
    }

    /// <summary>A UI object and its active children, one line each, with texts and states.</summary>
    static void Tree(StringBuilder sb, GameObject go, int depth)
    {
        if (!go.activeInHierarchy)
        {
            return;
        }
        sb.Append(new string(' ', 2 * depth) + Describe(go) + "\n");
        if (go.GetComponent<LevelCell>())
        {
            return;
        }
        for (int i = 0; i < go.transform.childCount; i++)
        {
            Tree(sb, go.transform.GetChild(i).gameObject, depth + 1);
        }
    }

    static string Describe(GameObject go)
    {
        StringBuilder d = new StringBuilder(go.name);
        if (!go.activeSelf)
        {
            d.Append(" (inactive)");
        }
        Text text = go.GetComponent<Text>();
        if (text)
        {
            d.Append(" \"" + text.text + "\"" + (text.color.a < 0.5f ? " (dim)" : ""));
        }
        Toggle toggle = go.GetComponent<Toggle>();
        if (toggle)
        {
            d.Append(toggle.isOn ? " [on]" : " [off]");
        }
        Selectable sel = go.GetComponent<Selectable>();
        if (sel && !sel.enabled)
        {
            d.Append(" (disabled)");
        }
        Image image = go.GetComponent<Image>();
        if (image && image.color.a < 0.5f)
        {
            d.Append(" (dim)");
        }
        if (image && image.fillAmount < 1)
        {
            d.AppendFormat(CultureInfo.InvariantCulture, " fill {0:0.##}", image.fillAmount);
        }
        RectTransform rt = go.transform as RectTransform;
        if (rt && go.name == "HealthBar")
        {
            d.AppendFormat(CultureInfo.InvariantCulture, " width {0:0}", rt.sizeDelta.x);
        }
        if (rt && rt.localScale.x < 0)
        {
            d.Append(" (mirrored)");
        }
        if (rt && (go.GetComponent<BaseJoystick>() || go.GetComponent<Joystick>() || go.GetComponent<JoystickPVP>() ||
            go.GetComponent<AimAttack>() || go.GetComponent<AttackButton>() || go.GetComponent<AttackButtonPVP>()))
        {
            d.Append(" at " + S(rt.position) + " size " + S(rt.sizeDelta));
        }
        LevelCell cell = go.GetComponent<LevelCell>();
        if (cell)
        {
            int stars = new[] { cell.star1active, cell.star2active, cell.star3active }.Count(s => s && s.activeSelf);
            d.Append(cell.lockImage && cell.lockImage.activeSelf ? ": locked" : ": open");
            d.Append(", stars " + stars);
        }
        return d.ToString();
    }

    /// <summary>An object (the active one of that name, else any) and all its children, with components.</summary>
    public string ShowObject(string name)
    {
        GameObject go = Find(name) ?? Engine.AllObjects().LastOrDefault(g => g.name == name);
        if (go == null)
        {
            return "no object " + name + "\n";
        }
        StringBuilder sb = new StringBuilder();
        Camera cam = Camera.main;
        string thing = Thing(go, cam);
        if (thing != null)
        {
            sb.Append(thing + "\n");
        }
        ShowAll(sb, go, 0, cam);
        return sb.ToString();
    }

    static void ShowAll(StringBuilder sb, GameObject go, int depth, Camera cam)
    {
        string comps = string.Join(", ", go.GetComponents<Component>().Where(c => c != null && !(c is Transform)).Select(c => c.GetType().Name));
        sb.Append(new string(' ', 2 * depth) + Describe(go) + (go.activeInHierarchy ? "" : " (hidden)") +
            " {" + comps + "} pos " + V(go.transform.position) + "\n");
        for (int i = 0; i < go.transform.childCount; i++)
        {
            ShowAll(sb, go.transform.GetChild(i).gameObject, depth + 1, cam);
        }
    }
}
