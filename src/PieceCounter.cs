/*
 * Shows the HUD's three goal indicators. Show copies the goal's elements, attaches GoalIndicator
 * components to the mapper's Goal_01 to Goal_03 objects once per instance, moves the visible ones
 * into place, sets their icons and resets them. Lookups find the slot whose goal element matches a
 * block type and color and give its position for collected pieces.
 */
using UnityEngine;

public class PieceCounter : MonoBehaviour
{
    public static PieceCounter instance;

    public HUD hud;    

    private GoalElement[] goalElements;
    private GoalIndicator[] goalIndicators;

    private ObjectMapper mapper { get { return hud.mapper; } }

    bool ready = false;
    /// <summary>
    /// Static, so the layout positions recorded by the first PieceCounter are reused by every later
    /// one.
    /// </summary>
    static Vector3[] indicatorPositions;

    void Awake()
    {
        instance = this;
    }

    public void Show(Goal goal)
    {
        gameObject.SetActive(true);
        this.goalElements = (GoalElement[])goal.goalElements.Clone();
        if (!ready)
        {
            SetupGoals(goal);
            ready = true;
        }

        UpdatePositions(goal);
        UpdateIcons(goal);

        Reset();
    }

    private void SetupGoals(Goal goal)
    {
        // The first setup ever records the indicators' original local positions; a later instance
        // instead removes the old GoalIndicator before adding a new one.
        bool first = indicatorPositions == null;

        if(first)
            indicatorPositions = new Vector3[3];

        this.goalIndicators = new GoalIndicator[3];
        for (int i = 0; i < 3; i++)
        {
            if(!first)
                Destroy(mapper.gameObjects["Goal_"+(i+1).ToString("00")].GetComponent<GoalIndicator>());

            goalIndicators[i] = mapper.gameObjects["Goal_"+(i+1).ToString("00")].AddComponent<GoalIndicator>();

            if (first)
                indicatorPositions[i] = goalIndicators[i].transform.localPosition;
        }        
    }

    private void ResetGoals()
    {
        for (int i = 0; i < 3; i++) // In new format all of the goals are always 3
        {
            goalIndicators[i].Reset();
        }
    }

    int GetIndex(BlockType blockType, Colors color)
    {
        for(int i = 0; i < 3; i ++) // In new format all of the goals are always 3
        {
            // Returns the first of the three slots compatible with the type and color, or -1.
            if (goalElements[i].Compatible(blockType, color))
                return i;
        }

        return -1;
    }
    #region NewMethods
    public void UpdateIcons(Goal goal)
    {
        this.goalElements = (GoalElement[])goal.goalElements.Clone();
        for (int i = 0; i < 3; i++) // In new format all of the goals are always 3
        {
            if(!goalElements[i].empty)
            {
                goalIndicators[i].Show();
                // With progressive colors, slots after goalProgress use jump mode 2 and show their
                // remaining count, while the current and earlier slots use mode 1; non-progressive
                // goals use mode 0. With goalProgress 0, slots 1 and 2 get mode 2.
                if (goal.progressiveColors && i > goal.goalProgress)
                {
                    goalIndicators[i].SetNormalJumpSmall(2); // 2 -> Shuffle Jump (see GoalIndicator)
                    goalIndicators[i].LoadFromGoalElement(goalElements[i]);
                    goalIndicators[i].SetNumber(goalElements[i].remaining);
                }
                else
                {
                    goalIndicators[i].SetNormalJumpSmall(goal.progressiveColors ? 1 : 0);
                    goalIndicators[i].LoadFromGoalElement(goalElements[i]);
                }
            }
            else
            {
                goalIndicators[i].Hide();
            }
        }
    }

    private void UpdatePositions(Goal goal)
    {
        // Visible indicators take the last positions: with 2 goals, firstIndex is 1, so indicator
        // 0 takes position 1 and indicator 1 takes position 2, and indicator 2 is left where it
        // is.
        int visibleGoals = goal.goalCount;
        int firstIndex = goalIndicators.Length - visibleGoals;
        for (int i = goalIndicators.Length; i > 0; i --)
        {
            if (i > visibleGoals)
                continue;

            goalIndicators[i - 1].transform.localPosition = indicatorPositions[i + firstIndex - 1];
        }
    }
    #endregion

    public void Hide()
    {
        Reset();
    }

    public void Reset()
    {
        ResetGoals();
    }

    //----- public getters ------

    public Vector3 GetViewportPosition(BlockType blockType, Colors color)
    {
        // Projects the goal's eat position through the HUD's UI camera.
        Vector3 point = HUD.instance.uiCam.WorldToViewportPoint(GetPosition(blockType,color));
        return point;
    }

    public Vector3 GetScreenPointPosition(BlockType blockType, Colors color)
    {
        Vector3 point = HUD.instance.uiCam.WorldToScreenPoint(GetPosition(blockType, color));
        return point;
    }

    public Vector3 GetPosition(BlockType blockType, Colors color)
    {
        int index = GetIndex(blockType, color);

        // Without a matching goal the world origin is returned, and the viewport and screen
        // getters project that point.
        if(index == -1)
        {
            return Vector3.zero;
        }

        return goalIndicators[index].GetEatPosition();
    }

    public GoalIndicator GetIndicator(BlockType blockType, Colors color)
    {
        int index = GetIndex(blockType, color);
        if (index == -1)
            return null;

        return goalIndicators[index];
    }

    public void CollectVisual()
    {
        // Refreshes the icons and counts from the board's current goal.
        UpdateIcons(Game.instance.board.state.goal);
    }
}
