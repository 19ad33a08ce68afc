/*
 * Shows a hint for the pop board as a coroutine, either a move marker or a swipe suggesting a
 * gravity change. DoShowHint takes a new serial on each run and quits at its checkpoints once a
 * newer run has taken another, so only the latest request ends in a hint. With SmartDuck logic it
 * evaluates the current gravity and its three rotations on background threads, one at a time, and
 * shows the first one that beats the recorded goal progress; otherwise it falls back to a random
 * or the largest known option, or a swipe when feeds exist. ShowHint replays the move on a cloned
 * board before placing markers.
 */
using System.Collections;
using UnityEngine;
using System.Threading;
using System.Linq;
using System.Collections.Generic;



public class HintManagerPop : HintManager {


	#region implemented abstract members of HintManager


	protected override IEnumerator DoShowHint (float delay)
	{

		// During a tutorial no hint is shown and the step counters restart.
		if (Game.instance.tutorializer.tutorialActive) {
			stepsSinceProgress = 0;
			stepsSinceLastRotation = 0;
			stepsSinceLastHintDisplayed = 0;
			yield break;
		}		

		HideHint ();
		int ser = ++serial;

		yield return StartCoroutine (CheckProgress (0.0f));

		// After two ignored quick hints the rotation counter resets, which stops quick hints until
		// enough steps pass again.
		if (quickHintIgnores >= 2) {
			stepsSinceLastRotation = 0;
			quickHintIgnores = 0;
		}

		lastProgress = Game.instance.board.state.goal.progress;
		lastGravity = Game.instance.board.state.gravity;

		didWait = false;
		// A quick hint skips the initial delay; otherwise the delay is waited here and didWait
		// keeps later branches from waiting again.
		if (!ShouldShowQuickHint ()) {
			yield return new WaitForSeconds (delay);
			didWait = true;
		}
		if (ser != serial)
			yield break;



		if (hintLogic == HintManager.HintLogic.SmartDuck) {

			Int3 gravityNow = board.state.gravity;
			Int3[] gravitiesDrop = new Int3[] {
				gravityNow,
				gravityNow.RotateClockwise (),
				gravityNow.RotateCounterClockwise (),
				gravityNow.RotateClockwise ().RotateClockwise ()
			};



			// On early levels with a quick hint due, the two quarter rotations are tried before
			// the current gravity.
			if (ShouldShowQuickHint () && Game.instance.level <= HintManager.MAX_QUICK_SWIPE_HINT && quickHintIgnores <= 1) {
				gravitiesDrop = new Int3[] {
					gravityNow.RotateClockwise (),
					gravityNow.RotateCounterClockwise (),
					gravityNow,
					gravityNow.RotateClockwise ().RotateClockwise ()
				};
			}



			for (int i = 0; i < gravitiesDrop.Length; i++) {
				Evaluate evalThread = new Evaluate ();
				// Each evaluation gets its own non-visual copy with the trial gravity, so the live
				// state keeps its gravity.
				evalThread.originalState = Game.instance.board.state.CloneToNonVisual ();
				evalThread.originalState.SetGravity (gravitiesDrop [i]);

				// Each trial passes ser + i, so the four evaluations carry distinct serials.
				evalThread.ser = ser + i;
				Thread solverThread = new Thread (evalThread.EvaluateHintsAction);
				solverThread.Start ();
				// Polls once per frame until the worker sets ready, so the main thread is not
				// blocked while waiting.
				while (!solverThread.IsAlive && !evalThread.ready) {
					yield return true;
				}
				while (!evalThread.ready) {
					yield return true;
				}

				if (ser != serial) {
					if (ServerData.debugLog)
					Debug.LogWarning ("Break " + ser + "  " + serial);
					yield break;
				}
				// Progress above the value recorded before the search means this gravity leads
				// somewhere; a move is shown only for the current gravity with options present,
				// else a swipe toward that gravity.
				if (evalThread.bestProgress > lastProgress) {
					if (options != null  && gravityNow == gravitiesDrop[i]) {

						if (!didWait && !ShouldShowQuickHint ()) {
							yield return new WaitForSeconds (delay);
							didWait = true;
							if (ser != serial) {
								yield break;
							}
						}



						ShowHint (evalThread.bestOption, MatchHint.HintType.Hint);
					} else {
						if (!didWait && !ShouldShowQuickHint ()) {
							yield return new WaitForSeconds (delay);
							didWait = true;
							if (ser != serial) {
								yield break;
							}
						}

						ShowSwipe (gravityNow, gravitiesDrop[i], false);
					}
					yield break;
				}
				yield return true;
				if (ser != serial)
					yield break;
			}
		}

		if (!didWait) {
			yield return new WaitForSeconds (delay);
			if (ServerData.debugLog)
			Debug.LogWarning ("After Wait");
			didWait = true;
			if (ser != serial) {
				yield break;
			}
		}

		// A fresh serial here lets a later request stop the option loop below.
		int serial2 = ++serial;

		if (hintLogic == HintManager.HintLogic.SmartDuck) {
			if (options != null) {
				// SmartDuck without a winning gravity shows a random known option.
				int randomOption = UnityEngine.Random.Range (0, options.Count);
				ShowHint (options [randomOption], MatchHint.HintType.Hint);
			}
		} else {
			if (ServerData.debugLog)
				Debug.LogWarning ("Smail Hint");
			int bestOption = -1;
			int score = -1;

			if (options != null) {

				for (int i = 0; i < options.Count; ++i) {
					// Each option is re-scored by TestOptionBestMatch and the highest
					// resultMatchCount wins, yielding a frame per option.
					options [i] = TestOptionBestMatch (options [i]);
					if (score < options [i].resultMatchCount) {
						score = options [i].resultMatchCount;
						bestOption = i;
					}
					yield return true;
					if (serial2 != serial) {

						yield break;
					}
				}
			}
			// No move, or a best move of exactly three pieces, gives way to a swipe hint when the
			// board has feeds.
			if (options == null || bestOption == -1 || options [bestOption].resultMatchCount == 3) {
				if (Game.instance.board.HasFeeds ()) {
					if (ServerData.debugLog)
						Debug.LogWarning ("Swipe Hint");
					bool showSwipeHint = true;

					if (showSwipeHint) {
						ShowSwipe (GetRotationDirection (), false);

						yield break;
					}
				}
			}

			if (score > -1) {
				Debug.LogWarning ("Good Score " + score);

				ShowHint (options [bestOption], MatchHint.HintType.Hint);
			} else {
				Debug.LogWarning ("No Good Score");
			}
		}
	}



