/*
 * Tracks one level's objectives and running play state as a value type: the goal elements, the
 * score and star thresholds, moves made against the move limit, counts of pieces on the board, and
 * distances for duck, bunny and pizza goals. Game logic reports pieces with Created and Collected,
 * moves with AdvanceStep, and board snapshots with SetInitProgress once and UpdateProgress
 * afterwards. The visual methods let the display lag behind the logical counts until SyncVisual.
 * goalsCompleted and progress feed GetGameType, which sorts a finished attempt into a GameType.
 * Reading goalsCompleted or progress also writes fields, and on a struct copy those writes stay on
 * the copy.
 */
using UnityEngine;

public struct Goal
{
    /// <summary>
    /// Goal slots in order; goalCount treats the first empty slot as the end of the real goals.
    /// </summary>
    public GoalElement[] goalElements;

    /// <summary>
    /// Index 0 holds the current score and indices 1 to 3 hold the star thresholds written by
    /// SetScores.
    /// </summary>
    public int[] scores;

    /// <summary>
    /// Index 0 counts collected items and index 1 holds the count at the start; the array stays
    /// null until the matching OnStart setter runs.
    /// </summary>
    public int[] overJellies;
    public int[] overWaffles;

    public int onBoardJellies;
    public int onBoardOrangeFruits;
    public int onBoardFrogs;
    public int onBoardFrogWaffle;
    public int onBoardSushi;

    public Colors[] colorOrder;
    public int[] colorGoals;
    public int[] colorsCollected;

    /// <summary>
    /// Index 0 counts moves made and index 1 is the move limit, so stepsLeft is their difference.
    /// </summary>
    public int[] steps;

    public int goalSteps;

    public int[,] attempts;
    public int minAttempts;
    public int maxAttempts;

    public int ducksDistance;
    public int bunnysDistance;
    public int pizzaDistance;
    public int initialDuckDistance;
    public int initialbunnyDistance;
    public int initialPizzaDistance;

    /// <summary>
    /// When set, goal elements fill strictly in order, and goalProgress is the index of the first
    /// element that may still receive pieces.
    /// </summary>
    public bool progressiveColors;

    public int goalProgress;

    /// <summary>
    /// Latch so that stepsLeftOnGoalCompleted records the moves left the first time goalsCompleted
    /// reads true, not on later reads.
    /// </summary>
    public bool updatedStepsOnCompletion;
    public int stepsLeftOnGoalCompleted;

    public FillStrategy fillStrategy;

    public FeederSettings feederSettings;

	public int extraStepsPiecesToCollect;
	public int extraStepsPiecesCollected;

    public int extraStepsOverride;

    public int score
    {
        get { return scores[0]; }
        set { scores[0] = value; }
    }

    public void AddSteps(int amount)
    {
        // Raises the limit, not the moves made: with limit 20 and 18 moves made, AddSteps(5) takes
        // stepsLeft from 2 to 7.
        steps[1] += amount;
    }

    public GoalType GetGoalType()
    {
        // The checks run in a fixed order, so a level with both jelly and colour goals reports
        // Jelly.
        if (isJellyLevel)
            return GoalType.Jelly;
        else if (isColorGoalsLevel)
            return GoalType.ColorGoal;
        else if (isPizzaDuckBunnyLevel)
            return GoalType.Ducks;
        else
            return GoalType.Score;
    }

    public void Collected(Cell cell)
    {
        // When both conditions hold the whole call is skipped: no score, no board counts and no
        // goal collection.
        if (cell.connections != 0 && cell.flag)
            return;
        float factor = 1;
        // Reading goalsCompleted here can also latch stepsLeftOnGoalCompleted on the first
        // completed read.
        if (goalsCompleted)
            factor = ScoringFactory.Get().goalsCompletedFactor;
        score += Mathf.RoundToInt(cell.score * factor);
        if (cell.blockType == BlockType.Cheese)
            onBoardOrangeFruits--;
        if (cell.IsJelly())
            onBoardJellies--;
        if (cell.blockType == BlockType.Flour)
            onBoardFrogs--;
        if (cell.blockType == BlockType.Sushi)
            onBoardSushi--;

        for (int i = 0; i < goalElements.Length; i++)
        {
            if (goalElements[i].empty)
            {
                continue;
            }
            if (!goalElements[i].Compatible(cell.blockType, cell.color))
            {
                continue;
            }
            // Under progressive colours, an element beyond goalProgress is skipped until every
            // earlier element is done.
            if (progressiveColors && goalProgress < i)
            {
                continue;
            }
            goalElements[i].Collect();
            // goalProgress advances inside the loop, so one piece can reach the next element in
            // the same call: with goalProgress 0 and both elements compatible, element 0 collects
            // and completes, goalProgress becomes 1, and then element 1 collects as well.
            if (progressiveColors && goalProgress == i && goalElements[i].completed)
                goalProgress++;
        }

		if (cell.blockType == BlockType.ExtraSteps)
			extraStepsPiecesCollected++;
    }

