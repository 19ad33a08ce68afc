/*
 * Finds every move on a board that would make a match, and records on the command which board
 * edges can still take new pieces. Execute works on a non-visual clone of the given state. For
 * each playable cell it adds Mix options for special pieces next to mixable neighbours, and Switch
 * options for each three-in-a-row that a one-step swap would complete, using the paired
 * Is/Start/End helpers and CanMatch. CheckFeeds runs on the same pass and sets the four feed flags
 * from border cells. Switch options for the same swap are then merged into command.options, and
 * Execute returns whether any move was found.
 */
using UnityEngine;
using System.Collections.Generic;


/// <summary>
/// One instance keeps its command and can be executed repeatedly; each call rebuilds the option
/// lists and the command's feed flags.
/// </summary>
public class BoardActionAnyMatches : IBoardAction
{
	/// <summary>
	/// Working board: the clone while Execute scans, then the state passed in once Execute ends.
	/// Every helper reads it, and outState exposes it.
	/// </summary>
	private BoardState state;
   	/// <summary>
   	/// Receives the four feed flags and, when a move exists, the merged option list.
   	/// </summary>
   	private BoardCommandAnyMatches command;

    /// <summary>
    /// Raw options from the last Execute, before Switch options are merged; rebuilt on each call.
    /// </summary>
    public List<Option> options;

    /// <summary>
    /// The four step directions that CheckFeeds walks. They are filled at the start of Execute, so
    /// CheckFeeds must not run before Execute has set them.
    /// </summary>
    private Int3[] gravities;

	public BoardActionAnyMatches(BoardCommandAnyMatches command)
	{
		this.command = command;
    }

