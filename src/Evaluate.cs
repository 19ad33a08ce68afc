/*
 * Chooses the seed that feeds new cells into a board, and the move to hint, by playing copies of
 * the board to rest in memory. Both passes first settle a board built from originalState with
 * feeding stopped. The seed pass then plays trial boards with feeding on, each fed by per-lane
 * generators from CreateRandoms, sorts them by score and keeps one seed according to the feed
 * mode. The hint pass plays each listed move with feeding off and keeps the one with the highest
 * goal progress. FeedCell draws from whatever generators the last CreateRandoms call left, so
 * during a seed pass they hold a trial's streams, and only after it the chosen seed's.
 */
using System.Collections.Generic;
using System;

/// <summary>
/// Simulates the board off-screen to choose feed seeds and hints; results are published through
/// ready, which is false while a pass runs and true once the pass has set randoms, bestOption or
/// bestProgress.
/// </summary>
public class Evaluate {
	/// <summary>
	/// Input to both passes, and changed by them: each sets its isRotating to false and stopFeed to
	/// true before building the first board.
	/// </summary>
	public BoardState originalState;
	/// <summary>
	/// Volatile so that a thread polling it sees the write made by the thread running a pass.
	/// </summary>
	public volatile bool ready;
	public FeederSettings feederSettings;
	public System.Random[] randoms;
	public Option bestOption;
	public float bestProgress;
	public int ser;
	public FeedMode mode;
	/// <summary>
	/// Trial indices, not seed values, of trials whose three additions counts sum to at most one.
	/// </summary>
	List<int> badSeeds;
	int seed;
	/// <summary>
	/// Set by FinishUp from another thread; the seed loop reads it after each scored trial and
	/// stops there.
	/// </summary>
	volatile bool finishUp=false;

	/// <summary>
	/// Static, so only the first Evaluate constructed in the process registers the handler.
	/// </summary>
	public static bool setupError = false;

	/// <summary>
	/// Last seed given to CreateRandoms; during a seed pass this is the current trial's seed.
	/// </summary>
	public int currentSeed;
	
	public List<Option> options;

	public Evaluate() {
		if( !setupError ) {
			AppDomain currentDomain = AppDomain.CurrentDomain;
			currentDomain.UnhandledException += new UnhandledExceptionEventHandler(MyHandler);
			setupError = true;
		}
		ready = false;
	}

	/// <summary>
	/// Sends any unhandled exception in the application domain, with its stack trace, to the Unity
	/// error log.
	/// </summary>
	static void MyHandler(object sender, UnhandledExceptionEventArgs args)
	{
		Exception e = (Exception) args.ExceptionObject;
		UnityEngine.Debug.LogError("Error: "+e.Message+"\n"+e.StackTrace);
	}

