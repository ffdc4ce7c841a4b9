/*
 * xUnit tests that drive the game through the Game harness: they start scenes, advance time with
 * "run" commands in seconds, pause, resume and click, and read the "Music:" and "Sound:" lines the
 * game logs. They check that exiting and pausing write DataManager state into ObscuredPrefs and
 * that a restart with keepSave loads it back. They also cover string saves, tree growth from time
 * spent away, nested time stops, the timing and volume of sounds, and choosing a language from the
 * culture. DataManager.Instance and the static SaveAndLoad fields are shared across tests, so any
 * test that changes errorOccur clears it again.
 */
using System;
using System.Globalization;
using CodeStage.AntiCheat.ObscuredTypes;
using Lanvabex;
using UnityEngine;
using Xunit;

public class SaveAndSoundTests
{
    /// <summary>
    /// Every test reads and writes this one singleton, so the values set on it are what the save
    /// code writes out.
    /// </summary>
    static DataManager Data => DataManager.Instance;

    [Fact]
    public void ExitSavesEverythingAndTheNextStartLoadsIt()
    {
        Game.Start("main");
        // A fresh start without keepSave shows 500, so 1234 after the restart can only come from
        // the save.
        Assert.Equal("500", Game.Find<MainManager>("MainManager").goldText.text);
        Data.currentGold = new Money(1234);
        Data.selectedTowerNum[2] = 5;
        Data.towerCardCurrentPossessNumber[5] = 3;
        Data.notNewTowercard[5] = true;
        Data.bgmOff = true;
        Data.treeFlourishedAmount = 2.5f;
        Game.Do("click ExitButton");
        Assert.True(Host.Quit);

        Game.Start("main", keepSave: true);
        Assert.Equal("1234", Game.Find<MainManager>("MainManager").goldText.text);
        // Only slot 2 was set and the other slots stay -1, so the whole array is saved and loaded,
        // not just the changed entry.
        Assert.Equal(new[] { -1, -1, 5, -1 }, Data.selectedTowerNum);
        Assert.Equal(3, Data.towerCardCurrentPossessNumber[5]);
        Assert.True(Data.notNewTowercard[5]);
        Assert.Equal(2.5f, Data.treeFlourishedAmount);
        // The saved bgmOff keeps the main music starting at about two seconds, but at volume 0.
        Assert.Contains("Music: mainBGM volume 0", Game.Do("run 2.1"));
    }

    [Fact]
    public void PausingTheMainSceneAfterTenSecondsSaves()
    {
        Game.Start("main");
        Data.currentGold = new Money(777);
        // Pausing after 5 seconds writes nothing, but 5 + 6 = 11 seconds does, so the main scene
        // saves only once more than ten seconds have passed.
        Game.Do("run 5", "pause", "resume");
        Assert.False(ObscuredPrefs.HasKey("0"));

        Game.Do("run 6", "pause");
        Assert.Equal("777", ObscuredPrefs.GetString("0"));
        // This key holds the time stamp that resume reads back, written as DateTime.ToBinary.
        Assert.True(ObscuredPrefs.HasKey("sysString"));

        Game.Start("battle");
        Game.Do("run 11", "pause");
        // The new start leaves no key "0", and the battle scene's pause after 11 seconds does not
        // write one.
        Assert.False(ObscuredPrefs.HasKey("0"));
    }

    [Fact]
    public void SavingByStringRestoresTheGoldAndAnEmptyStringIsAnError()
    {
        Game.Start("main");
        Data.currentGold = new Money(4321);
        SaveAndLoad.Instance.SaveDataByString();
        Data.currentGold = new Money();
        // errorOccur is static and outlives each test, so it is cleared before the load and again
        // at the end.
        SaveAndLoad.errorOccur = false;
        SaveAndLoad.Instance.LoadDataByString();
        Assert.Equal("4321", Data.currentGold.ToString());
        Assert.False(SaveAndLoad.errorOccur);

        Assert.Contains("load error", Game.Capture(() => SaveAndLoad.Instance.LoadFromString("")));
        Assert.True(SaveAndLoad.errorOccur);
        SaveAndLoad.errorOccur = false;
    }

