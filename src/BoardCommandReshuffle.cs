/// <summary>
/// Reshuffle command bundling a Randomize command, an int array of switches, a start time and a
/// randomized flag.
/// </summary>
public class BoardCommandReshuffle : IBoardCommand
{
	public BoardCommandRandomize randomize;

	public int[] switches;

	public float startTime;

	public bool randomized;

	public BoardCommandType commandType
	{
		get
		{
			return BoardCommandType.Reshuffle;
		}
	}
}
