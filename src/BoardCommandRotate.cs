/// <summary>
/// Rotate command; BoardActionRotate reads rotation as degrees about the z axis.
/// </summary>
public struct BoardCommandRotate : IBoardCommand
{
	public int rotation;

	public BoardCommandType commandType
	{
		get
		{
			return BoardCommandType.Rotate;
		}
	}
}
