using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// The level controller of the level scene: it loads the level, builds the board and its cell
/// visuals, runs Board.Iterate a phase a frame while the board moves, takes commands from the
/// controls while receiveCommands, and raises the game events the HUD, hints, tutorials and
/// effects follow. A level ends in a win (bonus moves go off, then the win popup), in the
/// out-of-moves popup (play on or lose), or in a quit.
/// </summary>
public class Game : MonoBehaviour
{
    public static Game instance;

    public enum ControlStyle { Swipe, Drag }

    /// <summary>Moves given by playing on after running out of moves.</summary>
    const int PLAY_ON_STEPS = 5;
    /// <summary>Cascades of this many matching rounds or more earn a reward text.</summary>
    const int REWARD_MATCHES = 3;

    /// <summary>The level being played.</summary>
    public int level;
    /// <summary>The settings' level folder the level is read from.</summary>
    public string levelPath;
    /// <summary>The live board; null until the level is loaded.</summary>
    public Board board;
    public Camera cam;
    public ControlStyle controlStyle = ControlStyle.Swipe;
    /// <summary>The cell visuals by cell id.</summary>
    public Dictionary<ushort, CellDescriptor> descriptors = new Dictionary<ushort, CellDescriptor>();
    public Tutorializer tutorializer;
    public BoardRotateControl rotateControl;
    BoardControl control;

    /// <summary>Moves and boosters from the controls are taken only while this is set.</summary>
    public bool receiveCommands;
    /// <summary>True while the board is being iterated after a move.</summary>
    public bool inLoop;
    /// <summary>True once the level is won or out of moves.</summary>
    public bool isOver;
    /// <summary>True from Quit until the map is loaded.</summary>
    public bool quitting;
    /// <summary>The booster chosen and waiting for its piece, or None.</summary>
    public Booster.BoosterType activeBooster = Booster.BoosterType.None;

    public Action<int> onStep;
    public Action onScore;
    public Action<int> onNewGame;
    public Action onWin;
    public Action onLose;
    public Action onOver;
    public Action onGoalsCompleted;
    public Action onReshuffle;
    public Action onRotateBoard;
    public Action onBoosterMode;
    public Action onCancelledBooster;
    public Action onPlayOn;
    public Action onEndIterations;
    public Action onAnyAction;
    public Action<int> onRewardText;
    public Action onShowEndPopupAfterWin;
    /// <summary>Raised once the board has settled and waits for the next move.</summary>
    public Action readyForNextMove;

    Reshuffler reshuffler;
    Action boosterCancel;
    Action boosterActivate;
    int iterateSerial;
    int lastStepsMoved;
    int lastScore;
    int cascade;
    int matchPasses;
    bool playerMoved;
    bool goalsCompletedRaised;
    bool gridDrawn;
    /// <summary>Set while NewGame settles the fresh board itself.</summary>
    bool starting;
    int startStars;

    /// <summary>
    /// True once the level has been won before; the feeder then stops steering and feeds at random.
    /// </summary>
    public bool hasBeenCompleted
    {
        get { return LevelPersistence.GetInstance().GetWins(level) > 0; }
    }

    void Awake()
    {
        if (instance != null && instance != this) Debug.LogError("Singleton Violation Game");
        instance = this;
        level = Mathf.Max(1, LevelLoader.levelToLoad);

        // The level scene holds the helpers the game drives.
        if (tutorializer == null) tutorializer = FindObjectOfType<Tutorializer>();
        if (rotateControl == null) rotateControl = FindObjectOfType<BoardRotateControl>();
        rotateControl.onRotate += OnRotate;
        reshuffler = FindObjectOfType<Reshuffler>();
        control = FindObjectOfType<BoardControl>();
        control.onCommand += OnCommand;
        // The keyboard has no tutorial approval, as the touch controls ask: it waits while a tutorial runs.
        FindObjectOfType<KeyboardControl>().onCommand += command => { if (!tutorializer.tutorialActive) OnCommand(command); };
    }

    IEnumerator Start()
    {
        FindCamera();
        // The level folder comes from the settings, which the loader scene fetched.
        while (ServerData.instance != null && ServerData.settings == null) yield return null;
        levelPath = ServerData.instance != null ? ServerData.instance.path : "L";
        while (ObjectPool.instance != null && !ObjectPool.instance.ready) yield return null;
        yield return StartCoroutine(NewGame());
    }

