/*
 * Hover panel for a placed tile. Show positions it from screen coordinates and fills in the name,
 * the status and the time to the next tick. It then lists an efficiency bar for converters,
 * followed by a bar for each visible resource the tile can hold. Bars come from a pool of
 * TileInfoPanel_Mini_ResourceInfo instances that only grows, and unused bars are hidden.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class TileInfoPanel_Mini : MonoBehaviour {
    public Text tileName;
    public Text tileStatus;
    public Text nextCycleTimeText;
    public Transform resourcesParent;
    public TileInfoPanel_Mini_ResourceInfo resourcePrefab;

    private GameObject Go;
    private RectTransform RT;
    private List<TileInfoPanel_Mini_ResourceInfo> resources =
        new List<TileInfoPanel_Mini_ResourceInfo>();

    public RectTransform scalerT;

    public float xOffset;
    public float yOffset;

    private void Awake() {
        Go = gameObject;
        RT = GetComponent<RectTransform>();

        // One bar exists from the start, so the converter efficiency bar at index 0 never needs a
        // growth check.
        AddResourceBar();
    }

    public void Show(float x, float y, Tile tile) {
        Go.SetActive(true);

        Vector2 anchPos = RT.anchoredPosition;
        Vector2 scalerSize = scalerT.sizeDelta;
        float ourWidth = Screen.width;
        float ourHeight = Screen.height;

        // Screen pixels are scaled to canvas units. With a 1920-pixel screen and a 1280-wide
        // scaler, x = 960 becomes 640 before xOffset is added.
        x = x * scalerSize.x / ourWidth;
        x += xOffset;
        y = y * scalerSize.y / ourHeight;
        y += yOffset;

        anchPos.x = x;
        anchPos.y = y;
        RT.anchoredPosition = anchPos;

        tileName.text = tile.tileName;
        string statusTxt = tile.statusText;
        if (string.IsNullOrEmpty(statusTxt)) {
            statusTxt = "Normal";
        }
        else {
            statusTxt = "<color=orange>" + statusTxt + "</color>";
        }
        tileStatus.text = "Status: " + statusTxt;

        // Period minus the time since the last tick: a period of 5 with the last tick 2s ago shows
        // "Next cycle: 3.0s".
        float timeTillNextCycle = tile.tickPeriod - (Time.time - tile.lastTickTime);
        nextCycleTimeText.text = string.Format("Next cycle: {0:0.0}s", timeTillNextCycle);

        // resources
        int resourcesAmount = 0;
        if (tile.IsConverter) {
            resources[resourcesAmount++].ShowEfficiency(tile.CurrentEfficiency.Average());
        }
        for (int r = 0; r < (int)ResourceType.MAX; r++) {
            ResourceType res = (ResourceType)r;
            if (DataController.Instance.rules.resources[res].hide) {
                continue;
            }
            int limit = tile.limit[res];
            // Only resources with a positive limit get a bar, which also keeps ShowResource from
            // dividing by zero.
            if (limit > 0) {
                int held = tile.held[res];
                if (resources.Count <= resourcesAmount) {
                    AddResourceBar();
                }
                resources[resourcesAmount++].ShowResource(res, held, limit);
            }
        }
        // Bars left over from a previous, longer list are hidden.
        for (int r = resourcesAmount; r < resources.Count; r++) {
            resources[r].Hide();
        }
    }

    public void Hide() {
        Go.SetActive(false);
    }

    private void AddResourceBar() {
        resources.Add(Instantiate(resourcePrefab, resourcesParent));
    }
}