	/// <summary>
	/// Returns true and sets command.options when at least one move exists. The order of steps
	/// matters: gravities and the clone are set before the scan because CheckFeeds and every helper
	/// read them, and the merge runs only after all cells have been scanned.
	/// </summary>
	public bool Execute(BoardState originalState)
	{
        gravities = new Int3[] { Int3.up, Int3.down, Int3.left, Int3.right };

        // Cloning keeps the scan's state separate from originalState, which is put back at the
        // end.
        state = originalState.CloneToNonVisual();
		
		options = new List<Option>();

        // The flags are cleared before the scan because CheckFeeds only ever sets them to true and
        // skips a direction once it is set.
        command.downFeed = false;
        command.upFeed = false;
        command.leftFeed = false;
        command.rightFeed = false;

        // Every cell lookup in this scan uses this one layer.
        int z = 1;

		for(int x = 0; x < state.width; x++)
		{
			for(int y = 0; y < state.height; y++)
			{
				// Feed checking runs before the filters below, so border cells that are masked,
				// empty, caged or fixed still get their feed test.
				CheckFeeds(x, y);

				// A cell is a candidate for moving only if it is unmasked, filled, uncaged,
				// movable and has no connections. CanMatch applies the same rules to the neighbour
				// it would swap with.
				if(state.IsMasked(x, y))
				{
					continue;
                }

                if (state.IsEmpty(x, y, z))
				{
					continue;
				}

				if(state.IsCaged(x, y))
				{
					continue;
				}

                Cell cell = state.GetCell(x, y, z);

                if(cell.IsMovable() == false)
				{
					continue;
				}
				
				if(cell.connections != 0)
				{
					continue;
				}
				
				// Special pieces first look for a mix with each of their four neighbours. Each
				// direction is a do-while(false), so a continue inside it leaves that direction
				// only: a blocked neighbour skips its own mix, not the other directions or the
				// three-in-a-row patterns of this cell.
				switch(cell.blockType)
				{
                    // Other block types match no case and go straight to the pattern checks with
                    // no Mix option.
                    case BlockType.HorizontalStriped:
                    case BlockType.VerticalStriped:
                    case BlockType.Bomb:
                    case BlockType.SuperCandy:
                        // Each neighbour must pass the same filters as the cell itself, plus have
                        // no barrier line between the two, before CanMix is asked.
                        if (x > 0) do
                        {
                            if (state.IsMasked(x - 1, y))
                            {
                                continue;
                            }

                            if (state.IsEmpty(x - 1, y, z))
                            {
                                continue;
                            }

                            if (state.IsCaged(x - 1, y))
                            {
                                continue;
                            }

                            if (state.HasBarrierLineBetween(x, y, x - 1, y))
                            {
                                continue;
                            }

                            Cell other = state.GetCell(x - 1, y, z);

                            if (other.IsMovable() == false)
                            {
                                continue;
                            }

                            if (other.connections != 0)
                            {
                                continue;
                            }
                            if (cell.CanMix(other))
                            {
                                // A Mix option records a count of 2 and both pieces' colours;
                                // Candy is passed as the block type whatever the two pieces are.
                                options.Add(new Option(state.CellIndex(x, y, z), state.CellIndex(x - 1, y, z), Option.Direction.Left, Option.MatchType.Mix, 2, BlockType.Candy, cell.color, other.color));
                            }
                        } while (false);

                        if (x < state.width - 1) do
                        {
                            if (state.IsMasked(x + 1, y))
                            {
                                continue;
                            }
                            
                            if (state.IsEmpty(x + 1, y, z))
                            {
                                continue;
                            }

                            if (state.IsCaged(x + 1, y))
                            {
                                continue;
                            }

                            if (state.HasBarrierLineBetween(x, y, x + 1, y))
                            {
                                continue;
                            }

                            Cell other = state.GetCell(x + 1, y, z);

                            if (other.IsMovable() == false)
                            {
                                continue;
                            }

                            if (other.connections != 0)
                            {
                                continue;
                            }

                            if (cell.CanMix(other))
                            {
                                options.Add(new Option(state.CellIndex(x, y, z), state.CellIndex(x + 1, y, z), Option.Direction.Right, Option.MatchType.Mix, 2, BlockType.Candy, cell.color, other.color));
                            }
                        } while (false);

                        // y - 1 is labelled Down and y + 1 Up, the same convention the Switch
                        // options below use.
                        if (y > 0) do
                        {
                            if (state.IsMasked(x, y - 1))
                            {
                                continue;
                            }
                            
                            if (state.IsEmpty(x, y - 1, z))
                            {
                                continue;
                            }

                            if (state.IsCaged(x, y - 1))
                            {
                                continue;
                            }

                            if (state.HasBarrierLineBetween(x, y, x, y - 1))
                            {
                                continue;
                            }

                            Cell other = state.GetCell(x, y - 1, z);

                            if (other.IsMovable() == false)
                            {
                                continue;
                            }

                            if (other.connections != 0)
                            {
                                continue;
                            }

                            if (cell.CanMix(other))
                            {
                                options.Add(new Option(state.CellIndex(x, y, z), state.CellIndex(x, y - 1, z), Option.Direction.Down, Option.MatchType.Mix, 2, BlockType.Candy, cell.color, other.color));
                            }
                        } while (false);

                        if (y < state.height - 1) do
                        {
                            if (state.IsMasked(x, y + 1))
                            {
                                continue;
                            }

                            if (state.IsEmpty(x, y + 1, z))
                            {
                                continue;
                            }

                            if (state.IsCaged(x, y + 1))
                            {
                                continue;
                            }

                            if (state.HasBarrierLineBetween(x, y, x, y + 1))
                            {
                                continue;
                            }

                            Cell other = state.GetCell(x, y + 1, z);

                            if (other.IsMovable() == false)
                            {
                                continue;
                            }

                            if (other.connections != 0)
                            {
                                continue;
                            }

                            if (cell.CanMix(other))
                            {
                                options.Add(new Option(state.CellIndex(x, y, z), state.CellIndex(x, y + 1, z), Option.Direction.Up, Option.MatchType.Mix, 2, BlockType.Candy, cell.color, other.color));
                            }
                        } while (false);

                       break;
				}

				// The patterns below treat (x, y) as the gap. Each Is helper returns the colour of
				// two equal matchable pieces lined up with the gap, or Empty. A Switch option is
				// then added for each neighbour of that colour that could swap in and make three.
				Colors color = Colors.Empty;

                // OXX: the pair sits at x + 1 and x + 2, so the piece can come from above, below
                // or the left; the right neighbour is part of the pair. Example: red at (3, 4),
                // (4, 4) and (2, 5) makes (2, 4) swapping Up, giving red from x 2 to 4.
                color = H_IsOXX(x, y, z);
                if (color != Colors.Empty)
				{
                    if (y < state.height - 1 && CanMatch(x, y + 1, z, color) && !state.HasBarrierLineBetween(x, y, x, y + 1))
                    {
                        // Each Switch option carries a count of 3, the matched colour, Gold as the
                        // second colour, and the cell indices of both ends of the three-in-a-row.
                        options.Add(new Option(state.CellIndex(x, y, z), state.CellIndex(x, y + 1, z), Option.Direction.Up, Option.MatchType.Switch, 3, BlockType.Candy, color, Colors.Gold, H_OXX_Start(x, y, z), H_OXX_End(x, y, z)));
                    }
                    if (y > 0 && CanMatch(x, y - 1, z, color) && !state.HasBarrierLineBetween(x, y, x, y - 1))
                    {
                        options.Add(new Option(state.CellIndex(x, y, z), state.CellIndex(x, y - 1, z), Option.Direction.Down, Option.MatchType.Switch, 3, BlockType.Candy, color, Colors.Gold, H_OXX_Start(x, y, z), H_OXX_End(x, y, z)));
                    }
                    if (x > 0 && CanMatch(x - 1 , y, z, color) && !state.HasBarrierLineBetween(x, y, x - 1, y))
                    {
                        options.Add(new Option(state.CellIndex(x, y, z), state.CellIndex(x - 1, y, z), Option.Direction.Left, Option.MatchType.Switch, 3, BlockType.Candy, color, Colors.Gold, H_OXX_Start(x, y, z), H_OXX_End(x, y, z)));
                    }
                }

                // Vertical OXX: the pair is at y + 1 and y + 2, so the piece can come from the
                // right, the left or y - 1.
                color = V_IsOXX(x, y, z);
                if(color != Colors.Empty)
                {
                    if(x < state.width - 1 && CanMatch(x + 1, y, z, color) && !state.HasBarrierLineBetween(x, y, x + 1, y))
                    {
                        options.Add(new Option(state.CellIndex(x, y, z), state.CellIndex(x + 1, y, z), Option.Direction.Right, Option.MatchType.Switch, 3, BlockType.Candy, color, Colors.Gold, V_OXX_Start(x, y, z), V_OXX_End(x, y, z)));
                    }
                    if (x > 0 && CanMatch(x - 1, y, z, color) && !state.HasBarrierLineBetween(x, y, x - 1,y))
                    {
                        options.Add(new Option(state.CellIndex(x, y, z), state.CellIndex(x - 1, y, z), Option.Direction.Left, Option.MatchType.Switch, 3, BlockType.Candy, color, Colors.Gold, V_OXX_Start(x, y, z), V_OXX_End(x, y, z)));
                    }
                    if (y > 0 && CanMatch(x, y - 1, z, color) && !state.HasBarrierLineBetween(x, y, x, y - 1))
                    {
                        options.Add(new Option(state.CellIndex(x, y, z), state.CellIndex(x, y - 1, z), Option.Direction.Down, Option.MatchType.Switch, 3, BlockType.Candy, color, Colors.Gold, V_OXX_Start(x, y, z), V_OXX_End(x, y, z)));
                    }
                }

                // XOX: the pair flanks the gap, so only the two neighbours off the row can swap
                // in, from y + 1 and y - 1.
                color = H_IsXOX(x, y, z);
                if (color != Colors.Empty)
                {
                    if (y < state.height - 1 && CanMatch(x, y + 1, z, color) && !state.HasBarrierLineBetween(x, y, x, y + 1))
                    {
                        options.Add(new Option(state.CellIndex(x, y, z), state.CellIndex(x, y + 1, z), Option.Direction.Up, Option.MatchType.Switch, 3, BlockType.Candy, color, Colors.Gold, H_XOX_Start(x, y, z), H_XOX_End(x, y, z)));
                    }
                    if (y > 0 && CanMatch(x, y - 1, z, color) && !state.HasBarrierLineBetween(x, y, x, y - 1))
                    {
                        options.Add(new Option(state.CellIndex(x, y, z), state.CellIndex(x, y - 1, z), Option.Direction.Down, Option.MatchType.Switch, 3, BlockType.Candy, color, Colors.Gold, H_XOX_Start(x, y, z), H_XOX_End(x, y, z)));
                    }
                }

                // Vertical XOX takes the piece only from the right or the left of the gap.
                color = V_IsXOX(x, y, z);
                if (color != Colors.Empty)
                {
                    if (x < state.width - 1 && CanMatch(x + 1, y, z, color) && !state.HasBarrierLineBetween(x, y, x + 1, y))
                    {
                        options.Add(new Option(state.CellIndex(x, y, z), state.CellIndex(x + 1, y, z), Option.Direction.Right, Option.MatchType.Switch, 3, BlockType.Candy, color, Colors.Gold, V_XOX_Start(x, y, z), V_XOX_End(x, y, z)));
                    }
                    if (x > 0 && CanMatch(x - 1, y, z, color) && !state.HasBarrierLineBetween(x, y, x - 1, y))
                    {
                        options.Add(new Option(state.CellIndex(x, y, z), state.CellIndex(x - 1, y, z), Option.Direction.Left, Option.MatchType.Switch, 3, BlockType.Candy, color, Colors.Gold, V_XOX_Start(x, y, z), V_XOX_End(x, y, z)));
                    }
                }

                // XXO: the pair is at x - 2 and x - 1, so the piece can come from above, below or
                // the right.
                color = H_IsXXO(x, y, z);
                if (color != Colors.Empty)
                {
                    if (y < state.height - 1 && CanMatch(x, y + 1, z, color) && !state.HasBarrierLineBetween(x, y, x, y + 1))
                    {
                        options.Add(new Option(state.CellIndex(x, y, z), state.CellIndex(x, y + 1, z), Option.Direction.Up, Option.MatchType.Switch, 3, BlockType.Candy, color, Colors.Gold, H_XXO_Start(x, y, z), H_XXO_End(x, y, z)));
                    }
                    if (y > 0 && CanMatch(x, y - 1, z, color) && !state.HasBarrierLineBetween(x, y, x, y - 1))
                    {
                        options.Add(new Option(state.CellIndex(x, y, z), state.CellIndex(x, y - 1, z), Option.Direction.Down, Option.MatchType.Switch, 3, BlockType.Candy, color, Colors.Gold, H_XXO_Start(x, y, z), H_XXO_End(x, y, z)));
                    }
                    if (x < state.width - 1  && CanMatch(x + 1, y, z, color) && !state.HasBarrierLineBetween(x, y, x + 1, y))
                    {
                        options.Add(new Option(state.CellIndex(x, y, z), state.CellIndex(x + 1, y, z), Option.Direction.Right, Option.MatchType.Switch, 3, BlockType.Candy, color, Colors.Gold, H_XXO_Start(x, y, z), H_XXO_End(x, y, z)));
                    }
                }

                // Vertical XXO: the pair is at y - 2 and y - 1, so the piece can come from the
                // right, the left or y + 1.
                color = V_IsXXO(x, y, z);
                if (color != Colors.Empty)
                {
                    if (x < state.width - 1 && CanMatch(x + 1, y, z, color) && !state.HasBarrierLineBetween(x, y, x + 1, y))
                    {
                        options.Add(new Option(state.CellIndex(x, y, z), state.CellIndex(x + 1, y, z), Option.Direction.Right, Option.MatchType.Switch, 3, BlockType.Candy, color, Colors.Gold, V_XXO_Start(x, y, z), V_XXO_End(x, y, z)));
                    }
                    if (x > 0 && CanMatch(x - 1, y, z, color) && !state.HasBarrierLineBetween(x, y, x - 1, y))
                    {
                        options.Add(new Option(state.CellIndex(x, y, z), state.CellIndex(x - 1, y, z), Option.Direction.Left, Option.MatchType.Switch, 3, BlockType.Candy, color, Colors.Gold, V_XXO_Start(x, y, z), V_XXO_End(x, y, z)));
                    }
                    if (y < state.height - 1 && CanMatch(x, y + 1, z, color) && !state.HasBarrierLineBetween(x, y, x, y + 1))
                    {
                        options.Add(new Option(state.CellIndex(x, y, z), state.CellIndex(x, y + 1, z), Option.Direction.Up, Option.MatchType.Switch, 3, BlockType.Candy, color, Colors.Gold, V_XXO_Start(x, y, z), V_XXO_End(x, y, z)));
                    }
                }
            }
        }

        // The clone is dropped here, before the early return too, so afterwards outState hands
        // back the same object that was passed in.
        state = originalState;

        // With no options, command.options keeps its earlier value and only the feed flags have
        // changed.
        if (options.Count == 0)
        {
            return false;
        }

        List<Option> aggregatedMoves = new List<Option>();

        for (int i = 0; i < options.Count; i++)
        {
            // Only Switch options are merged: the same swap found by several patterns becomes one
            // option whose match count grows; Mix options pass straight through.
            if (options[i].matchType != Option.MatchType.Switch)
            {
                aggregatedMoves.Add(options[i]);
                continue;
            }

            bool found = false;

            // Every aggregated entry that SameActionAs accepts is combined with this option; the
            // loop does not stop at the first hit.
            for (int j = 0; j < aggregatedMoves.Count; j++)
            {
                if (aggregatedMoves[j].SameActionAs(options[i]))
                {
                    Option option = aggregatedMoves[j];
                    option.Combine(options[i]);

                    // The combined value is stored back at index j so the list holds the result.
                    aggregatedMoves[j] = option;
                    found = true;
                }
            }

            if (!found)
            {
                // A swap not seen before starts its own entry, so entries keep the order in which
                // swaps were first found.
                aggregatedMoves.Add(options[i]);
            }
        }

        command.options = aggregatedMoves;

        return true;
	}



