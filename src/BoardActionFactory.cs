/*
 * Turns a board command into the action object that carries it out. Make lets the pop-specific
 * factory answer first for the DinnerPop and PopSpinner game types. It falls back to DefaultMaker
 * when that returns null or for any other game type. DefaultMaker picks the action class from the
 * command's commandType. Both can return null, so callers must check the result.
 */
using System;
using System.Diagnostics;
using UnityEngine;

public class BoardActionFactory
{
	public BoardActionFactory()
	{
	}

	public IBoardAction Make(IBoardCommand boardCommand)
	{
        IBoardAction action = null;
        if ((ServerData.gameType == GameType.DinnerPop) || (ServerData.gameType == GameType.PopSpinner))
        {
             action = BoardActionFactoryPop.Make(boardCommand);
        }
        if (action != null)
        {
            return action;
        }
		return DefaultMaker (boardCommand);
	}

	public IBoardAction DefaultMaker(IBoardCommand boardCommand)
	{
		switch (boardCommand.commandType)
		{
		case BoardCommandType.Move:
			// Value-type commands are unboxed with a cast, which throws if the class does not match
			// the type field; class commands use `as` and are passed on as null.
			return new BoardActionMove((BoardCommandMove)boardCommand);

		case BoardCommandType.Rotate:
			return new BoardActionRotate((BoardCommandRotate)boardCommand);

		case BoardCommandType.Drop:
			return new BoardActionDrop((BoardCommandDrop)boardCommand);

		case BoardCommandType.Match:
			return new BoardActionMatch3(boardCommand as BoardCommandMatch);

		case BoardCommandType.Pop:
			return new BoardActionPop(boardCommand as BoardCommandPop);

		case BoardCommandType.Mix:
			return new BoardActionMix((BoardCommandMix)boardCommand);

		case BoardCommandType.Randomize:
			return new BoardActionRandomize(boardCommand as BoardCommandRandomize);

		case BoardCommandType.Switch:
			return new BoardActionSwitch((BoardCommandSwitch)boardCommand);

		case BoardCommandType.Over:
			return new BoardActionOver((BoardCommandOver)boardCommand);

		case BoardCommandType.AnyMatches:
			return new BoardActionAnyMatches(boardCommand as BoardCommandAnyMatches);

		case BoardCommandType.Reshuffle:
			return new BoardActionReshuffle(boardCommand as BoardCommandReshuffle);

		case BoardCommandType.AddBonus:
			return new BoardActionAddBonus((BoardCommandAddBonus)boardCommand);

		case BoardCommandType.ExplodeRemaining:
			return new BoardActionExplodeRemaining((BoardCommandExplodeRemaining)boardCommand);

		case BoardCommandType.Expand:
			return new BoardActionExpand((BoardCommandExpand)boardCommand);

        case BoardCommandType.ActivateBooster:
            return new BoardActionActivateBooster((BoardCommandActivateBooster)boardCommand);
               
		// Dummy commands yield null without logging.
		case BoardCommandType.Dummy:
			return null;
		// An unlisted command type logs an error and also returns null, so the caller sees the
		// same result as for Dummy.
		default:
			UnityEngine.Debug.LogError("Missing Action in Factory " + boardCommand.commandType);
			break;
		}

		return null;
	}
}
