/*
 * Command carrying Option entries, four direction feed flags and a checkFeeds switch, typed
 * AnyMatches.
 */
using System.Collections.Generic;

public class BoardCommandAnyMatches : IBoardCommand
{
	public List<Option> options;

	public bool upFeed;

	public bool downFeed;

	public bool rightFeed;

	public bool leftFeed;

	public bool checkFeeds;

	public BoardCommandType commandType
	{
		get
		{
			return BoardCommandType.AnyMatches;
		}
	}
}
