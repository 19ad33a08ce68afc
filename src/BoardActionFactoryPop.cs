/*
 * Maps a board command to the pop-style action that runs it, casting the command to the class its
 * commandType names. Any other command type yields null, so callers must check for that.
 */
using UnityEngine;

public static class BoardActionFactoryPop
{
    public static IBoardAction Make(IBoardCommand boardCommand) {
        switch (boardCommand.commandType) {
            case BoardCommandType.Pop:
            return new BoardActionPop((BoardCommandPop)boardCommand);

            case BoardCommandType.Randomize:
            return new BoardActionRandomizePop((BoardCommandRandomize)boardCommand);		

            case BoardCommandType.Match:
            return new BoardActionMatchPop((BoardCommandMatch)boardCommand);	

            case BoardCommandType.AnyMatches:
            return new BoardActionAnyPops((BoardCommandAnyMatches)boardCommand);
        }

        return null;
    }
}
