/*
 * Schedules, picks and shows move hints and rotation (swipe) hints for the current board. Game
 * events start the DoShowHint coroutine when the player can move, and player actions, booster mode
 * and game over call HideHint. The shared serial counter ties these together: HideHint and every
 * DoShowHint run increment it, and a running coroutine stops once serial no longer equals the
 * value it captured. DoShowHint first updates the step counters through CheckProgress, then may
 * wait, then either evaluates rotated boards on worker threads (SmartDuck) or scores the board's
 * options itself. It ends in ShowHint, which validates the option on cloned boards and attaches a
 * MatchHint, or in a ShowSwipe call.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;
using Random = UnityEngine.Random;

public class HintManager : MonoBehaviour
{
    /// <summary>
    /// Assigned in Awake; a second instance logs an error but still replaces the reference.
    /// </summary>
    public static HintManager instance;
    /// <summary>
    /// Invoked by both ShowSwipe overloads before the HUD swipe hint appears; HideSwipe invokes
    /// onHideSwipeHint.
    /// </summary>
    public Action onShowSwipeHint;
    public Action onHideSwipeHint;

    /// <summary>
    /// SmartDuck tries rotated gravities before normal hints, RandomLogic picks any option, and
    /// every other value scores options with TestOptionBestMatch.
    /// </summary>
    public enum HintLogic
    {
        RandomLogic,
        BestMatch,
        SmartDuck,
    }

    public HintLogic hintLogic;
    /// <summary>
    /// Generation counter; a coroutine that captured an older value abandons its hint.
    /// </summary>
    protected volatile int serial;
    /// <summary>
    /// Steps spent since goal progress last rose, accumulated by CheckProgress.
    /// </summary>
    public int stepsSinceProgress;
    /// <summary>
    /// Steps since gravity last changed; ShouldShowQuickHint compares it with per-level thresholds.
    /// </summary>
    public int stepsSinceLastRotation;
    public int stepsSinceLastHintDisplayed;
    /// <summary>
    /// Progress and gravity snapshots taken in DoShowHint; the next CheckProgress compares against
    /// them.
    /// </summary>
    public float lastProgress;
    public Int3 lastGravity;
    /// <summary>
    /// Counts rotation swipes suggested by ShowSwipe(from, to); ShowHint and any gravity change
    /// reset it, and reaching 2 makes DoShowHint reset stepsSinceLastRotation.
    /// </summary>
    protected int quickHintIgnores;
    /// <summary>
    /// stepsLeft at the previous CheckProgress; -1 until the first check.
    /// </summary>
    public int lastStep = -1;
    protected static readonly int MAX_QUICK_SWIPE_HINT = 15;
    /// <summary>
    /// Delay before a hint: 3 seconds up to level 15, 5 seconds after.
    /// </summary>
    protected float timeBeforeHint
    {
        get
        {
            if (Game.instance.level <= MAX_QUICK_SWIPE_HINT)
            {
                return 3f;
            }
            
            return 5f;
        }
    }
        

    private void Awake()
    {
        if (ReferenceEquals(instance, null) == false)
        {
            Debug.LogError("Singleton Violation HintManager");
        }

        instance = this;
    }

    /// <summary>
    /// onBoosterMode hides hints the same way a player action does, and onCancelledBooster
    /// schedules a new one as if a move had just finished.
    /// </summary>
    private void Start()
    {
        Game.instance.onStep += OnStep;
        Game.instance.readyForNextMove += ReadyForNext;
        Game.instance.onAnyAction += OnAnyAction;
        Game.instance.onRotateBoard += OnRotateBoard;
        Game.instance.onBoosterMode += OnAnyAction;
        Game.instance.onCancelledBooster += ReadyForNext;
        Game.instance.onOver += OnOver;
        Reshuffler.instance.onSwipeHint += OnSwipeHint;
    }

    private void OnStep(int step)
    {
    }

    /// <summary>
    /// Live list owned by the board; it can be null, which every use checks.
    /// </summary>
    protected List<Option> options
    {
        get { return Game.instance.board.options; }
    }

    protected Board board
    {
        get { return Game.instance.board; }
    }

    private void ReadyForNext()
    {
        if (board.isOver)
        {
            return;
        }

        StartCoroutine(DoShowHint(timeBeforeHint));
    }


    /// <summary>
    /// Starts the same delayed DoShowHint as ReadyForNext unless the board is over; the hint chosen
    /// still depends on hintLogic.
    /// </summary>
    public void ShowRandomHint()
    {
        if (board.isOver)
        {
            return;
        }

        StartCoroutine(DoShowHint(timeBeforeHint));
    }

    /// <summary>
    /// HideHint bumps serial, so this also cancels any hint still waiting or evaluating.
    /// </summary>
    private void OnAnyAction()
    {
        HideHint();
    }

    /// <summary>
    /// True once the delay has elapsed in the current DoShowHint run, so later branches don't wait
    /// twice; ShowHint and ShowSwipe reset stepsSinceLastHintDisplayed only when it is set.
    /// </summary>
    protected volatile bool didWait;

    /// <summary>
    /// Adds the steps used since the last check to the counters. Example: lastStep 20, stepsLeft
    /// now 18, progress and gravity unchanged gives +2 to stepsSinceProgress,
    /// stepsSinceLastRotation and stepsSinceLastHintDisplayed, then lastStep becomes 18.
    /// </summary>
    protected IEnumerator CheckProgress(float delay)
    {
        yield return new WaitForSeconds(delay);

        bool stepMove = lastStep != Game.instance.board.state.goal.stepsLeft;

        var currentProgress = Game.instance.board.state.goal.progress;
        if (currentProgress > lastProgress)
        {
            stepsSinceProgress = 0;
        }
        else
        {
            if (stepMove)
            {
                // Max(0, …) keeps the counters from dropping when stepsLeft grew, as on the first
                // check where lastStep is -1 and lastStep - stepsLeft is negative.
                stepsSinceProgress +=
                    Mathf.Max(0, lastStep - Game.instance.board.state.goal.stepsLeft);
                lastProgress = Game.instance.board.state.goal.progress;
            }
        }

        var currentGravity = Game.instance.board.state.gravity;
        // A gravity change means the player rotated, so the rotation counter and the ignored-swipe
        // count both start again.
        if (currentGravity == lastGravity)
        {
            if (stepMove)
            {
                stepsSinceLastRotation +=
                    Mathf.Max(0, lastStep - Game.instance.board.state.goal.stepsLeft);
            }
        }
        else
        {
            stepsSinceLastRotation = 0;
            quickHintIgnores = 0;
        }

        if (stepMove)
        {
            stepsSinceLastHintDisplayed +=
                Mathf.Max(0, lastStep - Game.instance.board.state.goal.stepsLeft);
        }

        lastStep = Game.instance.board.state.goal.stepsLeft;
    }

    private void OnRotateBoard()
    {
        stepsSinceLastRotation = 0;
    }

    /// <summary>
    /// Rotation is suggested early only on levels 1 to 15: after 3 steps without rotating on levels
    /// up to 5, 4 steps up to 10, 5 steps up to 15. Example: level 8 with 4 steps gives true; level
    /// 16 always gives false.
    /// </summary>
    protected virtual bool ShouldShowQuickHint()
    {
        var shouldShowQuickSwipeHint = false;
        if (Game.instance.level <= 5)
        {
            if (stepsSinceLastRotation >= 3)
            {
                shouldShowQuickSwipeHint = true;
            }
        }
        else if (Game.instance.level <= 10)
        {
            if (stepsSinceLastRotation >= 4)
            {
                shouldShowQuickSwipeHint = true;
            }
        }
        else if (Game.instance.level <= 15)
        {
            if (stepsSinceLastRotation >= 5)
            {
                shouldShowQuickSwipeHint = true;
            }
        }

        return shouldShowQuickSwipeHint;
    }

    protected virtual IEnumerator DoShowHint(float delay)
    {
        // During a tutorial, counters are cleared and no hint is shown.
        if (Game.instance.tutorializer.tutorialActive)
        {
            stepsSinceProgress = 0;
            stepsSinceLastRotation = 0;
            stepsSinceLastHintDisplayed = 0;
            yield break;
        }

        // HideHint already bumps serial; the extra increment gives this run its own generation in
        // ser.
        HideHint();
        int ser = ++serial;
        yield return StartCoroutine(CheckProgress(0f));
        // After two swipe suggestions that didn't lead to a match hint or rotation, the rotation
        // counter resets so quick swipe hints stop for a while.
        if (quickHintIgnores >= 2)
        {
            stepsSinceLastRotation = 0;
            quickHintIgnores = 0;
        }
        lastProgress = Game.instance.board.state.goal.progress;
        lastGravity = Game.instance.board.state.gravity;

        didWait = false;
        // A due quick hint skips the first delay so the swipe can appear at once.
        if (!ShouldShowQuickHint())
        {
            yield return new WaitForSeconds(delay);
            didWait = true;
        }


        if (ser != serial)
        {
            yield break;
        }


        if (hintLogic == HintLogic.SmartDuck)
        {
            var gravity = board.state.gravity;
            // Current gravity first, then clockwise, counter-clockwise and the half turn; the
            // first one whose evaluation beats lastProgress wins.
            var gravities = new[]
            {
                gravity,
                gravity.RotateClockwise(),
                gravity.RotateCounterClockwise(),
                gravity.RotateClockwise().RotateClockwise(),
            };

            // When a quick hint is due, both quarter turns move ahead of the current gravity, so a
            // swipe is offered before a normal move.
            if (ShouldShowQuickHint() && Game.instance.level <= MAX_QUICK_SWIPE_HINT && quickHintIgnores <= 1)
            {
                gravities = new[]
                {
                    gravity.RotateClockwise(),
                    gravity.RotateCounterClockwise(),
                    gravity,
                    gravity.RotateClockwise().RotateClockwise(),
                };
            }

            for (int i = 0; i < gravities.Length; i++)
            {
                var evaluate = new Evaluate();


                // Each evaluation works on a non-visual clone with the candidate gravity, so the
                // worker thread never touches the live board.
                var originalBoard = Game.instance.board.state.CloneToNonVisual();
                originalBoard.SetGravity(gravities[i]);
                evaluate.originalState = originalBoard;

                evaluate.ser = ser + i;
                var solverThread = new Thread(evaluate.EvaluateHintsAction);
                solverThread.Start();
                // Waits one frame at a time until the thread reports ready, keeping the main
                // thread free.
                while (!solverThread.IsAlive && !evaluate.ready)
                {
                    yield return true;
                }

                while (!evaluate.ready)
                {
                    yield return true;
                }

                // A newer hint request or any action during evaluation discards this result.
                if (ser != serial)
                {
                    if (ServerData.debugLog)
                    {
                        Debug.LogWarning("Break " + ser + "  " + serial);
                    }

                    yield break;
                }

                if (evaluate.bestProgress > lastProgress)
                {
                    // A gain at the current gravity becomes a move hint; a gain only at another
                    // gravity becomes a swipe from the current gravity to that one.
                    if (options != null && gravity == gravities[i])
                    {
                        // If the initial delay was skipped, a quick hint still due on levels up to
                        // 15 shows now; otherwise the delay is taken here and serial checked
                        // again.
                        if (didWait == false)
                        {
                            if (Game.instance.level <= 15)
                            {
                                if (ShouldShowQuickHint())
                                {
                                }
                                else
                                {
                                    yield return new WaitForSeconds(delay);
                                    didWait = true;
                                    if (ser != serial)
                                    {
                                        yield break;
                                    }
                                }
                            }
                            else
                            {
                                yield return new WaitForSeconds(delay);
                                didWait = true;
                                if (ser != serial)
                                {
                                    yield break;
                                }
                            }
                        }

                        ShowHint(evaluate.bestOption, MatchHint.HintType.Hint);
                    }
                    else
                    {
                        if (didWait == false)
                        {
                            if (Game.instance.level <= 15)
                            {
                                if (ShouldShowQuickHint())
                                {
                                }
                                else
                                {
                                    yield return new WaitForSeconds(delay);
                                    didWait = true;
                                    if (ser != serial)
                                    {
                                        yield break;
                                    }
                                }
                            }
                            else
                            {
                                yield return new WaitForSeconds(delay);
                                didWait = true;
                                if (ser != serial)
                                {
                                    yield break;
                                }
                            }
                        }

                        ShowSwipe(gravity, gravities[i]);
                    }

                    // Only the first gravity with a gain produces a hint.
                    yield break;
                }

                // Yields a frame between evaluations so a superseding action is noticed before the
                // next thread starts.
                yield return true;

                if (ser != serial)
                {
                    yield break;
                }
            }
        }


        // Reached when SmartDuck found no gain, or for the other logic modes.
        if (ServerData.debugLog)
        {
            Debug.LogWarning("Other Hints");
        }

        if (didWait == false)
        {
            yield return new WaitForSeconds(delay);
            if (ServerData.debugLog)
            {
                Debug.LogWarning("After Wait");
            }

            didWait = true;
            if (ser != serial)
            {
                yield break;
            }
        }

        // Takes a new generation, so hide calls made during the earlier waits no longer matter
        // here, while later ones still cancel.
        ser = ++serial;
        if (hintLogic == HintLogic.RandomLogic)
        {
            if (options != null)
            {
                var randomOption = Random.Range(0, options.Count);
                ShowHint(options[randomOption], MatchHint.HintType.Hint);
            }
        }
        else
        {
            if (ServerData.debugLog)
            {
                Debug.LogWarning("Smail Hint");
            }

            // Scores each option, writes the scored option back into the list and keeps the first
            // highest score; a frame is yielded per option so long lists don't stall a frame.
            int bestOption = -1;
            int score = -1;
            if (options != null)
            {
                for (var i = 0; i < options.Count; i++)
                {
                    options[i] = TestOptionBestMatch(options[i]);
                    if (score < options[i].resultMatchCount)
                    {
                        score = options[i].resultMatchCount;
                        bestOption = i;
                    }

                    yield return true;
                    if (ser != serial)
                    {
                        yield break;
                    }
                }
            }

            // With no usable option, or when the best only clears 3 pieces, a board with feeds
            // gets a rotation hint toward a feed instead.
            if (options == null || bestOption == -1 || options[bestOption].resultMatchCount == 3)
            {
                if (Game.instance.board.HasFeeds())
                {
                    if (ServerData.debugLog)
                    {
                        Debug.LogWarning("Swipe Hint");
                    }

                    var showSwipeHint = true;
                    if (showSwipeHint)
                    {
                        ShowSwipe(GetRotationDirection());
                        yield break;
                    }
                }
            }
            // score stays -1 when every option scored -1, because the strict comparison never
            // picks one, so no hint is shown.
            if (score > -1)
            {
                Debug.LogWarning("Good Score " + score);
                ShowHint(options[bestOption], MatchHint.HintType.Hint);
            }
            else
            {
                Debug.LogWarning("No Good Score");
            }
        }
    }

    /// <summary>
    /// Current move hint component; it is hidden before a new one is added and in HideHint.
    /// </summary>
    protected MatchHint matchHint;

    /// <summary>
    /// Replays the option on a board built from a second clone to check it is still playable, then
    /// works out the cells to highlight on the first clone and adds a MatchHint with them. Returns
    /// false, with a warning, when the option no longer works.
    /// </summary>
    public virtual bool ShowHint(Option option, MatchHint.HintType hintType)
    {
        if (ReferenceEquals(matchHint, null) == false)
        {
            matchHint.Hide();
        }

        quickHintIgnores = 0;
        // Executing commands on room leaves originalBoard unchanged, so the cell lookups below
        // still see the position before the move.
        var originalBoard = Game.instance.board.state.CloneToNonVisual();

        Int3[] positions;
        var room = BoardFactory.CreateBoard(originalBoard.Clone());

        IBoardCommand command;
        if (option.matchType == Option.MatchType.Mix)
        {
            command = BoardCommandFactory.GetInstance()
                .CreateMix(option.index, option.otherIndex, 0);
        }
        else if (option.matchType == Option.MatchType.Switch)
        {
            command = BoardCommandFactory.GetInstance()
                .CreateSwitch(option.index, option.otherIndex, 0);
        }
        else
        {
            command = BoardCommandFactory.GetInstance()
                .CreatePop(option.index);
        }

        var success = room.Execute(command);
        if (success == false)
        {
            Debug.LogWarning("Hint Bad " + option);
            return false;
        }

        // A switch counts only if a match follows the swap.
        if (option.matchType == Option.MatchType.Switch)
        {
            var success2 = command.commandType == BoardCommandType.Switch &&
                           room.Execute(BoardCommandFactory.GetInstance().CreateMatch());
            if (success2)
            {
            }
            else
            {
                Debug.LogWarning("Switch Bad");
                return false;
            }
        }
        else if (option.matchType == Option.MatchType.Pop)
        {
            var success2 = command.commandType == BoardCommandType.Pop && room.Execute(command);
            if (success2 == false)
            {
                Debug.LogWarning("Pop Bad");
                return false;
            }
        }
        else
        {
            // A mix counts only when the two cells can mix.
            var firstCell = originalBoard.GetCell(option.index);
            var secondCell = originalBoard.GetCell(option.otherIndex);

            if (firstCell.CanMix(secondCell))
            {
            }
            else
            {
                Debug.LogWarning("Mix Bad");
                return false;
            }
        }

        // The swap is done directly on the clone and the match at option.index gives the cells to
        // highlight, converted to positions through room.state.
        if (option.matchType == Option.MatchType.Switch)
        {
            var cell1 = originalBoard.GetCell(option.index);
            originalBoard.SetCell(option.index, originalBoard.GetCell(option.otherIndex));
            originalBoard.SetCell(option.otherIndex, cell1);
            var matched = originalBoard.GetMatch(option.index);
            positions = new Int3[matched.Count];
            for (int i = 0; i < matched.Count; i++)
            {
                positions[i] = room.state.IndexToPosition(matched[i]);
            }
        }
        else if (option.matchType == Option.MatchType.Pop)
        {
            var cell = originalBoard.GetCell(option.index);
            var group = new List<int>();
            var cellPos = originalBoard.IndexToPosition(option.index);
            originalBoard.FindGroup(cell, cellPos.x, cellPos.y, cellPos.z, group, null);
            positions = new Int3[group.Count];
            for (int i = 0; i < group.Count; i++)
            {
                positions[i] = room.state.IndexToPosition(group[i]);
            }
        }
        else
        {
            // A mix highlights just its two cells.
            positions = new Int3[2];
            positions[0] = room.state.IndexToPosition(option.index);
            positions[1] = room.state.IndexToPosition(option.otherIndex);
        }

        // A new MatchHint is added for every hint shown.
        matchHint = gameObject.AddComponent<MatchHint>();
        matchHint.option = option;
        matchHint.hintType = hintType;
        matchHint.positions = positions;
        AudioManager.instance.Play(SoundEvent.HintShow, 1f);

        // Only hints shown after the full delay reset the counter.
        if (didWait)
        {
            stepsSinceLastHintDisplayed = 0;
        }

        return true;
    }

    /// <summary>
    /// Scores an option by playing it on a cloned board; -1 means invalid. A switch scores its
    /// matched pieces plus 3 per bonus piece, so 4 matched with one bonus gives 7. A mix always
    /// scores 5. A pop scores matched pieces, plus 5 for a special cell, plus 3 per bonus piece.
    /// </summary>
    protected Option TestOptionBestMatch(Option option)
    {
        var originalBoard = Game.instance.board.state.CloneToNonVisual();
        var room = BoardFactory.CreateBoard(originalBoard.Clone());

        IBoardCommand command;
        if (option.matchType == Option.MatchType.Mix)
        {
            command = BoardCommandFactory.GetInstance()
                .CreateMix(option.index, option.otherIndex, 0);
        }
        else if (option.matchType == Option.MatchType.Switch)
        {
            command = BoardCommandFactory.GetInstance()
                .CreateSwitch(option.index, option.otherIndex, 0);
        }
        else
        {
            command = BoardCommandFactory.GetInstance()
                .CreatePop(option.index);
        }

        var success = room.Execute(command);
        if (success == false)
        {
            Debug.LogWarning("Hint Bad");
            option.resultMatchCount = -1;
            return option;
        }

        if (option.matchType == Option.MatchType.Switch)
        {
            var cmdMatch = BoardCommandFactory.GetInstance().CreateMatch();
            var success2 = room.Execute(cmdMatch);
            if (success2)
            {
                option.resultMatchCount = cmdMatch.matchedPieces;
                if (cmdMatch.bonusPieces != null)
                {
                    option.resultMatchCount += cmdMatch.bonusPieces.Count * 3;
                }

                return option;
            }
            else
            {
                Debug.LogWarning("Switch Bad " + room.state.IndexToPosition(option.index)
                                               + "   " + room.state.IndexToPosition(option.otherIndex));
                option.resultMatchCount = -1;
                return option;
            }
        }
        else if (option.matchType == Option.MatchType.Mix)
        {
            var firstCell = originalBoard.GetCell(option.index);
            var secondCell = originalBoard.GetCell(option.otherIndex);

            if (firstCell.CanMix(secondCell))
            {
                option.resultMatchCount = 5;
                return option;
            }
            else
            {
                Debug.LogWarning("Mix Bad");
                option.resultMatchCount = -1;
                return option;
            }
        }
        else
        {
            var cmdPop = BoardCommandFactory.GetInstance().CreatePop(option.index);
            var cell = originalBoard.GetCell(option.index);
            var specialCell = cell.IsSpecial();
            var success2 = room.Execute(cmdPop);
            if (success2)
            {
                option.resultMatchCount = cmdPop.matchedPieces;
                if (specialCell)
                {
                    option.resultMatchCount += 5;
                }

                if (cmdPop.bonusPieces != null)
                {
                    option.resultMatchCount += cmdPop.bonusPieces.Count * 3;
                }

                return option;
            }
            else
            {
                Debug.LogWarning("Pop Bad " + room.state.IndexToPosition(option.index)
                                            + "   " + room.state.IndexToPosition(option.otherIndex));
                option.resultMatchCount = -1;
                return option;
            }
        }
    }

    /// <summary>
    /// Bumping serial cancels any running DoShowHint before the visible hints are removed.
    /// </summary>
    protected void HideHint()
    {
        serial += 1;
        if (ReferenceEquals(matchHint, null) == false)
        {
            matchHint.Hide();
        }

        HideSwipe();
    }

    /// <summary>
    /// Shows a swipe in a given direction; unlike ShowSwipe(from, to), it leaves quickHintIgnores
    /// unchanged.
    /// </summary>
    public void ShowSwipe(RotationType rotationType, bool inTutorial = false)
    {
        if (ReferenceEquals(onShowSwipeHint, null) == false)
        {
            onShowSwipeHint();
        }

        Debug.Log("Show Swipe Hint");
        HUD.instance.ShowSwipeHint(rotationType, inTutorial);

        if (didWait)
        {
            stepsSinceLastHintDisplayed = 0;
        }
    }

    /// <summary>
    /// to equal to from rotated counter-clockwise gives Clockwise, to equal to from rotated
    /// clockwise gives CounterClockwise, and any other pair, such as a half turn, falls back to
    /// Clockwise.
    /// </summary>
    RotationType FromToRotation(Int3 from, Int3 to)
    {
        var result = RotationType.Clockwise;
        
        if (from.RotateCounterClockwise() == to)
        {
            result = RotationType.Clockwise;
        }
        else if (from.RotateClockwise() == to)
        {
            result = RotationType.CounterClockwise;
        }

        return result;
    }
    
    public void ShowSwipe(Int3 from, Int3 to, bool inTutorial = false)
    {
        if (ReferenceEquals(onShowSwipeHint, null) == false)
        {
            onShowSwipeHint();
        }

        HUD.instance.ShowSwipeHint(FromToRotation(from, to), inTutorial);


        if (didWait)
        {
            stepsSinceLastHintDisplayed = 0;
        }
        // Every suggested rotation counts toward the two-swipe limit checked in DoShowHint.
        quickHintIgnores += 1;
    }

    public void HideSwipe()
    {
        if (ReferenceEquals(onHideSwipeHint, null) == false)
        {
            onHideSwipeHint();
        }

        // Bumping swipeHintSerial cancels any ShowSwipeHint still waiting.
        swipeHintSerial += 1;
        HUD.instance.HideSwipeHint();
    }

    private volatile int swipeHintSerial;

    /// <summary>
    /// Waits timeBeforeHint, then shows the swipe unless HideSwipe or another ShowSwipeHint ran
    /// meanwhile.
    /// </summary>
    IEnumerator ShowSwipeHint(RotationType direction)
    {
        int ser = ++swipeHintSerial;
        yield return new WaitForSeconds(timeBeforeHint);
        if (ser != swipeHintSerial)
        {
            yield break;
        }

        ShowSwipe(direction);
    }

    /// <summary>
    /// Chooses the rotation from the gravity and which feeds the board has. Example: gravity down
    /// with a right feed gives Clockwise, with only a left feed CounterClockwise; the right or up
    /// feed is checked first, and no match gives Clockwise.
    /// </summary>
    protected RotationType GetRotationDirection()
    {
        if (Game.instance.board.state.gravity == Int3.down)
        {
            if (Game.instance.board.rightFeed)
            {
                return RotationType.Clockwise;
            }

            if (Game.instance.board.leftFeed)
            {
                return RotationType.CounterClockwise;
            }
        }

        if (Game.instance.board.state.gravity == Int3.up)
        {
            if (Game.instance.board.rightFeed)
            {
                return RotationType.CounterClockwise;
            }

            if (Game.instance.board.leftFeed)
            {
                return RotationType.Clockwise;
            }
        }

        if (Game.instance.board.state.gravity == Int3.right)
        {
            if (Game.instance.board.upFeed)
            {
                return RotationType.Clockwise;
            }

            if (Game.instance.board.downFeed)
            {
                return RotationType.CounterClockwise;
            }
        }

        if (Game.instance.board.state.gravity == Int3.left)
        {
            if (Game.instance.board.upFeed)
            {
                return RotationType.CounterClockwise;
            }

            if (Game.instance.board.downFeed)
            {
                return RotationType.Clockwise;
            }
        }

        return RotationType.Clockwise;
    }

    /// <summary>
    /// The direction sent with the event is replaced by GetRotationDirection.
    /// </summary>
    private void OnSwipeHint(RotationType direction)
    {
        if (Game.instance.tutorializer.tutorialActive)
        {
            return;
        }

        direction = GetRotationDirection();
        StartCoroutine(ShowSwipeHint(direction));
    }

    private void OnOver()
    {
        HideHint();
    }
}
