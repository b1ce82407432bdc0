// The start: does Unity's part for the game's scripts. It builds the Main scene in code (engine
// scenes are not written), runs the frame loop, and turns typed commands into touches and buttons.
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Builds every object the game's scripts expect, where the scripts look for them, and keeps the
/// few references Program needs to drive and report the game. Build runs inside Engine.Load, which
/// holds back waking, so no script gets Awake until the whole tree exists; Load then wakes each
/// root object and, through it, its active children.
/// </summary>
public static class MainScene
{
    /// <summary>
    /// Set afresh each time Build runs, so after a scene reload these point at the new objects;
    /// callers read them from here each time instead of keeping them.
    /// </summary>
    public static Controller Controller;
    /// <summary>
    /// The panels whose visibility Status reports, in the order it lists them.
    /// </summary>
    public static GameObject[] Panels;
    public static Text GiftAmount;

    public static void Build()
    {
        var camera = Child(null, "Main Camera");
        camera.tag = "MainCamera";
        // Placed 23 above the track and 7 ahead of the ball, then turned 90° about x to look
        // straight down; the tests expect the camera to stay 7 ahead of the ball in z.
        camera.transform.position = new Vector3(0, 23, 7);
        camera.transform.rotation = Quaternion.Euler(90, 0, 0);
        var view = camera.AddComponent<Camera>();
        // Only the starting value: the launch test expects 13 × 8.1 / 7.3125 = 14.4 once the scene
        // has started.
        view.orthographicSize = 13;
        view.pixelWidth = 1080;
        view.pixelHeight = 1920;

        var ball = Child(null, "Ball");
        var c = Controller = ball.AddComponent<Controller>();
        var ads = ball.AddComponent<AdsManager>();
        c.rb = ball.AddComponent<Rigidbody>();
        ball.AddComponent<SphereCollider>();
        // Seven skins, each with its particle system as its only child. They are added first and
        // in order, so they are the ball's children 0 to 6, and the tests find skin i by
        // GetChild(i); a child added before them would shift every index.
        for (int i = 0; i < 7; i++)
            Child(Child(ball, "Skin " + i), "Skin " + i + " particles").AddComponent<ParticleSystem>();
        c.cam = camera.transform;
        c.StartParticleSystem = Child(null, "StartParticleSystem").transform;

        // Prefabs stay under an inactive holder, as assets outside the scene would.
        var prefabs = Child(null, "Prefabs", 0, false);
        // Eighteen levels by index: 0 has difficulty 0, 1 has 1, 2 to 5 have 2, and 6 to 17 have
        // 3. The path test expects the first two in order, then 2 to 5 in some order, then each of
        // 6 to 17 at most once.
        c.LevelDifficultyMask = new[] { 0, 1, 2, 2, 2, 2 }.Concat(Enumerable.Repeat(3, 12)).ToArray();
        // One completion flag and one used flag per level, so both arrays must stay as long as the
        // difficulty list.
        c.LevelCompleteMask = new int[c.LevelDifficultyMask.Length];
        c.LevelUsedMask = new int[c.LevelDifficultyMask.Length];
        // Each level prefab has its Border 150 ahead and its Obstacle 75 ahead, and the obstacle's
        // Collider is what a hit command passes to the ball. The path test expects each segment to
        // begin 25 past the previous Border, so a segment at 0 puts the next at 175.
        c.Level = c.LevelDifficultyMask.Select((difficulty, i) =>
        {
            var level = Child(prefabs, "Level " + i, 0, false);
            Child(level, "Border", 150);
            Child(level, "Obstacle", 75).AddComponent<Collider>();
            return level;
        }).ToList();
        c.DiamondArray = Child(prefabs, "DiamondArray");
        // Five diamonds at local z 0, 3, 6, 9 and 12, each a trigger tagged Diamond; the launch
        // test expects the first active copy of this row at z 158.
        for (int i = 0; i < 5; i++)
        {
            var diamond = Child(c.DiamondArray, "Diamond", 3 * i);
            diamond.tag = "Diamond";
            diamond.AddComponent<Collider>().isTrigger = true;
        }
        // The obstacles' shared material; the colour test expects it to be C1 at z 199, C2 at 300
        // and C3 at 900, with blends between.
        c.ObstacleMat = new Material();
        c.C1 = new Color(0.2f, 0.6f, 1f);
        c.C2 = new Color(1f, 0.5f, 0.2f);
        c.C3 = new Color(0.8f, 0.2f, 0.8f);

        var canvas = Child(null, "Canvas");
        // Only StartScreen starts shown; every other screen is built inactive for the scripts to
        // show.
        c.StartScreen = Child(canvas, "StartScreen");
        c.RunningScreen = Child(canvas, "RunningScreen", 0, false);
        c.ReviveScreen = Child(canvas, "ReviveScreen", 0, false);
        c.DeadScreen = Child(canvas, "DeadScreen", 0, false);
        c.SkinScreen = Child(canvas, "SkinScreen", 0, false);
        c.Tutorial = Child(canvas, "Tutorial", 0, false);
        c.PlayerNotif = Child(canvas, "PlayerNotif", 0, false);
        // The two children keep a fixed order: Status reads child 0, Owned, to print o or -, and
        // the skin test reads child 1, Locked.
        c.SkinButtons = Enumerable.Range(0, 7).Select(i =>
        {
            var button = Child(c.SkinScreen, "SkinButton " + i);
            Child(button, "Owned", 0, false);
            Child(button, "Locked");
            return button.AddComponent<Image>();
        }).ToArray();
        c.DiamondText = Child(canvas, "DiamondText").AddComponent<Text>();
        c.Score = Child(canvas, "Score").AddComponent<Text>();
        c.BestText = Child(c.DeadScreen, "BestText").AddComponent<Text>();
        c.ReviveClockImage = Child(c.ReviveScreen, "ReviveClock").AddComponent<Image>();
        // The gift and its three states sit under DeadScreen, so none of them can show unless
        // DeadScreen does.
        c.Gift = Child(c.DeadScreen, "Gift", 0, false);
        var box = Child(c.Gift, "GiftBox");
        var opened = Child(c.Gift, "GiftOpened", 0, false);
        // Kept apart so that Status can print the amount while the opened gift is shown.
        GiftAmount = Child(opened, "GiftAmount").AddComponent<Text>();
        var offline = Child(c.Gift, "GiftOffline", 0, false);
        c.Sound = Child(canvas, "Sound").AddComponent<Image>();
        // Status prints the sprite's name as the sound state, so these names are the words on and
        // off in its output.
        c.SoundOn = new Sprite { name = "on" };
        c.SoundOff = new Sprite { name = "off" };
        // The ad script's waiting panel hangs on the canvas rather than on a screen, so it can
        // show over any of them.
        ads.LoadingAnAd = Child(canvas, "LoadingAnAd", 0, false);

        // Made without Child because AddComponent<RectTransform> replaces the Transform. The
        // RectTransform must be in place before the parent is set; otherwise the parent would keep
        // the old transform among its children while the new one has no parent.
        var panel = new GameObject("FloatPanel");
        panel.AddComponent<RectTransform>();
        panel.transform.parent = c.DeadScreen.transform;
        // DeadScreen sits at the origin, so this local spot is also the world spot (540, 960, 0)
        // that the float test expects the panel to settle back to.
        panel.transform.localPosition = new Vector3(540, 960, 0);
        panel.AddComponent<FloatUI>().offset = new Vector3(0, -1, 0);

        // The order here is the order of the shown list in Status; a test matches the text
        // "DeadScreen, GiftOffline," and so depends on it.
        Panels = new[] { c.StartScreen, c.RunningScreen, c.ReviveScreen, c.DeadScreen, c.SkinScreen, c.Tutorial, c.PlayerNotif, box, opened, offline, ads.LoadingAnAd };
    }

