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

    public JobTests()
    {
        PlayerPrefs.DeleteAll();
        GiftsReceived.AddGift = 0;
        Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
        Console.SetOut(output);
        Program.Start();
    }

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

    static int[] LevelsInOrder()
    {
        return Engine.Objects.Where(o => o.name.StartsWith("Level ") && o.transform.parent == null)
            .OrderBy(o => o.transform.position.z).Select(o => int.Parse(o.name.Substring(6))).ToArray();
    }

    [Fact]
    public void LaunchSetsUpTheFirstRunThenLaterOnesFromPrefs()
    {
        Assert.Equal(13f * 8.1f / 7.3125f, Camera.main.orthographicSize, 3);
        Assert.True(c.Tutorial.activeSelf);
        Assert.Equal(0, PlayerPrefs.GetInt("Player"));
        Assert.Equal(1, PlayerPrefs.GetInt("Sound"));
        Assert.Equal("0", c.DiamondText.text);
        var level = Engine.Objects.First(o => o.name == "Level 0" && o.transform.parent == null);
        Assert.Equal(Vector3.zero, level.transform.position);
        Assert.Equal(158f, Engine.Objects.First(o => o.name == "DiamondArray" && o.activeInHierarchy).transform.position.z);
        Assert.Contains("MobileAds initialised", output.ToString());
        Assert.True(RewardBasedVideoAd.Instance.IsLoaded());
        Assert.True(c.GetComponent<AdsManager>().interstitial.IsLoaded());

        PlayerPrefs.SetInt("Player3", 1);
        PlayerPrefs.SetInt("Player", 3);
        PlayerPrefs.SetInt("Sound", 0);
        PlayerPrefs.SetInt("isNewPlayer", 1);
        PlayerPrefs.SetInt("Diamond", 7);
        Assert.Contains("skin 3 | sound off", Do("restart"));
        Assert.Equal(new[] { 3 }, Enumerable.Range(0, 7).Where(i => c.transform.GetChild(i).gameObject.activeSelf));
        Assert.False(c.Tutorial.activeSelf);
        Assert.True(c.PlayerNotif.activeSelf);
        Assert.Equal("7", c.DiamondText.text);
    }

    [Fact]
    public void RunMovesBallAndCameraScoresAndSpeedsUpTo14()
    {
        Do("tap");
        Assert.False(c.StartScreen.activeSelf);
        Assert.True(c.RunningScreen.activeSelf);
        float z = Ball.z, step = 8f * Time.deltaTime;
        Do("run 0.02");
        Assert.Equal(z + step, Ball.z, 4);
        Do("run 10");
        Assert.Equal(((int)(Ball.z / 5)).ToString(), c.Score.text);
        Assert.Equal(Ball.z + 7f, c.cam.position.z, 1);
        Assert.Equal(1f + 0.007f * 10.04f, Time.timeScale, 3);
        Do("run 50");
        Assert.Equal(1.4f, Time.timeScale);
    }

    [Fact]
    public void TapsSteerWithCappedSpeedWithinTheTrack()
    {
        Do("tap");
        Assert.Equal(-1, c.direction);
        Do("tap");
        Assert.Equal(1, c.direction);
        Do("run 3");
        Assert.Equal(5.6f, c.rb.velocity.x, 4);
        Assert.Equal(7.8f, Ball.x, 4);
    }

    [Fact]
    public void PathTakesEasyLevelsInOrderThenEveryMediumThenHardOnesOnce()
    {
        Do("tap", "run 120");
        var levels = LevelsInOrder();
        Assert.True(levels.Length >= 8);
        Assert.Equal(new[] { 0, 1 }, levels.Take(2));
        Assert.Equal(new[] { 2, 3, 4, 5 }, levels.Skip(2).Take(4).OrderBy(i => i));
        Assert.All(levels.Skip(6), i => Assert.InRange(i, 6, 17));
        Assert.Equal(levels.Length, levels.Distinct().Count());
        var clones = Engine.Objects.Where(o => o.name.StartsWith("Level ") && o.transform.parent == null).OrderBy(o => o.transform.position.z).ToList();
        Assert.Equal(clones[0].transform.Find("Border").position.z + 25f, clones[1].transform.position.z);
        Assert.Equal(1, PlayerPrefs.GetInt("LevelComplete0"));
        Assert.Equal(1, PlayerPrefs.GetInt("LevelComplete1"));

        Do("restart");
        Assert.InRange(LevelsInOrder()[0], 2, 5);
    }

    [Fact]
    public void ObstacleColourBlendsInBands()
    {
        c.rb.isKinematic = true;
        Color At(float z)
        {
            c.transform.position = new Vector3(0, 0, z);
            Do("run 0.02");
            return c.ObstacleMat.color;
        }
        void Same(Color expected, Color actual)
        {
            Assert.Equal(expected.r, actual.r, 4);
            Assert.Equal(expected.g, actual.g, 4);
            Assert.Equal(expected.b, actual.b, 4);
        }
        Same(c.C1, At(199));
        Same(Color.Lerp(c.C1, c.C2, 0.5f), At(210));
        Same(c.C2, At(300));
        Same(Color.Lerp(c.C2, c.C3, 0.25f), At(405));
        Same(c.C3, At(900));
    }

    [Fact]
    public void DiamondIsCountedSavedShownAndHidden()
    {
        Do("tap", "run 15");
        var diamond = Engine.Objects.Where(o => o.tag == "Diamond" && o.activeInHierarchy && o.transform.position.z >= Ball.z).OrderBy(o => o.transform.position.z).First();
        Do("diamond");
        Assert.Equal(1, PlayerPrefs.GetInt("Diamond"));
        Assert.Equal("1", c.DiamondText.text);
        Assert.False(diamond.activeSelf);
    }

    [Fact]
    public void CrashVibratesShakesStopsAndShowsBest()
    {
        EasyLevelsDone();
        PlayerPrefs.SetInt("Best", 1);
        Do("tap", "run 2");
        Do("hit");
        Assert.Contains("Vibrate 50 ms", output.ToString());
        Assert.Contains("Skin 0 particles play", output.ToString());
        Assert.True(c.rb.isKinematic);
        Assert.False(c.RunningScreen.activeSelf);
        Assert.True(c.DeadScreen.activeSelf);
        int score = (int)(Ball.z / 5);
        Assert.Equal(score, PlayerPrefs.GetInt("Best"));
        Assert.Equal("Best: " + score, c.BestText.text);
        Assert.InRange(c.cam.position.z - Ball.z - 7f, -2f, 2f);
        Do("run 0.3");
        Assert.Equal(new Vector3(0, 23, Ball.z + 7f), c.cam.position);
        float z = Ball.z;
        Do("run 1");
        Assert.Equal(z, Ball.z);
    }

    [Fact]
    public void BestIsKeptAsTheMaxAndNotSavedInATutorialRun()
    {
        Do("tap", "run 2", "hit");
        Assert.Equal(0, PlayerPrefs.GetInt("Best"));
        Assert.False(c.BestText.gameObject.activeSelf);

        EasyLevelsDone();
        PlayerPrefs.SetInt("Best", 40);
        Do("tap", "run 2", "hit");
        Assert.Equal(40, PlayerPrefs.GetInt("Best"));
        Assert.Equal("Best: 40", c.BestText.text);
    }

    [Fact]
    public void VideoRevivesTheRunThroughTheObstacle()
    {
        Do("tap", "run 15", "hit");
        Assert.True(c.ReviveScreen.activeSelf);
        float crashScale = c.savedTimeScale, z = Ball.z;
        Do("video");
        Assert.True(c.revived);
        Assert.True(c.RunningScreen.activeSelf);
        Assert.False(c.ReviveScreen.activeSelf);
        Assert.Equal(crashScale, Time.timeScale, 3);
        Assert.InRange(Ball.x, -0.2f, 0.2f);
        Assert.InRange(Ball.z - z, 0f, 0.3f);
        Assert.Equal(0, c.direction);
        Assert.True(c.GetComponent<SphereCollider>().isTrigger);
        Assert.True(RewardBasedVideoAd.Instance.IsLoaded());
        Do("hit");
        Assert.True(c.RunningScreen.activeSelf);
        Do("run 5");
        Assert.False(c.GetComponent<SphereCollider>().isTrigger);
    }

    [Fact]
    public void ReviveOnlyPastScore20AndOnceARunWithTheClockAndNoVideoOffline()
    {
        Do("tap", "run 2", "hit");
        Assert.False(c.ReviveScreen.activeSelf);
        Assert.True(c.DeadScreen.activeSelf);

        Do("restart", "tap", "run 15", "hit", "offline", "video", "run 5.5", "hit");
        Assert.False(c.ReviveScreen.activeSelf);
        Assert.True(c.DeadScreen.activeSelf);

        Do("restart", "tap", "run 15", "hit", "video");
        Assert.True(c.ReviveScreen.activeSelf);
        Assert.False(c.revived);
        Do("run 4.9");
        Assert.False(c.DeadScreen.activeSelf);
        Do("run 0.2");
        Assert.True(c.ReviveClockImage.fillAmount <= 0f);
        Assert.False(c.ReviveScreen.activeSelf);
        Assert.True(c.DeadScreen.activeSelf);
    }

    [Fact]
    public void DeathShowsTheLoadedInterstitialButNoneOffline()
    {
        Do("tap", "run 2", "hit");
        Assert.Contains("HandleAdOpened event received", output.ToString());
        Assert.Contains("HandleAdClosed event received", output.ToString());
        Assert.False(c.GetComponent<AdsManager>().LoadingAnAd.activeSelf);

        Do("offline", "restart");
        output.GetStringBuilder().Clear();
        Do("tap", "run 2", "hit");
        Assert.DoesNotContain("HandleAdOpened", output.ToString());
        Assert.True(c.DeadScreen.activeSelf);
    }

    [Fact]
    public void GiftsComeOnTimeGive95Then10To15AndNothingOffline()
    {
        Do("hit");
        Assert.False(c.Gift.activeSelf);
        Do("run 120", "restart", "hit");
        Assert.True(c.Gift.activeSelf);
        Assert.Contains("gift 95", Do("gift"));
        Assert.Equal(95, PlayerPrefs.GetInt("Diamond"));
        Assert.Equal(1, PlayerPrefs.GetInt("Gifts"));
        Assert.Equal(1, GiftsReceived.AddGift);

        Do("restart", "hit");
        Assert.False(c.Gift.activeSelf);
        Do("run 250", "restart", "run 250", "restart", "hit");
        Assert.True(c.Gift.activeSelf);
        Do("offline", "gift");
        Assert.Equal(new[] { false, false, true }, Enumerable.Range(0, 3).Select(i => c.Gift.transform.GetChild(i).gameObject.activeSelf));
        Assert.Equal(95, PlayerPrefs.GetInt("Diamond"));
        Do("online", "gift");
        Assert.InRange(PlayerPrefs.GetInt("Diamond"), 105, 110);
        Assert.Equal(2, GiftsReceived.AddGift);
    }

    [Fact]
    public void RestartUnlocksByScoreAndDiamondsAndKeepsProgress()
    {
        var old = c;
        float appTime = Time.unscaledTime;
        PlayerPrefs.SetInt("Best", 30);
        Do("restart");
        Assert.NotSame(old, c);
        Assert.False(old.gameObject.activeInHierarchy);
        Assert.True(Time.unscaledTime > appTime);
        Assert.Equal(1, PlayerPrefs.GetInt("Player1"));
        Assert.Equal(1, PlayerPrefs.GetInt("Player2"));
        Assert.True(c.PlayerNotif.activeSelf);

        PlayerPrefs.DeleteAll();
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
        Assert.True(c.PlayerNotif.activeSelf);
        PlayerPrefs.SetInt("Best", 10);
        Assert.Contains("skins oo-----", Do("skins"));
        Assert.False(PlayerPrefs.HasKey("isNewPlayer"));
        Assert.False(c.PlayerNotif.activeSelf);
        Assert.True(c.SkinButtons[2].transform.GetChild(1).gameObject.activeSelf);
    }

    [Fact]
    public void SkinIsBoughtWith100DiamondsThenChosen()
    {
        PlayerPrefs.SetInt("Diamond", 150);
        Do("skins", "skin 2", "skin 3");
        Assert.Equal(50, PlayerPrefs.GetInt("Diamond"));
        Assert.False(PlayerPrefs.HasKey("Player2"));
        Assert.Contains("skins o--o---", Do("skin 4"));
        Assert.False(PlayerPrefs.HasKey("Player4"));
        Assert.Equal(50, PlayerPrefs.GetInt("Diamond"));

        Do("skin 3");
        Assert.Equal(3, PlayerPrefs.GetInt("Player"));
        Assert.Equal(new[] { 3 }, Enumerable.Range(0, 7).Where(i => c.transform.GetChild(i).gameObject.activeSelf));
        Assert.True(c.StartScreen.activeSelf);
        Assert.False(c.SkinScreen.activeSelf);
    }

    [Fact]
    public void SoundTogglesFlagSpriteAndVolume()
    {
        Do("sound");
        Assert.Equal(0, PlayerPrefs.GetInt("Sound"));
        Assert.Same(c.SoundOff, c.Sound.sprite);
        Assert.Equal(0f, AudioListener.volume);
        Do("sound");
        Assert.Equal(1, PlayerPrefs.GetInt("Sound"));
        Assert.Same(c.SoundOn, c.Sound.sprite);
        Assert.Equal(1f, AudioListener.volume);
    }

    [Fact]
    public void DebugKeysAddDiamondsAndDeletePrefs()
    {
        Do("key M");
        Assert.Equal(100, PlayerPrefs.GetInt("Diamond"));
        Do("key D");
        Assert.False(PlayerPrefs.HasKey("Player"));
        Assert.False(PlayerPrefs.HasKey("Diamond"));
    }

    [Fact]
    public void DeadScreenPanelJumpsAndEasesBack()
    {
        var panel = c.DeadScreen.transform.Find("FloatPanel");
        Do("hit");
        Assert.True(panel.position.y < 0);
        Do("run 2");
        Assert.Equal(new Vector3(540, 960, 0), panel.position);
    }
}
