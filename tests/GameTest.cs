/*
 * Each test gets a new temporary save folder and points the game at it through the environment
 * variable that Application.persistentDataPath reads. It then restarts the host and plays the game
 * through typed commands. The helpers combine those commands to start a level or buy a tile, and
 * read the board and the player's bank directly.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test is a fresh start of the player, with its own save folder.
public abstract class GameTest : IDisposable
{
    protected readonly string dataPath = Path.Combine(Path.GetTempPath(), "tilecity-" + Guid.NewGuid());

    protected GameTest()
    {
        // Invariant culture keeps number text such as 12,345 and 0.8 the same on every machine.
        System.Globalization.CultureInfo.CurrentCulture = System.Globalization.CultureInfo.InvariantCulture;
        Environment.SetEnvironmentVariable("GAME_PERSISTENT_DATA_PATH", dataPath);
        Host.Start();
    }

    public void Dispose()
    {
        Directory.Delete(dataPath, true);
    }

    // Runs typed commands; returns what the last one printed.
    protected static string Run(params string[] commands)
    {
        string output = "";
        foreach (string command in commands)
        {
            output = Host.Run(command);
        }
        return output;
    }

    protected static string Screen() => Host.Run("screen");

    protected static void StartLevel(string levelId)
    {
        Run("wait 4", "click Play", "click " + levelId, "wait 0.1");
    }

    protected static Tile TileAt(int x, int y) => GameManager.Instance.board[x, y];

    protected static int Bank(ResourceType type) => Player.Instance.resources[type];

    protected static void Place(string category, string tileName, int x, int y)
    {
        var selected = TileShopUI.Instance.CurrentTile;
        // The category is clicked only when the current selection belongs to another category or
        // nothing is selected.
        if (selected == null || selected.shopCategory != category)
        {
            Assert.Equal("", Run("click " + category));
        }
        Assert.Equal("", Run("click " + tileName));
        Assert.Equal("", Run("tile " + x + " " + y));
        Assert.Equal("", Run("lmb"));
        Assert.Equal(tileName, TileAt(x, y).tileName);
    }
}