	/// <summary>
	/// Trials start from the settled board rather than originalState, so every trial begins from
	/// the same resting position and differs only in its seed.
	/// </summary>
	public void EvaluateSeedsAction() {
		ready = false;
		badSeeds = new List<int>();
		originalState.isRotating = false;
		originalState.stopFeed = true;
		var board = BoardFactory.CreateBoard(originalState);
		int sanity = 0;
		finishUp = false;
		board.SetDropParams(true,true);
		// At most 200 steps; reaching the cap logs an error and the pass goes on with the board as
		// it stands.
		while(board.Iterate(ser) && sanity < 200) {
			sanity++;
		}

		// Board should have no moves

		if( mode == FeedMode.Unknown ) {
			// A mode set by the caller is kept; one is only computed when it is still Unknown.
			mode = GetFeedMode(board.state);
		}

		if( sanity >= 200 ) {
			UnityEngine.Debug.LogError("NOFEED: Does not complete "+board.lastMatchCount);
		}

		var iterations = GetIterations(originalState,mode);
		var seeds = new int[iterations];
		var progresses = new float[iterations];
		var list = new List<int>();
		
		for (int i=0;i<iterations;i++) {
			var newBoard = BoardFactory.CreateBoard(board.state.CloneToNonVisual());
			newBoard.SetDropParams(true,true);
			newBoard.state.stopFeed = false;

			seeds[i] = UVUtil.RandomRange(0,10000);
			// Each trial rebuilds the per-lane generators, so every trial board is fed from the
			// same seed-derived streams the real board would get.
			CreateRandoms(seeds[i],UnityEngine.Mathf.Max(originalState.width,originalState.height));
			sanity=0;
			while(newBoard.Iterate(ser+10) && sanity < 200) {
				sanity++;
			}

			if( sanity >= 200 ) {
				UnityEngine.Debug.LogError("Does not complete "+newBoard.lastCommand.commandType+" "+newBoard.state.matchCount+"  "+newBoard.state.visual);
			}

			var score = new BoardStateScore(newBoard.state,newBoard.options,mode);

			// A trial flagged here is passed over when a Bad seed is picked.
			if( score.info[(int)BoardStateScore.Info.additions0] +
				score.info[(int)BoardStateScore.Info.additions2] +
				score.info[(int)BoardStateScore.Info.additions1] <= 1 ) {
				badSeeds.Add(i);
			}

			progresses[i] = score.score;
			// insertion sort
			if( i == 0 ) {
				list.Add(i);
			} else {
				bool added = false;
				for( int j=0; j<list.Count; j++ ) {
					if( progresses[list[j]] > progresses[i] ) {
						list.Insert(j,i);
						added = true;
						break;
					}
				}
				if( !added ) {
					list.Add(i);
				}
			}
			// Trials not reached stay out of list, so list.Count can be below iterations; the
			// picks below use list.Count.
			if( finishUp ) {
				break;
			}
		}

		switch( mode ) {
			// Bad searches the lower-scoring half for the first unflagged trial; with 6 trials it
			// checks list[0] to list[2], and if all are flagged it falls back to the first trial's
			// seed, whatever its score.
			case FeedMode.Bad:
				seed = seeds[0];
				for(int i=0;i<list.Count/2;i++) {
					if( !badSeeds.Contains(list[i]) ) {
						seed = seeds[list[i]];
						break;
					}
				}
				break;
			case FeedMode.GoodNoRemovals:
			case FeedMode.GoodWithRemovals:
				seed = seeds[list[list.Count-1]]; // best score
				break;
			case FeedMode.Neutral:
				// With 5 trials this is list[2], the third lowest; with 4 it is list[2], the upper
				// of the two middle ones.
				seed = seeds[list[list.Count/2]]; // median
				break;
			case FeedMode.Random:
			case FeedMode.Unknown:
				// The trial results are ignored here and a fresh seed is drawn.
				seed = UVUtil.RandomRange(0,10000);
				break;
		}
		
		// Rebuilds the generators for the chosen seed, replacing the last trial's streams.
		CreateRandoms(seed,UnityEngine.Mathf.Max(originalState.width,originalState.height));
		ready = true;
	}

	/// <summary>
	/// The array is made again when a larger count comes. One generator per lane (a column, or a
	/// row under sideways gravity), each seeded from one master generator, so the same seed always
	/// yields the same feed. It leaves ready alone: a seed pass calls it for every trial.
	/// </summary>
	public void CreateRandoms(int seed,int count) {
		currentSeed = seed;
		if( randoms == null || randoms.Length < count ) {
			randoms = new System.Random[count];
		}
		var r = new System.Random(seed);
		for( int i=0;i<count;i++ ) {
			randoms[i] = new System.Random(r.Next());
		}
	}

