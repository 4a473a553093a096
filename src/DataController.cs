/*
 * Loads the game rules and tile definitions from JSON text assets in Resources when the persistent
 * singleton wakes. After each scene load it parses the tiles again and passes the new array to the
 * GameManager, if that scene has one.
 */
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.SceneManagement;

public class DataController : MonoBehaviour
{
    public RulesLoader rules { get; private set; }
    public TileLoader[] tileLoadedInfos { get; private set; }

    public static DataController Instance
    {
        get
        {
            Startup();
            return _instance;
        }
    }
    private static DataController _instance;

    private static void Startup()
    {
        if (!_instance)
        {
            Utilities.Create<DataController>(true);
        }
    }

    private void Awake()
    {
        _instance = this;
        rules = JsonConvert.DeserializeObject<RulesLoader>(Resources.Load<TextAsset>("GameRules").text);
        LoadTiles();
        SceneManager.sceneLoaded += OnSceneLoaded;
    }

    private void OnDestroy()
    {
        // Unsubscribing stops the static sceneLoaded event from calling a destroyed instance.
        SceneManager.sceneLoaded -= OnSceneLoaded;
    }

    private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        if (GameManager.Instance)
        {
            // Fresh copies each game, so changes made by perks don't carry over
            LoadTiles();
            GameManager.Instance.StartWhenWeHaveTiles(tileLoadedInfos);
        }
    }

    private void LoadTiles()
    {
        string json = Resources.Load<TextAsset>("TilesData").text;
        // The property gets a new array rather than changed contents, so arrays that were already
        // passed on keep what they held.
        tileLoadedInfos = JsonConvert.DeserializeObject<TileLoaderContainer>(json).tiles;
    }
}
