/*
 * Turns one board into a fixed-length vector of counts: the constructor reads the goal's steps and
 * progress, walks every unmasked cell for jelly, cage-layer and piece features plus the duck
 * height, then walks the move options. All counts are ready once construction returns, each at its
 * BoardFeature value as index, starting at zero and only growing. CountOptions is virtual, so a
 * subclass can count moves its own way; as C# runs an override called from a base constructor, it
 * runs before the subclass constructor body.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Counts the features of one board (pieces, blockers, goal distances) and of the moves it offers
/// into info, indexed by BoardFeature. Goal reads it for its progress; BoardStateScore weighs it.
/// </summary>
public class BoardStateInfo
{
    /// <summary>
    /// Add with a feature at or above this value throws IndexOutOfRangeException.
    /// </summary>
    public const int SIZE = 45;

    public int[] info = new int[SIZE];
    protected BoardState state;
    /// <summary>
    /// May be null; CountOptions then counts no moves.
    /// </summary>
    protected List<Option> options;

    public BoardStateInfo(BoardState state, List<Option> options)
    {
        this.state = state;
        this.options = options;
        // The three passes write separate slots (goal: 0 and 1; cells: pieces, blockers, distances
        // and colour-goal pieces; options: the Ready slots), so each slot holds one pass's count.
        CountGoal();
        CountCells();
        CountOptions();
    }

    protected void Add(BoardFeature feature)
    {
        info[(int)feature]++;
    }

    protected void Add(BoardFeature feature, int amount)
    {
        info[(int)feature] += amount;
    }

    void CountGoal()
    {
        if (state.goal.steps != null)
        {
            Add(BoardFeature.StepsLeft, state.goal.stepsLeft);
        }
        if (state.goal.goalElements != null)
        {
            // A goal with nothing to collect has a progress of 0/0, counted as none.
            float progress = state.goal.progress;
            if (!float.IsNaN(progress))
            {
                // Stored in whole percent, e.g. a progress of 0.456 rounds to 46.
                Add(BoardFeature.Progress, Mathf.RoundToInt(progress * 100));
            }
        }
    }

    void CountCells()
    {
        for (int x = 0; x < state.width; x++)
        {
            for (int y = 0; y < state.height; y++)
            {
                // Masked cells are off the playfield, so none of their layers is counted.
                if (state.IsMasked(x, y))
                {
                    continue;
                }
                CountJelly(state.GetCell(x, y, (int)GridLayers.Jelly));
                CountCage(state.GetCell(x, y, (int)GridLayers.Cages));
                CountPiece(x, y, state.GetCell(x, y, (int)GridLayers.Normal));
            }
        }
        // Added once for the whole board, after the cell walk.
        Add(BoardFeature.DucksDistance, state.GetDuckHeight());
    }

    void CountJelly(Cell cell)
    {
        if (!cell.IsJelly())
        {
            return;
        }
        Add(BoardFeature.Jellies);
        // Chocolate still counts in Jellies but adds nothing to JelliesValue or JelliesOver.
        if (cell.blockType == BlockType.Chocolate)
        {
            Add(BoardFeature.Chocolate);
            return;
        }
        Add(BoardFeature.JelliesValue, cell.value);
        // E.g. a jelly of value 3 adds 3 to JelliesValue and 2 to JelliesOver; a value of 1 adds 1
        // and 0.
        Add(BoardFeature.JelliesOver, Mathf.Max(0, cell.value - 1));
    }

    void CountCage(Cell cell)
    {
        switch (cell.blockType)
        {
            case BlockType.Cage:
                Add(BoardFeature.Cages);
                break;
            case BlockType.ChocolateCage:
                Add(BoardFeature.ChocolateCages);
                break;
            case BlockType.ExpandingIce:
                Add(BoardFeature.ExpandingIce);
                break;
        }
        if (cell.IsIce())
        {
            Add(BoardFeature.Ice);
            // Ice with one layer left breaks on the next hit (BoardActionDrop).
            if (cell.value <= 1)
            {
                // The test is at most 1, so ice whose value is 0 counts as removable too.
                Add(BoardFeature.IceThatCanBeRemoved);
            }
        }
    }

    void CountPiece(int x, int y, Cell cell)
    {
        switch (cell.blockType)
        {
            case BlockType.Empty:
                return;
            case BlockType.HorizontalStriped:
                Add(BoardFeature.Horizontals);
                break;
            case BlockType.VerticalStriped:
                Add(BoardFeature.Verticals);
                break;
            case BlockType.Bomb:
                Add(BoardFeature.Bombs);
                break;
            case BlockType.SuperCandy:
                Add(BoardFeature.SuperCandies);
                break;
            case BlockType.Flour:
                Add(BoardFeature.Flour);
                Add(BoardFeature.FlourAndWaffles);
                break;
            case BlockType.Waffle:
                // A waffle loses a layer per hit while its value is above 0, then goes.
                Add(BoardFeature.Waffles);
                Add(BoardFeature.FlourAndWaffles);
                // E.g. a waffle of value 2 adds 3 hits; one of value 0 adds 1 and counts as
                // removable.
                Add(BoardFeature.WafflesValue, cell.value + 1);
                if (cell.value == 0)
                {
                    Add(BoardFeature.WafflesThatCanBeRemoved);
                }
                break;
            case BlockType.Sushi:
                Add(BoardFeature.Sushi);
                break;
            case BlockType.Coconut:
                Add(BoardFeature.Coconut);
                break;
            case BlockType.Cheese:
                Add(BoardFeature.Cheese);
                break;
            case BlockType.ExtraSteps:
                // One extra-steps piece counts in exactly one of the two slots, by whether it is
                // caged.
                Add(state.IsCaged(x, y) ? BoardFeature.CagedExtraSteps : BoardFeature.ExtraSteps);
                break;
            case BlockType.Pizza:
                // A pizza goes once it is out of its cage.
                if (cell.color == Colors.Pizza)
                {
                    Add(BoardFeature.PizzaDistance, state.IsCaged(x, y) ? 2 : 1);
                }
                break;
            case BlockType.Bunny:
                // Scans the piece's own column upward from its row on the Masked layer; the first
                // exit found adds its distance, e.g. a bunny at y 2 with an exit at y 5 adds 3,
                // and a column with no exit above adds nothing.
                for (int k = y; k < state.height; k++)
                {
                    if (state.GetCell(x, k, (int)GridLayers.Masked).blockType == BlockType.BunnyExit)
                    {
                        Add(BoardFeature.BunniesDistance, k - y);
                        break;
                    }
                }
                break;
        }
        // Checked for every non-empty piece, specials and blockers included.
        if (state.goal.goalElements != null && state.IsColorGoalPiece(cell.blockType, cell.color))
        {
            Add(BoardFeature.PiecesWithColorGoals);
        }
    }

    /// <summary>
    /// Counts the moves: mixes, the pieces matched by moves that make a special and by plain
    /// matches, and what the matched pieces would break: cages over them, extra-steps pieces among
    /// them, waffles and ice next to them.
    /// </summary>
    protected virtual void CountOptions()
    {
        if (options == null)
        {
            return;
        }
        for (int i = 0; i < options.Count; i++)
        {
            Option option = options[i];
            // A mix adds only ReadyForMix; the continue skips the match counts and the cage,
            // waffle and ice checks for it.
            if (option.matchType == Option.MatchType.Mix)
            {
                Add(BoardFeature.ReadyForMix);
                continue;
            }
            // SpecialCount is tested first, so a match big enough for a special goes only into
            // ReadyForSpecial; the amount is pieces matched, not moves, and matches below
            // MATCH_COUNT add nothing.
            if (option.resultMatchCount >= BoardSettings.SpecialCount)
            {
                Add(BoardFeature.ReadyForSpecial, option.resultMatchCount);
            }
            else if (option.resultMatchCount >= BoardSettings.MATCH_COUNT)
            {
                Add(BoardFeature.ReadyForMatch, option.resultMatchCount);
            }

            List<int> matched = MatchedCells(option);
            // Holds each neighbour once per option, matched cells excluded, so a waffle touching
            // two matched cells counts once for this option but again for every other option that
            // reaches it.
            List<int> around = new List<int>();
            foreach (int index in matched)
            {
                if (state.IsCaged(index))
                {
                    if (state.GetCage(index).blockType == BlockType.Cage)
                    {
                        Add(BoardFeature.ReadyToBreakCage);
                    }
                }
                else
                {
                    // The swapped cell is matched by the piece that moves into it.
                    int piece = index == option.index ? option.otherIndex : index == option.otherIndex ? option.index : index;
                    if (state.GetCell(piece).blockType == BlockType.ExtraSteps)
                    {
                        Add(BoardFeature.ReadyToMatchExtraSteps);
                    }
                }
                foreach (Int3 n in state.GetNeighbors(state.IndexToPosition(index)))
                {
                    int neighbour = state.CellIndex(n);
                    // Neighbours out of bounds are dropped; their index is only used after this
                    // check.
                    if (state.InBounds(n) && !matched.Contains(neighbour) && !around.Contains(neighbour))
                    {
                        around.Add(neighbour);
                    }
                }
            }
            foreach (int index in around)
            {
                // A waffle is tested first, so one neighbour adds to at most one of the two slots.
                if (state.GetCell(index).blockType == BlockType.Waffle)
                {
                    Add(BoardFeature.ReadyToTakeDownWaffles);
                }
                else if (state.IsCaged(index) && state.GetCage(index).IsIce())
                {
                    Add(BoardFeature.ReadyForJellyChocolateIce);
                }
            }
        }
    }

    /// <summary>
    /// The cells a move matches: its group, or else the straight run from startI to endI.
    /// </summary>
    List<int> MatchedCells(Option option)
    {
        if (option.cellGroup != null)
        {
            // The option's own list is returned as is, and this class only reads it.
            return option.cellGroup;
        }
        List<int> cells = new List<int>();
        Int3 start = state.IndexToPosition(option.startI);
        Int3 end = state.IndexToPosition(option.endI);
        // Both bounds are inclusive, e.g. start (2,4) and end (4,4) give three cells; a start
        // beyond the end on either axis gives an empty list.
        for (int x = start.x; x <= end.x; x++)
        {
            for (int y = start.y; y <= end.y; y++)
            {
                cells.Add(state.CellIndex(x, y, (int)GridLayers.Normal));
            }
        }
        return cells;
    }
}
