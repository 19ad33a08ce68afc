/*
 * Builds a BoardPop for the DinnerPop and PopSpinner game types, and a plain Board otherwise.
 */
using UnityEngine;

public static class BoardFactory
{
	public static Board CreateBoard(BoardState state)
	{
		if (ServerData.gameType == GameType.DinnerPop || ServerData.gameType == GameType.PopSpinner)
		{
			return new BoardPop(state);
		}
		return new Board(state);
	}
}
