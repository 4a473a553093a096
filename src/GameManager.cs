/*
 * Builds and runs the tile board. StartWhenWeHaveTiles indexes the tile definitions, reads the
 * current level's text map into a grid of Tile objects and fills any gaps with the default tile.
 * After that, Update runs every frame to tick tiles, spread ambiance and test the level's goal.
 * Placement runs CanPlaceTile, then InstantiateTile, which swaps the board cell, keeps
 * numOfEachTile in step and carries persistent resources over. Models come from a disk importer in
 * development builds or from Resources variants listed in a JSON text asset, and that list must be
 * loaded before any tile is created. EndGame sets IsGameOver, which halts Update.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class GameManager : MonoBehaviour
{
    public const string PointsMetricName = "POINTS";

    /// <summary>
    /// Set in Awake; other code reaches the manager through this static field.
    /// </summary>
    public static GameManager Instance = null;

    public int tilesWidth { get; private set; }
    public int tilesHeight { get; private set; }
    /// <summary>
    /// World units between tile centers. A tile at board (x, y) sits at (x * 40, 0, y * 40), so a
    /// 10-tile-wide board spans 400 units.
    /// </summary>
    public const int BOARD_SPACING = 40;
    public int boardWidth { get { return tilesWidth * BOARD_SPACING; } }
    public int boardHeight { get { return tilesHeight * BOARD_SPACING; } }
    public GameObject defaultTilePrefab;
    public GameObject tileParentPrefab;
    /// <summary>
    /// Indexed [x, y], with y = 0 as the bottom row of the level file. It is sized in Awake from
    /// the rules and resized in StartWhenWeHaveTiles from the level map.
    /// </summary>
    public Tile[,] board;

    public ParticleSystem propagationParticles;
    public Color[] resourceColors;
    public Sprite[] resourceSprites;
    public int currentEra;
    public TileLoader LastPlacedTile { get; private set; }

    public const string ResourceVoxListTextAssetName = "TileVariants";
    public Material defaultTileMaterial;

    /// <summary>
    /// Set only by EndGame; while true, Update returns at once.
    /// </summary>
    public bool IsGameOver { get; private set; }

    /// <summary>
    /// Sizes the board from the game rules so the array exists early; StartWhenWeHaveTiles later
    /// replaces it with one sized by the level map.
    /// </summary>
    private void Awake()
    {
        Instance = this;
        tilesWidth = DataController.Instance.rules.mapWidth;
        tilesHeight = DataController.Instance.rules.mapHeight;
        board = new Tile[tilesWidth, tilesHeight];
    }

    /// <summary>
    /// Time.time of the last once-per-second FixedTileTick pass in Update.
    /// </summary>
    float lastFixedTileTickTime;

    /// <summary>
    /// Tile definitions keyed by tile name, filled by StartWhenWeHaveTiles and used to resolve map
    /// names and names passed to InstantiateTile.
    /// </summary>
    public Dictionary<string, TileLoader> allTiles = new Dictionary<string, TileLoader>();
    /// <summary>
    /// Rebuilt every frame by Update: tiles with nonzero baseAmbiance, which are the only sources
    /// that spread ambiance.
    /// </summary>
    List<Tile> tilesWithAmbiance = new List<Tile>();
    // Used for goal checking:
    List<Tile> allApartments = new List<Tile>();
    List<Tile> allFilthyApartments = new List<Tile>();
    List<Tile> allHighrises = new List<Tile>();

    /// <summary>
    /// Count of placed tiles per tile name. A name is removed when its count drops to zero, so a
    /// missing key means none are placed.
    /// </summary>
    public Dictionary<string, int> numOfEachTile = new Dictionary<string, int>();

    /// <summary>
    /// Development-build cache of imported models keyed by variant name; only successful imports
    /// are stored.
    /// </summary>
    private Dictionary<string, GameObject> tilePrefabsFromDisk = new Dictionary<string, GameObject>();
    /// <summary>
    /// Passed by ref to the runtime importer when it lists a model's variants on disk.
    /// </summary>
    private Dictionary<string, List<string>> tileVariantsFromDisk = new Dictionary<string, List<string>>();

    /// <summary>
    /// Maps each model name to its list of Resources variants, read from the TileVariants JSON in
    /// StartWhenWeHaveTiles. LoadTileModel returns null for any model name missing here.
    /// </summary>
    private Dictionary<string, List<string>> tileVariantsFromResources = new Dictionary<string, List<string>>();

    /// <summary>
    /// Thumbnails loaded so far. Failed loads are not stored, so they are retried on each request.
    /// </summary>
    Dictionary<string, Sprite> tileThumbnails = new Dictionary<string, Sprite>();
    public Sprite defaultTileThumbnail;

    /// <summary>
    /// Starts a name at 1 on its first placement, otherwise increments it.
    /// </summary>
    public void AddToNumOfEachTile(string keyTileName)
    {
        if (numOfEachTile.ContainsKey(keyTileName))
        {
            numOfEachTile[keyTileName]++;
        }
        else
        {
            numOfEachTile.Add(keyTileName, 1);
        }
    }

    /// <summary>
    /// Reads the name from the tile currently in the board cell, so it must be called before that
    /// cell is overwritten, as InstantiateTile does. It decrements the count and drops the entry at
    /// zero; a missing entry only logs a warning.
    /// </summary>
    public void SubtractNumOfEachTile(int boardX, int boardY)
    {
        if (numOfEachTile.ContainsKey(Instance.board[boardX, boardY].tileName))
        {
            numOfEachTile[Instance.board[boardX, boardY].tileName]--;
            if (numOfEachTile[Instance.board[boardX, boardY].tileName] <= 0)
            {
                numOfEachTile.Remove(Instance.board[boardX, boardY].tileName);
            }
        }
        else
        {
            Debug.LogWarning("You are removing a tile that was already deleted...?");
        }
    }

    /// <summary>
    /// Same as the coordinate overload but takes the name directly.
    /// </summary>
    public void SubtractNumOfEachTile(string keyTileName)
    {
        if (numOfEachTile.ContainsKey(keyTileName))
        {
            numOfEachTile[keyTileName]--;
            if (numOfEachTile[keyTileName] <= 0)
            {
                numOfEachTile.Remove(keyTileName);
            }
        }
        else
        {
            Debug.LogWarning("You are removing a tile that was already deleted...?");
        }
    }

    /// <summary>
    /// Entry point once tile definitions are available, and the order matters. The variant list
    /// must be loaded before any InstantiateTile call, and allTiles must be filled before map names
    /// are resolved. Dictionary.Add throws if two definitions share a tile name.
    /// </summary>
    public void StartWhenWeHaveTiles(TileLoader[] initialTileInfos)
    {
        // Cache for runtimeImporter
        allTiles.Clear();

        // Model name to variant-name list; LoadTileModel falls back to these when no disk model is
        // found.
        var jsonText = Resources.Load<TextAsset>(ResourceVoxListTextAssetName).text;
        tileVariantsFromResources = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, List<string>>>(jsonText);

        for (int i = 0; i < initialTileInfos.Length; i++)
        {
            allTiles.Add(initialTileInfos[i].tileName, initialTileInfos[i]);
        }
        // The default tile is later read with the dictionary indexer, so every fallback path needs
        // this entry to exist.
        if (!allTiles.ContainsKey(DataController.Instance.rules.defaultTile))
        {
            Debug.LogError("GameRules.json specifies that the default tile should be '" + DataController.Instance.rules.defaultTile + "', but there is no entry for that tile in TilesData.json!");
        }

        // Setup the shop
        TileShopUI.Instance.Startup(initialTileInfos);

        // Load the starting map
        string pattern = "\\[(.*?)\\]";
        // Captures the text inside each pair of square brackets, non-greedy, so a line such as
        // [Trail][Apartments] yields the two names Trail and Apartments.
        System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex(pattern);
        var currentLevel = LevelManager.Instance.GetCurrentLevel();
        var levelData = currentLevel.levelData.text;

        var levelLines = new List<string>();
        using (var reader = new System.IO.StringReader(levelData))
        {
            // Peek returns -1 at the end of the text, which ends the loop.
            while (reader.Peek() > 0)
            {
                levelLines.Add(reader.ReadLine());
            }
            // Because the map output gets printed top to bottom, for simplicity and intuitiveness, we'll reverse the lines now
            levelLines.Reverse();
        }

        // Starts one past the line count and is decremented once per reversed line, so each row
        // keeps its 1-based line number in the file for error messages. With 3 lines, the first
        // one processed (the file's last) gets 3.
        int lineNum = levelLines.Count + 1;
        // Width comes from the first bracketed row processed, which is the bottom row of the file;
        // -1 means not yet set.
        int countInEveryLine = -1;
        var levelRows = new List<Tuple<int, System.Text.RegularExpressions.MatchCollection>>();
        foreach (var line in levelLines)
        {
            lineNum--;
            var matches = regex.Matches(line);
            // Lines without any bracketed name, such as blank lines, are dropped and do not become
            // rows.
            if (matches.Count > 0)
            {
                if (countInEveryLine == -1)
                {
                    // The first line sets the amount of tiles that each line must contain
                    countInEveryLine = matches.Count;
                }
                levelRows.Add(new Tuple<int, System.Text.RegularExpressions.MatchCollection>(lineNum, matches));
            }
        }
        // With no rows, the board keeps its Awake size and no tiles are placed.
        if (levelRows.Count == 0)
        {
            Debug.LogError("Found no tiles when loading starting map!");
            return;
        }

        tilesWidth = countInEveryLine;
        tilesHeight = levelRows.Count;
        board = new Tile[tilesWidth, tilesHeight];

        int boardY = 0;
        foreach (var row in levelRows)
        {
            lineNum = row.Item1;
            var matches = row.Item2;
            int boardX = 0;
            // The row index is fixed before the width check, so a skipped row still uses up its y
            // slot and is later filled with default tiles by the pass below.
            int height = boardY;
            boardY++;
            if (matches.Count != countInEveryLine)
            {
                Debug.LogError("Line " + lineNum + " has the wrong number of tiles... Skipping!");
                continue;
            }

            foreach (System.Text.RegularExpressions.Match match in matches)
            {
                var tileName = match.Groups[1].Value;
                TileLoader nextTileInfo;
                // Unknown names log an error and fall back to the default tile.
                if (!allTiles.TryGetValue(tileName, out nextTileInfo))
                {
                    Debug.LogError("Invalid tile name '" + tileName + "' when loading line " + lineNum + " of the starting map... using the default tile!(Check that the tile is listed in TilesData.)");
                    nextTileInfo = allTiles[DataController.Instance.rules.defaultTile];
                }

                InstantiateTile(boardX, height, nextTileInfo);
                boardX++;
            }
        }

        // Now that all the tiles are instantiated, we need to update their display models because they may have changed when neighbors were placed
        for (int x = 0; x < board.GetLength(0); x++)
        {
            for (int y = 0; y < board.GetLength(1); y++)
            {
                // Fills cells left empty by skipped rows, so every cell holds a tile before Update
                // runs; Update indexes every cell without a null check.
                if (!board[x, y])
                {
                    InstantiateTile(x, y, DataController.Instance.rules.defaultTile);
                }
                board[x, y].UpdateDisplayModel();
            }
        }

        CameraControl.Instance.CenterCamera();

        TutorialsManager.Instance.UnlockTutorial("begin_game");

        // A start video defers perk selection to OnStartVideoCompleted. Without a video, perks
        // show immediately if the level asks for them.
        if (currentLevel.startVideo != null)
        {
            InLevelVideoScreen.Instance.PlayVideo(currentLevel.startVideo);
        }
        else if (currentLevel.showPerks)
        {
            PerkSelectionWindow.Instance.Show();
        }

        UIController.Instance.SetGoalText(currentLevel.goal);
    }

    /// <summary>
    /// Called when the start video finishes, so perk selection follows the video.
    /// </summary>
    public void OnStartVideoCompleted()
    {
        if (LevelManager.Instance.GetCurrentLevel().showPerks)
        {
            PerkSelectionWindow.Instance.Show();
        }
    }

    //Transfers values from original tile version to instantiated version;
    private void TransferData(TileDataTransfer newData, Tile newTile)
    {
        // Field-by-field copy in which propagateToTransfer lands in canReceive. isPlacedOn is set
        // only when the transfer names a tile underneath; otherwise it keeps the prefab's value.
        newTile.tileName = newData.tileNameTransfer;
        newTile.description = newData.description;
        newTile.modelName = newData.modelNameTransfer;
        newTile.eraRequired = newData.eraRequired;
        newTile.cost = newData.costTransfer;
        newTile.generates = newData.generatesTransfer;
        newTile.held = newData.heldTransfer;
        newTile.limit = newData.limitTransfer;
        newTile.conversionFrom = newData.conversionFromTransfer;
        newTile.conversionTo = newData.conversionToTransfer;
        newTile.propagationRate = newData.propagationRateTransfer;
        newTile.canReceive = newData.propagateToTransfer;
        newTile.buildOn = newData.buildOnTransfer;
        if (newData.placedOnTopOfTransfer)
        {
            newTile.isPlacedOn = newData.placedOnTopOfTransfer.tileName;
        }
        newTile.becomeOnEmpty = newData.becomeOnEmptyTransfer;
        newTile.update_rate = newData.updateRateTransfer;
        newTile.transmitRadius = newData.transmitRadius;
        newTile.instanceLimit = newData.instanceLimitTransfer;
        newTile.baseAmbiance = newData.baseAmbiance;
        newTile.requiredAmbiance = newData.requiredAmbiance;
        newTile.conversionPollution = newData.conversionPollution;
        newTile.pollutionTolerance = newData.pollutionTolerance;
        newTile.blocksSight = newData.blocksSight;
        newTile.shopCategory = newData.shopCategory;
    }

    // Transfers values from object-in-scene version to data-only version:
    private void TransferData(Tile newTile, Tile newData)
    {
        // Copies every gameplay field from newData onto newTile, including isPlacedOn as a plain
        // name. Models, position and board coordinates are left untouched.
        newTile.tileName = newData.tileName;
        newTile.description = newData.description;
        newTile.modelName = newData.modelName;
        newTile.eraRequired = newData.eraRequired;
        newTile.cost = newData.cost;
        newTile.generates = newData.generates;
        newTile.held = newData.held;
        newTile.limit = newData.limit;
        newTile.conversionFrom = newData.conversionFrom;
        newTile.conversionTo = newData.conversionTo;
        newTile.propagationRate = newData.propagationRate;
        newTile.canReceive = newData.canReceive;
        newTile.buildOn = newData.buildOn;
        newTile.becomeOnEmpty = newData.becomeOnEmpty;
        newTile.update_rate = newData.update_rate;
        newTile.instanceLimit = newData.instanceLimit;
        newTile.isPlacedOn = newData.isPlacedOn;
        newTile.transmitRadius = newData.transmitRadius;
        newTile.baseAmbiance = newData.baseAmbiance;
        newTile.requiredAmbiance = newData.requiredAmbiance;
        newTile.conversionPollution = newData.conversionPollution;
        newTile.pollutionTolerance = newData.pollutionTolerance;
        newTile.blocksSight = newData.blocksSight;
        newTile.shopCategory = newData.shopCategory;
    }

    /// <summary>
    /// Resolves a name to its definition, falling back to the default tile for unknown names, as
    /// the map loader does.
    /// </summary>
    public Tile InstantiateTile(int x, int y, string tileName)
    {
        TileLoader nextTileInfo = null;
        
        if (!allTiles.TryGetValue(tileName, out nextTileInfo))
        {
            nextTileInfo = allTiles[DataController.Instance.rules.defaultTile];
        }

        return InstantiateTile(x, y, nextTileInfo);
    }

    //Instantiates a new tile and adds the values from the initial tile
    public Tile InstantiateTile(int x, int y, TileLoader nextTileInfo)
    {
        // Tile is a Unity object, so this converts to false both for an empty cell and for a
        // destroyed tile.
        Tile prevTile = board[x, y];
        bool hadPrevTile = prevTile;
        if (hadPrevTile)
        {
            // Counted out while the old tile is still on the board, because this overload reads
            // the name from the cell.
            SubtractNumOfEachTile(x, y);
            // Unity defers Destroy to the end of the frame, so prevTile stays readable for the
            // resource transfer below.
            Destroy(prevTile.gameObject);
            board[x, y] = null;
        }

        Tile newTile = CreateTile(nextTileInfo.modelName);

        TileDataTransfer transfer = new TileDataTransfer(nextTileInfo);
        // Must run before TransferPersistentResources, which caps carried values by the new tile's
        // limit.
        TransferData(transfer, newTile);

        newTile.board_x = x;
        newTile.board_y = y;
        board[x, y] = newTile;

        AddToNumOfEachTile(newTile.tileName);
        newTile.transform.position = new Vector3(x * BOARD_SPACING, 0, y * BOARD_SPACING);

        if (hadPrevTile)
        {
            // Transfer held resources if needed:
            TransferPersistentResources(prevTile, newTile);            
        }
        // Runs last, after the data, coordinates and carried-over resources are in place.
        newTile.UpdateInternalData();

        return newTile;
    }

    /// <summary>
    /// For resource types whose rules mark them as persistent, the new tile keeps the old amount
    /// capped at its own limit: 7 held against a limit of 5 becomes 5. Other types keep whatever
    /// TransferData set.
    /// </summary>
    private void TransferPersistentResources(Tile oldTile, Tile newTile)
    {
        for (int r=0; r< (int)ResourceType.MAX; r++)
        {
            ResourceType type = (ResourceType)r;
            var properties = DataController.Instance.rules.resources[type];
            if (properties.persists)
            {
                newTile.held[type] = Mathf.Min(oldTile.held[type], newTile.limit[type]);
            }
        }
    }

    private Tile CreateTile(string modelName)
    {
        // The parent prefab carries the Tile component; models are added as its children, all
        // under this manager's transform.
        GameObject go = Instantiate(tileParentPrefab, transform);
                        
        var tileModel = LoadTileModel(modelName);
        bool usingDefault = false;
        if (!tileModel)
        {
            usingDefault = true;
            Debug.LogWarning("Unable to find tile prefab with name: " + modelName + ", loading default tile.");
            tileModel = defaultTilePrefab;
        }

        var parentTransform = go.transform;
        GameObject mainModel = Instantiate(tileModel, Vector3.zero, Quaternion.identity, parentTransform);

        var tile = go.GetComponent<Tile>();

        // The chosen model's root must have a MeshFilter, or this line throws.
        tile.tileMesh = mainModel.GetComponent<MeshFilter>().sharedMesh;
        tile.model_main = mainModel;

        // Intersection variants are looked up only when the named model was found, not when the
        // default prefab is used.
        if (!usingDefault)
        {
            tile.model_none = CreateAndParentIntersectionMesh(modelName, "none", parentTransform);
            tile.model_up = CreateAndParentIntersectionMesh(modelName, "up", parentTransform);
            tile.model_straight = CreateAndParentIntersectionMesh(modelName, "straight", parentTransform);
            tile.model_corner = CreateAndParentIntersectionMesh(modelName, "corner", parentTransform);
            tile.model_tee = CreateAndParentIntersectionMesh(modelName, "tee", parentTransform);
        }

        // Only tiles with none of the five variants get a random quarter turn. Random.Range(0, 4)
        // gives 0 to 3, so the turn is 0, 90, 180 or 270 degrees.
        if (!tile.model_none && !tile.model_up && !tile.model_straight && !tile.model_corner && !tile.model_tee)
        {
            parentTransform.localEulerAngles = new Vector3(0, 90 * Random.Range(0, 4), 0);
        }

        return tile;
    }

    /// <summary>
    /// Looks up a model named modelName_suffix, such as modelName_corner. It returns null when that
    /// model does not exist, so the matching model field stays empty.
    /// </summary>
    private GameObject CreateAndParentIntersectionMesh(string modelName, string suffix, Transform parent)
    {
        var model = LoadTileModel(modelName + "_" + suffix);
        if (model)
        {
            GameObject instantiatedModel = Instantiate(model, Vector3.zero, Quaternion.identity, parent);
            return instantiatedModel;
        }

        return null;
    }

    /// <summary>
    /// Picks a random variant for the model name, trying disk imports first in development builds
    /// and then the Resources list. It returns null if neither yields a model.
    /// </summary>
    private GameObject LoadTileModel(string modelName)
    {
        GameObject tileModel = null;
        // In development builds, we can attempt to load from disk:
        if (AppManager.IsDevBuild)
        {
            var variants = RuntimeVoxImporter.GetVoxVariants(modelName, ref tileVariantsFromDisk);
            if (variants != null && variants.Count > 0)
            {
                // The choice is made on every call, so tiles sharing a model can get different
                // variants.
                string variant = Utilities.Rand(variants);
                if (!tilePrefabsFromDisk.TryGetValue(variant, out tileModel))
                {
                    tileModel = RuntimeVoxImporter.ImportVox(variant, defaultTileMaterial);
                    // Only cache if we didn't fail:
                    if (tileModel)
                    {
                        tilePrefabsFromDisk[variant] = tileModel;    
                    }
                }
            }
        }

        // Also reached when a disk import fails, not only outside development builds.
        if (!tileModel)
        {
            List<string> variantsForModel;
            if (!tileVariantsFromResources.TryGetValue(modelName, out variantsForModel))
            {
                return null;
            }
            var variant = Utilities.Rand(variantsForModel);
            // Variants live under the Tiles folder in Resources; Resources.Load gives null for a
            // missing path.
            var tileFullResourceUri = "Tiles/" + variant;
            tileModel = Resources.Load<GameObject>(tileFullResourceUri);
        }

        return tileModel;
    }

    /// <summary>
    /// Each frame this resets ambiance and rebuilds the tile lists, runs the once-per-second tick,
    /// spreads ambiance, then checks the current level's goal.
    /// </summary>
    void Update()
    {
        if (IsGameOver)
        {
            return;
        }

        bool fixedTickElapsed = false;
        // Fires when strictly more than one second has passed. The timer resets to the current
        // time rather than adding one, so tick times follow frame timing.
        if (UnityEngine.Time.time - lastFixedTileTickTime > 1f)
        {
            lastFixedTileTickTime = UnityEngine.Time.time;
            fixedTickElapsed = true;
        }

        tilesWithAmbiance.Clear();
        allApartments.Clear();
        allFilthyApartments.Clear();
        allHighrises.Clear();
        for (int x = 0; x < board.GetLength(0); x++)
        {
            for (int y = 0; y < board.GetLength(1); y++)
            {
                var tile = board[x,y];
                // Ambiance is recomputed from zero each frame, so this reset must come before the
                // spreading loop below.
                tile.ClearAmbiance();
                if (tile.baseAmbiance != 0)
                {
                    tilesWithAmbiance.Add(tile);
                }
                if (fixedTickElapsed)
                {
                    tile.FixedTileTick();
                }

                if (tile.tileName == "Apartments")
                {
                    allApartments.Add(tile);
                }
                else if (tile.tileName == "Filthy Apartments")
                {
                    allFilthyApartments.Add(tile);
                }
                else if (tile.tileName == "Highrise")
                {
                    allHighrises.Add(tile);
                }

            }    
        }

        // After all tiles are done sweeping through, we should compute ambiance
        foreach (var tile in tilesWithAmbiance)
        {
            // A source gets its full baseAmbiance, then each square ring around it gets half the
            // previous amount by integer division, until that reaches zero. With baseAmbiance 8,
            // the tile gets 8, the 8 tiles at distance 1 get 4, the 16 at distance 2 get 2 and the
            // 24 at distance 3 get 1; then 1 / 2 = 0 stops the loop. Negative values shrink toward
            // zero the same way.
            tile.AddAmbiance(tile.baseAmbiance);
            var ambianceToSend = tile.baseAmbiance / 2;
            int spacing = 1;
            while (Mathf.Abs(ambianceToSend) > 0)
            {
                int x1 = tile.board_x + spacing;
                int x2 = tile.board_x - spacing;
                int y1 = tile.board_y + spacing;
                int y2 = tile.board_y - spacing;
                // Walks one ring at distance spacing. The left and right columns take all 2 *
                // spacing + 1 cells, while the top and bottom rows skip their corners (abs(i) <
                // spacing), so no cell is counted twice and each ring covers 8 * spacing cells.
                for (int i = -spacing; i <= spacing; i++)
                {
                    AddAmbianceAtCoord(x1, tile.board_y + i, ambianceToSend);
                    AddAmbianceAtCoord(x2, tile.board_y + i, ambianceToSend);
                    if (Mathf.Abs(i) < spacing)
                    {
                        AddAmbianceAtCoord(tile.board_x + i, y1, ambianceToSend);
                        AddAmbianceAtCoord(tile.board_x + i, y2, ambianceToSend);
                    }
                }
                ambianceToSend /= 2;
                spacing++;
            }
        }

        // Check for goal completion
        var levelId = LevelManager.Instance.GetCurrentLevel().id;
        // Goal checks read either the player's resource totals or the per-frame tile lists built
        // above. An id with no matching branch leaves completed false.
        ResourceDictionary resources = Player.Instance.resources;
        var completed = false;
        // This level has no goal test here, so it never completes from Update.
        if (levelId == "main_level")
        {
        }
        else if (levelId == "feedthepeople")
        {
            // Requires at least one Apartments tile, and every one must hold at least 1 Food. An
            // empty list does not count as done.
            if (allApartments.Count > 0)
            {
                completed = true;
                foreach (var apartment in allApartments)
                {
                    if (apartment.held[ResourceType.Food] < 1)
                    {
                        completed = false;
                        break;
                    }
                }
            }
        }
        else if (levelId == "metal")
        {
            completed = resources[ResourceType.Metals] >= 10;
        }
        else if (levelId == "parksandrecreation")
        {
            completed = resources[ResourceType.Score] >= 100;
        }
        else if (levelId == "waste")
        {
            // Every Filthy Apartments tile must hold no Waste, and at least one must exist.
            if (allFilthyApartments.Count > 0)
            {
                completed = true;
                foreach (var apartment in allFilthyApartments)
                {
                    if (apartment.held[ResourceType.Waste] > 0)
                    {
                        completed = false;
                        break;
                    }
                }
            }
        }
        else if (levelId == "ruins")
        {
            bool hasPlastics = resources[ResourceType.Plastics] >= 20;
            bool hasMetals = resources[ResourceType.Metals] >= 40;
            completed = hasPlastics && hasMetals;
        }
        else if (levelId == "energy")
        {
            // Here one Highrise with at least 1 Energy is enough, unlike Tutorial_9 below, which
            // needs every Highrise at 5.
            if (allHighrises.Count > 0)
            {
                foreach (var highrise in allHighrises)
                {
                    if (highrise.held[ResourceType.Energy] >= 1)
                    {
                        completed = true;
                        break;
                    }
                }
            }
        }
        else if (levelId == "Tutorial_1")
        {
            // Assumes the map has at least one Apartments tile. The list follows board order, x
            // first, then y.
            if (allApartments[0].held[ResourceType.Food] >= 1)
            {
                completed = true;
            }
        }
        else if (levelId == "Tutorial_2")
        {
            // Needs at least three Apartments tiles on the map; the first three in x-then-y board
            // order must each hold 3 Food.
            if (allApartments[0].held[ResourceType.Food] >= 3 && allApartments[1].held[ResourceType.Food] >= 3 && allApartments[2].held[ResourceType.Food] >= 3)
            {
                completed = true;
            }
        }
        else if (levelId == "Tutorial_3")
        {
            completed = resources[ResourceType.Wood] >= 10;
        }
        else if (levelId == "Tutorial_4")
        {
            completed = resources[ResourceType.Wood] >= 5;
        }
        else if (levelId == "Tutorial_5")
        {
            if (allFilthyApartments.Count > 0)
            {
                completed = true;
                foreach (var apartment in allFilthyApartments)
                {
                    if (apartment.held[ResourceType.Waste] > 0)
                    {
                        completed = false;
                        break;
                    }
                }
            }
        }
        else if (levelId == "Tutorial_6")
        {
            var hasStone = resources[ResourceType.Stone] >= 5;
            var hasMetals = resources[ResourceType.Metals] >= 5;
            var hasPlastics = resources[ResourceType.Plastics] >= 5;
            completed = (hasStone && hasMetals && hasPlastics);
        }
        else if (levelId == "Tutorial_7")
        {
            var hasMetals = resources[ResourceType.Metals] >= 5;
            var hasPlastics = resources[ResourceType.Plastics] >= 5;
            completed = (hasMetals && hasPlastics);
        }
        else if (levelId == "Tutorial_8")
        {
            var hasMetals = resources[ResourceType.Metals] >= 10;
            var hasPlastics = resources[ResourceType.Plastics] >= 10;
            completed = (hasMetals && hasPlastics);
        }
        else if (levelId == "Tutorial_9")
        {
            if (allHighrises.Count > 0)
            {
                completed = true;
                foreach (var highrise in allHighrises)
                {
                    if (highrise.held[ResourceType.Energy] < 5)
                    {
                        completed = false;
                        break;
                    }
                }
            }
        }
        else if (levelId == "Tutorial_10")
        {
            // Any single Highrise holding 5 Energy completes the level.
            if (allHighrises.Count > 0)
            {
                foreach (var highrise in allHighrises)
                {
                    if (highrise.held[ResourceType.Energy] >= 5)
                    {
                        completed = true;
                        break;
                    }
                }
            }
        }
        else if (levelId == "Tutorial_11")
        {
            completed = resources[ResourceType.Score] >= 10;
        }
        else
        {
            // Unmatched ids are printed every frame.
            print(levelId);
        }

        // EndGame sets IsGameOver, so Update stops and the level is recorded and saved just once.
        if (completed)
        {
            print("Goal met! Ending level");
            var data = SaveGameManager.Data;
            data.completedLevels.Add(levelId);
            SaveGameManager.Save();
            EndGame();
        }
    }

    /// <summary>
    /// Coordinates outside the board are ignored, which lets the ring walk in Update run past the
    /// edges.
    /// </summary>
    private void AddAmbianceAtCoord(int x, int y, int ambianceToSend)
    {
        if (x < 0 || y < 0 || x >= tilesWidth || y >= tilesHeight)
        {
            return;
        }
        var tile = board[x, y];
        if (tile)
        {
            tile.AddAmbiance(ambianceToSend);
        }
    }

    /// <summary>
    /// Affordable exactly when CanAffordTileString reports no reason.
    /// </summary>
    public bool CanAffordTile(TileLoader tileInfo)
    {
        return CanAffordTileString(tileInfo) == null;
    }

    /// <summary>
    /// Returns null when the tile can be bought, otherwise the first reason it cannot. Resources
    /// are checked in ResourceType order, so holding 3 of a resource against a cost of 5 gives "You
    /// need 2 more" plus that resource's name before later types are checked. A tile whose costs
    /// are all zero counts as natural and is refused, except Trail.
    /// </summary>
    public string CanAffordTileString(TileLoader tileInfo)
    {
        var playerResources = Player.Instance.resources;
        bool isDefaultTile = true;
        for (int i = 0; i < (int)ResourceType.MAX; i++)
        {
            ResourceType rt = (ResourceType)i;
            var playerHoldsAmount = playerResources[rt];
            var tileCostsAmount = tileInfo.costAmounts[i];
            if (playerHoldsAmount < tileCostsAmount)
            {
                return "You need " + (tileCostsAmount - playerHoldsAmount) + " more " + DataController.Instance.rules.resources[rt].name;
            }
            // Any positive cost marks the tile as buyable. This is reached only for types the
            // player can afford.
            if (tileInfo.costAmounts[i] > 0)
            {
                isDefaultTile = false;
            }
        }
        if (isDefaultTile && tileInfo.tileName != "Trail") // Trail is a valid tile to 'buy'
        {
            return "You cannot buy 'natural' tiles.";
        }
        return null;
    }

    public bool CanBuildTile(TileLoader tileInfo, Tile tileToReplace)
    {
        // With this rule on, the target needs a cardinal neighbor that either has a cost or is a
        // Trail, and that does not block sight.
        if (DataController.Instance.rules.buildNextToBuyableTiles)
        {
            var allNeighbors = tileToReplace.GetCardinalNeighbors();
            bool validNeighborFound = false;
            foreach (var otherTile in allNeighbors)
            {
                if (otherTile.HasCost || otherTile.tileName == "Trail")
                {
                    if (!otherTile.blocksSight)
                    {
                        validNeighborFound = true;
                        break;
                    }
                }
            }
            if (!validNeighborFound)
            {
                return false;
            }
        }

        // An empty buildOn list allows placement on any tile; otherwise the name of the tile being
        // replaced must be in the list.
        if (tileInfo.buildOn.Length == 0)
        {
            return true;
        }
        if (tileInfo.buildOn.Length > 0 && System.Array.IndexOf(tileInfo.buildOn, tileToReplace.tileName) != -1)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Returns false once the placed count has reached instanceLimit: with a limit of 2 and 2
    /// placed, a third is refused. A name with no entry has zero placed and passes.
    /// </summary>
    public bool BelowMaxForTile(TileLoader tileInfo)
    {
        if (numOfEachTile.ContainsKey(tileInfo.tileName) && numOfEachTile[tileInfo.tileName] >= tileInfo.instanceLimit)
        {
            return false;
        }
        return true;
    }

    public bool CanPlaceTile(TileLoader tileInfo, Tile tileToReplace)
    {
        // && stops at the first failing test, so affordability is checked first.
        bool canPlace = CanAffordTile(tileInfo) && CanBuildTile(tileInfo, tileToReplace) && BelowMaxForTile(tileInfo);
        return canPlace;
    }

    /// <summary>
    /// Checks placement against tileToReplace, but places the tile and sets wasPlacedOn using the
    /// player's currently selected tile, so callers pass that same tile.
    /// </summary>
    public bool TryReplaceTile(TileLoader newTileInfo, Tile tileToReplace)
    {
        if (CanPlaceTile(newTileInfo, tileToReplace))
        {
            newTileInfo.wasPlacedOn = Player.Instance.tileToReplace;
            Tile newTile = InstantiateTile(Player.Instance.tileToReplace.board_x, Player.Instance.tileToReplace.board_y, newTileInfo);

            // Update Player
            UIController uiInstance = UIController.Instance;
            // Bounded by both the resource count and the cost array, so a shorter cost array
            // charges only the types it lists.
            for (int i = 0; i < (int)ResourceType.MAX && i < newTileInfo.costAmounts.Length; i++)
            {
                ResourceType resourceType = (ResourceType)i;
                int amountSpent = newTileInfo.costAmounts[i];
                Player.Instance.resources[resourceType] -= amountSpent;
                if (amountSpent > 0)
                {
                    uiInstance.PopupFloatingResourceText(resourceType, "-" + amountSpent);
                }
            }

            LastPlacedTile = newTileInfo;
            // Neighbors are refreshed too, since their display models can depend on this tile.
            newTile.UpdateDisplayModelAndNeighbors();

            return true;
        }

        return false;
    }

    /// <summary>
    /// Loads from Images/Tile Thumbnails/&lt;tileName&gt; in Resources on first use. Missing images
    /// fall back to defaultTileThumbnail.
    /// </summary>
    public Sprite GetTileThumbnail(string tileName)
    {
        Sprite thumbnail;
        if (!tileThumbnails.TryGetValue(tileName, out thumbnail))
        {
            thumbnail = Resources.Load<Sprite>(string.Format("Images/Tile Thumbnails/{0}", tileName));
            if (thumbnail)
            {
                tileThumbnails[tileName] = thumbnail;
            }
        }

        if (!thumbnail)
        {
            return defaultTileThumbnail;
        }

        return thumbnail;
    }

    /// <summary>
    /// Calls after the first do nothing, so the game-over UI is shown only once.
    /// </summary>
    public void EndGame()
    {
        if (IsGameOver) { return; }
        UIController.Instance.GameOver();
        IsGameOver = true;
    }
}
