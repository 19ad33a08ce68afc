using System.Collections.Generic;

/// <summary>
/// Makes the BoardStateInfo for the game type: the pop game counts its options its own way.
/// </summary>
public static class BoardStateInfoFactory
{
    public static BoardStateInfo Make(BoardState state, List<Option> options)
    {
        if (ServerData.gameType == GameType.DinnerPop || ServerData.gameType == GameType.PopSpinner)
        {
            return new BoardStateInfoPop(state, options);
        }
        return new BoardStateInfo(state, options);
    }
}