    void FindCamera()
    {
        if (cam == null) cam = FindObjectOfType<CameraControl>().cam;
        if (tutorializer.tutorialCamera == null) tutorializer.tutorialCamera = cam;
        TouchMatchSwipeControls swipe = control as TouchMatchSwipeControls;
        if (swipe != null)
        {
            if (swipe.cam == null) swipe.cam = cam;
            swipe.boardRotateControl = rotateControl;
        }
        TouchPopControls pop = control as TouchPopControls;
        if (pop != null)
        {
            if (pop.cam == null) pop.cam = cam;
            pop.boardRotateControl = rotateControl;
        }
    }

    #region Level start
    /// <summary>
    /// Reads the level file: the settings' folder first, then the base folder.
    /// </summary>
    BoardState LoadLevel()
    {
        TextAsset asset = (TextAsset)Resources.Load(levelPath + "/" + level);
        if (asset == null && ServerData.instance != null && ServerData.settings != null)
        {
            asset = (TextAsset)Resources.Load(ServerData.instance.basePath + "/" + level);
        }
        if (asset == null) throw new FileNotFoundException("No level file for level " + level + " in " + levelPath);
        BoardState state = new BoardStateSerializer().Load(new MemoryStream(asset.bytes));
        state.visual = true;
        return state;
    }

    /// <summary>
    /// Starts the level (again): spends a life, loads and fills the board, builds the visuals,
    /// shows the goals and hands the board to the controls.
    /// </summary>
    IEnumerator NewGame()
    {
        receiveCommands = false;
        isOver = false;
        quitting = false;
        inLoop = false;
        goalsCompletedRaised = false;
        activeBooster = Booster.BoosterType.None;
        ClearBoard();

        board = BoardFactory.CreateBoard(LoadLevel());
        // The level's move limit, adjusted by its progression, sets the pace the feeder measures.
        board.state.CalculateGoalSteps(Progression.instance.GoalStepsForLevel(level));
        LevelPersistence.GetInstance().lastPlayedLevel = level;
        startStars = LevelPersistence.GetInstance().GetStars(level);
        if (EnergySystem.instance != null) EnergySystem.instance.UseEnergy();
        if (MetricsManager.GetInstance() != null) MetricsManager.GetInstance().NotifyLevelStart(levelPath, level);

        tutorializer.Load(ServerData.gameType.ToString(), level);
        if (tutorializer.tutorialActive && tutorializer.tutorialSetup != null) tutorializer.SetInitialSeed();
        // A tutorial plays the same board every time.
        board.Initialize(tutorializer.tutorialActive ? level : UnityEngine.Random.Range(0, int.MaxValue));
        EvaluateFeeder();
        lastStepsMoved = board.state.goal.stepsMoved;
        lastScore = board.state.goal.score;

        SyncDescriptors();
        DrawBoardFrame();
        if (onNewGame != null) onNewGame(level);

        if (Loading.isShowing) yield return StartCoroutine(Loading.GetInstance().DoHide());

        // The fresh board settles (and drops in what it lacks) behind the goals banner.
        starting = true;
        inLoop = true;
        int serial = ++iterateSerial;
        while (board.Iterate(serial))
        {
            AfterIterate();
            yield return null;
        }
        inLoop = false;
        starting = false;
        AfterIterate();

        BannerGoal banner = BannerGoal.GetInstance();
        if (banner != null)
        {
            banner.Show(board.state);
            while (BannerGoal.isShowing) yield return null;
        }
        if (quitting) yield break;

        receiveCommands = true;
        control.TakeControl();
        BoardSettled();
    }

    void DrawBoardFrame()
    {
        if (!gridDrawn)
        {
            gridDrawn = true;
            GridRenderer grid = FindObjectOfType<GridRenderer>();
            if (grid != null) grid.DrawGrid(board.state);
            BGManager bg = FindObjectOfType<BGManager>();
            if (bg != null) bg.LoadBGForLevel(level);
        }
    }

    /// <summary>Sends every cell visual of the last try back to its pool.</summary>
    void ClearBoard()
    {
        foreach (CellDescriptor descriptor in descriptors.Values)
        {
            if (descriptor != null && descriptor.inUse) descriptor.Kill();
        }
        descriptors.Clear();
    }
    #endregion

    #region Moves
    void OnCommand(IBoardCommand command)
    {
        if (!receiveCommands || board == null || isOver || quitting) return;
        if (onAnyAction != null) onAnyAction();

        bool booster = command.commandType == BoardCommandType.ActivateBooster;
        if (!board.Execute(command))
        {
            if (booster) CancelBooster();
            return;
        }
        if (booster) SpendBooster(((BoardCommandActivateBooster)command).boosterType);

        playerMoved = true;
        StartIterations();
    }