    /// <summary>
    /// Tests whether the piece at (x, y, z) can be swapped into a gap to complete a pattern. It
    /// must pass the same filters as the moving cell in Execute, be matchable, and have exactly the
    /// pattern's colour. Any cage rules it out, whereas pattern pieces are blocked only by an ice
    /// cage. Bounds are not checked here; every caller checks them first.
    /// </summary>
    private bool CanMatch(int x, int y, int z, Colors color)
    {
        if (state.IsMasked(x, y))
        {
            return false;
        }

        if (state.IsEmpty(x, y, z))
        {
            return false;
        }

        if (state.IsCaged(x, y))
        {
            return false;
        }

        Cell other = state.GetCell(x, y, z);

        if (other.IsMovable() == false)
        {
            return false;
        }

        if (other.connections != 0)
        {
            return false;
        }

        if (other.IsMatchable() == false)
        {
            return false;
        }

        if (other.color == color)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Start and End give the cell indices of the two ends of the line the matching Is helper
    /// found; for OXX these are the gap and x + 2.
    /// </summary>
    private int H_OXX_Start(int x, int y, int z)
    {
        return state.CellIndex(x, y, z);
    }

    private int H_OXX_End(int x, int y, int z)
    {
        return state.CellIndex(x + 2, y, z);
     }

    /// <summary>
    /// Returns the shared colour of the pieces at x + 1 and x + 2, or Empty. An x above width - 3
    /// leaves no room for the pair: with width 8, x may be at most 5, whose pair is at 6 and 7.
    /// </summary>
    private Colors H_IsOXX(int x, int y, int z)
    {
        if (x > state.width - 3)
        {
            return Colors.Empty;
        }

        if (state.IsMasked(x + 1, y))
        {
            return Colors.Empty;
        }

        if (state.IsEmpty(x + 1, y, z))
        {
            return Colors.Empty;
        }

        // A caged pair piece blocks the pattern only when its cage is ice; pieces under other
        // cages still count toward the line.
        if (state.IsCaged(x + 1, y))
        {
            Cage cage = state.GetCage(x + 1, y);

            if (cage.IsIce())
            {
                return Colors.Empty;
            }
        }

        if (state.IsMasked(x + 2, y))
        {
            return Colors.Empty;
        }

        if (state.IsEmpty(x + 2, y, z))
        {
            return Colors.Empty;
        }

        if (state.IsCaged(x + 2, y))
        {
            Cage cage = state.GetCage(x + 2, y);

            if (cage.IsIce())
            {
                return Colors.Empty;
            }
        }

        // Both pair pieces must be matchable before their colours are compared.
        Cell cell1 = state.GetCell(x + 1, y, z);

        if (cell1.IsMatchable() == false)
        {
            return Colors.Empty;
        }

        Cell cell2 = state.GetCell(x + 2, y, z);

        if (cell2.IsMatchable() == false)
        {
            return Colors.Empty;
        }
        
        // The colours must be equal. The returned colour is what the neighbour must have for
        // CanMatch to accept it.
        if (cell1.color == cell2.color)
        {
            return cell1.color;
        }

        return Colors.Empty;
    }

    /// <summary>
    /// Vertical counterpart: the line runs from the gap to y + 2.
    /// </summary>
    private int V_OXX_Start(int x, int y, int z)
    {
        return state.CellIndex(x, y, z);
    }
    
    private int V_OXX_End(int x, int y, int z)
    {
        return state.CellIndex(x, y + 2, z);
    }

    /// <summary>
    /// The same tests as H_IsOXX, along the column: a y above height - 3 leaves no room for the
    /// pair at y + 1 and y + 2.
    /// </summary>
    private Colors V_IsOXX(int x, int y, int z)
    {
        if (y > state.height - 3)
        {
            return Colors.Empty;
        }
        
        if (state.IsMasked(x, y + 1))
        {
            return Colors.Empty;
        }
        
        if (state.IsEmpty(x, y + 1, z))
        {
            return Colors.Empty;
        }
        
        if (state.IsCaged(x, y + 1))
        {
            Cage cage = state.GetCage(x, y + 1);
            
            if (cage.IsIce())
            {
                return Colors.Empty;
            }
        }
        
        if (state.IsMasked(x, y + 2))
        {
            return Colors.Empty;
        }
        
        if (state.IsEmpty(x, y + 2, z))
        {
            return Colors.Empty;
        }
        
        if (state.IsCaged(x, y + 2))
        {
            Cage cage = state.GetCage(x, y + 2);
            
            if (cage.IsIce())
            {
                return Colors.Empty;
            }
        }
        
        Cell cell1 = state.GetCell(x, y + 1, z);
        
        if (cell1.IsMatchable() == false)
        {
            return Colors.Empty;
        }
        
        Cell cell2 = state.GetCell(x, y + 2, z);
        
        if (cell2.IsMatchable() == false)
        {
            return Colors.Empty;
        }
        
        if (cell1.color == cell2.color)
        {
            return cell1.color;
        }
        
        return Colors.Empty;
    }

    /// <summary>
    /// The XOX line ends are the two flanking pieces, one on each side of the gap.
    /// </summary>
    private int H_XOX_Start(int x, int y, int z)
    {
        return state.CellIndex(x - 1, y, z);
    }
    
    private int H_XOX_End(int x, int y, int z)
    {
        return state.CellIndex(x + 1, y, z);
    }

    /// <summary>
    /// The pair is at x - 1 and x + 1, so x must be from 1 to width - 2; with width 8 that is 1 to
    /// 6. The right piece is tested before the left, under the same mask, empty, ice and matchable
    /// rules as OXX.
    /// </summary>
    private Colors H_IsXOX(int x, int y, int z)
    {
        if (x > state.width - 2)
        {
            return Colors.Empty;
        }

        if (x == 0)
        {
            return Colors.Empty;
        }

        if (state.IsMasked(x + 1, y))
        {
            return Colors.Empty;
        }

        if (state.IsEmpty(x + 1, y, z))
        {
            return Colors.Empty;
        }

        if (state.IsCaged(x + 1, y))
        {
            Cage cage = state.GetCage(x + 1, y);

            if (cage.IsIce())
            {
                return Colors.Empty;
            }
        }

        if (state.IsMasked(x - 1, y))
        {
            return Colors.Empty;
        }

        if (state.IsEmpty(x - 1, y, z))
        {
            return Colors.Empty;
        }

        if (state.IsCaged(x - 1, y))
        {
            Cage cage = state.GetCage(x - 1, y);

            if (cage.IsIce())
            {
                return Colors.Empty;
            }
        }

        Cell cell1 = state.GetCell(x + 1, y, z);

        if (cell1.IsMatchable() == false)
        {
            return Colors.Empty;
        }

        Cell cell2 = state.GetCell(x - 1, y, z);

        if (cell2.IsMatchable() == false)
        {
            return Colors.Empty;
        }

        if (cell1.color == cell2.color)
        {
            return cell1.color;
        }

        return Colors.Empty;
    }


    /// <summary>
    /// Column counterpart: the line runs from y - 1 to y + 1.
    /// </summary>
    private int V_XOX_Start(int x, int y, int z)
    {
        return state.CellIndex(x, y - 1, z);
    }
    
    private int V_XOX_End(int x, int y, int z)
    {
        return state.CellIndex(x, y + 1, z);
    }

    /// <summary>
    /// Column version of H_IsXOX: y must be from 1 to height - 2 so that both y - 1 and y + 1
    /// exist.
    /// </summary>
    private Colors V_IsXOX(int x, int y, int z)
    {
        if (y > state.height - 2)
        {
            return Colors.Empty;
        }
        
        if (y == 0)
        {
            return Colors.Empty;
        }
        
        if (state.IsMasked(x, y + 1))
        {
            return Colors.Empty;
        }
        
        if (state.IsEmpty(x, y + 1, z))
        {
            return Colors.Empty;
        }
        
        if (state.IsCaged(x, y + 1))
        {
            Cage cage = state.GetCage(x, y + 1);
            
            if (cage.IsIce())
            {
                return Colors.Empty;
            }
        }
        
        if (state.IsMasked(x, y - 1))
        {
            return Colors.Empty;
        }
        
        if (state.IsEmpty(x, y - 1, z))
        {
            return Colors.Empty;
        }
        
        if (state.IsCaged(x, y - 1))
        {
            Cage cage = state.GetCage(x, y - 1);
            
            if (cage.IsIce())
            {
                return Colors.Empty;
            }
        }
        
        Cell cell1 = state.GetCell(x, y + 1, z);
        
        if (cell1.IsMatchable() == false)
        {
            return Colors.Empty;
        }
        
        Cell cell2 = state.GetCell(x, y - 1, z);
        
        if (cell2.IsMatchable() == false)
        {
            return Colors.Empty;
        }
        
        if (cell1.color == cell2.color)
        {
            return cell1.color;
        }
        
        return Colors.Empty;
    }

    /// <summary>
    /// The XXO line runs from x - 2 up to the gap.
    /// </summary>
    private int H_XXO_Start(int x, int y, int z)
    {
        return state.CellIndex(x - 2, y, z);
    }
    
    private int H_XXO_End(int x, int y, int z)
    {
        return state.CellIndex(x, y, z);
    }

    /// <summary>
    /// The pair is at x - 2 and x - 1, so x must be at least 2. No upper bound is needed because
    /// both cells lie left of the gap, which is already on the board.
    /// </summary>
    private Colors H_IsXXO(int x, int y, int z)
    {
        if (x < 2)
        {
            return Colors.Empty;
        }

        if (state.IsMasked(x - 1, y))
        {
            return Colors.Empty;
        }

        if (state.IsEmpty(x - 1, y, z))
        {
            return Colors.Empty;
        }

        if (state.IsCaged(x - 1, y))
        {
            Cage cage = state.GetCage(x - 1, y);

            if (cage.IsIce())
            {
                return Colors.Empty;
            }
        }

        if (state.IsMasked(x - 2, y))
        {
            return Colors.Empty;
        }

        if (state.IsEmpty(x - 2, y, z))
        {
            return Colors.Empty;
        }

        if (state.IsCaged(x - 2, y))
        {
            Cage cage = state.GetCage(x - 2, y);

            if (cage.IsIce())
            {
                return Colors.Empty;
            }
        }

        Cell cell1 = state.GetCell(x - 1, y, z);

        if (cell1.IsMatchable() == false)
        {
            return Colors.Empty;
        }

        Cell cell2 = state.GetCell(x - 2, y, z);

        if (cell2.IsMatchable() == false)
        {
            return Colors.Empty;
        }

        if (cell1.color == cell2.color)
        {
            return cell1.color;
        }

        return Colors.Empty;
    }
    
    /// <summary>
    /// Column counterpart: the line runs from y - 2 up to the gap.
    /// </summary>
    private int V_XXO_Start(int x, int y, int z)
    {
        return state.CellIndex(x, y - 2, z);
    }
    
    private int V_XXO_End(int x, int y, int z)
    {
        return state.CellIndex(x, y, z);
    }

    /// <summary>
    /// Column version of H_IsXXO: y must be at least 2 for the pair at y - 2 and y - 1 to exist.
    /// </summary>
    private Colors V_IsXXO(int x, int y, int z)
    {
        if (y < 2)
        {
            return Colors.Empty;
        }
        
        if (state.IsMasked(x, y - 1))
        {
            return Colors.Empty;
        }
        
        if (state.IsEmpty(x, y - 1, z))
        {
            return Colors.Empty;
        }
        
        if (state.IsCaged(x, y - 1))
        {
            Cage cage = state.GetCage(x, y - 1);
            
            if (cage.IsIce())
            {
                return Colors.Empty;
            }
        }
        
        if (state.IsMasked(x, y - 2))
        {
            return Colors.Empty;
        }
        
        if (state.IsEmpty(x, y - 2, z))
        {
            return Colors.Empty;
        }
        
        if (state.IsCaged(x, y - 2))
        {
            Cage cage = state.GetCage(x, y - 2);
            
            if (cage.IsIce())
            {
                return Colors.Empty;
            }
        }
        
        Cell cell1 = state.GetCell(x, y - 1, z);
        
        if (cell1.IsMatchable() == false)
        {
            return Colors.Empty;
        }
        
        Cell cell2 = state.GetCell(x, y - 2, z);
        
        if (cell2.IsMatchable() == false)
        {
            return Colors.Empty;
        }
        
        if (cell1.color == cell2.color)
        {
            return cell1.color;
        }
        
        return Colors.Empty;
    }

    /// <summary>
    /// Null before the first Execute; after Execute returns, it is the state that was passed in,
    /// because the clone is replaced at the end.
    /// </summary>
    public BoardState outState
    {
        get
        {
            return state;
        }
    }

    /// <summary>
    /// Sets a feed flag on the command when a border cell starts a line, along one of the four
    /// gravities, that reaches an empty cell before being stopped. Interior cells return at once,
    /// and a direction already flagged is skipped, so each flag is set at most once per Execute.
    /// </summary>
    private void CheckFeeds(int x, int y)
    {
        if (x != 0 && x != state.width - 1 && y != 0 && y != state.height - 1) return;

        Int3 check = new Int3(x, y, 1);

        for (int i = 0; i < gravities.Length; i++)
        {
            Int3 pos = check;
            Int3 gravity = gravities[i];

            // Once a direction's flag is set, later border cells cannot change it, so its walk is
            // skipped.
            if (gravity == Int3.up && command.downFeed) continue;
            if (gravity == Int3.down && command.upFeed) continue;
            if (gravity == Int3.left && command.rightFeed) continue;
            if (gravity == Int3.right && command.leftFeed) continue;

            // pos - gravity being off the board means check is the first cell of its line along
            // this gravity; otherwise this gravity is skipped for this cell.
            if (!state.InBounds(pos - gravity))
            {
                // Reaching the far edge without finding an empty cell sets no feed.
                while (state.InBounds(pos))
                {
                    // Masked cells are passed over, so a line can begin behind masked cells at the
                    // edge, unless a barrier line lies between this cell and the next.
                    if (state.IsMasked(Mathf.RoundToInt(pos.x), Mathf.RoundToInt(pos.y)))
                    {
                        //check for lines
                        if (state.HasBarrierLineBetween(pos + gravity, pos))
                        {
                            break;
                        }
                        pos += gravity;
                    }
                    else
                    {
                        // An empty cell ends the walk with a feed, provided no barrier line
                        // separates the starting cell from the off-board position behind it. That
                        // test uses check rather than pos, so it gives the same answer on every
                        // step.
                        if (state.IsEmpty(pos) && !state.HasBarrierLineBetween(check - gravity, check))
                        {
                            // Each gravity sets the flag named for the opposite direction: up sets
                            // downFeed, down sets upFeed, left sets rightFeed and right sets
                            // leftFeed.
                            if (gravity == Int3.up) command.downFeed = true;
                            else if (gravity == Int3.down) command.upFeed = true;
                            else if (gravity == Int3.left) command.rightFeed = true;
                            else if (gravity == Int3.right) command.leftFeed = true;
                            break;
                        }

                        // A cage or an immovable piece in the way stops the walk with no feed.
                        if (state.IsCaged(pos))
                        {
                            break;
                        }

                        if (!state.GetCell(pos).IsMovable())
                        {
                            break;
                        }

                        //check for lines
                        if (state.HasBarrierLineBetween(pos + gravity, pos))
                        {
                            break;
                        }

                        // Movable, uncaged pieces are passed over, so the walk can reach an empty
                        // cell further along the line.
                        pos += gravity;
                    }
                }
            }
        }
    }
}
