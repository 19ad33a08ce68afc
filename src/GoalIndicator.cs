using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One goal slot of the HUD, the goals banner or the end popup: the goal's icon, its number or
/// text, and a tick once it is done. It finds its parts among its children by name ("Icon",
/// "Number", "Check"), else takes the first of each kind.
/// </summary>
public class GoalIndicator : MonoBehaviour
{
    static readonly int jumpHash = Animator.StringToHash("NormalJumpSmall");
    static readonly int collectHash = Animator.StringToHash("Collect");
    static readonly int resetHash = Animator.StringToHash("Reset");

    ObjectMapper mapper;
    Text label;
    Image icon;
    SpriteRenderer iconSprite;
    GameObject check;
    Animator anim;
    int shownNumber = -1;

    void Awake()
    {
        Map();
    }

    void Map()
    {
        if (mapper != null) return;
        mapper = new ObjectMapper(gameObject);
        label = Pick(mapper.texts, "Number");
        icon = Pick(mapper.images, "Icon");
        iconSprite = Pick(mapper.sprites, "Icon");
        check = mapper.gameObjects.ContainsKey("Check") ? mapper.gameObjects["Check"] : null;
        anim = GetComponent<Animator>();
        if (anim == null) anim = Pick(mapper.animators, "Container");
    }

    static T Pick<T>(System.Collections.Generic.Dictionary<string, T> found, string name) where T : class
    {
        if (found.ContainsKey(name)) return found[name];
        foreach (T item in found.Values) return item;
        return null;
    }

    /// <summary>Shows the goal's icon and what is left of it, ticked once nothing is.</summary>
    public void LoadFromGoalElement(GoalElement element)
    {
        Map();
        Sprite sprite = Resources.Load<Sprite>("Sprites/Goals/" + element.blockType +
                                               (element.blockType == BlockType.Normal ? "_" + element.color : ""));
        if (sprite != null)
        {
            if (icon != null) icon.sprite = sprite;
            if (iconSprite != null) iconSprite.sprite = sprite;
        }
        SetNumber(Mathf.Max(0, element.visualRemaining));
        if (check != null) check.SetActive(element.visualCompleted);
    }

    /// <summary>Shows a count; a count that went down bounces the slot.</summary>
    public void SetNumber(int number)
    {
        Map();
        if (label != null) label.text = number.ToString();
        if (anim != null && shownNumber >= 0 && number < shownNumber) anim.SetTrigger(collectHash);
        shownNumber = number;
    }

    /// <summary>The whole amount to collect (the goals banner).</summary>
    public void ShowNumber(GoalElement element)
    {
        SetNumber(element.toCollect);
    }

    /// <summary>The goal in words: what to collect, or what was left of it.</summary>
    public void ShowText(GoalElement element)
    {
        Map();
        if (label == null) return;
        label.text = element.collected == 0 || element.completed ? element.toCollectText : element.remainingText;
    }

    /// <summary>Idle (0), jumping (1) or shuffle-jumping (2), for progressive goals.</summary>
    public void SetNormalJumpSmall(int mode)
    {
        Map();
        if (anim != null) anim.SetInteger(jumpHash, mode);
    }

    /// <summary>Back to the still state, so a new level's count does not bounce.</summary>
    public void Reset()
    {
        Map();
        shownNumber = -1;
        if (anim != null) anim.SetTrigger(resetHash);
    }

    public void Show()
    {
        gameObject.SetActive(true);
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }

    /// <summary>Where collected pieces fly to: the icon.</summary>
    public Vector3 GetEatPosition()
    {
        Map();
        if (icon != null) return icon.transform.position;
        if (iconSprite != null) return iconSprite.transform.position;
        return transform.position;
    }
}
