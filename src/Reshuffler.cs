/*
 * Decides whether the board still has a move and, if it does not, picks a reshuffle seed.
 * CheckBoard clones the board and starts DoCheck, which simulates gravity turned three times in
 * each direction and reports the board alive at the first change. Failing that, FindSeed recolors
 * copies of the board one color at a time to confirm a reshuffle can help, then scores random
 * seeds. Results go out through onCheck and onSwipeHint. Both coroutines share the serial counter:
 * each new check bumps it, and a coroutine that sees a different value stops.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Reshuffler : MonoBehaviour {
    static public Reshuffler instance;

    /// <summary>
    /// The seed last reported; 0 means no seed has been chosen.
    /// </summary>
    protected int selectedSeed = 0;

    /// <summary>
    /// Response Action taking the following parameters:
    /// *isAlive - if the board is alive or not
    /// * command - if the board is dead, the command that reshuffles it
    /// </summary>
    public System.Action<bool, BoardCommandRandomize> onCheck;
	public System.Action<RotationType> onSwipeHint;

    protected Board board;
    protected int serial = 0;
    /// <summary>
    /// Options per color, filled by FindSeed. GetCommand passes this same dictionary into every
    /// randomize command, so FindSeed must fill it first.
    /// </summary>
    protected Dictionary<Colors, List<Option>> options;
	/// <summary>
	/// The coroutines wait one frame after every third counted iteration.
	/// </summary>
	protected int iterationsPerFrame = 3;
	protected int findSeedIterations = 20;
    void Awake() {
        // A second instance logs an error and leaves the first one in place.
        if (instance != null) {
            Debug.LogError("Singleton violation");
            return;
        }
        
        instance = this;
    }

    public virtual void CheckBoard(Board board) {
        if (board.isOver) {
            return;
        }
        
        // When the board has feeds, no simulation runs: the board counts as alive and the hint is
        // RotationType.None.
        if (board.HasFeeds()) {
            if (onCheck != null) {
                Debug.Log("Has Feeds");
                onCheck(true, null);

				if (onSwipeHint != null) {
					onSwipeHint(RotationType.None);
				}
            }
            return;
        }

        // The board field is replaced by a non-visual copy, which DoCheck and FindSeed read later.
        this.board = BoardFactory.CreateBoard(board.state.CloneToNonVisual());

        StartCoroutine(DoCheck());
    }

    public void SetResponse(System.Action<bool, BoardCommandRandomize> responseAction) {
        onCheck = responseAction;
    }

    protected virtual IEnumerator DoCheck() {
        if (board.isOver) {
            yield break;
        }

        // Bumping the serial and then waiting one frame lets a newer CheckBoard call cancel this
        // run.
        int ser = ++serial;
        yield return true;

        if (ser != serial) {
            yield break;
        }

        int iterationCount = 0;
        WaitForEndOfFrame wait = new UnityEngine.WaitForEndOfFrame();
        // Pass 0 turns gravity by +90 degrees and pass 1 by -90, three times in a row on one
        // working board per pass. This tries the three other orientations in both turn orders.
        // Each rotated vector is normalized and converted to an Int3.
        for (int j = 0; j < 2; j++) {
            Board wBoard = BoardFactory.CreateBoard(board.state.CloneToNonVisual());
            int angle = j == 0 ? 90 : -90;
			RotationType direction = j == 0 ? RotationType.CounterClockwise : RotationType.Clockwise;
            for (int i = 0; i < 3; i++) {
                Vector3 rotation = wBoard.state.gravity.v3;

                rotation = Quaternion.Euler(0f, 0f, angle) * rotation;
                Vector3 r = rotation.normalized;

                wBoard.state.SetGravity(new Int3(r));
                
                int initialSteps = wBoard.state.goal.stepsMoved;
                int lastCellId = wBoard.state.lastCellId;
                // The seed varies with serial, pass and turn. For example, serial 4, pass 1 and
                // turn 2 give 4 + 10 + 2 = 16.
                while (wBoard.Iterate(ser + j * 10 + i)) {
                    iterationCount++;
                    if (iterationCount % iterationsPerFrame == 0) {
                        yield return wait;
                        if (ser != serial) {
                            yield break;
                        }
                    }

                    // A change in stepsMoved counts as a match, and a change in lastCellId counts
                    // as new pieces arriving. Either one ends the check, with the current turn
                    // direction sent as the hint.
                    if (initialSteps != wBoard.state.goal.stepsMoved) {
						if (onSwipeHint != null) {
							onSwipeHint(direction);
						}

                        FoundMatch();
                        yield break;
                    }

                    if (lastCellId != wBoard.state.lastCellId) {
						if (onSwipeHint != null) {
							onSwipeHint(direction);
						}

                        FeedAvailable();
                        yield break;
                    }
                }

                // After iteration stops, non-null options on the working board also mean a move
                // exists.
                if (wBoard.options != null) {
					if (onSwipeHint != null) {
						onSwipeHint(direction);
					}

                    FoundMatch();
                    yield break;
                }
            }
        }
            
        if (Application.isEditor) {
            Debug.LogWarning("Full Retard!!!");
        }

        yield return StartCoroutine(FindSeed());
    }

    protected void FeedAvailable() {
        if (onCheck != null) {
            onCheck(true, null);
        }
    }

    protected void FoundMatch() {
        if (onCheck != null) {
            onCheck(true, null);
        }
    }

    /// <summary>
    /// Builds the reshuffle command for a seed; the command carries the shared per-color options
    /// dictionary.
    /// </summary>
    protected BoardCommandRandomize GetCommand(int seed) {
        BoardCommandRandomize command = BoardCommandFactory.GetInstance().CreateRandomize(seed);
        command.randomizeAll = true;
        command.ignoreSpecials = true;
        command.useOnboardPieces = true;

        command.options = options;
        return command;
    }

    protected virtual IEnumerator FindSeed() {
        BoardState state = board.state;

        int ser = serial;
        int iterationCount = 0;
        bool optionsAvailable = false;

        options = new Dictionary<Colors, List<Option>>();

        var wait = new UnityEngine.WaitForEndOfFrame();
        // Tries each color index in turn, painting every randomizable, uncaged cell that color on
        // a fresh clone. The first color whose any-matches scan gives options is stored and the
        // search stops. If no color does, the board is reported dead with no command.
        for (int i = 0; i < state.colors; i++) {
            iterationCount++;
            if (iterationCount % iterationsPerFrame == 0) {
                yield return wait;
            }

            if (ser != serial) {
                yield break;
            }

            BoardState aState = board.state.CloneToNonVisual();
            ColorAllOptions((Colors)i, aState);
            BoardCommandAnyMatches anyMatches = BoardCommandFactory.GetInstance().CreateAnyMatches();            
            Board aBoard = BoardFactory.CreateBoard(aState);
            aBoard.Execute(anyMatches);
            if (anyMatches.options == null) {
                continue;
            }

            options[(Colors)i] = anyMatches.options; 
            optionsAvailable = true;
            break;
        }

        if (!optionsAvailable) {
            if (Application.isEditor) {
                Debug.LogWarning("Board is MF DEAD!");
            }
            if (onCheck != null) {
                onCheck(false, null);
            }
            yield break;
        }

        System.Random random = new System.Random();
        int bestSeed = 0;
        float bestScore = float.MinValue;
        int worstSeed = 0;
        float worstScore = float.MaxValue;
        FeedMode feedMode = BoardFeeder.GetInstance().GetFeedMode(state);

        // Each trial clone is randomized with a new seed and then scanned. Trials with no options
        // are skipped and do not count toward the frame yield.
        for (int i = 0; i < findSeedIterations; i++) {
            BoardState newState = state.CloneToNonVisual();
            int seed = random.Next();
            BoardCommandRandomize command = GetCommand(seed);
            Board board = BoardFactory.CreateBoard(newState);
            board.Execute(command);

            BoardCommandAnyMatches anyMatches = BoardCommandFactory.GetInstance().CreateAnyMatches();
            board.Execute(anyMatches);
            if (anyMatches.options == null) {
                continue;
            }

            BoardStateScore bss = new BoardStateScore(board.state, anyMatches.options, feedMode);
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
        }

        // Good feed modes take the highest-scoring seed and Bad takes the lowest. Any other mode,
        // or no trial with options, leaves 0, which is then replaced by a random seed.
        selectedSeed = 0;
        switch (feedMode) {
            case FeedMode.GoodNoRemovals:
            case FeedMode.GoodWithRemovals:
            selectedSeed = bestSeed;
            break;
            case FeedMode.Bad:
            selectedSeed = worstSeed;
            break;
        }

        if (selectedSeed == 0) {
            if (Application.isEditor) {
                Debug.LogWarning("No Options After Reshuffle!!!!");
            }
            selectedSeed = random.Next();
        }

        if (onCheck != null) {
            onCheck(false, GetCommand(selectedSeed));
        }
    }

    /// <summary>
    /// Sets every non-empty, uncaged cell on all layers whose ShouldRandomize is true to one color,
    /// writing each cell back with SetCell.
    /// </summary>
    protected void ColorAllOptions(Colors color, BoardState state) {
        for (int y = 0; y < state.height; y++) {
            for (int x = 0; x < state.width; x++) {
                for (int z = 0; z < state.depth; z++) {
                    if (state.IsEmpty(x, y, z)) {
                        continue;
                    }

                    if (state.IsCaged(x, y)) {
                        continue;
                    }

                    Cell cell = state.GetCell(x, y, z);
                    if (!cell.ShouldRandomize()) {
                        continue;
                    }

                    cell.color = color;
                    state.SetCell(x, y, z, cell);
                }
            }
        }
    }
}