    void StartIterations()
    {
        if (!inLoop) cascade = 0;
        iterateSerial++;
        inLoop = true;
    }

    void Update()
    {
        if (!inLoop || starting || board == null || isOver) return;
        // One phase a frame: the drop phase moves the pieces by the frame's time.
        bool more = board.Iterate(iterateSerial);
        AfterIterate();
        if (more) return;

        inLoop = false;
        board.lastMatchCount = cascade;
        if (onEndIterations != null) onEndIterations();
        if (quitting) return;
        if (playerMoved && cascade >= REWARD_MATCHES) RewardText(Mathf.Min(cascade - REWARD_MATCHES, 4));
        playerMoved = false;
        BoardSettled();
    }

    /// <summary>
    /// After each phase: the visuals follow the board, and moves, score and goals are reported as
    /// they change.
    /// </summary>
    void AfterIterate()
    {
        // matchCount goes up once per match pass and once more when the pass matched, so a rise
        // of two within a phase is one more matching round of the cascade.
        if (board.state.matchCount >= matchPasses + 2) cascade++;
        matchPasses = board.state.matchCount;
        SyncDescriptors();
        Goal goal = board.state.goal;
        if (goal.stepsMoved != lastStepsMoved)
        {
            lastStepsMoved = goal.stepsMoved;
            if (onStep != null) onStep(goal.stepsLeft);
        }
        if (goal.score != lastScore)
        {
            lastScore = goal.score;
            if (onScore != null) onScore();
        }
        // Read on the board's own goal: the first completed read records the moves left then.
        if (!goalsCompletedRaised && board.state.goal.goalsCompleted && !goal.isScoreLevel)
        {
            goalsCompletedRaised = true;
            if (onGoalsCompleted != null) onGoalsCompleted();
        }
    }

    /// <summary>
    /// The board has stopped: the level ends, a dead board is reshuffled, or the next move is
    /// awaited.
    /// </summary>
    void BoardSettled()
    {
        if (board.isOver)
        {
            StartCoroutine(DoLevelEnd());
            return;
        }
        EvaluateFeeder();
        if (board.options == null && !board.state.disableReshuffler)
        {
            board.noMorePossibleSteps = true;
            reshuffler.SetResponse(OnReshuffleCheck);
            reshuffler.CheckBoard(board);
            return;
        }
        if (readyForNextMove != null) readyForNextMove();
    }

    /// <summary>
    /// The feeder picks the seeds of the next pieces for the board as it is now; a tutorial keeps
    /// the seeds its first step set.
    /// </summary>
    void EvaluateFeeder()
    {
        if (tutorializer.tutorialActive) return;
        BoardFeeder.GetInstance().EvaluateSeeds(board.state);
    }

    void RewardText(int reward)
    {
        BannerReward banner = BannerReward.GetInstance();
        if (banner != null) banner.Show(reward);
        if (onRewardText != null) onRewardText(reward);
    }

    /// <summary>
    /// Creates a visual for each new cell, lets every visual follow its cell, and forgets the
    /// visuals that went back to the pool.
    /// </summary>
    void SyncDescriptors()
    {
        BoardState state = board.state;
        for (int i = 0; i < state.cells.Length; i++)
        {
            Cell cell = state.cells[i];
            if (cell.IsEmpty() || cell.visualData == null || cell.id == 0) continue;
            if (!descriptors.ContainsKey(cell.id)) CreateDescriptor(cell);
        }
        List<ushort> gone = null;
        foreach (KeyValuePair<ushort, CellDescriptor> pair in descriptors)
        {
            CellDescriptor descriptor = pair.Value;
            if (descriptor == null || descriptor.id != pair.Key)
            {
                if (gone == null) gone = new List<ushort>();
                gone.Add(pair.Key);
                continue;
            }
            descriptor.UpdateState(state);
        }
        if (gone == null) return;
        foreach (ushort id in gone) descriptors.Remove(id);
    }

    void CreateDescriptor(Cell cell)
    {
        if (ObjectPool.instance == null) return;
        CellDescriptor descriptor = ObjectPool.instance.GetDescriptor();
        if (descriptor == null) return;
        // Under the Game object the visuals use board coordinates.
        descriptor.transform.SetParent(transform, false);
        descriptor.transform.localPosition = cell.visualData.currentPosition;
        descriptor.cell = cell;
        descriptors[cell.id] = descriptor;
    }
    #endregion

