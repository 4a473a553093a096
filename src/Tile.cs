/*
 * Models one board cell that stores per-resource amounts and, on a repeating timer, exhausts,
 * generates, converts and pushes resources to neighbouring cells. Start schedules UpdateTile at
 * update_rate. The role flags that gate each stage are set only by UpdateInternalData, so it has
 * to run before Start for a converter to get its efficiency lists. Each tick runs in a fixed
 * order: the exhaustion replacement, unrest destruction, the waste, ambiance and pollution checks,
 * then generation, conversion and propagation. Propagation hands out one unit at a time through
 * the static Propagate method. FixedTileTick spreads held pollution to the surrounding cells, and
 * the display methods pick a path model and rotation from the matching cardinal neighbours.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class Tile : MonoBehaviour
{
    /// <summary>
    /// Build cost per resource. HasCost and the IsNatural flag both come from any entry here being
    /// above zero.
    /// </summary>
    [HideInInspector] public ResourceDictionary cost = new ResourceDictionary();
    /// <summary>
    /// Amount of each resource added every tick by the generation stage, when the tile isn't
    /// blocked.
    /// </summary>
    [HideInInspector] public ResourceDictionary generates = new ResourceDictionary();

    /// <summary>
    /// Amounts currently stored on the tile. Non-bankable resources are capped by limit when added
    /// through AddResource.
    /// </summary>
    [HideInInspector] public ResourceDictionary held = new ResourceDictionary();
    /// <summary>
    /// Capacity per resource. It also serves as the divisor for the fill fractions that propagation
    /// compares, and a value of 0 makes a tile ineligible to receive that resource.
    /// </summary>
    [HideInInspector] public ResourceDictionary limit = new ResourceDictionary();

    /// <summary>
    /// Inputs consumed by one conversion. Any positive entry makes the tile a converter.
    /// </summary>
    [HideInInspector] public ResourceDictionary conversionFrom = new ResourceDictionary();
    /// <summary>
    /// Outputs produced by one conversion. A conversion only runs when every input is available and
    /// every non-bankable output fits under limit.
    /// </summary>
    [HideInInspector] public ResourceDictionary conversionTo = new ResourceDictionary();

    /// <summary>
    /// Maximum units of each resource pushed out to neighbours per tick. Any positive entry makes
    /// the tile a propagater.
    /// </summary>
    [HideInInspector] public ResourceDictionary propagationRate = new ResourceDictionary();

    /// <summary>
    /// Whether this tile accepts each resource from a propagating neighbour. Loops elsewhere index
    /// it by casting a counter to ResourceType.
    /// </summary>
    [HideInInspector] public Dictionary<ResourceType, bool> canReceive = new Dictionary<ResourceType, bool>(new ResourceTypeComparer());

    [HideInInspector] public Material material;

    [HideInInspector] public int board_x, board_y;
    [HideInInspector] public GameObject resourcesCanvas;

    [HideInInspector] public List<string> buildOn = new List<string>();

    /// <summary>
    /// Seconds between UpdateTile calls. Start copies it into tickPeriod.
    /// </summary>
    [HideInInspector] public float update_rate;

    [HideInInspector] public string tileName;
    [HideInInspector] public string description;
    /// <summary>
    /// When above zero, propagation targets every eligible tile in a square of this radius instead
    /// of the cardinal neighbours, and propagationDirection is ignored.
    /// </summary>
    [System.NonSerialized] public int transmitRadius;
    [HideInInspector] public string modelName;
    
    /// <summary>
    /// Name of the tile that replaces this one once its held resources run out. An empty or null
    /// value disables the check.
    /// </summary>
    [HideInInspector] public string becomeOnEmpty = string.Empty;

    [HideInInspector] public int eraRequired;

    [HideInInspector] public int instanceLimit;
    /// <summary>
    /// Recomputed by the waste check on ticks where limit[Waste] is above zero. While true, it
    /// blocks conversion and all generation except unrest.
    /// </summary>
    bool isFullOfWaste = false;

    /// <summary>
    /// World point at the top of the tile mesh, computed in Start. The highlight plane is placed
    /// relative to it.
    /// </summary>
    [HideInInspector] public Vector3 iconLocation;

    [System.NonSerialized] public int baseAmbiance;
    /// <summary>
    /// HeldAmbiance below this value flags the tile and blocks generation (except unrest),
    /// conversion and propagation for that tick.
    /// </summary>
    [System.NonSerialized] public int requiredAmbiance;

    /// <summary>
    /// Pollution added to this tile after each successful conversion.
    /// </summary>
    [System.NonSerialized] public int conversionPollution;
    /// <summary>
    /// HeldPollution above this value blocks the same stages as low ambiance.
    /// </summary>
    [System.NonSerialized] public int pollutionTolerance;

    [System.NonSerialized] public bool blocksSight;

    public string shopCategory;

    /// <summary>
    /// Starts true and is cleared by UpdateInternalData when any cost entry is positive.
    /// </summary>
    [HideInInspector] public bool IsNatural = true;
    [HideInInspector] public string isPlacedOn = string.Empty;

    /// <summary>
    /// Records 1 for each converter tick that converted and 0 otherwise, keeping the last 5 ticks.
    /// LongTermEfficiency keeps 100.
    /// </summary>
    public FixedSizedRunningList CurrentEfficiency;
    public FixedSizedRunningList LongTermEfficiency;

    public GameObject model_main;
    public GameObject model_none;
    public GameObject model_up;
    public GameObject model_straight;
    public GameObject model_corner;
    public GameObject model_tee;

    public GameObject highlightPlane;

    /// <summary>
    /// Built lazily on the first UpdateDisplayModel call, so that every model variant can be
    /// switched off except the chosen one.
    /// </summary>
    GameObject[] allModels;

    /// <summary>
    /// Transform cached in Awake.
    /// </summary>
    Transform T;
    public TileOverlay Overlay { get; private set; }

    /// <summary>
    /// None means propagation goes to all four cardinal neighbours. Any other value restricts it to
    /// that one side. It changes only through CyclePropogationDirection.
    /// </summary>
    public Direction propagationDirection { get; private set; }
    public bool IsGenerator { get; private set; }
    public bool IsConverter { get; private set; }
    public bool IsPropagater { get; private set; }
    public bool IsReceiver { get; private set; }
    /// <summary>
    /// Capped at 100 by AddPollution and drained by FixedTileTick.
    /// </summary>
    public int HeldPollution { get; private set; }
    /// <summary>
    /// Changes only through ClearAmbiance and AddAmbiance.
    /// </summary>
    public int HeldAmbiance { get; private set; }

    //Used to show the player why the tile isn't doing anything on status button click
    public string statusText { get; private set; }
    /// <summary>
    /// Time.time at the start of the latest UpdateTile call. Together with tickPeriod it marks
    /// where the tile is within its tick.
    /// </summary>
    public float lastTickTime { get; private set; }
    public float tickPeriod { get; private set; }

    /// <summary>
    /// Scans every resource type, so it reflects the current cost dictionary rather than the flags
    /// cached by UpdateInternalData.
    /// </summary>
    public bool HasCost
    {
        get
        {
            for (int i = 0; i < (int)ResourceType.MAX; i++)
            {
                if (cost[(ResourceType)i] > 0)
                {
                    return true;
                }
            }
            return false;
        }
    }

    public ParticleSystem unrest100ParticlesPrefab;
    /// <summary>
    /// Each SendAnimation call overwrites this shared value before emitting.
    /// </summary>
    ParticleSystem.EmitParams emitParams = new ParticleSystem.EmitParams();

    /// <summary>
    /// Scratch collections reused across ticks and cleared before each use. Conversion fills
    /// resourcesToSubtract and resourcesToAdd, while the propagation and pollution passes share
    /// eligibleNeighbors.
    /// </summary>
    ResourceDictionary resourcesToSubtract = new ResourceDictionary();
    ResourceDictionary resourcesToAdd = new ResourceDictionary();
    List<Tile> eligibleNeighbors = new List<Tile>();
    /// <summary>
    /// A set, so each neighbour that received a resource gets one animation and one display refresh
    /// per resource type per tick, however many units it took.
    /// </summary>
    HashSet<Tile> tilesSentTo = new HashSet<Tile>();

    /// <summary>
    /// True when the tile starts with some bankable resource held. The exhaustion check then counts
    /// only bankable resources.
    /// </summary>
    bool useBankableForBecomeOnEmpty;

    #region Initialization

    /// <summary>
    /// Maps the set of connected directions to a Y rotation in degrees for the path model. The
    /// four-way case has no entry because UpdateDisplayModel uses model_main for it without a
    /// lookup.
    /// </summary>
    static Dictionary<Direction, float> intersectionRotationLookupTable;
    const Direction AllDirections = Direction.North | Direction.South | Direction.West | Direction.East;
    /// <summary>
    /// Static scratch list shared by all tiles and used only inside Propagate. Entry i holds the
    /// fill fraction of neighbors[i].
    /// </summary>
    static List<float> neighborHoldings;

    static Tile()
    {
        neighborHoldings = new List<float>(4);
        intersectionRotationLookupTable = new Dictionary<Direction, float>(new DirectionComparer());

        // With no connections model_none is shown, and a lookup of None gives a rotation of 0.
        intersectionRotationLookupTable[Direction.None] = 0;

        // A single connection uses model_up turned towards that side, so an East neighbour gives a
        // rotation of 90.
        intersectionRotationLookupTable[Direction.North] = 0;
        intersectionRotationLookupTable[Direction.East] = 90;
        intersectionRotationLookupTable[Direction.South] = 180;
        intersectionRotationLookupTable[Direction.West] = -90;

        // Straight pieces need only two angles, because a North-South path and a South-North path
        // look the same.
        intersectionRotationLookupTable[Direction.North | Direction.South] = 0;
        intersectionRotationLookupTable[Direction.West | Direction.East] = 90;

        // Corner pieces are keyed by both connected sides. South and West, for example, gives 180.
        intersectionRotationLookupTable[Direction.North | Direction.East] = 0;
        intersectionRotationLookupTable[Direction.North | Direction.West] = -90;
        intersectionRotationLookupTable[Direction.South | Direction.East] = 90;
        intersectionRotationLookupTable[Direction.South | Direction.West] = 180;

        // Tee pieces are keyed by their three connected sides.
        intersectionRotationLookupTable[Direction.North | Direction.South | Direction.East] = 0;
        intersectionRotationLookupTable[Direction.North | Direction.West | Direction.East] = -90;
        intersectionRotationLookupTable[Direction.North | Direction.South | Direction.West] = 180;
        intersectionRotationLookupTable[Direction.South | Direction.West | Direction.East] = 90;
    }

    void Awake()
    {
        // Awake needs a TileOverlay in the children and an assigned highlightPlane, otherwise the
        // lines below throw.
        T = transform;

        Overlay = GetComponentInChildren<TileOverlay>();
        Overlay.owningTile = this;

        propagationDirection = Direction.None;

        highlightPlane.SetActive(false);
        statusText = string.Empty;
    }

    void Start()
    {
        // The tick period is fixed here. Changing update_rate after Start has no effect on the
        // repeat rate.
        tickPeriod = update_rate;
        lastTickTime = 0;
        // The random start delay of up to half a second staggers tiles, so that tiles created
        // together don't tick in the same frame.
        InvokeRepeating("UpdateTile", Random.Range(0.0f, 0.5f), tickPeriod);

        // IsConverter is only true here if UpdateInternalData has already run. Otherwise the lists
        // stay null and the Add calls at the end of UpdateTile would fail.
        if (IsConverter)
        {
            CurrentEfficiency = new FixedSizedRunningList(5);
            LongTermEfficiency = new FixedSizedRunningList(100);
        }

        Vector3 tempLoc = T.position;
        // The icon sits at the tile's x and z, raised by the height of the mesh bounds above the
        // tile's base.
        iconLocation.Set(tempLoc.x, tileMesh.bounds.size.y + tempLoc.y, tempLoc.z);

        Transform planeTransform = highlightPlane.transform;
        Vector3 temp = planeTransform.position;
        // The highlight plane is lifted 5 units above the icon height while keeping its own x and
        // z.
        planeTransform.position = new Vector3(temp.x, iconLocation.y + 5, temp.z);
    }

    /// <summary>
    /// Whenever DataController has new rules, we update all tiles to contain the new rules to follow.
    /// </summary>
    public void UpdateInternalData()
    {
        // This loop and the ones below index by counter cast to ResourceType, which relies on the
        // keys being 0 to Count - 1. Each flag is only ever set true here.
        for (int i = 0; i < generates.Count; i++)
        {
            if (generates[(ResourceType)i] > 0)
            {
                IsGenerator = true;
                break;
            }
        }

        for (int i = 0; i < conversionFrom.Count; i++)
        {
            if (conversionFrom[(ResourceType)i] > 0)
            {
                IsConverter = true;
                break;
            }
        }

        for (int i = 0; i < propagationRate.Count; i++)
        {
            if (propagationRate[(ResourceType)i] > 0)
            {
                IsPropagater = true;
                break;
            }
        }

        for (int i = 0; i < cost.Count; i++)
        {
            if (cost[(ResourceType)i] > 0)
            {
                IsNatural = false;
                break;
            }
        }

        for (int i = 0; i < canReceive.Count; i++)
        {
            if (canReceive[(ResourceType)i])
            {
                IsReceiver = true;
                break;
            }
        }

        // Checks the shared rules for any bankable resource this tile starts holding, which
        // switches the exhaustion test to bankable-only.
        for(int i=0;i< (int)ResourceType.MAX; ++i)
        {
            ResourceType resourceType = (ResourceType)i;
            if(DataController.Instance.rules.resources[resourceType].bankable && held[resourceType] > 0)
            {
                useBankableForBecomeOnEmpty = true;
                break;
            }
        }
    }

    #endregion Initialization

    /// <summary>
    /// Bankable resources go straight into the player's pool, always succeed and flash a bank
    /// alert. Other resources are stored on the tile up to limit. An overflow clamps held to limit
    /// and returns false, so Propagate treats that unit as not sent.
    /// </summary>
    public bool AddResource(ResourceType type, int amount)
    {
        bool addingSuccess = false;

        if (DataController.Instance.rules.resources[type].bankable)
        {
            addingSuccess = true;
            Player.Instance.resources[type] += amount;
            int resIndex = (int)type;
            GameManager gm = GameManager.Instance;

            Color color = gm.resourceColors[resIndex];
            Sprite sprite = gm.resourceSprites[resIndex];
            Overlay.FlashBankAlert(type, amount, color, sprite);
        }
        else
        {
            // Example: with limit 10 and held 8, adding 2 stores 10 and returns true, while adding
            // 5 still stores 10 but returns false.
            int maximum = limit[type];
            int resourceOnTileCurrent = held[type];
            int resourceOnTileFuture = resourceOnTileCurrent + amount;
            if (resourceOnTileFuture <= maximum)
            {
                held[type] = resourceOnTileFuture;
                addingSuccess = true;
            }
            else
            {
                held[type] = maximum;
            }

            Overlay.UpdateResourceDisplay(type);
        }

        return addingSuccess;
    }

    /// <summary>
    /// Runs 1.5 s after unrest destroys the tile. It puts the first loaded tile type in this cell,
    /// refreshes the surrounding path models and destroys this object.
    /// </summary>
    void ClearTile()
    {
        TileLoader clearedTileInfo = DataController.Instance.tileLoadedInfos[0];
        Tile clearedTile = GameManager.Instance.InstantiateTile(board_x, board_y, clearedTileInfo);
        clearedTile.UpdateDisplayModelAndNeighbors();
        Destroy(gameObject);
    }

    /// <summary>
    /// Spreads held pollution outward. With all 8 surrounding cells present, a third of it (integer
    /// division) leaves as single units sent to random neighbours, so 10 sends 3 and keeps 7. With
    /// fewer cells, as at the board edge, the pollution is just cut to a third, so 10 becomes 3.
    /// </summary>
    public void FixedTileTick()
    {
        if(HeldPollution > 0)
        {
            eligibleNeighbors.Clear();
            GetNonCardinalNeighbors(eligibleNeighbors);

            if(eligibleNeighbors.Count < 8)
            {
                HeldPollution /= 3;
            }
            else
            {
                // A single unit never spreads here, because 1 / 3 is 0. It also isn't cut at the
                // edge, since 1 / 3 gives 0 there too.
                if(HeldPollution > 1)
                {
                    // The loop count is fixed when the loop starts, so the decrements inside don't
                    // shorten it.
                    for(int i = HeldPollution / 3; i > 0; --i)
                    {
                        Tile target = Utilities.Rand(eligibleNeighbors);
                        target.AddPollution(1);
                        --HeldPollution;
                    }
                }
            }
        }

        // Unlocks the transmitter tutorial once a tile with this name holds exactly its energy
        // limit.
        if(tileName == "Water Turbine" && held[ResourceType.Energy] == limit[ResourceType.Energy])
        {
            TutorialsManager.Instance.UnlockTutorial("need_transmitters");
        }
    }

    /// <summary>
    /// Runs every tickPeriod. Each stage can block the later ones, and the exhaustion replacement
    /// and unrest destruction end the tick early. statusText is reset at the start and ends up
    /// holding the last problem found.
    /// </summary>
    public void UpdateTile()
    {
        statusText = string.Empty;
        lastTickTime = Time.time;
        Overlay.StartTileTick();
        bool converted = false;

        Dictionary<ResourceType, RulesLoader.Resource> resourceInfos = DataController.Instance.rules.resources;

        #region BecomeOnEmpty

        // The tile counts as empty when no counted resource is held, skipping resources whose
        // rules say to ignore them.
        if (!string.IsNullOrEmpty(becomeOnEmpty))
        {
            bool isEmpty = true;

            for(int i=0;i<(int)ResourceType.MAX; ++i)
            {
                ResourceType type = (ResourceType)i;
                if (resourceInfos[type].ignoreForBecomeOnEmpty)
                    continue;

                if (useBankableForBecomeOnEmpty)
                {
                    if (resourceInfos[type].bankable && held[type] > 0)
                    {
                        isEmpty = false;
                        break;
                    }
                }
                else
                {
                    if(held[type] > 0)
                    {
                        isEmpty = false;
                        break;
                    }
                }
            }
            
            if (isEmpty)
            {
                if (tileName == "Metals Dig" || tileName == "Plastics Dig")
                {
                    TutorialsManager.Instance.UnlockTutorial("dig_expended");
                }
                else if(tileName == "Stone Dig")
                {
                    TutorialsManager.Instance.UnlockTutorial("stone_dig_expended");
                }

                UIMessageManager.Instance.ShowMessage(tileName + " has become " + becomeOnEmpty);
                // The replacement is built in this cell and refreshes its own and its neighbours'
                // models. Returning here skips the rest of the tick for this tile.
                Tile emptiedTile = GameManager.Instance.InstantiateTile(board_x, board_y, becomeOnEmpty);
                emptiedTile.UpdateDisplayModelAndNeighbors();
                return;
            }
        }

        #endregion BecomeOnEmpty

        bool destroyed = false;

        #region TooMuchUnrest

        // Starts true and is set false by the ambiance or pollution checks. While false,
        // generation (except unrest), conversion and propagation are skipped.
        bool ignoreAmbience = true;

        // Unrest can only destroy tiles that generate or convert into it. Example with limit 20:
        // holding 5 or more flashes a warning, and holding 20 destroys the tile.
        if (limit[ResourceType.Unrest] > 0)
        {
            if(generates[ResourceType.Unrest] > 0 ||
                conversionTo[ResourceType.Unrest] > 0)
            {
                if (held[ResourceType.Unrest] >= limit[ResourceType.Unrest] && held[ResourceType.Unrest] != 0)
                {
                    destroyed = true;
                    var particles = Instantiate(unrest100ParticlesPrefab, T);
                    particles.Play(); 
                    // Stopping the repeating tick makes sure nothing more happens on this tile
                    // during the 1.5 s delay before ClearTile replaces it.
                    CancelInvoke("UpdateTile");
                    Invoke("ClearTile", 1.5f);
                    UIMessageManager.Instance.ShowMessage("Unrest destroys " + tileName);
                    Overlay.FinishTileTick();
                    return;
                }
                else if (held[ResourceType.Unrest] >= 0.25f * limit[ResourceType.Unrest] && held[ResourceType.Unrest] != 0 && !destroyed)
                {
                    Overlay.FlashNegativeAlert(ResourceType.Unrest);
                }
            }
        }

        #endregion TooMuchUnrest

        #region TooMuchWaste

        // A tile counts as full of waste only when it produces waste and holds exactly its waste
        // limit.
        if (limit[ResourceType.Waste] > 0)
        {
            if (held[ResourceType.Waste] == limit[ResourceType.Waste] && held[ResourceType.Waste] != 0)
            {
                if ((generates[ResourceType.Waste] > 0 ||
                    conversionTo[ResourceType.Waste] > 0))
                {
                    if (!destroyed)
                    {
                        Overlay.FlashNegativeAlert(ResourceType.Waste);
                    }

                    isFullOfWaste = true;
                    statusText = "Too much waste.";
                    if (tileName == "Encampment")
                    {
                        TutorialsManager.Instance.UnlockTutorial("place_landfill");
                    }
                }
                else
                {
                    isFullOfWaste = false;
                }
            }
            else
            {
                isFullOfWaste = false;
            }
        }

        #endregion TooMuchWaste

        #region Ambiance

        // The ambiance and pollution checks share the blocking flag. When both fail, the pollution
        // message overwrites this one.
        if(HeldAmbiance < requiredAmbiance)
        {
            Overlay.FlashAmbianceAlert();
            ignoreAmbience = false;
            statusText = "Insufficient ambiance";
        }

        #endregion Ambiance

        #region Pollution

        if (HeldPollution > pollutionTolerance)
        {
            ignoreAmbience = false;
            statusText = "Too much pollution";
        }

        #endregion Pollution

        #region Generation


        if (IsGenerator)
        {
            foreach (KeyValuePair<ResourceType, int> kV in generates)
            {
                ResourceType index = kV.Key;
                int amount = kV.Value;

                if (amount > 0)
                {
                    // The && binds before the ||, so unrest is generated even when waste, ambiance
                    // or pollution blocks every other resource.
                    if (!isFullOfWaste && ignoreAmbience || index == ResourceType.Unrest)
                    {
                        AddResource(index, amount);
                    }
                }
            }
        }

        #endregion Generation

        //Conversion from lower level to higher level tasks, ie progressing with more intricate resources
        if (ignoreAmbience)
        {
            //Ambiance is used for determining a value for how nice an area is to live in, ie pollution
            //decreases ambiance greatly, while parks and transportation can increase ambiance. We don't
            //convert or propagate until we are meeting ambiance needs
            if (IsConverter && !isFullOfWaste)
            {
                // Conversion runs in two phases. The first pass checks every input and output and
                // queues the amounts, stopping at the first failure. Nothing changes on the tile
                // unless the whole pass succeeds.
                bool convertedThisTick = true;
                bool passedMetabolismCheck = false;

                //Clear these lists which notice which resources have been converted to or from respectively.
                resourcesToSubtract.Clear();
                resourcesToAdd.Clear();

                //First we need to check that all conversion requirements are met.
                for (int i = 0; i < (int)ResourceType.MAX; i++)
                {
                    ResourceType currentType = (ResourceType)i;
                    string resourceName = DataController.Instance.rules.resources[currentType].name;

                    int amountNeeded = conversionFrom[currentType];
                    int amountResult = conversionTo[currentType];

                    if (amountNeeded > 0)
                    {
                        int currentAmount = held[currentType];
                        // Example: an input needs 2 Work while 1 is held. The check fails, the
                        // status names Work, and passedMetabolismCheck unlocks the more_work
                        // tutorial below.
                        if (currentAmount < amountNeeded)
                        {
                            convertedThisTick = false;
                            Overlay.FlashNegativeAlert(ResourceType.MAX);
                            statusText = "Insufficient " + resourceName + " for conversion";
                            if (currentType == ResourceType.Work)
                            {
                                passedMetabolismCheck = true;
                            }
                            break;
                        }
                        else
                        {
                            resourcesToSubtract.Add(currentType, amountNeeded);
                        }
                    }

                    if (amountResult > 0)
                    {
                        // Bankable outputs go to the player's pool, so only non-bankable outputs
                        // need room under limit.
                        bool passingBankableCheck = resourceInfos[currentType].bankable;
                        if (!passingBankableCheck && held[currentType] + amountResult > limit[currentType])
                        {
                            convertedThisTick = false;
                            statusText = "Insufficient space to create more " + resourceName;
                            break;
                        }
                        else
                        {
                            resourcesToAdd.Add(currentType, amountResult);
                        }
                    }
                }

                //If we passed requirements meaning we have enough necessary resources to convert and we
                //have enough space to keep all the results of the conversion, let's remove the requirement
                //resouces and add the result resources.
                if (convertedThisTick)
                {
                    // Inputs are removed before outputs are added. Outputs go through AddResource,
                    // so bankable results reach the player and show a bank alert.
                    foreach (KeyValuePair<ResourceType, int> item in resourcesToSubtract)
                    {
                        ResourceType index = item.Key;
                        held[index] -= item.Value;
                        Overlay.UpdateResourceDisplay(index);
                    }

                    foreach (KeyValuePair<ResourceType, int> item in resourcesToAdd)
                    {
                        ResourceType index = item.Key;
                        AddResource(index, item.Value);

                        if(index == ResourceType.Stone || index == ResourceType.Plastics)
                        {
                            ResourceDictionary storageResources = Player.Instance.resources;
                            if (storageResources[ResourceType.Plastics] >= 5
                                && storageResources[ResourceType.Stone] >= 15)
                            {
                                TutorialsManager.Instance.UnlockTutorial("place_park");
                            }
                        }

                    }

                    // Pollution is charged once per successful conversion.
                    AddPollution(conversionPollution);
                    converted = true;
                }
                else if (passedMetabolismCheck)
                {
                    TutorialsManager.Instance.UnlockTutorial("more_work");
                }

            }

            //Propagation is kind of like 'selling' that takes place every tick, pushing resource out of
            //a tile and into its neighbors, if the tile doesn't share, the tile becomes a sink for the 
            //resource. 'Propagable' resources have a 'consumption' property which limits the amount of 
            //that resource that can be pushed out. Not all resources have a consumption, even if they
            //are sharable. Also, only 'Receivers' and propagation resources can move along a path.
            //Intersections create coordination.
            if (IsPropagater)
            {
                // Bankable resources are skipped because they live in the player's pool rather
                // than on the tile.
                for (int i = 0; i < propagationRate.Count; i++)
                {
                    ResourceType currentType = (ResourceType)i;

                    bool bankable = resourceInfos[currentType].bankable;
                    if (bankable)
                        continue;

                    int currentResourceHeld = held[currentType];
                    int ourPropagationRate = propagationRate[currentType];
                    // At most the smaller of rate and stock moves per tick. A rate of 3 with 2
                    // held sends at most 2 units.
                    int shareAmount = Mathf.Min(ourPropagationRate, currentResourceHeld);

                    if (shareAmount > 0)
                    {
                        if (currentResourceHeld > 0)
                        {
                            eligibleNeighbors.Clear();
                            tilesSentTo.Clear();

                            // The neighbour list is built once per resource, so a neighbour that
                            // fills up during the loop stays in it.
                            if (transmitRadius > 0)
                            {
                                GetEligiblePropagationNeighborsWithRadius(transmitRadius, currentType, eligibleNeighbors);
                            }
                            else
                            {
                                if (propagationDirection == Direction.None)
                                {
                                    GetEligiblePropagationNeighbors(AllDirections, currentType, eligibleNeighbors);
                                }
                                else
                                {
                                    GetEligiblePropagationNeighbors(propagationDirection, currentType, eligibleNeighbors);
                                }
                            }

                            int convertFrom = conversionFrom[currentType];
                            bool canReceive = this.canReceive[currentType];

                            float limit = this.limit[currentType];

                            while(shareAmount > 0 && eligibleNeighbors.Count > 0)
                            {
                                // A neighbour only gets a unit if its fill fraction is below this
                                // tile's. With 6 of 10 held (0.6), a neighbour at 0.5 qualifies
                                // but one at 0.6 doesn't. The fraction is recomputed after every
                                // unit.
                                float sendingPercentage = currentResourceHeld / limit;
                                // A tile that neither converts nor receives this resource acts as
                                // a pure source. An infinite fraction lets it send to any eligible
                                // neighbour whatever their fill.
                                if(convertFrom == 0 && !canReceive)
                                {
                                    sendingPercentage = float.PositiveInfinity;
                                }

                                bool propagated = Propagate(sendingPercentage, currentType, eligibleNeighbors, tilesSentTo, transmitRadius > 0);
                                if(propagated)
                                {
                                    --currentResourceHeld;
                                    --shareAmount;

                                    if(tileName == "Shrubland" && currentType == ResourceType.People)
                                    {
                                        TutorialsManager.Instance.UnlockTutorial("place_encampment");
                                    }
                                }
                                else
                                {
                                    // The first unit that can't be placed ends sharing of this
                                    // resource for the tick.
                                    break;
                                }
                            }

                            // The local count is written back once after the loop. Neighbours were
                            // already credited unit by unit through AddResource.
                            held[currentType] = currentResourceHeld;

                            Overlay.UpdateResourceDisplay(currentType);

                            foreach (Tile item in tilesSentTo)
                            {
                                SendAnimation(T.position, item.T.position, currentType);
                                item.Overlay.UpdateResourceDisplay(currentType);
                            }

                        }//We have some resources to share.
                    }//We can transmit, includes a hold and sharable resource.
                }//Iterate through all possible resources.
            }//Is a propagation tile.
        }//Ignore ambiance

        // Every converter tick that reaches this point is recorded, including ticks blocked by
        // waste, ambiance or pollution, which count as 0. Ticks that return early are not
        // recorded.
        if (IsConverter)
        {
            CurrentEfficiency.Add(converted ? 1 : 0);
            LongTermEfficiency.Add(converted ? 1 : 0);
        }

        Overlay.FinishTileTick();
    }

    /// <summary>
    /// Returns a boolean. If true, the handler has let a neighboring tile accept the resource and 
    /// the resource should be removed from the holding tile.
    /// 
    /// This functions aims to have multiple resource holding tiles each with their own purposes, 
    /// 'helping' a tile as need be and should most likely also prioritize 'converter' tiles that 
    /// subtract that resource if they have no less of said resource than what's available from the 
    /// propagater.
    /// </summary>
    static bool Propagate(float sendingPercentage, ResourceType type, List<Tile> neighbors, HashSet<Tile> tilesSentTo, bool useTransmissionRules)
    {
        // Fill fractions are held / limit. The eligibility filters only admit neighbours with
        // limit above zero, so the division is defined.
        neighborHoldings.Clear();
        float minHolding = float.MaxValue;

        //Figure out the minimum percentage of a neighbor's stock
        for (int i = 0; i < neighbors.Count; i++)
        {
            Tile neighbor = neighbors[i];

            float holdingPercent = ((float)neighbor.held[type] / (float)neighbor.limit[type]);
            neighborHoldings.Add(holdingPercent);

            if (holdingPercent < minHolding)
            {
                minHolding = holdingPercent;
            }
        }

        //If there's room in the neighbor to receive, give the resource to them.
        if (minHolding < sendingPercentage)
        {
            //There might be multiple tiles that qualify as the lowest holding tile, in that case
            //choose one at random.
            int chosenIndex = -1;
            for (int i = 0; i < neighborHoldings.Count; i++)
            {
                // The minimum always matches at least one entry, so chosenIndex is never left at
                // -1.
                if (neighborHoldings[i] == minHolding || (neighbors[i].conversionFrom[type] > 0 && neighborHoldings[i] < 1))
                {
                    // Each later candidate replaces the current pick with probability one half.
                    // With three candidates the last is picked half the time and each of the first
                    // two a quarter of the time.
                    if (chosenIndex == -1 || Random.value > 0.5f)
                    {
                        chosenIndex = i;
                    }
                }
            }

            Tile chosenTile = neighbors[chosenIndex];
            // One unit is sent per call. A failed add means the neighbour couldn't store it, and
            // the caller stops sending this resource.
            if (!chosenTile.AddResource(type, 1))
            {
                return false;
            }
            tilesSentTo.Add(chosenTile);
            return true;
        }

        return false;
    }

    /// <summary>
    /// Emits one particle from the sender, aimed so it covers the distance to the receiver within
    /// the system's constant start lifetime. The vertical velocity is zeroed, so the particle moves
    /// only across the board plane.
    /// </summary>
    void SendAnimation(Vector3 from, Vector3 to, ResourceType currentType)
    {
        ParticleSystem sendingParticles = GameManager.Instance.propagationParticles;
        Color color = GameManager.Instance.resourceColors[(int)currentType];

        float lifetime = sendingParticles.main.startLifetime.constant;
        Vector3 velocity = (to - from) / lifetime;
        velocity.y = 0;
        emitParams.position = from;
        emitParams.velocity = velocity;
        emitParams.startColor = color;
        sendingParticles.Emit(emitParams, 1);
    }

    /// <summary>
    /// A cardinal neighbour qualifies when it has a positive limit for the resource, accepts it,
    /// and isn't full. Neighbours are checked in the order North, South, East, West.
    /// </summary>
    void GetEligiblePropagationNeighbors(Direction directions, ResourceType type, List<Tile> output)
    {
        if ((directions & Direction.North) == Direction.North)
        {
            Tile neighbor = GetNeighbor(Direction.North);
            if (neighbor)
            {
                int neighborLimit = neighbor.limit[type];
                if (neighborLimit > 0 && neighbor.canReceive[type] && neighbor.held[type] < neighborLimit)
                {
                    output.Add(neighbor);
                }
            }
        }

        if ((directions & Direction.South) == Direction.South)
        {
            Tile neighbor = GetNeighbor(Direction.South);
            if (neighbor)
            {
                int neighborLimit = neighbor.limit[type];
                if (neighborLimit > 0 && neighbor.canReceive[type] && neighbor.held[type] < neighborLimit)
                {
                    output.Add(neighbor);
                }
            }
        }

        if ((directions & Direction.East) == Direction.East)
        {
            Tile neighbor = GetNeighbor(Direction.East);
            if (neighbor)
            {
                int neighborLimit = neighbor.limit[type];
                if (neighborLimit > 0 && neighbor.canReceive[type] && neighbor.held[type] < neighborLimit)
                {
                    output.Add(neighbor);
                }
            }
        }

        if ((directions & Direction.West) == Direction.West)
        {
            Tile neighbor = GetNeighbor(Direction.West);
            if (neighbor)
            {
                int neighborLimit = neighbor.limit[type];
                if (neighborLimit > 0 && neighbor.canReceive[type] && neighbor.held[type] < neighborLimit)
                {
                    output.Add(neighbor);
                }
            }
        }

    }

    /// <summary>
    /// Scans the square around the tile, diagonals included. A radius of 2 checks 24 cells and
    /// applies the same eligibility test as the cardinal version.
    /// </summary>
    void GetEligiblePropagationNeighborsWithRadius(int radius, ResourceType type, List<Tile> output)
    {
        for (int i = -radius; i <= radius; i++)
        {
            for (int j = -radius; j <= radius; j++)
            {
                if (i == 0 && j == 0)
                    continue;

                Tile neighbor = GetNeighbor(board_x + i, board_y + j);
                if (neighbor)
                {
                    if (neighbor.limit[type] > 0 && neighbor.canReceive[type] && neighbor.held[type] < neighbor.limit[type])
                    {
                        output.Add(neighbor);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Collects up to 8 surrounding cells. Cells off the board or empty are left out, which
    /// FixedTileTick uses to detect an edge.
    /// </summary>
    void GetNonCardinalNeighbors(List<Tile> output)
    {
        for (int i = -1; i <= 1; i++)
        {
            for (int j = -1; j <= 1; j++)
            {
                if (i == 0 && j == 0)
                    continue;

                Tile neighbor = GetNeighbor(board_x + i, board_y + j);
                if(neighbor)
                {
                    output.Add(neighbor);
                }
            }
        }
    }

    /// <summary>
    /// Positive amounts are capped at 100.
    /// </summary>
    public void AddPollution(int amount)
    {
        HeldPollution += amount;
        if(HeldPollution > 100)
        {
            HeldPollution = 100;
        }
    }

    #region Display Water/Power Path

    /// <summary>
    /// Its bounds height places the icon and the highlight plane in Start.
    /// </summary>
    public Mesh tileMesh;

    /// <summary>
    /// Called at tile construction to show the correct model for pathing. If a neighbor is the same 
    /// tile and capable of propagation, draw an intersection model. Only neighbors who also propagate 
    /// and who are the same index type count. Also updates all neighboring tiles.
    /// </summary>
    public void UpdateDisplayModelAndNeighbors()
    {
        UpdateDisplayModel();

        // Neighbours are refreshed too, because their path shape depends on whether this tile
        // connects to them.
        var neighbors = GetCardinalNeighbors();
        foreach (var neighbor in neighbors)
        {
            neighbor.UpdateDisplayModel();
        }
    }

    /// <summary>
    /// Counts the cardinal neighbours that share this tile's name and can exchange a resource with
    /// it, then shows the matching path model. For example, North and East give model_corner at
    /// rotation 0. With all four, no model is chosen, so model_main shows at rotation 0.
    /// </summary>
    public void UpdateDisplayModel()
    {
        if (allModels == null)
        {
            allModels = new GameObject[6];
            allModels[0] = model_none;
            allModels[1] = model_up;
            allModels[2] = model_straight;
            allModels[3] = model_corner;
            allModels[4] = model_tee;
            allModels[5] = model_main;
        }

        Direction propagationNeighbors = Direction.None;
        int intersectionCount = 0;

        if (CanNeighborIntersectWithUs(Direction.North))
        {
            ++intersectionCount;
            propagationNeighbors |= Direction.North;
        }

        if (CanNeighborIntersectWithUs(Direction.South))
        {
            ++intersectionCount;
            propagationNeighbors |= Direction.South;
        }

        if (CanNeighborIntersectWithUs(Direction.East))
        {
            ++intersectionCount;
            propagationNeighbors |= Direction.East;
        }

        if (CanNeighborIntersectWithUs(Direction.West))
        {
            ++intersectionCount;
            propagationNeighbors |= Direction.West;
        }

        //Based on where the propagable neighbors are, get the correct model and Y axis rotation.
        GameObject model = null;
        if (intersectionCount == 0)
        {
            model = model_none;
        }
        else if (intersectionCount == 1)
        {
            model = model_up;
        }
        else if (intersectionCount == 2)
        {
            if (propagationNeighbors == (Direction.North | Direction.South)
                || propagationNeighbors == (Direction.West | Direction.East))
            {
                model = model_straight;
            }
            else
            {
                model = model_corner;
            }
        }
        else if (intersectionCount == 3)
        {
            model = model_tee;
        }

        float rotation = 0.0f;

        if (model == null)
        {
            model = model_main;
        }
        else
        {
            rotation = intersectionRotationLookupTable[propagationNeighbors];
        }

        //set all models to unactive except the one we want active and update it with the correct rotation.
        for (int i = 0; i < allModels.Length; ++i)
        {
            var othModel = allModels[i];
            // Model slots left unassigned are skipped, so a tile without some variants still
            // works. If the chosen variant is unassigned, though, the rotation line at the end
            // fails.
            if (othModel)
            {
                if (othModel == model)
                {
                    othModel.SetActive(true);
                }
                else
                {
                    othModel.SetActive(false);
                }
            }
        }

        Vector3 rot = Vector3.zero;
        rot.y = rotation;
        model.transform.localEulerAngles = rot;
    }

    /// <summary>
    /// Returns true if a tile in the given direction is the same name as us and is capable of propagating.
    /// </summary>
    bool CanNeighborIntersectWithUs(Direction dir)
    {
        Tile neighborTile = GetNeighbor(dir);

        if (neighborTile && neighborTile.tileName == tileName && CanPropagateWithUs(neighborTile))
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// The same exchange test as CanNeighborIntersectWithUs, without requiring a matching name.
    /// </summary>
    bool CanNeighborPropagateWithUs(Direction dir)
    {
        Tile neighborTile = GetNeighbor(dir);

        return CanPropagateWithUs(neighborTile);
    }

    /// <summary>
    /// True when the other tile is a receiver or propagater and, for some resource, one side can
    /// send it while the other has a positive limit for it and accepts it.
    /// </summary>
    bool CanPropagateWithUs(Tile tile)
    {
        if (tile)
        {
            if (tile.IsReceiver || tile.IsPropagater)
            {
                for (int i = 0; i < (int)ResourceType.MAX; i++)
                {
                    ResourceType type = (ResourceType)i;
                    // 'limit' means we can convert it, 'canReceive' means we can store it, 'propagationRate' means we can send it
                    if ((limit[type] > 0 && canReceive[type] && tile.propagationRate[type] > 0) ||
                        (tile.limit[type] > 0 && tile.canReceive[type] && propagationRate[type] > 0))
                    {
                        return true;
                    }
                }
            }
        }
        return false;
    }

    #endregion

    /// <summary>
    /// North is +y and East is +x. Combined flags and None return null.
    /// </summary>
    public Tile GetNeighbor(Direction dir)
    {
        if (dir == Direction.North)
        {
            return GetNeighbor(board_x, board_y + 1);
        }
        else if (dir == Direction.South)
        {
            return GetNeighbor(board_x, board_y - 1);
        }
        else if (dir == Direction.East)
        {
            return GetNeighbor(board_x + 1, board_y);
        }
        else if (dir == Direction.West)
        {
            return GetNeighbor(board_x - 1, board_y);
        }
        else
        {
            return null;
        }
    }

    /// <summary>
    /// Returns null off the board and for a cell that holds this tile itself. Board cells may also
    /// hold null.
    /// </summary>
    public Tile GetNeighbor(int x, int y)
    {
        if (x < 0 || y < 0 || x >= GameManager.Instance.tilesWidth || y >= GameManager.Instance.tilesHeight ||
            GameManager.Instance.board[x, y] == this)
        {
            return null;
        }

        return GameManager.Instance.board[x, y];
    }

    /// <summary>
    /// Neighbours are collected in the order West, East, South, North, leaving out missing ones.
    /// </summary>
    public List<Tile> GetCardinalNeighbors()
    {
        List<Tile> cardinalNeighbors = new List<Tile>(4);

        Tile neighbor;

        neighbor = GetNeighbor(this.board_x - 1, this.board_y);
        if (neighbor)
        {
            cardinalNeighbors.Add(neighbor);
        }

        neighbor = GetNeighbor(this.board_x + 1, this.board_y);
        if (neighbor)
        {
            cardinalNeighbors.Add(neighbor);
        }

        neighbor = GetNeighbor(this.board_x, this.board_y - 1);//+- determines world handedness i.e. flips on z intead of y
        if (neighbor)
        {
            cardinalNeighbors.Add(neighbor);
        }

        neighbor = GetNeighbor(this.board_x, this.board_y + 1);
        if (neighbor)
        {
            cardinalNeighbors.Add(neighbor);
        }

        return cardinalNeighbors;
    }

    public void ClearAmbiance()
    {
        HeldAmbiance = 0;
    }

    public void AddAmbiance(int amount)
    {
        HeldAmbiance += amount;
    }

    //Cycle propogation direction always starting from None -> North -> East -> South -> West
    public void CyclePropogationDirection()
    {
        if (IsPropagater)
        {
            if (propagationDirection == Direction.None)
            {
                propagationDirection = Direction.North;
            }
            else if (propagationDirection == Direction.North)
            {
                propagationDirection = Direction.East;
            }
            else if (propagationDirection == Direction.East)
            {
                propagationDirection = Direction.South;
            }
            else if (propagationDirection == Direction.South)
            {
                propagationDirection = Direction.West;
            }
            else if (propagationDirection == Direction.West)
            {
                propagationDirection = Direction.None;
            }
            Overlay.UpdatePropagationDirection();
        }
    }

    public void ShowHighlightPlane()
    {
        highlightPlane.SetActive(true);
    }

    public void HideHighlightPlane()
    {
        highlightPlane.SetActive(false);
    }

}
