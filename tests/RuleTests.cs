/*
 * xUnit tests that drive the game through script commands inherited from GameTest, such as Run,
 * StartLevel, Place, TileAt, Bank and Screen, and then check tile state, bank totals, status text
 * and on-screen text. Each test loads a level, places tiles and advances game time with "wait"
 * commands before asserting one game rule. WaitFor polls a condition in small waits until it holds
 * or a time budget runs out.
 */
using System;
using System.Linq;
using Xunit;

public class RuleTests : GameTest
{
    /// <summary>
    /// Loads main_level, skips the intro video, picks perk 4 and waits briefly. Several tests start
    /// from this shared state.
    /// </summary>
    static void StartMain()
    {
        StartLevel("main_level");
        Run("click Skip Video", "wait 1", "click Perk 4", "wait 0.1");
    }

    /// <summary>
    /// Advances game time in 0.25-step waits while the condition is false and the budget is not
    /// spent. It then returns a final check, so a condition met on the last step still passes. For
    /// example, seconds 8 allows at most 32 steps.
    /// </summary>
    static bool WaitFor(Func<bool> done, float seconds)
    {
        for (float t = 0; t < seconds && !done(); t += 0.25f)
        {
            Run("wait 0.25");
        }
        return done();
    }

    /// <summary>
    /// Reads how much of one resource the tile at (x,y) holds.
    /// </summary>
    static int Held(int x, int y, ResourceType type) => TileAt(x, y).held[type];

    [Fact]
    public void UnrestDestroysATileAtItsLimitAndLeavesTheDefaultTile()
    {
        StartMain();
        // Runs at 8x until the Filthy Apartments at (2,2) hold between 50 and 60 unrest, just
        // below the point where they are destroyed.
        Run("click Speed 8x", "wait 14.5");
        Assert.Equal("Filthy Apartments", TileAt(2, 2).tileName);
        Assert.InRange(Held(2, 2, ResourceType.Unrest), 50, 60);

        // Drops back to 1x so the polled destruction message is not missed between checks.
        Run("click Speed 1x");
        Assert.True(WaitFor(() => Screen().Contains("Unrest destroys Filthy Apartments"), 8));
        Run("wait 2");
        Assert.Equal("Grass", TileAt(2, 2).tileName);
        // The destroyed building's name must also disappear from the per-name tile counts.
        Assert.False(GameManager.Instance.numOfEachTile.ContainsKey("Filthy Apartments"));
    }

    [Fact]
    public void AConverterFullOfWasteStopsUntilALandfillTakesIt()
    {
        StartMain();
        Place("Housing", "Encampment", 1, 4);
        Place("Production", "Logging Site", 0, 4);
        Place("Production", "Logging Site", 2, 4);
        // An Encampment between two Logging Sites fills with waste until its status reports too
        // much waste, with 5 waste held.
        Assert.True(WaitFor(() => TileAt(1, 4).statusText == "Too much waste.", 20));
        Assert.Equal(5, Held(1, 4, ResourceType.Waste));
        Assert.Contains("[Encampment !Waste]", Screen());
        Assert.Contains("place_landfill", SaveGameManager.Data.unlockedTutorials);
        // Once all three tiles hold no Work, the wood bank must stay flat over six more waits,
        // which shows production has stopped.
        Assert.True(WaitFor(() => Held(0, 4, ResourceType.Work) + Held(1, 4, ResourceType.Work) + Held(2, 4, ResourceType.Work) == 0, 10));
        int wood = Bank(ResourceType.Wood);
        Run("wait 6");
        Assert.Equal(wood, Bank(ResourceType.Wood));

        // A Landfill placed next to the Encampment takes its waste, so the block clears and wood
        // rises again by at least 2.
        Place("Utilities", "Landfill", 1, 3);
        wood = Bank(ResourceType.Wood);
        Run("wait 8");
        Assert.NotEqual("Too much waste.", TileAt(1, 4).statusText);
        Assert.True(Held(1, 3, ResourceType.Waste) >= 3);
        Assert.True(Bank(ResourceType.Wood) >= wood + 2);
    }

