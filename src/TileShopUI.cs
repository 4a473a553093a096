/*
 * Runs the tile shop menu. Startup groups the level's allowed tiles by shop category and hides
 * category buttons that have nothing to sell. A category click fills a pooled set of tile buttons,
 * and a tile click sets CurrentTile and hands it to the to-buy panel. Awake must run before
 * Startup, because it builds the category button map that Startup hides buttons from. Other UI
 * reads the open category and CurrentTile, and Close clears both; OpenToTile drives the same
 * category and tile steps from code.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class TileShopUI : MonoBehaviour {
    public static TileShopUI Instance { get; private set; }

    public GameObject tileButtonsGroup;
    public RectTransform categoriesHighlight;
    public RectTransform tilesHighlight;
    public RectTransform shopTilesParent;
    public UIButton_ShopTile shopTilePrefab;
    public GameObject categoryButtonsParent;

    // One per data item
    List<UIButton_ShopTile> shopTiles = new List<UIButton_ShopTile>();

    /// <summary>
    /// Filled once by Startup. It only has keys for categories that received at least one tile.
    /// </summary>
    Dictionary<string, List<TileLoader>> tilesByCategory = new Dictionary<string, List<TileLoader>>();
    Dictionary<string, UIButton_ShopCatergory> categoryButtons = new Dictionary<string, UIButton_ShopCatergory>();
    /// <summary>
    /// An empty string means no category is open; IsCategorySelected reads this.
    /// </summary>
    string currentCategory = string.Empty;
    public bool IsCategorySelected => !string.IsNullOrEmpty(currentCategory);
    public bool IsTileSelected => CurrentTile != null;
    public TileLoader CurrentTile { get; private set; }

    void Awake() {
        Instance = this;
        categoriesHighlight.gameObject.SetActive(false);
        tilesHighlight.gameObject.SetActive(false);

        // Buttons found under the parent are keyed by their shopCategory. If two buttons share a
        // category, only the last one stays in the map.
        UIButton_ShopCatergory[] buttons = categoryButtonsParent.GetComponentsInChildren<UIButton_ShopCatergory>();
        foreach (UIButton_ShopCatergory button in buttons) {
            categoryButtons[button.shopCategory] = button;
        }
    }

    public void Startup(TileLoader[] tiles) {
        // Sort tiles by category
        LevelManager.LevelData levelData = LevelManager.Instance.GetCurrentLevel();
        // A null or empty allowed list means every tile that has a category is offered. Otherwise
        // only the listed tile names are offered.
        List<string> allowedTiles = levelData.allowedTiles;
        foreach (TileLoader loader in tiles) {
            if (string.IsNullOrEmpty(loader.shopCategory)) {
                continue;
            }

            if (allowedTiles != null && allowedTiles.Count > 0) {
                if (!allowedTiles.Contains(loader.tileName)) {
                    continue;
                }
            }

            List<TileLoader> l;
            if (!tilesByCategory.TryGetValue(loader.shopCategory, out l)) {
                l = new List<TileLoader>();
                tilesByCategory[loader.shopCategory] = l;
            }

            l.Add(loader);
        }

        // Display the backdrops first
        foreach (string category in tilesByCategory.Keys) {
            List<TileLoader> l = tilesByCategory[category];
            // Reversing puts the last loaded tile of each category first in the shop.
            l.Reverse();
        }

        // Remove empty categories
        foreach (KeyValuePair<string, UIButton_ShopCatergory> kv in categoryButtons) {
            // A button whose category got no tiles is hidden, so it can't be clicked.
            if (!tilesByCategory.ContainsKey(kv.Key)) {
                kv.Value.gameObject.SetActive(false);
            }
        }
    }

    public void OnCategorySelected(UIButton_ShopCatergory b, bool dontClose = false, bool playSound = true) {
        // Unselect happens when a category button is clicked a 2nd time
        if (currentCategory == b.shopCategory) {
            // dontClose lets OpenToTile reselect the already open category without closing it. In
            // that case the current tile buttons are left as they are.
            if (!dontClose) {
                Close();
            }
            return;
        }

        if (playSound) {
            AudioManager.PlayEffectClip("buy_category_select", true);
        }
        // Picking a new category drops any tile selection and hides the to-buy panel before the
        // new list is shown.
        tilesHighlight.gameObject.SetActive(false);
        UIController.Instance.toBuyPanel.Hide();
        CurrentTile = null;
        categoriesHighlight.gameObject.SetActive(true);
        categoriesHighlight.position = b.transform.position;
        currentCategory = b.shopCategory;

        List<TileLoader> l = tilesByCategory[b.shopCategory];
        if ((l == null) || (l.Count == 0)) {
            Debug.LogWarning($"TileShopUI - No tiles found for category: {b.shopCategory}");
            tileButtonsGroup.SetActive(false);
            return;
        }

        // Make enough UI views
        tileButtonsGroup.SetActive(true);
        // Tile buttons are pooled. With 5 buttons and 3 tiles, buttons 3 and 4 are hidden; with 2
        // buttons and 6 tiles, 4 more are created. The pool never shrinks.
        if (shopTiles.Count > l.Count) {
            // Destroy/recycle some
            for (int i = l.Count; i < shopTiles.Count; i ++) {
                shopTiles[i].gameObject.SetActive(false);
            }

        } else if (shopTiles.Count < l.Count) {
            // Instantiate some
            for (int i = l.Count - shopTiles.Count; i > 0; i --) {
                UIButton_ShopTile newButton = Instantiate(this.shopTilePrefab, tileButtonsGroup.transform);
                shopTiles.Add(newButton);
            }
        }

        // Display tile prefabs
        for (int i = 0; i < l.Count; i ++) {
            // The first l.Count buttons are shown and loaded in list order, so button i shows tile
            // i.
            shopTiles[i].gameObject.SetActive(true);
            shopTiles[i].LoadData(l[i]);
        }
    }

    /// <summary>
    /// The highlight copies the clicked button's position, so that button must already be laid out.
    /// </summary>
    public void OnTileSelected(UIButton_ShopTile button, TileLoader tileData) {
        tilesHighlight.gameObject.SetActive(true);
        tilesHighlight.position = button.transform.position;
        CurrentTile = tileData;
        UIController.Instance.toBuyPanel.SetTileToBuy(tileData);
        AudioManager.PlayEffectClip("buy_tile_select", true);
    }

    /// <summary>
    /// Every check that fails returns before anything changes. A tile not allowed in this level, an
    /// unknown category or an unknown tile name leaves the shop as it was.
    /// </summary>
    public void OpenToTile (string categoryName, string tileName) {
        List<string> allowedTiles = LevelManager.Instance.GetCurrentLevel().allowedTiles;
        if (allowedTiles != null && allowedTiles.Count > 0) {
            if (!allowedTiles.Contains(tileName)) {
                return;
            }
        }

        if (!categoryButtons.ContainsKey(categoryName)) {
            Debug.LogWarning($"Tried to open shop to missing category: {categoryName}");
            return;
        }

        UIButton_ShopCatergory buttonResult = categoryButtons[categoryName];

        TileLoader tileResult = null;
        foreach (TileLoader loader in tilesByCategory[categoryName]) {
            if (loader.tileName == tileName) {
                tileResult = loader;
                break;
            }
        }

        if (tileResult == null) {
            Debug.LogWarning($"Tried to open shop to missing tile `{tileName}` in category: {categoryName}");
            return;
        }

        // Do the category click first (this selects and populates the tiles)
        OnCategorySelected(buttonResult, true, false);

        // Find the matching tile button
        UIButton_ShopTile buttonTileResult = null;
        // Only active buttons are searched, because hidden pooled buttons can still hold tiles
        // from an earlier category. The forced layout rebuild that follows puts newly shown
        // buttons in their final place before OnTileSelected copies a button position to the
        // highlight.
        foreach (UIButton_ShopTile tileButton in shopTiles) {
            if (tileButton.gameObject.activeSelf && tileButton.data.tileName == tileName) {
                buttonTileResult = tileButton;
                break;
            }
        }

        // Fix the layout
        LayoutRebuilder.ForceRebuildLayoutImmediate(shopTilesParent);

        // Then do the tile click
        OnTileSelected(buttonTileResult, tileResult);
    }

    /// <summary>
    /// Returns the shop to the no-category state, hides the to-buy panel and, if it is open, the
    /// tile info screen. The deselect sound plays on every call.
    /// </summary>
    public void Close() {
        AudioManager.PlayEffectClip("buy_category_deselect", true);
        currentCategory = string.Empty;
        categoriesHighlight.gameObject.SetActive(false);
        tileButtonsGroup.SetActive(false);
        CurrentTile = null;
        tilesHighlight.gameObject.SetActive(false);
        UIController.Instance.toBuyPanel.Hide();

        //Close the tile info panel
        if (TileInfoScreen.Instance.IsOpen) {
            TileInfoScreen.Instance.Hide();
        }
    }
}
