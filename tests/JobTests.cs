/*
 * Drives the example through Program.Start and Program.Command as a player would, then checks the
 * status line, PlayerPrefs, console output and scene objects. The constructor runs before every
 * test: it wipes saved prefs, resets the network and the gift count, captures console output and
 * launches the scene afresh, and Engine.Load destroys the previous test's objects. MainScene,
 * Engine, Time and PlayerPrefs are static and shared, so the tests cannot run side by side, and
 * the assembly attribute turns parallel runs off. Times in commands are unscaled seconds of 50
 * frames each, while game time moves by Time.timeScale.
 */
using System;
using System.IO;
using System.Linq;
using GoogleMobileAds.Api;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test starts the example as a new player would, and types its commands.
public class JobTests
{
    readonly StringWriter output = new StringWriter();
    static Controller c => MainScene.Controller;
    static Vector3 Ball => c.transform.position;

    /// <summary>
    /// Saved prefs, the gift count and the network setting are static and would carry over from the
    /// previous test, so they are reset first. Output is redirected before Start so that the
    /// launch's own messages are caught.
    /// </summary>
    public JobTests()
    {
        PlayerPrefs.DeleteAll();
        GiftsReceived.Count = 0;
        Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
        Console.SetOut(output);
        Program.Start();
    }

    /// <summary>
    /// Runs the commands in order and returns only the last status.
    /// </summary>
    static string Do(params string[] commands)
    {
        string status = null;
        foreach (var command in commands)
            status = Program.Command(command);
        return status;
    }

    // A later launch, once the easy levels are done, so that the best score counts.
    static void EasyLevelsDone()
    {
        PlayerPrefs.SetInt("LevelComplete0", 1);
        PlayerPrefs.SetInt("LevelComplete1", 1);
        Do("restart");
    }

    /// <summary>
    /// Only root-level copies count, because the prefabs have the inactive holder as parent.
    /// Sorting by z puts the first segment on the path at index 0.
    /// </summary>
    static GameObject[] Segments() => Engine.Objects.Where(o => o.name.StartsWith("Level ") && o.transform.parent == null).OrderBy(o => o.transform.position.z).ToArray();

    /// <summary>
    /// Indexes of the skin children that are active on the ball.
    /// </summary>
    static int[] Skins() => Enumerable.Range(0, 7).Where(i => c.transform.GetChild(i).gameObject.activeSelf).ToArray();

    [Fact]
    public void LaunchSetsUpTheFirstRunThenLaterOnesFromPrefs()
    {
        // Build set 13, and the scripts have changed it to 14.4 by the end of launch.
        Assert.Equal(13f * 8.1f / 7.3125f, Camera.main.orthographicSize, 3);
        Assert.True(c.Tutorial.activeSelf);
        Assert.Equal(0, PlayerPrefs.GetInt("Player"));
        Assert.Equal(1, PlayerPrefs.GetInt("Sound"));
        Assert.Equal(Vector3.zero, Segments()[0].transform.position);
        Assert.Equal(158f, Engine.Objects.First(o => o.name == "DiamondArray" && o.activeInHierarchy).transform.position.z);
        Assert.Contains("MobileAds initialised", output.ToString());
        Assert.True(RewardBasedVideoAd.Instance.IsLoaded());
        Assert.True(c.GetComponent<AdsManager>().interstitial.IsLoaded());

        // These prefs stand for a returning player, and restart reloads the scene with them.
        PlayerPrefs.SetInt("Player3", 1);
        PlayerPrefs.SetInt("Player", 3);
        PlayerPrefs.SetInt("Sound", 0);
        PlayerPrefs.SetInt("isNewPlayer", 1);
        PlayerPrefs.SetInt("Diamond", 7);
        Assert.Contains("diamonds 7 | skin 3 | sound off", Do("restart"));
        Assert.Equal(new[] { 3 }, Skins());
        Assert.False(c.Tutorial.activeSelf);
        Assert.True(c.PlayerNotif.activeSelf);
    }

    [Fact]
    public void RunMovesBallAndCameraScoresAndSpeedsUpTo14()
    {
        Assert.Contains("shown: RunningScreen", Do("tap"));
        // The first frame after the tap moves the ball 8 × deltaTime, which is 0.16 at time scale
        // 1.
        float z = Ball.z, step = 8f * Time.deltaTime;
        Do("run 0.02");
        Assert.Equal(z + step, Ball.z, 4);
        Do("run 10");
        Assert.Equal(((int)(Ball.z / 5)).ToString(), c.Score.text);
        Assert.Equal(Ball.z + 7f, c.cam.position.z, 1);
        // Tap, run 0.02 and run 10 make 1 + 1 + 500 frames, or 10.04 s, and the scale has grown by
        // 0.007 for each of those seconds.
        Assert.Equal(1f + 0.007f * 10.04f, Time.timeScale, 3);
        Do("run 50");
        // By then the scale has reached its cap of 1.4.
        Assert.Equal(1.4f, Time.timeScale);
    }

