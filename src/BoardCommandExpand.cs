/// <summary>
/// Parameterless command whose commandType is Expand.
/// </summary>
public struct BoardCommandExpand : IBoardCommand
{
	public BoardCommandType commandType
	{
		get
		{
			return BoardCommandType.Expand;
		}
	}
}