    /// <summary>
    /// Sets the parent first and the local z after, so z counts from the parent; a null parent
    /// makes a root. An object built inactive gets no Awake until it is shown.
    /// </summary>
    static GameObject Child(GameObject parent, string name, float z = 0, bool active = true)
    {
        var child = new GameObject(name);
        child.transform.parent = parent?.transform;
        child.transform.localPosition = new Vector3(0, 0, z);
        child.SetActive(active);
        return child;
    }
}

public static class Program
{
    /// <summary>
    /// Prints the status after launch and after each typed line; the loop ends when input ends.
    /// </summary>
    public static void Main()
    {
        Console.WriteLine(Start());
        string line;
        while ((line = Console.ReadLine()) != null)
            Console.WriteLine(Command(line));
    }

    /// <summary>
    /// Registers the builder before launching, because loading the Main scene looks it up by name.
    /// The single frame lets every active script run Start before the first status is read.
    /// </summary>
    public static string Start()
    {
        SceneManager.Builders["Main"] = MainScene.Build;
        Engine.Launch("Main");
        Engine.Frame();
        return Status();
    }

    // A command is a touch or a button, handled in the frame that follows it.
    public static string Command(string line)
    {
        var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        var c = MainScene.Controller;
        // A button can be pressed only while its panel is on the screen.
        var panel = words.FirstOrDefault() switch { "video" => c.ReviveScreen, "gift" => c.Gift, "skins" => c.StartScreen, "skin" => c.SkinScreen, _ => null };
        if (panel != null && !panel.activeInHierarchy)
            return "that button is not on the screen";
        switch (words.FirstOrDefault())
        {
            case "tap":
                // The first tap also swaps the start screen for the running screen; every tap
                // steers.
                if (c.StartScreen.activeSelf)
                {
                    c.StartScreen.SetActive(false);
                    c.RunningScreen.SetActive(true);
                }
                c.ChangeDirection();
                break;
            case "run":
                // Runs round(seconds / 0.02) frames in all: this loop runs one fewer, and the
                // frame after the switch is the last. For example, run 0.3 gives 15 frames, 14 of
                // them here, and run 0.02 runs none here. Frames have a fixed unscaled length, so
                // the game time covered grows with Time.timeScale.
                for (int i = (int)Math.Round(float.Parse(words[1]) / Engine.FrameTime); i > 1; i--)
                    Engine.Frame();
                break;
            case "hit":
                // While the ball's collider is a trigger, the hit arrives as a trigger entry
                // carrying the nearest obstacle's collider, in front or behind. Otherwise it
                // arrives as a collision with no argument. The revive test relies on the first
                // case to pass through an obstacle.
                if (c.GetComponent<SphereCollider>().isTrigger)
                    c.gameObject.SendMessage("OnTriggerEnter", Nearest("Obstacle", false));
                else
                    c.gameObject.SendMessage("OnCollisionEnter");
                break;
            case "diamond":
                // Only a diamond at or ahead of the ball counts; if none is active, the message
                // carries null.
                c.gameObject.SendMessage("OnTriggerEnter", Nearest("Diamond", true));
                break;
            case "video":
                c.GetComponent<AdsManager>().ShowResume();
                break;
            case "gift":
                c.OpenGift();
                break;
            case "restart":
                c.Restart();
                break;
            case "skins":
                c.SkinScreen.SetActive(true);
                c.StartScreen.SetActive(false);
                c.SkinButton();
                break;
            case "skin":
                c.ChooseSkin(int.Parse(words[1]));
                break;
            case "sound":
                c.SoundOnOff();
                break;
            case "key":
                // The key is held for just the one frame below, since HeldKeys is cleared after
                // it.
                Engine.HeldKeys.Add(Enum.Parse<KeyCode>(words[1]));
                break;
            case "offline":
                Application.internetReachability = NetworkReachability.NotReachable;
                break;
            case "online":
                Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
                break;
            default:
                // Unknown input lists the commands and runs no frame.
                return "commands: tap, run SECONDS, hit, diamond, video, gift, restart, skins, skin N, sound, key D, key M, offline, online";
        }
        // One frame after each command lets the scripts react before Status reads the scene.
        Engine.Frame();
        Engine.HeldKeys.Clear();
        return Status();
    }