    #region Rotation
    void OnRotate(int angle)
    {
        if (board == null) return;
        if (onAnyAction != null) onAnyAction();
        if (onRotateBoard != null) onRotateBoard();
        StartIterations();
    }
    #endregion

    #region Reshuffle
    void OnReshuffleCheck(bool alive, BoardCommandRandomize command)
    {
        if (alive)
        {
            board.noMorePossibleSteps = false;
            if (readyForNextMove != null) readyForNextMove();
            return;
        }
        StartCoroutine(DoReshuffle(command));
    }

    /// <summary>
    /// No move is left: the banner says so, the pieces are shuffled into a playable board and play
    /// goes on. A board that no shuffle can save is lost.
    /// </summary>
    IEnumerator DoReshuffle(BoardCommandRandomize command)
    {
        receiveCommands = false;
        BannerNoMorePossibleMoves noMoves = BannerNoMorePossibleMoves.GetInstance();
        if (noMoves != null)
        {
            noMoves.Show();
            yield return null;
            while (BannerNoMorePossibleMoves.isShowing) yield return null;
        }
        board.noMorePossibleSteps = false;
        if (command == null)
        {
            isOver = true;
            if (onOver != null) onOver();
            Lose();
            yield break;
        }

        if (onReshuffle != null) onReshuffle();
        BannerReshuffle banner = BannerReshuffle.GetInstance();
        if (banner != null) banner.Show();
        do
        {
            board.IterateReshuffle(command);
            SyncDescriptors();
            yield return null;
        } while (board.state.inReshuffle);

        receiveCommands = true;
        StartIterations();
    }
    #endregion

    #region Boosters
    /// <summary>
    /// Arms a booster: the controls' next tap on a piece fires it; a booster armed before is put
    /// away.
    /// </summary>
    public void ActivateBooster(Booster.BoosterType boosterType, Action onCancel, Action onActivate)
    {
        if (!receiveCommands || isOver || board == null || board.state.goal.stepsLeft <= 0)
        {
            if (onCancel != null) onCancel();
            return;
        }
        CancelBooster();
        activeBooster = boosterType;
        boosterCancel = onCancel;
        boosterActivate = onActivate;
        control.ActivateBooster();
        if (onBoosterMode != null) onBoosterMode();
    }

    public void CancelBooster()
    {
        if (activeBooster == Booster.BoosterType.None) return;
        activeBooster = Booster.BoosterType.None;
        Action cancel = boosterCancel;
        boosterCancel = null;
        boosterActivate = null;
        if (cancel != null) cancel();
        control.TakeControl();
        if (onCancelledBooster != null) onCancelledBooster();
    }

    /// <summary>The fired booster is taken from the player's stock.</summary>
    void SpendBooster(Booster.BoosterType boosterType)
    {
        if (UserManager.instance != null && UserManager.instance.me != null)
        {
            UserManager.instance.me.UseBooster(boosterType);
            UserManager.instance.SaveUserDataAndScoresOnCloud();
        }
        Action activate = boosterActivate;
        activeBooster = Booster.BoosterType.None;
        boosterCancel = null;
        boosterActivate = null;
        if (activate != null) activate();
    }
    #endregion

    #region Level end
    IEnumerator DoLevelEnd()
    {
        isOver = true;
        receiveCommands = false;
        CancelBooster();
        if (onOver != null) onOver();
        // Pieces still flying to the goal counters land first.
        float start = Time.time;
        while (!board.state.goal.visualSynced && Time.time - start < 3f) yield return null;

        if (board.state.goal.goalsCompleted)
        {
            yield return StartCoroutine(DoWin());
        }
        else
        {
            PopupOutOfMoves popup = PopupOutOfMoves.GetInstance();
            popup.onPlayOn = PlayOn;
            popup.onBack = Lose;
            popup.Show(board.state);
        }
    }

