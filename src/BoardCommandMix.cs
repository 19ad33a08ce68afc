/// <summary>
/// Mix command naming two cell indices and a delay.
/// </summary>
public struct BoardCommandMix : IBoardCommand
{
	public int cellIndex;

	public int otherCellIndex;

	public float delay;

	public BoardCommandType commandType
	{
		get
		{
			return BoardCommandType.Mix;
		}
	}
}
