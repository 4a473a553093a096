/*
 * Plays levels through the same typed commands a user would give and checks the board, the bank,
 * the timer and the saved data. The main level opens paused behind an intro video and then a perk
 * choice. StartMainLevel skips the video and picks a perk so the clock runs. Several tests call
 * Host.Start partway through to show what a restart keeps, since the save folder stays the same
 * within a test. The last test builds small MagicaVoxel files by hand to check tile meshes.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class PlayTests : GameTest
{
    static void StartMainLevel(int perk = 1)
    {
        StartLevel("main_level");
        Run("click Skip Video", "wait 1", "click Perk " + perk, "wait 1");
    }

    [Fact]
    public void LevelStartsWithItsMapShopGoalResourcesCameraVideoAndPerks()
    {
        StartLevel("main_level");
        string screen = Screen();
        Assert.Contains("Goal: Grow your city", screen);
        Assert.Contains("[Utilities] [Housing] [Production] [Digs] [Parks]", screen);
        Assert.DoesNotContain("Perk 1", screen);
        Assert.Contains("[Skip Video: Skip]", screen);
        Assert.Contains("board:\n[Grass][Shrubland][Grass][Grass][Ruins][Ruins][Grass][River]", screen);
        Assert.Equal(0f, Time.timeScale);
        Assert.Equal(20, Bank(ResourceType.Wood));
        Assert.Equal(new Vector3(140, 500, 100), Camera.main.transform.position);
        // Six seconds pass although timeScale is 0. The video player counts unscaled time, so the
        // video ends and the perks appear.
        screen = Run("wait 6", "screen");
        Assert.DoesNotContain("Skip Video", screen);
        Assert.Contains("[Perk 1: Start with 100 more plastics]", screen);
        Assert.Contains("Timer: Time Left: 20:00", screen);
        Assert.Equal(0f, Time.timeScale);

        Host.Start();
        // Tutorial levels show no video or perks, run at normal speed and start with their own 4
        // wood.
        StartLevel("Tutorial_1");
        screen = Run("click Production", "screen");
        Assert.Contains("[Info] [ShopTile: Farm] [Utilities] [Production] [Tips", screen);
        Assert.DoesNotContain("Perk 1", screen);
        Assert.Equal(1f, Time.timeScale);
        Assert.Equal(4, Bank(ResourceType.Wood));

        Host.Start();
        Run("wait 4", "click Play");
        // The level text is swapped after the menu has loaded it and before the level starts; each
        // row is a line of bracketed tile names.
        LevelManager.Instance.GetLevel("Tutorial_1").levelData = new TextAsset("[Grass][Farm][Grass]\n[Trail]\n[Grass][Nowhere][Trail]\n");
        Run("click Tutorial_1", "wait 1");
        // In the expected board, the one-tile row and the unknown tile name both come out as
        // Grass.
        Assert.Contains("board:\n[Grass][Farm][Grass]\n[Grass][Grass][Grass]\n[Grass][Grass][Trail]", Screen());
    }

    [Fact]
    public void TilesGenerateConvertAndPassResourcesAndBankedOnesReachThePlayer()
    {
        // Two Logging Sites sit on either side of the tile at 1,3. After seven seconds their wood
        // has left them and reached the bank, and the middle tile has gained occupants and some
        // efficiency.
        StartLevel("Tutorial_3");
        Place("Production", "Logging Site", 0, 3);
        Place("Production", "Logging Site", 2, 3);
        Run("wait 7");
        Assert.True(Bank(ResourceType.Wood) >= 3);
        Assert.Equal(0, TileAt(0, 3).held[ResourceType.Wood]);
        Assert.True(TileAt(1, 3).held[ResourceType.Occupants] > 0);
        Assert.True(TileAt(1, 3).LongTermEfficiency.Average() > 0);
    }

    [Fact]
    public void BuyingATileShowsWhyNotPlacesItAndPays()
    {
        StartMainLevel();
        Run("click Housing");
        // Highrise is drawn tinted, and pointing it at 3,2 reports that 5 Metals are missing.
        Assert.Contains("[ShopTile: Highrise (tinted)] [ShopTile: Apartments] [ShopTile: Encampment]", Screen());
        Assert.Contains("To Buy: You need 5 more Metals", Run("click Highrise", "tile 3 2", "screen"));
        Assert.Contains("To Buy: You can only place this next to a human-made structure.", Run("click Encampment", "tile 0 0", "screen"));
        // A refused click places nothing but unlocks the place_adjacent tutorial.
        Run("lmb");
        Assert.Equal("Grass", TileAt(0, 0).tileName);
        Assert.Contains("place_adjacent", SaveGameManager.Data.unlockedTutorials);

        Assert.Contains("To Buy: Buy Encampment", Run("tile 1 4", "screen"));
        Run("lmb");
        Assert.Equal("Encampment", TileAt(1, 4).tileName);
        Assert.Equal(17, Bank(ResourceType.Wood));
        Assert.Contains("place_logging_site", SaveGameManager.Data.unlockedTutorials);

        // The right click closes the shop. C, with the pointer still on the Encampment, selects it
        // again; C over 2,2 leaves that selection as it was.
        Run("rmb");
        Assert.DoesNotContain("ShopTile", Screen());
        Run("key C");
        Assert.Equal("Encampment", TileShopUI.Instance.CurrentTile.tileName);
        Run("tile 2 2", "key C");
        Assert.Equal("Encampment", TileShopUI.Instance.CurrentTile.tileName);
    }

    [Fact]
    public void TileInfoScreenSellsWithRefundAndRefusesDigsAndNaturalTiles()
    {
        StartMainLevel();
        // The dig is bought to test a refused sale later. The right click ends buying, so the left
        // click on 0,4 opens that tile's info screen.
        Place("Production", "Logging Site", 0, 4);
        Place("Digs", "Metals Dig", 5, 4);
        Run("rmb", "tile 0 4", "lmb");
        string screen = Run("hover Sell", "screen");
        Assert.Contains("Tile Name: Logging Site", screen);
        Assert.Contains("Sell Tooltip: Destroy the tile.", screen);
        Run("click Sell");
        Assert.Equal("Grass", TileAt(0, 4).tileName);
        Assert.DoesNotContain("\nTile Name", Screen());

        // Digs and natural tiles show why they can't be sold, and their Sell button does nothing.
        Assert.Contains("Sell Tooltip: You cannot destroy digs.", Run("tile 5 4", "lmb", "hover Sell", "screen"));
        Assert.Contains("[Sell (off)]", Screen());
        Run("click Close Tile Info");
        Assert.Contains("Sell Tooltip: You cannot destroy this tile.", Run("tile 0 0", "lmb", "hover Sell", "screen"));
        Run("click Sell");
        Assert.Equal("Grass", TileAt(0, 0).tileName);

        Host.Start();
        // In this level the park's plastics are refunded on sale, so the bank goes from 0 to 5.
        StartLevel("parksandrecreation");
        Place("Parks", "Magnificent Park", 2, 3);
        Assert.Equal(0, Bank(ResourceType.Plastics));
        Assert.Contains("Sell Tooltip: Destroy the tile and regain 5 plastics.", Run("rmb", "tile 2 3", "lmb", "hover Sell", "screen"));
        Assert.Contains("Message Text: You receive 5 plastics.", Run("click Sell", "screen"));
        Assert.Equal(5, Bank(ResourceType.Plastics));
        Assert.Equal("Grass", TileAt(2, 3).tileName);
    }

    [Fact]
    public void HoverPanelShowsTheTileUnderThePointer()
    {
        // Pointing at 2,2 fills the mini panel with that home's resources as held/limit; hovering
        // a UI button hides the panel.
        StartMainLevel();
        string screen = Run("tile 2 2", "screen");
        Assert.Contains("Mini Tile Name: Filthy Apartments", screen);
        Assert.Contains("Mini Status: Status: Normal", screen);
        Assert.Contains("Resource Name: Occupants", screen);
        Assert.Contains("Resource Amount: 6/6", screen);
        Assert.Contains("Resource Name: Waste", screen);
        Assert.Contains("Resource Amount: 5/5", screen);
        Run("hover Info");
        Assert.DoesNotContain("Mini Tile Name", Screen());
    }

    [Fact]
    public void GraphOverlaysShowAndHideTheBars()
    {
        // The Food overlay draws a percentage on the tiles, checked here on Apartments. Clicking
        // it again turns overlays off, and each overlay unlocks its own tutorial.
        StartLevel("Tutorial_1");
        Assert.Contains("[Overlay Food: Toggle Food Graph]", Run("hover Overlay Food", "screen"));
        Run("click Overlay Food");
        Assert.Equal(UIController.TileOverlayMode.Resource, UIController.Instance.OverlayMode);
        Assert.Contains("\n[Trail][Trail][Apartments 0%", Screen());
        Assert.Contains("about_graphs", SaveGameManager.Data.unlockedTutorials);

        Run("click Overlay Food");
        Assert.Equal(UIController.TileOverlayMode.Off, UIController.Instance.OverlayMode);
        Assert.DoesNotContain("[Apartments 0%", Screen());

        Run("click Overlay CurrentEfficiency");
        Assert.Contains("[Apartments 0%", Screen());
        Assert.Contains("about_efficiency", SaveGameManager.Data.unlockedTutorials);
        Run("click Overlay Off");
        Assert.DoesNotContain("[Apartments 0%", Screen());
    }

    [Fact]
    public void PropagationKeyTurnsTheTileAndItsArrow()
    {
        StartMainLevel();
        Place("Production", "Farm", 3, 4);
        // R turns the tile under the pointer through North, East, South and West, then back to
        // None. The board text shows the direction after the tile name.
        Run("rmb", "tile 3 4", "key R");
        var farm = TileAt(3, 4);
        Assert.Equal(Direction.North, farm.propagationDirection);
        Assert.Contains("[Farm North", Screen());
        Assert.Contains("[Farm East", Run("key R", "screen"));
        Assert.Contains("[Farm South", Run("key R", "screen"));
        Assert.Contains("[Farm West", Run("key R", "screen"));
        Run("key R");
        Assert.Equal(Direction.None, farm.propagationDirection);
        // With no direction set, only optional ! marks may follow the name.
        Assert.Matches(@"\[Farm( !\w+)*\]", Screen());
        Run("tile 0 0", "key R");
        Assert.Equal(Direction.None, TileAt(0, 0).propagationDirection);
    }

    [Fact]
    public void SpeedPauseQuitHideAndInfo()
    {
        StartLevel("Tutorial_1");
        Run("click Speed 4x");
        Assert.Equal(4f, Time.timeScale);
        Assert.Contains("[Speed 1x (dark)] [Speed 2x (dark)] [Speed 4x: Speed] [Speed 8x (dark)]", Screen());

        // Escape pauses at timeScale 0, and a speed click while paused keeps it at 0. A second
        // Escape resumes at 1.
        Assert.Contains("Quit Text: Paused", Run("key Escape", "screen"));
        Assert.Equal(0f, Time.timeScale);
        Run("click Speed 2x");
        Assert.Equal(0f, Time.timeScale);
        Run("key Escape");
        Assert.DoesNotContain("Quit Text", Screen());
        Assert.Equal(1f, Time.timeScale);

        // With the shop open, Escape closes the shop and doesn't pause.
        Run("click Production", "key Escape");
        Assert.DoesNotContain("ShopTile", Screen());
        Assert.DoesNotContain("Quit Text", Screen());

        // H hides the HUD, including the goal line, and a second H shows it again.
        Run("tile 0 0", "key H");
        Assert.DoesNotContain("Goal:", Screen());
        Run("key H");
        Assert.Contains("Goal:", Screen());

        Assert.Contains("Info Text: Tiles make", Run("click Info", "screen"));
        Assert.True(GameInput.Instance.GuiActive);
        Run("click Close Info");
        Assert.DoesNotContain("Info Text", Screen());

        Run("click Pause", "click Resume");
        Assert.DoesNotContain("Quit Text", Screen());
        Run("click Pause", "click Quit To Menu", "wait 0.1");
        Assert.Contains("[Play] [How To Play] [Options] [Exit]", Screen());
        Assert.Equal(1f, Time.timeScale);
    }

    [Fact]
    public void MainLevelCountsDownScoresAndEndsOnTheGameOverScreen()
    {
        // A stored best of 2 lets any real score beat it.
        SaveGameManager.Data.metricsScores["POINTS"] = 2;
        StartMainLevel();
        Assert.Contains("Timer: Time Left: 19:5", Screen());
        Place("Parks", "Tiny Park", 2, 4);
        Place("Housing", "Apartments", 3, 2);
        // The timer moves from 19:5x to 18:5x, past the 19:00 message, so eight waited seconds at
        // 8x gave about one game minute.
        Run("click Speed 8x", "wait 8");
        string screen = Screen();
        Assert.Contains("Message Text: Time remaining: 19:00", screen);
        Assert.Contains("Timer: Time Left: 18:5", screen);
        Assert.Contains("Score: Score: " + Bank(ResourceType.Score), screen);
        Assert.True(Bank(ResourceType.Score) >= 20);
        Assert.True(UIController.Instance.lastEnvironment > 0);
        Assert.True(UIController.Instance.lastPopulation > 0);
        Assert.Contains("[Population: " + UIController.Instance.lastPopulation + "]", screen);
        Run("click Environment");
        Assert.Contains("about_environment", SaveGameManager.Data.unlockedTutorials);

        // At 8x the waits add up to 78 seconds, about 624 game seconds, which is past the halfway
        // point of 20 minutes. Sixty-seven more make 1160, leaving the last 40 with the tick-tock
        // playing; ten more end the level.
        Run("click Speed 8x", "wait 70");
        Assert.Contains("halfway_point", SaveGameManager.Data.unlockedTutorials);
        Run("wait 67");
        Assert.Contains("Timer: Time Left: ", Screen());
        Assert.True(UIController.Instance.tickTockAudio.isPlaying);
        Run("wait 10");
        screen = Screen();
        Assert.True(GameManager.Instance.IsGameOver);
        Assert.Contains("Final Score: " + Bank(ResourceType.Score).ToString("N0"), screen);
        // The score replaces the stored best, but the main level isn't marked completed.
        Assert.Contains("High Score: NEW HIGH SCORE!", screen);
        Assert.Equal(Bank(ResourceType.Score), SaveGameManager.Data.metricsScores["POINTS"]);
        Assert.DoesNotContain("main_level", SaveGameManager.Data.completedLevels);

        // Done returns to the menu, which shows the new best score.
        Run("click Done", "wait 0.1");
        Assert.Contains("High Score: " + Bank(ResourceType.Score).ToString("N0"), Screen());
    }

    [Theory]
    [InlineData(1)]
    [InlineData(2)]
    [InlineData(3)]
    [InlineData(4)]
    [InlineData(5)]
    public void EachPerkChangesTheGameAndClosesTheWindow(int perk)
    {
        // Each perk closes the window and starts time; the switch checks one effect per perk.
        StartMainLevel(perk);
        Assert.DoesNotContain("Perk 1", Screen());
        Assert.Equal(1f, Time.timeScale);
        var tiles = GameManager.Instance.allTiles;
        // Perk 2 makes parks cheaper, and perk 3 gives the Logging Site a one-second tick. Perk 4
        // makes the Trail free, so the 20 wood stays. Perk 5 makes the Encampment produce work
        // without waste.
        switch (perk)
        {
            case 1:
                Assert.Equal(100, Bank(ResourceType.Plastics));
                break;
            case 2:
                Assert.Equal(1, tiles["Tiny Park"].costAmounts[(int)ResourceType.Wood]);
                Assert.Equal(3, tiles["Medium Park"].costAmounts[(int)ResourceType.Stone]);
                break;
            case 3:
                Place("Production", "Logging Site", 0, 4);
                Run("wait 1");
                Assert.Equal(1f, TileAt(0, 4).tickPeriod);
                break;
            case 4:
                Place("Utilities", "Trail", 0, 4);
                Assert.Equal(20, Bank(ResourceType.Wood));
                break;
            case 5:
                Place("Housing", "Encampment", 1, 4);
                Run("wait 6");
                Assert.True(TileAt(1, 4).held[ResourceType.Work] > 0);
                Assert.Equal(0, TileAt(1, 4).held[ResourceType.Waste]);
                break;
        }
        // After a restart with perk 1, the Tiny Park costs its 2 wood again, so perk 2's cheaper
        // parks don't outlive the level.
        Host.Start();
        StartMainLevel(1);
        Assert.Equal(2, GameManager.Instance.allTiles["Tiny Park"].costAmounts[(int)ResourceType.Wood]);
    }

    [Fact]
    public void TutorialsUnlockShowInTheWindowAndStaySeen()
    {
        StartLevel("Tutorial_1");
        // Starting a level unlocks begin_game. Opening the Tips window shows it, marks it seen and
        // empties the unlocked list.
        Assert.Contains("begin_game", SaveGameManager.Data.unlockedTutorials);
        string screen = Screen();
        Assert.Contains("[Tips Button: Tips", screen);

        screen = Run("click Tips Button", "screen");
        Assert.Contains("Tutorial Title: " + TutorialsManager.Instance.GetTutorial("begin_game").title, screen);
        Assert.DoesNotContain("Tips Button", screen);
        Assert.Equal(19, screen.Split(" (off)]").Length - 1);
        Assert.Contains("begin_game", SaveGameManager.Data.seenTutorials);
        Assert.Empty(SaveGameManager.Data.unlockedTutorials);

        // A tutorial unlocked later is the one shown when the window opens again.
        Run("click Close Tutorials", "click Overlay Food", "click Tips Button");
        Assert.Contains("Tutorial Title: " + TutorialsManager.Instance.GetTutorial("about_graphs").title, Screen());

        Host.Start();
        StartLevel("Tutorial_1");
        // After a restart, seen tutorials stay seen and the Tips button shows its plain label.
        Assert.Empty(SaveGameManager.Data.unlockedTutorials);
        Assert.Contains("about_graphs", SaveGameManager.Data.seenTutorials);
        Assert.Contains("[Tips Button: Tips]", Screen());
    }

    [Fact]
    public void FinishingALevelIsSavedAndASecondLevelPlays()
    {
        StartLevel("Tutorial_1");
        // One Farm meets Tutorial_1's goal within a second and pauses the game on the alert.
        Place("Production", "Farm", 2, 1);
        Run("wait 1");
        Assert.Contains("Alert Text: You have completed the challenge!", Screen());
        Assert.Equal(0f, Time.timeScale);
        Run("click Continue", "wait 0.1", "click Play");
        Assert.Contains("[Tutorial_1: Tutorial 1: Food (green)]", Screen());

        Run("click Tutorial_11", "wait 0.1");
        Assert.Equal(1f, Time.timeScale);
        Place("Parks", "Tiny Park", 2, 3);
        Run("wait 4");
        Assert.True(Bank(ResourceType.Score) > 0);

        Host.Start();
        Run("wait 4", "click Play");
        Assert.Contains("[Tutorial_1: Tutorial 1: Food (green)]", Screen());
    }

    [Fact]
    public void SoundEffectsPlayAtTheSavedVolumes()
    {
        // Effects play at master volume times effects volume: 0.5 × 0.5 = 0.25.
        AppManager.Instance.SaveOptionsData(new OptionsData { masterVolume = 0.5f, effectsVolume = 0.5f });
        StartLevel("Tutorial_1");
        Run("click Overlay Food");
        var source = AudioManager.Instance.effectsSource;
        Assert.Equal("resource_view_select", source.clip.name);
        Assert.Equal(0.25f, source.volume);
        Assert.True(source.isPlaying);

        // While paused, the overlay click still plays its sound, and the shop category has its own
        // sound. The tick-tock also follows the saved volumes.
        Run("key Escape", "click Overlay Food");
        Assert.Equal("resource_view_select", source.clip.name);
        Run("click Production");
        Assert.Equal("buy_category_select", source.clip.name);
        Assert.Equal(0.25f, UIController.Instance.tickTockAudio.volume);

        Host.Start();
        Run("wait 4", "click Options");
        // On the menu, the button click sound uses the same volume.
        Assert.Equal("click", AudioManager.Instance.effectsSource.clip.name);
        Assert.Equal(0.25f, AudioManager.Instance.effectsSource.volume);
    }

    [Fact]
    public void DevelopmentBuildLoadsTileModelsFromVoxFiles()
    {
        // The files go next to the program, which every test shares, so the finally block removes
        // them.
        string folder = Path.Combine(Application.dataPath, "Vox");
        Directory.CreateDirectory(folder);
        string file = Path.Combine(folder, "Farm.vox");
        string large = Path.Combine(folder, "Trail.vox");
        try
        {
            // A 3 × 2 × 1 model with two voxels, at 0,0,0 and 2,1,0, that don't touch.
            File.WriteAllBytes(file, Vox(3, 2, 1, 0, 0, 0, 2, 1, 0));
            var checkerboard = new System.Collections.Generic.List<byte>();
            // Of the 32 × 32 × 8 cells, those whose coordinates have an even sum become voxels:
            // 4096 of them, no two sharing a face.
            for (int i = 0; i < 32 * 32 * 8; i++)
            {
                if ((i % 32 + i / 32 % 32 + i / 1024) % 2 == 0) checkerboard.AddRange(new[] { (byte)(i % 32), (byte)(i / 32 % 32), (byte)(i / 1024) });
            }
            File.WriteAllBytes(large, Vox(32, 32, 8, checkerboard.ToArray()));
            StartLevel("Tutorial_1");
            Place("Production", "Farm", 2, 1);
            var mesh = TileAt(2, 1).tileMesh;
            // The bounds come out as 3,1,2, so the file's third axis becomes the mesh's second.
            // Two separate voxels give 6 faces of 4 vertices each.
            Assert.Equal(new Vector3(3, 1, 2), mesh.bounds.size);
            Assert.Equal(6 * 4 * 2, mesh.vertices.Length);
            Assert.Equal(36, TileAt(2, 2).tileMesh.bounds.size.x);
            // The 4096 checkerboard voxels each have all six four-vertex faces exposed.
            Assert.Equal(4096 * 6 * 4, TileAt(0, 2).tileMesh.vertices.Length);
        }
        finally
        {
            File.Delete(file);
            File.Delete(large);
        }
    }

    // A MagicaVoxel file of an x * y * z model with the voxels at the given x, y, z triples.
    static byte[] Vox(int x, int y, int z, params byte[] voxels)
    {
        // The file is the 'VOX ' header and version 150, then a MAIN chunk whose children are SIZE
        // and XYZI. Each chunk holds its id, its content length, its children length, then the
        // content; each voxel is x, y, z and colour index 1.
        var body = new MemoryStream();
        var w = new BinaryWriter(body);
        w.Write("SIZE".ToCharArray()); w.Write(12); w.Write(0); w.Write(x); w.Write(y); w.Write(z);
        // The content is the 4-byte count plus 4 bytes per voxel; for the small model, 2 voxels
        // give 12.
        w.Write("XYZI".ToCharArray()); w.Write(4 + voxels.Length / 3 * 4); w.Write(0); w.Write(voxels.Length / 3);
        for (int i = 0; i < voxels.Length; i += 3) w.Write(new byte[] { voxels[i], voxels[i + 1], voxels[i + 2], 1 });
        var file = new MemoryStream();
        var f = new BinaryWriter(file);
        f.Write("VOX ".ToCharArray()); f.Write(150);
        // MAIN's own content is empty; its children length is the whole body.
        f.Write("MAIN".ToCharArray()); f.Write(0); f.Write((int)body.Length); f.Write(body.ToArray());
        return file.ToArray();
    }
}
