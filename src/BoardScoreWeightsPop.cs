/*
 * Sets per-feature weights for scoring pop boards, chosen by the level's goals and the feed mode.
 * Add assigns rather than sums, so a later Add for the same feature overwrites an earlier one, and
 * features never added stay at 0.
 */
using UnityEngine;

public class BoardScoreWeightsPop : BoardScoreWeights {
	public float[] weights;

	public BoardScoreWeightsPop (BoardState state, FeedMode feedMode) : base (state, feedMode) {
		// Sized for 45 features; every BoardFeature passed to Add must cast to an index below 45.
		weights = new float[45];

		if (state.goal.isPizzaDuckBunnyLevel) {
			Add (BoardFeature.WafflesValue, -4.0f);
			Add (BoardFeature.WafflesThatCanBeRemoved, 3.0f);
			Add (BoardFeature.Ice, -4.0f);
			Add (BoardFeature.IceThatCanBeRemoved, 3.0f);
		}
		if (state.goal.GoalContains (BlockType.Waffle)) {
			Add (BoardFeature.WafflesThatCanBeRemoved, 3.0f);
			Add (BoardFeature.WafflesValue, -4.0f);
		}
		// ReadyToBreakCage gets 8 either way; the Cages penalty applies only when cages are a
		// goal.
		if (state.goal.GoalContains (BlockType.Cage)) {
			Add (BoardFeature.ReadyToBreakCage, 8.0f);
			Add (BoardFeature.Cages, -8.0f);
		} else {
			Add (BoardFeature.ReadyToBreakCage, 8.0f);
		}

		if (state.goal.GoalContains (BlockType.Coconut)) {
			GoalElement block = state.goal.GetGoalElement (BlockType.Coconut, Colors.RandomColor);
			// The coconut weight is set only while that goal element is still incomplete.
			if (!block.completed){
				Add (BoardFeature.Coconut, 100.0f);
			}
		}

		Add (BoardFeature.ReadyToMatchExtraSteps, 8.0f);
		Add (BoardFeature.CagedExtraSteps, -8.0f);


		// Modes other than Bad and the two Good modes, such as Random, get none of the weights in
		// this switch.
		switch (feedMode) {

		case FeedMode.Bad:
			Add (BoardFeature.Horizontals, 5.0f);
			Add (BoardFeature.Verticals, 5.0f);
			Add (BoardFeature.Bombs, 6.0f);
			Add (BoardFeature.SuperCandies, 10.0f);
			Add (BoardFeature.JelliesValue, -8.0f);
			Add (BoardFeature.ChocolateCages, -3.0f);
			Add (BoardFeature.ExpandingIce, -3.0f);

			Add (BoardFeature.ReadyForMix, 2.0f);
			Add (BoardFeature.ReadyForMatch, 3.0f);
			Add (BoardFeature.ReadyForSpecial, 15.0f);
			Add (BoardFeature.PiecesWithColorGoals, 1.0f);

			Add (BoardFeature.Cheese, 2.0f);
			Add (BoardFeature.ExtraSteps, 2.0f);

			Add (BoardFeature.StepsLeft, 4.0f);
			Add (BoardFeature.Progress, 1.0f);
			break;
		case FeedMode.GoodNoRemovals:
		case FeedMode.GoodWithRemovals:
			Add (BoardFeature.Cheese, 2.0f);
			Add (BoardFeature.ReadyForMatch, 4.0f);
			Add (BoardFeature.ExtraSteps, 2.0f);

			//ReadyForMix, StepsLeft, Horizontals, Verticals, Bombs, SuperCandies
			if (state.goal.isSpecialOrMixLevel) {
				// On special-or-mix levels specials and remaining steps weigh far more, e.g.
				// StepsLeft 30 instead of 7.
				Add (BoardFeature.ReadyForMix, 10.0f);
				Add (BoardFeature.StepsLeft, 30.0f);
				Add (BoardFeature.Horizontals, 5.0f);
				Add (BoardFeature.Verticals, 5.0f);
				Add (BoardFeature.Bombs, 6.0f);
				Add (BoardFeature.SuperCandies, 7.0f);
			} else {
				Add (BoardFeature.ReadyForMix, 5.0f);
				Add (BoardFeature.StepsLeft, 7.0f);
				Add (BoardFeature.Horizontals, 2.0f);
				Add (BoardFeature.Verticals, 2.0f);
				Add (BoardFeature.Bombs, 2.0f);
				Add (BoardFeature.SuperCandies, 2.0f);
			}

			Add (BoardFeature.ReadyForSpecial, 15.0f);
			Add (BoardFeature.PiecesWithColorGoals, 1.0f);
			break;
		}
	}
	void Add (BoardFeature feature, float weight) {
		weights [(int)feature] = weight;
	}
}
