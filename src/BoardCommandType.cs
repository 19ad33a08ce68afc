/// <summary>
/// What an IBoardCommand asks for; BoardActionFactory picks the action by it.
/// </summary>
public enum BoardCommandType
{
    Dummy,
    Move,
    Rotate,
    Drop,
    Match,
    Pop,
    Mix,
    Randomize,
    Switch,
    Over,
    AnyMatches,
    Reshuffle,
    AddBonus,
    ExplodeRemaining,
    Expand,
    ActivateBooster
}
