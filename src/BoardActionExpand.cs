/*
 * Spreads chocolate and expanding ice by at most one new piece per call. Execute scans the board,
 * collecting chocolate from layer 0 and expanding ice from layer 2. If any such piece is
 * exploding, it clears the matching expand flag on the shared BoardState. It then tries the
 * chocolates in shuffled order, either growing onto a neighbour or caging the piece at the
 * chocolate's own spot, and tries ice only if no chocolate spread. The helpers read the state
 * field that Execute sets, so they are only usable after Execute has run.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class BoardActionExpand : IBoardAction
{
	private BoardState state ;

    public BoardActionExpand(BoardCommandExpand command)
    {
    }

    /// <summary>
    /// Places one new chocolate on layer 0 of the first neighbour of v3, in GetNeighbors order,
    /// that passes every check, and returns false when none does. A neighbour qualifies only if it
    /// is in bounds, not caged, not masked and has an empty layer 0. Its layer 1 piece must also be
    /// present, movable, unconnected and not a barrier.
    /// </summary>
    public bool SetJellyBubblegumNeighbour(Int3 v3)
    {
        List<Int3> neigbors = state.GetNeighbors(v3);

        for (int i = 0; i < neigbors.Count; i++)
        {
            if (!state.InBounds(neigbors[i]))
            {
                continue;
            }

            if (state.IsCaged(neigbors[i]))
            {
                continue;
            }

            Int3 holeIndex = new Int3(neigbors[i].x, neigbors[i].y, 0);
            if (!state.IsEmpty(holeIndex))
            {
                continue;
            }

            if (state.IsMasked(neigbors[i]))
            {
                continue;
            }

            Cell spawnTarget = state.GetCell(new Int3(neigbors[i].x, neigbors[i].y, 1));
            if (spawnTarget.IsEmpty())
            {
                continue;
            }

            if (!spawnTarget.IsMovable())
            {
                continue;
            }

            if (spawnTarget.connections != 0)
            {
                continue;
            }

            if (spawnTarget.blockType == BlockType.Barrier)
            {
                continue;
            }

            Cell newBubblegum = new Cell(state.visual);
            newBubblegum.id = CellIdGenerator.GetId();
            newBubblegum.blockType = BlockType.Chocolate;
            newBubblegum.action = CellActionType.None;
			newBubblegum.actionDelay = 0.3f;
			
			// A speed and stop time of zero, with current and goal position both at the hole, make
			// the new piece show up in place rather than slide in.
			if (state.visual )
			{
				newBubblegum.visualData.speed = 0.0f;
				newBubblegum.visualData.stopTime = 0.0f;
				newBubblegum.visualData.goalPosition = holeIndex.v3;
				newBubblegum.visualData.currentPosition = holeIndex.v3;
			}
			
			state.SetCell(holeIndex, newBubblegum);

            state.goal.AddGoal(newBubblegum);
            return true;
        }

        return false;
    }
    
    /// <summary>
    /// Cages the layer 1 piece at v3's column and row by writing a ChocolateCage on layer 2. The
    /// piece must be present, movable, unconnected and not already caged. Unlike the neighbour
    /// spread, the cage is not passed to goal.AddGoal.
    /// </summary>
    public bool SetBubblegumCage(Int3 v3)
    {
        Cell get = state.GetCell(v3.x, v3.y, 1);
        if (get.IsEmpty())
        {
            return false;
        }

        if (!get.IsMovable())
        {
            return false;
        }

        if (state.IsCaged(v3))
        {
            return false;
        }

        if (get.connections != 0)
        {
            return false;
        }

        Int3 holeIndex = new Int3(v3.x, v3.y, 2);

        Cell newBubblegum = new Cell(state.visual);
        newBubblegum.id = CellIdGenerator.GetId();
        newBubblegum.blockType = BlockType.ChocolateCage;
        newBubblegum.action = CellActionType.None;
        newBubblegum.actionDelay = 0.3f;
		
		if (state.visual )
		{
			newBubblegum.visualData.speed = 0.0f;
			newBubblegum.visualData.stopTime = 0.0f;
			newBubblegum.visualData.goalPosition = holeIndex.v3;
			newBubblegum.visualData.currentPosition = holeIndex.v3;
		}
		
		state.SetCell(holeIndex, newBubblegum);
		
        return true;
    }

    /// <summary>
    /// Works like SetJellyBubblegumNeighbour but targets layer 2: the neighbour's layer 2 must be
    /// empty, and the new ExpandingIce starts with value 1.
    /// </summary>
    public bool SetExpandingIceNeighbour(Int3 v3)
    {
        List<Int3> neigbors = state.GetNeighbors(v3);

        for (int i = 0; i < neigbors.Count; i++)
        { 
            if (!state.InBounds(neigbors[i]))
            {
                continue;
            }

            if (state.IsCaged(neigbors[i]))
            {
                continue;
            }

            Int3 holeIndex = new Int3(neigbors[i].x, neigbors[i].y, 2);
            if (!state.IsEmpty(holeIndex))
            {
                continue;
            }

            if (state.IsMasked(neigbors[i]))
            {
                continue;
            }
            
            Int3 spawnPosition = new Int3(neigbors[i].x, neigbors[i].y, 1);
            Cell spawnTarget = state.GetCell(spawnPosition);
            if (spawnTarget.IsEmpty())
            {
                continue;
            }

            if (!spawnTarget.IsMovable())
            {
                continue;
            }
            
            if (spawnTarget.connections != 0)
            {
                continue;
            }

            if (spawnTarget.blockType == BlockType.Barrier)
            {
                continue;
            }

            Cell newIce = new Cell(state.visual);
            newIce.id = CellIdGenerator.GetId();
            newIce.blockType = BlockType.ExpandingIce;
            newIce.action = CellActionType.None;
            newIce.actionDelay = 0.3f;
            newIce.value = 1;
			
			if (state.visual )
			{
				newIce.visualData.speed = 0.0f;
				newIce.visualData.stopTime = 0.0f;
				newIce.visualData.goalPosition = holeIndex.v3;
				newIce.visualData.currentPosition = holeIndex.v3;
				// IceExpand is set only in visual mode; otherwise the new ice keeps action None.
				newIce.action = CellActionType.IceExpand;
			}
			
			state.SetCell(holeIndex, newIce);
			
            state.goal.AddGoal(newIce);
            return true;
        }

        return false;
    }

    /// <summary>
    /// Returns true as soon as one piece spreads, so several chocolates still add only one piece
    /// per call. False means nothing could spread or spreading was switched off.
    /// </summary>
    public bool Execute(BoardState sourceState)
    {
        state = sourceState;

        List<Int3> bubbles = new List<Int3>();
        List<Int3> iceBlocks = new List<Int3>();
		
        for (int i = 0; i < state.width; i++)
        {
            for (int j = 0; j < state.height; j++)
            {
                // Once chocolate is found at a column and row, the continue skips its layer 2
                // check, so ice at that spot is never collected.
                int z = 0;
                Cell get = state.GetCell(i, j, z);
                if (get.blockType == BlockType.Chocolate)
                {
                    if (get.IsExploding())
                    {
                        // Any chocolate exploding in this scan stops chocolate spreading;
                        // BoardActionMatch3 and BoardActionMix set the flag back to true when a
                        // move is counted.
                        state.expandBubblegum = false;
                    }

                    bubbles.Add(new Int3(i, j, z));
					
                    continue;
                }

                z = 2;
                Cell iceCell = state.GetCell(i, j, z);
                if (iceCell.blockType == BlockType.ExpandingIce)
                {
                    // Ice that is breaking on this step stops ice spreading for the call.
                    if (iceCell.IsExploding())
                    {
                        state.expandIce = false;
                    }

                    iceBlocks.Add(new Int3(i, j, z));
					
                    continue;
                }
            }
        }

        if (state.expandBubblegum && bubbles.Count > 0)
        {
            UVUtil.Shuffle(bubbles);

            for (int i = 0; i < bubbles.Count; i++)
            {
                // With fewer than four chocolates the neighbour is always tried first. Otherwise a
                // roll above 60 tries the neighbour first and any other roll tries the cage first,
                // with the other option as fallback. Example: 5 chocolates and a roll of 30 try
                // SetBubblegumCage, then SetJellyBubblegumNeighbour.
                int random = UVUtil.RandomRange(0, 100);

                if (bubbles.Count < 4 || random > 60)
                {
                    if (SetJellyBubblegumNeighbour(bubbles[i]))
                    {
                        return true;
                    }

                    if (SetBubblegumCage(bubbles[i]))
                    {
                        return true;
                    }
                }
                else
                {
                    if (SetBubblegumCage(bubbles[i]))
                    {
                        return true;
                    }

                    if (SetJellyBubblegumNeighbour(bubbles[i]))
                    {
                        return true;
                    }
                }
            }
        }


        // Ice is reached only when no chocolate spread, since every chocolate success returns.
        if (state.expandIce && iceBlocks.Count > 0)
        {
            UVUtil.Shuffle(iceBlocks);

            for (int i = 0; i < iceBlocks.Count; i++)
            {
                if (SetExpandingIceNeighbour(iceBlocks[i]))
                {
                    return true;
                }
            }
        }


		return false;
    }

    public BoardState outState
    {
        get
        {
            return state;
        }
    }
}
