/*
 * Detail screen for either a tile type or a placed tile. Show(TileLoader) fills in the name,
 * description, thumbnail, tick period and remaining instance count. It also fills six fixed arrays
 * of resource slots (costs, holds, generates, conversion inputs and outputs, conveys), tints each
 * section's background and hides unused slots, leaving the close and sell buttons off. Show(Tile)
 * runs that on the tile's template, then turns the buttons on, decides whether and for how much
 * the tile can be sold, and stretches a full-screen backdrop. SellButtonPressed refunds and
 * replaces Player.tileToReplace.
 */
using UnityEngine;
using UnityEngine.UI;

public class TileInfoScreen : MonoBehaviour {
    /// <summary>
    /// Section background tints: default when a section has entries, red for unaffordable costs or
    /// when none are left, disabled when a section is empty.
    /// </summary>
    public Color defaultBackgroundColor;
    public Color redBackgroundColor;
    public Color disabledBackgroundColor;

    /// <summary>
    /// Each array is a fixed set of UI slots, so resources beyond a section's slot count are not
    /// shown.
    /// </summary>
    public TileInfoScreenResource[] costs;
    public TileInfoScreenResource[] holds;
    public TileInfoScreenResource[] generates;
    public TileInfoScreenResource[] convertFroms;
    public TileInfoScreenResource[] convertTos;
    public TileInfoScreenResource[] conveys;

    public Text tileNameText;
    public Text tileDescriptionText;
    public Text numLeftText;
    public Text tickTimeText;
    public Image tileThumbnail;

    public Image costBackground;
    public Image numLeftBackground;
    public Image holdsBackground;
    public Image generatesBackground;
    public Image convertsBackground;
    public Image conveysBackground;

    public GameObject convertsArrow;
    public GameObject mainGroup;
    public RectTransform screenFillBackground;

    public Button closeButton;
    public Button sellButton;
    /// <summary>
    /// Reads SellTooltip through a callback, so the tooltip always reflects the most recent Show.
    /// </summary>
    private UICallbackTooltips sellButtonTooltipHandler;

    /// <summary>
    /// Both are reset by every Show(TileLoader) and set again by Show(Tile) for placed tiles.
    /// </summary>
    public bool CanSell { get; private set; }
    public string SellTooltip { get; private set; }

    public bool IsOpen { get { return mainGroup.activeSelf; } }
    /// <summary>
    /// Assigned in Awake, so the last instance to wake is the one used.
    /// </summary>
    public static TileInfoScreen Instance { get; private set; }

    private void Awake() {
        Instance = this;
        sellButtonTooltipHandler = sellButton.GetComponent<UICallbackTooltips>();
        sellButtonTooltipHandler.tooltipCallback = GetSellButtonTooltip;
        // Hidden at startup so the screen only opens through Show.
        Hide();
    }

    private bool ShowResourceItem(TileInfoScreenResource[] list, int listIndex, int resourceIndex,
        string label, bool showRed = false) {
        // An out-of-range slot returns false, so the caller's counter stops advancing and further
        // resources for that section are dropped.
        if (listIndex < 0 || listIndex >= list.Length) {
            return false;
        }
        TileInfoScreenResource ui = list[listIndex];
        // resourceIndex selects both the color and the sprite for the resource.
        Color col = UIController.Instance.resourceButtonColors[resourceIndex];
        ui.Show(UIController.Instance.GetResourceSprite(resourceIndex), label, col, showRed);
        return true;
    }