    /// <summary>
    /// Applies the same filters as Collected but updates only the visual counts and never advances
    /// goalProgress, so the gating follows the logical progress.
    /// </summary>
    public void CollectedVisual(BlockType blockType, Colors color)
    {
        for (int i = 0; i < goalElements.Length; i++)
        {
            if (goalElements[i].empty)
                continue;
            if (!goalElements[i].Compatible(blockType, color))
                continue;
            if (progressiveColors && goalProgress < i)
                continue;
            goalElements[i].CollectVisual();
        }
    }

    /// <summary>
    /// Counterpart of Collected for the on-board counters; it touches neither goals nor score.
    /// </summary>
    public void Created(Cell cell)
    {
        if (cell.blockType == BlockType.Cheese)
            onBoardOrangeFruits++;
        if (cell.IsJelly())
            onBoardJellies++;
        if (cell.blockType == BlockType.Flour)
            onBoardFrogs++;
        if (cell.blockType == BlockType.Sushi)
            onBoardSushi++;
    }

    /// <summary>
    /// Reads true for an empty goalElements array. The first true read stores the current stepsLeft
    /// in stepsLeftOnGoalCompleted, and later reads keep that value.
    /// </summary>
    public bool goalsCompleted
    {
        get
        {
            for (int i = 0; i < goalElements.Length; i++)
            {
                if (!goalElements[i].completed)
                    return false;
            }
            if (!updatedStepsOnCompletion)
            {
                updatedStepsOnCompletion = true;
                stepsLeftOnGoalCompleted = stepsLeft;
            }
            return true;
        }
    }

    public bool visualGoalsCompleted
    {
        get
        {
            for (int i = 0; i < goalElements.Length; i++)
            {
                if (!goalElements[i].visualCompleted)
                    return false;
            }
            return true;
        }
    }

    /// <summary>
    /// True only when every element's logical remaining count equals its visual one.
    /// </summary>
    public bool visualSynced
    {
        get
        {
            for (int i = 0; i < goalElements.Length; i++)
            {
                if (goalElements[i].remaining != goalElements[i].visualRemaining)
                {
                    return false;
                }
            }
            return true;
        }
    }

    public void SyncVisual()
    {
        for (int i = 0; i < goalElements.Length; i++)
        {
            goalElements[i].SyncVisual();
        }
    }

	/// <summary>
	/// Result categories returned by GetGameType from goal completion, moves left and progress.
	/// </summary>
	public enum GameType
	{
		LoseIncomplete,
		Win,
		Lose,
		SureLose,
		TightLose,
		TightWin,
		SureWin
	};

	/// <summary>
	/// A level with no jelly, pizza, duck, bunny or colour goal is played for score.
	/// </summary>
	public bool isScoreLevel
    {
        get
        {
            if (isJellyLevel)
                return false;
            if (isPizzaDuckBunnyLevel)
                return false;
            if (isColorGoalsLevel)
                return false;
            return true;
        }
    }

    /// <summary>
    /// A colour goal is marked by an element whose block type is Normal.
    /// </summary>
    public bool isColorGoalsLevel
    {
        get
        {
            return GoalContains(BlockType.Normal);
        }
    }

    /// <summary>
    /// Returns the highest star index whose threshold the score reaches: for scores {1500, 1000,
    /// 2000, 3000} it checks 3000, then 2000, then 1000 and returns 1; below every threshold it
    /// returns 0.
    /// </summary>
    public int stars
    {
        get
        {
            for (int i = 3; i > 0; i--)
            {
                if (scores[0] >= scores[i])
                    return i;
            }
            return 0;
        }
    }

