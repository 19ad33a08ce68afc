/*
 * Handles a tap on one cell. It collects the connected group through FindGroup and, when the group
 * reaches MATCH_COUNT, explodes every member and may place a bonus piece on layer 2 above the
 * tapped spot. A lone special cell is set off instead, and when neither happens, any spawner about
 * to fire is triggered. The bonus type follows GetGroupShape for plain groups, while a Wrapped
 * group leaves a Normal piece of the group's color, sometimes twice. Execute edits the given state
 * in place, records matched counts and bonus indices on the command, and returns whether anything
 * was destroyed or created.
 */
using UnityEngine;
using System.Collections.Generic;

public class BoardActionPop : IBoardAction {
	public static float INIT_SPEED = 0.2f;
	private BoardCommandPop command;
	private BoardState state;

	/// <summary>
	/// Bonus kind chosen from the group's size and extent; Even means the group spans as far in x
	/// as in y.
	/// </summary>
	private enum GroupShape {
		None,
		Horizontal,
		Vertical,
		Even,
		Box,
		Bomb,
		Big
	}

	public BoardActionPop( BoardCommandPop command ) {
		this.command = command;
	}
	
	public bool Execute( BoardState sourceState ) {
		bool createdPieces = false;
		state = sourceState; 
		// Cleared before any explosion, so the later check can tell whether an ExplodeCell call
		// raised it.
		state.possibleStep = false;
		state.goal.AdvanceStep();
		state.expandBubblegum = true;
		state.expandIce = true;
		Int3 pos = state.IndexToPosition( command.cellIndex );
		Cell startCell = state.GetCell( command.cellIndex );
		startCell.step = (sbyte)state.goal.stepsMoved;

		if ( startCell.IsEmpty() ) {
			return false;
		}

		if ( state.IsCaged( command.cellIndex ) ) {
			return false;
		}

		if ( !startCell.IsPoppable() ) {
			return false;
		}
		
		List<int> group = new List<int>();
		state.FindGroup( startCell, pos.x, pos.y, pos.z, group, null );

		// A group below MATCH_COUNT falls through to the special-cell branch.
		if ( group != null && group.Count >= BoardSettings.MATCH_COUNT ) {
			Colors parentColor = Colors.Blue;
			int parentIndex = 0;
			int secondBonusIndex = -1;
			GroupShape shape = GroupShape.None;
			// The first member's type decides the wrapped path for the whole group.
			bool isWrapped = state.GetCell( group[0] ).blockType == BlockType.Wrapped;

			// The tapped cell becomes the bonus spot only for groups larger than MATCH_COUNT or
			// wrapped ones; otherwise parentIndex stays 0 and the shape stays None.
			if ( group.Count > BoardSettings.MATCH_COUNT || isWrapped ) {
				parentIndex = command.cellIndex;
				// A wrapped group at least two over MATCH_COUNT gets a second bonus spot: the
				// first member, in group order, that is a grid neighbour of the tapped cell.
				if ( group.Count > BoardSettings.MATCH_COUNT + 1 && isWrapped ) {
					List<Int3> Neighbors = state.GetNeighbors( state.IndexToPosition( parentIndex ) );
					for ( int i = 0; i < group.Count; i++ ) {
						if ( group[i] == parentIndex ) {
							continue;
						}

						if ( Neighbors.Contains( state.IndexToPosition( group[i] ) ) ) {
							secondBonusIndex = group[i];
							break;
						}
					}
				}

				if ( !isWrapped ) {
					shape = GetGroupShape( group );
				}
			}

			// Each member explodes with the action type that matches the bonus being made, with
			// the tapped cell as parent.
			for ( int i = 0; i < group.Count; i++ ) {
				switch ( shape ) {
					case GroupShape.Big:
						state.ExplodeCell( group[i], 0, CellActionType.TriggeredBySuperCandy, parentIndex );
						break;

					case GroupShape.Horizontal:
					case GroupShape.Vertical:
					case GroupShape.Even:
						state.ExplodeCell( group[i], 0, CellActionType.TriggeredByStripe, parentIndex );
						break;

					case GroupShape.Bomb:
						state.ExplodeCell( group[i], 0, CellActionType.MatchedBomb, parentIndex );
						break;

					default:
						if ( isWrapped ) {
							state.ExplodeCell( group[i], 0, CellActionType.TriggeredByWrapped, parentIndex );
						} else {
							state.ExplodeCell( group[i], 0 );
						}
						break;
				}

				// Re-read after ExplodeCell, so parentColor ends up as the color of the last
				// member visited that passes these tests.
				Cell cell = state.GetCell( group[i] );

				if ( (byte)cell.color < 10 ) {
					parentColor = state.GetCell( group[i] ).color;
				} else if ( isWrapped ) {
					parentColor = (Colors)( (byte)state.GetCell( group[i] ).color - 50 );
					cell.flag = true;
					state.SetCell( group[i], cell );
				}

			}

			createdPieces = true;

			// If any explosion set possibleStep, the step advances a second time and the bubblegum
			// and ice expansion flags are set again.
			if ( state.possibleStep ) {
				state.possibleStep = false;
				state.goal.AdvanceStep();
				state.expandBubblegum = true;
				state.expandIce = true;
			}

			command.matchedPieces += group.Count;

			// Small plain groups only play the match sound, with a pitch drawn from 0.5 to 1.5.
			// Because the limit is a literal 4, groups of five or more, and every wrapped group,
			// reach the bonus branch.
			if ( group.Count <= 4 && !isWrapped ) {
				if ( state.visual ) {
					state.PlaySound( SoundEvent.Match, 1f + Random.Range( -0.5f, +0.5f ) );
				}
			} else {
				Cell newCell = new Cell( state.visual );
				Cell bonusCell = state.GetCell( parentIndex );

				// Cells that match but must not create specials get no bonus, though their group
				// has already exploded.
				if ( !bonusCell.IsMatchableButDoesNotCreateSpecialCandies() ) {
					if ( bonusCell.blockType == BlockType.Shell ) {
						// A Shell shifts the bonus color by one, wrapping through six values:
						// color 5 becomes 0.
						parentColor = (Colors)( ( (byte)parentColor + 1 ) % 6 );
					}

					Int3 coordinateToPlace = state.IndexToPosition( parentIndex );
					coordinateToPlace.z = 2;

					if ( state.visual ) {
						newCell.visualData.goalPosition = coordinateToPlace.v3;
						newCell.visualData.currentPosition = coordinateToPlace.v3;
						newCell.visualData.stopTime = -1;
					}

					newCell.id = CellIdGenerator.GetId();
					newCell.step = (sbyte)state.goal.stepsMoved;
					newCell.color = parentColor;

					// Switching to vertical or horizontal if a bonus if going to be placed in the place with no preferences
					if ( shape == GroupShape.Even ) {
						// stepsLeft 12 gives Horizontal; stepsLeft 11 gives Vertical.
						if ( state.goal.stepsLeft % 2 == 0 ) {
							shape = GroupShape.Horizontal;
						} else {
							shape = GroupShape.Vertical;
						}
					}

					if ( isWrapped ) {
						newCell.blockType = BlockType.Normal;
						newCell.action = CellActionType.Appear;
					} else {
						switch ( shape ) {
							case GroupShape.Big:
								newCell.blockType = BlockType.SuperCandy;
								state.PlaySound( SoundEvent.CreateSuperCandy );
							break;

							case GroupShape.Horizontal:
								// A Horizontal group yields a VerticalStriped piece when gravity
								// is up or down, and a HorizontalStriped one otherwise; a Vertical
								// group is the mirror of this.
								if ( state.gravity == Int3.up || state.gravity == Int3.down ) {
									newCell.blockType = BlockType.VerticalStriped;
								} else {
									newCell.blockType = BlockType.HorizontalStriped;
								}
								state.PlaySound( SoundEvent.CreateStripe );
							break;
							
							case GroupShape.Vertical:
								if ( state.gravity == Int3.up || state.gravity == Int3.down ) {
									newCell.blockType = BlockType.HorizontalStriped;
								} else {
									newCell.blockType = BlockType.VerticalStriped;
								}
								state.PlaySound( SoundEvent.CreateStripe );
							break;

							case GroupShape.Bomb:
								newCell.blockType = BlockType.Bomb;
								state.PlaySound( SoundEvent.CreateBomb );
							break;
					
							case GroupShape.Box:
							break;
						}
					}

					// Created on first use, and it keeps growing across calls that share the same
					// command.
					if ( command.bonusPieces == null ) {
						command.bonusPieces = new List<int>();
					}

					command.bonusPieces.Add( parentIndex );
					state.SetCell( coordinateToPlace, newCell );

					if ( secondBonusIndex >= 0 ) {
						// The twin copies the first bonus's type and color and is placed on layer
						// 2 at the second spot.
						Cell newCell2 = new Cell( true );
						newCell2.blockType = newCell.blockType;
						newCell2.color = newCell.color;
						newCell2.action = CellActionType.Appear;
						newCell2.id = CellIdGenerator.GetId();
						
						coordinateToPlace = state.IndexToPosition( secondBonusIndex );
						coordinateToPlace.z = 2;
						
						newCell2.step = (sbyte)state.goal.stepsMoved;
						
						if ( state.visual ) {
							newCell2.visualData.goalPosition = coordinateToPlace.v3;
							newCell2.visualData.currentPosition = coordinateToPlace.v3;
							newCell2.visualData.stopTime = -1;
						}
						
						state.SetCell( coordinateToPlace, newCell2 );

						command.bonusPieces.Add( secondBonusIndex );
					}
				}
			}
		} else if ( startCell.IsSpecial() ) {
			// A tapped SuperCandy is not exploded here. It gets a random value from 0 to colors -
			// 1 and a delayed ActivateSuperCandy action. Other specials explode with themselves as
			// parent.
			if ( startCell.blockType == BlockType.SuperCandy ) {
				startCell.value = (byte)Random.Range( 0, state.colors );
				startCell.action = CellActionType.ActivateSuperCandy;
				startCell.actionDelay = 0.1f;

				state.SetCell( command.cellIndex, startCell );
			} else {
				state.ExplodeCell( command.cellIndex, 0, CellActionType.Explode, command.cellIndex );	
			}

			createdPieces = true;
		}

		if ( !createdPieces ) {
			// The outer variable runs over width and the inner over height, and both are passed in
			// that order, so the first coordinate is the column. An empty layer-1 slot gets the
			// spawner's layer-0 cell; an occupied one is exploded after 0.3 if it can be spawned
			// on and is not already exploding.
			for ( int y = 0; y < state.width; y++ ) {
				for ( int x = 0; x < state.height; x++ ) {
					if ( state.AboutToSpawn( y, x ) ) {
						if ( state.IsEmpty( y, x, 1 ) ) {
							Cell cell = state.GetCell( y, x, 0 );
							state.ActivateSpawner( y, x, cell );
							createdPieces = true;
						} else {
							Cell cell = state.GetCell( y, x, 1 );

							if ( cell.CanBeSapwnedOn() && !cell.IsExploding() ) {
								state.ExplodeCell( state.CellIndex( y, x, 1 ), 0.3f, CellActionType.ExplodedByOceanFrog );
								createdPieces = true;
							}
						}
					}
				}
			}
		}

		return createdPieces;
	}
	
