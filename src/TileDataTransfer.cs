/*
 * Copies a TileLoader's per-resource arrays and scalar settings into dictionaries and fields
 * shaped like Tile's own. Each array gets one entry per ResourceType. Every array is read at
 * indices 0 to ResourceType.MAX - 1, so each one must be at least that long. Integer flags become
 * bools: canBePropagated counts as true only when it is exactly 1, while blocksSight is true for
 * any nonzero value.
 */
using System.Collections.Generic;

public class TileDataTransfer
{
    public ResourceDictionary costTransfer = new ResourceDictionary();
    public ResourceDictionary generatesTransfer = new ResourceDictionary();

    public ResourceDictionary heldTransfer = new ResourceDictionary();
    public ResourceDictionary limitTransfer = new ResourceDictionary();

    public ResourceDictionary conversionFromTransfer = new ResourceDictionary();
    public ResourceDictionary conversionToTransfer = new ResourceDictionary();

    public ResourceDictionary propagationRateTransfer = new ResourceDictionary();

    /// <summary>
    /// Same dictionary shape as Tile.canReceive, with true only where the loader's value is exactly
    /// 1.
    /// </summary>
    public Dictionary<ResourceType, bool> propagateToTransfer = new Dictionary<ResourceType, bool>(new ResourceTypeComparer());

    public List<string> buildOnTransfer = new List<string>();

    public string tileNameTransfer;
    public string description;
    public string modelNameTransfer;

    public int eraRequired;

    public float updateRateTransfer;

    public int instanceLimitTransfer;

    /// <summary>
    /// Reference to a tile taken from the loader's wasPlacedOn.
    /// </summary>
    public Tile placedOnTopOfTransfer;

    public int transmitRadius;

    public int baseAmbiance ;
    public int requiredAmbiance ;

    public int conversionPollution ;
    public int pollutionTolerance ;

    public bool blocksSight;

    public string shopCategory;
    /// <summary>
    /// The constructor overwrites this default with the loader's value.
    /// </summary>
    public string becomeOnEmptyTransfer = string.Empty;

    //Giving us a stopping point at which we can translate scriptable objects
    //into our tile data holder.
    public TileDataTransfer(TileLoader loadedData)
    {
        // The text fields and the era are copied as they are.
        tileNameTransfer = loadedData.tileName;
        description = loadedData.description;
        modelNameTransfer = loadedData.modelName;
        eraRequired = loadedData.eraRequired;

        for (int i = 0; i < (int)ResourceType.MAX; ++i)
        {
            // Entries are added at key (ResourceType)i, so dictionary keys line up with the array
            // indices.
            costTransfer.Add((ResourceType)i, loadedData.costAmounts[i]);

        }

        for (int i = 0; i < (int)ResourceType.MAX; ++i)
        {
            generatesTransfer.Add((ResourceType)i, loadedData.generateAmounts[i]);
        }

        for (int i = 0; i < (int)ResourceType.MAX; ++i)
        {
            heldTransfer.Add((ResourceType)i, loadedData.heldAmounts[i]);
        }

        for (int i = 0; i < (int)ResourceType.MAX; ++i)
        {
            limitTransfer.Add((ResourceType)i, loadedData.limitAmounts[i]);
        }

        for (int i = 0; i < (int)ResourceType.MAX; ++i)
        {
            conversionFromTransfer.Add((ResourceType)i, loadedData.conversionFromAmounts[i]);
        }

        for (int i = 0; i < (int)ResourceType.MAX; ++i)
        {
            conversionToTransfer.Add((ResourceType)i, loadedData.conversionToAmounts[i]);
        }

        for (int i = 0; i < (int)ResourceType.MAX; ++i)
        {
            propagationRateTransfer.Add((ResourceType)i, loadedData.propagationAmounts[i]);
        }

        for (int i = 0; i < (int)ResourceType.MAX; i++)
        {
            propagateToTransfer.Add((ResourceType)i, loadedData.canBePropagated[i] == 1 ? true : false);
        }

        // Each buildOn entry is copied into a new list, so later changes to the loader's array
        // don't reach this list.
        for (int i = 0; i < loadedData.buildOn.Length; i++)
        {
            buildOnTransfer.Add(loadedData.buildOn[i]);
        }

        // The update rate, placement, instance limit, replacement name and transmit radius are
        // copied unchanged.
        updateRateTransfer = loadedData.updateRate;
        placedOnTopOfTransfer = loadedData.wasPlacedOn;
        instanceLimitTransfer = loadedData.instanceLimit;
        becomeOnEmptyTransfer = loadedData.becomeOnEmpty;
        transmitRadius = loadedData.transmitRadius;

        baseAmbiance = loadedData.baseAmbiance;
        requiredAmbiance = loadedData.requiredAmbiance;

        conversionPollution = loadedData.conversionPollution;
        pollutionTolerance = loadedData.pollutionTolerance;

        // Any nonzero value counts as true.
        blocksSight = loadedData.blocksSight == 0 ? false : true;

        shopCategory = loadedData.shopCategory;
    }
}