    /// <summary>
    /// Picks the active object with exactly that name whose z is nearest the ball's, and only one
    /// at or ahead of it when ahead is set; inactive prefabs under the holder never match. Returns
    /// null when nothing matches or the object has no Collider.
    /// </summary>
    static Collider Nearest(string name, bool ahead)
    {
        float z = MainScene.Controller.transform.position.z;
        return Engine.Objects.Where(o => o.name == name && o.activeInHierarchy && (!ahead || o.transform.position.z >= z))
            .OrderBy(o => Math.Abs(o.transform.position.z - z)).FirstOrDefault()?.GetComponent<Collider>();
    }

    /// <summary>
    /// Gives one line per call in the form "score S | diamonds D | skin N | sound on | shown: ... |
    /// clock 1.00 | time x1.00 | ball (x, y, z)"; the tests match pieces of it.
    /// </summary>
    public static string Status()
    {
        var c = MainScene.Controller;
        var ball = c.transform.position;
        // Lists the visible panels from Panels, then adds entries for the gift amount, the owned
        // skins and the best text when those are visible.
        var shown = MainScene.Panels.Where(p => p.activeInHierarchy).Select(p => p.name).ToList();
        if (MainScene.GiftAmount.gameObject.activeInHierarchy)
            shown.Add("gift " + MainScene.GiftAmount.text);
        if (c.SkinScreen.activeInHierarchy)
            shown.Add("skins " + string.Concat(c.SkinButtons.Select(b => b.transform.GetChild(0).gameObject.activeSelf ? "o" : "-")));
        if (c.BestText.gameObject.activeInHierarchy)
            shown.Add(c.BestText.text);
        return $"score {c.Score.text} | diamonds {c.DiamondText.text} | skin {c.currentPlayer} | sound {c.Sound.sprite.name} | shown: {string.Join(", ", shown)} | clock {c.ReviveClockImage.fillAmount:F2} | time x{Time.timeScale:F2} | ball ({ball.x:F2}, {ball.y:F2}, {ball.z:F2})";
    }
}
