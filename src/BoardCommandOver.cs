/// <summary>
/// Over command pairing a cell index with another cell index.
/// </summary>
public struct BoardCommandOver : IBoardCommand
{
	public int cellIndex;

	public int otherCellIndex;

	public BoardCommandType commandType
	{
		get
		{
			return BoardCommandType.Over;
		}
	}
}
