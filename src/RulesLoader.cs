/*
 * Shape of the GameRules JSON that DataController reads: board size, default tile, a build flag
 * and per-resource settings keyed by ResourceType.
 */
using System.Collections.Generic;

public class RulesLoader
{
    public class Resource
    {
        public string name;
        public bool bankable;
        public bool persists;
        public bool hide;
        public bool ignoreForBecomeOnEmpty;
    }

    public int mapWidth;
    public int mapHeight;
    public string defaultTile;
    public bool buildNextToBuyableTiles;
    public Dictionary<ResourceType, Resource> resources;
}