    [Fact]
    public void TapsSteerWithCappedSpeedWithinTheTrack()
    {
        Do("tap");
        // The first tap steers left and the next steers right.
        Assert.Equal(-1, c.direction);
        Do("tap", "run 3");
        Assert.Equal(1, c.direction);
        // After 3 s the sideways speed is held at 5.6 and the ball has stopped at 7.8.
        Assert.Equal(5.6f, c.rb.velocity.x, 4);
        Assert.Equal(7.8f, Ball.x, 4);
    }

    [Fact]
    public void PathTakesEasyLevelsInOrderThenEveryMediumThenHardOnesOnce()
    {
        Do("tap", "run 120");
        var segments = Segments();
        var levels = segments.Select(o => int.Parse(o.name.Substring(6))).ToArray();
        Assert.True(levels.Length >= 8);
        // Levels 0 and 1 come first and in that order; the next four are 2 to 5 in any order.
        Assert.Equal(new[] { 0, 1, 2, 3, 4, 5 }, levels.Take(2).Concat(levels.Skip(2).Take(4).OrderBy(i => i)));
        Assert.All(levels.Skip(6), i => Assert.InRange(i, 6, 17));
        Assert.Equal(levels.Length, levels.Distinct().Count());
        // Each segment begins 25 past the Border of the one before.
        Assert.Equal(segments[0].transform.Find("Border").position.z + 25f, segments[1].transform.position.z);
        Assert.Equal(1, PlayerPrefs.GetInt("LevelComplete1"));
        Do("run 200");
        // Once all 18 levels are used they come round again, so there are more segments than
        // levels.
        Assert.True(Segments().Length > c.Level.Count);

        Do("restart");
        // With the easy levels complete, a new run opens on a medium level.
        Assert.InRange(int.Parse(Segments()[0].name.Substring(6)), 2, 5);
    }

    [Fact]
    public void ObstacleColourBlendsInBands()
    {
        // Kinematic, so the frame leaves the set position alone; each probe reads the red channel
        // after one frame at that z.
        c.rb.isKinematic = true;
        float Red(float z)
        {
            c.transform.position = new Vector3(0, 0, z);
            Do("run 0.02");
            return c.ObstacleMat.color.r;
        }
        // Pure C1 at 199, halfway to C2 at 210, pure C2 at 300, a quarter of the way to C3 at 405,
        // and pure C3 at 900.
        Assert.Equal(c.C1.r, Red(199), 4);
        Assert.Equal(Color.Lerp(c.C1, c.C2, 0.5f).r, Red(210), 4);
        Assert.Equal(c.C2.r, Red(300), 4);
        Assert.Equal(Color.Lerp(c.C2, c.C3, 0.25f).r, Red(405), 4);
        Assert.Equal(c.C3.r, Red(900), 4);
    }

    [Fact]
    public void DiamondIsCountedSavedShownAndHidden()
    {
        Do("tap", "run 15");
        // The same diamond the diamond command will pick: the nearest active one at or ahead of
        // the ball.
        var diamond = Engine.Objects.Where(o => o.tag == "Diamond" && o.activeInHierarchy && o.transform.position.z >= Ball.z).OrderBy(o => o.transform.position.z).First();
        Assert.Contains("diamonds 1", Do("diamond"));
        Assert.Equal(1, PlayerPrefs.GetInt("Diamond"));
        Assert.False(diamond.activeSelf);
    }

    [Fact]
    public void CrashVibratesShakesStopsAndShowsBest()
    {
        EasyLevelsDone();
        PlayerPrefs.SetInt("Best", 1);
        Do("tap", "run 2", "hit");
        // The vibration is printed right before the particles play.
        Assert.Contains("Vibrate 50 ms\nSkin 0 particles play", output.ToString());
        Assert.True(c.rb.isKinematic);
        Assert.False(c.RunningScreen.activeSelf);
        Assert.True(c.DeadScreen.activeSelf);
        // Best shows this run's score, z / 5 rounded down, because it beats the saved 1.
        Assert.Equal("Best: " + (int)(Ball.z / 5), c.BestText.text);
        // Right after the crash the camera is still shaking within 2 of its follow point; 0.3 s
        // later it rests exactly there and the ball has not moved.
        Assert.InRange(c.cam.position.z - Ball.z - 7f, -2f, 2f);
        float z = Ball.z;
        Do("run 0.3");
        Assert.Equal(new Vector3(0, 23, z + 7f), c.cam.position);
        Assert.Equal(z, Ball.z);
    }

