/*
 * Plays levels in the running player through tap, swipe, key and click commands, and checks board
 * state, HUD text, events and persistence after each step. Level1 is the shared entry point: it
 * launches, opens level 1 and skips its tutorial. State re-reads the live board on each use, so it
 * follows a reloaded level. Several tests rewrite cells through State.SetCell before a command
 * (recolouring the board, flagging a piece, removing visual data) to force a dead board, a hint or
 * a slide. Event counters are subscribed after the level loads, so they count only what follows.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// Everything around the board while a level is played, driven in the player as a user does.
/// </summary>
public class LevelPlayTests : BoardCase
{
    /// <summary>Launches, opens level 1 from the map, waits out the goals banner and skips the tutorial.</summary>
    static string Level1(GameType gameType = GameType.PopSpinner)
    {
        PlayerKit.Launch(gameType);
        // The ten-second wait lets the goals banner pass and the tutorial appear before Skip is
        // clicked.
        return PlayerKit.Run("wait 2", "click Button_Play", "wait 4", "click Button_Play", "wait 10", "click Button_Skip", "wait 1");
    }

    /// <summary>
    /// A property, not a cached field, so it reads the current board after retries and reloads.
    /// </summary>
    static BoardState State { get { return Game.instance.board.state; } }

    [Fact]
    public void PopTutorialAllowsOnlyItsGroupThenContinueEndsIt()
    {
        PlayerKit.Launch();
        string banner = PlayerKit.Run("wait 2", "click Button_Play", "wait 4", "click Button_Play", "wait 5");
        Assert.Contains("[Banner_Goals]", banner);
        // The default PopSpinner type installs pop controls, the pop hint manager and the pop
        // reshuffler.
        Assert.IsType<TouchPopControls>(Object.FindObjectOfType<BoardControl>());
        Assert.NotNull(Object.FindObjectOfType<HintManagerPop>());
        Assert.NotNull(Object.FindObjectOfType<ReshufflerPop>());
        string step = PlayerKit.Run("wait 5");
        Assert.DoesNotContain("[Banner_Goals]", step);
        Assert.Contains("[Tutorial_L0001_Pop]", step);
        // A tap outside the tutorial's group is ignored, so no step is counted; the tap at 3 5
        // that follows is the allowed one.
        PlayerKit.Run("tap 0 0", "wait 1");
        Assert.Equal(0, State.goal.stepsMoved);
        string popped = PlayerKit.Run("tap 3 5", "wait 3");
        Assert.Equal(1, State.goal.stepsMoved);
        Assert.Contains("[Tutorial_L0001_Goal]", popped);
        Assert.DoesNotContain("[Tutorial_L0001_", PlayerKit.Run("click Button_Continue", "wait 1"));
        Assert.False(Game.instance.tutorializer.tutorialActive);
    }

    [Fact]
    public void SwipeSwapsAMatchSwapsBackANonMatchAndWaitsForReceiveCommands()
    {
        PlayerKit.Launch(GameType.Matching3);
        PlayerKit.Run("wait 2", "click Button_Play", "wait 4", "click Button_Play", "wait 5");
        // Commands are refused at this point, so the first swipe counts no step.
        Assert.False(Game.instance.receiveCommands);
        PlayerKit.Run("swipe 5 3 0 1", "wait 5");
        Assert.Equal(0, State.goal.stepsMoved);
        // The tutorial's swap (its seeded board) sets off a cascade of five matching rounds: one reward text.
        int reward = -1;
        // Subscribed before the second swipe so the cascade's reward text is captured.
        Game.instance.onRewardText += r => reward = r;
        string screen = PlayerKit.Run("swipe 5 3 0 1");
        // Polls in quarter seconds, for at most 7.5 seconds, until the reward banner appears.
        for (int i = 0; i < 30 && !screen.Contains("[Banner_RewardTexts]"); i++) screen = PlayerKit.Run("wait 0.25");
        Assert.Contains("[Banner_RewardTexts]", screen);
        Assert.Equal(5, Game.instance.board.lastMatchCount);
        Assert.Equal(2, reward);
        Assert.Equal(1, State.goal.stepsMoved);
        PlayerKit.Run("wait 2", "click Button_Continue", "wait 1");
        // A swap of these two pieces makes no match, so both colours and the piece's view must
        // return to where they were.
        Colors left = State.GetCell(0, 0, 1).color, right = State.GetCell(1, 0, 1).color;
        PlayerKit.Run("swipe 0 0 1 0", "wait 2");
        Assert.Equal(1, State.goal.stepsMoved);
        Assert.Equal(left, State.GetCell(0, 0, 1).color);
        Assert.Equal(right, State.GetCell(1, 0, 1).color);
        Assert.Equal(Vector2.zero, (Vector2)Game.instance.descriptors[State.GetCell(0, 0, 1).id].transform.localPosition);
    }

    [Fact]
    public void HudRotateButtonsTurnGravityWhereAllowedAndArrowKeysMoveOnlyFlaggedPieces()
    {
        Level1();
        // Gravity before any rotation, used as the reference.
        Int3 down = State.gravity;
        int rotations = 0;
        Game.instance.onRotateBoard += () => rotations++;
        PlayerKit.Run("click Button_Rotate_CW", "wait 1");
        // The clockwise button is expected to leave gravity as this vector rotated
        // counter-clockwise.
        Assert.Equal(down.RotateCounterClockwise(), State.gravity);
        PlayerKit.Run("click Button_Rotate_CCW", "wait 1");
        Assert.Equal(down, State.gravity);
        // With every rotation blocked, the third click changes nothing, so the event count stays
        // at 2.
        Game.instance.board.state.blockAllRotations = true;
        PlayerKit.Run("click Button_Rotate_CW", "wait 1");
        Assert.Equal(down, State.gravity);
        Assert.Equal(2, rotations);
        // The left arrow slides the flagged pieces of the top rows one cell right (xDir 1).
        Cell piece = State.GetCell(2, 6, 1);
        // The piece is flagged and the cell to its right emptied, giving it room to slide.
        piece.flag = true;
        State.SetCell(2, 6, 1, piece);
        State.SetCell(3, 6, 1, Cell.Empty());
        PlayerKit.Run("key LeftArrow", "wait 2");
        Assert.Equal(piece.id, State.GetCell(3, 6, 1).id);
        // Sliding spends no step.
        Assert.Equal(0, State.goal.stepsMoved);
    }

    [Fact]
    public void HudFollowsMovesScoreStarsAndGoals()
    {
        Level1();
        // Goal count before the pop, to measure how many the tap clears.
        int left = State.goal.goalElements[0].remaining;
        string hud = PlayerKit.Run("tap 3 5", "wait 3");
        Assert.Contains("Number_Steps: 19", hud);
        // The group at 3 5 clears four goal pieces.
        Assert.Contains("Number: " + (left - 4), hud);
        Assert.Equal(left - 4, State.goal.goalElements[0].remaining);
        ScoreStarsIndicator stars = HUD.instance.scoreStarsIndicator;
        // The meter's target is score / (third threshold × 1.3); for example, a score of 1000 with
        // a threshold of 2000 gives 1000 / 2600 ≈ 0.385.
        Assert.Equal(State.goal.score / (State.goal.scores[3] * 1.3f), stars.targetValue, 3);
        Animator star1 = GameObject.Find("Meter/Star1_Container/Star1").GetComponent<Animator>();
        Animator star2 = GameObject.Find("Meter/Star2_Container/Star2").GetComponent<Animator>();
        Assert.Equal(State.goal.score >= State.goal.scores[1], star1.GetBool("Off_On"));
        Assert.False(star2.GetBool("Off_On"));
        Game.instance.board.state.goal.score = State.goal.scores[2] + 500;
        // Raising the score and raising onScore by hand updates the HUD without a move.
        Game.instance.onScore();
        PlayerKit.Run("wait 3");
        Assert.True(star2.GetBool("Off_On"));
    }

    [Fact]
    public void BoosterFiresOnTheTappedPieceSpendsOneAndWithNoneLeftOpensTheStore()
    {
        Level1();
        User me = UserManager.instance.me;
        int bombs = me.GetBoosterCount(Booster.BoosterType.SuperBomb);
        PlayerKit.Run("click Button_Booster_02", "wait 0.5");
        // Button_Booster_02 arms the SuperBomb.
        Assert.Equal(Booster.BoosterType.SuperBomb, Game.instance.activeBooster);
        PlayerKit.Run("tap 0 0", "wait 3");
        Assert.Equal(bombs - 1, me.GetBoosterCount(Booster.BoosterType.SuperBomb));
        Assert.Equal(Booster.BoosterType.None, Game.instance.activeBooster);
        while (me.GetBoosterCount(Booster.BoosterType.SuperBomb) > 0) me.UseBooster(Booster.BoosterType.SuperBomb);
        string store = PlayerKit.Run("click Button_Booster_02", "wait 1");
        Assert.Contains("[Popup_BuyBooster]", store);
        Assert.Equal(Booster.BoosterType.None, Game.instance.activeBooster);
    }

    [Fact]
    public void WinShowsSuccessThenMovesLeftBecomeBonusPiecesThatGoOffAndTheWinIsKept()
    {
        Level1();
        PlayerKit.Run("click Button_Booster_02", "tap 3 3", "wait 3", "click Button_Booster_02", "tap 1 1", "wait 3");
        // The pieces that drop in are random: red groups are popped until the goal is met.
        for (int m = 0; m < 10 && !State.goal.goalsCompleted && Game.instance.board.options != null; m++)
        {
            Option red = Game.instance.board.options.Find(o => o.color == Colors.Red);
            // When the found option is not red, the first option's index is tapped instead.
            Int3 p = State.IndexToPosition(red.color == Colors.Red ? red.index : Game.instance.board.options[0].index);
            PlayerKit.Run("tap " + p.x + " " + p.y, "wait 3");
        }
        bool success = false, bonus = false, stars = false;
        // && binds tighter than ||, so the loop runs while fewer than 60 rounds have passed and
        // either the game is still on or steps remain.
        for (int i = 0; i < 60 && !Game.instance.isOver || i < 60 && State.goal.stepsLeft > 0; i++)
        {
            string screen = PlayerKit.Run("wait 0.25");
            success |= screen.Contains("[Banner_Success]");
            // These flags stay true once seen, since the bonus pieces and effects appear only for
            // a moment.
            bonus |= Kit.Count(Game.instance.board, c => c.action == CellActionType.BadabingSpecial) > 0;
            stars |= Object.FindObjectsOfType<ExtraStepsEffect>().Length > 0;
        }
        string end = PlayerKit.Run("wait 8");
        // Polls each second, up to 30 times, for the end popup.
        for (int i = 0; i < 30 && !end.Contains("[Popup_WinLose]"); i++) end = PlayerKit.Run("wait 1");
        Assert.True(success && bonus && stars, success + " " + bonus + " " + stars);
        Assert.Equal(1, LevelPersistence.GetInstance().GetWins(1));
        Assert.Contains("[Popup_WinLose]", end);
        Assert.False(LevelPersistence.GetInstance().IsLocked(2));
        Assert.Contains("<Buttons_Levels_Lv2 Current>", PlayerKit.Run("click Button_X", "wait 6"));
    }

    [Fact]
    public void AfterTheIdleTimeAHintShowsAPossibleMoveAndAnyActionHidesIt()
    {
        Level1();
        // No hint is shown after one second of idling, but one is shown 2.5 seconds later.
        PlayerKit.Run("wait 1");
        Assert.Null(Object.FindObjectOfType<MatchHint>());
        PlayerKit.Run("wait 2.5");
        MatchHint hint = Object.FindObjectOfType<MatchHint>();
        Assert.NotNull(hint);
        Assert.Contains(Game.instance.board.options, o => o.index == hint.option.index);
        // The hinted option must be one the board offers and cover at least two cells.
        Assert.True(hint.positions.Length >= 2);
        PlayerKit.Run("click Button_Rotate_CW", "wait 0.5");
        Assert.Null(Object.FindObjectOfType<MatchHint>());
    }

    /// <summary>Leaves one move and spends it on a group the board offers.</summary>
    static string LastMove()
    {
        // Adds 1 minus the steps left, so for example 19 left gives AddSteps(-18) and leaves
        // exactly one.
        Game.instance.board.state.goal.AddSteps(1 - State.goal.stepsLeft);
        Int3 p = State.IndexToPosition(Game.instance.board.options[0].index);
        return PlayerKit.Run("tap " + p.x + " " + p.y, "wait 5");
    }

    [Fact]
    public void OutOfMovesPlaysOnForGemsOpensTheGemStoreWithoutAndClosingLoses()
    {
        Level1();
        User me = UserManager.instance.me;
        int gems = me.gems, price = ServerData.instance.GetGemsPriceExtraSteps();
        Assert.Contains("[Popup_OutOfMoves]", LastMove());
        string on = PlayerKit.Run("click Button_PlayOn", "wait 1");
        Assert.DoesNotContain("[Popup_OutOfMoves]", on);
        Assert.Equal(gems - price, me.gems);
        Assert.True(State.goal.stepsLeft > 0 && Game.instance.receiveCommands && !Game.instance.isOver);
        Assert.Contains("[Popup_OutOfMoves]", LastMove());
        // One gem short of the price: Play On opens the gem store and takes nothing.
        me.gems = price - 1;
        Assert.Contains("[Popup_Gems]", PlayerKit.Run("click Button_PlayOn", "wait 1"));
        Assert.Equal(price - 1, me.gems);
        // Closing the gem store returns to the out-of-moves popup; closing that one loses the
        // level.
        Assert.Contains("[Popup_OutOfMoves]", PlayerKit.Run("click Button_X", "wait 1"));
        string lost = PlayerKit.Run("click Button_X", "wait 2");
        Assert.Contains("[Popup_WinLose]", lost);
        Assert.Equal(0, LevelPersistence.GetInstance().GetWins(1));
    }

    [Fact]
    public void ADeadBoardShowsNoMoreMovesThenIsReshuffledAndPlayGoesOn()
    {
        Level1();
        // Colours (x + 2y) mod 4 leave no two like pieces side by side.
        for (int x = 0; x < State.width; x++)
            for (int y = 0; y < State.height; y++)
            {
                Cell cell = State.GetCell(x, y, 1);
                // The modulo keeps colour values within 0 to 3.
                cell.color = (Colors)((x + 2 * y) % 4);
                State.SetCell(x, y, 1, cell);
            }
        int reshuffles = 0;
        Game.instance.onReshuffle += () => reshuffles++;
        // The rotation makes the board recheck its moves and find none.
        Assert.Contains("[Banner_NoMorePossibleMoves]", PlayerKit.Run("click Button_Rotate_CW", "wait 1"));
        Assert.False(Game.instance.receiveCommands);
        string screen = "";
        for (int i = 0; i < 20 && !screen.Contains("[Banner_Reshuffle]"); i++) screen = PlayerKit.Run("wait 0.25");
        Assert.Contains("[Banner_Reshuffle]", screen);
        PlayerKit.Run("wait 6");
        // The reshuffle event fires exactly once, and play resumes with moves available.
        Assert.Equal(1, reshuffles);
        Assert.True(Game.instance.receiveCommands && !Game.instance.isOver);
        Assert.NotEmpty(Game.instance.board.options);
    }

    [Fact]
    public void QuitFromTheHudSettingsShowsTheQuitBannerAndReturnsToTheMap()
    {
        Level1();
        int losses = 0;
        Game.instance.onLose += () => losses++;
        string banner = PlayerKit.Run("click Button_Settings", "click Button_Back", "wait 0.5");
        Assert.Contains("[Banner_Quit]", banner);
        Assert.True(Game.instance.quitting && !Game.instance.receiveCommands);
        // Quitting raises onLose once and records no win.
        Assert.Equal(1, losses);
        Assert.Contains("== scene LevelSelect", PlayerKit.Run("wait 6"));
        Assert.Equal(0, LevelPersistence.GetInstance().GetWins(1));
    }

    [Fact]
    public void DevPanelForwardAddsAnAttemptAndResetClearsThemWithTheirStepFigures()
    {
        PlayerKit.Launch();
        // The flag is set before the level opens so the developer panel is shown in it.
        Prefs.SetInt("paneldev", 1);
        PlayerKit.Run("wait 2", "click Button_Play", "wait 4", "click Button_Play", "wait 10", "click Button_Skip", "wait 1");
        int attempts = LevelPersistence.GetInstance().Attempts(1);
        string panel = PlayerKit.Run("click Button_Forward", "wait 0.5");
        Assert.Equal(attempts + 1, LevelPersistence.GetInstance().Attempts(1));
        int steps = Progression.instance.GoalStepsForLevel(1);
        // The panel text joins the level, attempt count and goal steps in this exact spacing.
        Assert.Contains("Numbers: L_1  :At_" + (attempts + 1) + ":  St:" + steps, panel);
        Assert.Equal(steps, State.deltaSteps);
        panel = PlayerKit.Run("click Button_Reset", "wait 0.5");
        // Reset sets the attempt count back to 0; the step figure is shown again.
        Assert.Equal(0, LevelPersistence.GetInstance().Attempts(1));
        Assert.Contains("Numbers: L_1  :At_0:  St:" + Progression.instance.GoalStepsForLevel(1), panel);
    }

    [Fact]
    public void TheLevelsReactionsRunWithoutErrorsAndThePoolsGetTheirEffectsBack()
    {
        Level1();
        var log = new System.IO.StringWriter();
        // All engine logging goes to this writer from here on.
        Engine.Log = log;
        PlayerKit.Run("tap 3 5", "wait 4", "click Button_Booster_01", "tap 3 3", "wait 4", "click Button_Rotate_CCW", "wait 2",
            "click Button_Booster_02", "tap 1 1", "wait 15");
        // Keeps only the lines starting with Error or Exception, and passes them as the assertion
        // message when any are found.
        string errors = string.Join("\n", log.ToString().Split('\n').Where(l => l.StartsWith("Error") || l.StartsWith("Exception")));
        Assert.True(errors == "", errors);
        Assert.NotNull(Object.FindObjectOfType<GirlManager>());
        Assert.NotNull(Object.FindObjectOfType<CameraControl>());
        // The boosters' bomb and line effects played under the level and went back to their pools.
        // Each effect goes back once it has played; bonus pieces still going off may add more, so
        // the effects are gathered again after each wait.
        List<BombEffect> bombs = null;
        List<LineEffect> lines = null;
        for (int i = 0; i < 40; i++)
        {
            // Only direct children of the Game object are searched for pooled effects.
            bombs = Game.instance.transform.Cast<Transform>().Select(t => t.GetComponent<BombEffect>()).Where(e => e != null).ToList();
            lines = Game.instance.transform.Cast<Transform>().Select(t => t.GetComponent<LineEffect>()).Where(e => e != null).ToList();
            // Stops polling once no gathered effect is active, for at most 20 seconds.
            if (!bombs.Concat<Poolable>(lines).Any(e => e.gameObject.activeSelf)) break;
            PlayerKit.Run("wait 0.5");
        }
        Assert.NotEmpty(bombs);
        Assert.NotEmpty(lines);
        Assert.All(bombs.Concat<Poolable>(lines), e => Assert.False(e.gameObject.activeSelf));
        // The pool hands back one of the gathered effects, which shows they were returned to it.
        Assert.Contains(PoolManager.instance.bombEffectsPool.GetObject(), bombs);
        Assert.Contains((LineEffect)PoolManager.instance.verticalLinesPool.GetObject(), lines);
    }

    [Fact]
    public void ASwapMadeBeforeItsStepShowsLeavesNoViewOfThatStep()
    {
        PlayerKit.Launch(GameType.Matching3);
        // The swipe is made at six seconds, before the tutorial's swap step would be shown.
        PlayerKit.Run("wait 2", "click Button_Play", "wait 4", "click Button_Play", "wait 6", "swipe 5 4 0 -1");
        string next = PlayerKit.Run("wait 9");
        Assert.Contains("[Tutorial_L0001_Goal]", next);
        Assert.DoesNotContain("[Tutorial_L0001_Swap]", next);
        Assert.DoesNotContain("[Tutorial_", PlayerKit.Run("click Button_Continue", "wait 1"));
    }

    [Fact]
    public void ArrowKeysWaitWhileATutorialRuns()
    {
        PlayerKit.Launch();
        PlayerKit.Run("wait 2", "click Button_Play", "wait 4", "click Button_Play", "wait 10");
        string screen = PlayerKit.Run("key RightArrow", "wait 2", "key LeftArrow", "wait 2");
        // The arrow keys neither advance nor close the tutorial.
        Assert.Contains("[Tutorial_L0001_Pop]", screen);
        Assert.DoesNotContain("[Tutorial_L0001_Goal]", screen);
        Assert.True(Game.instance.tutorializer.tutorialActive);
    }

    [Fact]
    public void TheSettingsPanelOpensWithOneClickOnTheSecondLevel()
    {
        Level1();
        // Quits, returns to the map, reopens level 1, skips its tutorial and then clicks Settings
        // only once.
        PlayerKit.Run("click Button_Settings", "click Button_Back", "wait 7", "click Buttons_Levels_Lv1", "wait 1", "click Button_Play", "wait 10",
            "click Button_Skip", "wait 1", "click Button_Settings");
        Assert.True(HUD.instance.settingsOpen);
    }

    [Fact]
    public void ATutorialSwipeHintShownWhileAnEarlierHintFadesOutStays()
    {
        Level1();
        PlayerKit.Run("wait 3");
        HintManager.instance.ShowSwipe(RotationType.Clockwise);
        PlayerKit.Run("wait 2");
        // The second hint is shown while the first is still fading out, and must remain after that
        // fade ends.
        HintManager.instance.ShowSwipe(RotationType.Clockwise, true);
        PlayerKit.Run("wait 3");
        Assert.True(HUD.instance.swipeHintActive);
    }

    [Fact]
    public void ATutorialLoadedAfterUnloadLevelIsANewSetupWithTheGameEvents()
    {
        Level1();
        Tutorializer tutorializer = Game.instance.tutorializer;
        tutorializer.UnloadLevel();
        PlayerKit.Run("wait 0.1");
        // The tutorial is loaded again for level 2 after the unload.
        tutorializer.Load(ServerData.gameType.ToString(), 2);
        Assert.True(tutorializer.tutorialSetup != null);
        // After the load, the game's readyForNextMove event has a handler whose target is the
        // tutorializer.
        Assert.Contains(Game.instance.readyForNextMove.GetInvocationList(), d => ReferenceEquals(d.Target, tutorializer));
    }

    [Fact]
    public void TheBestMatchHintScoresAPopOptionAsAPop()
    {
        Level1();
        // No two like pieces side by side but a row of four green pizzas, which can't be swapped.
        for (int x = 0; x < State.width; x++)
            for (int y = 0; y < State.height; y++)
            {
                Cell cell = State.GetCell(x, y, 1);
                // Only the first four cells of the bottom row are green pizzas; the rest follow
                // the same modulo pattern as the dead-board test.
                cell.color = y == 0 && x < 4 ? Colors.Green : (Colors)((x + 2 * y) % 4);
                if (y == 0 && x < 4) cell.blockType = BlockType.Pizza;
                State.SetCell(x, y, 1, cell);
            }
        PlayerKit.Run("click Button_Rotate_CW", "wait 4");
        MatchHint hint = Object.FindObjectOfType<MatchHint>();
        Assert.NotNull(hint);
        // The hint covers all four pizzas as one pop group.
        Assert.Equal(4, hint.positions.Length);
    }

    [Fact]
    public void ARetriedLevelsTutorialIsSkippedWithoutAnError()
    {
        Level1();
        // Runs out of moves so that closing the popup leads to Retry.
        LastMove();
        PlayerKit.Run("click Button_X", "wait 2", "click Button_Retry", "wait 10", "click Button_Skip", "wait 1");
        Assert.Empty(Engine.Errors);
        Assert.False(Game.instance.tutorializer.tutorialActive);
    }

    [Fact]
    public void TouchingAPieceWithNoVisualDataIsIgnored()
    {
        Level1();
        Cell cell = State.GetCell(3, 5, 1);
        // The piece at 3 5 loses its visual data before it is tapped.
        cell.visualData = null;
        State.SetCell(3, 5, 1, cell);
        PlayerKit.Run("tap 3 5", "wait 1");
        Assert.Empty(Engine.Errors);
        Assert.Equal(0, State.goal.stepsMoved);
    }

    [Fact]
    public void ASuperCandyEffectEndsWhenAGoalHasNoPiece()
    {
        Level1();
        CellDescriptor source = Game.instance.descriptors[State.GetCell(3, 5, 1).id];
        CellDescriptor goal = Game.instance.descriptors[State.GetCell(0, 0, 1).id];
        // As a super candy does: the effect's manager, with a null goal for a cell that has no descriptor.
        SuperCandyEffectManager manager = Object.Instantiate(LevelData.instance.superCandyEffect).GetComponent<SuperCandyEffectManager>();
        bool done = false;
        // A local iterator that sets done only after the effect's own coroutine has finished.
        System.Collections.IEnumerator Activate()
        {
            yield return source.StartCoroutine(manager.DoSuperCandyEffect(source, new[] { goal, null }));
            done = true;
        }
        source.StartCoroutine(Activate());
        PlayerKit.Run("wait 3");
        Assert.True(done);
    }

    [Fact]
    public void AnExplosionReachesOnlyTheEffectsManagerOfTheOpenLevel()
    {
        Level1();
        PlayerKit.Run("click Button_Settings", "click Button_Back", "wait 7", "click Buttons_Levels_Lv1", "wait 1", "click Button_Play", "wait 10");
        // After a quit and a reopen, onExplode holds exactly one listener, and its target is the
        // open level's EffectsManager.
        System.Delegate listener = Assert.Single(CellDescriptor.onExplode.GetInvocationList());
        Assert.Same(Object.FindObjectOfType<EffectsManager>(), listener.Target);
    }
}
