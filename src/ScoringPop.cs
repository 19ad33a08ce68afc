using UnityEngine;

/// <summary>
/// Star thresholds and coin rewards for pop mode, tuned through the factor and goalsCompletedFactor
/// fields set in the constructor.
/// </summary>
public class ScoringPop : Scoring
{

	public ScoringPop()
	{
		factor = 300;
        goalsCompletedFactor = 4.4f;
    }
	
	public override int[] CalculateStarScores(BoardState state)
	{
		// Star scores are based on:
		// Booster Value from the Moves and the From the Goal based on goals completed and factors


		int[] starScores = new int[3];

		// Goal Score
		int goalScore = 0;
		for (int i = 0; i < state.goal.goalElements.Length; i++)
		{
			Cell cell = new Cell();
			cell.blockType = state.goal.goalElements[i].blockType;
			cell.action = CellActionType.ExplodeMatch;
			goalScore += state.goal.goalElements[i].toCollect * GetScore(cell);
		}

		int movesScore = state.goal.stepsLimit * 2  * NORMAL_MATCH_SCORE * factor;

		// Each tier scales goal and move scores separately, so a zero move limit leaves only the
		// goal part and no goals leaves only the move part.
		starScores[0] = Mathf.RoundToInt(goalScore * .3f) + Mathf.RoundToInt(movesScore * 1f);
		starScores[1] = Mathf.RoundToInt(goalScore * 2f) + Mathf.RoundToInt(movesScore * 2f);
		starScores[2] = Mathf.RoundToInt(goalScore * 3f) + Mathf.RoundToInt(movesScore * 3.1f);

		return starScores;
	}

	public override int GetRewardText(int score)
	{
		if (score < 2960)
			return 0;

		// Scores from 2960 upward map linearly onto 1..4 coins, e.g. 6660 gives t = 0.5 and Lerp
		// 2.5, rounded to 2; Lerp clamps t, so 10360 and above always pays 4.
		int coins = Mathf.RoundToInt(Mathf.Lerp(1, 4, (score - 2960f) / 7400f));

		return coins;
	}
}