	public BoardState outState {
		get {
			return state;
		}
	}

	/// <summary>
	/// Sizes 9+ give Big and 7–8 give Bomb; for 5–6 the wider axis decides. A group spanning 3 in x
	/// and 1 in y gives Horizontal.
	/// </summary>
	GroupShape GetGroupShape( List<int> group ) {
		if ( group.Count >= 9 ) {
			return GroupShape.Big;
		}

		if ( group.Count >= 7 ) {
			return GroupShape.Bomb;
		}
		
		if ( group.Count <= 4 ) {
			return GroupShape.None;
		}
		
		// Extents use only x and y, so depth is ignored. An L of five cells spanning three columns
		// and three rows has equal extents and returns Even.
		int minX = int.MaxValue;
		int maxX = int.MinValue;
		int minY = int.MaxValue;
		int maxY = int.MinValue;
		
		for ( int i = 0; i < group.Count; i++ ) {
			int index = group[i];
			Int3 pos = state.IndexToPosition( index );
			
			minX = Mathf.Min( minX, pos.x );
			maxX = Mathf.Max( maxX, pos.x );
			
			minY = Mathf.Min( minY, pos.y );
			maxY = Mathf.Max( maxY, pos.y );
		}
		
		if ( maxX - minX > maxY - minY ) {
			return GroupShape.Horizontal;
		} else if ( maxX - minX < maxY - minY ) {
			return GroupShape.Vertical;
		} else {
			return GroupShape.Even;
		}
	}

	/// <summary>
	/// Returns the index whose cell has the largest id, compared strictly against a start value of
	/// -1000. An empty list gives 0, and on ties the earlier index wins.
	/// </summary>
	private int GetNewestCell( List<int> indexes ) {
		int minId = -1000;
		int res = 0;

		for ( int i = 0; i < indexes.Count; i++ ) {
			int currentIndex = indexes[i];
			Cell cell = state.GetCell( currentIndex ); 
			if ( cell.id > minId ) {
				minId = cell.id;
				res = currentIndex;
			}
		} 

		return res;
	}
}
