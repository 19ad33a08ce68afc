/*
 * Recolors the pieces of a cloned board without leaving ready-made matches, driven by a seeded
 * System.Random so that the same seed and board give the same result. Without useOnboardPieces,
 * each chosen cell draws fresh colors. With it, the existing color counts are kept in a bank and
 * dealt back out, and when options are supplied, one option's line is first painted in a single
 * color. Every path reads cells from the original state and writes into the clone returned by
 * outState. Each fill pass walks y, x, z, so every cell is checked against the ones already
 * written.
 */
using System.Collections.Generic;

public class BoardActionRandomize : IBoardAction {
	private BoardState state;
	private BoardCommandRandomize command;
	
	private List<int> untouchable;

	public BoardActionRandomize( BoardCommandRandomize command )  {
		this.command = command;
	}
	
	public bool Execute( BoardState originalState ) {
		// Work goes into the clone; originalState is only read.
		state = originalState.Clone();

		if ( command.useOnboardPieces ) {
			if ( command.options == null ) {
				return OnBoardReshuffle( originalState );
			} else {
				return OnBoardReshuffleWithOptions( originalState );
			}
		}

		List<int> buffer = new List<int>();
		List<int> group = new List<int>();
		System.Random rand = new System.Random( command.seed );;

		for ( int y = 0; y < state.height; y++ ) {
			for ( int x = 0; x < state.width; x++ ) {
				for ( int z = 0; z < state.depth; z++ ) {
					if ( state.IsEmpty( x, y, z ) ) {
						continue;
					}
				
					bool loop = true;
					int count = 0;

					// Each cell gets up to 50 tries to avoid completing a group of MATCH_COUNT in
					// the clone; after the last try the color stays even if it matches. A cell
					// whose color is not redrawn repeats the same check, so a fixed cell inside a
					// match uses all 50 tries.
					while ( loop && count++ < 50 ) {
						Cell cell = originalState.GetCell( x, y, z );
						// RandomColor cells are always redrawn. With randomizeAll, any uncaged
						// cell whose ShouldRandomize is true is redrawn too.
						var shouldRandomize = cell.color == Colors.RandomColor;

						if ( !shouldRandomize && command.randomizeAll ) {
							if ( cell.ShouldRandomize() ) {
								if ( !originalState.IsCaged( x, y ) ) {
									shouldRandomize = true;
								}
							}
						}

						if ( shouldRandomize ) {
							cell.color = (Colors)(byte)rand.Next( state.colors );
						}

						buffer.Clear();
						group.Clear();

						state.SetCell( x, y, z, cell );

						state.FindGroup( cell, x, y, z, group, buffer, true );
						loop = group.Count >= BoardSettings.MATCH_COUNT;
					}
				}
			}
		}

		return true;
	}

	public bool OnBoardReshuffle( BoardState originalState ) {
		// Six slots, indexed by the color's byte value.
		int[] bank = new int[ 6 ];

		for ( int y = 0; y < state.height; y++ ) {
			for ( int x = 0; x < state.width; x++ ) {
				if ( state.IsCaged( x, y ) ) {
					continue;
				}

				for ( int z = 0; z < state.depth; z++ ) {
					if ( state.IsEmpty( x, y, z ) ) {
						continue;
					}

					Cell cell = originalState.GetCell( x, y, z );

					if ( cell.ShouldRandomize() ) {
						bank[ (byte)cell.color ]++;
					}
				}
			}
		}

		// True when at least one playable color already has MATCH_COUNT pieces on the board.
		bool hasEnough = false;
		
		for ( int i = 0; i < state.colors; i++ ) {
			if ( bank[i] >= BoardSettings.MATCH_COUNT ) {
				hasEnough = true;
				break;
			}
		}

		System.Random rand = new System.Random( command.seed );;

		// Tops up one random color to MATCH_COUNT, taking each unit from the next color round the
		// wheel that still has pieces, so the total stays the same. Example with four colors and a
		// MATCH_COUNT of 3: bank 2,1,2,1 with color 0 chosen becomes 3,0,2,1.
		if ( !hasEnough ) {
			int color = rand.Next( state.colors );
			int missing = BoardSettings.MATCH_COUNT - bank[color];

			for ( int i = 0; i < missing; i++ ) {
				bank[ color ]++;

				for ( int j = 1; j < state.colors; j++ ) {
					int index = ( color + j ) % state.colors;

					if ( bank[ index ] > 0 ) {
						bank[index]--;
						break;
					}
				}
			}
		}

		List<int> buffer = new List<int>();
		List<int> group = new List<int>();

		for ( int y = 0; y < state.height; y++ ) {
			for ( int x = 0; x < state.width; x++ ) {
				for ( int z = 0; z < state.depth; z++ ) {
					if ( originalState.IsEmpty( x, y, z ) ) {
						continue;
					}
				
					if ( originalState.IsCaged( x, y ) ) {
						continue;
					}
				
					bool loop = true;
					Cell cell = originalState.GetCell( x, y, z );

					// Cells that are not reshuffled keep the color the clone already holds.
					if ( !cell.ShouldRandomize() ) {
						continue;
					}

					if ( cell.HasColor() && (int)cell.color >= state.colors ) {
						continue;
					}

					// Colors are tried from a random start and wrap around: with five colors and
					// an offset of 3, the order is 3,4,0,1,2,3,4. A color is taken only if the
					// bank still has it and it completes no group, and then one unit is spent. If
					// all seven tries fail, the cell keeps the last color that passed the bank
					// test, or its clone color if none did, and nothing is spent.
					int offset = rand.Next( state.colors );
					bool shouldContinue = false;

					for ( int i = 0; i < 7; i++ ) {
						int index = ( offset + i ) % state.colors;

						if ( bank[ index ] > 0 ) {
							buffer.Clear();
							group.Clear();
							
							cell.color = (Colors)(byte)index;
							state.SetCell( x, y, z, cell );
							state.FindGroup( cell, x, y, z, group, buffer, true );

							loop = group.Count >= BoardSettings.MATCH_COUNT;
							shouldContinue = !loop;
							
							if ( shouldContinue ) {
								bank[ index ]--;
								break;
							}
						}
					}
				}
			}
		}

		return true;
	}

