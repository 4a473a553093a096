/*
 * Turns mouse and key input into per-frame states that other code reads after calling UpdateInput,
 * and toggles the UI with H. Escape opens the quit screen from Update on its own. The
 * right-button, R and C states change only when UpdateInput runs. Awake sets the time scale back
 * to 1 for each new instance.
 */
using UnityEngine;

public class GameInput : MonoBehaviour
{
    public static GameInput Instance { get; private set; }

    public bool GuiActive { get; set; }
    public bool DoHideUI { get; private set; }

    public GameInputState rmb;
    /// <summary>
    /// Screen position where the right button last went down; it is kept until the next press.
    /// </summary>
    public Vector3 rmbDownPosition;
    public GameInputState cyclePropogationDirection;
    public GameInputState keyCopyTile;

    private void Awake()
    {
        Instance = this;
        Time.timeScale = 1f;
    }

    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            UIController.Instance.OpenQuitScreen();
        }
    }

    public void UpdateInput()
    {
        if (Input.GetMouseButtonDown(1))
        {
            rmbDownPosition = Input.mousePosition;
        }
        rmb = GetState(Input.GetMouseButtonDown(1), Input.GetMouseButton(1), Input.GetMouseButtonUp(1));
        cyclePropogationDirection = GetState(Input.GetKeyDown(KeyCode.R), Input.GetKey(KeyCode.R), Input.GetKeyUp(KeyCode.R));
        keyCopyTile = GetState(Input.GetKeyDown(KeyCode.C), Input.GetKey(KeyCode.C), Input.GetKeyUp(KeyCode.C));

        if (Input.GetKeyDown(KeyCode.H))
        {
            DoHideUI = !DoHideUI;
            UIController.Instance.ToggleUi(!DoHideUI);
        }
    }

    public void SetTimeScale(float scale)
    {
        // Ignored while a GUI is open or while time is stopped, so once the scale is 0 this method
        // cannot change it; only Awake of a new GameInput sets it back to 1.
        if (GuiActive || Time.timeScale == 0f)
        {
            return;
        }
        Time.timeScale = scale;
    }

    private static GameInputState GetState(bool down, bool held, bool up)
    {
        // A release wins over a press in the same frame, so quick taps still count
        if (up)
        {
            return GameInputState.up;
        }
        if (down)
        {
            return GameInputState.down;
        }
        if (held)
        {
            return GameInputState.held;
        }
        return GameInputState.none;
    }
}
