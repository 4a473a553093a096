/*
 * Builds, in code, the array of level definitions that Prefabs.Register stores on the LevelManager
 * object: the timed main level first, then eleven tutorials, then six challenge levels. Each entry
 * comes from the Level helper, which loads the map text asset named by the id and fills starting
 * resources from type and amount pairs; a few entries are changed in place before going into the
 * array.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Video;

// The level list of the Prefabs/LevelManager prefab, as Unity keeps it: the maps are
// Resources/Levels/<id>.txt, the goals are checked by GameManager.Update.
public static class Levels
{
    /// <summary>
    /// Returns the levels in the order the level select screen lists them; startVideo is attached
    /// only to the main level.
    /// </summary>
    public static LevelManager.LevelData[] Build(VideoClip startVideo)
    {
        // A null allowed-tiles list becomes an empty list in Level.
        var main = Level("main_level", "Main Level", "Grow your city and score as many points as you can in 20 minutes.",
            null, (ResourceType.Wood, 20), (ResourceType.Machinery, 3));
        main.showScore = true;
        // 1200 equals the goal text's 20 minutes when counted in seconds.
        main.timeLimit = 1200;
        main.showPerks = true;
        main.startVideo = startVideo;
        // Level marks every entry as a challenge, so the main level turns that back off.
        main.isChallengeLevel = false;

        // Parks and Tutorial 11 are kept in variables so showScore can be set before they take
        // their places in the array.
        var parks = Level("parksandrecreation", "Parks and Recreation", "Reach a score of 100.",
            new[] { "Tiny Park", "Medium Park", "Magnificent Park", "Trail" },
            (ResourceType.Wood, 10), (ResourceType.Stone, 20), (ResourceType.Plastics, 5));
        parks.showScore = true;
        var tutorial11 = Level("Tutorial_11", "Tutorial 11: Parks", "Build parks beside the trail and reach a score of 10.",
            new[] { "Tiny Park", "Medium Park", "Trail" }, (ResourceType.Wood, 6), (ResourceType.Stone, 5));
        tutorial11.showScore = true;

        return new[]
        {
            main,
            Level("Tutorial_1", "Tutorial 1: Food", "Build a farm next to the apartments to feed them.",
                new[] { "Farm", "Trail" }, (ResourceType.Wood, 4)),
            Level("Tutorial_2", "Tutorial 2: Sharing Food", "Get 3 food into each of the three apartments.",
                new[] { "Farm", "Trail" }, (ResourceType.Wood, 12)),
            Level("Tutorial_3", "Tutorial 3: Wood", "Build logging sites next to the encampment and bank 10 wood.",
                new[] { "Logging Site", "Trail" }, (ResourceType.Wood, 4)),
            Level("Tutorial_4", "Tutorial 4: Work", "Build an encampment between the shrubland and the logging site, and bank 5 wood.",
                new[] { "Encampment", "Landfill", "Trail" }, (ResourceType.Wood, 4)),
            Level("Tutorial_5", "Tutorial 5: Waste", "Build a landfill beside the filthy apartments to clear their waste.",
                new[] { "Landfill", "Trail" }, (ResourceType.Wood, 3)),
            Level("Tutorial_6", "Tutorial 6: Digs", "Build digs on the ruins next to the encampments: bank 5 stone, 5 metals and 5 plastics.",
                new[] { "Metals Dig", "Plastics Dig", "Stone Dig", "Trail" }, (ResourceType.Wood, 9)),
            Level("Tutorial_7", "Tutorial 7: Metals and Plastics", "Bank 5 metals and 5 plastics.",
                new[] { "Metals Dig", "Plastics Dig", "Trail" }, (ResourceType.Wood, 6)),
            Level("Tutorial_8", "Tutorial 8: A Mine", "Set up an encampment, digs and a landfill: bank 10 metals and 10 plastics.",
                new[] { "Encampment", "Metals Dig", "Plastics Dig", "Landfill", "Trail" }, (ResourceType.Wood, 12)),
            Level("Tutorial_9", "Tutorial 9: Transmitters", "Build a transmitter beside the water turbine: get 5 energy into every highrise.",
                new[] { "Transmitter", "Trail" }, (ResourceType.Wood, 2), (ResourceType.Metals, 2)),
            Level("Tutorial_10", "Tutorial 10: Energy", "Build a water turbine and a transmitter: get 5 energy into the highrise.",
                new[] { "Water Turbine", "Transmitter", "Trail" },
                (ResourceType.Wood, 6), (ResourceType.Metals, 6), (ResourceType.Machinery, 1)),
            tutorial11,
            Level("feedthepeople", "Feed the People", "Get food into every apartment.",
                new[] { "Farm", "Trail" }, (ResourceType.Wood, 8)),
            Level("metal", "Metal", "Bank 10 metals.",
                new[] { "Encampment", "Metals Dig", "Landfill", "Trail" }, (ResourceType.Wood, 10)),
            parks,
            Level("waste", "Waste", "Clear the waste out of every filthy apartment before unrest destroys it.",
                new[] { "Landfill", "Trail" }, (ResourceType.Wood, 6)),
            Level("ruins", "Ruins", "Bank 20 plastics and 40 metals.",
                new[] { "Encampment", "Metals Dig", "Plastics Dig", "Landfill", "Trail" }, (ResourceType.Wood, 22)),
            Level("energy", "Energy", "Power a highrise: build one over the apartments and bring it energy.",
                new[] { "Water Turbine", "Transmitter", "Highrise", "Trail" },
                (ResourceType.Wood, 12), (ResourceType.Metals, 12), (ResourceType.Stone, 5), (ResourceType.Machinery, 1)),
        };
    }

    // A challenge level: no time limit, no score, no perks, no video.
    static LevelManager.LevelData Level(string id, string displayName, string goal, string[] allowedTiles,
        params (ResourceType type, int amount)[] startingResources)
    {
        // The id doubles as the map's asset name under Levels/, and Resources.Load returns null
        // when no asset has that name. A null allowedTiles becomes an empty list; otherwise the
        // array is copied into a new list.
        var level = new LevelManager.LevelData
        {
            id = id,
            displayName = displayName,
            goal = goal,
            levelData = Resources.Load<TextAsset>("Levels/" + id),
            isChallengeLevel = true,
            allowedTiles = allowedTiles == null ? new List<string>() : new List<string>(allowedTiles),
            startingResources = new EnumeratedResourcesArray(),
        };
        // Each pair writes its amount at the resource's index: a type listed twice keeps its last
        // amount, and types not listed keep whatever the new EnumeratedResourcesArray holds.
        foreach (var (type, amount) in startingResources)
        {
            level.startingResources[(int)type] = amount;
        }
        return level;
    }
}
