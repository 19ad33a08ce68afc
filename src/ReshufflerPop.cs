/*
 * Checks whether a pop board still has a move and, if not, picks a reshuffle seed. CheckBoard
 * starts DoCheck on a non-visual copy; DoCheck tries rotating gravity up to three quarter turns
 * each way on fresh copies and, if a rotation leads to a step, a new cell or available moves,
 * reports that swipe direction. Only when no rotation helps does FindSeed run: it confirms some
 * colour can yield moves, then scores boards reshuffled with random seeds and passes the chosen
 * seed's command to onCheck. Work is spread across frames, and a newer serial cancels an older
 * check.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ReshufflerPop : Reshuffler {
	/// <summary>
	/// FindSeed stops trying seeds once this many have produced moves.
	/// </summary>
	private int enoughSeeds = 3;
	#region implemented abstract members of Reshuffler

	public override void CheckBoard (Board board) {
		if (board.isOver) {
			return;
		}
		// iterationsPerFrame sets how often the loops yield; findSeedIterations is raised to 200
		// once DoCheck begins.
		iterationsPerFrame = 7;
		findSeedIterations = 30;
		this.board = BoardFactory.CreateBoard (board.state.CloneToNonVisual ());
		StartCoroutine (DoCheck ());
	}

	protected virtual IEnumerator DoCheck () {

		if (board.isOver) {
			yield break;
		}

		int ser = ++serial;

		yield return true;

		findSeedIterations = 200;
		if (ser != serial){
			yield break;
		}

		int iterationCount = 0;

		WaitForEndOfFrame wait = new WaitForEndOfFrame ();

		for (int z = 0; z < 2; z++) {
			// Each direction starts from the unrotated board; within a direction the three quarter
			// turns accumulate, because the gravity set on wBoard is read back for the next turn.
			Board wBoard = BoardFactory.CreateBoard (board.state.CloneToNonVisual ());
			int angle = z == 0 ? 90 : -90;
			RotationType direction = z == 0 ? RotationType.CounterClockwise : RotationType.Clockwise;

			for (int i = 0; i < 3; i++) {
			Vector3 rotation = wBoard.state.gravity.v3;
				// Rotates the gravity vector about the z axis, e.g. (0,-1,0) by 90 degrees gives
				// (1,0,0), then normalizes it for the Int3 conversion.
				rotation = Quaternion.Euler (0, 0, angle) * rotation;


	
				Vector3 norm =  rotation.normalized;
				wBoard.state.SetGravity(new Int3(norm));
				int initialSteps = wBoard.state.goal.stepsMoved;
				int lastCellId = wBoard.state.lastCellId;



				// Each attempt passes its own serial so the board's Iterate restarts its phases,
				// as BoardPop does when the serial changes.
				while (wBoard.Iterate (ser + (z * 10) + i)) {
					iterationCount++;
					if (iterationCount % iterationsPerFrame == 0) {
						yield return wait;
						if (ser != serial) {
							yield break;
						}
					}
				


					// A change in stepsMoved or lastCellId while settling means the swipe already
					// leads to progress or new pieces, so the search stops at the first such
					// direction.
					if (initialSteps != wBoard.state.goal.stepsMoved) {
						if (onSwipeHint != null) {
							onSwipeHint (direction);
						}
						FoundMatch ();
						yield break;
					}

					if (lastCellId != wBoard.state.lastCellId) {
						if (onSwipeHint != null) {
							onSwipeHint (direction);
						}
						FeedAvailable ();
						yield break;
					}
				}

				// After settling, any available move also counts as a found match for that
				// direction.
				if (wBoard.options != null) {
					if (onSwipeHint != null) {
						onSwipeHint (direction);
					}
					FoundMatch ();
					yield break;
				}
			}
		}

		if (Application.isEditor) {
			Debug.LogWarning ("Full Retard!!!");
		}

		yield return StartCoroutine (FindSeed ());
	}

	protected override IEnumerator FindSeed () {

		float ttt = Time.time;
		if (ServerData.debugLog)
		Debug.Log ("Start Reshuffle : " + ttt);

		BoardState state = this.board.state;
		int ser = serial;


		int iterationCount = 0;
		bool optionsAvailable = false;
		options = new Dictionary<Colors, List<Option>> ();

		WaitForEndOfFrame wait = new WaitForEndOfFrame ();

		for (int i = 0; i < state.colors; i++) {

			iterationCount++;
			if (iterationCount % iterationsPerFrame == 0) {
				yield return wait;
			}

			if (ser != serial) 
				yield break;


			BoardState aState = this.board.state.CloneToNonVisual();
			// For each colour, a copy is recoloured by ColorAllOptions and checked for moves;
			// colours that give moves are kept in options.
			ColorAllOptions ((Colors)(byte)i, aState);


			BoardCommandAnyMatches anyMatches = BoardCommandFactory.GetInstance ().CreateAnyMatches ();

			Board aBoard = BoardFactory.CreateBoard (aState);
			aBoard.Execute (anyMatches);

			if (anyMatches.options != null) {
				Debug.LogWarning ("Option Available");
				options [(Colors)(byte)i] = anyMatches.options;
				optionsAvailable = true;
			} else {
				continue;
			}

		}
		// If no colour gives moves, onCheck gets no command.
		if (!optionsAvailable) {
			if (Application.isEditor) {
				Debug.LogWarning ("Board is MF DEAD!");
			}
			if (onCheck != null) {
				onCheck (false, null);
			}
			yield break;
		}

		// Unseeded, so the seeds tried differ between runs.
		System.Random random = new System.Random ();
		int bestSeed = 0;
		float bestScore = float.MinValue;
		int worstSeed = 0;
		float worstScore = float.MaxValue;
		FeedMode feedMode = BoardFeeder.GetInstance ().GetFeedMode (state);
		int goodSeeds = 0;
		// Boards without moves are skipped without yielding or scoring; the loop ends after
		// enoughSeeds boards with moves or findSeedIterations tries.
		for (int i = 0; i < findSeedIterations; i++) {
			BoardState newState = state.CloneToNonVisual ();
			int seed = random.Next ();
			BoardCommandRandomize command = GetCommand (seed);
			Board board = BoardFactory.CreateBoard (newState);
			board.Execute (command);
			BoardCommandAnyMatches anyMatches = BoardCommandFactory.GetInstance ().CreateAnyMatches ();
			board.Execute (anyMatches);
			if (anyMatches.options == null) {
				continue;
			} else {
				goodSeeds++;
			}
			BoardStateScore bss = new BoardStateScore (board.state, anyMatches.options, feedMode);
			if (bss.score > bestScore) {
				bestScore = bss.score;
				bestSeed = seed;

			}
			if (bss.score < worstScore) {
				worstScore = bss.score;
				worstSeed = seed;
			}

			iterationCount++;
			if (iterationCount % iterationsPerFrame == 0) {
				yield return wait;
			}

			if (ser != serial) {
				yield break;
			}

			if (goodSeeds >= enoughSeeds)
				break;

		}
		Debug.LogWarning(feedMode);
		selectedSeed = 0;
		// Good and Random modes take the best score, Bad the worst; any other mode leaves
		// selectedSeed at 0.
		switch (feedMode) {
		case FeedMode.GoodNoRemovals:
		case FeedMode.GoodWithRemovals:
		case FeedMode.Random:
			selectedSeed = bestSeed;
			break;
		case FeedMode.Bad:
			selectedSeed = worstSeed;
			break;
		}



		if (ServerData.debugLog)
		Debug.Log ("End Reshuffle : " + (Time.time-ttt));
		// A selected seed of 0 is treated as none found and replaced by a random seed.
		if (selectedSeed == 0) {
			if (Application.isEditor) {
				Debug.LogWarning ("No Options After Reshuffle!!!!");
			}
			selectedSeed = random.Next ();
		}
		if (onCheck != null) {
			onCheck (false, GetCommand (selectedSeed));
		}
	}


	#endregion
}
