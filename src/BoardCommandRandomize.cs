/*
 * Randomize command holding a seed, flags for randomizing all, ignoring specials and using onboard
 * pieces, and Option lists keyed by colour.
 */
using System.Collections.Generic;

public class BoardCommandRandomize : IBoardCommand
{
	public int seed;

	public bool randomizeAll;

	public bool ignoreSpecials;

	public bool useOnboardPieces;

	public Dictionary<Colors, List<Option>> options;

	public BoardCommandType commandType
	{
		get
		{
			return BoardCommandType.Randomize;
		}
	}
}
