/*
 * Animates a reshuffle over several calls timed by Time.time. Pieces slide toward their partners
 * during the first half of timeToSwitch, the board is recolored through the command's randomize
 * command, and the pieces slide back into place during the second half. Only matchable,
 * non-special, uncaged pieces on layer 1 take part. Each call clones the incoming state and keeps
 * inReshuffle on the clone, so progress depends on the caller passing outState back in until that
 * flag clears.
 */
using UnityEngine;

public class BoardActionReshuffle : IBoardAction {
	private BoardCommandReshuffle command;
	private BoardState state;

	public int maxIterations = 20;

	float timeToSwitch = 0.4f;

	public BoardActionReshuffle( BoardCommandReshuffle command ) {
		this.command = command;
	}

	public bool Execute( BoardState sourceState ) {
		int z = 1;
		state = sourceState.Clone();

		// First call only: records the start time and the index list that pairs the pieces.
		if ( !state.inReshuffle ) {
			command.startTime = Time.time;
			int count = CountSwitchables( state );
			command.switches = new int[ count ];
			FillSwitches();
			command.randomized = false;
			
			state.inReshuffle = true;
		}

		int cellsUpdated = 0;
		float timeElapsed = Time.time - command.startTime;
		
		if ( timeElapsed < timeToSwitch * 0.5f ) {
			for ( int x = 0; x < state.width; x++ ) {
				for ( int y = 0; y < state.height; y++ ) {
					if ( state.IsEmpty( x, y, z ) ) {
						continue;
					}
					
					if ( state.IsCaged( x, y ) ) {
						continue;
					}
					
					Cell cell = state.GetCell( x, y, z );
					
					if ( cell.IsMatchable() && !cell.IsSpecial() ) {
						cellsUpdated++;
						// Pieces are paired in reverse order; the middle piece of an odd count
						// would pair with itself, so it is moved to the next index (a lone piece
						// stays paired with itself).
						int index = command.switches.Length - cellsUpdated;
						
						// With five pieces, the third gets index 2, its own slot, and is moved to
						// 3.
						if ( index == cellsUpdated - 1 ) {
							index = ( index + 1 ) % command.switches.Length;
						}
						
						Vector3 p1 = cell.visualData.goalPosition;
						Vector3 p2 = state.IndexToPosition( command.switches[index] ).v3;
						Vector3 p =  Vector3.Lerp( p1, p2, .5f );
						
						// The fraction reaches 1 at half of timeToSwitch, so the piece stops at
						// the midpoint between itself and its partner.
						cell.visualData.currentPosition = Vector3.Lerp( cell.visualData.goalPosition, p, timeElapsed / timeToSwitch * 2 );
					}
				}
			}
			
			return true;
		}

		// Recoloring runs once, on the first call past the midpoint, through a Board built on the
		// clone; that board's state replaces the clone.
		if ( !command.randomized ) {
			Board board = BoardFactory.CreateBoard( state );
			board.Execute( command.randomize );	
			state = board.state;
			command.randomized = true;
		}

		if ( timeElapsed < timeToSwitch ) {
			for ( int x = 0; x < state.width; x++ ) {
				for ( int y = 0; y < state.height; y++ ) {
					
					if ( state.IsEmpty( x, y, z ) ) {
						continue;
					}
					
					if ( state.IsCaged( x, y ) ) {
						continue;
					}
					
					Cell cell = state.GetCell( x, y, z );
					
					if ( cell.IsMatchable() && !cell.IsSpecial() ) {
						cellsUpdated++;
						int index = command.switches.Length - cellsUpdated;
						
						if ( index == cellsUpdated - 1 ) {
							index = ( index + 1 ) % command.switches.Length;
						}
						
						Vector3 p1 = state.IndexToPosition( command.switches[index] ).v3;
						
						// Starts from the partner's position with a fraction of 0.5 at the
						// midpoint, so at 0.2 seconds the piece sits at the same midpoint the
						// first phase reached, and at 0.4 it arrives at its own goal.
						cell.visualData.currentPosition = Vector3.Lerp( p1, cell.visualData.goalPosition, timeElapsed / timeToSwitch );
					}
				}
			}
			
			return true;
		}

		// Past timeToSwitch, every piece snaps to its goal and the flag clears, which ends the
		// sequence.
		for ( int x = 0; x < state.width; x++ ) {
			for ( int y = 0; y < state.height; y++ ) {
				if ( state.IsEmpty( x, y, z ) ) {
					continue;
				}
				
				if ( state.IsCaged( x, y ) ) {
					continue;
				}
			
				Cell cell = state.GetCell( x, y, z );
			
				if ( cell.IsMatchable() && !cell.IsSpecial() ) {
					cell.visualData.currentPosition = cell.visualData.goalPosition;
				}
			}
		}
		
		state.inReshuffle = false;

		return true;
	}
	
	public BoardState outState {
		get {
			return state;
		}
	}

	/// <summary>
	/// Uses the same filter and x-then-y order as Execute and FillSwitches, so the count and the
	/// slots line up.
	/// </summary>
	public int CountSwitchables( BoardState state ) {
		int count = 0;
		int z = 1;

		for ( int x = 0; x < state.width; x++ ) {
			for ( int y = 0; y < state.height; y++ ) {
				if ( state.IsEmpty( x, y, z ) ) {
					continue;
				}
				
				if ( state.IsCaged( x, y ) ) {
					continue;
				}
				
				Cell cell = state.GetCell( x, y, z );
				
				if ( cell.IsMatchable() && !cell.IsSpecial() ) {
					count++;
				}
			}
		}
		
		return count;
	}

	/// <summary>
	/// Reads the state field, so it must run after Execute has set it; it fills command.switches,
	/// which was sized from CountSwitchables.
	/// </summary>
	public void FillSwitches() {
		int count = 0;
		int z = 1;
		
		for ( int x = 0; x < state.width; x++ ) {
			for ( int y = 0; y < state.height; y++ ) {
				if ( state.IsEmpty( x, y, z ) ) {
					continue;
				}
				
				if ( state.IsCaged( x, y ) ) {
					continue;
				}
				
				Cell cell = state.GetCell( x, y, z );
				
				if ( cell.IsMatchable() && !cell.IsSpecial() ) {
					command.switches[count] = state.CellIndex( x, y, z );
					count++;
				}
			}
		}
	}
}