    [Fact]
    public void BestIsKeptAsTheMaxAndNotSavedInATutorialRun()
    {
        // The run on first launch is a tutorial run, so no best is saved or shown.
        Do("tap", "run 2", "hit");
        Assert.Equal(0, PlayerPrefs.GetInt("Best"));
        Assert.False(c.BestText.gameObject.activeSelf);

        EasyLevelsDone();
        PlayerPrefs.SetInt("Best", 40);
        // A lower score leaves the best at 40.
        Assert.Contains("Best: 40", Do("tap", "run 2", "hit"));
        Assert.Equal(40, PlayerPrefs.GetInt("Best"));
    }

    [Fact]
    public void VideoRevivesTheRunThroughTheObstacle()
    {
        Do("tap", "run 15", "hit");
        // The scale saved at the crash is the one a revive restores.
        float crashScale = c.savedTimeScale, z = Ball.z;
        Assert.Contains("shown: RunningScreen", Do("video"));
        Assert.Equal(crashScale, Time.timeScale, 3);
        // A revive puts the ball back near the middle, barely ahead of the crash, with no
        // steering.
        Assert.InRange(Ball.x, -0.2f, 0.2f);
        Assert.InRange(Ball.z - z, 0f, 0.3f);
        Assert.Equal(0, c.direction);
        // A new video is loaded after the one shown.
        Assert.True(RewardBasedVideoAd.Instance.IsLoaded());
        // Just after a revive, a hit passes through.
        Assert.Contains("shown: RunningScreen", Do("hit"));
        Do("run 5");
        // Within 5 s the ball is solid again, so the next hit ends the run.
        Assert.False(c.GetComponent<SphereCollider>().isTrigger);
        Assert.Contains("shown: DeadScreen", Do("run 3", "hit"));
    }

    [Fact]
    public void ReviveOnlyPastScore20AndOnceARunWithTheClockAndNoVideoOffline()
    {
        // A run ended this early scores under 20, so no revive is offered.
        Assert.Contains("shown: DeadScreen", Do("tap", "run 2", "hit"));
        Assert.Contains("shown: ReviveScreen", Do("restart", "tap", "run 15", "hit"));
        // Offline the video cannot load, so nothing revives and the clock runs out.
        Assert.Contains("shown: DeadScreen", Do("offline", "video", "run 5.5", "hit"));

        // The network is still offline from above, so the video does nothing again: the offer is
        // still up at 4.9 s and gone by 5.1 s.
        Assert.Contains("shown: ReviveScreen", Do("restart", "tap", "run 15", "hit", "video", "run 4.9"));
        Assert.False(c.revived);
        Assert.Contains("shown: DeadScreen", Do("run 0.2"));
    }

    [Fact]
    public void DeathShowsTheLoadedInterstitialButNoneOffline()
    {
        Do("tap", "run 2", "hit");
        // On death the loaded interstitial opens and closes, printing these two lines in this
        // order.
        Assert.Contains("HandleAdOpened event received\nHandleAdClosed event received", output.ToString());
        Assert.False(c.GetComponent<AdsManager>().LoadingAnAd.activeSelf);

        // Offline, the reloaded scene has no interstitial to show.
        Do("offline", "restart");
        output.GetStringBuilder().Clear();
        Assert.Contains("shown: DeadScreen", Do("tap", "run 2", "hit"));
        Assert.DoesNotContain("HandleAdOpened", output.ToString());
    }