	/// <summary>
	/// Draws the colour, and when feed elements exist one more number, from the same lane
	/// generator, so the feed repeats only if cells are fed in the same order. Always returns true.
	/// </summary>
	public bool FeedCell(ref BoardState state,int x, int y) {
		// Sideways gravity, e.g. (1,0), feeds lanes by row y; otherwise, e.g. (0,-1), by column x.
		int r = UnityEngine.Mathf.RoundToInt(state.gravity.y) == 0 ? y : x;
		var cell = new Cell(state.visual);
		cell.id = CellIdGenerator.GetId();
		var color = (Colors)(byte)(randoms[r].Next(state.colors));
		cell.color = color;
		
		if( state.visual ) {
			// The cell starts one step against gravity and slides to its goal, taking the speed of
			// the first unmasked, non-empty cell further along gravity when that cell is movable.
			cell.visualData.currentPosition = new UnityEngine.Vector3(x,y,1) - state.gravity.v3;
			cell.visualData.goalPosition = new UnityEngine.Vector3(x,y,1);
			cell.visualData.stopTime = 0;
			var neighbour = new Int3(x,y,1) + state.gravity;
			while( state.InBounds(neighbour) && (state.IsMasked(neighbour) || state.IsEmpty(neighbour)) ) {
				neighbour += state.gravity;
			}
			if( state.InBounds(neighbour) ) {
				var neighbourCell = state.GetCell(neighbour);
				if( !neighbourCell.IsEmpty() && neighbourCell.IsMovable() ) {
					cell.visualData.speed = neighbourCell.visualData.speed;
				}
			}
		}
		cell.blockType = BlockType.Normal;
		
		// Letters come first and only on visual boards; when a letter is fed no feed element is
		// drawn.
		if( state.visual && DailyWordManager.GetInstance().shouldFeedLetter ) {
			cell.blockType = BlockType.Letter;
			cell.value = (byte)DailyWordManager.GetInstance().GetNextLetterIndex();
		} else if( state.feedElements != null && state.feedElements.Length > 0 ) {
			int t = randoms[r].Next(100);
			int sum = 0;
			
			for(int i=0;i<state.feedElements.Length;i++) {
				if( state.feedElements[i].blockType == BlockType.Normal ) {
					continue;
				}

				// steps interval, maximum amount
				if( state.feedElements[i].stepsInterval > 0 ) {
					if( state.feedElements[i].maxAmount > 0 && (state.goal.stepsMoved - state.feedElements[i].lastTimeCreated) >= state.feedElements[i].stepsInterval) {
						// Edits a copy and stores it back so the array keeps the new count and
						// time.
						var element = state.feedElements[i];
						element.lastTimeCreated = state.goal.stepsMoved;
						element.maxAmount --;
						state.feedElements[i] = element;
							
						cell.blockType = state.feedElements[i].blockType;
						break;
					}
				} else { // Probability
					// Percentages add up as elements are met, so each owns a band of t: with 20
					// and 30, t 0–20 picks the first, 21–50 the second, and a higher t leaves a
					// normal cell.
					sum += UnityEngine.Mathf.RoundToInt(state.feedElements[i].percentage);
					if( t <= sum ) {
						// A limited cheese is not fed on jelly levels once jellies and orange
						// fruits on the board cover the jellies remaining; break leaves a normal
						// cell.
						if( state.feedElements[i].blockType == BlockType.Cheese && state.feedElements[i].limit && state.goal.isJellyLevel && state.goal.onBoardJellies+state.goal.onBoardOrangeFruits >= state.goal.jelliesRemaining ) {
							break;
						}

						// Limited sushi stops likewise once on-board sushi reaches the sushi
						// goal's remaining count; with no sushi goal it is fed.
						if( state.feedElements[i].blockType == BlockType.Sushi && state.feedElements[i].limit ) {
							int index = state.goal.GoalIndex(BlockType.Sushi);
							if( index >= 0 && state.goal.onBoardSushi >= state.goal.goalElements[index].remaining) {
								break;
							}
						}

						// Once goals are completed, specials are skipped with continue, so their
						// band falls to the next element: with bands 20 and 30, t 0–50 reaches the
						// second.
						if( (state.feedElements[i].blockType == BlockType.Bomb ||
						     state.feedElements[i].blockType == BlockType.HorizontalStriped ||
						     state.feedElements[i].blockType == BlockType.VerticalStriped ||
						     state.feedElements[i].blockType == BlockType.SuperCandy ) && state.goal.goalsCompleted) {
							continue;
						}

						cell.blockType = state.feedElements[i].blockType;
						// Normal and Wrapped then take the element's colour, and RandomColor
						// becomes the colour rolled above.
						cell.SetDefaultColor();

						if( cell.blockType == BlockType.Normal || cell.blockType == BlockType.Wrapped ) {
							cell.color = state.feedElements[i].color;
						}
						if( cell.color == Colors.RandomColor ) {
							cell.color = color;
						}

						break;
					}
				}
			}
		}
		cell.action = CellActionType.None;
		state.SetCell(x,y,1,cell);
		state.lastCellId = cell.id;

		state.goal.Created(cell);

		return true;
	}

