/*
 * Builds a movement-cost map over the board's x-y grid giving each cell's cost to reach the
 * nearest duck exit. MapBoard seeds every duck exit at 0, then MapLevel processes levels 0, 1, 2
 * and so on. DoMapping spreads each level-valued cell's cost to its four neighbours, stepping over
 * masked cells and through portals. Only the top layer is walked, and the underlay and wall layers
 * add cost.
 */
using System.Collections.Generic;

public class PathMapper
{
    /// <summary>
    /// One entry per x-y cell: -1 for unreached, otherwise the lowest cost found so far.
    /// </summary>
    public int[] map;

    private Int3[] directions = new Int3[] { Int3.up, Int3.right, Int3.down, Int3.left };

    private List<int> duckExits;
    private List<int> bunnyExits;

    private BoardState state;

    public PathMapper()
    {
    }

    public int GetIndex(int x, int y)
    {
        return y * state.width + x;
    }

    private int size
    {
        get { return state.width * state.height; }
    }

    /// <summary>
    /// Must run before GetIndex or ToString, since both read the stored state.
    /// </summary>
    public void MapBoard(BoardState state)
    {

        this.state = state;
        // Initialize the map with -1 for UnMapped 
        map = new int[size];
        for (int i = 0; i < size; i++)
        {
            map[i] = -1;
        }

        // Find all of the exits
        duckExits = new List<int>();
        bunnyExits = new List<int>();
        for (int x = 0; x < state.width; x++)
        {
            for (int y = 0; y < state.height; y++)
            {
                int z = 3;
                Cell cell = state.GetCell(x, y, z);
                if (cell.blockType == BlockType.DuckExit)
                {
                    duckExits.Add(state.CellIndex(x, y, z));
                    // Only duck exits are seeded with 0; bunny exits are recorded but never start
                    // the mapping.
                    map[GetIndex(x, y)] = 0;
                }
                else if (cell.blockType == BlockType.BunnyExit)
                {
                    bunnyExits.Add(state.CellIndex(x, y, z));
                }
            }
        }

        MapLevel(0);
    }

    /// <summary>
    /// Expands every cell whose value equals this level, then recurses while any cell holds a
    /// higher value or a new value was written. The recursion depth grows with the largest cost on
    /// the board.
    /// </summary>
    private void MapLevel(int level)
    {
        bool foundNextNeighbors = false;
        for (int x = 0; x < state.width; x++)
        {
            for (int y = 0; y < state.height; y++)
            {
                // A higher value still waits to be expanded, so a later level must run even if
                // nothing changes here.
                if (map[GetIndex(x, y)] > level)
                {
                    foundNextNeighbors = true;
                }
                else if (map[GetIndex(x, y)] == level)
                {
                    Int3 position = new Int3(x, y, 3);
                    if (DoMapping(position, level))
                        foundNextNeighbors = true;
                }
            }
        }

        if (foundNextNeighbors)
        {
            MapLevel(level + 1);
        }
    }

    /// <summary>
    /// The cost of leaving this cell is a waffle's value plus one, plus 2 for a cage or the ice
    /// value. Each neighbour is offered value + 1 + cost and keeps the lower of that and its
    /// current value.
    /// </summary>
    private bool DoMapping(Int3 position, int value)
    {
        bool foundNextNeighbors = false;
        int cost = 0;
        Cell waffle = state.GetCell(position.x, position.y, 1);
        if (waffle.blockType == BlockType.Waffle)
        {
            cost += waffle.value + 1;
        }
        Cell wall = state.GetCell(position.x, position.y, 2);
        if (wall.blockType == BlockType.Cage)
        {
            cost += 2;
        }
        else if (wall.blockType == BlockType.Ice)
        {
            cost += wall.value;
        }
        foreach (Int3 dir in directions)
        {
            bool skipDirection = false;
            Int3 neighbor = position + dir;
            // If there is a barrier between the current cell and its neighboring cell
            // Skip this direction
            if (state.HasBarrierLineBetween(position, neighbor))
                continue;
            // If the neighbor is out of bounds, mark it, but do not map it
            if (!state.InBounds(neighbor))
                continue;
            // if there is any masking step over it
            while (state.IsMasked(neighbor))
            {
                // Masked cells are skipped by continuing in the same direction, and the direction
                // is dropped if this leaves the board.
                neighbor += dir;
                if (!state.InBounds(neighbor))
                {
                    skipDirection = true;
                    break;
                }
            }
            if (skipDirection)
                continue;

            Cell candyCheck = state.GetCell(neighbor);
            // Exits already hold 0 and are never overwritten.
            if (candyCheck.blockType == BlockType.DuckExit)
                continue;

            // Replace neighbor with a safe destination
            Int3 neighborUnderlay = new Int3(neighbor.x, neighbor.y, 1);
            Cell candyCheck2 = state.GetCell(neighborUnderlay);
            if (candyCheck2.blockType == BlockType.Portal)
            {
                // A portal moves the target to the cell just past its paired exit. Targets off the
                // board or onto another portal are dropped, and z is reset to the top layer.
                neighbor = state.PortalValueToPosition(candyCheck2.value) + dir;
                if (!state.InBounds(neighbor))
                {
                    continue;
                }
                if (state.GetCell(neighbor).blockType == BlockType.Portal)
                {
                    continue;
                }
                neighbor.z = 3;
            }
            if (map[GetIndex(neighbor.x, neighbor.y)] > value)
                foundNextNeighbors = true;
            // if we haven't mapped this tile, map it!
            if (map[GetIndex(neighbor.x, neighbor.y)] == -1 || map[GetIndex(neighbor.x, neighbor.y)] > value + 1 + cost)
            {
                map[GetIndex(neighbor.x, neighbor.y)] = value + 1 + cost;
                foundNextNeighbors = true;
            }
        }

        return foundNextNeighbors;
    }

    /// <summary>
    /// Prints rows from the top down and columns from the highest x down, with XXX for unreached
    /// cells and each cost padded to three digits.
    /// </summary>
    public override string ToString()
    {
        string data = string.Empty;
        for (int y = state.height - 1; y >= 0; y--)
        {
            for (int x = state.width - 1; x >= 0; x--)
            {
                if (map[GetIndex(x, y)] == -1)
                {
                    data += "XXX|";
                    continue;
                }
                data += map[GetIndex(x, y)].ToString("000") + "|";
            }
            data += "\n";
        }
        return data;
    }
}
