/*
 * Finds and resolves matches on layer 1. Execute first scans the board, collecting same-color
 * groups through state.FindGroup, pieces waiting to explode and ready electricity exits. It then
 * trims each group to its straight runs and explodes the members. For groups larger than
 * MATCH_COUNT, or wrapped groups, it also places a bonus piece on layer 2 at the most recently
 * moved member. Waiting pieces are set off afterwards, and spawners are triggered only if nothing
 * else happened. The first match after a move advances the goal step and re-enables spreading for
 * BoardActionExpand.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class BoardActionMatch3 : IBoardAction
{
	private BoardState state ;
	/// <summary>
	/// Collects results for the caller: the number of matched pieces and the board indices where
	/// bonuses were placed.
	/// </summary>
	BoardCommandMatch command;
	/// <summary>
	/// Board indices already placed in a group this call; checked before each FindGroup search so a
	/// piece isn't grouped twice.
	/// </summary>
	List<int> usedNodes;

	/// <summary>
	/// The shape picked by GetGroupShape decides which bonus, if any, a large group creates; None
	/// means no shape was computed.
	/// </summary>
	enum GroupShape : int
	{
		None = 0,
		Horizontal,
		Vertical,
		Even,
		Box,
		LongHorizontal,
		LongVertical,
		Big
	}

	public BoardActionMatch3(BoardCommandMatch command)
	{
		this.command = command;
	}
	
	public bool Execute(BoardState originalState)
	{
		bool needAction = false;
		usedNodes = new List<int>();
		int possibleStep = 0;
		int cellCount = 0;
		int blackHoleCount = 0;

		state = originalState ;

		List<int> exploding = null;

        List<List<int>> linesList = new List<List<int>>();

		state.matchCount++;
		
		for (int row = 0; row < state.height; row++)
		{
			for (int col = 0; col < state.width; col++)
			{
				int z = 1;
				if (state.IsEmpty(col, row, z))
				{
					blackHoleCount ++;
					continue;
				}
				
				cellCount ++;
				
				Cell cell = state.GetCell(col,row,z);
				
				// Outside visual mode only pieces whose step is at least goal.stepsMoved are
				// examined. BoardActionMix stamps swapped pieces, and the piece above, with that
				// step, which keeps them in this scan.
				if (!state.visual && cell.step < state.goal.stepsMoved )
				{
					continue;
				}
				
				possibleStep ++;

                // Waiting pieces aren't grouped; they are collected for the staggered explosion
                // after the group pass.
                if (cell.action == CellActionType.ExplodeWait)
                {
                    if (exploding == null)
                    {
                        exploding = new List<int>();
                    }

                    exploding.Add(state.CellIndex(col, row, z));
                    continue;
                }
				
				if (state.visual && cell.visualData.speed > 0 )
				{
					continue;
				}


				if (cell.color == Colors.Joker)
				{
					continue;
				}


                
                // An electricity exit with value 0 explodes once CheckFlow returns true for it and
                // never joins a color group.
                if (cell.blockType == BlockType.ElectricityExit && cell.value == 0)
                {
                    List<int> flowList = new List<int>();

                    if (state.CheckFlow(col, row, flowList))
                    {
						
                        int ind = state.CellIndex(new Int3(col, row, 1));
                        state.ExplodeCell(ind, 0f, CellActionType.ExplodeMatch);
                        needAction = true;
                    }
                }
                else
                {


                    if ((!cell.IsMatchable()))
                    {
                        continue;
                    }

                    if (usedNodes.Contains(state.CellIndex(col, row, z)))
                    {
                        //HINT ALREADY PROCCESSED;
                        continue;
                    }

                    List<int> static_neigbours_indices = new List<int>();
                    state.FindGroup(cell, col, row, z, static_neigbours_indices, usedNodes);


                    // Every member records its group size in matchCount, even when the group is
                    // too small to match; only changed cells are written back.
                    for (int i = 0; i < static_neigbours_indices.Count; i++)
                    {
                        Cell current = state.GetCell(static_neigbours_indices[i]);
                        if (current.matchCount != static_neigbours_indices.Count)
                        {
                            current.matchCount = (byte)static_neigbours_indices.Count;
                            state.cells[static_neigbours_indices[i]] = current;
                        }
                    }


                    if (static_neigbours_indices != null)
                    {
                        if (static_neigbours_indices.Count >= BoardSettings.MATCH_COUNT)
                        {
                            linesList.Add(static_neigbours_indices);
                        }
                    }
                    
                }
				
				
				
			}
		}

        for (int l = 0; l < linesList.Count; l++)
        {
            List<int> neigbours_indices = linesList[l];

            if (neigbours_indices != null)
            {
                if (neigbours_indices.Count >= BoardSettings.MATCH_COUNT)
                {
					
					Colors lastColor = Colors.Blue ;
					
                    // Keeps only members lying in a straight run of three inside the group. A
                    // member is kept, along with those neighbours, when both its vertical or both
                    // its horizontal neighbours are in the group. Example: an L of three cells has
                    // no member with two opposite neighbours, so the group is dropped. A T of five
                    // keeps all five.
                    List<int> checkedIndexes = new List<int>();
                    for (int i = 0; i < neigbours_indices.Count; i++)
                    {
                        Int3 main = state.IndexToPosition(neigbours_indices[i]);
                        int north = state.CellIndex(main + Int3.up);
                        int down = state.CellIndex(main + Int3.down);
                        int left = state.CellIndex(main + Int3.left);
                        int right = state.CellIndex(main + Int3.right);

                        if (neigbours_indices.Contains(north) && neigbours_indices.Contains(down))
                        {
                            if (!checkedIndexes.Contains(neigbours_indices[i]))
                                checkedIndexes.Add(neigbours_indices[i]);
                            if (!checkedIndexes.Contains(north))
                                checkedIndexes.Add(north);
                            if (!checkedIndexes.Contains(down))
                                checkedIndexes.Add(down);

                        }
                        if (neigbours_indices.Contains(left) && neigbours_indices.Contains(right))
                        {
                            if (!checkedIndexes.Contains(neigbours_indices[i]))
                                checkedIndexes.Add(neigbours_indices[i]);
                            if (!checkedIndexes.Contains(left))
                                checkedIndexes.Add(left);
                            if (!checkedIndexes.Contains(right))
                                checkedIndexes.Add(right);
                        }

                    }

                    // Trimmed groups below MATCH_COUNT are skipped; otherwise the trimmed list
                    // replaces the group from here on.
                    if (checkedIndexes.Count < BoardSettings.MATCH_COUNT)
                    {
                        continue;
                    }
                    neigbours_indices = checkedIndexes;


                    GroupShape shape = GroupShape.None;

                    int stepCell = 0;
                    int bonusOther = -1;

                    // A group counts as wrapped only if its first member is a Wrapped piece.
                    bool isWrapped = state.GetCell(neigbours_indices[0]).blockType == BlockType.Wrapped;

                    // stepCell, the member with the newest step, is chosen only for large or
                    // wrapped groups, the only paths that pass it to ExplodeCell.
                    if (neigbours_indices.Count > BoardSettings.MATCH_COUNT || isWrapped)
                    {
                        stepCell = GetBonusCellOrigin(neigbours_indices);


                        // A large wrapped group gets a second bonus at bonusOther, the first
                        // member in list order that neighbours stepCell; if none does, bonusOther
                        // stays -1.
                        if (neigbours_indices.Count > BoardSettings.MATCH_COUNT && isWrapped)
                        {
                            List<Int3> neigbors = state.GetNeighbors(state.IndexToPosition(stepCell));
                            for (int n = 0; n < neigbours_indices.Count; n++)
                            {
                                if (neigbours_indices[n] == stepCell)
                                {
                                    continue;
                                }

                                if (neigbors.Contains(state.IndexToPosition(neigbours_indices[n])))
                                {
                                    bonusOther = neigbours_indices[n];
                                    break;
                                }
                            }
                        }

                        if (!isWrapped)
                        {
                            shape = GetGroupShape(neigbours_indices);
                        }
                    }


                    for (int i = 0; i < neigbours_indices.Count; i++)
                    {
                        switch (shape)
                        {
                            case GroupShape.LongHorizontal:
                            case GroupShape.LongVertical:
                            case GroupShape.Big:
                                state.ExplodeCell(neigbours_indices[i], 0f, CellActionType.ExplodeMatchBonus, stepCell);
                                break;
                            case GroupShape.Horizontal:
                            case GroupShape.Vertical:
                                state.ExplodeCell(neigbours_indices[i], 0f, CellActionType.ExplodeMatchBonusStripe, stepCell);
                                break;
                            case GroupShape.Even:
                                state.ExplodeCell(neigbours_indices[i], 0f, CellActionType.ExplodeMatchBonusBomb, stepCell);
                                break;
                            // Box and None land here: wrapped groups use ExplodeMatchBonusWrapped
                            // and all others use a plain ExplodeMatch.
                            default:
                                if (isWrapped)
                                {
                                    state.ExplodeCell(neigbours_indices[i], 0f, CellActionType.ExplodeMatchBonusWrapped, stepCell);
                                }
                                else
                                {
                                    state.ExplodeCell(neigbours_indices[i], 0f, CellActionType.ExplodeMatch);
                                }
                                break;
                        }
						
						Cell step = state.GetCell(neigbours_indices[i]) ;
						
						// lastColor ends as the color of the last member whose color byte is below
						// 10. In a wrapped group, members at 10 or above instead give their color
						// byte minus 50 and get flag set.
						if ((byte)step.color < 10)
						{
							lastColor = state.GetCell(neigbours_indices[i]).color;
						}
						else if (isWrapped)
						{
							lastColor = (Colors) (((byte)(state.GetCell(neigbours_indices[i]).color)-50)) ;
							step.flag = true ;
							state.SetCell(neigbours_indices[i], step);
						}
                    }

                    needAction = true;
                    // possibleStep is cleared on the first match, so later matches don't advance
                    // the step again until it is set back.
                    if (state.possibleStep)
                    {
                        state.possibleStep = false;
                        state.goal.AdvanceStep();

                        state.expandBubblegum = true;
                        state.expandIce = true;
                    }

                    command.matchedPieces += neigbours_indices.Count;

                    if ((neigbours_indices.Count <= BoardSettings.MATCH_COUNT)&&(!isWrapped))
                    {
                        if (state.visual)
                        {
                            // The second argument is 1 plus a random offset, from 0.5 to 1.5.
                            state.PlaySound(SoundEvent.Match, 1 + UnityEngine.Random.Range(-.5f, 0.5f));
                        }
                        
                    }
                    else if (neigbours_indices.Count > BoardSettings.MATCH_COUNT || isWrapped)
                    {
                        Cell newBonus = new Cell(state.visual);

                        Cell step = state.GetCell(stepCell) ;
						
						// If the piece at stepCell can't create specials, the continue skips the
						// bonus; the members are already exploding.
						if (step.IsMatchableButDoesNotCreateSpecialCandies())
						{
							continue ;
						}

						switch (step.blockType)
						{
							// A Shell at stepCell moves the bonus color on by one, wrapping over
							// six values: byte 5 becomes 0, and byte 2 becomes 3.
							case BlockType.Shell:
								lastColor++;
								lastColor = (Colors) ((byte)(lastColor)%6);
								break ;
						}
						
						
                        Int3 pos = state.IndexToPosition(stepCell);
                        pos.z = 2;
						
						if (state.visual )
						{
							newBonus.visualData.goalPosition = pos.v3;
							newBonus.visualData.currentPosition = pos.v3;
							newBonus.visualData.stopTime = -1;
						}
						
                        newBonus.id = CellIdGenerator.GetId();
                        newBonus.step = (sbyte)state.goal.stepsMoved;
                        

                        newBonus.color = lastColor;

                        // A wrapped group produces a Normal piece that appears rather than a
                        // special.
                        if (isWrapped)
                        {
                            newBonus.blockType = BlockType.Normal;
							newBonus.action = CellActionType.Appear;
                        }
                        else
                        {

                            switch (shape)
                            {
                                case GroupShape.LongHorizontal:
                                case GroupShape.LongVertical:
								case GroupShape.Big:
                                    newBonus.blockType = BlockType.SuperCandy;
                                    state.PlaySound(SoundEvent.CreateSuperCandy, 1f);
                                    break;

                                case GroupShape.Horizontal:
                                    // With vertical gravity a horizontal run yields
                                    // VerticalStriped and a vertical run yields HorizontalStriped;
                                    // with any other gravity it is the reverse.
                                    if (state.gravity == Int3.up || state.gravity == Int3.down)
                                    {
                                        newBonus.blockType = BlockType.VerticalStriped;
                                    }
                                    else
                                    {
                                        newBonus.blockType = BlockType.HorizontalStriped;
                                    }

                                    state.PlaySound(SoundEvent.CreateStripe, 1f);
                                    break;
                                case GroupShape.Vertical:
                                    if (state.gravity == Int3.up || state.gravity == Int3.down)
                                    {
                                        newBonus.blockType = BlockType.HorizontalStriped;
                                    }
                                    else
                                    {
                                        newBonus.blockType = BlockType.VerticalStriped;
                                    }

                                    state.PlaySound(SoundEvent.CreateStripe, 1f);
                                    break;
                                case GroupShape.Even:
                                    newBonus.blockType = BlockType.Bomb;
                                    state.PlaySound(SoundEvent.CreateBomb, 1f);
                                    break;
                                // A Box group makes no bonus, and the continue also keeps it out
                                // of bonusPieces.
                                case GroupShape.Box:
								    continue ;
                            }

                        }

                        // bonusPieces stays null until the first bonus is placed.
                        if (command.bonusPieces == null)
                        {
                            command.bonusPieces = new List<int>();
                        }

                        command.bonusPieces.Add(stepCell);

                        state.SetCell(pos, newBonus);

                        if (bonusOther >= 0)
                        {
                            // The second bonus is a clone with its own id, placed on layer 2 at
                            // bonusOther.
                            Cell newBonus2 = newBonus.Clone();

                            {
                                pos = state.IndexToPosition(bonusOther);
                                pos.z = 2;

								if (state.visual )
								{
									newBonus2.visualData.goalPosition = pos.v3;
									newBonus2.visualData.currentPosition = pos.v3;
									newBonus2.visualData.stopTime = -1;
								}
								
                                newBonus2.id = CellIdGenerator.GetId();

                                state.SetCell(pos, newBonus2);

                                command.bonusPieces.Add(bonusOther);
                            }
                        }
						
                    }
                }

            }


        }
        

        if (exploding != null)
        {
            UVUtil.Shuffle(exploding);

            // Outside a Badabing sequence every waiting piece explodes, 0.1 apart in shuffled
            // order (0, 0.1, 0.2, ...). Inside one, only the first goes, after 0.01.
            if (!state.inBadabing)
            {
                for (int i = 0; i < exploding.Count; i++)
                {
                    state.ExplodeCell(exploding[i], (((float)i) * 0.1f), CellActionType.ExplodeBadabingSoon);
                }
            }
            else
            {
                state.ExplodeCell(exploding[0], 0.01f, CellActionType.ExplodeBadabingSoon);
            }

            needAction = true;
        }

        // Spawners run only when nothing was matched or exploded. An empty layer 1 activates the
        // layer 0 spawner; an occupied cell that can be spawned on and isn't exploding gets the
        // Spawn action after 0.3.
        if (!needAction)
        {
            for (int i = 0; i < state.width; i++)
            {
                for (int j = 0; j < state.height; j++)
                {
                    if (state.AboutToSpawn(i, j))
                    {
                        if (state.IsEmpty(i, j, 1))
                        {
                            Cell spawner = state.GetCell(i, j, 0);
                            state.ActivateSpawner(i, j, spawner);
                            needAction = true;
                        }
                        else
                        {
                            Cell spawnCell = state.GetCell(i, j, 1);
                            if (spawnCell.CanBeSapwnedOn() && (!spawnCell.IsExploding()))
                            {
                                state.ExplodeCell(state.CellIndex(i, j, 1), 0.3f, CellActionType.Spawn);
                                needAction = true;
                            }
                        }
                    }
                }
            }

           
        }

        return needAction;
	}

    public BoardState outState
    {
        get
        {
            return state;
        }
    }

	/// <summary>
	/// Classifies a group by size and bounding box; called only for large groups that aren't
	/// wrapped. Seven or more cells is Big. A span of exactly 1 on either axis is Box, checked
	/// before the long shapes, so a 2-by-3 block is Box. A column span above 3 is LongHorizontal,
	/// and a row span above 3 is LongVertical. Spans above 1 on both axes give Even; otherwise the
	/// wider axis decides, and a tie gives Even. Example: five in a row spans 4 by 0 and gives
	/// LongHorizontal; three across plus three down spans 2 by 2 and gives Even.
	/// </summary>
	GroupShape GetGroupShape(List<int> group)
	{
		if (group.Count >= 7)
		{
			return GroupShape.Big;
		}

		int minRow = Int32.MaxValue;
		int maxRow = Int32.MinValue;
		int minCol = Int32.MaxValue;
		int maxCol = Int32.MinValue;

		for (int i = 0 ; i < group.Count; i ++)
		{
			int index = group[i];
			Int3 pos = state.IndexToPosition(index);
			minCol = Mathf.Min(minCol, pos.x);
			maxCol = Mathf.Max(maxCol, pos.x);
			minRow = Mathf.Min(minRow, pos.y);
			maxRow = Mathf.Max(maxRow, pos.y);
		}

		if (Mathf.Abs(maxCol - minCol) == 1 ||
		    Mathf.Abs(maxRow - minRow) == 1)
		{
			return GroupShape.Box ;
		}

		if (Mathf.Abs(maxCol - minCol) > 3)
		{
			return GroupShape.LongHorizontal ;
		}

		if (Mathf.Abs(maxRow - minRow) > 3)
		{
			return GroupShape.LongVertical ;
		}

		if (Mathf.Abs(maxCol - minCol) > 1 &&
		    Mathf.Abs(maxRow - minRow) > 1)
		{
			return GroupShape.Even;
		}

		if (((maxCol - minCol) > (maxRow - minRow)))
		{
			return GroupShape.Horizontal;
		}
		else if  ((maxCol - minCol) < (maxRow - minRow))
		{
			return GroupShape.Vertical;
		}

		return GroupShape.Even;
	}
	
	/// <summary>
	/// Returns the board index of the member with the largest id, or 0 when the list is empty or no
	/// id exceeds -1000.
	/// </summary>
	private int GetNewestCell(List<int> indexes)
	{
		int newestId = -1000;
		int newestIndex = 0;
		
		for (int i = 0; i < indexes.Count; i++)
		{
			int current = indexes[i];
			
			Cell currentCell = state.GetCell(current);
			if (currentCell.id > newestId)
			{
				newestId = currentCell.id;
				newestIndex = current;
			}
		}
		
		return newestIndex;
	}
	
    /// <summary>
    /// Returns the board index of the member with the highest step; ties go to the later member,
    /// and an empty list gives 0. Example: steps 3, 5, 5 pick the third member.
    /// </summary>
    private int GetBonusCellOrigin(List<int> indexes)
    {
		int oldestStep = -1000;
		int oldestIndex = 0;

        for (int i = 0; i < indexes.Count; i++)
        {
            int current = indexes[i];
            Cell currentCell = state.GetCell(current);
            if (currentCell.step > oldestStep || currentCell.step == oldestStep)
            {
				oldestStep = currentCell.step;
				oldestIndex = current;
            }
        }

        return oldestIndex;
    }
}
