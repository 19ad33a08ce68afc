// The start: does what the Unity engine does for the game's scripts and no more. It points the
// stand-in at Assets/Resources and a data folder, builds each scene's root objects from
// Prefabs/Scenes/<Scene>.prefab (the loader scene first, the others on SceneManager.sceneLoaded),
// steps frames at 1/60 s and turns typed commands into input:
//   click NAME | tap X Y | swipe X Y DX DY | key NAME | open SCENE | wait SECONDS | screen | quit
//   gui LABEL (clicks an OnGUI button by its label) | slider VALUE (the next OnGUI slider takes it)
//   field TEXT (the next OnGUI text field takes the text, as typed into it)
//   offline | online (sets Application.internetReachability, as the device's connection would)
//   type NAME [TEXT] (puts the text, or nothing, in the active input field of that name)
// In a level, X and Y are board cells (as `screen` prints them), elsewhere screen pixels.
// Options: --data DIR (the data folder, default ./data), --game-type TYPE (the build's game type,
// ServerData.gameType), --quiet (no engine log), --offline (the device starts without a connection),
// and a command file (default: standard input).
using System;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public static class Player
{
    const float Frame = 1f / 60f;
    static string scene;

    static int Main(string[] args)
    {
        string data = "data", commands = null;
        for (int i = 0; i < args.Length; i++)
        {
            if (args[i] == "--data") data = args[++i];
            else if (args[i] == "--game-type") ServerData.gameType = Enum.Parse<GameType>(args[++i]);
            else if (args[i] == "--quiet") Engine.Log = TextWriter.Null;
            else if (args[i] == "--offline") Application.internetReachability = NetworkReachability.NotReachable;
            else commands = args[i];
        }
        Start(data);
        TextReader input = commands != null ? new StreamReader(commands) : Console.In;
        string line;
        while (!Application.quitRequested && (line = input.ReadLine()) != null)
        {
            if (line.Trim().Length == 0 || line.Trim().StartsWith("#")) continue;
            Console.WriteLine("> " + line.Trim());
            if (!Run(line)) break;
        }
        // Leaving the game as a player closes the app: the scripts get OnApplicationQuit.
        Application.Quit();
        Engine.Step(Frame);
        return 0;
    }

    /// <summary>Launches the game as Unity would: the loader scene, then one second of frames.</summary>
    public static void Start(string data)
    {
        Engine.DataPath = Path.GetFullPath(data);
        SceneManager.sceneLoaded += (loaded, mode) => BuildScene(scene = loaded.name);
        BuildScene(scene = "Loader");
        Step(1f);
    }

    /// <summary>Runs one typed command; false on quit.</summary>
    public static bool Run(string line)
    {
        try
        {
            return Run(line.Split(' ', StringSplitOptions.RemoveEmptyEntries));
        }
        catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException || e is ArgumentException)
        {
            Console.WriteLine("? " + e.Message);
            return true;
        }
    }

    static bool Run(string[] w)
    {
        switch (w[0])
        {
            case "click": Click(string.Join(" ", w.Skip(1))); Step(Frame * 2); break;
            case "tap": Tap(Point(w[1], w[2])); break;
            case "swipe": Swipe(Point(w[1], w[2]), float.Parse(w[3]), float.Parse(w[4])); break;
            case "key": Input.PressKey(Enum.Parse<KeyCode>(w[1])); Step(Frame * 2); break;
            case "open": SceneManager.LoadScene(w[1]); Step(Frame * 2); break;
            case "wait": Step(float.Parse(w[1], System.Globalization.CultureInfo.InvariantCulture)); break;
            case "gui": GUI.QueueClick(string.Join(" ", w.Skip(1))); Step(Frame * 2); GUI.ClearQueue(); break;
            case "slider": GUI.QueueSlider(float.Parse(w[1], System.Globalization.CultureInfo.InvariantCulture)); Step(Frame * 2); GUI.ClearQueue(); break;
            case "field": GUI.QueueText(string.Join(" ", w.Skip(1))); Step(Frame * 2); GUI.ClearQueue(); break;
            case "offline": Application.internetReachability = NetworkReachability.NotReachable; Step(Frame * 2); break;
            case "online": Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork; Step(Frame * 2); break;
            case "type": Type(w[1], string.Join(" ", w.Skip(2))); Step(Frame * 2); break;
            case "screen": Console.Write(Screenshot()); break;
            case "quit": return false;
            default: Console.WriteLine("? commands: click NAME, tap X Y, swipe X Y DX DY, key NAME, gui LABEL, slider VALUE, field TEXT, offline, online, type NAME [TEXT], open SCENE, wait SECONDS, screen, quit"); break;
        }
        return true;
    }

    /// <summary>The scene's root objects: each child of its prefab becomes a root object of the scene.</summary>
    public static void BuildScene(string name)
    {
        var prefab = Resources.Load<GameObject>("Prefabs/Scenes/" + name + "_" + ServerData.gameType)
            ?? Resources.Load<GameObject>("Prefabs/Scenes/" + name);
        if (prefab == null) return;
        foreach (Transform child in prefab.transform)
        {
            Object.Instantiate(child.gameObject).name = child.name;
        }
    }

    static void Step(float seconds)
    {
        for (float t = 0; t < seconds - 0.0001f; t += Frame) Engine.Step(Frame);
    }

    static bool InLevel { get { return Game.instance != null && Game.instance.board != null && Game.instance.cam != null; } }

    /// <summary>A board cell in a level, else a screen pixel.</summary>
    static Vector3 Point(string x, string y)
    {
        var p = new Vector3(float.Parse(x), float.Parse(y), 0f);
        return InLevel ? Game.instance.cam.WorldToScreenPoint(p) : p;
    }

    static void Tap(Vector3 p)
    {
        Input.SetMouse(p, true);
        Engine.Step(Frame);
        Input.SetMouse(p, false);
        Step(Frame * 2);
    }

    static void Swipe(Vector3 from, float dx, float dy)
    {
        var to = InLevel ? Game.instance.cam.WorldToScreenPoint(Game.instance.cam.ScreenToWorldPoint(from) + new Vector3(dx, dy, 0f)) : from + new Vector3(dx, dy, 0f);
        for (int i = 0; i <= 6; i++)
        {
            Input.SetMouse(Vector3.Lerp(from, to, i / 6f), true);
            Engine.Step(Frame);
        }
        Input.SetMouse(to, false);
        Step(Frame * 2);
    }

    /// <summary>The topmost active input field of that name takes the text, as typing would.</summary>
    static void Type(string name, string text)
    {
        var field = Object.FindObjectsOfType<InputField>().LastOrDefault(f => f.name == name && f.gameObject.activeInHierarchy && Shown(f.transform));
        if (field != null) field.text = text;
        else Console.WriteLine("? no input field named " + name);
    }

    /// <summary>The topmost active object of that name: its button, toggle or pointer trigger.</summary>
    static void Click(string name)
    {
        var target = Object.FindObjectsOfType<Transform>().Select(t => t.gameObject)
            .LastOrDefault(g => g.name == name && g.activeInHierarchy && Shown(g.transform) && (g.GetComponent<Button>() != null || g.GetComponent<Toggle>() != null || g.GetComponent<EventTrigger>() != null));
        if (target == null)
        {
            Console.WriteLine("? nothing to click named " + name);
            return;
        }
        var button = target.GetComponent<Button>();
        var toggle = target.GetComponent<Toggle>();
        // As Unity's event system, a handler's exception is logged and the game goes on.
        try
        {
            if (button != null) button.onClick.Invoke();
            else if (toggle != null) toggle.isOn = !toggle.isOn;
            else
            {
                var trigger = target.GetComponent<EventTrigger>();
                var pointer = new PointerEventData(EventSystem.current);
                trigger.OnPointerDown(pointer);
                trigger.OnPointerUp(pointer);
                trigger.OnPointerClick(pointer);
            }
        }
        catch (Exception e)
        {
            Engine.Report(e);
        }
    }

    /// <summary>As in Unity, only what stands under an enabled canvas is drawn or clickable (menus wait hidden under NoCanvas).</summary>
    static bool Shown(Transform t)
    {
        for (; t != null; t = t.parent)
        {
            var canvas = t.GetComponent<Canvas>();
            if (canvas != null) return canvas.enabled;
        }
        return false;
    }

    /// <summary>The active menus with their texts and buttons, the OnGUI labels and buttons of the last frame, and the board when a level is open.</summary>
    public static string Screenshot()
    {
        var sb = new StringBuilder();
        sb.AppendLine("== scene " + scene + ", time " + Time.time.ToString("0.0"));
        foreach (var root in Object.FindObjectsOfType<Transform>().Where(t => t.parent == null && t.gameObject.activeSelf))
        {
            Describe(root, sb, "");
        }
        foreach (string drawn in GUI.drawn) sb.AppendLine("gui " + drawn);
        if (InLevel) DrawBoard(Game.instance.board.state, sb);
        return sb.ToString();
    }

    /// <param name="shown">Whether the nearest canvas above is enabled (Shown, carried down).</param>
    static void Describe(Transform t, StringBuilder sb, string indent, bool shown = false)
    {
        var go = t.gameObject;
        var canvas = go.GetComponent<Canvas>();
        if (canvas != null) shown = canvas.enabled;
        string item = null;
        if (!shown) item = null;
        else if (go.GetComponent<Menu>() != null) item = "[" + go.name + "]";
        else if (go.GetComponent<MapButton>() != null) item = "<" + go.name + " " + go.GetComponent<MapButton>().buttonState + ">";
        else if (go.GetComponent<Button>() != null) item = "<" + go.name + ">";
        else if (go.GetComponent<Toggle>() != null) item = "<" + go.name + (go.GetComponent<Toggle>().isOn ? " on>" : " off>");
        else if (go.GetComponent<Text>() != null && !string.IsNullOrEmpty(go.GetComponent<Text>().text)) item = go.name + ": " + go.GetComponent<Text>().text.Replace("\n", " / ");
        else if (go.GetComponent<InputField>() != null) item = go.name + ": \"" + go.GetComponent<InputField>().text + "\"";
        else if (indent.Length > 0 && go.GetComponent<SpriteRenderer>() != null && go.GetComponent<SpriteRenderer>().sprite != null) item = go.name + ": sprite " + go.GetComponent<SpriteRenderer>().sprite.name;
        if (item != null)
        {
            sb.AppendLine(indent + item);
            if (go.GetComponent<Menu>() != null) indent += "  ";
        }
        foreach (Transform child in t)
        {
            if (child.gameObject.activeSelf) Describe(child, sb, indent, shown);
        }
    }

    /// <summary>Rows top to bottom, one cell as colour letter and kind: `R ` plain, `R-`/`R|` striped, `R*` bomb, `@@` super candy.</summary>
    static void DrawBoard(BoardState state, StringBuilder sb)
    {
        var goal = state.goal;
        sb.AppendLine("board " + state.width + "x" + state.height + "  moves left " + (goal.stepsLimit - goal.stepsMoved) + "  score " + goal.score);
        for (int y = state.height - 1; y >= 0; y--)
        {
            sb.Append(y.ToString().PadLeft(2) + " ");
            for (int x = 0; x < state.width; x++)
            {
                sb.Append(' ').Append(CellText(state, x, y));
            }
            sb.AppendLine();
        }
        sb.Append("   ");
        for (int x = 0; x < state.width; x++) sb.Append(x.ToString().PadLeft(3));
        sb.AppendLine();
    }

    static string CellText(BoardState state, int x, int y)
    {
        int z = (int)GridLayers.Normal;
        if (state.IsMasked(x, y)) return "  ";
        if (state.IsEmpty(x, y, z)) return state.IsEmpty(x, y, (int)GridLayers.Jelly) ? ". " : "j ";
        var cell = state.GetCell(x, y, z);
        string colour = (int)cell.color < 6 ? cell.color.ToString().Substring(0, 1) : (int)cell.color >= 50 && (int)cell.color < 56 ? ((Colors)((int)cell.color - 50)).ToString().Substring(0, 1).ToLower() : "#";
        switch (cell.blockType)
        {
            case BlockType.HorizontalStriped: return colour + "-";
            case BlockType.VerticalStriped: return colour + "|";
            case BlockType.Bomb: case BlockType.Wrapped: return colour + "*";
            case BlockType.SuperCandy: case BlockType.UberSuperCandy: return "@@";
            case BlockType.Basic: return colour + " ";
            default: return cell.blockType.ToString().Substring(0, 2);
        }
    }
}
