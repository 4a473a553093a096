/*
 * Creates, at startup, the assets the scenes load by path or read from static fields: the
 * LevelManager with its levels, one audio clip per sound id, one thumbnail sprite per tile and
 * seven prefab objects. Register does all of it with Engine.creatingAssets set and clears the flag
 * in finally, even when a step throws. The static prefab fields stay null until Register runs, and
 * GameScene.Build reads them.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;

// The assets that Unity keeps in the project: prefabs and placeholder art (the art is missing: blank
// sprites, silent clips and a box mesh with names and sizes).
static class Prefabs
{
    public static GameObject TileParent, DefaultTile, Message;
    public static UIButton_ShopTile ShopTile;
    public static TileInfoPanel_Mini_ResourceInfo ResourceInfo;
    public static PopupFloatingText FloatingText;
    public static UIButton_Tutorial TutorialButton;

    /// <summary>
    /// Sound ids registered under Audio/; click is the id Ui.Button gives its sound component, and
    /// tick_tock is the clip GameScene loads for the timer.
    /// </summary>
    static readonly string[] Sounds = { "click", "place_tile", "alert_box", "buy_category_select", "buy_category_deselect", "buy_tile_select", "resource_view_select", "resource_view_deselect", "tick_tock" };

    public static void Register()
    {
        Engine.creatingAssets = true;
        try
        {
            var levelManager = Ui.Obj("LevelManager").AddComponent<LevelManager>();
            // The intro clip becomes the main level's start video.
            levelManager.levels = Levels.Build(new VideoClip("intro", 4, 1280, 720));
            Engine.RegisterAsset("Prefabs/LevelManager", levelManager.gameObject);
            foreach (string sound in Sounds)
            {
                Engine.RegisterAsset("Audio/" + sound, AudioClip.Create(sound, 22050, 1, 44100, false));
            }
            foreach (var tile in GameScene.TilesData())
            {
                // Thumbnails are registered by tile name under Images/Tile Thumbnails/.
                Engine.RegisterAsset("Images/Tile Thumbnails/" + tile.tileName, Ui.Sprite(tile.tileName));
            }
            TileParent = BuildTileParent();
            DefaultTile = BuildDefaultTile();
            ShopTile = BuildShopTile();
            ResourceInfo = BuildResourceInfo();
            FloatingText = BuildFloatingText();
            Message = BuildMessage();
            TutorialButton = BuildTutorialButton();
        }
        finally
        {
            Engine.creatingAssets = false;
        }
    }

    static GameObject BuildTileParent()
    {
        var parent = Ui.Obj("Tile Parent");
        parent.tag = "Tile Parent";
        var box = parent.AddComponent<BoxCollider>();
        // Center y 5 with height 10 makes the collider span y 0 to 10, over a square footprint
        // BOARD_SPACING wide.
        box.center = new Vector3(0, 5, 0);
        box.size = new Vector3(GameManager.BOARD_SPACING, 10, GameManager.BOARD_SPACING);
        var tile = parent.AddComponent<Tile>();
        // Particles creates root objects, not children of the tile parent; the tile and overlay
        // only hold references to them, as with the bankable popup and the propagation arrow.
        tile.unrest100ParticlesPrefab = Particles("Unrest Destroy Particles");
        tile.highlightPlane = Ui.Obj("Highlight Plane", parent.transform);

        var overlay = Ui.Obj("Tile Overlay", parent.transform).AddComponent<TileOverlay>();
        overlay.overlayCanvas = Ui.Obj("Overlay Canvas", overlay.transform);
        overlay.idleAlertParticlesPrefab = Particles("Idle Alert");
        overlay.unrestAlertParticlesPrefab = Particles("Unrest Alert");
        overlay.wasteAlertParticlesPrefab = Particles("Waste Alert");
        overlay.ambianceAlertParticlesPrefab = Particles("Ambiance Alert");
        overlay.alertIconsT = Ui.Obj("Alert Icons", overlay.transform).transform;
        var popup = Ui.Obj("Bankable Popup").AddComponent<TileOverlayBankablePopup>();
        popup.spriteR = popup.gameObject.AddComponent<SpriteRenderer>();
        overlay.bankablePopupPrefab = popup;
        overlay.propagationArrowPrefab = Ui.Obj("Propagation Arrow").transform;
        overlay.upperCube = Cube("Upper Cube", overlay.transform);
        overlay.lowerCube = Cube("Lower Cube", overlay.transform);
        return parent;
    }

    static Transform Cube(string name, Transform parent)
    {
        // A child with a MeshFilter and MeshRenderer but no mesh assigned.
        var cube = Ui.Obj(name, parent);
        cube.AddComponent<MeshFilter>();
        cube.AddComponent<MeshRenderer>();
        return cube.transform;
    }

    static ParticleSystem Particles(string name)
    {
        return Ui.Obj(name).AddComponent<ParticleSystem>();
    }

    static GameObject BuildDefaultTile()
    {
        var model = Ui.Obj("Default Tile");
        var mesh = new Mesh { name = "Default Tile" };
        // The bounds share the collider's y span of 0 to 10 and cover 36 by 36, from -18 to 18 on
        // x and z.
        mesh.bounds = new Bounds(new Vector3(0, 5, 0), new Vector3(36, 10, 36));
        model.AddComponent<MeshFilter>().sharedMesh = mesh;
        model.AddComponent<MeshRenderer>();
        return model;
    }

    static UIButton_ShopTile BuildShopTile()
    {
        // A typed button with an empty label and no click listener, built at the scene root.
        return Ui.Button<UIButton_ShopTile>("ShopTile", null);
    }

    static TileInfoPanel_Mini_ResourceInfo BuildResourceInfo()
    {
        var info = Ui.Add<TileInfoPanel_Mini_ResourceInfo>("Resource Info", null);
        info.resourceImage = Ui.Image("Resource Icon", info.transform);
        info.resourceName = Ui.Text("Resource Name", info.transform);
        info.progressBar = Ui.Image("Resource Bar", info.transform).rectTransform;
        info.resourceAmount = Ui.Text("Resource Amount", info.transform);
        return info;
    }

    static PopupFloatingText BuildFloatingText()
    {
        var text = Ui.Text("Floating Text", null);
        text.gameObject.AddComponent<Outline>();
        var popup = text.gameObject.AddComponent<PopupFloatingText>();
        // The popup gets base size 14, final size 28 and a fade-out time of 1.
        popup.baseFontSize = 14;
        popup.finalFontSize = 28;
        popup.fadeOutTime = 1f;
        return popup;
    }

    static GameObject BuildMessage()
    {
        var message = Ui.Image("Message", null).gameObject;
        message.AddComponent<FadeAwayOnEnable>();
        Ui.Text("Message Text", message.transform);
        return message;
    }

    static UIButton_Tutorial BuildTutorialButton()
    {
        var button = Ui.Button<UIButton_Tutorial>("TutorialButton", null);
        // The button's own Image from Ui.Button doubles as buttonImage; the highlight is a
        // separate child Image.
        button.buttonImage = button.GetComponent<Image>();
        button.highlightImage = Ui.Image("Tutorial Highlight", button.transform);
        return button;
    }
}
