using UnityEngine;

/// <summary>
/// Shared data of the level scene: the timing constants of the board's animations and the prefab,
/// material and style references the level visuals instantiate. A reference left empty in the
/// scene is loaded from Resources/Prefabs/Level by its field name.
/// </summary>
public class LevelData : MonoBehaviour
{
    public static LevelData instance;

    // Fall speeds are in cells per second, accelerations in cells per second squared.
    public const float ACCELERATION = 40f;
    /// <summary>Pieces falling against the pull (reverse gravity) speed up more slowly.</summary>
    public const float ACCELERATION_UP = 20f;
    public const float MIN_SPEED = 3f;
    public const float TOP_SPEED = 16f;
    /// <summary>Landing squash length; the squash curve is sampled over 0.3 s of scaled time.</summary>
    public const float STOP_TIME = 0.4f;

    // Delays in seconds.
    public const float DEAD_DELAY = 0.25f;
    public const float DEAD_DELAY_CREATE_SPECIAL = 0.4f;
    public const float BREAK_CAGE_TIME = 0.3f;
    public const float LINE_DELAY_FACTOR = 0.04f;
    public const float BOMB_DELAY_TIME = 0.06f;
    public const float UBERSUPERBOMB_DELAY_TIME = 0.08f;
    public const float UBERSUPER_ACTIVATE_DELAY = 0.5f;
    public const float SUPERCANDY_DISTANCE_DELAY_FACTOR = 0.06f;
    public const float EXPLODE_BADABING_TIME = 0.15f;
    public const float WEIGHT_DELAY = 0.2f;
    public const float MOVE_AND_CLEAR_SPECIAL_TIME = 0.5f;
    public const float ROTATE_TIME = 0.5f;

    /// <summary>Moves an extra-steps piece adds (the "+3" effect).</summary>
    public const int EXTRA_STEPS = 3;

    public GameObject cell;
    public GameObject cellLow;
    public GameObject connectorPrefab;
    public GameObject extraStepsStarPrefab;
    public GameObject gridCellPrefab;
    public GameObject mask;
    public GameObject superCandyEffect;
    public GameObject uberSuperCandyEffect;
    public GameObject unitLinePrefab;
    public GameObject unitTutorialLinePrefab;
    public Sprite[] gridCells = new Sprite[16];
    public Material spriteMaterial;
    public Material alphaCutoffMaterial;
    public RuntimeAnimatorController lettersElementController;
    public AnimationCurve squahCurve = AnimationCurve.Linear(0f, 0.8f, 0.3f, 1f);
    /// <summary>Resources path of the girl shown in the win and lose popup.</summary>
    public string girlWinLosePrefab = "Prefabs/GirlWinLose";

    public GUISkin friendSelectSkin;
    public GUIStyle rowSelectedStyle;
    public GUIStyle rowUnselectedStyle;
    public Texture friendSelectSelectedButtonImage;
    public Texture friendSelectUnselectedButtonImage;

    void Awake()
    {
        // A second LevelData (the copy a scene brings along) keeps the first as the shared one.
        if (instance != null && instance != this) return;
        instance = this;

        cell = Find(cell, "Cell");
        cellLow = Find(cellLow, "CellLow");
        if (cellLow == null) cellLow = cell;
        connectorPrefab = Find(connectorPrefab, "Connector");
        extraStepsStarPrefab = Find(extraStepsStarPrefab, "ExtraStepsStar");
        gridCellPrefab = Find(gridCellPrefab, "GridCell");
        mask = Find(mask, "Mask");
        superCandyEffect = Find(superCandyEffect, "SuperCandyEffect");
        uberSuperCandyEffect = Find(uberSuperCandyEffect, "UberSuperCandyEffect");
        unitLinePrefab = Find(unitLinePrefab, "UnitLine");
        unitTutorialLinePrefab = Find(unitTutorialLinePrefab, "UnitTutorialLine");
        if (rowSelectedStyle == null) rowSelectedStyle = new GUIStyle();
        if (rowUnselectedStyle == null) rowUnselectedStyle = new GUIStyle();
        if (friendSelectSkin == null) friendSelectSkin = new GUISkin();
    }

    static GameObject Find(GameObject assigned, string name)
    {
        if (assigned != null) return assigned;
        return Resources.Load<GameObject>("Prefabs/Level/" + name);
    }

    void OnDestroy()
    {
        if (instance == this) instance = null;
    }
}
