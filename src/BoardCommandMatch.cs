/*
 * Match command holding a matched-piece count and an integer list for bonus pieces.
 */
using System.Collections.Generic;

public class BoardCommandMatch : IBoardCommand
{
	public int matchedPieces;

	public List<int> bonusPieces;

	public BoardCommandType commandType
	{
		get
		{
			return BoardCommandType.Match;
		}
	}
}