    [Fact]
    public void FilthyApartmentsBecomeApartmentsOnceTheirWasteIsGoneWithAMessageThatFades()
    {
        StartMain();
        Place("Utilities", "Landfill", 1, 2);
        Run("wait 6");
        Assert.Equal("Filthy Apartments", TileAt(2, 2).tileName);
        // A Landfill at (1,2) draws waste off the apartments at (2,2). Their name changes once the
        // waste reaches zero.
        Assert.InRange(Held(2, 2, ResourceType.Waste), 1, 4);
        Assert.True(WaitFor(() => TileAt(2, 2).tileName == "Apartments", 8));
        Assert.Equal(4, Held(2, 2, ResourceType.Occupants));
        Assert.Equal(5, Held(1, 2, ResourceType.Waste));
        Assert.Contains("Message Text: Filthy Apartments has become Apartments", Screen());
        // The change message shows on screen, and four waits later it is gone.
        Run("wait 4");
        Assert.DoesNotContain("Message Text", Screen());
    }

    [Fact]
    public void ADigBanksItsOreUntilEmptyThenBecomesGrass()
    {
        StartLevel("Tutorial_7");
        Place("Digs", "Metals Dig", 0, 3);
        Run("click Speed 8x", "wait 2");
        int banked = Bank(ResourceType.Metals);
        Assert.True(banked > 0);
        // The dig's ore is only moved, never lost: the banked amount plus the ore still held on
        // the dig always totals 25.
        Assert.Equal(25, banked + Held(0, 3, ResourceType.Metals));

        Assert.True(WaitFor(() => TileAt(0, 3).tileName == "Grass", 10));
        Assert.Equal(25, Bank(ResourceType.Metals));
        Assert.Contains("dig_expended", SaveGameManager.Data.unlockedTutorials);
    }

    [Fact]
    public void AConversionWaitsForAllItsInputs()
    {
        StartLevel("Tutorial_9");
        Place("Utilities", "Transmitter", 1, 2);
        // After enough energy arrives, the highrises still lack food, so no conversion runs and
        // they make no Work or Waste.
        Assert.True(WaitFor(() => Held(3, 3, ResourceType.Energy) + Held(3, 1, ResourceType.Energy) >= 4, 10));
        foreach (Tile highrise in new[] { TileAt(3, 3), TileAt(3, 1) })
        {
            Assert.Equal("Insufficient Food for conversion", highrise.statusText);
            Assert.Equal(0, highrise.held[ResourceType.Work]);
            Assert.Equal(0, highrise.held[ResourceType.Waste]);
        }
    }

    [Fact]
    public void AmbianceSpreadsHalvingWithDistanceAndTheMagnificentParkNeedsTen()
    {
        StartLevel("parksandrecreation");
        Place("Parks", "Magnificent Park", 2, 3);
        Run("wait 4");
        // Ambiance halves with each step of distance. At (2,3) the park gives 8, then 4 at
        // distance 1, 2 at distance 2 and 1 at distance 3. The park needs 10, so it scores
        // nothing.
        Assert.Equal(new[] { 2, 4, 8, 4, 2, 1 }, Enumerable.Range(0, 6).Select(x => TileAt(x, 3).HeldAmbiance));
        Assert.Equal(new[] { 1, 2, 4, 8, 4 }, Enumerable.Range(0, 5).Select(y => TileAt(2, y).HeldAmbiance));
        Assert.Equal("Insufficient ambiance", TileAt(2, 3).statusText);
        Assert.Equal(0, Bank(ResourceType.Score));

        Place("Parks", "Medium Park", 3, 3);
        Run("wait 3.5");
        // The Medium Park at (3,3) adds 4 on its own tile, 2 at distance 1, 1 at distance 2 and 0
        // beyond, because halving drops fractions. That lifts (2,3) from 8 to 10, which clears its
        // status.
        Assert.Equal(new[] { 2, 5, 10, 8, 4, 2 }, Enumerable.Range(0, 6).Select(x => TileAt(x, 3).HeldAmbiance));
        Assert.Equal("", TileAt(2, 3).statusText);
        Assert.True(Bank(ResourceType.Score) >= 13);
    }

