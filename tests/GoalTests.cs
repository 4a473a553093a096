/*
 * Plays each small level from its start to its goal. A fixed list of tile purchases is followed by
 * a wait, after which the level must be recorded as completed, the game must be over and the
 * challenge alert must show. Before the moves, the test checks that nothing is completed yet, so a
 * goal met by waiting alone fails. One more test checks how occupants carry over when a home is
 * replaced.
 */
using UnityEngine;
using Xunit;

public class GoalTests : GameTest
{
    const string Challenge = "Alert Text: You have completed the challenge!";

    static void NotCompleted()
    {
        Assert.Empty(SaveGameManager.Data.completedLevels);
        Assert.False(GameManager.Instance.IsGameOver);
        Assert.DoesNotContain(Challenge, Screen());
    }

    // moves: "Category,Tile,x,y;..."; seconds: the latest the goal may be met after them.
    static void PlayToGoal(string level, string moves, float seconds)
    {
        StartLevel(level);
        Run("wait 5");
        NotCompleted();
        // Each move is Category,Tile,x,y. A right click after each one ends that placement before
        // the next.
        foreach (var move in moves.Split(';'))
        {
            var m = move.Split(',');
            Place(m[0], m[1], int.Parse(m[2]), int.Parse(m[3]));
            Run("rmb");
        }
        Run("wait " + seconds);
        // The list must hold exactly one entry: only this level may be recorded.
        Assert.Equal(new[] { level }, SaveGameManager.Data.completedLevels);
        Assert.True(GameManager.Instance.IsGameOver);
        Assert.Contains(Challenge, Screen());
    }

    [Theory]
    [InlineData("Tutorial_1", "Production,Farm,2,3", 2)]
    [InlineData("Tutorial_2", "Production,Farm,2,3;Production,Farm,1,1;Production,Farm,3,4", 25)]
    [InlineData("feedthepeople", "Production,Farm,2,3;Production,Farm,5,1", 25)]
    public void FeedingTheApartments(string level, string moves, float seconds) => PlayToGoal(level, moves, seconds);

    [Theory]
    [InlineData("Tutorial_3", "Production,Logging Site,0,3;Production,Logging Site,2,3", 20)]
    [InlineData("Tutorial_4", "Housing,Encampment,1,3", 13)]
    [InlineData("Tutorial_6", "Digs,Metals Dig,0,3;Digs,Plastics Dig,2,3;Digs,Stone Dig,4,3", 25)]
    [InlineData("Tutorial_7", "Digs,Metals Dig,0,3;Digs,Plastics Dig,2,3", 25)]
    [InlineData("Tutorial_8", "Housing,Encampment,1,3;Digs,Metals Dig,0,3;Digs,Plastics Dig,2,3;Utilities,Landfill,1,2", 35)]
    [InlineData("metal", "Housing,Encampment,1,3;Digs,Metals Dig,2,3;Utilities,Landfill,0,3", 28)]
    [InlineData("ruins", "Housing,Encampment,2,3;Housing,Encampment,4,3;Digs,Metals Dig,1,3;Digs,Plastics Dig,3,3;Digs,Metals Dig,5,3;Utilities,Landfill,2,2;Utilities,Landfill,4,2", 50)]
    [InlineData("Tutorial_11", "Parks,Medium Park,2,3;Parks,Tiny Park,3,3", 10)]
    [InlineData("parksandrecreation", "Parks,Magnificent Park,2,3;Parks,Medium Park,3,3;Parks,Tiny Park,1,3;Parks,Tiny Park,4,3;Parks,Tiny Park,2,1", 23)]
    public void BankingEnough(string level, string moves, float seconds) => PlayToGoal(level, moves, seconds);

    [Theory]
    [InlineData("Tutorial_5", "Utilities,Landfill,1,1", 13)]
    [InlineData("waste", "Utilities,Landfill,2,3;Utilities,Landfill,1,1", 13)]
    public void ClearingTheWaste(string level, string moves, float seconds) => PlayToGoal(level, moves, seconds);

    [Theory]
    [InlineData("Tutorial_9", "Utilities,Transmitter,1,2", 25)]
    [InlineData("Tutorial_10", "Utilities,Transmitter,1,3;Production,Water Turbine,0,3", 11)]
    [InlineData("energy", "Utilities,Transmitter,1,3;Production,Water Turbine,0,3;Housing,Highrise,3,3", 5)]
    public void PoweringTheHighrises(string level, string moves, float seconds) => PlayToGoal(level, moves, seconds);

    /// <summary>
    /// Skips the intro video and takes the first perk, so the level's clock runs.
    /// </summary>
    static void StartMainLevel()
    {
        StartLevel("main_level");
        Run("click Skip Video", "wait 1", "click Perk 1", "wait 1");
    }

    [Fact]
    public void ReplacingAHomeKeepsItsOccupantsUpToTheNewLimit()
    {
        // The main level's home at 2,2 starts with 6 occupants. Replaced by Apartments it keeps
        // only 4, the new home's limit, while a new Apartments at 3,2 starts with none.
        StartMainLevel();
        Assert.Equal(6, TileAt(2, 2).held[ResourceType.Occupants]);
        Place("Housing", "Apartments", 2, 2);
        Assert.Equal("Apartments", TileAt(2, 2).tileName);
        Assert.Equal(4, TileAt(2, 2).held[ResourceType.Occupants]);
        Run("rmb");
        Place("Housing", "Apartments", 3, 2);
        Assert.Equal(0, TileAt(3, 2).held[ResourceType.Occupants]);
        // The level starts with 20 wood, so the two Apartments took 12 between them.
        Assert.Equal(8, Bank(ResourceType.Wood));
    }
}