    public bool isPizzaDuckBunnyLevel
    {
        get { return isPizzaLevel || isDuckLevel || isBunnyLevel; }
    }

    /// <summary>
    /// True as soon as any element, empty ones included, has a special or mix block type.
    /// </summary>
    public bool isSpecialOrMixLevel
    {
        get
        {
            for ( int i = 0;  i < goalElements.Length; i++)
                if (Cell.IsSpecial(goalElements[i].blockType))
                    return true;
                else if (Cell.IsMix(goalElements[i].blockType))
                    return true;
            return false;
        }
    }

    public bool isPizzaLevel
    {
        get { return GoalContains(BlockType.Pizza); }
    }

    public bool GoalContains(BlockType blockType)
    {
        for (int i = 0; i < goalElements.Length; i++)
        {
            if (goalElements[i].blockType == blockType)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Returns the first matching slot, or -1 when no slot has that block type.
    /// </summary>
    public int GoalIndex(BlockType blockType)
    {
        for (int i = 0; i < goalElements.Length; i++)
        {
            if (goalElements[i].blockType == blockType)
            {
                return i;
            }
        }
        return -1;
    }

    public bool isDuckLevel
    {
        get { return GoalContains( BlockType.Duck); }
    }

    public bool isSushiLevel
    {
        get { return GoalContains(BlockType.Sushi); }
    }

    public bool isBunnyLevel
    {
        get { return GoalContains(BlockType.Bunny); }
    }

    /// <summary>
    /// Returns -1 while the array is null, and progress only counts a value above zero. The setter
    /// allocates the array on first use.
    /// </summary>
    public int overJelliesOnStart
    {
        get
        {
            if (overJellies == null)
                return -1;
            return overJellies[1];
        }
        set
        {
            if (overJellies == null)
                overJellies = new int[2];
            overJellies[1] = value;
        }
    }

    public int overWafflesOnStart
    {
        get
        {
            if (overWaffles == null )
                return -1;
            return overWaffles[1];
        }
        set
        {
            if (overWaffles == null)
                overWaffles = new int[2];
            overWaffles[1] = value;
        }
    }

    /// <summary>
    /// Rebuilds the array and resets the current score to 0; _uno goes to index 1, _tre to index 2
    /// and _due to index 3, the order stars reads them in.
    /// </summary>
    public void SetScores(int _uno, int _tre, int _due)
    {
        scores = new int[4];
        scores[0] = 0;
        scores[1] = _uno;
        scores[2] = _tre;
        scores[3] = _due;
    }

    /// <summary>
    /// Writes into an existing array, so overJelliesOnStart or SetInitProgress must have created it
    /// first.
    /// </summary>
    public void CollectOverJelly(int amount)
    {
        overJellies[0] += amount;
    }

    public void CollectOverWaffle(int amount)
    {
        overWaffles[0] += amount;
    }

    public int overWafflesCollected
    {
        get
        {
            if (overWaffles == null)
                return 0;
            return overWaffles[0];
        }
    }

    public int overJelliesCollected
    {
        get
        {
            if (overJellies == null)
                return 0;
			return overJellies[0];
        }
    }

    public int piecesToCollect
    {
        get
        {
            if (colorGoals == null)
                return 0;
            int pieces = 0;
            for (int i = 0; i < colorGoals.Length; i++)
			{
				pieces += colorGoals[i];
			}
			return pieces;
        }
    }

	/// <summary>
	/// Walks colorsCollected by index and reads colorGoals at the same index, counting only colours
	/// whose goal is above zero: goals {3, 0} and collected {2, 5} give 2.
	/// </summary>
	public int colorsCollectedTotal
	{
		get
		{
			if (colorGoals == null)
				return 0;
			if (colorsCollected == null)
				return 0;
			int pieces = 0;
			for (int i = 0; i < colorsCollected.Length; i++)
			{
				if (colorGoals [i] <= 0)
					continue;
				pieces += colorsCollected [i];
			}
			return pieces;
		}
	}

    /// <summary>
    /// Remaining count of the first jelly goal, or 0 when the level has no jelly goal.
    /// </summary>
    public int jelliesRemaining
    {
        get
        {
            int index = GoalIndex( BlockType.Jelly);
            if (index < 0)
                return 0;

            return goalElements[index].remaining;
        }
    }

    public bool isJellyLevel
    {
        get
        {
            return GoalContains(BlockType.Jelly);
        }
    }

    public int stepsLimit
    {
        get { return steps[1]; }
        // Assigning a limit allocates a new array, which also resets moves made to 0.
        set
        {
            steps = new int[2];
            steps[0] = 0;
            steps[1] = value;
        }
    }

    public void AdvanceStep()
    {
        steps[0]++;
    }

    public int stepsLeft
    {
        get { return steps[1] - steps[0]; }
    }

    public int stepsMoved
    {
		// Unlike stepsLeft and AdvanceStep, this accepts a null steps array.
		get { return steps == null ? 0 : steps[0]; }
    }

    /// <summary>
    /// Arrays are duplicated with Array.Clone, so the clone gets its own array objects. When scores
    /// is null the result is a default Goal with nothing copied. Fields not copied below, such as
    /// the current duck, bunny and pizza distances and the attempt bounds, keep their default
    /// values.
    /// </summary>
    public Goal Clone()
    {
		Goal goal = new Goal();
        if (this.scores != null)
        {
            goal.scores = (int[])this.scores.Clone();
			goal.goalElements = (GoalElement[])this.goalElements.Clone();
            if (this.overJellies != null)
                goal.overJellies = (int[])this.overJellies.Clone();
            if (this.overWaffles != null)
                goal.overWaffles = (int[])this.overWaffles.Clone();
            goal.steps = (int[])this.steps.Clone();
            if (colorsCollected != null)
                goal.colorsCollected = (int[])this.colorsCollected.Clone();
            if (colorGoals != null)
                goal.colorGoals = (int[])this.colorGoals.Clone();
             if(colorOrder != null)
                goal.colorOrder = (Colors[])this.colorOrder.Clone();
            if (attempts != null)
                goal.attempts = (int[,])attempts.Clone();
            goal.initialDuckDistance = initialDuckDistance;
            goal.initialbunnyDistance = initialbunnyDistance;
            goal.initialPizzaDistance = initialPizzaDistance;
            goal.progressiveColors = progressiveColors;
            goal.goalProgress = goalProgress;
            goal.fillStrategy = fillStrategy;
            goal.feederSettings = feederSettings;
            goal.onBoardJellies = onBoardJellies;
            goal.onBoardOrangeFruits = onBoardOrangeFruits;
            goal.onBoardFrogs = onBoardFrogs;
            goal.onBoardFrogWaffle = onBoardFrogWaffle;
            goal.onBoardSushi = onBoardSushi;
            goal.stepsLeftOnGoalCompleted = stepsLeftOnGoalCompleted;
            goal.updatedStepsOnCompletion = updatedStepsOnCompletion;
			goal.extraStepsPiecesToCollect = extraStepsPiecesToCollect;
			goal.extraStepsPiecesCollected = extraStepsPiecesCollected;
            goal.goalSteps = goalSteps;
            goal.extraStepsOverride = extraStepsOverride;
        }
        return goal;
    }

    /// <summary>
    /// Sums pieces needed and pieces done over all goal slots plus any extra-moves pieces, then
    /// returns done divided by needed. A slot whose block type is None adds nothing.
    /// </summary>
    public float progress
    {
        get
        {
            float pieces = 0;
            float collected = 0;
            for (int i = 0; i < goalElements.Length; i++)
            {
                if (goalElements[i].blockType == BlockType.None)
                    continue;
                if (goalElements[i].blockType == BlockType.Duck)
                {
                    // The starting distance only grows, to the largest distance seen so far:
                    // starting at 10 with the duck now at 4 adds 10 needed and 6 done.
                    initialDuckDistance = Mathf.Max(initialDuckDistance, ducksDistance);
                    pieces += initialDuckDistance;
                    collected += initialDuckDistance - ducksDistance;
                }
                else if (goalElements[i].blockType == BlockType.Bunny)
                {
                    initialbunnyDistance = Mathf.Max(initialbunnyDistance, bunnysDistance);
                    pieces += initialbunnyDistance;
                    collected += initialbunnyDistance - bunnysDistance;
                }
                else if (goalElements[i].blockType == BlockType.Pizza)
                {
                    // Unlike ducks and bunnies, the pizza's starting distance is not raised here,
                    // so it comes only from SetInitProgress.
                    pieces += initialPizzaDistance;
                    collected += initialPizzaDistance - pizzaDistance;
                }
                else if (goalElements[i].blockType == BlockType.Normal)
                {
                    pieces += goalElements[i].toCollect;
                    // Collected counts are capped at the target, so overshooting cannot push
                    // progress past that element's share.
                    collected += Mathf.Min(goalElements[i].collected, goalElements[i].toCollect);
                }
                else
                {
                    pieces += goalElements[i].toCollect;
                    collected += Mathf.Min(goalElements[i].collected, goalElements[i].toCollect);
                }
                // Jelly and waffle slots also add the count at the start and the collected count
                // for items over jelly or waffle, once a positive starting count is set.
                if (goalElements[i].blockType == BlockType.Jelly)
                {
                    if (overJelliesOnStart > 0)
                    {
                        pieces += overJelliesOnStart;
                        collected += overJelliesCollected;
                    }
                }
                else if (goalElements[i].blockType == BlockType.Waffle)
                {
                    if (overWafflesOnStart > 0)
                    {
                        pieces += overWafflesOnStart;
                        collected += overWafflesCollected;
                    }
                }
            }

            pieces += extraStepsPiecesToCollect;
            collected += extraStepsPiecesCollected;

            // For example, a duck goal with starting distance 10 and current distance 4 plus 3 of
            // 5 pieces on another goal gives (6 + 3) / (10 + 5) = 0.6.
            float progress = collected / pieces;
            return progress;
        }
    }

    /// <summary>
    /// Records the starting values from a board snapshot, read from fixed slots of bsi.info. The
    /// waffle starting count is the difference of two slots, and both OnStart setters allocate
    /// their arrays.
    /// </summary>
    public void SetInitProgress(BoardStateInfo bsi)
    {
        initialDuckDistance = bsi.info[38];
        initialbunnyDistance = bsi.info[39];
        initialPizzaDistance = bsi.info[40];
        overJelliesOnStart = bsi.info[8];
        overWafflesOnStart = bsi.info[20] - bsi.info[19];
    }

    /// <summary>
    /// Raises the target of the first slot with this cell's block type; the call does nothing when
    /// no slot has it.
    /// </summary>
    public void AddGoal(Cell cell)
    {
        int index = GoalIndex( cell.blockType);
        if (index >= 0)
            goalElements[index].toCollect++;
    }

    /// <summary>
    /// Refreshes distances, on-board counters and the counts for chocolate, expanding ice and cage
    /// from a board snapshot, each from its fixed slot of bss.info.
    /// </summary>
    public void UpdateProgress(BoardStateInfo bss)
    {
        ducksDistance = bss.info[38];
        bunnysDistance = bss.info[39];
        pizzaDistance = bss.info[40];
        for (int i = 0; i < goalElements.Length; i++)
        {
            if (goalElements[i].blockType == BlockType.Chocolate)
            {
                // The target only grows, and collected is the target minus what is left: target 5
                // with slots 3 and 4 gives target 7 and collected 0; later slots 2 and 1 give
                // target 7 and collected 4.
                goalElements[i].toCollect = Mathf.Max(bss.info[35] + bss.info[36], goalElements[i].toCollect);
                goalElements[i].collected = goalElements[i].toCollect - bss.info[35] - bss.info[36];
            }
            else if (goalElements[i].blockType == BlockType.ExpandingIce)
            {
                // Same rule as chocolate, with a single slot giving the amount left.
                goalElements[i].toCollect = Mathf.Max((int)bss.info[37], goalElements[i].toCollect);
                goalElements[i].collected = goalElements[i].toCollect - bss.info[37];
            }
        }
        onBoardJellies = bss.info[6];
        onBoardOrangeFruits = bss.info[31];
        onBoardFrogs = bss.info[13];
        onBoardFrogWaffle = bss.info[14];
        onBoardSushi = bss.info[15];
        for (int i = 0; i < goalElements.Length; i++)
        {
            switch (goalElements[i].blockType)
            {
                case BlockType.Cage:
                    // For cages the target is not raised here; collected is just the target minus
                    // the amount in slot 16.
                    goalElements[i].collected = goalElements[i].toCollect - bss.info[16];
                    break;
            }
        }
    }

    /// <summary>
    /// Counts leading non-empty slots and stops at the first empty one, so any slot after a gap is
    /// not counted.
    /// </summary>
    public int goalCount
    {
        get
        {
            for (int i = 0; i < goalElements.Length; i++)
            {
                if (goalElements[i].empty)
                    return i;
            }
            return goalElements.Length;
        }
    }

    /// <summary>
    /// Unlike goalCount, this looks at every slot and counts those not empty and not completed.
    /// </summary>
    public int numberOfGoalsLeft
    {
        get
        {
            int count = 0;
            for (int i = 0; i < goalElements.Length; i++)
            {
                if (goalElements[i].empty)
                    continue;
                if (goalElements[i].completed)
                    continue;
                count++;
            }
            return count;
        }
    }
    /// <summary>
    /// Uses the moves left when the goals were first completed, not the moves left now.
    /// </summary>
    public bool NearLose()
    {
        return goalsCompleted && stepsLeftOnGoalCompleted <= 1;
    }
    public bool SureLose()
    {
        // Only holds with no moves left and at most a quarter of the progress made.
        return stepsLeft == 0 && !goalsCompleted && progress <= 0.25f;
    }
    public bool NearWin()
    {
        return stepsLeft == 0 && !goalsCompleted && progress >= 0.95f;
    }
    public bool SureWin()
    {
        return goalsCompleted && stepsLeftOnGoalCompleted >= 10;
    }
    public bool Incomplete()
    {
        return !goalsCompleted && stepsLeft > 0;
    }

    /// <summary>
    /// Order decides overlapping cases: a win with 10 or more moves left is SureWin before the
    /// one-move check, and a loss at 95% progress is TightLose before SureLose is checked. Losses
    /// that still have moves left fall to LoseIncomplete.
    /// </summary>
    public GameType GetGameType()
    {
        if (goalsCompleted)
        {
            if (SureWin())
                return GameType.SureWin;
            if (NearLose())
                return GameType.TightWin;
            return GameType.Win;
        }
        if (NearWin())
            return GameType.TightLose;
        if (SureLose())
            return GameType.SureLose;
        if (Incomplete())
            return GameType.LoseIncomplete;
        return GameType.Lose;
    }

    public GoalElement GetGoalElement(Cell cell)
    {
        return GetGoalElement(cell.blockType, cell.color);
    }

    /// <summary>
    /// Finds the first slot that Collected would credit for this type and colour, using the same
    /// filters, and returns a default GoalElement when none matches.
    /// </summary>
    public GoalElement GetGoalElement(BlockType blockType, Colors color = Colors.Empty)
    {
        for (int i = 0; i < goalElements.Length; i++)
        {
            if (goalElements[i].empty)
                continue;
            if (!goalElements[i].Compatible(blockType, color))
                continue;
            if (progressiveColors && goalProgress < i)
                continue;
            return goalElements[i];
        }
        return new GoalElement() ;
    }
}

/// <summary>
/// Tuning values, marked volatile so reads and writes from other threads are not cached or
/// reordered by the compiler.
/// </summary>
[System.Serializable]
public class FeederSettings
{
    public volatile float minProgressBad;
    public volatile float minProgressGood;
    public volatile float minProgressNeutral;
    public volatile int iterationsAtStart = 20;
    public volatile float maxIterationThreshold = .25f;
    public volatile int minIterationsGood = 3;
    public volatile int maxIterationsGood = 5;
    public volatile int iterations = 20;
    /// <summary>
    /// One field per line, with floats formatted to two decimals.
    /// </summary>
    public override string ToString()
    {
        return "minProgressBad:" + minProgressBad.ToString("0.00") + "\nminProgressGood:" + minProgressGood.ToString("0.00")
            + "\niterationsAtStart: " + iterationsAtStart + "\nmaxIterationThreshold: " + maxIterationThreshold.ToString("0.00")
            + "\nminIterationsGood : " + minIterationsGood + "\nmaxIterationsGood: " + maxIterationsGood + "\niterations: " + iterations;
    }
}