    [Fact]
    public void GiftsComeOnTimeGive95Then10To15AndNothingOffline()
    {
        // No gift is offered right after launch, but one is after 120 s and a restart.
        Assert.DoesNotContain("GiftBox", Do("hit"));
        Assert.Contains("GiftBox", Do("run 120", "restart", "hit"));
        // The first gift is 95 diamonds.
        Assert.Contains("gift 95", Do("gift"));
        Assert.Equal(95, PlayerPrefs.GetInt("Diamond"));
        Assert.Equal(1, PlayerPrefs.GetInt("Gifts"));

        // Straight after a gift, no new one is offered.
        Assert.DoesNotContain("GiftBox", Do("restart", "hit"));
        // 500 more seconds bring the next one.
        Assert.Contains("GiftBox", Do("run 250", "restart", "run 250", "restart", "hit"));
        // Offline the gift shows its offline state and adds nothing.
        Assert.Contains("DeadScreen, GiftOffline,", Do("offline", "gift"));
        Assert.Equal(95, PlayerPrefs.GetInt("Diamond"));
        Do("online", "gift");
        // Online the second gift adds 10 to 15, so the total is 105 to 110.
        Assert.InRange(PlayerPrefs.GetInt("Diamond"), 105, 110);
        Assert.Equal(2, GiftsReceived.Count);
    }

    [Fact]
    public void RestartUnlocksByScoreAndDiamondsAndKeepsProgress()
    {
        // Restart gives the ball a new controller, while the unscaled clock keeps running.
        var old = c;
        float appTime = Time.unscaledTime;
        // A best of 30 unlocks skins 1 and 2 and raises the notice.
        PlayerPrefs.SetInt("Best", 30);
        Do("restart");
        Assert.False(old.gameObject.activeInHierarchy);
        Assert.True(Time.unscaledTime > appTime);
        Assert.True(PlayerPrefs.HasKey("Player1") && PlayerPrefs.HasKey("Player2"));
        Assert.True(c.PlayerNotif.activeSelf);

        PlayerPrefs.DeleteAll();
        // A best of 9 unlocks nothing by score, but 100 diamonds still raise the notice.
        PlayerPrefs.SetInt("Best", 9);
        PlayerPrefs.SetInt("Diamond", 100);
        Do("restart");
        Assert.False(PlayerPrefs.HasKey("Player1"));
        Assert.True(c.PlayerNotif.activeSelf);
    }

    [Fact]
    public void SkinScreenClearsTheNotificationAndShowsOwnedSkins()
    {
        PlayerPrefs.SetInt("isNewPlayer", 1);
        Do("restart");
        // Set after the restart, so the skin screen reads it when opened: a best of 10 owns skin 1
        // but not skin 2.
        PlayerPrefs.SetInt("Best", 10);
        Assert.Contains("skins oo-----", Do("skins"));
        // Opening the skin screen clears the new-skin flag and its notice.
        Assert.False(PlayerPrefs.HasKey("isNewPlayer"));
        Assert.False(c.PlayerNotif.activeSelf);
        Assert.True(c.SkinButtons[2].transform.GetChild(1).gameObject.activeSelf);
    }

    [Fact]
    public void SkinIsBoughtWith100DiamondsThenChosen()
    {
        PlayerPrefs.SetInt("Diamond", 150);
        // Skin 3 costs 100 of the 150 diamonds; skin 2 stays locked, and the 50 left are too few
        // for skin 4.
        Assert.Contains("skins o--o---", Do("skins", "skin 2", "skin 3", "skin 4"));
        Assert.Equal(50, PlayerPrefs.GetInt("Diamond"));
        // Pressing an owned skin chooses it and goes back to the start screen.
        Assert.Contains("skin 3 | sound on | shown: StartScreen", Do("skin 3"));
        Assert.Equal(3, PlayerPrefs.GetInt("Player"));
        Assert.Equal(new[] { 3 }, Skins());
    }

    [Fact]
    public void SoundTogglesFlagSpriteAndVolume()
    {
        Assert.Contains("sound off", Do("sound"));
        Assert.Equal(0, PlayerPrefs.GetInt("Sound"));
        Assert.Equal(0f, AudioListener.volume);
        Assert.Contains("sound on", Do("sound"));
        Assert.Equal(1, PlayerPrefs.GetInt("Sound"));
        Assert.Equal(1f, AudioListener.volume);
    }

    [Fact]
    public void DebugKeysAddDiamondsAndDeletePrefs()
    {
        // The debug keys: M adds 100 diamonds and D deletes the saved prefs.
        Do("key M");
        Assert.Equal(100, PlayerPrefs.GetInt("Diamond"));
        Do("key D");
        Assert.False(PlayerPrefs.HasKey("Player"));
    }

    [Fact]
    public void DeadScreenPanelJumpsAndEasesBack()
    {
        var panel = c.DeadScreen.transform.Find("FloatPanel");
        // A hit at launch shows the dead screen and makes its panel jump below the origin; within
        // 2 s it settles back.
        Do("hit");
        Assert.True(panel.position.y < 0);
        Do("run 2");
        Assert.Equal(new Vector3(540, 960, 0), panel.position);
    }
}