    /// <summary>
    /// Only resources not marked hidden in the rules are listed. Each section fills its slots from
    /// index 0 in resource order.
    /// </summary>
    public void Show(TileLoader t) {
        mainGroup.SetActive(true);

        tileNameText.text = t.tileName;
        tileDescriptionText.text = t.description;

        bool costRed = false;
        int costIndex = 0;
        int holdsIndex = 0;
        int generatesIndex = 0;
        int convertTosIndex = 0;
        int convertFromsIndex = 0;
        int conveysIndex = 0;
        for (int r = 0; r < (int)ResourceType.MAX; r++) {
            ResourceType res = (ResourceType)r;
            if (DataController.Instance.rules.resources[res].hide) {
                continue;
            }
            if (t.costAmounts[r] > 0) {
                // A cost turns red when the player holds less than it, for example 80 plastics
                // against a cost of 100. One red cost tints the whole cost background red.
                bool red = Player.Instance.resources[res] < t.costAmounts[r];
                if (red) {
                    costRed = true;
                }
                // costIndex advances only when a slot was actually filled.
                if (ShowResourceItem(costs, costIndex, r, t.costAmounts[r].ToString(), red)) {
                    costIndex++;
                }
            }
            if (t.limitAmounts[r] > 0 && ShowResourceItem(holds, holdsIndex, r, t.limitAmounts[r].ToString())) {
                holdsIndex++;
            }
            if (t.generateAmounts[r] > 0 && ShowResourceItem(generates, generatesIndex, r, t.generateAmounts[r].ToString())) {
                generatesIndex++;
            }
            if (t.conversionFromAmounts[r] > 0 && ShowResourceItem(convertFroms, convertFromsIndex, r, t.conversionFromAmounts[r].ToString())) {
                convertFromsIndex++;
            }
            if (t.conversionToAmounts[r] > 0 && ShowResourceItem(convertTos, convertTosIndex, r, t.conversionToAmounts[r].ToString())) {
                convertTosIndex++;
            }
            if (t.propagationAmounts[r] > 0 && ShowResourceItem(conveys, conveysIndex, r, t.propagationAmounts[r].ToString())) {
                conveysIndex++;
            }
        }

        // for tint of costs
        if (costIndex > 0) {
            // costRed only matters when at least one cost was shown; with no costs the section
            // gets the disabled tint.
            if (costRed) {
                costBackground.color = redBackgroundColor;
            }
            else {
                costBackground.color = defaultBackgroundColor;
            }
        }
        else {
            costBackground.color = disabledBackgroundColor;
        }
        // Slots beyond those used are hidden so entries from a previously shown tile do not
        // linger.
        for (int r = costIndex; r < costs.Length; r++) {
            costs[r].Hide();
        }

        // tint of holds
        if (holdsIndex > 0) {
            holdsBackground.color = defaultBackgroundColor;
        }
        else {
            holdsBackground.color = disabledBackgroundColor;
        }
        for (int r = holdsIndex; r < holds.Length; r++) {
            holds[r].Hide();
        }

        // tint of generates
        if (generatesIndex > 0) {
            generatesBackground.color = defaultBackgroundColor;
        }
        else {
            generatesBackground.color = disabledBackgroundColor;
        }
        for (int r = generatesIndex; r < generates.Length; r++) {
            generates[r].Hide();
        }

        // tint of convert
        if (convertFromsIndex > 0 || convertTosIndex > 0) {
            // The conversion section counts as filled when either its inputs or its outputs have
            // entries.
            convertsBackground.color = defaultBackgroundColor;
        }
        else {
            convertsBackground.color = disabledBackgroundColor;
        }
        for (int r = convertFromsIndex; r < convertFroms.Length; r++) {
            convertFroms[r].Hide();
        }
        for (int r = convertTosIndex; r < convertTos.Length; r++) {
            convertTos[r].Hide();
        }
        // The arrow between inputs and outputs shows when either side has an entry.
        if (convertTosIndex == 0 && convertFromsIndex == 0) {
            convertsArrow.gameObject.SetActive(false);
        }
        else {
            convertsArrow.gameObject.SetActive(true);
        }

        // tint of conveys
        if (conveysIndex > 0) {
            conveysBackground.color = defaultBackgroundColor;
        }
        else {
            conveysBackground.color = disabledBackgroundColor;
        }
        for (int r = conveysIndex; r < conveys.Length; r++) {
            conveys[r].Hide();
        }

        // update rate time
        tickTimeText.text = "Every\n" + t.updateRate.ToString();

        int numInstancesOfThis;
        // A tile name absent from numOfEachTile counts as zero placed.
        if (!GameManager.Instance.numOfEachTile.TryGetValue(t.tileName, out numInstancesOfThis)) {
            numInstancesOfThis = 0;
        }
        // With an instanceLimit of 3 and 3 placed, this shows "0\nLeft" in red. Only a value of
        // exactly 0 triggers the red tint.
        int numLeft = t.instanceLimit - numInstancesOfThis;
        numLeftText.text = numLeft + "\nLeft";
        if (numLeft == 0) {
            numLeftBackground.color = redBackgroundColor;
            numLeftText.color = Color.red;
        }
        else {
            numLeftBackground.color = defaultBackgroundColor;
            numLeftText.color = Color.white;
        }

        tileThumbnail.sprite = GameManager.Instance.GetTileThumbnail(t.tileName);

        // The type preview offers no close or sell action; Show(Tile) turns them back on
        // afterwards.
        closeButton.gameObject.SetActive(false);
        sellButton.gameObject.SetActive(false);
        CanSell = false;
        SellTooltip = string.Empty;
        screenFillBackground.gameObject.SetActive(false);
    }

