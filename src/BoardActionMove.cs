/*
 * Shifts every flagged Normal cell one step along the single axis named by the command, and writes
 * into the BoardState it is given rather than into a copy. Only the first non-zero direction
 * counts, checked in x, z, y order, so a command with both xDir and zDir set moves along x only.
 * Moves along x only touch layer z = 1 and the top four rows, while moves along z and y scan the
 * whole volume. Each branch walks from the side it moves toward, so a cell lands on a slot the
 * scan has already passed and is never moved twice. Any flagged cell at the border, or facing an
 * occupied slot, makes Execute return false.
 */
using UnityEngine;

public class BoardActionMove : IBoardAction {
	private BoardCommandMove command;
	private BoardState state;
	/// <summary>
	/// Given to visualData.speed of each cell moved along x or z; moves along y set no visual data.
	/// </summary>
	private float INIT_MOVE_SPEED = 0.4f;

	public BoardActionMove( BoardCommandMove command ) {
		this.command = command;
	}

	/// <summary>
	/// Returns true when the scan finishes, and false on a blocked cell or when all three
	/// directions are zero. A false return comes mid-scan, so cells visited earlier in that pass
	/// have already been moved in state.
	/// </summary>
	public bool Execute( BoardState originalState ) {
		state = originalState;

		if ( Mathf.Abs( command.xDir ) > 0 ) {
			if ( command.xDir > 0 ) {
				// Descending x: with flagged cells at x = 3 and x = 2 on a board 6 wide, the one
				// at 3 moves to 4 first, which empties 3 for the one at 2. Scanning upward would
				// find 3 still occupied and stop.
				for ( int x = state.width - 1; x >= 0; x-- ) {
					// y runs from height - 4 to height - 1, so only the top four rows take part in
					// sideways moves.
					for ( int y = state.height - 4; y < state.height; y++ ) {
						int z = 1;

						if ( state.IsEmpty( x, y, z ) ) {
							continue;
						}
					
						Cell cell = state.GetCell( x, y, z );
					
						if ( !IsMovable( cell.blockType ) ) {
							continue;
						}
					
						if ( !cell.flag ) {
							continue;
						}
					
						// A flagged cell already in the last column cannot move, and the whole
						// move is refused.
						if ( x == state.width - 1 ) {
							return false;
						}

						// Any occupant blocks, including unflagged or non-Normal cells; flagged
						// cells ahead in the scan have already moved out of the way.
						if ( !state.IsEmpty( x + 1, y, z ) ) {
							return false;
						}

						// The new goal and speed are set before SetCell, so the stored cell
						// carries them.
						if ( state.visual ) {
							cell.visualData.goalPosition = new Vector3( x + 1, y, z );
							cell.visualData.speed = INIT_MOVE_SPEED;
							cell.visualData.stopTime = 0;
						}

						state.SetCell( x + 1, y, z, cell );
						state.SetCell( x, y, z, Cell.Empty() );
					}
				}

				return true;
			} else {
				// Mirror of the positive case: ascending x, so the slot at x - 1 has already been
				// visited.
				for ( int x = 0; x < state.width; x++ ) {
					for ( int y = state.height - 4; y < state.height; y++ ) {
						int z = 1;

						if ( state.IsEmpty( x, y, z ) ) {
							continue;
						}
					
						Cell cell = state.GetCell( x, y, z );
					
						if ( !cell.flag ) {
							continue;
						}
					
						if ( !IsMovable( cell.blockType ) ) {
							continue;
						}
					
						if ( x == 0 ) {
							return false;
						}

						if ( !state.IsEmpty( x - 1, y, z ) ) {
							return false;
						}

						if ( state.visual ) {
							cell.visualData.goalPosition = new Vector3( x - 1, y, z );
							cell.visualData.speed = INIT_MOVE_SPEED;
							cell.visualData.stopTime = 0;
						}
						
						state.SetCell( x - 1, y, z, cell );
						state.SetCell( x, y, z, Cell.Empty() );
					}
				}

				return true;
			}
		}

		if ( Mathf.Abs( command.zDir ) > 0 ) {
			if ( command.zDir > 0 ) {
				// Same pattern along depth, over every row and column, scanning from the far side
				// toward the near one.
				for ( int z = state.depth - 1; z >= 0; z-- ) {
					for ( int y = 0; y < state.height; y++ ) {
						for ( int x = 0; x < state.width; x++ ) {
							if ( state.IsEmpty( x, y, z ) ) {
								continue;
							}
							
							Cell cell = state.GetCell( x, y, z );
							
							if ( !IsMovable( cell.blockType ) ) {
								continue;
							}
							
							if ( !cell.flag ) {
								continue;
							}
							
							if ( z == state.depth - 1 ) {
								return false;
							}
							
							if ( !state.IsEmpty( x, y, z + 1 ) ) {
								return false;
							}

							if ( state.visual ) {
								cell.visualData.goalPosition = new Vector3( x, y, z + 1 );
								cell.visualData.speed = INIT_MOVE_SPEED;
								cell.visualData.stopTime = 0;
							}
							
							state.SetCell( x, y, z + 1, cell );
							state.SetCell( x, y, z, Cell.Empty() );
						}
					}
				}

				return true;
			} else {
				for ( int z = 0; z < state.depth; z++ ) {
					for ( int y = 0; y < state.height; y++ ) {
						for ( int x = 0; x < state.width; x++ ) {
							if ( state.IsEmpty( x, y, z ) ) {
								continue;
							}
							
							Cell cell = state.GetCell( x, y, z );
							
							if ( !IsMovable( cell.blockType ) ) {
								continue;
							}
							
							if ( !cell.flag ) {
								continue;
							}
							
							if ( z == 0 ) {
								return false;
							}
							
							if ( !state.IsEmpty( x, y, z - 1 ) ) {
								return false;
							}
							
							if ( state.visual ) {
								cell.visualData.goalPosition = new Vector3( x, y, z - 1 );
								cell.visualData.speed = INIT_MOVE_SPEED;
								cell.visualData.stopTime = 0;
							}
							
							state.SetCell( x, y, z - 1, cell );
							state.SetCell( x, y, z, Cell.Empty() );
						}
					}
				}

				return true;
			}
		}

		if ( Mathf.Abs( command.yDir ) > 0 ) {
			if ( command.yDir > 0 ) {
				// Vertical moves leave visualData untouched, unlike the x and z branches.
				for ( int y = state.height - 1; y >= 0; y-- ) {
					for ( int x = 0; x < state.width; x++ ) {
						for ( int z = 0; z < state.depth; z++ ) {
							if ( state.IsEmpty( x, y, z ) ) {
								continue;
							}
						
							Cell cell = state.GetCell( x, y, z );
						
							if ( !IsMovable( cell.blockType ) ) {
								continue;
							}
						
							if ( !cell.flag ) {
								continue;
							}
						
							if ( y == state.height - 1 ) {
								return false;
							}

							if ( !state.IsEmpty( x, y + 1, z ) ) {
								return false;
							}

							state.SetCell( x, y + 1, z, cell );
							state.SetCell( x, y, z, Cell.Empty() );
						}
					}
				}

				return true;
			} else {
				for ( int y = 0; y < state.height; y++ ) {
					for ( int x = 0; x < state.width; x++ ) {
						for ( int z = 0; z < state.depth; z++ ) {
							if ( state.IsEmpty( x, y, z ) ) {
								continue;
							}
							
							Cell cell = state.GetCell( x, y, z );
							
							if ( !IsMovable( cell.blockType ) ) {
								continue;
							}
							
							if ( !cell.flag ) {
								continue;
							}
							
							if ( y == 0 ) {
								return false;
							}

							if ( !state.IsEmpty( x, y - 1, z ) ) {
								return false;
							}
							
							state.SetCell( x, y - 1, z, cell );
							state.SetCell( x, y, z, Cell.Empty() );
						}
					}
				}
				return true;
			}
		}

		return false;
	}

	public BoardState outState {
		get {
			return state;
		}
	}

	/// <summary>
	/// Only BlockType.Normal can be pushed. Every other type is skipped and left where it is, and
	/// it still counts as occupied for a neighbour moving into it.
	/// </summary>
	bool IsMovable( BlockType blockType ) {
		switch ( blockType ) {
			case BlockType.Normal:
				return true;
		}
		return false;
	}
}
