/// <summary>
/// Carries out one command on a board state. Execute reports whether anything happened; the state
/// to keep then is outState (the same state changed in place, or a changed clone).
/// </summary>
public interface IBoardAction
{
    bool Execute(BoardState state);

    BoardState outState { get; }
}
