/*
 * Describes one candidate board move, a swap, mix or pop involving two cell indices, with its
 * predicted match count, the bonus block it yields and the colours involved. startI, endI and
 * cellGroup carry an optional range and group of cells. GetDirection turns two positions into a
 * swipe direction, and SameActionAs with Combine let duplicate options be merged by raising
 * resultMatchCount.
 */
using UnityEngine;
using System.Collections.Generic;

public struct Option
{
    public int index;
    public int otherIndex;
    public Direction direction;
    public MatchType matchType;
    public Colors color;
    public Colors otherColor;
    public int resultMatchCount;
    public BlockType bonusCell;

    public int startI, endI;

    public List<int> cellGroup;

    public enum Direction
    {
        Left,
        Right,
        Up,
        Down,
        Idle
    }

    public enum MatchType
    {
        Switch,
        Mix,
        Pop
    }

    /// <summary>
    /// Short form: startI and endI both take otherIndex and cellGroup stays null.
    /// </summary>
    public Option(int index, int otherIndex, Direction dir, MatchType matchType, int resultMatchCount, BlockType bonus, Colors color, Colors otherColor)
        : this (index, otherIndex, dir, matchType, resultMatchCount, bonus, color, otherColor, otherIndex, otherIndex, null) { }

    public Option(int index, int otherIndex, Direction dir, MatchType matchType, int resultMatchCount, BlockType bonus, Colors color, Colors otherColor, int startI, int endI, List<int> cellGroup = null)
    {
        this.index = index;
        this.otherIndex = otherIndex;
        this.direction = dir;
        this.resultMatchCount = resultMatchCount;
        this.bonusCell = bonus;
        this.matchType = matchType;
        this.color = color;
        this.otherColor = otherColor;

        this.startI = startI;
        this.endI = endI;

        this.cellGroup = cellGroup;
    }

    public override string ToString()
	{
		// Formats through Game.instance's board, so this needs a live game instance to avoid
		// failing.
		return "Option : " + " " + matchType + " :" + " " + Game.instance.board.state.IndexToPosition(index) + "   " + direction + "  " + color + " ";
	}

    /// <summary>
    /// The x axis is checked first, so a diagonal pair gives Left or Right: origin (2,0) and target
    /// (1,1) yield Left. Equal positions yield Idle.
    /// </summary>
    public static Direction GetDirection(Vector3 origin, Vector3 target)
    {
        if (origin.x != target.x)
        {
            if (origin.x > target.x)
            {
                return Direction.Left;
            }
            return Direction.Right;
        }
        if (origin.y != target.y)
        {
            if (origin.y > target.y)
            {
                return Direction.Down;
            }
            return Direction.Up;
        }
        return Direction.Idle;
    }

    /// <summary>
    /// Order matters: options with the two indices swapped do not count as the same action.
    /// </summary>
    public bool SameActionAs(Option otherOption)
    {
        return index == otherOption.index && otherIndex == otherOption.otherIndex;
    }

    /// <summary>
    /// Only bumps the count by one; nothing is read from the other option.
    /// </summary>
    public void Combine(Option otherOption)
    {
        resultMatchCount += 1;
    }

}