	/// <summary>
	/// Counts, per color, the uncaged non-empty cells whose ShouldRandomize is true, skipping
	/// colored cells outside the playable range.
	/// </summary>
	int[] GetColorBank( BoardState state ) {
		int[] bank = new int[6];
		
		for ( int y = 0; y < state.height; y++ ) {
			for ( int x = 0; x < state.width; x++ ) {
				if ( state.IsCaged( x, y ) ) {
					continue;
				}
				
				for ( int z = 0; z < state.depth; z++ ) {
					if ( state.IsEmpty( x, y, z ) ) {
						continue;
					}
					
					Cell cell = state.GetCell( x, y, z );
					
					if ( cell.ShouldRandomize() ) {
						if ( cell.HasColor() && (int)cell.color >= state.colors ) {
							continue;
						}
						bank[ (byte)cell.color ]++;
					}
				}
			}
		}

		return bank;
	}

	public bool OnBoardReshuffleWithOptions( BoardState originalState ) {
		// Reset on each call. It holds the indices painted for the chosen option so that the fill
		// pass skips them.
		untouchable = new List<int>();

		int[] bank = GetColorBank( originalState );

		List<Colors> availableColorsForMove = new List<Colors>();

		// A color is a candidate when it has MATCH_COUNT pieces banked and the options dictionary
		// has an entry for it.
		for ( int i = 0; i < state.colors; i++ ) {
			if ( bank[i] >= BoardSettings.MATCH_COUNT && command.options.ContainsKey( (Colors)(byte)i ) ) {
				availableColorsForMove.Add( (Colors)(byte)i );
			}
		}

		// There is no options with existing onBoard colors. Making one.
		if ( availableColorsForMove.Count == 0 ) {
			// Takes the first non-null option list, tops its first option's color up to
			// MATCH_COUNT the same way as OnBoardReshuffle, and stops after that one list.
			foreach ( List<Option> colorOptions in command.options.Values ) {
				if ( colorOptions == null ) {
					continue;
				}
				
				int color = (byte)colorOptions[0].color;
				int missing = BoardSettings.MATCH_COUNT - bank[color];
				
				for ( int i = 0; i < missing; i++ ) {
					bank[ color ]++;
					
					for ( int j = 1; j < state.colors; j++ ) {
						int index = ( color + j ) % state.colors;
						
						if ( bank[ index ] > 0 ) {
							bank[index]--;
							break;
						}
					}
				}
				
				availableColorsForMove.Add( (Colors)(byte)color );
				break;
			}
		}

		System.Random rand = new System.Random( command.seed );
		
		// Draw order from the seed: color, then option, then one offset per filled cell.
		Colors randomColor = availableColorsForMove[ rand.Next( availableColorsForMove.Count ) ];
		List<Option> possibleOptions = command.options[ randomColor ];
		Option randomOption = possibleOptions[ rand.Next( possibleOptions.Count ) ];

		Int3 startPosition = state.IndexToPosition( randomOption.startI );
		Int3 endPosition = state.IndexToPosition( randomOption.endI );

		// From here on, the option's own color is used, not the dictionary key.
		randomColor = randomOption.color;

		// The line runs along x when the end points differ in x, and along y otherwise, at the
		// start's depth, ascending from start to end. It skips the cell at the option's index and
		// any empty, caged, non-randomizable or out-of-range cell; every other cell takes the
		// color and spends a bank unit.
		if ( startPosition.x != endPosition.x ) {
			for ( int x = startPosition.x; x <= endPosition.x; x++ ) {
				if ( state.CellIndex( x, startPosition.y, startPosition.z ) == randomOption.index ) {
					continue;
				}

				if ( originalState.IsEmpty( x, startPosition.y, startPosition.z ) ) {
					continue;
				}
				
				if ( originalState.IsCaged( x, startPosition.y ) ) {
					continue;
				}

				Cell cell = state.GetCell( x, startPosition.y, startPosition.z );
				
				if ( !cell.ShouldRandomize() ) {
					continue;
				}

				if ( cell.HasColor() && (int)cell.color >= state.colors ) {
					continue;
				}

				untouchable.Add( state.CellIndex( x, startPosition.y, startPosition.z ) );
				
				cell.color = randomColor;
				state.SetCell( x, startPosition.y, startPosition.z, cell );
				bank[ (byte)randomColor ]--;
			}
		} else {
			for ( int y = startPosition.y; y <= endPosition.y; y++ ) {
				if ( state.CellIndex( startPosition.x, y, startPosition.z ) == randomOption.index ) {
					continue;
				}
				
				if ( originalState.IsEmpty( startPosition.x, y, startPosition.z ) ) {
					continue;
				}

				if ( originalState.IsCaged( startPosition.x, y ) ) {
					continue;
				}
				
				Cell cell = state.GetCell( startPosition.x, y, startPosition.z );

				if ( !cell.ShouldRandomize() ) {
					continue;
				}

				if ( cell.HasColor() && (int)cell.color >= state.colors ) {
					continue;
				}
				
				untouchable.Add( state.CellIndex( startPosition.x , y, startPosition.z ) );
				
				cell.color = randomColor;
				state.SetCell( startPosition.x, y, startPosition.z, cell );
				bank[ (byte)randomColor ]--;
			}
		}

		// The cell at otherIndex also takes the color and is marked untouchable, without the
		// emptiness or cage checks.
		Cell otherCell = state.GetCell( randomOption.otherIndex );

		untouchable.Add( randomOption.otherIndex );

		otherCell.color = randomColor;
		state.SetCell( randomOption.otherIndex, otherCell );
		bank[ (byte)randomColor ]--;

		List<int> buffer = new List<int>();
		List<int> group = new List<int>();

		for ( int y = 0; y < state.height; y++ ) {
			for ( int x = 0; x < state.width; x++ ) {
				for ( int z = 0; z < state.depth; z++ ) {
					if ( originalState.IsEmpty( x, y, z ) ) {
						continue;
					}
				
					if ( originalState.IsCaged( x, y ) ) {
						continue;
					}
				
					bool loop = true;
					Cell cell = originalState.GetCell( x, y, z );

					if ( !cell.ShouldRandomize() ) {
						continue;
					}

					if ( cell.HasColor() && (int)cell.color >= state.colors ) {
						continue;
					}
					
					// Cells painted for the option keep their color.
					if ( untouchable.Contains( state.CellIndex( x, y, z ) ) ) {
						continue;
					}

					int offset = rand.Next( state.colors );
					bool shouldContinue = false;
					
					for ( int i = 0; i < 7; i++ ) {
						int index = ( offset + i ) % state.colors;
						
						if ( bank[ index ] > 0 ) {
							buffer.Clear();
							group.Clear();
							
							cell.color = (Colors)(byte)index;
							state.SetCell( x, y, z, cell );

							// This pass calls GetMatch where the others call FindGroup, and the
							// returned list replaces group.
							group = state.GetMatch( state.CellIndex( x, y, z ) );
							loop = group.Count >= BoardSettings.MATCH_COUNT;
							shouldContinue = !loop;
							
							if ( shouldContinue ) {
								bank[ index ]--;
								break;
							}
						}
					}
				}
			}
		}

		return true;
	}
	
	public BoardState outState {
		get {
			return state;
		}
	}
}
