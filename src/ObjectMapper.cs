/*
 * Walks a GameObject hierarchy and indexes each object, and its common UI components, by name into
 * per-type dictionaries. Menu uses it to look up children by name and to wire every Button to a
 * public method "<objectName>Click" on a script by reflection. It also records and restores the
 * active state of children. MapAll replaces all dictionaries on each call, so earlier lookups are
 * lost. Options set before mapping change the walk: blocking stops at nested panels, flat maps
 * only the root, and keepDuplicates keeps objects with repeated names.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.UI;

public class ObjectMapper {
    public Dictionary<string, InputField> textItems;
    public Dictionary<string, Text> texts;
    public Dictionary<string, Button> buttons;
    public Dictionary<string, Slider> sliders;
    public Dictionary<string, SpriteRenderer> sprites;
    public Dictionary<string, Image> images;
    public Dictionary<string, InputField> textFields;
    public Dictionary<string, Toggle> toggleButtons;
    public Dictionary<string, GameObject> gameObjects;
    /// <summary>
    /// Filled by SaveDefaultState. LoadDefaultState does nothing until it exists.
    /// </summary>
    public Dictionary<string, bool> defaultActiveState;

    public Dictionary<string, Animator> animators;

    public Panel panel;

    /// <summary>
    /// Both can only be set through the constructors or BlockingMapAll, which map straight away.
    /// </summary>
    bool blockingPanels;
    bool flat;

    public bool keepDuplicates;

    public GameObject origin;

    public ObjectMapper() {
    }

    public ObjectMapper(GameObject gameObject) {
        MapAll(gameObject);
    }

    public ObjectMapper(GameObject gameObject, bool blocking) {
        blockingPanels = blocking;
        MapAll(gameObject);
    }

    public ObjectMapper(GameObject gameObject, bool blocking, bool flat) {
        blockingPanels = blocking;
        this.flat = flat;
        MapAll(gameObject);
    }

    public virtual void BlockingMapAll(GameObject gameObject) {
        blockingPanels = true;
        MapAll(gameObject);
    }

    /// <summary>
    /// The root counts as a panel when its name contains "panel" or "popup". It then gets a Panel
    /// component, which Menu calls on show and hide.
    /// </summary>
    public virtual void MapAll(GameObject gameObject) {
        origin = gameObject;
        if (IsPanel(gameObject)) {
            panel = gameObject.GetComponent<Panel>();
            if (panel == null) {
                panel = gameObject.AddComponent<Panel>();
            }
        }
        texts = new Dictionary<string, Text>();
        buttons = new Dictionary<string, Button>();
        sliders = new Dictionary<string, Slider>();
        sprites = new Dictionary<string, SpriteRenderer>();
        images = new Dictionary<string, Image>();
        textFields = new Dictionary<string, InputField>();
        toggleButtons = new Dictionary<string, Toggle>();
        gameObjects = new Dictionary<string, GameObject>();
        animators = new Dictionary<string, Animator>();
        DoMapping(gameObject);
    }

    public void SaveDefaultState() {
        defaultActiveState = new Dictionary<string, bool>();
        foreach (string key in gameObjects.Keys) {
            defaultActiveState[key] = gameObjects[key].activeSelf;
        }
    }

    /// <summary>
    /// The root is skipped, so its own active state stays with its owner. Keys added after the
    /// save, and objects destroyed since then, are skipped too.
    /// </summary>
    public void LoadDefaultState() {
        if (gameObjects == null) {
            return;
        }
        if (defaultActiveState == null) {
            return;
        }
        foreach (string key in gameObjects.Keys) {
            if (gameObjects[key] == origin) {
                continue;
            }
            if (!defaultActiveState.ContainsKey(key)) {
                continue;
            }
            if (gameObjects[key] == null) {
                continue;
            }
            gameObjects[key].SetActive(defaultActiveState[key]);
        }
    }

    bool IsPanel(GameObject gameObject) {
        if (gameObject == null) {
            return false;
        }
        // The match ignores case, so "Popup_Messages" and "MainPanel" both count.
        return gameObject.name.ToLower().Contains("panel") || gameObject.name.ToLower().Contains("popup");
    }

    void DoMapping(GameObject gameObject) {

        string gameObjectName = gameObject.name;
        // Without keepDuplicates, a later object with the same name overwrites the earlier one in
        // every dictionary. With it, underscores are added, so a second "Button_Ok" is stored as
        // "Button_Ok_" and a third as "Button_Ok__".
        if (keepDuplicates) {
            while (gameObjects.ContainsKey(gameObjectName)) {
                gameObjectName += "_";
            }
        }
        gameObjects[gameObjectName] = gameObject;

        // A nested panel is still recorded in gameObjects, but its components and children aren't
        // mapped. Its buttons therefore aren't wired to the outer script.
        if (blockingPanels && gameObject != origin && IsPanel(gameObject)) {
            return;
        }
        Button button = gameObject.GetComponent<Button>();
        Text text = gameObject.GetComponent<Text>();
        Slider slider = gameObject.GetComponent<Slider>();
        SpriteRenderer sprite = gameObject.GetComponent<SpriteRenderer>();
        Image image = gameObject.GetComponent<Image>();
        InputField inputField = gameObject.GetComponent<InputField>();
        Toggle toggle = gameObject.GetComponent<Toggle>();
        Animator animator = gameObject.GetComponent<Animator>();

        if (button != null) {
            buttons[gameObjectName] = button;
        }
        if (text != null) {
            texts[gameObjectName] = text;
        }
        if (slider != null) {
            sliders[gameObjectName] = slider;
        }
        if (sprite != null) {
            sprites[gameObjectName] = sprite;
        }
        if (inputField != null) {
            textFields[gameObjectName] = inputField;
        }
        if (toggle != null) {
            toggleButtons[gameObjectName] = toggle;
        }
        if (animator != null) {
            animators[gameObjectName] = animator;
        }
        if (image != null) {
            images[gameObjectName] = image;
        }

        // In flat mode only the root's components are indexed.
        if (flat) {
            return;
        }

        foreach (Transform t in gameObject.transform) {
            DoMapping(t.gameObject);
        }
    }
		
    /// <summary>
    /// The method is looked up when the button is clicked, using the object's own name rather than
    /// its dictionary key. A button "Button_X" calls a public parameterless "Button_XClick", and
    /// renamed duplicates call that same method. Each call adds another listener, so mapping twice
    /// makes one click invoke the method twice. The counter only feeds the debug log.
    /// </summary>
    public void MapButtonsToScript(MonoBehaviour script) {
        int asdf = 0;
        foreach (Button b in buttons.Values) {
            asdf++;
            string n = b.gameObject.name;
            if (ServerData.debugLog && n == "Button_Continue") {
                Debug.Log(asdf + " Cont : " + b.transform.parent.name);
            }
            b.onClick.AddListener(delegate () {
                AudioManager.instance.ButtonClick(n);
                Type type = script.GetType();
                MethodInfo methodInfo = type.GetMethod(n + "Click");
                if (methodInfo == null) {
                    Debug.LogWarning("Missing Method : " + type + "." + n + "Click");
                    return;
                }
                if (script != null)
                    methodInfo.Invoke(script, null);
            });
        }
    }

    /// <summary>
    /// Clears every listener, including ones added outside this mapper.
    /// </summary>
    public void RemoveButtonCallbacks() {
        if (buttons == null) {
            return;
        }
        foreach (Button b in buttons.Values) {
            if (b == null) {
                continue;
            }
            b.onClick.RemoveAllListeners();
        }
    }
}