	/// <summary>
	/// Share of the move goal used, e.g. 10 of 40 moves gives 0.25.
	/// </summary>
	float StepsProgress(BoardState state) {
		return (float)state.goal.stepsMoved/(float)state.goal.goalSteps;
	}

	/// <summary>
	/// The sign of deltaSteps decides, with 999 read as neutral. A negative delta picks
	/// GoodNoRemovals for draws below 60, so calls can differ, but the callers below only compare
	/// with Neutral and Bad, which depend on the sign alone.
	/// </summary>
	public FeedMode GetInitialFeedMode(BoardState state) {
		if( state.deltaSteps == 999 ) {
			return FeedMode.Neutral;
		}
		
		if (state.deltaSteps > 0) {
			return FeedMode.Bad;
		} else if (state.deltaSteps < 0) {
			int t = UVUtil.RandomRange(0,100);
			if ( t < 60) {
				return FeedMode.GoodNoRemovals;
			} else {
				return FeedMode.GoodWithRemovals;
			}
		}
		
		return FeedMode.Neutral;
	}

	/// <summary>
	/// Completed non-zero levels and deltaSteps 999 feed randomly, and before the first move the
	/// fill strategy decides. Later, moves share ahead of goal progress gives a good mode and
	/// behind gives Bad, e.g. 0.25 of moves with progress 0.4 gives Bad.
	/// </summary>
	public FeedMode GetFeedMode(BoardState state) {

		int stage = Game.instance.level;
		if( stage != 0 && Game.instance.hasBeenCompleted ) {
			return FeedMode.Random;
		}
		
		if( state.deltaSteps == 999 ) {
			return FeedMode.Random;
		}
		var stepsProgress = StepsProgress(state);

		if( state.goal.stepsMoved == 0 ) {
			switch(state.goal.fillStrategy) {
				case FillStrategy.PlusMinus: // Steps Goal
					return GetInitialFeedMode(state);
				case FillStrategy.Bad:
					return FeedMode.Bad;
				case FillStrategy.GoodNoMatches:
					return FeedMode.GoodNoRemovals;
				case FillStrategy.GoodWithMatches:
					return FeedMode.GoodWithRemovals;
				case FillStrategy.Random:
				default:
					return FeedMode.Neutral;
			}
		}

		var progress = GetProgress(state);

		// With deltaSteps 0 the mode stays Neutral until the moves share reaches
		// minProgressNeutral.
		if( GetInitialFeedMode(state) == FeedMode.Neutral ) {
			if( feederSettings.minProgressNeutral > stepsProgress ) {
				return FeedMode.Neutral;
			}
		}

		if( stepsProgress > progress ) {
			// Special or mix levels always get GoodNoRemovals; others get it for draws below 70.
			if( state.goal.isSpecialOrMixLevel ) {
				return FeedMode.GoodNoRemovals;
			}
			int t = UVUtil.RandomRange(0,100);
			if ( t < 70) {
				return FeedMode.GoodNoRemovals;
			} else {
				return FeedMode.GoodWithRemovals;
			}
		} else if( stepsProgress < progress ) {
			return FeedMode.Bad;
		} else {
			return FeedMode.Neutral;
		}
	}

	/// <summary>
	/// With a positive deltaSteps the floor keeps GetFeedMode returning Bad at least until the
	/// moves share reaches minProgressBad.
	/// </summary>
	float GetProgress(BoardState state) {
		var initialFeedMode = GetInitialFeedMode(state);
		if( initialFeedMode == FeedMode.Bad ) {
			return UnityEngine.Mathf.Max(state.goal.progress,feederSettings.minProgressBad);
		}
		return state.goal.progress;
	}

