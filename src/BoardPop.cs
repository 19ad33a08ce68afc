/*
 * Steps the pop board through one settling pass, one phase per Iterate call, returning true while
 * work remains and false once Done. A new serial restarts at First; drops repeat until nothing
 * falls, each successful match sends it back to dropping, and finally expansion and a search for
 * available moves run before Done.
 */
using UnityEngine;

public class BoardPop : Board
{
	public BoardPop (BoardState state) : base(state)
	{
	}
	
	public override bool Iterate (int serial)
	{
		// Callers keep passing the same serial to continue; any other value resets the phase and
		// matchCount.
		if (serial != iterateSerial) {
			iterationPhase = IterationPhase.First;
			matchCount = 0;
		}
		switch (iterationPhase) {
		case IterationPhase.First:
			iterateSerial = serial;
			iterationPhase = IterationPhase.Drop;
			return true;
		case IterationPhase.Drop:
			if (Execute (drop)) {
				return true;
			}
			iterationPhase = IterationPhase.Match;
			return true;
		case IterationPhase.Match:
			if (Execute (match)) {
				// While a visual board is rotating, a match keeps the phase at Match so it is
				// tried again on the next call.
				if (state.isRotating && state.visual) {
					return true;
				}
				matchCount += 1;
				iterationPhase = IterationPhase.Drop;
				return true;
			}
			iterationPhase = IterationPhase.Expand;
			return true;
		case IterationPhase.Expand:
			if (state.expandBubblegum || state.expandIce) {
				if (state.visual) {
					Execute (expand);
				}
			}
			// Both flags are cleared even on a non-visual board, where no expansion runs.
			state.expandBubblegum = false;
			state.expandIce = false;
			iterationPhase = IterationPhase.AnyMatch;
			return true;
		case IterationPhase.AnyMatch:
			if (state.visual) {
				anyMatches = BoardCommandFactory.GetInstance ().CreateAnyMatches ();
				anyMatches.checkFeeds = true;
			}
			if (Execute (anyMatches)) {
				options = anyMatches.options;
			} else {
				options = null;
			}
			state.UpdateGoal (options);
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

	long lst;
	public override bool IterateBadabing ()
	{
		return base.IterateBadabing ();
	}
}
