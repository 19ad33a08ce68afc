/*
 * Shows a match hint for a group of board cells. It collects the outline edges of the group, makes
 * each cell's descriptor play a hint animation (the swap partner shows a direction), and spawns
 * line prefabs along the outline. HideDelay then stops the hint after 4.4 s and shows it again 7 s
 * later, repeating until Hide removes the component. Board state and descriptors come from
 * Game.instance.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class MatchHint : MonoBehaviour
{
    /// <summary>
    /// Board coordinates; the outline treats each as the centre of a unit square in world space.
    /// </summary>
    public Int3[] positions;
    public GameObject[] lineRenderes;
    public Option option;

    private List<CellDescriptor> descriptors;

    public HintType hintType = HintType.Hint;

    public enum HintType
    {
        Hint,
        Suggstion,
        Forced,
        Tutorial,
    }

    private BoardState state { get { return Game.instance.board.state; } }

    void Start()
    {
        Show();
    }

    void Show()
    {
        if (positions == null)
        {
            Debug.Log("Null Position");
            return;
        }

        // An edge shared by two hinted cells is found twice and removed, so only the outer outline
        // stays; for cells (0,0) and (1,0), the edge at x=0.5 cancels and 6 of 8 edges remain.
        List<Line> lines = new List<Line>();
        this.descriptors = new List<CellDescriptor>();
        for (int i = 0; i < positions.Length; i ++)
        {
            foreach (Line line in LinesOfCell(positions[i]))
            {
                int index = HasLine(line, lines);
                if(index == -1)
                    lines.Add(line);
                else
                {
                    lines.RemoveAt(index);   
                }
            }

            // For non-pop matches, the cell at option.index gets no idle hint; the cell at
            // option.otherIndex gets the direction hint below.
            if (option.matchType != Option.MatchType.Pop && state.CellIndex(positions[i]) == option.index)
                continue;

            Cell cell = state.GetCell(positions[i]);
            CellDescriptor descriptor = Game.instance.descriptors[cell.id];
            descriptors.Add(descriptor);
            descriptor.ShowHintIdle();
        }

        if (option.matchType != Option.MatchType.Pop)
        {
            Cell otherCell = state.GetCell(option.otherIndex);
            CellDescriptor otherDescriptor = Game.instance.descriptors[otherCell.id];
            descriptors.Add(otherDescriptor);
            otherDescriptor.ShowHintDirection(option.direction);
        }

        // The condition covers all four HintType values, so only the Tutorial check below can skip
        // the lines.
        if (this.hintType == HintType.Forced || this.hintType == HintType.Tutorial 
            || this.hintType == HintType.Suggstion || this.hintType == HintType.Hint)
        {
            // Tutorial hints in DinnerPop or PopSpinner return here, without lines and without
            // starting HideDelay, so they never cycle.
            if (this.hintType == HintType.Tutorial && (ServerData. gameType == GameType.DinnerPop || ServerData.gameType == GameType.PopSpinner))
            {
                
                return;
            }

            lineRenderes = new GameObject[lines.Count];
            for(int i = 0; i<lines.Count; i++)
            {
                if(this.hintType == HintType.Tutorial)
                    lineRenderes[i] = (GameObject)Instantiate(LevelData.instance.unitTutorialLinePrefab, lines[i].midPoint, Quaternion.Euler(lines[i].angle));
                else
                    lineRenderes[i] = (GameObject)Instantiate(LevelData.instance.unitLinePrefab, lines[i].midPoint, Quaternion.Euler(lines[i].angle));
            }
        }

        StartCoroutine(HideDelay());
    }

    IEnumerator HideDelay()
    {
        // During a tutorial or on level 5 or lower, the hint stays shown and never cycles.
        if (Game.instance.tutorializer.tutorialActive || Game.instance.level <= 5)
            yield break;

        yield return new WaitForSeconds(4.4f);
        
        // Checks that the component still exists after the wait before touching its state.
        if(this == null)
            yield break;

        PartlyHide();

        yield return new WaitForSeconds(7.0f);

        if (this == null)
            yield break;

        // Show starts HideDelay again, so the hide and show cycle repeats every 11.4 s.
        Show();
    }

    void PartlyHide()
    {
        if (this.descriptors == null)
        {
            Debug.Log("null descriptor");
        }
        else
        {
            foreach (CellDescriptor descriptor in descriptors)
            {
                descriptor.StopHint();
            }
        }

        // Clearing both lists lets a later PartlyHide, such as Hide during the hidden phase, skip
        // the work, logging only the null descriptor message.
        this.descriptors = null;

        if (lineRenderes != null)
            foreach (GameObject lineRenderer in lineRenderes)
                Destroy(lineRenderer);

        lineRenderes = null;
    }

    public void Hide()
    {
        PartlyHide();
        // Only this component is destroyed, not its GameObject.
        Destroy(this);
    }

    struct Line
    {
        public Line(Vector2 p1, Vector2 p2)
        {
            this.p1 = p1;
            this.p2 = p2;
        }

        private Vector2 p1;
        private Vector2 p2;

        public Vector3 midPoint
        {
            get
            {
                // Lines sit at depth 5; vertical edges are rotated 90 degrees about z.
                return new Vector3((p1.x + p2.x)*0.5f, (p1.y + p2.y) * 0.5f, 5f);
            }
        }

        public Vector3 angle
        {
            get
            {
                return this.isHorizontal ? Vector3.zero : Vector3.forward * 90f;
            }
        }

        public bool isHorizontal
        {
            get
            {
                return p1.y == p2.y;
            }
        }

        /// <summary>
        /// Equality ignores direction, because neighbouring cells trace a shared edge in opposite
        /// directions: cell (0,0)'s right edge runs (0.5,-0.5) to (0.5,0.5), and cell (1,0)'s left
        /// edge runs the other way.
        /// </summary>
        public bool Equals(Line obj)
        {
             if (obj.p1 == this.p1 && obj.p2 == this.p2)
                 return true;

             if (obj.p2 == this.p1 && obj.p1 == this.p2)
                 return true;

             return false;
        }
    }

    /// <summary>
    /// Bottom, right, top and left edges of the unit square centred on the position, each running
    /// counter-clockwise.
    /// </summary>
    Line[] LinesOfCell(Int3 position) // Start from bot left going counter-clockwise
    {
        Line[] lines = new Line[4];
        lines[0] = new Line(new Vector2(position.x - 0.5f, position.y - 0.5f), new Vector2(position.x+0.5f, position.y-0.5f));
        lines[1] = new Line(new Vector2(position.x + 0.5f, position.y - 0.5f), new Vector2(position.x + 0.5f, position.y + 0.5f));
        lines[2] = new Line(new Vector2(position.x + 0.5f, position.y + 0.5f), new Vector2(position.x - 0.5f, position.y + 0.5f));
        lines[3] = new Line(new Vector2(position.x - 0.5f, position.y + 0.5f), new Vector2(position.x - 0.5f, position.y - 0.5f));
        return lines;
    }

    /// <summary>
    /// Linear search giving the index of the first equal edge, or -1.
    /// </summary>
    int HasLine(Line line, List<Line> lines)
    {
        for(int i = 0; i < lines.Count; i++)
        {
            if (lines[i].Equals(line))
                return i;
        }

        return -1;
    }
}
