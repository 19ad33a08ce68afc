/// <summary>
/// Parameterless command whose commandType is Dummy.
/// </summary>
public struct BoardCommandDummy : IBoardCommand
{
	public BoardCommandType commandType
	{
		get
		{
			return BoardCommandType.Dummy;
		}
	}
}
