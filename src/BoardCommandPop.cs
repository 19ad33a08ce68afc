/*
 * Data for one pop command at cellIndex, with matchedPieces and bonusPieces; its type is always
 * Pop.
 */
using System.Collections.Generic;

public class BoardCommandPop : IBoardCommand
{
	public BoardCommandPop ()
	{
	}
	#region IBoardCommand implementation

	public BoardCommandType commandType {
		get {
			return BoardCommandType.Pop;
		}
	}

	#endregion

	public int cellIndex;
	public int matchedPieces;
	public List<int> bonusPieces;
}
