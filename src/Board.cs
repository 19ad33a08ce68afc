/*
 * Drives a match-board game state by turning each command into an action through
 * BoardActionFactory and, when that action succeeds, swapping in the action's output state.
 * Iterate advances one resolution cycle by one phase per call: a first match, then drops and
 * matches in turn until no match is found, then expansion, then a search for possible moves that
 * updates the goal and the feed flags. The caller keeps calling Iterate with the same serial until
 * it returns false. Initialize tries several seeds on throwaway non-visual boards and picks one by
 * feed mode, while Test and TestDropModes also work only on clones. IterateReshuffle and
 * IterateBadabing are separate step functions that are likewise called repeatedly.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Board {

    /// <summary>
    /// Iterate's switch handles First, Drop, Match, Expand, AnyMatch and Done; any other value
    /// falls through the switch and makes Iterate return false.
    /// </summary>
    public enum IterationPhase {
       First,
       Drop,
       Match,
       AnyMatch,
       Reshuffle,
       Badabing,
       Expand,
       Done
    };
    
    /// <summary>
    /// Replaced by the action's outState after each successful Execute.
    /// </summary>
    public BoardState state;
    protected BoardActionFactory actionFactory;
    /// <summary>
    /// Set before the action is built, even for a null command or one that yields no action.
    /// </summary>
    public IBoardCommand lastCommand = null;
    public bool shouldAddNewPiece = false;
    public List<Option> options;
    public int lastMatchCount;
    public List<BlockType> bonusBlocks;
    
    public bool upFeed;
    /// <summary>
    /// Copied from the any-matches command in the AnyMatch phase; HasFeeds ORs all four.
    /// </summary>
    public bool leftFeed;
    public bool rightFeed;
    public bool downFeed;
    
    public float time;
   
    /// <summary>
    /// Serial of the current Iterate cycle; a call with a different serial restarts at First.
    /// </summary>
    protected int iterateSerial;
    public IterationPhase iterationPhase;
   
    /// <summary>
    /// Backed by state.matchCount, so it reads and writes whichever state object Execute has most
    /// recently swapped in.
    /// </summary>
    protected int matchCount
    {
        get { return state.matchCount; }
        set { state.matchCount = value; }
    }
    
    /// <summary>
    /// Created once in the constructor and reused; SetDropParams replaces drop, and anyMatches and
    /// reshuffle are recreated in the visual AnyMatch phase and in IterateReshuffle.
    /// </summary>
    public IBoardCommand drop;
    public IBoardCommand match;
    public BoardCommandReshuffle reshuffle;
    public BoardCommandAnyMatches anyMatches;
    public IBoardCommand expand;
    
    /// <summary>
    /// When true, isOver reports false whatever the steps or goals; Initialize resets it.
    /// </summary>
    public bool noMorePossibleSteps = false;

    public Board(BoardState state)
    {
        this.state = state;
        drop = BoardCommandFactory.GetInstance().CreateDrop();
        match = BoardCommandFactory.GetInstance().CreateMatch();
        anyMatches = (BoardCommandAnyMatches)BoardCommandFactory.GetInstance().CreateAnyMatches();
        reshuffle = (BoardCommandReshuffle)BoardCommandFactory.GetInstance().CreateReshuffle();
        expand = BoardCommandFactory.GetInstance().CreateExpand();
        actionFactory = new BoardActionFactory();
    }
    
    /// <summary>
    /// Returns true when the factory makes no action for the command, and false when the action
    /// fails, in which case state is left as it was. A null command is only logged and is still
    /// passed to the factory.
    /// </summary>
    public bool Execute(IBoardCommand command)
    {
        if (command == null)
        {
            Debug.Log("Null command");
        }
        
        lastCommand = command;
        
        IBoardAction action = actionFactory.Make(command);

        if (action == null) return true;
        
        if (action.Execute(state))
        {
            state = action.outState;
            return true;
        }

        return false;
    }
    
    /// <summary>
    /// Runs the action against a non-visual clone, so the live state is never changed and only
    /// success is reported.
    /// </summary>
    public bool Test(IBoardCommand command)
    {
        IBoardAction action = actionFactory.Make(command);
        
        
        return action.Execute(state.CloneToNonVisual());
    }
    
    public void SetDropParams(bool fastDrop, bool fastFeed)
    {
        this.drop = BoardCommandFactory.GetInstance().CreateDrop(fastDrop, fastFeed);
    }
    
    /// <summary>
    /// Each of iterationsAtStart rounds draws a seed from initRandom, randomizes a throwaway
    /// non-visual board with it, runs an any-matches check and scores the result with
    /// BoardStateScore. The same initSeed therefore always yields the same sequence of candidate
    /// seeds.
    /// </summary>
    public void Initialize(int initSeed)
    {
        System.Random initRandom = new System.Random(initSeed);
        
        int bestCandidateSeed = 0;
        float bestCandidateScore = float.MinValue;

        int worstCandidateSeed = 0;
        float worstCandidateScore = float.MaxValue;

        FeedMode feedMode = new Evaluate().GetFeedMode(this.state);
        noMorePossibleSteps = false;

        // -1 means no round has produced options yet; the first seed that does becomes the
        // default.
        int startingDripSeed = -1;

        for (int j=0;j<state.goal.feederSettings.iterationsAtStart;j++)
        {
            BoardState clonedState = state.CloneToNonVisual();
            
            int randSeed = initRandom.Next();
            BoardCommandRandomize commandRandomize = BoardCommandFactory.GetInstance().CreateRandomize(randSeed);
            Board tempBoard = BoardFactory.CreateBoard(clonedState);
            tempBoard.Execute(commandRandomize);

            BoardCommandAnyMatches commandAnyMatch = BoardCommandFactory.GetInstance().CreateAnyMatches();
            tempBoard.Execute(commandAnyMatch);

            // Seeds whose board gives no options are neither scored nor eligible as the default.
            if (commandAnyMatch.options == null) continue;

            if (startingDripSeed == -1) startingDripSeed = randSeed;

            BoardStateScore stateScore = new BoardStateScore(tempBoard.state, commandAnyMatch.options, feedMode);

            if (stateScore.score > bestCandidateScore)
            {
                bestCandidateScore = stateScore.score;
                bestCandidateSeed = randSeed;
             }
            if (stateScore.score < worstCandidateScore)
            {
                worstCandidateScore = stateScore.score;
                worstCandidateSeed = randSeed;
            }
        }

        // Example: seeds A, B and C scoring 3, 7 and 1 give B for the good feed modes, C for Bad,
        // and A, the first seed with options, for any other mode. If no round produced options,
        // the good modes and Bad get 0 and the other modes get -1.
        int dripSeedToUse = startingDripSeed;

        switch (feedMode)
        {
             case FeedMode.GoodNoRemovals:
             case FeedMode.GoodWithRemovals:
                dripSeedToUse = bestCandidateSeed;
                break;

             case FeedMode.Bad:
                dripSeedToUse = worstCandidateSeed;
                break;
        }

        // The chosen seed is applied to the live state, and goal progress is then initialized and
        // updated from the result.
        BoardCommandRandomize command = BoardCommandFactory.GetInstance().CreateRandomize(dripSeedToUse);
        this.Execute(command);
        
        BoardStateInfo progressInfo = BoardStateInfoFactory.Make(this.state, null);
        state.goal.SetInitProgress(progressInfo);
        state.goal.UpdateProgress(progressInfo);

    }
    
    /// <summary>
    /// Runs expansion unconditionally and then clears both expansion flags.
    /// </summary>
    public void DoExpand()
    {
        Execute(this.expand);
        this.state.expandBubblegum = false;
        this.state.expandIce = false;
    }
    
    /// <summary>
    /// Each call does one phase and returns true while phases remain. Trace: First executes a match
    /// and counts it if it succeeds, Drop repeats while drop succeeds, Match returns to Drop on
    /// success and moves to Expand on failure, then AnyMatch, then Done returns false.
    /// </summary>
    public virtual bool Iterate(int serial)
    {
        
        // Reset if we do a new Iterate
        if (serial != iterateSerial)
        {
            iterationPhase = IterationPhase.First;
            matchCount = 0;
        }

        switch (iterationPhase)
                {
                case IterationPhase.First:

                    // The first match runs without a drop before it; storing iterateSerial here
                    // lets later calls with the same serial continue instead of resetting.
                    if (this.Execute(match))
                    {
                        matchCount++;
                    }
                    iterateSerial = serial;
                    iterationPhase = IterationPhase.Drop;
                    return true;
                
                case IterationPhase.Drop:                    
                if (this.Execute(drop))
                {
                    return true;
                }
                iterationPhase = IterationPhase.Match;
                    return true;
                
                case IterationPhase.Match:
                    if (this.Execute(match))
                    {
                        // While a visual board is rotating, a successful match keeps the phase at
                        // Match without counting it, so the next call tries to match again.
                        if (this.state.isRotating && this.state.visual)
                        {
                            return true;
                        }
                        
                        matchCount++;
                        iterationPhase = IterationPhase.Drop;                        
                        return true;
                    }

                    iterationPhase = IterationPhase.Expand;
                    return true;

                case IterationPhase.Expand:
                // Expansion runs only on visual states; non-visual states just have their flags
                // cleared.
                if (this.state.expandBubblegum || this.state.expandIce)
                {
                    // do expansion
                    if (this.state.visual)
                    {
                        this.Execute(this.expand);
                    }
                }
                this.state.expandBubblegum = false;
                this.state.expandIce = false;
                iterationPhase = IterationPhase.AnyMatch;
                    return true;
                
                        
                case IterationPhase.AnyMatch:
                // Visual boards get a fresh AnyMatches command with checkFeeds set, while
                // non-visual boards reuse the one built in the constructor.
                if (this.state.visual)
                {
                    anyMatches = BoardCommandFactory.GetInstance().CreateAnyMatches();
                    anyMatches.checkFeeds = true;
                }
                // options becomes null when the any-matches execution fails, yet the goal is still
                // updated and the feed flags are still read from the command.
                if (Execute(anyMatches))
                   {
                       options = anyMatches.options;
                   } else
                   {
                       options = null;
                   }

                        state.UpdateGoal(options);

                        upFeed = anyMatches.upFeed;
                        downFeed = anyMatches.downFeed;
                        rightFeed = anyMatches.rightFeed;
                        leftFeed = anyMatches.leftFeed;

                        matchCount = 0;
                        iterationPhase = IterationPhase.Done;
                        return true;

                    case IterationPhase.Done:
                        return false;
                }

                return false;
        
    }
    
    /// <summary>
    /// A new reshuffle carrying randomize is made only when the state is not already mid-reshuffle;
    /// otherwise the existing command is executed again.
    /// </summary>
    public bool IterateReshuffle(BoardCommandRandomize randomize)
    {
        if (!this.state.inReshuffle)
        {
            reshuffle = (BoardCommandReshuffle)BoardCommandFactory.GetInstance().CreateReshuffle();
            reshuffle.randomize = randomize;
        }
        return this.Execute(reshuffle);
    }
    
    
    
    /// <summary>
    /// Each call completes at most one successful step, tried in this order: explode remaining,
    /// drop, match, explode again. When none succeeds and badabing has not started, it adds the
    /// bonus, plays the start sound on visual boards, sets inBadabing and returns true; after that
    /// it returns false.
    /// </summary>
    public virtual bool IterateBadabing()
    {
        BoardCommandExplodeRemaining command = BoardCommandFactory.GetInstance().CreateExplodeRemanining();
        
        
        if (this.Execute(command))
        {
            return true;
        }
        if (this.Execute(this.drop))
        {
            return true;
        }
        if (this.Execute(this.match))
        {
            return true;
        }
        
        if (this.Execute(command))
        {
            return true;
        }
        
        if (!this.state.inBadabing)
        {
            BoardCommandAddBonus commandBadabing = BoardCommandFactory.GetInstance().CreateAddBonus();
            this.Execute(commandBadabing);
            if (this.state.visual)
            {
                AudioManager.instance.Play(SoundEvent.StartBadabing);
            }
            this.state.inBadabing = true;
            return true;
        }
        
        return false;
    }
    
    /// <summary>
    /// On score levels, completed goals do not end the game; only running out of steps does.
    /// </summary>
    public bool isOver
    {
        get
        {            
            if (noMorePossibleSteps) return false;

            if (state.goal.stepsLeft <= 0) return true;
            
            if (!this.state.goal.isScoreLevel && this.state.goal.goalsCompleted)
            {
                 return true;
            }
            return false;
        }
    }
    
    public bool HasFeeds()
    {
        return upFeed || downFeed || leftFeed || rightFeed;
    }
    
    /// <summary>
    /// Runs two clones to completion, one with the default drop and one with fast drop and fast
    /// feed, and reseeds the feeder randoms with the same seed before each run. It logs the
    /// timings, reseeds once more at the end, and returns true only when Equality reports 100.
    /// </summary>
    public bool TestDropModes(int seed)
    {
        bool verifyState = true;
        
        Debug.LogWarning("Starting Drop Test");
        BoardState sourceState = state.CloneToNonVisual();
        // verifyState is true here, so stopFeed is false and feeding stays on.
        sourceState.stopFeed = !verifyState;
        
        Board boardNormal = BoardFactory.CreateBoard(sourceState.Clone());
        Board boardFaster = BoardFactory.CreateBoard(sourceState.Clone());
        boardFaster.drop = BoardCommandFactory.GetInstance().CreateDrop(true, true);
        
        // Starting at 1 makes each counter equal the total number of Iterate calls, including the
        // final call that returns false.
        int normalIters = 1;
        int fastIters = 1;        
        
        DateTime startNormal = System.DateTime.Now;
        BoardFeeder.GetInstance().CreateRandoms(seed, Mathf.Max(sourceState.width, sourceState.height));
        // On a new board, serial 0 equals the default iterateSerial, so no reset happens, and the
        // phase already defaults to First.
        while (boardNormal.Iterate(0))
        {
           normalIters++;
        }
        DateTime endNormal = System.DateTime.Now;
        Debug.LogWarning("Normal : " + normalIters + " iterations   Time: " + (endNormal - startNormal).TotalSeconds + "   per iteration " + ((endNormal - startNormal).TotalSeconds / normalIters).ToString("0.00000"));

        DateTime startFaster = System.DateTime.Now;
        BoardFeeder.GetInstance().CreateRandoms(seed, Mathf.Max(sourceState.width, sourceState.height));

        while (boardFaster.Iterate(0))
        {
            fastIters++;
        }
        DateTime endFaster = System.DateTime.Now;
        Debug.LogWarning("Fast : " + fastIters + " iterations   Time: " + (endFaster - startFaster).TotalSeconds + "   per iteration " + ((endFaster - startFaster).TotalSeconds / fastIters).ToString("0.00000"));
        
        float score =  boardNormal.state.Equality(boardFaster.state);
        double deltaTicks = (endNormal - startNormal).TotalSeconds - (endFaster - startFaster).TotalSeconds;
        Debug.LogWarning("Match Score : " + score + "    Time delta: " + deltaTicks.ToString("0.00000"));
        
        BoardFeeder.GetInstance().CreateRandoms(seed, Mathf.Max(sourceState.width, sourceState.height));

        return score == 100;
    }
    
    
    

}