    public void Show(Tile tile) {
        // Fills everything from the tile's shared template first, which also resets the buttons
        // and the sell state.
        Show(GameManager.Instance.allTiles[tile.tileName]);

        closeButton.gameObject.SetActive(true);
        sellButton.gameObject.SetActive(true);

        // Tiles in the Digs category, or with no shop category, cannot be sold. The button stays
        // visible but cannot be clicked, and the tooltip explains why.
        if (tile.shopCategory == "Digs") {
            CanSell = false;
            sellButton.interactable = false;
            SellTooltip = "You cannot destroy digs.";
        }
        else if (string.IsNullOrEmpty(tile.shopCategory)) {
            CanSell = false;
            sellButton.interactable = false;
            SellTooltip = "You cannot destroy this tile.";
        }
        else {
            CanSell = true;
            sellButton.interactable = true;

            // The refund is the tile's plastics cost, so a cost of 40 gives a tooltip promising 40
            // plastics. A zero cost leaves the amount out.
            int refunded = tile.cost[ResourceType.Plastics];
            if (refunded > 0) {
                SellTooltip = "Destroy the tile and regain " + refunded + " plastics.";
            }
            else {
                SellTooltip = "Destroy the tile.";
            }
        }

        screenFillBackground.gameObject.SetActive(true);
        Vector2 backgroundSize = screenFillBackground.sizeDelta;
        // The backdrop is sized to the screen in pixels on every Show, so it follows resolution
        // changes.
        backgroundSize.x = Screen.width;
        backgroundSize.y = Screen.height;
        screenFillBackground.sizeDelta = backgroundSize;
    }

    public void Hide() {
        mainGroup.SetActive(false);
    }

    public void CloseButtonPressed() {
        Hide();
    }

    public string GetSellButtonTooltip() {
        return SellTooltip;
    }

    public void SellButtonPressed() {
        // Sells Player.tileToReplace, which need not be the tile passed to Show. The refund
        // follows the same rule as the tooltip.
        Tile oldTile = Player.Instance.tileToReplace;
        int refundAmount = oldTile.cost[ResourceType.Plastics];
        if (refundAmount > 0) {
            Player.Instance.resources[ResourceType.Plastics] += refundAmount;
            UIMessageManager.Instance.ShowMessage("You receive " + refundAmount + " plastics.");
        }

        string onTopOfThisName = oldTile.isPlacedOn;
        // The sold tile is replaced, at the same board position, by a new tile of the type named
        // in isPlacedOn.
        Tile newTile = GameManager.Instance.InstantiateTile(
            oldTile.board_x,
            oldTile.board_y,
            onTopOfThisName
            );
        newTile.UpdateDisplayModelAndNeighbors();
        Hide();
    }
}
