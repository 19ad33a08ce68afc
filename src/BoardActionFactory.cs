using System;
using System.Diagnostics;
using UnityEngine;
using Database;

/// <summary>
/// Turns a board command into the action that carries it out.
/// </summary>
public class BoardActionFactory
{
	public BoardActionFactory()
	{
	}

	public IBoardAction Make(IBoardCommand boardCommand)
	{
        IBoardAction action = null;
        // For the DinnerPop and PopSpinner game types, the Pop factory gets the first chance. When
        // it returns null, the default mapping below is used.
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
			// Each cast uses `as`, so a command whose type field does not match its class is
			// passed on as null.
			return new BoardActionMove(boardCommand as BoardCommandMove);

		case BoardCommandType.Rotate:
			return new BoardActionRotate(boardCommand as BoardCommandRotate);

		case BoardCommandType.Drop:
			return new BoardActionDrop(boardCommand as BoardCommandDrop);

		case BoardCommandType.Match:
			return new BoardActionMatch3(boardCommand as BoardCommandMatch);

		case BoardCommandType.Pop:
			return new BoardActionPop(boardCommand as BoardCommandPop);

		case BoardCommandType.Mix:
			return new BoardActionMix(boardCommand as BoardCommandMix);

		case BoardCommandType.Randomize:
			return new BoardActionRandomize(boardCommand as BoardCommandRandomize);

		case BoardCommandType.Switch:
			return new BoardActionSwitch(boardCommand as BoardCommandSwitch);

		case BoardCommandType.Over:
			return new BoardActionOver(boardCommand as BoardCommandOver);

		case BoardCommandType.AnyMatches:
			return new BoardActionAnyMatches(boardCommand as BoardCommandAnyMatches);

		case BoardCommandType.Reshuffle:
			return new BoardActionReshuffle(boardCommand as BoardCommandReshuffle);

		case BoardCommandType.AddBonus:
			return new BoardActionAddBonus(boardCommand as BoardCommandAddBonus);

		case BoardCommandType.ExplodeRemaining:
			return new BoardActionExplodeRemaining(boardCommand as BoardCommandExplodeRemaining);

		case BoardCommandType.Expand:
			return new BoardActionExpand(boardCommand as BoardCommandExpand);

        case BoardCommandType.ActivateBooster:
            return new BoardActionActivateBooster(boardCommand as BoardCommandActivateBooster);
               
		// Dummy commands have no action on purpose. The caller must accept null.
		case BoardCommandType.Dummy:
			return null;
		default:
			// An unknown command type is logged and gives null instead of throwing.
			UnityEngine.Debug.LogError("Missing Action in Factory " + boardCommand.commandType);
			break;
		}

		return null;
	}
}
