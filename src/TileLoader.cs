/*
 * Serializable data describing one tile type, with TileLoaderContainer holding an array of them as
 * one object. Most fields are hidden from the Unity inspector but are still serialized, since
 * HideInInspector only affects display.
 */
using System;
using UnityEngine;

[System.Serializable]
public class TileLoader
{
    [HideInInspector] public string tileName;
    [HideInInspector] public string description;
    [HideInInspector] public int transmitRadius;
    [HideInInspector] public string modelName;
    [HideInInspector] public int eraRequired;

    [HideInInspector] public int[] costAmounts;
    [HideInInspector] public int[] generateAmounts;
    [HideInInspector] public int[] heldAmounts;
    [HideInInspector] public int[] limitAmounts;
    [HideInInspector] public int[] conversionFromAmounts;
    [HideInInspector] public int[] conversionToAmounts;
    [HideInInspector] public int[] propagationAmounts;
    [HideInInspector] public int[] canBePropagated;
    [HideInInspector] public string[] buildOn;

    [HideInInspector] public float updateRate;
    [HideInInspector] public int startingTile;
    [HideInInspector] public int instanceLimit;
    [HideInInspector] public string becomeOnEmpty;
	
	/// <summary>
	/// These six fields carry no HideInInspector, so they appear in the inspector.
	/// </summary>
	public int baseAmbiance;
	public int requiredAmbiance;
	public int conversionPollution;
	public int pollutionTolerance;
	public int blocksSight;
	public string shopCategory;

    [HideInInspector] public Tile wasPlacedOn;


}

/// <summary>
/// Wraps the tile entries in one serializable object with a single array field.
/// </summary>
[System.Serializable]
public class TileLoaderContainer{
    [HideInInspector] public TileLoader[] tiles;
}
