/*
 * Holds the level list configured on a prefab and tracks which level is being played. Instance
 * creates the manager on first access from Resources and keeps it across scene loads. Awake
 * indexes levels by id, so GetLevel returns null for unknown ids and a later duplicate id
 * overwrites an earlier one.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Video;

public class LevelManager : MonoBehaviour
{
    [Serializable]
    public class LevelData {
        public string id;
        public string displayName;
        public bool showScore;
        [TextArea]
        public string goal;
        public int timeLimit;
        public TextAsset levelData;
        public bool showPerks;
        public VideoClip startVideo;
        public bool isChallengeLevel = true;

        [Tooltip("If not empty, only the tiles listed (by name) in this list will be available to the player.")]
        public List<string> allowedTiles;

        public EnumeratedResourcesArray startingResources;
    }    
    public LevelData[] levels;

    private LevelData currentLevel;

    private static LevelManager _instance;
    /// <summary>
    /// Every read calls Startup, so the manager exists however early it is first used.
    /// </summary>
    public static LevelManager Instance
    {
        get
        {
            Startup();
            return _instance;
        }
    }    

    private Dictionary<string, LevelData> levelsDict = new Dictionary<string, LevelData>();

    public static void Startup()
    {
        if (!_instance)
        {
            _instance = Utilities.InstantiateResource<LevelManager>("Prefabs/LevelManager");
            DontDestroyOnLoad(_instance);
        }
    }

    private void Awake()
    {
        foreach (var level in levels)
        {
            levelsDict[level.id] = level;
        }
    }

    public LevelData GetLevel(string levelId) {
        LevelData levelData;

        if (levelsDict.TryGetValue(levelId, out levelData))
        {
            return levelData;
        }
        return null;
    }

    public void SetCurrentLevel(LevelData d)
    {
        currentLevel = d;
    }

    /// <summary>
    /// Falls back to the first configured level when none has been set.
    /// </summary>
    public LevelData GetCurrentLevel() {
        if (currentLevel != null)
        {
            return currentLevel;
        }
        return levels[0];
    }
}