    /// <summary>
    /// The success banner, then the moves left turn into bonus pieces that go off, then the win is
    /// recorded and the win popup shown.
    /// </summary>
    IEnumerator DoWin()
    {
        if (!goalsCompletedRaised)
        {
            goalsCompletedRaised = true;
            if (onGoalsCompleted != null) onGoalsCompleted();
        }
        BannerSuccess success = BannerSuccess.GetInstance();
        if (success != null)
        {
            success.Show();
            yield return null;
            while (BannerSuccess.isShowing) yield return null;
        }

        while (board.IterateBadabing())
        {
            AfterIterate();
            yield return null;
        }
        AfterIterate();

        Goal goal = board.state.goal;
        LevelPersistence.GetInstance().SetWin(level, goal.score, goal.stars);
        if (EnergySystem.instance != null) EnergySystem.instance.GetEnergy();
        if (UserManager.instance != null && UserManager.instance.me != null) UserManager.instance.SaveUserDataAndScoresOnCloud();
        if (MetricsManager.GetInstance() != null) MetricsManager.GetInstance().NotifyLevelCompleted(levelPath, level, goal.stars, goal.GetGameType());
        if (onWin != null) onWin();
        yield return new WaitForSeconds(1f);

        // A word of the day finished in this level pays its reward now.
        DailyWordManager words = DailyWordManager.GetInstance();
        if (DailyWordManager.IsActive() && words.IsWordCompleted() && !words.IsRewardReceived())
        {
            PanelDailyFinish panel = PanelDailyFinish.GetInstance();
            if (panel != null)
            {
                panel.Show();
                yield return null;
                while (PanelDailyFinish.isShowing) yield return null;
            }
        }

        if (onShowEndPopupAfterWin != null) onShowEndPopupAfterWin();
        ShowEndPopup(true);
    }

    /// <summary>Out of moves: the player buys more and the level goes on.</summary>
    void PlayOn()
    {
        int steps = PLAY_ON_STEPS;
        Hashtable playOn = ServerData.settings != null ? ServerData.settings["PlayOn"] as Hashtable : null;
        if (playOn != null && playOn.ContainsKey("Steps")) steps = (int)UVUtil.ToLong(playOn["Steps"]);
        board.state.goal.AddSteps(steps);
        isOver = false;
        receiveCommands = true;
        if (onPlayOn != null) onPlayOn();
        if (onStep != null) onStep(board.state.goal.stepsLeft);
        BoardSettled();
    }

    void Lose()
    {
        if (onLose != null) onLose();
        LevelPersistence.GetInstance().SetFail(level);
        if (MetricsManager.GetInstance() != null) MetricsManager.GetInstance().NotifyLevelFail(levelPath, level, board.state.goal.GetGameType());
        ShowEndPopup(false);
    }

    void ShowEndPopup(bool won)
    {
        WinLosePopup.SetOnAgain(Again);
        WinLosePopup.SetOnNext(l => GoToMap(true, true));
        WinLosePopup.SetOnBack(() => GoToMap(won, false));
        WinLosePopup popup = WinLosePopup.GetInstance();
        if (popup == null)
        {
            GoToMap(won, false);
            return;
        }
        popup.Show(level, won, board.state, false);
    }

    void Again(int againLevel)
    {
        if (MetricsManager.GetInstance() != null) MetricsManager.GetInstance().NotifyLevelRestart(levelPath, level);
        level = againLevel;
        StartCoroutine(NewGame());
    }

    /// <summary>
    /// Leaves the level: the quit banner shows, the try counts as lost, and the map comes back.
    /// </summary>
    public void Quit()
    {
        if (quitting) return;
        quitting = true;
        receiveCommands = false;
        CancelBooster();
        StartCoroutine(DoQuit());
    }

    IEnumerator DoQuit()
    {
        if (onOver != null) onOver();
        if (onLose != null) onLose();
        if (MetricsManager.GetInstance() != null) MetricsManager.GetInstance().NotifyLevelFail(levelPath, level, board.state.goal.GetGameType());
        BannerQuit banner = BannerQuit.GetInstance();
        if (banner != null)
        {
            banner.Show();
            yield return null;
            while (BannerQuit.isShowing) yield return null;
        }
        GoToMap(false, false);
    }

    /// <summary>Back to the map, which plays the progress of this level (and opens the next).</summary>
    void GoToMap(bool won, bool openNext)
    {
        LevelSelect.UnlockAnimation unlock = new LevelSelect.UnlockAnimation();
        unlock.completedLevel = level;
        unlock.toLevel = won ? level + 1 : level;
        unlock.win = won;
        unlock.openNextLevel = won && openNext;
        unlock.fromStars = startStars;
        unlock.toStars = LevelPersistence.GetInstance().GetStars(level);
        LevelSelect.unlockAnimation = unlock;
        tutorializer.UnloadLevel();
        StartCoroutine(DoGoToMap());
    }

    IEnumerator DoGoToMap()
    {
        Loading loading = Loading.GetInstance();
        if (loading != null) yield return StartCoroutine(loading.DoShow());
        SceneManager.LoadScene("LevelSelect");
    }
    #endregion
}
