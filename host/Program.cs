/*
 * Lets the game be driven from a text console instead of a screen. Main calls Start for a fresh
 * run, then passes each typed line to Run until a quit or the end of input. Each command fakes
 * pointer or key input and then runs one or more engine frames, so the game reads the input in its
 * own update. Pointer commands look for their target among active, visible objects by name or by
 * shown label. The hover state is kept in one static field, which Hover keeps in step with the
 * EventSystem, and Screen prints the UI and the board as text.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

// The start: plays the part of Unity's player. It loads scene 0, runs the frames and turns typed
// commands into the mouse and keys.
public static class Host
{
    const string Help = "commands: screen | click NAME [N] | hover NAME [N] | tile X Y | lmb | rmb | key NAME | wait SECONDS | quit | help";

    /// <summary>
    /// The object that last got pointer-enter events. Hover sends it pointer-exit before moving on,
    /// and Start clears it so that an object from an earlier run gets no exit event.
    /// </summary>
    static GameObject hovered;

    public static void Main()
    {
        Start();
        Console.WriteLine(Help);
        string line;
        // The loop stops when ReadLine gives null at the end of input, as well as when a quit is
        // requested.
        while (!Engine.quitRequested && (line = Console.ReadLine()) != null)
        {
            string output = Run(line);
            if (output.Length > 0)
            {
                Console.WriteLine(output);
            }
        }
    }

    /// <summary>
    /// This is filled on the first Start only, so every later Start puts back the values seen at
    /// first load, not the values from the run before.
    /// </summary>
    static Dictionary<FieldInfo, object> initialStatics;

    // A fresh launch of the player: the game's statics as when it was first loaded, then scene 0.
    public static void Start()
    {
        Engine.Reset();
        if (initialStatics == null)
        {
            initialStatics = new Dictionary<FieldInfo, object>();
            // Generic type definitions are skipped because their statics cannot be read without
            // type arguments. Constants and readonly fields are skipped because SetValue cannot
            // assign them.
            foreach (var type in typeof(GameManager).Assembly.GetTypes().Where(t => !t.IsGenericTypeDefinition))
            {
                foreach (var field in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!field.IsLiteral && !field.IsInitOnly)
                    {
                        initialStatics[field] = field.GetValue(null);
                    }
                }
            }
        }
        foreach (var initial in initialStatics)
        {
            initial.Key.SetValue(null, initial.Value);
        }
        hovered = null;
        Prefabs.Register();
        Engine.RegisterScene(0, MenuScene.Build);
        Engine.RegisterScene(1, GameScene.Build);
        Engine.LoadSceneNow(0);
    }

    public static string Run(string line)
    {
        // Runs of spaces collapse, and rest joins the words after the command with single spaces,
        // so "click  Play   Game" looks for "Play Game".
        var words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0)
        {
            return "";
        }
        string rest = string.Join(" ", words.Skip(1));
        try
        {
            switch (words[0])
            {
                case "screen": return Screen();
                case "help": return Help;
                case "quit": Engine.quitRequested = true; return "";
                case "click": return Click(rest, true);
                case "hover": return Click(rest, false);
                case "tile": return PointAtTile(int.Parse(words[1]), int.Parse(words[2]));
                case "lmb": Press(0); return "";
                case "rmb": Press(1); return "";
                // The key is held for one frame and released in the next, so the game sees the
                // press and the release in separate frames. Press does the same for mouse buttons.
                case "key":
                    var key = Enum.Parse<KeyCode>(words[1], true);
                    Input.SetKey(key, true);
                    Engine.Frame();
                    Input.SetKey(key, false);
                    Engine.Frame();
                    return "";
                case "wait":
                    Wait(float.Parse(words[1], CultureInfo.InvariantCulture));
                    return "";
                default: return "unknown command: " + words[0] + "\n" + Help;
            }
        }
        catch (Exception e) when (e is FormatException || e is OverflowException || e is IndexOutOfRangeException || e is ArgumentException)
        {
            return "bad command: " + line + "\n" + Help;
        }
    }

    public static void Wait(float seconds)
    {
        // This runs ceil(seconds / frameLength) frames, give or take float rounding. Zero or
        // negative seconds run none, and a quit ends the loop early.
        for (float t = 0; t < seconds && !Engine.quitRequested; t += Engine.frameLength)
        {
            Engine.Frame();
        }
    }

    static void Press(int button)
    {
        Input.SetMouseButton(button, true);
        Engine.Frame();
        Input.SetMouseButton(button, false);
        Engine.Frame();
    }

    /// <summary>
    /// The whole text is tried as a name first. "click Level 2" presses a control labelled "Level
    /// 2" if one is shown, and only otherwise the second match for "Level". An index of 1 or less
    /// gives the first match, because Skip with a count of zero or less skips nothing.
    /// </summary>
    static string Click(string target, bool click)
    {
        int n = 1;
        int space = target.LastIndexOf(' ');
        if (!Find(target, 1) && space > 0 && int.TryParse(target.Substring(space + 1), out int parsed))
        {
            n = parsed;
            target = target.Substring(0, space);
        }
        var found = Find(target, n);
        if (found == null)
        {
            return "nothing named '" + target + "' (" + n + ") on screen";
        }
        // The hover moves before the blocked check, so a refused click still leaves the pointer
        // over the target.
        Hover(found);
        if (click)
        {
            if (Blocked(found))
            {
                return "'" + target + "' does not take clicks now";
            }
            // Only click handlers on the found object itself are called, not those on its parents.
            // The blocked return above skips the frame that follows.
            EventSystem.current.SetSelectedGameObject(found);
            foreach (var handler in found.GetComponents<IPointerClickHandler>())
            {
                handler.OnPointerClick(new PointerEventData(EventSystem.current));
            }
        }
        Engine.Frame();
        return "";
    }

    static GameObject Find(string target, int n)
    {
        return Engine.AllActive().Where(go => Visible(go) && Matches(go, target)).Skip(n - 1).FirstOrDefault();
    }

    /// <summary>
    /// Exit goes to the old object before enter goes to the new one, and a null target only clears
    /// the hover. The truth test follows the Object rules, so a destroyed old object gets no exit
    /// event.
    /// </summary>
    static void Hover(GameObject target)
    {
        if (hovered == target)
        {
            return;
        }
        if (hovered)
        {
            foreach (var handler in hovered.GetComponents<IPointerExitHandler>())
            {
                handler.OnPointerExit(new PointerEventData(EventSystem.current));
            }
        }
        hovered = target;
        EventSystem.current.pointerOver = target;
        if (target)
        {
            foreach (var handler in target.GetComponents<IPointerEnterHandler>())
            {
                handler.OnPointerEnter(new PointerEventData(EventSystem.current));
            }
        }
    }

    static string PointAtTile(int x, int y)
    {
        var board = GameManager.Instance ? GameManager.Instance.board : null;
        if (board == null || x < 0 || y < 0 || x >= board.GetLength(0) || y >= board.GetLength(1))
        {
            return "no board tile " + x + "," + y;
        }
        // Clearing the hover stops any UI control from staying under the pointer while the mouse
        // moves to the tile's screen point.
        Hover(null);
        Input.SetMouse(Camera.main.WorldToScreenPoint(board[x, y].transform.position));
        Engine.Frame();
        return "";
    }

    /// <summary>
    /// An exact name, or the name plus the "(Clone)" suffix that instantiated copies carry, matches
    /// controls and RectTransform objects. Any other object can match only if it is a control whose
    /// label equals the target.
    /// </summary>
    static bool Matches(GameObject go, string target)
    {
        if (go.name == target || go.name == target + "(Clone)")
        {
            return IsControl(go) || go.GetComponent<RectTransform>() != null;
        }
        return IsControl(go) && Label(go) == target;
    }

    static bool IsControl(GameObject go)
    {
        return go.GetComponent<IPointerClickHandler>() != null || go.GetComponent<Slider>() != null;
    }

    // What a control shows: its first text, or the name of its image's sprite.
    static string Label(GameObject go)
    {
        // Only active children are searched, and empty texts are passed over, so a button with a
        // blank caption falls back to its sprite name.
        var text = go.GetComponentsInChildren<Text>().FirstOrDefault(t => t.text.Length > 0);
        if (text != null)
        {
            return text.text;
        }
        var image = go.GetComponent<Image>();
        return image != null && image.sprite ? image.sprite.name : "";
    }

    /// <summary>
    /// Only a disabled Canvas on the object or on an ancestor hides it.
    /// </summary>
    static bool Visible(GameObject go)
    {
        for (var t = go.transform; t != null; t = t.parent)
        {
            var canvas = t.GetComponent<Canvas>();
            if (canvas != null && !canvas.enabled)
            {
                return false;
            }
        }
        return true;
    }

    static bool Blocked(GameObject go)
    {
        for (var t = go.transform; t != null; t = t.parent)
        {
            var group = t.GetComponent<CanvasGroup>();
            if (group != null && !group.blocksRaycasts)
            {
                return true;
            }
        }
        return false;
    }

    static string Screen()
    {
        var output = new StringBuilder();
        var controls = new List<string>();
        foreach (var go in Engine.AllActive().Where(Visible))
        {
            if (IsControl(go))
            {
                controls.Add(Control(go));
                continue;
            }
            var text = go.GetComponent<Text>();
            // A text inside a Selectable is skipped because its control's entry already shows it.
            // Newlines become spaces so each text stays on one line.
            if (text != null && text.text.Length > 0 && !go.GetComponentInParent<Selectable>())
            {
                var icon = go.transform.parent ? go.transform.parent.GetComponent<Image>() : null;
                string iconName = icon != null && icon.sprite ? " (" + icon.sprite.name + ")" : "";
                output.AppendLine(go.name + ": " + text.text.Replace("\n", " ") + iconName);
            }
        }
        output.AppendLine("buttons: " + string.Join(" ", controls));
        var board = GameManager.Instance ? GameManager.Instance.board : null;
        if (board != null)
        {
            output.AppendLine("board:");
            // Rows run from the highest y down, so y grows upward in the printout. A missing or
            // destroyed tile prints as [].
            for (int y = board.GetLength(1) - 1; y >= 0; y--)
            {
                for (int x = 0; x < board.GetLength(0); x++)
                {
                    output.Append("[" + (board[x, y] ? board[x, y].tileName + Overlay(board[x, y].Overlay) : "") + "]");
                }
                output.AppendLine();
            }
        }
        return output.ToString().TrimEnd();
    }

    /// <summary>
    /// The list is indexed by the arrow's y rotation in quarter turns: 0° gives South and 270°
    /// gives East. The &amp; 3 wraps 360° to South and -90° (round gives -1) to East.
    /// </summary>
    static readonly string[] ArrowDirections = { "South", "West", "North", "East" };

    // What a tile's overlay objects show: the bar while its cubes are on, the flow arrow, the alerts that emit.
    static string Overlay(TileOverlay overlay)
    {
        string shown = "";
        // The bar's percentage is the lower cube's y scale taken as a share of 48, so a scale of
        // 24 prints 50%.
        if (overlay.lowerCube.gameObject.activeSelf)
        {
            shown += " " + Mathf.RoundToInt(overlay.lowerCube.localScale.y / 48 * 100) + "%";
        }
        var arrow = overlay.transform.Cast<Transform>().FirstOrDefault(t => t.name == "Propagation Arrow(Clone)");
        if (arrow != null && arrow.gameObject.activeSelf)
        {
            shown += " " + ArrowDirections[Mathf.RoundToInt(arrow.localEulerAngles.y / 90) & 3];
        }
        // Each alert is printed as "!" plus its name with " Alert(Clone)" removed, so "Power
        // Alert(Clone)" adds " !Power".
        foreach (var alert in overlay.alertIconsT.GetComponentsInChildren<ParticleSystem>().Where(p => p.emission.enabled))
        {
            shown += " !" + alert.name.Replace(" Alert(Clone)", "");
        }
        return shown;
    }

    /// <summary>
    /// The value is on/off for a Toggle, the slider value with at most two decimals for a Slider,
    /// and otherwise the label if it differs from the name. A disabled button named Play with the
    /// label Start prints [Play: Start (off)].
    /// </summary>
    static string Control(GameObject go)
    {
        string name = go.name.Replace("(Clone)", "");
        string label = Label(go).Trim();
        string value = go.GetComponent<Toggle>() is Toggle toggle ? (toggle.isOn ? "on" : "off")
            : go.GetComponent<Slider>() is Slider slider ? slider.value.ToString("0.##", CultureInfo.InvariantCulture)
            : label != name ? label : "";
        var selectable = go.GetComponent<Selectable>();
        string off = selectable != null && !selectable.interactable ? " (off)" : "";
        var image = go.GetComponent<Image>();
        // White and clear images add nothing. Green and black are named, and any other color shows
        // as (tinted).
        string tint = image == null || image.color == Color.white || image.color == Color.clear ? ""
            : image.color == Color.green ? " (green)" : image.color == Color.black ? " (dark)" : " (tinted)";
        return "[" + name + (value.Length > 0 ? ": " + value : "") + off + tint + "]";
    }
}
