/// <summary>
/// Command to activate a booster of the given type at one cell index.
/// </summary>
public struct BoardCommandActivateBooster : IBoardCommand
{
	public Booster.BoosterType boosterType;

	public int cellIndex;

	public BoardCommandType commandType
	{
		get
		{
			return BoardCommandType.ActivateBooster;
		}
	}
}
