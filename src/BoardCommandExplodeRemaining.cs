/// <summary>
/// Parameterless command whose commandType is ExplodeRemaining.
/// </summary>
public struct BoardCommandExplodeRemaining : IBoardCommand
{
	public BoardCommandType commandType
	{
		get
		{
			return BoardCommandType.ExplodeRemaining;
		}
	}
}
