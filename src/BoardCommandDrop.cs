/// <summary>
/// Drop command with two switches, fastDrop and fastFeed.
/// </summary>
public struct BoardCommandDrop : IBoardCommand
{
	public bool fastDrop;

	public bool fastFeed;

	public BoardCommandType commandType
	{
		get
		{
			return BoardCommandType.Drop;
		}
	}
}
