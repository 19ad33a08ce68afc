/*
 * Turns a list of available moves into feature counts for the board score. For each move it counts
 * readiness for a mix, match or special, then walks the move's cells to count breakable cages and
 * reachable extra-steps pieces, and gathers their neighbours to count waffles and iced cells
 * beside the move.
 */
using System.Collections.Generic;

public class BoardStateInfoPop : BoardStateInfo {

	public BoardStateInfoPop (BoardState state, List<Option> options) : base (state, options) {
	}

	protected override void CountOptions () {
		// A null list adds nothing, not even the final waffle and ice totals.
		if (options == null)
			return;

		List<int> QQQ = new List<int> ();

		int layerWaffles = 0;
		int layerIce = 0;

		for (int i = 0; i < options.Count; i++) {
			if (options [i].matchType == Option.MatchType.Mix) {
				Add (BoardFeature.ReadyForMix);
				continue;
			}

			// A move counts as special or as ordinary match, weighted by its resultMatchCount,
			// never both.
			if (options [i].resultMatchCount >= BoardSettings.SpecialCount) {
				Add (BoardFeature.ReadyForSpecial, options [i].resultMatchCount);
			} else 	if (options [i].resultMatchCount >= BoardSettings.MATCH_COUNT) {
				Add (BoardFeature.ReadyForMatch, options [i].resultMatchCount);
			}

			QQQ.Clear ();
			List<int> readyForBreakingCage = options [i].cellGroup;
			// Without a cellGroup, the move's cells are taken as the straight run from startI to
			// endI at depth 1, vertical when the x coordinates match.
			if (readyForBreakingCage == null) {
				readyForBreakingCage = new List<int> ();
				Int3 pos1 = state.IndexToPosition (options [i].startI);
				Int3 pos2 = state.IndexToPosition (options [i].endI);
				if (pos1.x == pos2.x) {
					for (int j = pos1.y; j <= pos2.y; j++) {
						readyForBreakingCage.Add (state.CellIndex (pos1.x, j, 1));
					}
				} else {
					for (int j = pos1.x; j <= pos2.x; j++) {
						readyForBreakingCage.Add (state.CellIndex (j, pos1.y, 1));
					}
				}
			}

			foreach (int cageIndex in readyForBreakingCage) {
				if (state.IsCaged (cageIndex)) {
					Cell cage = state.GetCage (cageIndex);
					if (cage.blockType == BlockType.Cage) {
						Add (BoardFeature.ReadyToBreakCage);
					}
				} else {
					int index = cageIndex;
					// For the swapped pair, the piece looked up is the one at the partner index.
					if (index == options [i].index) {
						index = options [i].otherIndex;
					} else if (index == options [i].otherIndex) {
						index = options [i].index;
					}
					Cell cell = state.GetCell (index);
					if (cell.blockType == BlockType.ExtraSteps) {
						Add (BoardFeature.ReadyToMatchExtraSteps);
					}
				}
				// Neighbours go into a list, so a cell next to two cells of the move is counted
				// twice in the totals below.
				List<Int3> neighbourPositions = state.GetNeighbors (state.IndexToPosition (cageIndex));
				foreach (Int3 n in neighbourPositions) {
					QQQ.Add (state.CellIndex (n));
				}
			}

			// QQQ holds this option's neighbours only; it is cleared for each option.
			foreach (int index in QQQ) {
				Cell cell = state.GetCell (index);
				if (cell.blockType == BlockType.Waffle)
					layerWaffles++;
				else {
					Int3 posQQQ = state.IndexToPosition (index);
					Cell cageQQQ = state.GetCage (posQQQ.x, posQQQ.y);
					if (cageQQQ.IsIce ()) {
						layerIce++;
						if (cell.blockType == BlockType.ExtraSteps) {
							Add (BoardFeature.ReadyToMatchExtraSteps);
						}
					}
				}
			}
		}

		// The waffle and ice totals span all moves and are added once, after the loop.
		Add (BoardFeature.ReadyToTakeDownWaffles, layerWaffles);
		Add (BoardFeature.ReadyForJellyChocolateIce, layerIce);
	}
}
