using System.Collections.Generic;

/// <summary>
/// Scores a board for the feed mode: the BoardStateInfo counts weighed by the game type's
/// BoardScoreWeights, summed into score. info counts the moves on offer by what they add (a plain
/// match, a special, a mix), so a board close to no moves can be told apart.
/// </summary>
public class BoardStateScore
{
    public enum Info
    {
        additions0,
        additions1,
        additions2
    }

    public float[] info = new float[3];
    public float score;

    public BoardStateScore(BoardState state, List<Option> options, FeedMode feedMode)
    {
        BoardStateInfo boardInfo = BoardStateInfoFactory.Make(state, options);
        // Read through the concrete types: each keeps its own weights array.
        float[] weights;
        if (ServerData.gameType == GameType.DinnerPop || ServerData.gameType == GameType.PopSpinner)
        {
            weights = new BoardScoreWeightsPop(state, feedMode).weights;
        }
        else
        {
            weights = new BoardScoreWeights(state, feedMode).weights;
        }
        for (int i = 0; i < weights.Length; i++)
        {
            score += weights[i] * boardInfo.info[i];
        }

        if (options == null)
        {
            return;
        }
        foreach (Option option in options)
        {
            if (option.matchType == Option.MatchType.Mix)
            {
                info[(int)Info.additions2]++;
            }
            else if (option.resultMatchCount >= BoardSettings.SpecialCount)
            {
                info[(int)Info.additions1]++;
            }
            else
            {
                info[(int)Info.additions0]++;
            }
        }
    }
}