	#endregion
	/// <summary>
	/// Quick hints apply only up to level 15 and need more steps since the last rotation as levels
	/// rise: 6 up to level 5, 10 up to level 10, 13 up to level 15. E.g. level 8 with 9 steps gives
	/// false.
	/// </summary>
	protected virtual bool ShouldShowQuickHint () {
		bool showQuickHint = false;
		if (Game.instance.level <= 5) {
			if (stepsSinceLastRotation >= 6) {
				showQuickHint = true;
			}
		} else if (Game.instance.level <= 10) {
			if (stepsSinceLastRotation >= 10) {
				showQuickHint = true;
			}
		} else if (Game.instance.level <= 15) {
			if (stepsSinceLastRotation >= 13) {
				showQuickHint = true;
			}
		}
		return showQuickHint;
	}
	#region implemented abstract members of HintManager

	public override bool ShowHint (Option option, MatchHint.HintType hintType)
	{
		if (matchHint != null) {
			matchHint.Hide ();
		}
		quickHintIgnores = 0;

		// The move is simulated on a board built from a copy, so the live board is not changed.
		BoardState state = Game.instance.board.state.CloneToNonVisual ();

		Int3[] markerPositions;
		Board board = BoardFactory.CreateBoard (state.Clone ());
		IBoardCommand command;
		if (option.matchType == Option.MatchType.Mix) {
			command = BoardCommandFactory.GetInstance ().CreateMix (option.index, option.otherIndex, 0.0f);
		} else {
			command = BoardCommandFactory.GetInstance ().CreatePop (option.index);
		}
		bool success = board.Execute (command);
		if (!success) {
			Debug.LogWarning ("Hint Bad " + option.ToString ());
			return false;
		}

		Cell a = state.GetCell (option.index);
		if (option.matchType == Option.MatchType.Pop) {
			// For pops the command runs a second time on the same simulated board and must succeed
			// again.
			bool answ = command.commandType == BoardCommandType.Pop && board.Execute (command);
			if (!answ) {
				Debug.LogWarning ("Pop Bad");
				return false;
			}
		} else {
			Cell b = state.GetCell (option.otherIndex);
			if (!a.CanMix (b)) {
				Debug.LogWarning ("Mix Bad");
				return false;
			}
		}

		// Pop markers cover the whole group FindGroup finds around the cell in the unsimulated
		// copy; mix markers are just the two cells.
		if (option.matchType == Option.MatchType.Pop) {
			List<int> positions = new List<int> ();
			Int3 pos = state.IndexToPosition (option.index);
			state.FindGroup (a, pos.x, pos.y, pos.z, positions, null);
			markerPositions = new Int3[positions.Count];
			for (int k = 0; k < positions.Count; k++) {
				markerPositions [k] = board.state.IndexToPosition (positions [k]);
			}
		} else {
			markerPositions = new Int3[2];
			markerPositions [0] = board.state.IndexToPosition (option.index);
			markerPositions [1] = board.state.IndexToPosition (option.otherIndex);
		}
		matchHint = gameObject.AddComponent<MatchHint> ();
		matchHint.option = option;
		matchHint.hintType = hintType;
		matchHint.positions = markerPositions;
		AudioManager.instance.Play (SoundEvent.HintShow, 1f);
		// Only a hint shown after the delay resets the steps-since-hint counter.
		if (didWait)
			stepsSinceLastHintDisplayed = 0;
		return true;
	}
	#endregion
}