    [Fact]
    public void DigPollutionSpreadsFromInnerTilesAndFadesOnTheEdge()
    {
        StartLevel("Tutorial_6");
        Place("Digs", "Metals Dig", 0, 3);
        Place("Digs", "Stone Dig", 4, 3);
        // Tracks the highest pollution seen on the edge dig at (0,3) over 80 half-step waits.
        int edgeMax = 0;
        for (int i = 0; i < 80; i++)
        {
            Run("wait 0.5");
            edgeMax = Math.Max(edgeMax, TileAt(0, 3).HeldPollution);
        }
        Assert.True(edgeMax <= 1);
        Assert.InRange(TileAt(4, 3).HeldPollution, 1, 3);
        int spread = 0;
        foreach (Tile tile in GameManager.Instance.board)
        {
            // Adds up pollution only on tiles that produce none themselves, so any total above
            // zero must have spread to them.
            if (tile.conversionPollution == 0) spread += tile.HeldPollution;
        }
        Assert.True(spread > 0);
    }

    [Theory]
    [InlineData(1, true)]
    [InlineData(0, false)]
    public void ATransmitterReachesTilesWithinItsRadiusOnly(int y, bool reaches)
    {
        StartLevel("energy");
        if (y == 0) Place("Utilities", "Trail", 1, 1);
        Place("Utilities", "Transmitter", 1, y);
        Place("Production", "Water Turbine", 0, y);
        Place("Housing", "Highrise", 3, 3);
        // Stops when the highrise gets energy or when the Transmitter holds 6 energy it cannot
        // pass on. Two more waits then settle the result.
        Assert.True(WaitFor(() => Held(3, 3, ResourceType.Energy) > 0 || Held(1, y, ResourceType.Energy) == 6, 10));
        Run("wait 2");
        Assert.Equal(reaches, Held(3, 3, ResourceType.Energy) > 0);
    }

    [Fact]
    public void ThePropagationDirectionLimitsWhichNeighbourGetsResources()
    {
        StartMain();
        // Two R presses turn (2,2) to face East, away from the Landfill at (1,2), so its waste
        // stays at 5.
        Run("tile 2 2", "key R", "key R");
        Assert.Equal(Direction.East, TileAt(2, 2).propagationDirection);
        Place("Utilities", "Landfill", 1, 2);
        Run("wait 5");
        Assert.Equal(5, Held(2, 2, ResourceType.Waste));
        Assert.Equal(0, Held(1, 2, ResourceType.Waste));

        // Two more presses turn it to face West, and waste flows into the Landfill.
        Run("tile 2 2", "key R", "key R", "wait 5");
        Assert.Equal(Direction.West, TileAt(2, 2).propagationDirection);
        Assert.True(Held(1, 2, ResourceType.Waste) >= 2);
    }

    [Fact]
    public void BuildingNeedsItsBuildOnTileAndAManMadeNeighbourThatDoesNotBlockSight()
    {
        StartLevel("energy");
        // The river at (0,2) refuses a Transmitter, and grass at (2,3) refuses a Highrise.
        Assert.Contains("To Buy: Buy Transmitter", Run("click Utilities", "click Transmitter", "tile 3 4", "screen"));
        Assert.Contains("To Buy: You can only place", Run("tile 0 2", "lmb", "screen"));
        Assert.Equal("River", TileAt(0, 2).tileName);
        Run("click Housing", "click Highrise", "tile 2 3", "lmb");
        Assert.Equal("Grass", TileAt(2, 3).tileName);

        Place("Housing", "Highrise", 3, 3);
        // Once a Highrise stands at (3,3), a Transmitter at (3,4) is refused, and the wood bank is
        // left at 7.
        Assert.Contains("To Buy: You can only place", Run("click Utilities", "click Transmitter", "tile 3 4", "lmb", "screen"));
        Assert.Equal("Grass", TileAt(3, 4).tileName);
        Assert.Equal(7, Bank(ResourceType.Wood));
    }
}
