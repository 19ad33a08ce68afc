/// <summary>
/// Parameterless command whose commandType is AddBonus.
/// </summary>
public struct BoardCommandAddBonus : IBoardCommand
{
	public BoardCommandType commandType
	{
		get
		{
			return BoardCommandType.AddBonus;
		}
	}
}
