/*
 * Lays out the game scene in code: camera, input, the game manager, the player and three canvases
 * (the HUD, the mouse canvas and the windows canvas), then fills the UIController, shop, tile info
 * screen and popup windows with the objects and references they read. Build runs top to bottom,
 * creating each object through Ui and storing it in a component field, so later steps can hand
 * earlier objects on, such as the shared sprites and colors, the windows scaler and the camera's
 * scanlines filter. The Prefabs fields are read here and stay null until Prefabs.Register assigns
 * them, so Register has to have run first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Video;

// Scene 1: the board, the player and the game's UI.
static class GameScene
{
    /// <summary>
    /// Number of real resource types, taken from the MAX member. Inside this class the name hides
    /// UnityEngine.Resources, which is why the loads below spell out UnityEngine.Resources in full.
    /// </summary>
    const int Resources = (int)ResourceType.MAX;

    /// <summary>
    /// Parses the TilesData text asset with Json.NET into a TileLoaderContainer and returns its
    /// tiles array; the asset is loaded and parsed again on every call, and both BuildShop and
    /// Prefabs.Register call it.
    /// </summary>
    public static TileLoader[] TilesData()
    {
        return JsonConvert.DeserializeObject<TileLoaderContainer>(UnityEngine.Resources.Load<TextAsset>("TilesData").text).tiles;
    }

    public static void Build()
    {
        var camera = Ui.Obj("Main Camera");
        camera.tag = "MainCamera";
        camera.transform.position = new Vector3(0, 500, 0);
        camera.AddComponent<Camera>().orthographicSize = 360;
        camera.AddComponent<CameraControl>();
        // The scanlines filter is kept so the cursor manager built at the end of Build can be
        // handed it.
        var scanlines = camera.AddComponent<CameraFilterPack_TV_ARCADE_3>();
        Ui.Obj("EventSystem").AddComponent<EventSystem>();
        Ui.Obj("Game Input").AddComponent<GameInput>();

        // One sprite per resource, named after its enum member, so sprites[r] matches
        // (ResourceType)r; the same array goes to the GameManager, the UIController and the
        // resource overlay buttons.
        var sprites = Ui.Array(Resources, i => Ui.Sprite(((ResourceType)i).ToString()));
        // Colors run from red toward green by index: index 0 is pure red and the last index sits
        // (Resources - 1) / Resources of the way, so it never reaches pure green. The float cast
        // keeps i / Resources from being integer division, which would give 0, and so red, for
        // every index.
        var colors = Ui.Array(Resources, i => Color.Lerp(Color.red, Color.green, i / (float)Resources));

        var gm = Ui.Obj("Game Manager").AddComponent<GameManager>();
        gm.defaultTilePrefab = Prefabs.DefaultTile;
        gm.tileParentPrefab = Prefabs.TileParent;
        gm.propagationParticles = Ui.Obj("Propagation Particles").AddComponent<ParticleSystem>();
        gm.resourceColors = colors;
        gm.resourceSprites = sprites;
        gm.defaultTileMaterial = new Material(Shader.Find("Standard"));
        gm.defaultTileThumbnail = Ui.Sprite("Tile");

        var player = Ui.Obj("Player").AddComponent<Player>();
        player.transmitRadiusCube = Ui.Obj("Transmit Radius Cube");

        var hud = Ui.Add<Canvas>("Game UI", null);
        var mouse = Ui.Add<Canvas>("Mouse Canvas", null);
        var windows = Ui.Add<Canvas>("Windows", null).transform;
        // Ui.Add builds every canvas on a RectTransform object, so this cast holds. The scaler is
        // sized to the screen once, at build time, and is shared by the mini info panel, the
        // to-buy panel and the video screen.
        var scaler = (RectTransform)windows;
        scaler.sizeDelta = new Vector2(UnityEngine.Screen.width, UnityEngine.Screen.height);

        var ui = hud.gameObject.AddComponent<UIController>();
        ui.mainUiCanvas = hud;
        ui.mouseCanvas = mouse;
        ui.resourceSprites = sprites;
        ui.invalidResourceSprite = Ui.Sprite("Invalid");
        ui.efficiencySprite = Ui.Sprite("Efficiency");
        ui.resourceButtonColors = colors.ToList();
        ui.lookWhereImLooking = camera.transform;
        ui.timeButtonSelectedColor = Color.white;
        ui.timeButtonDarkColor = Color.black;
        ui.ambianceBaseColor = Color.white;
        ui.ambianceHighColor = Color.green;
        ui.ambianceLowColor = Color.red;
        ui.pollutionColor = Color.black;
        ui.efficiencyVeryLowColor = Color.red;
        ui.efficiencyLowColor = Color.yellow;
        ui.efficiencyMediumColor = Color.white;
        ui.efficiencyHighColor = Color.green;
        ui.gameTimer = Ui.Text("Timer", hud.transform);
        ui.scoreText = Ui.Text("Score", hud.transform);
        ui.goalText = Ui.Text("Goal", hud.transform);
        // The cheat notice is built with its text and then hidden at once.
        ui.cheatText = Ui.Text("Cheats", hud.transform, "Cheats on").gameObject;
        ui.cheatText.SetActive(false);
        ui.floatingTextPrefab = Prefabs.FloatingText;
        var tickTock = Ui.Obj("Tick Tock", hud.transform).AddComponent<AudioSource>();
        tickTock.clip = UnityEngine.Resources.Load<AudioClip>("Audio/tick_tock");
        var options = AppManager.Instance.LoadOptionsData();
        // Volume is the product of the two saved option values: for example 0.8 master and 0.5
        // effects give 0.4. It is read once, while the scene is built.
        tickTock.volume = options.masterVolume * options.effectsVolume;
        ui.tickTockAudio = tickTock;

        var overlays = new List<TileOverlaySelectionButton>();
        // The four non-resource overlay modes come first; each gets ResourceType.MAX as its
        // resource, a value past every real type, and a sprite named after its mode.
        foreach (var mode in new[] { UIController.TileOverlayMode.Off, UIController.TileOverlayMode.CurrentEfficiency, UIController.TileOverlayMode.Ambiance, UIController.TileOverlayMode.Pollution })
        {
            overlays.Add(OverlayButton("Overlay " + mode, hud.transform, mode, ResourceType.MAX, Ui.Sprite(mode.ToString())));
        }
        // Then one Resource-mode button per resource in enum order, so overlayButtons[4 + r] is
        // the button for resource r.
        for (int r = 0; r < Resources; r++)
        {
            overlays.Add(OverlayButton("Overlay " + (ResourceType)r, hud.transform, UIController.TileOverlayMode.Resource, (ResourceType)r, sprites[r]));
        }
        ui.overlayButtons = overlays.ToArray();
        ui.overlayButtonHighlight = Ui.Panel("Overlay Highlight", hud.transform, false).GetComponent<RectTransform>();

        ui.pauseButton = GeneralButton("Pause", hud.transform, "Pause");
        ui.metricButton_Environment = GeneralButton("Environment", hud.transform, "Environment");
        ui.metricButton_Population = GeneralButton("Population", hud.transform, "Population");
        // 1 << i gives 1, 2, 4 and 8, so the buttons are named Speed 1x, Speed 2x, Speed 4x and
        // Speed 8x. GeneralButton also uses that name as the sprite name, while all four share the
        // hover label Speed.
        ui.timeButtons = Ui.Array(4, i => GeneralButton("Speed " + (1 << i) + "x", hud.transform, "Speed"));

        // The info, quit and game-over screens sit on the windows canvas and start inactive; the
        // HUD's Info button is wired to OpenInfoScreen.
        ui.infoScreen = Ui.Panel("Info Screen", windows, false);
        Ui.Text("Info Text", ui.infoScreen.transform, "Tiles make, convert and pass on resources. Hover a tile to see what it holds; click it for its details. R turns a tile's flow, C copies a tile into the shop, H hides the interface, Escape pauses.");
        Ui.Button("Close Info", ui.infoScreen.transform, "Close", ui.CloseInfoScreen);
        Ui.Button("Info", hud.transform, "Info", ui.OpenInfoScreen);

        ui.quitScreen = Ui.Panel("Quit Screen", windows, false);
        Ui.Text("Quit Text", ui.quitScreen.transform, "Paused");
        // Both pause-screen buttons go through CloseQuitScreen: false for Resume, true for Quit to
        // menu.
        Ui.Button("Resume", ui.quitScreen.transform, "Resume", () => ui.CloseQuitScreen(false));
        Ui.Button("Quit To Menu", ui.quitScreen.transform, "Quit to menu", () => ui.CloseQuitScreen(true));

        ui.gameOverScreen = Ui.Add<GameOverScreen>("Game Over Screen", windows);
        // Only the inner group starts inactive; the GameOverScreen object itself stays active and
        // holds references to that group and its two score texts.
        ui.gameOverScreen.mainGroup = Ui.Panel("Game Over", ui.gameOverScreen.transform, false);
        Ui.Text("Game Over Title", ui.gameOverScreen.mainGroup.transform, "Time's up!");
        ui.gameOverScreen.scoreText = Ui.Text("Final Score", ui.gameOverScreen.mainGroup.transform);
        ui.gameOverScreen.highScoreText = Ui.Text("High Score", ui.gameOverScreen.mainGroup.transform);
        Ui.Button("Done", ui.gameOverScreen.mainGroup.transform, "Done", ui.gameOverScreen.OnDoneClicked);

        // The mini info panel and the to-buy panel sit on the mouse canvas, and both get the
        // windows scaler.
        ui.infoPanelMini = BuildInfoPanelMini(mouse.transform, scaler);
        ui.toBuyPanel = Ui.Add<ToBuyPanel>("To Buy Panel", mouse.transform);
        ui.toBuyPanel.thumbnailImage = Ui.Image("To Buy Thumbnail", ui.toBuyPanel.transform);
        ui.toBuyPanel.text = Ui.Text("To Buy", ui.toBuyPanel.transform);
        ui.toBuyPanel.scalerT = scaler;

        // Later siblings are drawn over earlier ones on a canvas, so the tile info screen and the
        // windows built next end up above the info, quit and game-over screens.
        BuildShop(hud.transform);
        BuildTileInfoScreen(windows);
        BuildWindows(windows, scaler);

        // The message manager uses its own transform as the parent for new messages.
        var messages = Ui.Add<UIMessageManager>("Messages", hud.transform);
        messages.messagePrefab = Prefabs.Message;
        messages.messagesParent = messages.transform;

        // The cursor becomes the last child of the mouse canvas, so it draws above the panels
        // placed there before it.
        MenuScene.BuildCursor(mouse.transform, scanlines);
    }

    /// <summary>
    /// Builds a typed overlay button through Ui.Button&lt;T&gt;, which adds no click listener and
    /// so no click sound, drawn with the given sprite and tagged with its mode and resource.
    /// </summary>
    static TileOverlaySelectionButton OverlayButton(string name, Transform parent, UIController.TileOverlayMode mode, ResourceType type, Sprite sprite)
    {
        var button = Ui.Button<TileOverlaySelectionButton>(name, parent);
        button.GetComponent<Image>().sprite = sprite;
        button.mode = mode;
        button.resourceType = type;
        return button;
    }

    /// <summary>
    /// Builds a HUD button whose sprite is looked up by the object's own name; like every typed
    /// button it gets no onClick listener here.
    /// </summary>
    static UIButton_General GeneralButton(string name, Transform parent, string hoverLabel)
    {
        var button = Ui.Button<UIButton_General>(name, parent);
        button.GetComponent<Image>().sprite = Ui.Sprite(name);
        button.hoverLabel = hoverLabel;
        return button;
    }

    /// <summary>
    /// Builds the hover panel with name, status and next-cycle texts and an empty Mini Resources
    /// panel; the panel is given the ResourceInfo prefab for its resource rows rather than having
    /// rows built here.
    /// </summary>
    static TileInfoPanel_Mini BuildInfoPanelMini(Transform parent, RectTransform scaler)
    {
        var panel = Ui.Add<TileInfoPanel_Mini>("Tile Info Mini", parent);
        panel.tileName = Ui.Text("Mini Tile Name", panel.transform);
        panel.tileStatus = Ui.Text("Mini Status", panel.transform);
        panel.nextCycleTimeText = Ui.Text("Mini Next Cycle", panel.transform);
        panel.resourcesParent = Ui.Panel("Mini Resources", panel.transform).transform;
        panel.resourcePrefab = Prefabs.ResourceInfo;
        panel.scalerT = scaler;
        return panel;
    }

    /// <summary>
    /// Builds the shop with its two highlights, an inactive tile button group and one category
    /// button per distinct non-empty shopCategory in TilesData. Distinct keeps first-seen order, so
    /// categories appear as they first occur in the data, and tiles with a null or empty category
    /// add no button. Each category button's sprite is named after its category.
    /// </summary>
    static void BuildShop(Transform parent)
    {
        var shop = Ui.Add<TileShopUI>("Shop", parent);
        shop.categoriesHighlight = Ui.Panel("Category Highlight", shop.transform).GetComponent<RectTransform>();
        shop.tilesHighlight = Ui.Panel("Tile Highlight", shop.transform).GetComponent<RectTransform>();
        shop.tileButtonsGroup = Ui.Panel("Shop Tiles", shop.transform, false);
        shop.shopTilesParent = shop.tileButtonsGroup.GetComponent<RectTransform>();
        shop.shopTilePrefab = Prefabs.ShopTile;
        shop.categoryButtonsParent = Ui.Panel("Shop Categories", shop.transform);
        foreach (string category in TilesData().Select(t => t.shopCategory).Where(c => !string.IsNullOrEmpty(c)).Distinct())
        {
            var button = Ui.Button<UIButton_ShopCatergory>(category, shop.categoryButtonsParent.transform);
            button.GetComponent<Image>().sprite = Ui.Sprite(category);
            button.shopCategory = category;
        }
    }

    /// <summary>
    /// Makes four resource slots for one row of the tile info screen, named like Cost 1 to Cost 4,
    /// each an Image carrying a TileInfoScreenResource and a child amount text.
    /// </summary>
    static TileInfoScreenResource[] ResourceItems(string name, Transform parent)
    {
        return Ui.Array(4, i =>
        {
            var image = Ui.Image(name + " " + (i + 1), parent);
            var item = image.gameObject.AddComponent<TileInfoScreenResource>();
            item.image = image;
            item.text = Ui.Text(name + " " + (i + 1) + " Amount", image.transform);
            return item;
        });
    }

    /// <summary>
    /// Builds the tile info screen: a main group holding name, description, count and cycle texts,
    /// a thumbnail, the section backgrounds and six rows of four resource slots. Close and Sell
    /// call the screen's own handlers; the sell tooltip text is a child of the group rather than of
    /// the Sell button.
    /// </summary>
    static void BuildTileInfoScreen(Transform parent)
    {
        var screen = Ui.Add<TileInfoScreen>("Tile Info Screen", parent);
        screen.defaultBackgroundColor = Color.white;
        screen.redBackgroundColor = Color.red;
        screen.disabledBackgroundColor = Color.black;
        var group = Ui.Panel("Tile Info", screen.transform).transform;
        screen.mainGroup = group.gameObject;
        screen.screenFillBackground = Ui.Panel("Tile Info Background", group).GetComponent<RectTransform>();
        screen.tileNameText = Ui.Text("Tile Name", group);
        screen.tileDescriptionText = Ui.Text("Tile Description", group);
        screen.numLeftText = Ui.Text("Tiles Left", group);
        screen.tickTimeText = Ui.Text("Cycle Time", group);
        screen.tileThumbnail = Ui.Image("Tile Thumbnail", group);
        screen.costBackground = Ui.Image("Cost Background", group);
        screen.numLeftBackground = Ui.Image("Tiles Left Background", group);
        screen.holdsBackground = Ui.Image("Holds Background", group);
        screen.generatesBackground = Ui.Image("Generates Background", group);
        screen.convertsBackground = Ui.Image("Converts Background", group);
        screen.conveysBackground = Ui.Image("Conveys Background", group);
        screen.costs = ResourceItems("Cost", group);
        screen.holds = ResourceItems("Holds", group);
        screen.generates = ResourceItems("Generates", group);
        screen.convertFroms = ResourceItems("Converts From", group);
        screen.convertTos = ResourceItems("Converts To", group);
        screen.conveys = ResourceItems("Conveys", group);
        screen.convertsArrow = Ui.Text("Converts Arrow", group, "->").gameObject;
        screen.closeButton = Ui.Button("Close Tile Info", group, "Close", screen.CloseButtonPressed);
        screen.sellButton = Ui.Button("Sell", group, "Sell", screen.SellButtonPressed);
        screen.sellButton.gameObject.AddComponent<UICallbackTooltips>().text = Ui.Text("Sell Tooltip", group);
    }

    /// <summary>
    /// Builds the alert box, the perk window, the tutorial window with its tips button and the
    /// in-level video screen. The perk and video groups start inactive; the alert and tutorial
    /// groups start active.
    /// </summary>
    static void BuildWindows(Transform parent, RectTransform scaler)
    {
        var alert = Ui.Add<AlertBox>("Alert Box", parent);
        alert.mainGroup = Ui.Panel("Alert", alert.transform);
        alert.titleText = Ui.Text("Alert Title", alert.mainGroup.transform);
        alert.bodyText = Ui.Text("Alert Text", alert.mainGroup.transform);
        // The button label starts empty; its Text is fetched from the children, since the button
        // object itself holds none, and the true flag finds it even while inactive.
        alert.buttonText = Ui.Button("Alert Button", alert.mainGroup.transform, "", alert.Close).GetComponentInChildren<Text>(true);

        var perks = Ui.Add<PerkSelectionWindow>("Perk Window", parent);
        perks.mainGroup = Ui.Panel("Perks", perks.transform, false);
        Ui.Text("Perks Title", perks.mainGroup.transform, "Choose a perk");
        Ui.Button("Perk 1", perks.mainGroup.transform, "Start with 100 more plastics", perks.SelectPerk1);
        Ui.Button("Perk 2", perks.mainGroup.transform, "Parks cost half", perks.SelectPerk2);
        Ui.Button("Perk 3", perks.mainGroup.transform, "Logging sites work twice as fast", perks.SelectPerk3);
        Ui.Button("Perk 4", perks.mainGroup.transform, "Trails cost nothing", perks.SelectPerk4);
        Ui.Button("Perk 5", perks.mainGroup.transform, "Conversions make no waste", perks.SelectPerk5);

        var tutorials = Ui.Add<TutorialWindow>("Tutorial Window", parent);
        tutorials.mainGroup = Ui.Panel("Tutorials", tutorials.transform);
        tutorials.buttonsGroupT = Ui.Panel("Tutorial Buttons", tutorials.mainGroup.transform).transform;
        tutorials.tutorialGroup = Ui.Panel("Tutorial", tutorials.mainGroup.transform);
        tutorials.titleText = Ui.Text("Tutorial Title", tutorials.tutorialGroup.transform);
        tutorials.bodyText = Ui.Text("Tutorial Text", tutorials.tutorialGroup.transform);
        tutorials.videoImage = Ui.Add<RawImage>("Tutorial Image", tutorials.tutorialGroup.transform);
        // playOnAwake is off so the tutorial video does not start when the player is created.
        tutorials.player = tutorials.videoImage.gameObject.AddComponent<VideoPlayer>();
        tutorials.player.playOnAwake = false;
        tutorials.buttonPrefab = Prefabs.TutorialButton;
        tutorials.missingSprite = Ui.Sprite("Tutorial");
        // The tutorial list starts as an empty array.
        tutorials.viewData = new TutorialWindow.TutorialViewData[0];
        Ui.Button("Close Tutorials", tutorials.mainGroup.transform, "Close", tutorials.Close);

        var tips = Ui.Add<TutorialTipsButton>("Tips", parent);
        tips.normalColor = Color.white;
        tips.newTipColor = Color.yellow;
        // The tips button calls the tutorial window's ShowWindow, and the tips component gets that
        // button's Image as its background.
        var tipsButton = Ui.Button("Tips Button", tips.transform, "Tips", tutorials.ShowWindow);
        tips.mainGroup = tipsButton.gameObject;
        tips.background = tipsButton.GetComponent<Image>();

        var video = Ui.Add<InLevelVideoScreen>("Video Screen", parent);
        // A CanvasGroup is added to the video screen object itself, alongside its half-second
        // fade-out time.
        video.gameObject.AddComponent<CanvasGroup>();
        video.mainGroup = Ui.Panel("Video", video.transform, false);
        video.video = Ui.Add<RawImage>("Level Video", video.mainGroup.transform).gameObject.AddComponent<VideoPlayer>();
        video.video.playOnAwake = false;
        video.fadeOutTime = 0.5f;
        video.scalerT = scaler;
        Ui.Button("Skip Video", video.mainGroup.transform, "Skip", video.OnMouseClick);
    }
}