    [Fact]
    public void ResumingAfterTimeAwayGrowsTheTreeUpToItsMaximum()
    {
        Game.Start("main");
        // After 3100 seconds away the tree stops at 5 with 50 gold. After five hours at treeLevel
        // 1, its cap is 10 with 200 gold.
        ObscuredPrefs.SetString("sysString", DateTime.Now.AddSeconds(-3100).ToBinary().ToString());
        Game.Do("run 11", "resume");
        Assert.Equal(5, Data.treeFlourishedAmount);
        Assert.Equal("50", Game.Find<TreeManager>("TreeManager").treeGoldText.text);
        // Resume refreshes the stored stamp, so the gap from now is only a few seconds.
        Assert.InRange(SaveAndLoad.Instance.CalculateDifferenceTime(), 0, 5);

        ObscuredPrefs.SetString("sysString", DateTime.Now.AddHours(-5).ToBinary().ToString());
        Data.treeLevel = 1;
        Game.Do("resume");
        Assert.Equal(10, Data.treeFlourishedAmount);
        Assert.Equal("200", Game.Find<TreeManager>("TreeManager").treeGoldText.text);
    }

    [Fact]
    public void NestedTimeStopsLastUntilAsManyRestores()
    {
        Game.Start("main");
        var save = SaveAndLoad.Instance;
        // Two stops need two restores. After one restore, timeScale is still 0, and Time.time did
        // not advance during "run 1".
        save.TimeScaleStopController();
        save.TimeScaleStopController();
        float time = Time.time;
        Game.Do("run 1");
        Assert.Equal(time, Time.time);
        save.TimeScaleRestoreController();
        Assert.Equal(0, Time.timeScale);
        save.TimeScaleRestoreController();
        Assert.Equal(1, Time.timeScale);
    }

    [Fact]
    public void MusicStartsLateFadesIntoTheBattleMusicAndEffectsFollowTheSettings()
    {
        // The callback sets sfxOff before the scene starts, so the click sound plays at volume 0.
        Game.Start("main", () => Data.sfxOff = true);
        Assert.DoesNotContain("Music", Game.Do("run 1.9"));
        Assert.Contains("Music: mainBGM volume 0.65", Game.Do("run 0.2"));
        Assert.Contains("Sound: clickClip volume 0", Game.Do("click LockedSlot"));

        // The fade runs on unscaled time, so it goes on while time is stopped.
        SaveAndLoad.Instance.TimeScaleStopController();
        SoundManager.Instance.FadeOutAndPlayMusic(false);
        Assert.DoesNotContain("Music", Game.Do("run 2"));
        // The battle music arrives between 2 and 4.5 seconds after the call.
        Assert.Contains("Music: ingameBGM volume 0.65", Game.Do("run 2.5"));

        Game.Start("main");
        string output = Game.Capture(() =>
        {
            SoundManager.Instance.Skill_BombingSound();
            SoundManager.Instance.RocketShootSound();
        });
        Assert.Contains("Sound: skill_rocketClip volume 0.8", output);
        Assert.Equal("", Game.Do("run 1.1"));
        // The rocket sound plays at once. The explosion follows between 1.1 and 1.3 seconds, and
        // the fireworks between 1.3 and 1.6.
        Assert.Equal("Sound: skill_explosionClip volume 1\n", Game.Do("run 0.2"));
        Assert.Equal("Sound: skill_fireworksClip volume 1\n", Game.Do("run 0.3"));
    }

    [Fact]
    public void AKoreanSystemLanguageChoosesKorean()
    {
        CultureInfo culture = CultureInfo.CurrentCulture;
        try
        {
            CultureInfo.CurrentCulture = new CultureInfo("ko-KR");
            Game.Start("main");
            // ko-KR selects language 1, while fr-FR selects 0.
            Assert.Equal(1, SaveAndLoad.languageNum);
            CultureInfo.CurrentCulture = new CultureInfo("fr-FR");
            Game.Start("main");
            Assert.Equal(0, SaveAndLoad.languageNum);
        }
        finally
        {
            // The culture is restored so that later tests are not affected.
            CultureInfo.CurrentCulture = culture;
        }
    }
}