	/// <summary>
	/// Bad and GoodWithRemovals use 5 trials unless deltaSteps is negative; then clamping to
	/// -10..-1 and dividing by -10 gives 0.1 to 1, so minIterationsGood 4, maxIterationsGood 20 and
	/// deltaSteps -5 give 12.
	/// </summary>
	public int GetIterations(BoardState state,FeedMode feedMode) {
		if( feedMode == FeedMode.Random ) {
			return 1;
		}
		var iterations = feederSettings.iterations;
		if( feedMode == FeedMode.Bad || feedMode == FeedMode.GoodWithRemovals ) {
			if( state.deltaSteps < 0 ) {
				iterations = UnityEngine.Mathf.RoundToInt(UnityEngine.Mathf.Lerp(feederSettings.minIterationsGood,feederSettings.maxIterationsGood,UnityEngine.Mathf.Clamp(state.deltaSteps,-10,-1)/-10f));
			} else {
				iterations = 5;
			}
			return iterations;
		} else {
			return iterations;
		}
	}

	/// <summary>
	/// Asks a running seed pass to stop after its current trial.
	/// </summary>
	public void FinishUp() {
		finishUp = true;
	}
	/// <summary>
	/// Feeding stays off on each copy, so a move's progress reflects only what it does to the
	/// settled board.
	/// </summary>
	public void EvaluateHintsAction() {
		ready = false;
		originalState.isRotating = false;
		originalState.stopFeed = true;
		var board = BoardFactory.CreateBoard(originalState);
		int sanity = 0;
		finishUp = false;
		board.SetDropParams(true,true);
		while(board.Iterate(ser) && sanity < 200) {
			sanity++;
		}
		// Board should have no moves
		if( sanity >= 200 ) {
			UnityEngine.Debug.LogError("Hint Does not complete "+board.lastMatchCount);
		}

		var progress = board.state.goal.progress;

		options = board.options;
		// With no option list an empty Option and the settled progress are published.
		if( options == null ) {
			bestOption = new Option();
			bestProgress = progress;
			ready = true;
			return;
		}

		var progresses = new float[options.Count];
		var list = new List<int>();
		int hintIndex = -1;
		for (int i=0;i<options.Count;i++) {
			var newBoard = BoardFactory.CreateBoard(board.state.CloneToNonVisual());
			newBoard.SetDropParams(true,true);
			newBoard.state.stopFeed = true;
			
			IBoardCommand c;
			if( options[i].matchType == Option.MatchType.Mix ) {
				c = BoardCommandFactory.GetInstance().CreateMix(options[i].index,options[i].otherIndex);
			} else if( options[i].matchType == Option.MatchType.Pop ) {
				c = BoardCommandFactory.GetInstance().CreatePop(options[i].index);
			} else {
				c = BoardCommandFactory.GetInstance().CreateSwitch(options[i].index,options[i].otherIndex);
			}

			bool result = newBoard.Execute(c);
			// Invalid moves never enter list; hintIndex counts only valid ones, so the first valid
			// move starts it.
			if( !result ) {
				if( ServerData.debugLog ) {
					UnityEngine.Debug.LogWarning("Invalid Option");
				}
				continue;
			}
			hintIndex ++;

			sanity = 0;
			while(newBoard.Iterate(ser+10) && sanity < 200) {
				sanity++;
			}
			
			if( sanity >= 200 ) {
				UnityEngine.Debug.LogError("Hint Does not complete "+newBoard.lastCommand.commandType+" "+newBoard.state.matchCount+"  "+newBoard.state.visual+"  : "+newBoard.state.IndexToPosition(options[i].index)+"  "+newBoard.state.IndexToPosition(options[i].otherIndex));
				UnityEngine.Debug.Log(options[i]);
			}

			progresses[i] = newBoard.state.goal.progress;
			// insertion sort
			if( hintIndex == 0 ) {
				list.Add(i);
			} else {
				bool added = false;
				for( int j=0; j<list.Count; j++ ) {
					if( progresses[list[j]] > progresses[i] ) {
						list.Insert(j,i);
						added = true;
						break;
					}
				}
				if( !added ) {
					list.Add(i);
				}
			}
		}

		bestOption = options[list[list.Count-1]];
		bestProgress = progresses[list[list.Count-1]];
		ready = true;
	}
}
