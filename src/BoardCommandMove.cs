/// <summary>
/// Move command giving a cell id and a direction along x, y and z.
/// </summary>
public struct BoardCommandMove : IBoardCommand
{
	public int cellId;

	public int xDir;

	public int yDir;

	public int zDir;

	public BoardCommandType commandType
	{
		get
		{
			return BoardCommandType.Move;
		}
	}
}
