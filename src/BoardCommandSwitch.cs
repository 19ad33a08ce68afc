/// <summary>
/// Switch command holding the two cell indices BoardActionSwitch swaps and the delay it stamps on
/// both.
/// </summary>
public struct BoardCommandSwitch : IBoardCommand
{
	public int cellIndex;

	public int otherCellIndex;

	public float delay;

	public BoardCommandType commandType
	{
		get
		{
			return BoardCommandType.Switch;
		}
	}
}
