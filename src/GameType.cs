/// <summary>
/// The game mode, read from ServerData.gameType: swap-to-match (Matching3, Sugar) or tap-to-pop
/// (DinnerPop, PopSpinner), which changes match sizes, board, actions and scoring.
/// </summary>
public enum GameType
{
    Matching3,
    Sugar,
    DinnerPop,
    PopSpinner
}
