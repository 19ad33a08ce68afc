using UnityEngine;

/// <summary>
/// Per-feature weights for scoring candidate boards of the swap game, indexed by BoardFeature; a
/// later Add for the same feature replaces the earlier value. The pop game sets its own in
/// BoardScoreWeightsPop.
/// </summary>
public class BoardScoreWeights
{
    public float[] weights;

    public BoardScoreWeights(BoardState state, FeedMode feedMode)
    {
        weights = new float[BoardStateInfo.SIZE];

        // Blockers of the level's goals: the ones a move can take now count for the board, the
        // ones left against it.
        if (state.goal.GoalContains(BlockType.Cage))
        {
            Add(BoardFeature.ReadyToBreakCage, 8.0f);
            Add(BoardFeature.Cages, -8.0f);
        }
        else
        {
            Add(BoardFeature.ReadyToBreakCage, 4.0f);
        }
        if (state.goal.GoalContains(BlockType.Waffle) || state.goal.isPizzaDuckBunnyLevel)
        {
            Add(BoardFeature.WafflesThatCanBeRemoved, 3.0f);
            Add(BoardFeature.ReadyToTakeDownWaffles, 3.0f);
            Add(BoardFeature.WafflesValue, -4.0f);
        }
        if (state.goal.isPizzaDuckBunnyLevel)
        {
            Add(BoardFeature.Ice, -4.0f);
            Add(BoardFeature.IceThatCanBeRemoved, 3.0f);
        }
        Add(BoardFeature.ReadyToMatchExtraSteps, 8.0f);
        Add(BoardFeature.CagedExtraSteps, -8.0f);

        switch (feedMode)
        {
            // The worst-scoring board is taken in this mode, so the weights say what helps the
            // player: fewer specials and moves, more jelly.
            case FeedMode.Bad:
                Add(BoardFeature.Horizontals, 5.0f);
                Add(BoardFeature.Verticals, 5.0f);
                Add(BoardFeature.Bombs, 6.0f);
                Add(BoardFeature.SuperCandies, 10.0f);
                Add(BoardFeature.JelliesValue, -8.0f);
                Add(BoardFeature.ReadyForMix, 2.0f);
                Add(BoardFeature.ReadyForMatch, 3.0f);
                Add(BoardFeature.ReadyForSpecial, 15.0f);
                Add(BoardFeature.ReadyForJellyChocolateIce, 2.0f);
                Add(BoardFeature.PiecesWithColorGoals, 1.0f);
                Add(BoardFeature.StepsLeft, 4.0f);
                Add(BoardFeature.Progress, 1.0f);
                break;
            // The best-scoring board is taken in these modes.
            case FeedMode.GoodNoRemovals:
            case FeedMode.GoodWithRemovals:
                Add(BoardFeature.ReadyForMatch, 4.0f);
                Add(BoardFeature.ReadyForSpecial, 15.0f);
                Add(BoardFeature.ReadyForJellyChocolateIce, 3.0f);
                Add(BoardFeature.PiecesWithColorGoals, 1.0f);
                Add(BoardFeature.Cheese, 2.0f);
                Add(BoardFeature.ExtraSteps, 2.0f);
                bool specialGoals = state.goal.isSpecialOrMixLevel;
                Add(BoardFeature.ReadyForMix, specialGoals ? 10.0f : 5.0f);
                Add(BoardFeature.StepsLeft, specialGoals ? 30.0f : 7.0f);
                Add(BoardFeature.Horizontals, specialGoals ? 5.0f : 2.0f);
                Add(BoardFeature.Verticals, specialGoals ? 5.0f : 2.0f);
                Add(BoardFeature.Bombs, specialGoals ? 6.0f : 2.0f);
                Add(BoardFeature.SuperCandies, specialGoals ? 7.0f : 2.0f);
                break;
        }
    }

    protected void Add(BoardFeature feature, float weight)
    {
        weights[(int)feature] = weight;
    }
}
