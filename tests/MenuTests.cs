/*
 * Tests the start screens: the splash, the main menu, How To Play, the options window with its
 * saved settings and reset questions, and the level list. Settings and save data are written
 * before Host.Start or read back after it, to show what lasts across a restart of the player.
 */
using UnityEngine;
using Xunit;

public class MenuTests : GameTest
{
    [Fact]
    public void SplashPlaysThenTheMenuShowsTheBestScore()
    {
        // This is set before the splash ends, so the menu shows it. The invariant culture supplies
        // the comma.
        SaveGameManager.Data.metricsScores["POINTS"] = 12345;
        Run("wait 0.1");
        Assert.Contains("[Skip Splash: Skip]", Screen());
        // During the splash the menu button takes no clicks, and Run reports why.
        Assert.Contains("does not take clicks now", Run("click Play"));

        Run("wait 4");
        string screen = Screen();
        Assert.DoesNotContain("Skip Splash", screen);
        Assert.Contains("High Score: 12,345", screen);
        Assert.Contains("[Play] [How To Play] [Options] [Exit]", screen);
    }

    [Fact]
    public void SkippingTheSplashAndExiting()
    {
        Run("wait 0.1", "click Skip Splash", "wait 1");
        Assert.Equal("", Run("click Play"));
        Run("click Exit");
        Assert.True(Engine.quitRequested);
    }

    [Fact]
    public void HowToPlayOpensAndClosesByButtonOrEscape()
    {
        Run("wait 4", "click How To Play");
        Assert.Contains("How To Play Text: Buy tiles", Screen());
        Run("click Close How To Play");
        Assert.DoesNotContain("How To Play Text", Screen());
        Run("click How To Play", "key Escape");
        Assert.DoesNotContain("How To Play Text", Screen());
    }

    [Fact]
    public void OptionsAreShownAppliedAndKept()
    {
        Run("wait 4", "click Options");
        Assert.Contains("[Master Volume: 1] [Music Volume: 0.5] [Effects Volume: 0.8] [Scanlines: on]", Screen());

        // Two LeftArrow presses take master volume from 1 to 0.8, and the click turns scanlines
        // off. Apply saves the settings and closes the window.
        Run("click Master Volume", "key LeftArrow", "key LeftArrow", "click Scanlines", "click Apply");
        Assert.DoesNotContain("Master Volume", Screen());
        var saved = AppManager.Instance.LoadOptionsData();
        Assert.Equal(0.8f, saved.masterVolume, 3);
        Assert.False(saved.useScanlines);

        // Cancel and Escape both close the window without saving the change to effects volume.
        Run("click Options", "click Effects Volume", "key LeftArrow", "click Cancel");
        Assert.Equal(0.8f, AppManager.Instance.LoadOptionsData().effectsVolume, 3);
        Run("click Options", "click Effects Volume", "key LeftArrow", "key Escape");
        Assert.DoesNotContain("Effects Volume", Screen());
        Run("click Options");
        Assert.Contains("[Master Volume: 0.8] [Music Volume: 0.5] [Effects Volume: 0.8] [Scanlines: off]", Screen());

        // After a restart the saved scanlines setting reaches the level camera, whose arcade
        // filter stays off.
        Host.Start();
        StartLevel("Tutorial_1");
        Assert.False(Camera.main.GetComponent<CameraFilterPack_TV_ARCADE_3>().enabled);
    }

    [Fact]
    public void ResetsAskFirstAndEscapeClosesOnlyTheQuestion()
    {
        SaveGameManager.Data.completedLevels.Add("metal");
        SaveGameManager.Data.seenTutorials.Add("begin_game");
        // This is saved before the menu opens, so the window shows 0.2.
        AppManager.Instance.SaveOptionsData(new OptionsData { masterVolume = 0.2f });
        Run("wait 4", "click Options", "click Reset To Defaults");
        Assert.Contains("Confirmation Title: Reset to defaults?", Screen());
        // Escape closes only the question; the options window stays open, as the still-shown
        // volume proves.
        Run("key Escape");
        Assert.DoesNotContain("Confirmation Title", Screen());
        Assert.Contains("[Master Volume: 0.2]", Screen());
        Run("click Reset To Defaults", "click Yes");
        Assert.Contains("[Master Volume: 1]", Screen());
        Assert.Equal(1f, AppManager.Instance.LoadOptionsData().masterVolume);

        Run("click Reset Tutorials", "click No");
        Assert.Contains("begin_game", SaveGameManager.Data.seenTutorials);
        // Resetting tutorials clears only the seen tutorials; completed levels stay until Reset
        // Save.
        Run("click Reset Tutorials", "click Yes");
        Assert.Empty(SaveGameManager.Data.seenTutorials);
        Assert.Contains("metal", SaveGameManager.Data.completedLevels);
        Run("click Reset Save", "click Yes");
        Assert.Empty(SaveGameManager.Data.completedLevels);

        // The cleared save is still empty after a restart.
        Host.Start();
        Assert.Empty(SaveGameManager.Data.completedLevels);
    }

    [Fact]
    public void LevelMenuMarksCompletedLevelsAndGoesBack()
    {
        SaveGameManager.Data.completedLevels.Add("metal");
        Run("wait 4", "click Play");
        string screen = Screen();
        // Completed levels are marked green. Back and Escape both leave the list.
        Assert.Contains("[metal: Metal (green)]", screen);
        Assert.Contains("[waste: Waste]", screen);
        Assert.Contains("[main_level: Main Level]", screen);
        Run("click Back");
        Assert.DoesNotContain("[metal", Screen());
        Run("click Play", "key Escape");
        Assert.DoesNotContain("[metal", Screen());
    }
}
