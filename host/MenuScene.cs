/*
 * Lays out the menu scene in code: camera with the scanlines filter, event system, and one canvas
 * holding the main menu, its how-to-play, options and level select screens, the splash screen and
 * the cursor. Screens other than the menu are built inactive and handed to MainMenu, whose four
 * buttons call its handlers. Later siblings draw over earlier ones, so the splash panel covers the
 * menu and the cursor, added last, covers everything.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Video;

// Scene 0: the splash video, then the main menu with its screens.
static class MenuScene
{
    public static void Build()
    {
        var camera = Ui.Obj("Main Camera");
        camera.tag = "MainCamera";
        camera.AddComponent<Camera>();
        var scanlines = camera.AddComponent<CameraFilterPack_TV_ARCADE_3>();
        Ui.Obj("EventSystem").AddComponent<EventSystem>();

        var canvas = Ui.Add<Canvas>("Canvas", null).transform;

        var menu = Ui.Panel("Main Menu", canvas);
        var menuGroup = menu.AddComponent<CanvasGroup>();
        // The menu group starts with blocksRaycasts off, so it takes no clicks; the splash screen
        // is handed this group.
        menuGroup.blocksRaycasts = false;
        var mainMenu = menu.AddComponent<MainMenu>();
        Ui.Text("Title", menu.transform, "Tile City");

        var highScore = Ui.Add<MainMenuHighScore>("High Score", menu.transform);
        highScore.nameText = Ui.Text("High Score Name", highScore.transform);
        highScore.scoreText = Ui.Text("High Score", highScore.transform);
        // Three star images, Star 1 to Star 3.
        highScore.starImages = Ui.Array(3, i => Ui.Image("Star " + (i + 1), highScore.transform).gameObject);

        var howToPlay = Ui.Add<HowToPlayScreen>("How To Play Screen", canvas, false);
        Ui.Text("How To Play Text", howToPlay.transform, "Buy tiles from the shop and place them on the board. Tiles generate, convert and pass resources to their neighbours; banked resources pay for new tiles. Meet the level's goal.");
        Ui.Button("Close How To Play", howToPlay.transform, "Close", howToPlay.Close);

        var options = BuildOptions(canvas);
        // The level select screen gets the MainMenu component to call back into.
        var levels = BuildLevelSelect(canvas, mainMenu);

        mainMenu.buttonsGroup = Ui.Panel("Buttons", menu.transform).gameObject;
        mainMenu.loadingGroup = Ui.Panel("Loading", menu.transform);
        Ui.Text("Loading Text", mainMenu.loadingGroup.transform, "Loading...");
        mainMenu.overallDisplay = highScore;
        mainMenu.howToPlayScreen = howToPlay;
        mainMenu.optionsScreen = options;
        mainMenu.levelsScreen = levels;
        var buttons = mainMenu.buttonsGroup.transform;
        Ui.Button("Play", buttons, "Play", mainMenu.PlayPressed);
        Ui.Button("How To Play", buttons, "How To Play", mainMenu.HowToPlayPressed);
        Ui.Button("Options", buttons, "Options", mainMenu.OptionsPressed);
        Ui.Button("Exit", buttons, "Exit", mainMenu.ExitPressed);

        var splashObject = Ui.Panel("Splash", canvas);
        splashObject.AddComponent<CanvasGroup>();
        var splash = splashObject.AddComponent<SplashScreen>();
        splash.scaler = (RectTransform)canvas;
        splash.mainMenuGroup = menuGroup;
        splash.fadeOutTime = 0.5f;
        splash.mainGroup = Ui.Panel("Splash Group", splashObject.transform, false);
        var videoObject = Ui.Panel("Splash Video", splash.mainGroup.transform);
        videoObject.AddComponent<RawImage>();
        splash.video = videoObject.AddComponent<VideoPlayer>();
        splash.video.clip = new VideoClip("splash", 3, 1280, 720);
        // The Skip button calls the splash screen's own click handler.
        Ui.Button("Skip Splash", splash.mainGroup.transform, "Skip", splash.OnMouseClick);

        BuildCursor(canvas, scanlines);
    }

    /// <summary>
    /// Builds the inactive options screen with three volume sliders, a scanlines toggle, five
    /// action buttons and an inactive confirmation window under it. The Yes and No buttons get
    /// empty labels whose Text components are fetched so the confirmation window can set them.
    /// </summary>
    static OptionsScreen BuildOptions(Transform canvas)
    {
        var options = Ui.Add<OptionsScreen>("Options Screen", canvas, false);
        var t = options.transform;
        options.masterVolumeSlider = Ui.Add<Slider>("Master Volume", t);
        options.musicVolumeSlider = Ui.Add<Slider>("Music Volume", t);
        options.effectsVolumeSlider = Ui.Add<Slider>("Effects Volume", t);
        options.scanlinesToggle = Ui.Add<Toggle>("Scanlines", t);
        Ui.Button("Apply", t, "Apply", options.OnApplyAndCloseButtonPressed);
        Ui.Button("Cancel", t, "Cancel", options.OnCancelButtonPressed);
        Ui.Button("Reset To Defaults", t, "Reset To Defaults", options.OnResetToDefaultsPressed);
        Ui.Button("Reset Save", t, "Reset Save", options.OnResetSaveButtonPressed);
        Ui.Button("Reset Tutorials", t, "Reset Tutorials", options.OnResetTutorialsButtonPressed);

        var confirm = Ui.Add<ConfirmationWindow>("Confirmation", t, false);
        confirm.titleText = Ui.Text("Confirmation Title", confirm.transform);
        confirm.yesButtonText = Ui.Button("Yes", confirm.transform, "", confirm.OnYesPressed).GetComponentInChildren<Text>(true);
        confirm.noButtonText = Ui.Button("No", confirm.transform, "", confirm.OnNoPressed).GetComponentInChildren<Text>(true);
        options.confirmationWindow = confirm;
        return options;
    }

    /// <summary>
    /// Builds one entry per level on the LevelManager asset that Prefabs.Register saves under
    /// Prefabs/LevelManager, in that array's order. Each entry is a panel with an Image and a
    /// LevelSelectButton holding the level id, not a UI Button, and its label text starts empty.
    /// </summary>
    static LevelSelectScreen BuildLevelSelect(Transform canvas, MainMenu mainMenu)
    {
        var levels = Ui.Add<LevelSelectScreen>("Level Select Screen", canvas, false);
        levels.mainMenu = mainMenu;
        foreach (var level in Resources.Load<LevelManager>("Prefabs/LevelManager").levels)
        {
            var button = Ui.Panel(level.id, levels.transform);
            button.AddComponent<Image>();
            button.AddComponent<LevelSelectButton>().levelId = level.id;
            Ui.Text(level.id + " Label", button.transform);
        }
        Ui.Button("Back", levels.transform, "Back", levels.OnBackButtonPressed);
        return levels;
    }

    // The cursor canvas, in both scenes.
    public static void BuildCursor(Transform canvas, CameraFilterPack_TV_ARCADE_3 scanlines)
    {
        // Adds the cursor manager as a child of the given canvas with its own image and hands it
        // the camera's scanlines filter; GameScene calls this with its mouse canvas.
        var cursor = Ui.Add<MouseCursorManager>("Mouse Cursor", canvas);
        cursor.cursorImage = Ui.Image("Cursor Image", cursor.transform);
        cursor.scanlinesEffect = scanlines;
    }
}
